using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a group of influences, which a <see cref="BlockInfluenceGroupInfluence"/> can block.
	/// </summary>
	public class InfluenceGroupType : EntityType
	{
	}

	public class InfluenceGroup : Entity
	{
	}

	/// <summary>
	/// Defines the <see cref="Influence"/> entity type.
	/// </summary>
	public class InfluenceType : EntityType
	{
		[FieldSerialize( "level" )]
		float level;

		[FieldSerialize( "group" )]
		InfluenceGroupType group;

		public float Level
		{
			get { return level; }
			set { level = value; }
		}

		public InfluenceGroupType Group
		{
			get { return group; }
			set { group = value; }
		}
	}

	/// <summary>
	/// A timed effect on a <see cref="Dynamic"/>: a child of it, deleted when its time is over.
	/// </summary>
	public class Influence : Entity
	{
		[TypeField]
		InfluenceType _type = null;

		float remainingTime;

		public new InfluenceType Type
		{
			get { return _type; }
		}

		public float RemainingTime
		{
			get { return remainingTime; }
		}

		/// <summary>
		/// False when a <see cref="BlockInfluenceGroupInfluence"/> on the parent blocks the type's group at its level.
		/// </summary>
		public static bool IsCanAdd( InfluenceType type, Dynamic parent, Unit sourceUnit )
		{
			foreach( Entity child in parent.Children )
			{
				BlockInfluenceGroupInfluence block = child as BlockInfluenceGroupInfluence;
				if( block != null && !block.IsSetDeleted && IsBlocked( type, block.Type ) )
					return false;
			}
			return true;
		}

		static bool IsBlocked( InfluenceType type, BlockInfluenceGroupInfluenceType blockType )
		{
			return type.Group != null && type.Group == blockType.BlockedInfluenceGroup && type.Level <= blockType.BlockUpToLevel;
		}

		public static Influence Add( InfluenceType type, Dynamic parent, float time, Unit sourceUnit )
		{
			if( !IsCanAdd( type, parent, sourceUnit ) )
				return null;

			BlockInfluenceGroupInfluenceType blockType = type as BlockInfluenceGroupInfluenceType;
			if( blockType != null && blockType.RemoveExistingBlockedInfluences )
			{
				foreach( Entity child in parent.Children )
				{
					Influence influence = child as Influence;
					if( influence != null && IsBlocked( influence.Type, blockType ) )
						influence.SetShouldDelete();
				}
			}

			Influence result = (Influence)Entities.Instance.Create( type, parent );
			result.remainingTime = time;
			result.PostCreate();
			return result;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			AddTimer();
			//counted down after the tick: the subclasses' OnTick reads the time left with the running tick
			Tick += delegate { remainingTime -= TickDelta; };
		}

		protected override void OnTick()
		{
			base.OnTick();

			//the last tick is the one that leaves less than half a tick: the float countdown drifts off TickDelta's multiples
			if( remainingTime < TickDelta * 1.5f )
				SetShouldDelete();
		}
	}
}
