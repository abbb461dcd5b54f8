namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Crane"/> entity type.
	/// </summary>
	public class CraneType : UnitType
	{
	}

	/// <summary>
	/// A vehicle with a lifting boom.
	/// </summary>
	public class Crane : Unit
	{
	}
}
