/*
 * Adds a constructor to SheathedWeapon that stores the given index in Index.
 */
namespace GameEntities
{
	public partial class UseWeaponInfluence
	{
		public partial class SheathedWeapon
		{
			public SheathedWeapon( int index )
			{
				Index = index;
			}
		}
	}
}
