/*
 * Holds an entity type's tooltip setup, which is a latency value and a serialized list of windows,
 * each naming a window class and holding tooltip items with an ID and text. Loading the type calls
 * TooltipBox.Initialize. TooltipEditor offers the window class names and keeps the last list in a
 * static field, which ToString uses as a fallback.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.Utils;

namespace GameEntities
{
	public class TooltipType : EntityType
	{
		[FieldSerialize("latency")]
		float latency;

		[FieldSerialize("windows")]
		readonly List<TooltipWindowCollectionItem> windows = new List<TooltipWindowCollectionItem>();

		public TooltipType()
		{
		}

		[DefaultValue(0.0f)]
		public float Latency
		{
			get { return latency; }
			set { latency = value; }
		}

		[TypeConverter(typeof(CollectionTypeConverter))]
		public List<TooltipWindowCollectionItem> Windows
		{
			get { return windows; }
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Runs after base.OnLoaded, each time an entity type of this kind finishes loading.
			TooltipBox.Initialize();
		}

		public class TooltipWindowCollectionItem : CollectionEditorType.GenericStringListCollectionItem
		{
			[FieldSerialize("windowClass")]
			string windowClass;
			[FieldSerialize("tooltips")]
			readonly List<TooltipCollectionItem> tooltips = new List<TooltipCollectionItem>();

			public TooltipWindowCollectionItem()
			{
			}

			[TypeConverter(typeof(CollectionTypeConverter))]
			public List<TooltipCollectionItem> Tooltips
			{
				get { return tooltips; }
			}

			[Editor(typeof(TooltipEditor), typeof(System.Drawing.Design.UITypeEditor))]
			public string WindowClass
			{
				get { return windowClass; }
				set { windowClass = value; }
			}

			public override string ToString()
			{
				// A null WindowClass is set to the first cached editor item, so displaying an item
				// also assigns its value. An empty cached list throws here.
				if (WindowClass == null)
					WindowClass = TooltipEditor.items[0];
				return WindowClass;
			}

			public class TooltipCollectionItem : CollectionEditorType.GenericStringListCollectionItem
			{
				[FieldSerialize("id")]
				string id;
				[FieldSerialize("text")]
				string text;

				public TooltipCollectionItem()
				{
				}

				public string ID
				{
					get { return id; }
					set { id = value; }
				}

				public string Text
				{
					get { return text; }
					set { text = value; }
				}

				public override string ToString()
				{
					// For example, ID "a" and Text "b" give "a [b]", ID alone gives "a " with a
					// trailing space, and both empty give "".
					return (string.IsNullOrEmpty(ID) ? "" : ID + " ") + (string.IsNullOrEmpty(Text) ? "" : "[" + Text + "]");
				}
			}
		}

		public class TooltipEditor : CollectionEditorType.GenericStringListEditor
		{
			/// <summary>
			/// The static initializer fills items before any editor runs, and each GetItems call
			/// rebuilds and replaces the list.
			/// </summary>
			internal static List<string> items = PopulateStringListFromBaseClass(typeof(GeneralWindow));

			public TooltipEditor() { }

			public override List<string> GetItems()
			{
				var list = PopulateStringListFromBaseClass(typeof(GeneralWindow));
				items = list;
				return list;
			}
		}
	}
}
