/*
 * Declares a type with no members of its own; everything comes from HOCollectedType.
 */
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.Utils;


namespace GameEntities
{
	public class HOCraneType : HOCollectedType
	{
	}
}
