using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines an resourceable property of object.
	/// </summary>
	public class PropertyIDType : EntityType
	{
	}
}
