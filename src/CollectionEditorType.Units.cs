using Engine.EntitySystem;

namespace GameEntities
{
	public static partial class CollectionEditorType
	{
		/// <summary>
		/// An image of an image list: a texture file.
		/// </summary>
		public class TextureCollectionItem
		{
			[EntityType.FieldSerialize( "texture" )]
			string texture;
		}
	}
}
