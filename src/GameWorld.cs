using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="GameWorld"/> entity type.
	/// </summary>
	public class GameWorldType : WorldType
	{
		[FieldSerialize( "settings" )]
		SettingsType settings;

		public SettingsType Settings
		{
			get { return settings; }
			set { settings = value; }
		}
	}

	/// <summary>
	/// The game's world: takes requests for an autosave and for an encounter.
	/// </summary>
	public class GameWorld : World
	{
		bool shouldForceAutosave;
		bool shouldDetermineEncounter;

		public static new GameWorld Instance
		{
			get { return World.Instance as GameWorld; }
		}

		public bool ShouldForceAutosave
		{
			get { return shouldForceAutosave; }
		}

		public bool ShouldDetermineEncounter
		{
			get { return shouldDetermineEncounter; }
		}

		public void SetShouldForceAutosave()
		{
			shouldForceAutosave = true;
		}

		public void SetShouldDetermineEncounter( bool value )
		{
			shouldDetermineEncounter = value;
		}
	}
}
