using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// A class of work with a highlight of the objects.
	/// </summary>
    public static class Marker
	{
		/// <summary>
		/// Sets the Normal state.
		/// </summary>
		public static void SetNormalState(MapObject obj, bool value)
		{
			// The direct cast throws InvalidCastException for objects that are not
			// MapObjectExtended, and passes null through to a NullReferenceException.
			MapObjectExtended mapObj = (MapObjectExtended)obj;
			mapObj.Marker_SetNormalState(value);
		}

		/// <summary>
		/// Sets the Emphasized state.
		/// </summary>
		public static void SetEmphasizedState(MapObject obj, bool value)
		{
			MapObjectExtended mapObj = (MapObjectExtended)obj;
			mapObj.Marker_SetEmphasizedState(value);
		}
	}
}
