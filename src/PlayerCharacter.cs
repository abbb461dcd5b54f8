namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="PlayerCharacter"/> entity type.
	/// </summary>
	public class PlayerCharacterType : UnitType
	{
	}

	/// <summary>
	/// The character the player walks with.
	/// </summary>
	public class PlayerCharacter : Unit
	{
	}
}
