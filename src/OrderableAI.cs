/*
 * Gives unit AI a current order that derived classes store and replace through the abstract Order
 * property, and announces each change to listeners. After installing a new order, a derived class
 * calls InvokeOrderChangeEvent with the order it replaced. The per-instance OrderChange handlers
 * run first, then the handlers of the static Global.OrderChange event shared by every OrderableAI.
 * ForceReceiver and AggressiveMove are static, so one value is seen by all instances.
 */
using System;
using System.Collections.Generic;
using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.Utils;
using Engine.FileSystem;
using Engine.PhysicsSystem;
using Engine.EntitySystem;
using Engine.SoundSystem;

namespace GameEntities
{
	public abstract partial class OrderableAI : AI
	{
		[TypeField]
		OrderableAIType _type = null;

		/// <summary>
		/// Overridden for specification.
		/// </summary>
		public new OrderableAIType Type
		{
			get { return _type; }
		}

		//orders
		public abstract class GeneralOrder
		{
			public enum ResultValue
			{
				Accomplished,
				Failed,
				Aborted,
			}

			/// <summary>
			/// An order whose code never assigns a result reports Aborted.
			/// </summary>
			protected ResultValue result = ResultValue.Aborted;

			//

			protected GeneralOrder()
			{
			}

			public ResultValue Result
			{
				get { return result; }
			}
		}

		/// <summary>
		/// A class for describe the Order change events, that are registered for unit with presence <see cref="AI"/> inside.
		/// </summary>
		public class Global
		{
			static OrderChangeDelegate orderChange;
			public static event OrderChangeDelegate OrderChange
			{
				add
				{
					// Adding and removing share one lock, so concurrent subscriptions cannot drop
					// each other's handlers.
					lock ( typeof( Global ) )
						orderChange = (OrderChangeDelegate)Delegate.Combine( orderChange, value );
				}
				remove
				{
					lock ( typeof( Global ) )
						orderChange = (OrderChangeDelegate)Delegate.Remove( orderChange, value );
				}
			}

			protected static void InvokeOrderChangeEvent( GeneralOrder oldOrder,
				GeneralOrder.ResultValue oldOrderResult, GeneralOrder order, Unit orderPerformingUnit,
				OrderableAI orderPerformingAI )
			{
				if ( orderChange != null )
					orderChange( oldOrder, oldOrderResult, order, orderPerformingUnit, orderPerformingAI );
			}
		}

		/// <summary>
		/// A subclass of Global can call its protected static InvokeOrderChangeEvent, which
		/// OrderableAI itself cannot reach.
		/// </summary>
		class GlobalOrderChangeInvoker : Global
		{
			public static void Invoke( GeneralOrder oldOrder, GeneralOrder.ResultValue oldOrderResult,
				GeneralOrder order, Unit orderPerformingUnit, OrderableAI orderPerformingAI )
			{
				InvokeOrderChangeEvent( oldOrder, oldOrderResult, order, orderPerformingUnit, orderPerformingAI );
			}
		}

		/// <summary>
		/// Occurs when another order is setted for object.
		/// </summary>
		public event OrderChangeDelegate OrderChange;

		protected abstract void FillContextSensitiveActionDescriptor(
			ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor, 
			ContextSensitiveActionDescriptor.ContextIDValue contextID, ref string result);

		/// <summary>
		/// Reads Order as the new order, so call it only after the new order is installed; oldOrder
		/// must not be null because its Result is read.
		/// </summary>
		protected void InvokeOrderChangeEvent( GeneralOrder oldOrder )
		{
			if( OrderChange != null )
				OrderChange( oldOrder, oldOrder.Result, Order, ControlledObject, this );
			GlobalOrderChangeInvoker.Invoke( oldOrder, oldOrder.Result, Order, ControlledObject, this );
		}

		public abstract GeneralOrder Order
		{
			get;
			set;
		}

		public static OrderableAI ForceReceiver;

		public static bool AggressiveMove;
	}
}
