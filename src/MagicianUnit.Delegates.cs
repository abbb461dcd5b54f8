/*
 * Declares a delegate type nested in MagicianUnit that takes nothing and returns nothing.
 */
namespace GameEntities
{
	public partial class MagicianUnit
	{
		public delegate void BreakSpellDelegate();
	}
}
