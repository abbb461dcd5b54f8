using System;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// What a click under the mouse would do: the object or ground point hovered and the actions for them.
	/// </summary>
	public class ContextSensitiveActionDescriptor
	{
		public enum ContextIDValue
		{
			MyTeamBots,
			OwnFaction,
			EnemyFaction,
		}

		public MapObject MapObject;
		public Func<MapObject, bool> ActionOnMapObject;
		public Func<Vec3, bool> ActionOnPosition;
	}
}
