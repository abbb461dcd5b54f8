using System.Collections.Generic;
using System.Drawing.Design;
using Engine.EntitySystem;

namespace GameEntities
{
	public static partial class CollectionEditorType
	{
		/// <summary>
		/// A slot of an entity type, in use or not.
		/// </summary>
		public class EntityTypeSlotCollectionItem<T> : EntityTypeCollectionItem<T> where T : EntityType
		{
			[EntityType.FieldSerialize( "inUse" )]
			bool inUse;

			public bool InUse
			{
				get { return inUse; }
				set { inUse = value; }
			}
		}

		/// <summary>
		/// A property ID with the multiplier it gives.
		/// </summary>
		public class PropertyIDFilterCollectionItem : EntityTypeCollectionItem<PropertyIDType>
		{
			[EntityType.FieldSerialize( "multiplier" )]
			float multiplier = 1;

			public float Multiplier
			{
				get { return multiplier; }
				set { multiplier = value; }
			}
		}

		/// <summary>
		/// An effect of a weapon mode, weighted per property ID of the object it hits.
		/// </summary>
		public class EffectCollectionItem
		{
			[EntityType.FieldSerialize( "propertyIDFilters" )]
			List<PropertyIDFilterCollectionItem> propertyIDFilters = new List<PropertyIDFilterCollectionItem>();

			/// <summary>
			/// The product of the multipliers of the filters matching the given property IDs; 1 when none matches.
			/// </summary>
			public float GetPropertyIDFilteredMultiplier( List<EntityTypeCollectionItem<PropertyIDType>> propertyIDs )
			{
				float result = 1;
				foreach( EntityTypeCollectionItem<PropertyIDType> propertyID in propertyIDs )
				{
					foreach( PropertyIDFilterCollectionItem filter in propertyIDFilters )
					{
						if( propertyID.EntityType == filter.EntityType )
						{
							result *= filter.Multiplier;
							break;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// A sound to play, with its pitch, priority and volume.
		/// </summary>
		public struct SoundCollectionItem
		{
			[EntityType.FieldSerialize( "sound" )]
			string sound;
			[EntityType.FieldSerialize( "pitch" )]
			float pitch;
			[EntityType.FieldSerialize( "priority" )]
			float priority;
			[EntityType.FieldSerialize( "volume" )]
			float volume;

			public string Sound
			{
				get { return sound; }
			}

			public float Pitch
			{
				get { return pitch; }
			}

			public float Priority
			{
				get { return priority; }
			}

			public float Volume
			{
				get { return volume; }
			}
		}

		/// <summary>
		/// Chooses an animation name in the property grid.
		/// </summary>
		public class AnimationEditor : UITypeEditor
		{
		}
	}
}
