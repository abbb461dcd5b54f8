namespace GameEntities
{
	/// <summary>
	/// A fixed gun emplacement.
	/// </summary>
	public class Turret : Unit
	{
	}
}
