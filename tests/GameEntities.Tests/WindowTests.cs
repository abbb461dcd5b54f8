/*
 * Drives UI windows and the handlers that the game window forwards events to: the credits roll,
 * menu exit keys, tooltips, and attaching camera and game handlers. It also covers reloading
 * settings and health bars that depend on settings. Tests add windows to ScreenControlManager,
 * move the mouse through EngineApp, send keys, and advance time with Entities.Instance.Tick, which
 * also updates the UI. GameHandler and CameraHandler record the callbacks that reach them, so a
 * test can tell which handler is current and in what order the callbacks arrive.
 */
using System.Linq;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Xunit;

namespace GameEntities.Tests
{
	public class WindowTests
	{
		class TestMenu : GeneralMenuWindow { }
		/// <summary>
		/// Appends one letter per callback, so the string shows both which callbacks arrived and
		/// their order.
		/// </summary>
		class GameHandler : GameTypeHandler
		{
			public string Seen = "";
			protected override void OnTick( EControl owner, float delta ) { Seen += "T"; }
			protected override void OnRender( EControl owner, GuiRenderer renderer ) { Seen += "R"; }
			protected override void OnMouseMove( EControl owner ) { Seen += "M"; }
		}
		class CameraHandler : CameraTypeHandler
		{
			/// <summary>
			/// Counts ticks to show whether this handler is still hooked.
			/// </summary>
			public int Ticks;
			protected override void OnTick( EControl owner, float delta ) { Ticks++; }
		}

		static ScreenControlManager Screen { get { return ScreenControlManager.Instance; } }

		/// <summary>
		/// Handlers and tooltips work against the map's game window, so the window is registered on
		/// GameMap before it is shown.
		/// </summary>
		static GeneralWindow OpenGameWindow( GeneralWindow window )
		{
			GameMap.Instance.GameWindow = window;
			Screen.Controls.Add( window );
			return window;
		}

		[Fact]
		public void CreditsFadeInRollToTheEndShowFinalTextsAndCloseOnEscape()
		{
			TestWorld.Start( withMap: true );
			CreditsWindow credits = new CreditsWindow();
			Screen.Controls.Add( credits );
			Control root = (Control)credits.Controls[ 0 ];
			Control slide = root.Controls[ "masterSlide" ];
			// The first two text boxes are skipped, and the rest are the closing lines. Each is
			// checked with its alignment and font height, formatted invariantly so the decimal
			// point doesn't depend on culture.
			Assert.Equal( new[] { "The End Center 0.075", "Made with care Left 0.035", "Thanks for playing Right 0.035" },
				slide.Controls.OfType<TextBox>().Skip( 2 ).Select( line => line.Text + " " + line.TextHorizontalAlign + " " + line.Font.Height.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) );
			Assert.EndsWith( "tomas_verrin_-_the_fear.ogg", SoundWorld.Instance.LastSoundPlayed );

			Entities.Instance.Tick( 1 );
			Assert.False( EntitySystemWorld.Instance.Simulation );
			// After one second the credits have paused the simulation and faded in to about half
			// opacity, while the final texts are still hidden.
			Assert.InRange( root.ColorMultiplier.Alpha, 0.45f, 0.55f );
			Assert.Equal( 0, root.Controls[ "final1" ].ColorMultiplier.Alpha );

			Entities.Instance.Tick( 60 );
			// After a minute the slide has scrolled to its end near -250, and the final text is
			// fully shown.
			Assert.InRange( slide.Position.Value.Y, -251, -250 );
			Assert.Equal( 1, root.Controls[ "final1" ].ColorMultiplier.Alpha );
			Assert.Equal( "by Jon Harlow", root.Controls[ "final2" ].Text );

			// Escape is handled on key up. The window leaves the screen on the next tick and sets
			// ShouldLoadCorporateDesktop.
			Assert.True( Screen.DoKeyUp( new KeyEvent( EKeys.Escape ) ) );
			Entities.Instance.Tick( 0.1f );
			Assert.DoesNotContain( credits, Screen.Controls );
			Assert.True( GameMap.Instance.ShouldLoadCorporateDesktop );
		}

		[Fact]
		public void MenuExitClosesTheWindowOnTheKeyBoundToIt()
		{
			TestWorld.Start( withMap: true );
			TestMenu menu = new TestMenu();
			Screen.Controls.Add( menu );
			// Q is not bound, so that key goes unhandled; Escape is bound, and the menu closes on
			// the next tick.
			Assert.False( Screen.DoKeyDown( new KeyEvent( EKeys.Q ) ) );
			Assert.True( Screen.DoKeyDown( new KeyEvent( EKeys.Escape ) ) );
			Entities.Instance.Tick( 0.1f );
			Assert.DoesNotContain( menu, Screen.Controls );
		}

		[Fact]
		public void TooltipTypeFileStartsTheBoxWhichShowsTheControlsTextAndNothingForEmptyText()
		{
			TestWorld.Start( withMap: true );
			GeneralWindow window = OpenGameWindow( new GeneralWindow() );
			// ok covers screen 0.1 to 0.3 on both axes and cancel covers x 0.6 to 0.8; each mouse
			// position below falls inside one of them.
			foreach( string name in new[] { "ok", "cancel" } )
				window.Controls.Add( new Control { Name = name, Position = new EControl.ScaleValue( EControl.ScaleType.Screen, new Vec2( name == "ok" ? 0.1f : 0.6f, 0.1f ) ),
					Size = new EControl.ScaleValue( EControl.ScaleType.Screen, new Vec2( 0.2f, 0.2f ) ) } );
			// With a game handler attached, ticking creates the single TooltipBox that the test
			// looks up.
			new GameHandler().SetAttached( null );

			EngineApp.Instance.MousePosition = new Vec2( 0.2f, 0.2f );
			Entities.Instance.Tick( 0.2f );
			TooltipBox box = Screen.Controls.OfType<TooltipBox>().Single();
			Assert.Equal( "Accept the changes", box.Text );
			Assert.True( box.Visible );

			EngineApp.Instance.MousePosition = new Vec2( 0.7f, 0.2f );
			Entities.Instance.Tick( 0.2f );
			// Over cancel, whose text is empty, the box clears its text and hides.
			Assert.Null( box.Text );
			Assert.False( box.Visible );
		}

		[Fact]
		public void TooltipShowsOnlyAfterTheTypesLatency()
		{
			TestWorld.Start( withMap: true );
			( (TooltipType)EntityTypes.Instance.GetByName( "Tooltip" ) ).Latency = 0.5f;
			OpenGameWindow( new GeneralWindow() ).Controls.Add( new Control { Name = "ok", Position = new EControl.ScaleValue( EControl.ScaleType.Screen, new Vec2( 0.1f, 0.1f ) ),
				Size = new EControl.ScaleValue( EControl.ScaleType.Screen, new Vec2( 0.2f, 0.2f ) ) } );
			new GameHandler().SetAttached( null );

			EngineApp.Instance.MousePosition = new Vec2( 0.2f, 0.2f );
			Entities.Instance.Tick( 0.2f );
			TooltipBox box = Screen.Controls.OfType<TooltipBox>().Single();
			// 0.2 s is under the 0.5 s latency, so nothing shows yet; at 0.6 s in total the text
			// appears.
			Assert.Null( box.Text );
			Entities.Instance.Tick( 0.4f );
			Assert.Equal( "Accept the changes", box.Text );
		}

		[Fact]
		public void SetAttachedMakesTheHandlerCurrentAndUnhooksThePreviousOne()
		{
			TestWorld.Start( withMap: true );
			OpenGameWindow( new GeneralWindow() );
			CameraHandler first = new CameraHandler();
			CameraHandler second = new CameraHandler();
			first.SetAttached();
			// Attaching the second handler replaces and unhooks the first. In 0.1 s, three ticks
			// of 1/30 s reach only the second.
			second.SetAttached();
			Entities.Instance.Tick( 0.1f );
			Assert.Same( second, GameMap.Instance.CameraTypeHandler );
			Assert.Equal( 0, first.Ticks );
			Assert.Equal( 3, second.Ticks );
		}

		[Fact]
		public void GameHandlerGetsTheWindowsTickRenderAndMouseMoveWhileCurrent()
		{
			TestWorld.Start( withMap: true );
			OpenGameWindow( new GeneralWindow() );
			GameHandler first = new GameHandler();
			GameHandler second = new GameHandler();
			first.SetAttached( null );
			second.SetAttached( null );
			EngineApp.Instance.MousePosition = new Vec2( 0.3f, 0.3f );
			// One tick delivers mouse move, tick and render, in that order, and all of them go to
			// the current handler.
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.Same( second, GameMap.Instance.GameTypeHandler );
			Assert.Equal( "", first.Seen );
			Assert.Equal( "MTR", second.Seen );
		}

		[Fact]
		public void SettingsAreReloadedForMapAndWorldWhenTheMapIsDestroyed()
		{
			TestWorld.Start( withMap: true );
			SettingsType old = GameMap.Settings;
			OpenGameWindow( new GeneralWindow() );
			new GameHandler().SetAttached( null );
			// Deleting the map and then ticking reloads the Settings type, and the world's default
			// type gets the same instance.
			GameMap.Instance.SetDeleted();
			Entities.Instance.Tick( 0.1f );
			Assert.NotSame( old, GameMap.Settings );
			Assert.Equal( "Settings", GameMap.Settings.Name );
			Assert.Same( GameMap.Settings, ( (GameWorldType)EntitySystemWorld.Instance.DefaultWorldType ).Settings );
		}

		[Fact]
		public void HealthBarsShowForAFactionAddedToSettingsLoadedWithoutFactions()
		{
			TestWorld.Start( withMap: true );
			// Settings created from nothing list no factions, so no bar is drawn until the unit's
			// faction is added; the next tick then draws its three quads.
			GameMap.Settings = (SettingsType)EntityTypes.Instance.ManualCreateType( "NoFactions", EntityTypes.Instance.GetClassInfoByEntityClassName( "Settings" ) );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.Empty( Screen.LastRenderer.Quads );

			GameMap.Settings.Appearance_HealthBar_ShowForFactions.Add( new CollectionEditorType.EntityTypeCollectionItem<FactionType> { EntityType = unit.Intellect.Faction } );
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.Equal( 3, Screen.LastRenderer.Quads.Count );
		}
	}
}
