using System.Collections.Generic;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// A list of images (icons) that types refer to.
	/// </summary>
	public class ImageListType : EntityType
	{
		[FieldSerialize( "images" )]
		readonly List<CollectionEditorType.TextureCollectionItem> images = new List<CollectionEditorType.TextureCollectionItem>();

		public List<CollectionEditorType.TextureCollectionItem> Images
		{
			get { return images; }
		}
	}
}
