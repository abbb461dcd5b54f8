/*
 * Declares a delegate nested in RemoteAccess that hands back its Activity through a ref parameter.
 */
namespace GameEntities
{
	public partial class RemoteAccess
	{
		public delegate void DeliverActivityDelegate( object o, ref Activity result );
	}
}
