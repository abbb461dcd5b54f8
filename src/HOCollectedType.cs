/*
 * Declares two empty type classes: HOCollectedType on DynamicType and HOSheepType on
 * HOCollectedType.
 */
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.PhysicsSystem;

namespace GameEntities
{
	public class HOCollectedType : DynamicType
	{
	}

	public class HOSheepType : HOCollectedType
	{
	}
}
