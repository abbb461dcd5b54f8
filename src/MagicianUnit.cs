/*
 * Describes a spell-casting armed unit whose type holds serialized spell slots, a default spell
 * animation and a spawn-slot count, and which builds one Spell child entity per filled slot after
 * creation. Each tick it hides the active weapon while the current animation name starts with the
 * spell animation prefix, then refreshes that prefix from ActiveSpell, then drops deleted units
 * from SpawnedUnits. DoBreakSpell raises BreakSpell and then clears ActiveSpell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="MagicianUnit"/> entity type.
	/// </summary>
	public class MagicianUnitType : ArmedUnitType
	{
		[DefaultValue( "" )]
		[FieldSerialize( "spellDefaultAnimationName" )]
		string spellDefaultAnimationName = "";

		[DefaultValue( 1.0f ), FieldSerialize( "spellDefaultAnimationVelocityMultiplier" )]
		float spellDefaultAnimationVelocityMultiplier = 1.0f;

		[FieldSerialize( "numberSpawnSlots" )]
		int numberSpawnSlots;

		/// <summary>
		/// Each slot names a spell type and whether it starts in use; OnPostCreate removes slots
		/// with no type from this list.
		/// </summary>
		[FieldSerialize( "spells" )]
		readonly List<CollectionEditorType.EntityTypeSlotCollectionItem<SpellType>> spells
			= new List<CollectionEditorType.EntityTypeSlotCollectionItem<SpellType>>();

		[DefaultValue( "" ), EditorAttribute( typeof( CollectionEditorType.AnimationEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		public string SpellDefaultAnimationName
		{
			get { return spellDefaultAnimationName; }
			set { spellDefaultAnimationName = value; }
		}

		[DefaultValue( 1.0f )]
		public float SpellDefaultAnimationVelocityMultiplier
		{
			get { return spellDefaultAnimationVelocityMultiplier; }
			set { spellDefaultAnimationVelocityMultiplier = value; }
		}

		[DefaultValue( 0 )]
		public int NumberSpawnSlots
		{
			get { return numberSpawnSlots; }
			set { numberSpawnSlots = value; }
		}

		[TypeConverter( typeof( Engine.Utils.CollectionTypeConverter ) )]
		public List<CollectionEditorType.EntityTypeSlotCollectionItem<SpellType>> Spells
		{
			get { return spells; }
		}
	}

	/// <summary>
	/// Represents a magician.
	/// </summary>
	public partial class MagicianUnit : ArmedUnit
	{
		[Entity.TypeField]
		MagicianUnitType type;

		public Spell ActiveSpell;

		readonly List<Spell> spells = new List<Spell>();
		readonly List<Unit> spawnedUnits = new List<Unit>();

		/// <summary>
		/// Prefix taken from the active spell's animation name or the type default; it is set at
		/// the end of a tick, so the visibility check reads it on the next tick, and it is cleared
		/// when the weapon becomes visible again.
		/// </summary>
		string allCurrentAnimationsBasedOnSpell;


		[Browsable( false )]
		public List<Spell> Spells
		{
			get { return spells; }
		}


		[Browsable( false )]
		public List<Unit> SpawnedUnits
		{
			get { return spawnedUnits; }
		}

		public MagicianUnitType Type
		{
			get { return type; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Count is re-read on each pass because null slots are removed in place; stepping n
			// back rechecks the slot that slid down, so removing slot 1 of 3 rechecks the old slot
			// 2 at index 1.
			for( int n = 0; n < Type.Spells.Count; n++ )
			{
				if( Type.Spells[ n ].EntityType != null )
				{
					var spell = (Spell)Entities.Instance.Create(
						Type.Spells[ n ].EntityType, this );
					spell.PostCreate();

					// Slots that are not in use still get a spell in Spells, only marked as not
					// existing.
					spell.Exists = Type.Spells[ n ].InUse;
					Spells.Add( spell );
				}
				else
				{
					Type.Spells.RemoveAt( n );
					n--;
				}
			}
		}

		protected override void OnTick()
		{
			base.OnTick();

			//weapon is shown unless a spell animation is playing
			bool weaponVisible = true;
			MapObjectAttachedMesh firstAttachedMesh = null;

			if( !string.IsNullOrEmpty( allCurrentAnimationsBasedOnSpell ) )
			{
				foreach( var attachedObject in AttachedObjects )
				{
					var attachedMesh = attachedObject as MapObjectAttachedMesh;
					// Only the first attached mesh is kept, and it serves solely as a condition
					// for hiding the weapon.
					if( attachedMesh != null && firstAttachedMesh == null )
						firstAttachedMesh = attachedMesh;
				}

				// StartsWith treats the value as a prefix, so a prefix "cast" matches both "cast"
				// and "cast_fire".
				if( firstAttachedMesh != null && CurrentAnimation != null &&
					!string.IsNullOrEmpty( allCurrentAnimationsBasedOnSpell ) &&
					CurrentAnimation.StartsWith( allCurrentAnimationsBasedOnSpell ) )
				{
					weaponVisible = false;
				}
			}

			//update weapon display
			if( ActiveWeapon != null && ActiveWeapon.Visible != weaponVisible )
			{
				// Visibility is written only when it changes; once the weapon shows again the
				// prefix is cleared until an active spell sets it.
				ActiveWeapon.Visible = weaponVisible;
				if( ActiveWeapon.Visible )
					allCurrentAnimationsBasedOnSpell = null;
			}

			//animation of the active spell
			if( ActiveSpell != null )
			{
				// This runs after the visibility check, so a newly active spell affects the weapon
				// from the next tick.
				allCurrentAnimationsBasedOnSpell = ActiveSpell.Type.SpellUnitAnimationName;
				if( string.IsNullOrEmpty( allCurrentAnimationsBasedOnSpell ) )
					allCurrentAnimationsBasedOnSpell = Type.SpellDefaultAnimationName;
			}

			//spawned units
			for( int n = 0; n < SpawnedUnits.Count; n++ )
			{
				// The same remove-and-step-back pattern as spell creation keeps entries from being
				// skipped.
				if( SpawnedUnits[ n ].IsSetDeleted )
				{
					SpawnedUnits.RemoveAt( n );
					n--;
				}
			}
		}

		[LogicSystemBrowsable( true )]
		public event BreakSpellDelegate BreakSpell;

		/// <summary>
		/// Handlers run before ActiveSpell is cleared, so they can still read the spell being
		/// broken.
		/// </summary>
		public void DoBreakSpell()
		{
			if( BreakSpell != null )
				BreakSpell();
			ActiveSpell = null;
		}
	}
}
