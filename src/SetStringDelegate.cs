/*
 * Declares a delegate type that takes one string and returns nothing.
 */
namespace GameEntities
{
	public delegate void SetStringDelegate( string value );
}
