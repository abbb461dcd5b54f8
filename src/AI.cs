using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines an <see cref="AI"/> entity type.
	/// </summary>
	public class AIType : IntellectType
	{
	}

	/// <summary>
	/// An intellect run by the computer.
	/// </summary>
	public class AI : Intellect
	{
	}
}
