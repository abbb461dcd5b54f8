/*
 * Declares an armed unit whose type lists weapon slots. After creation each unit copies those
 * slots, and the first usable slot becomes active. The active weapon is its own entity, created
 * under the unit's parent, placed at the unit and attached to it. Switching weapons or destroying
 * the unit detaches that weapon and marks it deleted. Firing and bullet pickup go to that weapon.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="ArmedUnit"/> entity type: how far it sees and its weapon slots.
	/// </summary>
	public class ArmedUnitType : UnitType
	{
		/// <summary>
		/// 30 matches the DefaultValue declared on ViewRadius.
		/// </summary>
		[FieldSerialize( "viewRadius" )]
		float viewRadius = 30;

		[FieldSerialize( "weapons" )]
		List<ArmedUnit.WeaponSlot> weapons = new List<ArmedUnit.WeaponSlot>();

		[DefaultValue( 30.0f )]
		public float ViewRadius
		{
			get { return viewRadius; }
			set { viewRadius = value; }
		}

		public List<ArmedUnit.WeaponSlot> Weapons
		{
			get { return weapons; }
		}
	}

	/// <summary>
	/// A unit with weapon slots, one of them active: that weapon is created and attached to the unit.
	/// </summary>
	public class ArmedUnit : Unit
	{
		public class WeaponSlot
		{
			[FieldSerialize( "weaponType" )]
			WeaponType entityType;

			[FieldSerialize( "locked" )]
			bool locked;

			public WeaponType EntityType
			{
				get { return entityType; }
				set { entityType = value; }
			}

			/// <summary>
			/// A locked slot's weapon cannot be made active.
			/// </summary>
			public bool Locked
			{
				get { return locked; }
				set { locked = value; }
			}
		}

		[TypeField]
		ArmedUnitType _type = null;

		readonly List<WeaponSlot> weapons = new List<WeaponSlot>();
		Weapon activeWeapon;
		MapObjectAttachedMapObject activeWeaponAttachedObject;

		public new ArmedUnitType Type
		{
			get { return _type; }
		}

		[Browsable( false )]
		public List<WeaponSlot> Weapons
		{
			get { return weapons; }
		}

		[Browsable( false )]
		public Weapon ActiveWeapon
		{
			get { return activeWeapon; }
		}

		public float ViewRadius
		{
			get { return Type.ViewRadius; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			AddTimer();

			// Each unit copies the slots, so locking a slot on one unit leaves the type's list,
			// shared by every unit of the type, unchanged.
			foreach( WeaponSlot slot in Type.Weapons )
				weapons.Add( new WeaponSlot { EntityType = slot.EntityType, Locked = slot.Locked } );
			// Tries the slots in order and stops at the first one that activates. Locked or empty
			// slots fail, so with none usable no weapon is active.
			for( int n = 0; n < weapons.Count && activeWeapon == null; n++ )
				SetActiveWeapon( n );
		}

		protected override void OnDestroy()
		{
			// The weapon is put away before the base destroy runs, so the weapon entity is marked
			// deleted together with the unit.
			SetActiveWeapon( -1 );
			base.OnDestroy();
		}

		public int GetWeaponIndex( WeaponType weaponType )
		{
			// Gives the first matching slot, or -1 when none has that weapon type.
			return weapons.FindIndex( slot => slot.EntityType == weaponType );
		}

		/// <summary>
		/// Makes the weapon of the slot active; -1 puts the active weapon away.
		/// </summary>
		public bool SetActiveWeapon( int index )
		{
			// Any negative index gets past this check and only puts the weapon away. A bad index
			// returns false and leaves the current weapon as it is.
			if( index >= 0 && ( index >= weapons.Count || weapons[ index ].Locked || weapons[ index ].EntityType == null ) )
				return false;

			if( activeWeapon != null )
			{
				Detach( activeWeaponAttachedObject );
				activeWeapon.SetDeleted();
				activeWeapon = null;
			}
			if( index < 0 )
				return true;

			// The weapon gets the unit's position and rotation before its PostCreate, and is
			// attached only after it.
			activeWeapon = (Weapon)Entities.Instance.Create( weapons[ index ].EntityType, Parent );
			activeWeapon.Position = Position;
			activeWeapon.Rotation = Rotation;
			activeWeapon.PostCreate();
			activeWeaponAttachedObject = new MapObjectAttachedMapObject { MapObject = activeWeapon };
			Attach( activeWeaponAttachedObject );
			return true;
		}

		public bool TakeWeapon( WeaponType weaponType )
		{
			int index = GetWeaponIndex( weaponType );
			// Returns false when the unit has no slot of that type, or when the slot is locked.
			return index >= 0 && SetActiveWeapon( index );
		}

		public void TakeBullets( BulletType bulletType, int count )
		{
			Gun gun = activeWeapon as Gun;
			if( gun != null )
				gun.TakeBullets( bulletType, count );
		}

		public bool WeaponTryFire( bool alternative, MapObject target )
		{
			// Returns false when no weapon is active.
			return activeWeapon != null && activeWeapon.TryFire( alternative );
		}
	}
}
