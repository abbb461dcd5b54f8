namespace GameEntities
{
	/// <summary>
	/// A tree (type <see cref="eTreeType"/>): an <see cref="eBase"/> that <see cref="eFlex"/> creatures find and eat.
	/// </summary>
	public class eTree : eBase
	{
	}
}
