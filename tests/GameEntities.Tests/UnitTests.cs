/*
 * Exercises unit-related game entities in a fresh test world: condition flags, the selection
 * marker and health bar, per-type user data, AI order notifications, and the body-movement modules
 * that turn, walk and fly units. Each test first calls TestWorld.Start. It then creates entities
 * by type name and may hand a unit to a MoveAI of some faction through TestWorld.Control. Time
 * advances through Entities.Instance.Tick, after which the test checks positions, headings,
 * materials or rendered quads. The expected numbers follow from the speeds and the tick length
 * that the code under test uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.UISystem;
using Xunit;

namespace GameEntities.Tests
{
	public class UnitTests
	{
		/// <summary>
		/// Heading of the object in degrees on the XY plane, taken from atan2 of its forward
		/// vector: forward (0,1,0) gives 90, (1,0,0) gives 0 and (-1,0,0) gives 180.
		/// </summary>
		static float Yaw( MapObject obj )
		{
			Vec3 forward = obj.Rotation.GetForward();
			return (float)( Math.Atan2( forward.Y, forward.X ) * 180 / Math.PI );
		}

		[Fact]
		public void ConditionsAreSetAndCleared()
		{
			TestWorld.Start( withMap: true );
			MapObjectExtended obj = (MapObjectExtended)TestWorld.Create( "MapObjectExtended", null );
			obj.SetConditions( MapObjectExtended.ConditionValue.Stunned, true );
			// Conditions are bit flags, and IsConditionsAllSet needs every requested bit, so
			// Stunned alone fails a check for Stunned together with Invulnerable.
			Assert.False( obj.IsConditionsAllSet( MapObjectExtended.ConditionValue.Stunned | MapObjectExtended.ConditionValue.Invulnerable ) );
			obj.SetConditions( MapObjectExtended.ConditionValue.Invulnerable, true );
			// Clearing Stunned must leave Invulnerable set, so setting and clearing act on single
			// bits instead of replacing the whole value.
			obj.SetConditions( MapObjectExtended.ConditionValue.Stunned, false );
			Assert.True( obj.IsConditionsAllSet( MapObjectExtended.ConditionValue.Invulnerable ) );
			Assert.False( obj.IsConditionsAllSet( MapObjectExtended.ConditionValue.Stunned ) );
		}

		[Fact]
		public void MouseSelectableTypeAddsFilterGroup()
		{
			TestWorld.Start( withMap: true );
			( (MapObjectExtendedType)EntityTypes.Instance.GetByName( "MapObjectExtended" ) ).MouseSelectable = true;
			MapObject obj = (MapObject)TestWorld.Create( "MapObjectExtended", null );
			Assert.Equal( Map.FilterGroups.Group2, obj.FilterGroups & Map.FilterGroups.Group2 );
		}

		[Fact]
		public void EmphasizedMarkerSpinsAndPulsesInFactionColour()
		{
			TestWorld.Start( withMap: true );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			MoveAI ai = (MoveAI)TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			Marker.SetEmphasizedState( unit, true );
			MapObjectAttachedMapObject marker = unit.AttachedObjects.OfType<MapObjectAttachedMapObject>().Single();
			Entities.Instance.Tick( 0.2f );

			Assert.True( marker.Visible );
			// After 0.2 s of emphasis the marker has turned 3 to 4 degrees and grown to 1.3 to 1.5
			// times its size.
			Assert.InRange( marker.RotationOffset.ToAngles().Yaw, 3, 4 );
			Assert.InRange( marker.ScaleOffset.X, 1.3f, 1.5f );
			MeshObject.SubObject subObject = marker.MapObject.AttachedObjects.OfType<MapObjectAttachedMesh>().Single().MeshObject.SubObjects[ 0 ];
			// The marker mesh uses a material named after the controlling faction plus _MarkerF,
			// and that material's diffuse scale is the faction colour, green here.
			Assert.Equal( "GoodFaction_MarkerF", subObject.MaterialName );
			Assert.Equal( new ColorValue( 0, 1, 0 ), ( (ShaderBaseMaterial)HighLevelMaterialManager.Instance.GetMaterialByName( "GoodFaction_MarkerF" ) ).DiffuseScale );

			// Changing the AI's faction renames the material at once, with no tick in between.
			ai.Faction = (FactionType)EntityTypes.Instance.GetByName( "BadFaction" );
			Assert.Equal( "BadFaction_MarkerF", subObject.MaterialName );
		}

		[Fact]
		public void NormalStateKeepsTheMarkerShownAndStillAfterEmphasis()
		{
			TestWorld.Start( withMap: true );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			// The normal state keeps the marker visible, and emphasis is switched on and off on
			// top of it; the rotation is sampled once emphasis has ended.
			Marker.SetNormalState( unit, true );
			Marker.SetEmphasizedState( unit, true );
			Entities.Instance.Tick( 0.2f );
			Marker.SetEmphasizedState( unit, false );
			MapObjectAttachedMapObject marker = unit.AttachedObjects.OfType<MapObjectAttachedMapObject>().Single();
			Quat turn = marker.RotationOffset;
			Entities.Instance.Tick( 0.2f );

			Assert.True( marker.Visible );
			Assert.Equal( new Vec3( 1, 1, 1 ), marker.ScaleOffset );
			// Another 0.2 s leaves both rotation and scale unchanged: without emphasis the marker
			// neither spins nor pulses.
			Assert.Equal( turn, marker.RotationOffset );
			Marker.SetNormalState( unit, false );
			// Only clearing the normal state hides the marker.
			Assert.False( marker.Visible );
		}

		[Fact]
		public void UserDataKeepsOneItemPerType()
		{
			TestWorld.Start();
			Entity entity = World.Instance;
			UserDataBlock.Set( entity, "first" );
			UserDataBlock.Set( entity, 5 );
			// The second string replaces the first, so the block holds one value per type.
			UserDataBlock.Set( entity, "second" );

			string text;
			Assert.True( UserDataBlock.Get( entity, out text ) );
			Assert.Equal( "second", text );
			ReadOnlyCollection<object> all;
			// Asking for object returns every stored item, here the string and the int, which
			// gives a count of 2.
			Assert.True( UserDataBlock.Get<object>( entity, out all ) );
			Assert.Equal( 2, all.Count );
			// Removing through the int form drops only the int, so a later Get for int reports
			// false.
			Assert.True( UserDataBlock<int>.Remove( entity ) );
			int number;
			Assert.False( UserDataBlock.Get( entity, out number ) );
		}

		[Fact]
		public void ForcedOrderIsReportedToUnitAndGlobalListeners()
		{
			TestWorld.Start( withMap: true );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			MoveAI ai = (MoveAI)TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			MapObject target = (MapObject)TestWorld.Create( "MapObject", null );
			List<string> seen = new List<string>();
			// Records the old order's result, the new order's type and whether the sender is the
			// unit. The expected list therefore also fixes the call order: the unit's listener
			// runs first, then the global one.
			ai.OrderChange += ( oldOrder, oldResult, order, u, a ) => seen.Add( oldResult + " " + order.GetType().Name + " " + ( u == unit ) );
			OrderableAI.OrderChangeDelegate global = ( oldOrder, oldResult, order, u, a ) => seen.Add( "global " + ( a == ai ) );
			OrderableAI.Global.OrderChange += global;
			// ForceReceiver and AggressiveMove are static, so the finally block restores them and
			// unhooks the global handler; otherwise later tests would still route orders here.
			OrderableAI.ForceReceiver = ai;
			OrderableAI.AggressiveMove = true;
			try
			{
				// With AggressiveMove set, attacking the target gives the forced receiver an
				// AggressiveMoveOrder, and the order it replaces ends as Aborted.
				AttackAI.AttackMapObject( target );
			}
			finally
			{
				OrderableAI.Global.OrderChange -= global;
				OrderableAI.ForceReceiver = null;
				OrderableAI.AggressiveMove = false;
			}
			Assert.Equal( new[] { "Aborted AggressiveMoveOrder True", "global True" }, seen );
		}

		[Fact]
		public void CharacterModuleBuildsCapsuleAndTurnsAtYawSpeed()
		{
			TestWorld.Start( withMap: true );
			UnitWithBodyMovement unit = (UnitWithBodyMovement)TestWorld.Create( "Soldier", null );
			Assert.Equal( 1.0f, ( (CapsuleShape)unit.MainBody.Shapes.Single() ).Length, 3 );

			Entities.Instance.Tick( 0.2f );
			unit.SetTurnToPosition( new Vec3( 0, 10, 0 ) );
			Entities.Instance.Tick( 0.5f );
			// The turn goes from 0 to 90 degrees; half a second covers 45 to 51 degrees, a yaw
			// speed of about 90 to 100 degrees a second. One more second completes the turn, and
			// it stops at 90 without overshooting.
			Assert.InRange( Yaw( unit ), 45, 51 );
			Entities.Instance.Tick( 1 );
			Assert.Equal( 90, Yaw( unit ), 1 );
		}

		[Fact]
		public void SoldierWalksToItsPointAtItsModuleSpeed()
		{
			TestWorld.Start( withMap: true );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			MoveAI ai = (MoveAI)TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			OrderableAI.GeneralOrder.ResultValue result = OrderableAI.GeneralOrder.ResultValue.Aborted;
			// The handler keeps the result of the order being left. It starts as Aborted, so only
			// a later order change can make it Accomplished.
			ai.OrderChange += ( old, oldResult, order, u, a ) => result = oldResult;
			ai.Order = new MoveAI.MoveOrder( new Vec3( 0, -10, 0 ) );
			Entities.Instance.Tick( 1 );
			// Y at -5 after one second means 5 m/s, so the 10 m walk takes 2 s. The extra 1.1 s
			// carries the unit to the point, and it stops exactly there.
			Assert.Equal( -5, unit.Position.Y, 3 );
			Entities.Instance.Tick( 1.1f );
			Assert.Equal( new Vec3( 0, -10, 0 ), unit.Position );
			Assert.Equal( OrderableAI.GeneralOrder.ResultValue.Accomplished, result );
		}

		[Fact]
		public void ModulePropertiesTakeTheirDefaultsWhenLoadedOrChosen()
		{
			TestWorld.Start( withMap: true );
			// Flyer's file gives no maxVelocity: it moves at the default 20 m/s.
			Unit flyer = (Unit)TestWorld.Create( "Flyer", null );
			MoveAI ai = (MoveAI)TestWorld.Control( flyer, "MoveAI", "GoodFaction" );
			ai.Order = new MoveAI.MoveOrder( new Vec3( 0, -20, 0 ) );
			Entities.Instance.Tick( 0.5f );
			Assert.Equal( -10, flyer.Position.Y, 3 );

			// A mode chosen anew: a capsule of radius 0.4 and height 1.8 that turns 360 degrees a second.
			( (UnitWithBodyMovementType)EntityTypes.Instance.GetByName( "Soldier" ) ).BodyMovementModule = UnitWithBodyMovementType.BodyMovementModuleMode.Character;
			UnitWithBodyMovement unit = (UnitWithBodyMovement)TestWorld.Create( "Soldier", null );
			CapsuleShape capsule = (CapsuleShape)unit.MainBody.Shapes.Single();
			Assert.Equal( 0.4f, capsule.Radius, 3 );
			// A length of 1.0 is the straight part between the caps: 1.8 - 2 × 0.4.
			Assert.Equal( 1.0f, capsule.Length, 3 );
			Entities.Instance.Tick( 0.2f );
			unit.SetTurnToPosition( new Vec3( 0, 10, 0 ) );
			Entities.Instance.Tick( 0.3f );
			// At 360 degrees a second, 0.3 s would cover 108 degrees, so landing on exactly 90
			// shows that the turn stops at the target.
			Assert.Equal( 90, Yaw( unit ), 1 );
		}

		[Fact]
		public void HealthBarShowsLifeLeftInFactionColourTillDestroyed()
		{
			TestWorld.Start( withMap: true );
			Unit unit = (Unit)TestWorld.Create( "Soldier", null );
			TestWorld.Control( unit, "MoveAI", "GoodFaction" );
			unit.Life = 50;
			Entities.Instance.Tick( Entity.TickDelta );
			List<KeyValuePair<Rect, ColorValue>> quads = ScreenControlManager.Instance.LastRenderer.Quads;
			// One tick renders the bar as three quads. At Life 50 the second quad is twice as wide
			// as the third, so the third shows half the life, drawn in the faction's green.
			Assert.Equal( 3, quads.Count );
			Assert.Equal( quads[ 1 ].Key.Right - quads[ 1 ].Key.Left, 2 * ( quads[ 2 ].Key.Right - quads[ 2 ].Key.Left ), 3 );
			Assert.Equal( new ColorValue( 0, 1, 0 ), quads[ 2 ].Value );

			Marker.SetEmphasizedState( unit, true );
			unit.Die();
			// A dead unit draws no bar, even while it is emphasized.
			Entities.Instance.Tick( 0.1f );
			Assert.Empty( ScreenControlManager.Instance.LastRenderer.Quads );
		}

		[Fact]
		public void GroundRelativeVelocityIsTheMoveOfTheTick()
		{
			TestWorld.Start( withMap: true );
			UnitWithBodyMovement unit = TestWorld.Unit<UnitWithBodyMovement>( "Soldier", null, null, 10 );
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.Equal( Vec3.Zero, unit.GroundRelativeVelocity );
			unit.Position = new Vec3( 10.1f, 0, 0 );
			Entities.Instance.Tick( Entity.TickDelta );
			// Moving 0.1 m within one tick reads as 3 m/s, so the velocity is that tick's
			// displacement divided by a tick of 1/30 s. A tick with no move reads zero.
			Assert.Equal( 3, unit.GroundRelativeVelocity.X, 3 );
		}

		[Fact]
		public void AircraftModuleRisesToFlyHeightOverTheGround()
		{
			TestWorld.Start( withMap: true );
			MapObject ground = (MapObject)TestWorld.Create( "NoWalkRegion", null );
			ground.Position = new Vec3( 0, 0, 1 );
			ground.Scale = new Vec3( 10, 10, 2 );
			UnitWithBodyMovement unit = (UnitWithBodyMovement)Entities.Instance.Create( "Flyer", Map.Instance );
			// The position is set before PostCreate, so the unit starts 6 m up, above the region's
			// box.
			unit.Position = new Vec3( 0, 0, 6 );
			unit.PostCreate();
			Assert.IsType<UnitWithBodyMovement.AircraftModule>( unit.BodyMovementModule );
			Entities.Instance.Tick( Entity.TickDelta );
			// The region spans z 0 to 2 (centre 1, height 2). The first reading, 2.1, lies just
			// above its top, and after two seconds the height has risen to 5.
			Assert.Equal( 2.1f, unit.BodyMovementModule.GetGroundHeight( Vec2.Zero ), 3 );
			Entities.Instance.Tick( 2 );
			Assert.Equal( 5, unit.BodyMovementModule.GetGroundHeight( Vec2.Zero ), 3 );
		}
	}
}
