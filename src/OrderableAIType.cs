using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines <see cref="OrderableAI"/> for <see cref="Unit"/>.
	/// </summary>
	public abstract class OrderableAIType : AIType
	{
	}
}
