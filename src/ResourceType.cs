using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a kind of resource that spells spend (see <see cref="ResourceRegenerator"/>).
	/// </summary>
	public class ResourceType : EntityType
	{
	}
}
