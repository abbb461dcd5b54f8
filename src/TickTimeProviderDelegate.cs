/*
 * Declares a delegate type that takes nothing and returns a double.
 */
namespace GameEntities
{
	public delegate double TickTimeProviderDelegate();
}
