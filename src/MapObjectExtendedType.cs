/*
 * Holds the serialized, editable settings of an extended map object type: an image list, a sound
 * list, a motion-map blockade flag, a mouse-selectable flag and a list of property ID entries.
 * Each field is saved under the name in its FieldSerialize attribute. The two flags are read and
 * written only through protected virtual NoInlining accessors, so a subclass can override how they
 * are stored.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.FileSystem;
using Engine.Utils;
using Engine.UISystem;
using Engine.EntitySystem.Physics;
using System.ComponentModel;
using Engine.SoundSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="MapObjectExtendedType"/> type of the <see cref="MapObjectExtended"/> entity.
	/// </summary>
	public class MapObjectExtendedType : MapObjectType
	{
		[FieldSerialize( "_images" )]
		private ImageListType images;
		/// <summary>
		/// Initialized to true to match DefaultValue(true) on the property; changing one without
		/// the other makes them disagree.
		/// </summary>
		[FieldSerialize( "_motionMap_BlockadePosition" )]
		private bool motionMap_BlockadePosition = true;
		[FieldSerialize( "_mouseSelectable" )]
		private bool mouseSelectable = false;
		/// <summary>
		/// Readonly and exposed without a setter, so callers edit this one list in place rather
		/// than replace it.
		/// </summary>
		[FieldSerialize( "propertyIDs" )]
		private readonly List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>> propertyIDs = new 
			List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>>(); [FieldSerialize("_sounds")]
		private SoundListType sounds;
		
		public ImageListType Images
		{
			get { return images; }
			set { images = value; }
		}
		
		[DefaultValue( true )]
		public bool MotionMap_BlockadePosition
		{
			// Goes through the virtual getter, so an override in a subclass changes what the
			// property returns.
			get { return GetMotionMap_BlockadePosition(); }
			set { SetMotionMap_BlockadePosition( value ); }
		}
		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual bool GetMotionMap_BlockadePosition()
		{
			return motionMap_BlockadePosition;
		}
		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual void SetMotionMap_BlockadePosition( bool value )
		{
			motionMap_BlockadePosition = value;
		}
		
		[DefaultValue( false )]
		public bool MouseSelectable
		{
			get { return GetMouseSelectable(); }
			set { SetMouseSelectable( value ); }
		}
		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual bool GetMouseSelectable()
		{
			return mouseSelectable;
		}
		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual void SetMouseSelectable( bool value )
		{
			mouseSelectable = value;
		}
		
		[TypeConverter(typeof(Engine.Utils.CollectionTypeConverter))]
		public List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>> PropertyIDs
		{
			get { return propertyIDs; }
		}
		
		public SoundListType Sounds
		{
			get { return sounds; }
			set { sounds = value; }
		}
	}
}
