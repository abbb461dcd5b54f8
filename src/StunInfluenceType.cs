using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="StunInfluenceType"/> entity type.
	/// </summary>
	public class StunInfluenceType : SetConditionInfluenceType
	{
	}
}
