using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using Engine.EntitySystem;
using Engine.UISystem;

namespace GameEntities
{
	/// <summary>
	/// The item classes of the editor's collection lists, and the editors that fill them.
	/// Partial, so that each area adds the items its types use.
	/// </summary>
	public static partial class CollectionEditorType
	{
		public class EntityTypeCollectionItem<T> where T : EntityType
		{
			[EntityType.FieldSerialize( "entityType" )]
			T entityType;

			public T EntityType
			{
				get { return entityType; }
				set { entityType = value; }
			}
		}

		/// <summary>
		/// A key bound to an action: the [Input] method of that name, called with Value.
		/// </summary>
		public class ActionCollectionItem
		{
			[EntityType.FieldSerialize( "name" )]
			string name;
			[EntityType.FieldSerialize( "key" )]
			EKeys key;
			[EntityType.FieldSerialize( "value" )]
			string value;

			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public EKeys Key
			{
				get { return key; }
				set { key = value; }
			}

			public string Value
			{
				get { return value; }
				set { this.value = value; }
			}
		}

		public class RandomSoundCollectionItem
		{
			[EntityType.FieldSerialize( "sound" )]
			string sound;
		}

		public class GenericStringListCollectionItem
		{
		}

		/// <summary>
		/// Drop-down of strings for the property grid.
		/// </summary>
		public class GenericStringListEditor : UITypeEditor
		{
			public virtual List<string> GetItems()
			{
				return new List<string>();
			}

			/// <summary>
			/// The names of the classes derived from baseClass in its assembly.
			/// </summary>
			public static List<string> PopulateStringListFromBaseClass( Type baseClass )
			{
				return baseClass.Assembly.GetTypes().Where( t => t.IsSubclassOf( baseClass ) ).Select( t => t.Name ).ToList();
			}
		}
	}
}
