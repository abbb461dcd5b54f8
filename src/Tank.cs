namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Tank"/> entity type.
	/// </summary>
	public class TankType : UnitType
	{
	}

	/// <summary>
	/// A tracked vehicle.
	/// </summary>
	public class Tank : Unit
	{
	}
}
