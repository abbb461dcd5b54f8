/*
 * Adds to the move AI type a serialized list of target-priority property ID filters. The list is
 * exposed through a getter only.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="AttackAIType"/>.
	/// </summary>
	public class AttackAIType : MoveAIType
	{
		[FieldSerialize( "targetPriorityPropertyIDFilters" )]
		List<CollectionEditorType.PropertyIDFilterCollectionItem> targetPriorityPropertyIDFilters = new List<CollectionEditorType.PropertyIDFilterCollectionItem>();

		/////////////////////////////////////////

		[TypeConverter( typeof( Engine.Utils.CollectionTypeConverter ) )]
		public List<CollectionEditorType.PropertyIDFilterCollectionItem> TargetPriorityPropertyIDFilters
		{
			// There is no setter, so the list created with the object stays the same instance;
			// callers can only change its items.
			get { return targetPriorityPropertyIDFilters; }
		}
	}
}
