/*
 * Holds the serialized, designer-editable settings that SpellAddInfluence reads when the spell
 * takes effect: the influence duration and kind, plus an image list. It also overrides base
 * members so that OnlyOnGround is always false and the target faction is shown in the editor with
 * an enemy-faction default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using Engine.EntitySystem;
using Engine.Utils;
using Engine.MapSystem;
using GameCommon;
using Engine;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="SpellAddInfluenceType"/> entity type.
	/// </summary>
	public class SpellAddInfluenceType : SpellOnTargetType
	{
		/// <summary>
		/// The duration handed to the AddInfluence event; a value of zero or less adds nothing
		/// unless a handler raises it.
		/// </summary>
		[FieldSerialize( "influenceTime" )]
		private float influenceTime;

		[FieldSerialize( "influenceType" )]
		private InfluenceType influenceType;

		/// <summary>
		/// Serialized under "_images"; Images returns this same list, so edits made through the
		/// property change the stored list.
		/// </summary>
		[FieldSerialize( "_images" )]
		private readonly List<CollectionEditorType.TextureCollectionItem> images = new List<CollectionEditorType.TextureCollectionItem>();

		/// <summary>
		/// Default constructor.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public SpellAddInfluenceType()
		{
		}


		/// <summary>
		/// Always false, whatever the data says, and hidden from the property grid.
		/// </summary>
		[Browsable( false )]
		public override bool OnlyOnGround
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return false; }
		}
		/// <summary>
		/// Gets the collection of the images.
		/// </summary>
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public override List<CollectionEditorType.TextureCollectionItem> Images
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return images; }
		}

		/// <summary>
		/// DefaultValue only tells the designer and serializer what counts as the default; it does
		/// not set the field.
		/// </summary>
		[DefaultValue( 0.0f )]
		public float InfluenceTime
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return influenceTime; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			set { influenceTime = value; }
		}

		/// <summary>
		/// Gets or sets influence type.
		/// </summary>
		public InfluenceType InfluenceType
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return influenceType; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			set { influenceType = value; }
		}

		/// <summary>
		/// Gets or sets which a faction can be attack.
		/// </summary>
		[DefaultValue( SpellOnTargetType.TargetFactionType.EnemyFaction )]
		[Browsable( true )]
		public override SpellOnTargetType.TargetFactionType TargetFaction
		{
			// Reads and writes the base class's _targetFaction field; the enemy-faction
			// DefaultValue does not initialize that field.
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return _targetFaction; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			set { _targetFaction = value; }
		}
	}
}
