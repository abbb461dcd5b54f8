using Engine.Utils;
using GameCommon;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.AdvancedAIType"/> object.
	/// </summary>
	public class AdvancedAIType : AIType
	{
	}
}
