/*
 * Defines an entity type that holds a serialized list of action items, and an entity whose Type
 * property exposes that type, so the bindings live on the type rather than on each entity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.UISystem;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.PhysicsSystem;
using Engine.FileSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="InputBindings"/> entity type.
	/// </summary>
	public class InputBindingsType : EntityType
	{
		/// <summary>
		/// Serialized under the key "actions"; Actions has no setter, so callers change this list
		/// in place.
		/// </summary>
		[FieldSerialize( "actions" )]
		List<CollectionEditorType.ActionCollectionItem> actions = new List<CollectionEditorType.ActionCollectionItem>();


		[TypeConverter( typeof( Engine.Utils.CollectionTypeConverter ) )]
		public List<CollectionEditorType.ActionCollectionItem> Actions
		{
			get { return actions; }
		}
	}


	/// <summary>
	/// The entity of bindings among classes.
	/// </summary>
	public class InputBindings : Entity
	{
		[Entity.TypeField]
		InputBindingsType type;


		public InputBindingsType Type
		{
			get { return type; }
		}
	}
}
