using System;
using System.Collections.Generic;
using Engine.MapSystem;

namespace GameEntities
{
	public partial class RemoteAccess
	{
		/// <summary>
		/// Undefined sits in the middle and is what callers get when no handler answers.
		/// </summary>
		public enum Activity { InactiveAutonomous, Inactive, Undefined, Active, ActiveAutonomous };

		static DeliverActivityDelegate deliverActivity = null;
		public static event DeliverActivityDelegate DeliverActivity
		{
			add
			{
				// Subscription changes are locked on the RemoteAccess type to keep the delegate
				// list consistent.
				lock( typeof( RemoteAccess ) )
					deliverActivity = ( DeliverActivityDelegate )Delegate.Combine( deliverActivity, value );
			}
			remove
			{
				lock( typeof( RemoteAccess ) )
					deliverActivity = ( DeliverActivityDelegate )Delegate.Remove( deliverActivity, value );
			}
		}

		public static Activity GetActivity( object o )
		{
			Activity result = Activity.Undefined;

			// A null object or no subscriber yields Undefined. With several handlers, each sees
			// the value the one before it left, and the last one decides. The handlers are read
			// once, so a handler removed meanwhile on another thread leaves no null to call.
			DeliverActivityDelegate handlers = deliverActivity;
			if( o != null && handlers != null )
				handlers( o, ref result );

			return result;
		}
	}
}
