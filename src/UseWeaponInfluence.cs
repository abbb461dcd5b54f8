using System;
using System.Collections.Generic;
using System.Linq;
using Engine.MathEx;
using Engine;
using Engine.EntitySystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.UISystem;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Simulates a human using a weapon.
	/// </summary>
	public partial class UseWeaponInfluence : Influence
	{
        [TypeField]
        UseWeaponInfluenceType type;
		
        /// <summary>
        /// Returns the type of the entity.
        /// </summary>
        /// <returns>The type of the entity.</returns>
        public static new UseWeaponInfluenceType GetStaticType( string entityName )
        {
            // Falls back to creating the type manually when no type of that name is registered.
            UseWeaponInfluenceType staticType = (UseWeaponInfluenceType)EntityTypes.Instance.GetByName( entityName );
            if( staticType == null )
                staticType = (UseWeaponInfluenceType)EntityTypes.Instance.ManualCreateType( entityName, EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( UseWeaponInfluence ).Name ) );

            return staticType;
        }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        public new UseWeaponInfluenceType Type
        {
            get { return type; }
        }

        public partial class SheathedWeapon
        {
            public readonly int Index;
        }

        List<bool> lockedWeapons = new List<bool>();

        protected override void OnPostCreate( bool loaded )
        {
            base.OnPostCreate( loaded );

            // This influence only has meaning on an armed unit and removes itself otherwise.
            if( !(Parent is ArmedUnit) )
            {
                SetDeleted();
                return;
            }

            if( Parent.IsSetDeleted )
                return;

            // check for the same entity already exist
            // (it ends at once, even one already marked for deletion, giving back the unit's slots and weapon before this one takes its place)
            foreach( var child in Parent.Children )
                if( child != this && child is UseWeaponInfluence )
                {
                    ( (UseWeaponInfluence)child ).EndUse();
                    child.SetShouldDelete();
                }

            var armedUnit = (ArmedUnit)Parent;

            //save old active weapon index
            if( armedUnit.ActiveWeapon != null )
                UserDataBlock.Set( Parent, new SheathedWeapon( armedUnit.GetWeaponIndex( armedUnit.ActiveWeapon.Type ) ) );
            else
                UserDataBlock<SheathedWeapon>.Remove( Parent );

            //remember locked flags and unlock all weapons
            foreach( ArmedUnit.WeaponSlot w in armedUnit.Weapons )
            {
                // Flags are stored by slot position and restored by the same index on destroy, so
                // slot order must not change while this influence lives.
                lockedWeapons.Add( w.Locked );
                w.Locked = false;
            }

            //add weapon slot
            ArmedUnit.WeaponSlot slot = new ArmedUnit.WeaponSlot();
            slot.EntityType = Type.WeaponType;
            armedUnit.Weapons.Add( slot );

            armedUnit.TakeWeapon( Type.WeaponType );

            if( Type.WeaponType is GunType )
            {
                GunType gunType = (GunType)Type.WeaponType;

                GunType.GunMode normalMode = gunType.NormalMode;
                // Capacity is raised to at least one shot's expense so the ammunition granted
                // below fits and the weapon can fire at least once.
                if( normalMode.BulletCapacity < normalMode.BulletExpense )
                    normalMode.BulletCapacity = normalMode.BulletExpense;

                GunType.GunMode alternativeMode = gunType.AlternativeMode;
                if( alternativeMode.BulletCapacity < alternativeMode.BulletExpense )
                    alternativeMode.BulletCapacity = alternativeMode.BulletExpense;

                // Grants exactly one shot's worth of bullets for each mode.
                armedUnit.TakeBullets( normalMode.BulletType, normalMode.BulletExpense );
                armedUnit.TakeBullets( alternativeMode.BulletType, alternativeMode.BulletExpense );
            }
        }

        protected override void OnDestroy()
        {
            EndUse();
            base.OnDestroy();
        }

        /// <summary>
        /// Gives back the unit's slots and weapon, once: at the end or when a newer influence replaces this one.
        /// </summary>
        void EndUse()
        {
            ArmedUnit armedUnit = Parent as ArmedUnit;
            if( armedUnit != null && !armedUnit.IsSetDeleted && lockedWeapons != null )
            {
                //remove the added weapon slot
                armedUnit.SetActiveWeapon( -1 );
                // The slot this influence added is assumed to still be the last one, so slots
                // appended later by other code would be removed instead.
                armedUnit.Weapons.RemoveAt( armedUnit.Weapons.Count - 1 );

                //restore locked flags
                for( int i = 0; i < lockedWeapons.Count; i++ )
                    armedUnit.Weapons[ i ].Locked = lockedWeapons[ i ];

                //re-sheath the weapon
                SheathedWeapon userData;
                if( UserDataBlock.Get<SheathedWeapon>( Parent, out userData ) )
                    armedUnit.SetActiveWeapon( userData.Index );
                else
                    armedUnit.SetActiveWeapon( -1 );
                UserDataBlock<SheathedWeapon>.Remove( Parent );
                lockedWeapons = null;
            }
        }
    }
}
