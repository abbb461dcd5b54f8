/*
 * Abstract base for spell type data that extends a resource consumer type with serialized
 * settings. These cover creation and recovery time, a resource and the amount spent, sounds for
 * creation and for finishing, and a unit animation name with a speed multiplier. Each property is
 * a plain getter and setter over its serialized field, and the attributes only shape how the
 * editor shows and defaults them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="SpellType"/> entity type.
	/// </summary>
	public abstract class SpellType : Resource.ConsumerType
	{
		[FieldSerialize( "creationTime" )]
		private float creationTime;

		[FieldSerialize( "recoveryTime" )]
		private float recoveryTime;

		[FieldSerialize( "resource" )]
		private ResourceType resource;

		[FieldSerialize( "resourceExpense" )]
		private float resourceExpense;

		[FieldSerialize( "soundCreation" )]
		private CollectionEditorType.SoundCollectionItem soundCreation;

		[FieldSerialize( "soundFinished" )]
		private CollectionEditorType.SoundCollectionItem soundFinished;

		[FieldSerialize( "spellUnitAnimationName" )]
		private string spellUnitAnimationName;

		/// <summary>
		/// The initializer starts a new type at 1 to agree with its DefaultValue attribute. The
		/// other floats start at 0, which matches their own defaults.
		/// </summary>
		[FieldSerialize( "spellUnitAnimationVelocityMultiplier" )]
		[DefaultValue( 1.0f )]
		private float spellUnitAnimationVelocityMultiplier = 1;

		/////////////////////////////////////////

		[Browsable( false )]
		public virtual List<CollectionEditorType.TextureCollectionItem> Images
		{
			// SpellSpawnType overrides this to borrow its unit's icons, while the base supplies
			// none.
			get { return null; }
		}

		[DefaultValue( 0.0f )]
		public float CreationTime
		{
			get { return creationTime; }
			set { creationTime = value; }
		}

		[DefaultValue( 0.0f )]
		public float RecoveryTime
		{
			get { return recoveryTime; }
			set { recoveryTime = value; }
		}

		public ResourceType Resource
		{
			get { return resource; }
			set { resource = value; }
		}

		[DefaultValue( 0.0f )]
		public float ResourceExpense
		{
			get { return resourceExpense; }
			set { resourceExpense = value; }
		}


		/// <summary>
		/// The expandable converter lets the sound item's own fields be edited in place in a
		/// property grid.
		/// </summary>
		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		public CollectionEditorType.SoundCollectionItem SoundCreation
		{
			get { return soundCreation; }
			set { soundCreation = value; }
		}


		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		public CollectionEditorType.SoundCollectionItem SoundFinished
		{
			get { return soundFinished; }
			set { soundFinished = value; }
		}

		public string SpellUnitAnimationName
		{
			get { return spellUnitAnimationName; }
			set { spellUnitAnimationName = value; }
		}

		[DefaultValue( 1.0f )]
		public float SpellUnitAnimationVelocityMultiplier
		{
			get { return spellUnitAnimationVelocityMultiplier; }
			set { spellUnitAnimationVelocityMultiplier = value; }
		}
	}
}
