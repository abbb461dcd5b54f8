namespace GameEntities
{
	/// <summary>
	/// A flying unit.
	/// </summary>
	public class Aircraft : Unit
	{
	}
}
