// Stand-in for the game engine's API: Engine.Serialization. A file only imports the namespace; no member is used.
namespace Engine.Serialization
{
	public static class SerializationNamespace
	{
	}
}
