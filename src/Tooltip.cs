using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// The entity class of <see cref="TooltipType"/> (a type file names its class by the entity class).
	/// </summary>
	public class Tooltip : Entity
	{
	}
}
