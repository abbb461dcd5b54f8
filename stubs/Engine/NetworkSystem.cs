// Stand-in for the game engine's API: networking in single mode (no remote worlds; messages go nowhere).
using System;
using System.Collections.Generic;

namespace Engine.NetworkSystem
{
	public static class NetworkSystemNamespace
	{
	}
}

namespace Engine.EntitySystem
{
	public enum NetworkDirections
	{
		ToClient,
	}

	[AttributeUsage( AttributeTargets.Method )]
	public class NetworkReceiveAttribute : Attribute
	{
		public NetworkReceiveAttribute( NetworkDirections direction, ushort messageIdentifier ) { }
	}

	public class RemoteEntityWorld
	{
	}

	public class SendDataWriter
	{
		public void Write( bool value )
		{
		}

		public void Write( Engine.MathEx.Vec3 value )
		{
		}
	}

	public class ReceiveDataReader
	{
		Queue<object> values = new Queue<object>();

		public bool ReadBoolean()
		{
			// Nothing fills the queue, so this always gives false rather than reading received
			// message data.
			return values.Count > 0 && (bool)values.Dequeue();
		}

		public bool Complete()
		{
			return values.Count == 0;
		}
	}
}
