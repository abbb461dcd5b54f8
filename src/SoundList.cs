using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.Utils;
using Engine.MapSystem;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Represents an entity that uses a collection of random sounds defined in the <see cref="SoundListType"/> entity type.
	/// </summary>
	public class SoundList : Entity
	{
		[TypeField]
		SoundListType _type = null;

		/// <summary>
		/// Gives read access to the type that declares this entity's sound collection.
		/// </summary>
		public SoundListType Type { get { return _type; } }
	}

	/// <summary>
	/// Defines a type of the <see cref="SoundList"/> entity.
	/// </summary>
	public class SoundListType : EntityType
	{
		/// <summary>
		/// The list is saved under the "_sounds" name and is readonly, so editors change its
		/// contents and never replace the instance.
		/// </summary>
		[FieldSerialize( "_sounds" )]
		readonly List<CollectionEditorType.RandomSoundCollectionItem> sounds = new List<CollectionEditorType.RandomSoundCollectionItem>();

		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public List<CollectionEditorType.RandomSoundCollectionItem> Sounds { get { return sounds; } }
	}
}
