/*
 * Gives an armed unit a modified copy of its active or sheathed weapon for the influence's life,
 * then puts the original type back when it ends. On creation it deletes itself on any parent that
 * is not an ArmedUnit, ends other influences of this class on the unit, and picks one weapon slot.
 * For guns it finds or builds a derived bullet type by reading the base bullet's definition text,
 * renaming the type in it and loading it from memory, then does the same for the weapon type,
 * adjusting fire interval, damage, bullet and attached particle. The three fields record the slot,
 * its original type and the replacement; RestoreWeaponType uses them and then clears them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing.Design;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// The defined ChangeWeaponAttributesInfluence.
	/// </summary>
	public class ChangeWeaponAttributesInfluence : Influence
	{
		[TypeField]
		ChangeWeaponAttributesInfluenceType _type = null;

		/// <summary>
		/// Weapon type the chosen slot held at creation; set before any check that can stop the
		/// swap, and cleared by RestoreWeaponType.
		/// </summary>
		object overrideWeaponType;

		/// <summary>
		/// Derived weapon type put into the slot; compared with the active weapon's type on
		/// restore.
		/// </summary>
		object newWeaponType;
		/// <summary>
		/// Slot index in the unit's Weapons list; -1 while no slot is held.
		/// </summary>
		int overrideWeaponIndex = -1;

		/////////////////////////////////////////

		public ChangeWeaponAttributesInfluenceType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Returns the registered type of this name, or creates one bound to this class when none
		/// is registered.
		/// </summary>
		public static ChangeWeaponAttributesInfluenceType GetStaticType( string entityName )
		{
			ChangeWeaponAttributesInfluenceType type = ( ChangeWeaponAttributesInfluenceType )EntityTypes.Instance.GetByName( entityName );
			if( type == null )
			{
				type = ( ChangeWeaponAttributesInfluenceType )EntityTypes.Instance.ManualCreateType( entityName,
					EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( ChangeWeaponAttributesInfluence ).Name ) );
			}
			return type;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Only armed units have weapon slots to change.
			if( !( Parent is ArmedUnit ) )
			{
				SetDeleted();
				return;
			}

			if( Parent.IsSetDeleted )
				return;

			//only one influence of this kind per unit
			// (it ends at once, even one already marked for deletion, giving back the unit's weapon type before this one takes its place)
			foreach( Entity child in Parent.Children )
			{
				if( !( child is ChangeWeaponAttributesInfluence ) )
					continue;
				if( child == this )
					continue;
				( ( ChangeWeaponAttributesInfluence )child ).RestoreWeaponType();
				child.SetShouldDelete();
			}

			// With no active weapon no slot is picked, though older influences above have already
			// been ended.
			if( ( ( ArmedUnit )Parent ).ActiveWeapon == null )
				return;

			UseWeaponInfluence.SheathedWeapon sheathedWeapon = null;

			// A sheathed weapon recorded on the unit takes precedence: its slot is changed
			// instead, and the unit's active weapon is left alone further down.
			if( UserDataBlock.Get<UseWeaponInfluence.SheathedWeapon>( Parent, out sheathedWeapon ) )
			{
				overrideWeaponType = ( ( ArmedUnit )Parent ).Weapons[ sheathedWeapon.Index ].EntityType;
				overrideWeaponIndex = sheathedWeapon.Index;
			}
			else
			{
				//active weapon same to parent active weapon
				overrideWeaponType = ( ( ArmedUnit )Parent ).ActiveWeapon.Type;
				overrideWeaponIndex = ( ( ArmedUnit )Parent ).GetWeaponIndex( ( WeaponType )overrideWeaponType );
			}

			// The swap stops here, but overrideWeaponType stays set, so a later restore writes
			// back the same type the slot already holds.
			if( !( ( WeaponType )overrideWeaponType ).WeaponNormalMode.IsInitialized )
				return;

			BulletType overrideBulletType = null;
			BulletType baseBulletType = null;

			// The influence type's own bullet wins over the gun's normal-mode bullet.
			if( Type.BulletType != null )
				baseBulletType = Type.BulletType;
			else if( overrideWeaponType is GunType )
				baseBulletType = ( ( GunType.GunMode )( ( WeaponType )overrideWeaponType ).WeaponNormalMode ).BulletType;

			if( overrideWeaponType is GunType )
			{
				// The derived bullet is looked up by a name built from the base bullet name and
				// this influence type's name, so it is built only the first time.
				overrideBulletType = ( BulletType )EntityTypes.Instance.GetByName( baseBulletType.Name + a.x( "XwA=" ) + Type.Name );

				if( overrideBulletType == null )
				{
					string bulletDataFile = null;
					try
					{
						// A failed read leaves bulletDataFile null, and the check below then skips
						// building.
						using( Stream stream = VirtualFile.Open( baseBulletType.FilePath ) )
						{
							using( StreamReader reader = new StreamReader( stream, Encoding.Default ) )
							{
								bulletDataFile = reader.ReadToEnd();
							}
						}
					}
					catch( Exception ) { }

					if( !string.IsNullOrEmpty( bulletDataFile ) )
					{
						// The type's name inside its definition text is rewritten to the derived
						// name, so the loaded text registers under the name the lookup above
						// searches for.
						bulletDataFile = bulletDataFile.Replace( a.x( "dAB5AHAAZQAgAA==" ) + baseBulletType.Name,
							a.x( "dAB5AHAAZQAgAA==" ) + baseBulletType.Name + a.x( "XwA=" ) + Type.Name );
						// The edited text is written to an in-memory archive under a fixed name
						// and loaded from there as a new type.
						overrideBulletType = ( BulletType )EntityTypes.Instance._ManualLoadType( RamArchive.RamArchive.Write( "_Bullet_", bulletDataFile ) );

						// Zero keeps each effect's own time; otherwise every bullet effect takes
						// the influence's time.
						if( Type.InfluenceTime != 0 )
						{
							foreach( CollectionEditorType.EffectCollectionItem item in overrideBulletType.Effects )
								item.InfluenceTime = Type.InfluenceTime;
						}

						if( Type.InfluenceType != null )
						{
							foreach( CollectionEditorType.EffectCollectionItem item in overrideBulletType.Effects )
								item.InfluenceType = Type.InfluenceType;
						}

						foreach( MapObjectCreateObject obj in Type.AdditionalDieObjects )
						{
							//exlucde doublets
							if( !( ( List<MapObjectCreateObject> )overrideBulletType.DieObjects ).Contains( obj ) )
								( ( List<MapObjectCreateObject> )overrideBulletType.DieObjects ).Add( obj );
						}
					}
				}

				//bullet file not read: the influence is not applied
				if( overrideBulletType == null )
					return;
			}

			// Same naming scheme as the bullet: an existing derived weapon type is reused as is,
			// and none of the changes below are applied again.
			newWeaponType = ( WeaponType )EntityTypes.Instance.GetByName( ( ( WeaponType )overrideWeaponType ).Name + a.x( "XwA=" ) + Type.Name );

			if( newWeaponType == null )
			{
				//overrideWeapon
				string overrideDataFile = "";
				try
				{
					using( Stream stream = VirtualFile.Open( ( ( WeaponType )overrideWeaponType ).FilePath ) )
					{
						using( StreamReader reader = new StreamReader( stream, Encoding.Default ) )
						{
							overrideDataFile = reader.ReadToEnd();
						}
					}
				}
				catch( Exception ) { }

				if( !string.IsNullOrEmpty( overrideDataFile ) )
				{
					overrideDataFile = overrideDataFile.Replace( a.x( "dAB5AHAAZQAgAA==" ) + ( ( WeaponType )overrideWeaponType ).Name,
						a.x( "dAB5AHAAZQAgAA==" ) + ( ( WeaponType )overrideWeaponType ).Name + a.x( "XwA=" ) + Type.Name );

					//create new weapon
					newWeaponType = ( WeaponType )EntityTypes.Instance._ManualLoadType( RamArchive.RamArchive.Write( "_Weapon_", overrideDataFile ) );

					// Default mode scales the interval, so a base of 0.5 with factor 2 gives 1.0;
					// Value mode sets it outright; any other mode keeps it.
					if( Type.BetweenFireTimeMode == ChangeWeaponAttributesInfluenceType.BetweenFireTimeModeValue.Default )
					{
						WeaponType.WeaponMode newWeaponNormalMode = ( ( WeaponType )newWeaponType ).WeaponNormalMode;
						newWeaponNormalMode.BetweenFireTime = newWeaponNormalMode.BetweenFireTime * Type.BetweenFireTime;
					}
					if( Type.BetweenFireTimeMode == ChangeWeaponAttributesInfluenceType.BetweenFireTimeModeValue.Value )
						( ( WeaponType )newWeaponType ).WeaponNormalMode.BetweenFireTime = Type.BetweenFireTime;

					// For guns overrideBulletType cannot be null here, since a null one returned
					// earlier.
					if( newWeaponType is GunType )
					{
						( ( GunType.GunMode )( ( WeaponType )newWeaponType ).WeaponNormalMode ).BulletType = overrideBulletType;
					}

					// Every normal-mode effect gets the same added damage, e.g. 10 plus 5 gives
					// 15.
					if( Type.AdditionalDamage != 0 )
					{
						foreach( CollectionEditorType.EffectCollectionItem item in ( ( WeaponType )newWeaponType ).WeaponNormalMode.Effects )
							item.Damage += Type.AdditionalDamage;
					}

					//AttachEntity
					if( !string.IsNullOrEmpty( Type.ParticleName ) )
					{
						MapSystemWorld.MapObjectAttachedObjectClassItem attachedParticleClass = null;

						// The loop keeps the last attached-object class of the particle kind; if
						// none matches, no particle is added.
						foreach( MapSystemWorld.MapObjectAttachedObjectClassItem c in
							MapSystemWorld.MapObjectAttachedObjectClasses )
						{
							if( c.EntityClassType == typeof( MapObjectAttachedParticle ) )
								attachedParticleClass = c;
						}

						if( attachedParticleClass != null )
						{
							// The particle is attached to the derived weapon type, not to the
							// original one.
							MapObjectTypeAttachedParticle attachedParticle = new MapObjectTypeAttachedParticle
								(
								attachedParticleClass,
								( MapObjectType )newWeaponType
								);

							attachedParticle.ParticleName = Type.ParticleName;
							attachedParticle.OwnerRotation = true;
							( ( MapObjectType )newWeaponType )._AddAttachedObject( attachedParticle );
						}
					}
				}
			}

			//weapon file not read: the weapon is not replaced
			if( newWeaponType == null )
				return;

			//replace weapon
			if( sheathedWeapon == null )
				( ( ArmedUnit )Parent ).SetActiveWeapon( -1 );
			( ( ArmedUnit )Parent ).Weapons[ overrideWeaponIndex ].EntityType = ( WeaponType )newWeaponType;
			// For the active weapon the slot is deselected before its type changes and selected
			// again after; a sheathed slot only has its type changed.
			if( sheathedWeapon == null )
				( ( ArmedUnit )Parent ).SetActiveWeapon( overrideWeaponIndex );
		}

		/// <summary>
		/// The original weapon type is put back before the base cleanup runs.
		/// </summary>
		protected override void OnDestroy()
		{
			RestoreWeaponType();
			base.OnDestroy();
		}

		/// <summary>
		/// Gives back the unit's weapon type, once: at the end or when a newer influence replaces this one.
		/// </summary>
		void RestoreWeaponType()
		{
			// Set only when the unit is holding the derived weapon; then the slot is deselected
			// and reselected around the type change, otherwise only the slot's type is written.
			bool restoreWeaponType = false;

			// A newer influence calls this and the later destroy calls it again; clearing the
			// fields at the end makes the second call do nothing.
			if( !Parent.IsSetDeleted && overrideWeaponType != null )
			{
				if( ( ( ArmedUnit )Parent ).ActiveWeapon != null &&
					( object )( ( ArmedUnit )Parent ).ActiveWeapon.Type == newWeaponType )
					restoreWeaponType = true;

				if( restoreWeaponType )
					( ( ArmedUnit )Parent ).SetActiveWeapon( -1 );
				( ( ArmedUnit )Parent ).Weapons[ overrideWeaponIndex ].EntityType = ( WeaponType )overrideWeaponType;
				if( restoreWeaponType )
					( ( ArmedUnit )Parent ).SetActiveWeapon( overrideWeaponIndex );

				overrideWeaponType = null;
				newWeaponType = null;
				overrideWeaponIndex = -1;
			}
		}

	}
}
