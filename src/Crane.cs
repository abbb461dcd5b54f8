namespace GameEntities
{
	/// <summary>
	/// A vehicle with a lifting boom.
	/// </summary>
	public class Crane : Unit
	{
	}
}
