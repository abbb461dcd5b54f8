/*
 * Checks the Simulation clock and pause counter, ToggleSceneManager's hiding and fade-timed swap
 * of matching objects, and HelperPoint snapping to terrain. It also covers ParentLifeTime deleting
 * its parent and BlinkGridType's GridSize check. Simulation.Running, Simulation.AllowPause and
 * ToggleSceneManager.OnToggle are static, so tests that change them restore them in finally
 * blocks. TestWorld.Output runs an action and returns what it printed, which lets tests assert
 * logged messages and warnings.
 */
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Xunit;

namespace GameEntities.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// By the test's arithmetic, the first one-second tick adds only Entity.TickDelta, the
		/// second running second adds 1, the 2 paused seconds add nothing and the last second adds
		/// 1. In total that is TickDelta + 1 + 0 + 1 = 2 + TickDelta.
		/// </summary>
		[Fact]
		public void SimulationTickTimeLeavesOutPausedTime()
		{
			TestWorld.Start( withMap: true );
			Assert.Equal( 0, Simulation.TickTime );
			Entities.Instance.Tick( 1 );
			Assert.Equal( Entity.TickDelta, Simulation.TickTime, 5 );
			Entities.Instance.Tick( 1 );
			Simulation.Running = false;
			Entities.Instance.Tick( 2 );
			Simulation.Running = true;
			Entities.Instance.Tick( 1 );
			Assert.Equal( 2 + Entity.TickDelta, Simulation.TickTime, 3 );
		}

		/// <summary>
		/// A pause undone before the next tick must cost no time, so the following one-second tick
		/// adds the full 1.
		/// </summary>
		[Fact]
		public void SimulationPauseAndResumeWithinOneTickLosesNoTime()
		{
			TestWorld.Start( withMap: true );
			Assert.Equal( 0, Simulation.TickTime );
			Entities.Instance.Tick( 1 );
			float before = Simulation.TickTime;
			Simulation.Running = false;
			Simulation.Running = true;
			Entities.Instance.Tick( 1 );
			Assert.Equal( before + 1, Simulation.TickTime, 3 );
		}

		/// <summary>
		/// Pauses nest: two false settings need two true ones, so after the first resume Running is
		/// still false. With AllowPause off, a pause request is ignored; the finally block turns it
		/// back on even when an assertion fails.
		/// </summary>
		[Fact]
		public void SimulationRunningCountsPausesAndHonoursAllowPause()
		{
			TestWorld.Start( withMap: true );
			Simulation.Running = false;
			Simulation.Running = false;
			Simulation.Running = true;
			Assert.False( Simulation.Running );
			Simulation.Running = true;
			Assert.True( Simulation.Running );
			Simulation.AllowPause = false;
			try
			{
				Simulation.Running = false;
				Assert.True( Simulation.Running );
			}
			finally
			{
				Simulation.AllowPause = true;
			}
		}

		/// <summary>
		/// EntityNames "Box.*" matches Box1 and Box2 but not Tree1, so after PostCreate only the
		/// tree is visible. Toggle(true) reverses that after the fade: at 1.1 s the boxes show, the
		/// tree hides and one FadedToggling phase is reported. After another second a Toggled phase
		/// follows and the fade is over.
		/// </summary>
		[Fact]
		public void ToggleSceneManagerHidesOnLoadAndSwapsAfterFade()
		{
			TestWorld.Start( withMap: true );
			var toggler = (ToggleSceneManager)Entities.Instance.Create( "ToggleSceneManager", Map.Instance );
			toggler.EntityNames = "Box.*";
			var objects = new List<MapObject>();
			foreach( string name in new[] { "Box1", "Box2", "Tree1" } )
			{
				objects.Add( (MapObject)Entities.Instance.Create( "MapObject", Map.Instance ) );
				objects[ objects.Count - 1 ].Name = name;
			}
			toggler.PostCreate( true );
			objects.ForEach( o => o.PostCreate( true ) );
			Assert.Equal( new[] { false, false, true }, objects.ConvertAll( o => o.Visible ) );

			var phases = new List<ToggleSceneManager.TogglePhase>();
			ToggleSceneManager.ToggleDelegate handler = ( t, phase ) => phases.Add( phase );
			ToggleSceneManager.OnToggle += handler;
			try
			{
				toggler.Toggle( true );
				Entities.Instance.Tick( 1.1f );
				Assert.Equal( new[] { true, true, false }, objects.ConvertAll( o => o.Visible ) );
				Assert.Equal( ToggleSceneManager.TogglePhase.FadedToggling, Assert.Single( phases ) );
				Entities.Instance.Tick( 1 );
				Assert.Equal( ToggleSceneManager.TogglePhase.Toggled, phases[ 1 ] );
				Assert.False( ToggleSceneManager.IsFadeActivated );
			}
			finally
			{
				ToggleSceneManager.OnToggle -= handler;
			}
		}

		/// <summary>
		/// The terrain is placed at z = 10, and the point at (3,4) ends at z = 11.75, so the
		/// surface there lies 1.75 above the terrain's position. The snap happens in PostCreate,
		/// whose printed message the test also checks.
		/// </summary>
		[Fact]
		public void HelperPointSnapsToTerrainHeight()
		{
			TestWorld.Start( withMap: true );
			( (MapObject)TestWorld.Create( "HeightmapTerrain", null ) ).Position = new Vec3( 0, 0, 10 );
			var point = (HelperPoint)Entities.Instance.Create( "HelperPoint", Map.Instance );
			point.ShouldSnapToHeightmap = true;
			point.Position = new Vec3( 3, 4, 0 );
			string output = TestWorld.Output( () => point.PostCreate() );
			Assert.Equal( new Vec3( 3, 4, 11.75f ), point.Position );
			Assert.Contains( "Updated HelperPoint position.Z to 11.75", output );
		}

		/// <summary>
		/// The ParentLifeTime helper attached to the parent is destroyed within 1.9 s while the
		/// parent remains; by 2.1 s the parent is destroyed too.
		/// </summary>
		[Fact]
		public void ParentLifeTimeDeletesItsParentAfterLifeTime()
		{
			TestWorld.Start( withMap: true );
			var parent = (MapObject)TestWorld.Create( "MapObject", null );
			var helper = (ParentLifeTime)TestWorld.Create( "ParentLifeTime", null );
			parent.Attach( new MapObjectAttachedMapObject { MapObject = helper } );
			Entities.Instance.Tick( 1.9f );
			Assert.True( helper.IsDestroyed );
			Assert.False( parent.IsDestroyed );
			Entities.Instance.Tick( 0.2f );
			Assert.True( parent.IsDestroyed );
		}

		/// <summary>
		/// A world without a map is enough for a type object. The out-of-range size (61, 8) is
		/// refused with a warning, and GridSize keeps (8, 8).
		/// </summary>
		[Fact]
		public void BlinkGridTypeRefusesGridSizeOutOfRange()
		{
			TestWorld.Start();
			var type = new BlinkGridType();
			string output = TestWorld.Output( () => type.GridSize = new Vec2i( 61, 8 ) );
			Assert.Equal( new Vec2i( 8, 8 ), type.GridSize );
			Assert.Contains( "Warning: Invalid GridSize", output );
		}
	}
}
