using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.UISystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="GameMap"/> entity type.
	/// </summary>
	public class GameMapType : MapType
	{
	}

	/// <summary>
	/// The game's map: the screen messages shown over it.
	/// </summary>
	public class GameMap : Map
	{
		readonly List<string> screenMessages = new List<string>();

		public static new GameMap Instance
		{
			get { return Map.Instance as GameMap; }
		}

		public static SettingsType Settings { get; set; }

		/// <summary>
		/// The screen's control manager, where windows are added.
		/// </summary>
		public static ScreenControlManager ControlManagerBridge
		{
			get { return ScreenControlManager.Instance; }
		}

		public GeneralWindow GameWindow { get; set; }
		public GameTypeHandler GameTypeHandler { get; set; }
		public CameraTypeHandler CameraTypeHandler { get; set; }
		public bool ShouldLoadCorporateDesktop { get; set; }
		/// <summary>
		/// Where collected objects fly to: the inventory's place in the scene.
		/// </summary>
		public Engine.MathEx.Vec3 InvertoryPos { get; set; }

		protected override void OnCreate()
		{
			base.OnCreate();
			// The map plays by the settings of the world's type.
			Settings = ( (GameWorldType)EntitySystemWorld.Instance.DefaultWorldType ).Settings;
			// The map's clock starts with the map: Simulation.TickTime takes its baseline at its first reading on a map.
			_ = Simulation.TickTime;
		}

		public IList<string> ScreenMessages
		{
			get { return screenMessages.AsReadOnly(); }
		}

		public void AddScreenMessage( string text )
		{
			screenMessages.Add( text );
			EngineConsole.Instance.Print( text );
		}

		/// <summary>
		/// The key of the hint the avatar gives.
		/// </summary>
		public string AvatarHelp { get; set; }

		/// <summary>
		/// Asks the game's window, through the screen messages, to show the named window.
		/// </summary>
		public void ShowWindow( string name )
		{
			AddScreenMessage( "ShowWindow:" + name );
		}
	}
}
