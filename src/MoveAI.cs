using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// An AI that moves its unit to the point (or object) of its order.
	/// </summary>
	public class MoveAI : OrderableAI
	{
		const int throttleableSectionsPerTick = 10;
		static float throttleTickTime = -1;
		static int throttleableSections;

		GeneralOrder order;
		readonly MoveOrder defaultOrder = new MoveOrder( (MapObject)null );

		/// <summary>
		/// The unit stands still until this tick time.
		/// </summary>
		protected float stopUntilTickTime;

		protected virtual MoveOrder DefaultOrder
		{
			get { return defaultOrder; }
		}

		public override GeneralOrder Order
		{
			get { return order; }
			set
			{
				GeneralOrder oldOrder = order;
				order = value ?? DefaultOrder;
				if( order is MoveOrder )
					( (MoveOrder)order ).parent = this;
				if( oldOrder != null )
					InvokeOrderChangeEvent( oldOrder );
			}
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( order == null )
				Order = null;
			AddTimer();
		}

		protected override void OnTick()
		{
			base.OnTick();

			MoveOrder moveOrder = order as MoveOrder;
			if( ControlledObject == null || moveOrder == null )
				return;
			moveOrder.Tick();
			if( ControlledObject != null )
				TickOrderIdle( ControlledObject.Position.ToVec2() );
		}

		/// <summary>
		/// Called each tick after the order, for what the AI does besides its order.
		/// </summary>
		protected virtual void TickOrderIdle( Vec2 controlledObjectPosition )
		{
		}

		protected override void FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor,
			ContextSensitiveActionDescriptor.ContextIDValue contextID, ref string result )
		{
			contextSensitiveActionDescriptor.ActionOnPosition = MovePosition;
			result = "";
		}

		static bool MovePosition( Vec3 position )
		{
			ForceReceiver.Order = new MoveOrder( position );
			return true;
		}

		/// <summary>
		/// Lets a limited number of AIs do costly work (a target search) in one tick.
		/// </summary>
		public static bool EnterThrottleableSection( MoveAI ai )
		{
			if( throttleTickTime != Entities.Instance.TickTime )
			{
				throttleTickTime = Entities.Instance.TickTime;
				throttleableSections = 0;
			}
			if( throttleableSections >= throttleableSectionsPerTick )
				return false;
			throttleableSections++;
			return true;
		}

		public static void LeaveThrottleableSection()
		{
		}

		/// <summary>
		/// Move to a point or follow an object; the order is accomplished on arrival and the AI takes its default order.
		/// </summary>
		public class MoveOrder : GeneralOrder
		{
			internal MoveAI parent;
			readonly MapObject target;
			readonly Vec3 position;

			public MoveOrder( Vec3 position )
			{
				this.position = position;
			}

			public MoveOrder( MapObject target )
			{
				this.target = target;
				position = new Vec3( float.NaN, float.NaN, float.NaN );
			}

			public MoveAI Parent
			{
				get { return parent; }
			}

			public MapObject Target
			{
				get { return target; }
			}

			public Vec2 ControlledObjectPosition
			{
				get { return parent.ControlledObject.Position.ToVec2(); }
			}

			internal void Tick()
			{
				TickOrder();
			}

			protected virtual void TickOrder()
			{
				Unit unit = parent.ControlledObject;
				Vec3 destination = target != null ? target.Position : position;
				if( float.IsNaN( destination.X ) || Simulation.TickTime < parent.stopUntilTickTime )
					return;

				Vec2 offset = destination.ToVec2() - unit.Position.ToVec2();
				float distance = (float)Math.Sqrt( offset.LengthSqr() );
				// A body-movement unit's type holds its speed in its module's properties.
				UnitWithBodyMovementType bodyType = unit.Type as UnitWithBodyMovementType;
				float step = ( bodyType != null ? bodyType.BodyMovementModuleProperties.MaxVelocity : unit.Type.MaxVelocity ) * Entity.TickDelta;
				if( distance <= step )
				{
					unit.Position = new Vec3( destination.X, destination.Y, unit.Position.Z );
					result = ResultValue.Accomplished;
					parent.Order = null;
					return;
				}
				unit.SetTurnToPosition( new Vec3( destination.X, destination.Y, unit.Position.Z ) );
				unit.Position += new Vec3( offset.X, offset.Y, 0 ) * ( step / distance );
			}

			public static bool IsInRange( MapObject mapObject, Vec2 position, float radius, MoveAI ai )
			{
				return ( mapObject.Position.ToVec2() - position ).LengthSqr() <= radius * radius;
			}

			/// <summary>
			/// The map objects within the radius, but the order's own unit.
			/// </summary>
			public static IEnumerable<MapObject> GetObjects( Vec2 position, float radius, MoveOrder order )
			{
				List<MapObject> result = new List<MapObject>();
				foreach( Entity entity in Map.Instance.Children )
				{
					MapObject mapObject = entity as MapObject;
					if( mapObject != null && mapObject != order.Parent.ControlledObject && IsInRange( mapObject, position, radius, order.Parent ) )
						result.Add( mapObject );
				}
				return result;
			}

			public static bool IsDefaultOrder( MoveAI ai, GeneralOrder order )
			{
				return order == ai.DefaultOrder;
			}
		}

		public class RemoteAccess : GameEntities.RemoteAccess
		{
		}
	}
}
