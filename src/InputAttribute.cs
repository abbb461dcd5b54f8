/*
 * Declares a method-only attribute that marks input handlers with a bitwise flag set and an
 * integer priority; IsFlagsAllSet tests whether every requested bit is present.
 */
using System;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the attribute to mark input handlers.
	/// </summary>
	[AttributeUsage( AttributeTargets.Method )]
	public class InputAttribute : Attribute
	{
		[Flags]
		public enum Flag
		{
			IgnoreInheritedEvents = 0x01,
			MouseCoverRetained = 0x02,
			ContinueProcessing = 0x04,

			PriorityLowest = 0x10000000,
			PriorityBelowNormal = 0x20000000,
			PriorityAboveNormal = 0x40000000,
			PriorityHighest = 0x50000000,
		}

		Flag flags;
		int priority;

		public Flag Flags
		{
			get { return flags; }
		}

		public int Priority
		{
			get { return priority; }
		}

		public bool IsFlagsAllSet( Flag _flags )
		{
			// With flags 0x05 (IgnoreInheritedEvents|ContinueProcessing), testing 0x01 masks to
			// 0x01 and returns true, while testing 0x03 masks to 0x01 and returns false.
			return ( flags & _flags ) == _flags;
		}
	}
}
