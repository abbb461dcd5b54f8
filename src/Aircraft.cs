namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Aircraft"/> entity type.
	/// </summary>
	public class AircraftType : UnitType
	{
	}

	/// <summary>
	/// A flying unit.
	/// </summary>
	public class Aircraft : Unit
	{
	}
}
