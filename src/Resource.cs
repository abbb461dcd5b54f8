/*
 * Declares a resource entity and its consumers as entity and type pairs, each entity exposing its
 * own typed Type. A ConsumerType points to a ConsumerGroupType through the serialized "group"
 * field.
 */
using System;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Base class for any resource type.
	/// </summary>
	public class Resource : Entity
	{
		[TypeField]
		ResourceType _type = null;

		public new ResourceType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Describes group of consumers.
		/// </summary>
		public class ConsumerGroup : Entity
		{
			[TypeField]
			ConsumerGroupType _type = null;

			public new ConsumerGroupType Type
			{
				get { return _type; }
			}
		}

		/// <summary>
		/// Defines the group of consumers.
		/// </summary>
		public class ConsumerGroupType : EntityType
		{
			protected override void OnLoaded()
			{
				base.OnLoaded();

				// Set after base.OnLoaded, so editor creation stays disabled for every loaded
				// consumer group type.
				AllowEditorCreate = false;
			}
		}

		public abstract class Consumer : Entity
		{
			[TypeField]
			ConsumerType _type = null;

			public new ConsumerType Type
			{
				get { return _type; }
			}
		}

		public abstract class ConsumerType : EntityType
		{
			[FieldSerialize( "group" )]
			private ConsumerGroupType group;

			public ConsumerGroupType Group
			{
				get { return group; }
				set { group = value; }
			}
		}
	}
}
