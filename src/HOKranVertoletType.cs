namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="HOKranVertolet"/> entity type.
	/// </summary>
	public class HOKranVertoletType : HOCollectedType
	{

	}
}
