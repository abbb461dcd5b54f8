using Engine.Utils;
using GameCommon;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.BaseNpsType"/> object.
	/// </summary>
	public class BaseNpsType : GameCharacterType
	{
	}
}
