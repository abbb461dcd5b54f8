namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Turret"/> entity type.
	/// </summary>
	public class TurretType : UnitType
	{
	}

	/// <summary>
	/// A fixed gun emplacement.
	/// </summary>
	public class Turret : Unit
	{
	}
}
