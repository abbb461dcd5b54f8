/*
 * Drives the crane, the KranVertolet, the katapulta, the cannon and the fly boat through whole
 * scenarios on a fresh map. Each test advances time with Entities.Instance.Tick and then checks
 * positions, statuses, messages and events. Every test calls TestWorld.Start, so each one begins
 * from its own world, and builds its objects with Make. Positions are compared with AssertNear,
 * because they come from simulated motion rather than exact arithmetic.
 */
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Xunit;

namespace GameEntities.Tests
{
	public class HOMachineTests
	{
		/// <summary>
		/// Sets the name and position before PostCreate, so the object's own setup already sees
		/// them. loaded is passed to PostCreate to take the loaded path, which the KranVertolet
		/// tests use. The cast fails at once if the created type is not a T, while a subtype such
		/// as HOCollected from "HOGear" is accepted.
		/// </summary>
		static T Make<T>( string type, string name, float x, float y, float z, bool loaded = false ) where T : MapObject
		{
			T obj = (T)Entities.Instance.Create( type, Map.Instance );
			obj.Name = name;
			obj.Position = new Vec3( x, y, z );
			obj.PostCreate( loaded );
			return obj;
		}

		/// <summary>
		/// Passes when the two points lie less than 0.01 apart, so (0, 7, 8.505) against (0, 7,
		/// 8.5) passes. The message prints both vectors so a failure shows how far off the motion
		/// ended.
		/// </summary>
		static void AssertNear( Vec3 expected, Vec3 actual )
		{
			Assert.True( ( expected - actual ).Length() < .01f, "expected " + expected + ", got " + actual );
		}

		[Fact]
		public void CranePullsTheTopMagneticObjectHoldsItWhileTurningAndLetsGoOnContact()
		{
			TestWorld.Start( withMap: true );
			HOCrane crane = Make<HOCrane>( "HOCrane", "Krane", 0, 0, 0 );
			// A second magnetic gear sits one unit lower at the same X and Y; the crane must take
			// gear, the one on top.
			Make<HOGear>( "HOGear", "low", 0, 7, -0.5f ).IsMagnetic = true;
			HOGear gear = Make<HOGear>( "HOGear", "gear", 0, 7, 0.5f );
			gear.IsMagnetic = true;

			// ToggleMagnit returns true when it switches the magnet on; a second toggle returns
			// false, as the named-object test shows.
			Assert.True( crane.ToggleMagnit() );
			Entities.Instance.Tick( 1.5f );
			Assert.True( crane.IsMagnetedAttached );
			// After 1.5 seconds the top gear hangs at (0, 7, 8.5), 8 above where it started.
			AssertNear( new Vec3( 0, 7, 8.5f ), gear.Position );

			// Turning 90 degrees swings the carried gear from (0, 7) to (7, 0): it keeps the
			// radius of 7 and the height of 8.5.
			crane.SetHorizontalValue( 90 );
			Entities.Instance.Tick( 0.04f );
			AssertNear( new Vec3( 7, 0, 8.5f ), gear.Position );

			// A gear placed just below the carried one, at Z 7.6, is the contact that makes the
			// crane let go; the released gear then falls below 8.
			Make<HOGear>( "HOGear", "other", 7, 0, 7.6f );
			Entities.Instance.Tick( 0.5f );
			Assert.False( crane.IsMagnetedAttached );
			Assert.True( gear.Position.Z < 8 );
		}

		[Fact]
		public void CraneMagnetSlidesAndKeepsItsSlideWhenTurned()
		{
			TestWorld.Start( withMap: true );
			HOCrane crane = Make<HOCrane>( "HOCrane", "Krane", 0, 0, 0 );
			// A vertical value of -2 brings the magnet in to 5 from the 7 at which the other tests
			// pick objects up. Turning 90 degrees afterwards keeps that 5, now on the X axis.
			crane.SetVerticalValue( -2 );
			crane.SetHorizontalValue( 90 );
			AssertNear( new Vec3( 5, 0, 9.5f ), crane.GetAttachedMeshByAlias( "Magnit" ).Body.Position );
		}

		[Fact]
		public void CranePullsTheNamedObjectAndDropsItOnTheSecondToggle()
		{
			TestWorld.Start( withMap: true );
			HOCollected named = Make<HOCollected>( "HOGear", "named", 0, 3, 0.5f );
			HOCrane crane = Make<HOCrane>( "HOCrane", "Krane", 0, 0, 0 );
			// With MagnetedObjectName set, the crane pulls that object even though it sits at Y 3
			// and is never marked magnetic. It brings it to the same hanging point (0, 7, 8.5).
			crane.MagnetedObjectName = "named";
			Assert.True( crane.ToggleMagnit() );
			Entities.Instance.Tick( 1.5f );
			AssertNear( new Vec3( 0, 7, 8.5f ), named.Position );
			// The second toggle switches the magnet off, returns false and drops the object.
			Assert.False( crane.ToggleMagnit() );
			Entities.Instance.Tick( 0.5f );
			Assert.False( crane.IsMagnetedAttached );
			Assert.True( named.Position.Z < 8 );
		}

		[Fact]
		public void KranVertoletRisesMovesToItsLimitCatchesTheCometAndDropsItOnTheVolcano()
		{
			TestWorld.Start( withMap: true );
			HOCollected comet = Make<HOCollected>( "HOCollected", "l6_kometa_0", 52, 0, 0 );
			HOCollected volcano = Make<HOCollected>( "HOVulkan", "l6_vulkan_0", 54, 0, 0 );
			HOKranVertolet kran = Make<HOKranVertolet>( "HOKranVertolet", "kran", 0, 0, 5, true );
			// Status 1 is the stage this scenario starts from; after the comet lands on the
			// volcano it must read 2.
			kran.Status = 1;
			comet.Enabled = true;

			// Activate(true) starts the machine, and 2.1 seconds let it rise before it is moved.
			Assert.True( kran.Activate( true ) );
			Entities.Instance.Tick( 2.1f );
			// A move of 10 to the right stops at the limit of X 52, where the comet lies, and Move
			// still returns non-null.
			Assert.NotNull( kran.Move( HOKranVertolet.KranVertoletMove.Right, 10 ) );
			Assert.Equal( 52, kran.GetPosition().X, 3 );
			// The pointer sits 0.1 above the comet's top (z 0.5), below the crane at 5 + 8.
			AssertNear( new Vec3( 52, 0, -4.4f ), kran.AttachedObjects.Single( a => a.Alias == "Pointer" ).PositionOffset );

			// TryAttach(true) catches the comet over 3.5 seconds; TryAttach(false) then lets it go
			// and returns true.
			kran.TryAttach( true );
			Entities.Instance.Tick( 3.5f );
			Assert.True( kran.TryAttach( false ) );
			Entities.Instance.Tick( 2.5f );
			// After the drop the comet is disabled, the volcano's Status becomes 1 and the crane's
			// Status moves on to 2.
			Assert.False( comet.Enabled );
			Assert.Equal( 1, volcano.Status );
			Assert.Equal( 2, kran.Status );
		}

		[Fact]
		public void KranVertoletSkipPlacesTheDiamondsStillToPlace()
		{
			TestWorld.Start( withMap: true );
			HOCollected[] diamonds = new HOCollected[ 3 ];
			for( int n = 0; n < 3; n++ )
			{
				// The three l6_almaz objects lie at X 0, 4 and 8, and each l6_Postament object
				// with the same number lies 5 along Y.
				diamonds[ n ] = Make<HOCollected>( "HOCollected", "l6_almaz0" + ( n + 1 ) + "_0", n * 4, 0, 0 );
				Make<HOCollected>( "HOCollected", "l6_Postament0" + ( n + 1 ) + "_0", n * 4, 5, 0 );
			}
			// Only the first and third diamonds are enabled, the ones still to place; Skip at
			// Status 3 must bring both to Status 2.
			diamonds[ 0 ].Enabled = diamonds[ 2 ].Enabled = true;
			HOKranVertolet kran = Make<HOKranVertolet>( "HOKranVertolet", "kran", 0, 0, 5, true );
			kran.Status = 3;

			kran.Skip( 0 );
			Entities.Instance.Tick( 5 );
			Assert.Equal( 2, diamonds[ 0 ].Status );
			Assert.Equal( 2, diamonds[ 2 ].Status );
		}

		// Whether or not the crane carries the egg when Skip is used.
		[Theory]
		[InlineData( false )]
		[InlineData( true )]
		public void KranVertoletSkipPutsTheEggOnPila2( bool carried )
		{
			TestWorld.Start( withMap: true );
			HOCollected egg = Make<HOCollected>( "HOCollected", "l6_sphere02_0", 10, 0, 0 );
			HOCollected pila = Make<HOCollected>( "HOCollected", "l6_Pila2_0", 14, 3, 0 );
			egg.Enabled = true;
			HOKranVertolet kran = Make<HOKranVertolet>( "HOKranVertolet", "kran", 0, 0, 5, true );
			kran.Status = 2;
			// In the carried case the crane rises, moves 1.25 to the right and grabs the egg. The
			// assert shows the egg above Z 5 before Skip runs.
			if( carried )
			{
				kran.Activate( true );
				Entities.Instance.Tick( 2.1f );
				kran.Move( HOKranVertolet.KranVertoletMove.Right, 1.25f );
				kran.TryAttach( true );
				Entities.Instance.Tick( 3.5f );
				Assert.True( egg.GetPosition().Z > 5 );
			}

			// In both cases Skip leaves the egg at pila's position, hidden and disabled. It sets
			// pila's Status to 4 and moves the crane from Status 2 to 3.
			kran.Skip( 0 );
			Entities.Instance.Tick( 5 );
			AssertNear( pila.Position, egg.GetPosition() );
			Assert.False( egg.Visible || egg.Enabled );
			Assert.Equal( 4, pila.Status );
			Assert.Equal( 3, kran.Status );
		}

		[Fact]
		public void KatapultaThrowsTheSheepAlongTheArmAndAMissedSheepIsReloaded()
		{
			TestWorld.Start( withMap: true );
			EntitySystemWorld.Instance.SerializationMode = SerializationModes.Editor;
			HOKatapulta katapulta = Make<HOKatapulta>( "HOKatapulta", "Katapulta_0", 0, 0, 0 );
			// The katapulta starts disabled; the final asserts show it enabled again once the
			// missed sheep is reloaded.
			katapulta.Enabled = false;
			HOSheep sheep = Make<HOSheep>( "HOSheep", "sheep", 0, 0, 1 );
			// AttachToKatapulta puts the sheep on the arm before the arm is raised 30 degrees and
			// fired.
			sheep.AttachToKatapulta();

			katapulta.SetVerticalValue( 30 );
			katapulta.Fire();
			Entities.Instance.Tick( 0.04f );
			// (0 1 0) turned by -6 degrees of yaw, then raised 30 degrees with the arm.
			AssertNear( new Vec3( 0.1045f, 0.8613f, 0.4973f ), sheep.PhysicsModel.GetBody( "Sheep" ).LinearVelocity.GetNormalize() );

			// With nothing to land on, the flight ends within 3 seconds. The map then receives
			// Name:sheep_dead, the katapulta is enabled again and the sheep sits 0.6 from the
			// katapulta.
			Entities.Instance.Tick( 3 );
			Assert.Contains( "Name:sheep_dead", GameMap.Instance.ScreenMessages );
			Assert.True( katapulta.Enabled );
			Assert.Equal( 0.6f, ( sheep.Position - katapulta.Position ).Length(), 3 );
		}

		[Fact]
		public void SheepOnTheIslandStartsTheMechanismAndDies()
		{
			TestWorld.Start( withMap: true );
			EntitySystemWorld.Instance.SerializationMode = SerializationModes.Editor;
			HOKatapulta katapulta = Make<HOKatapulta>( "HOKatapulta", "Katapulta_0", 0, 0, 0 );
			HOCollected mechanizm = Make<HOCollected>( "HOCollected", "Mechanizm_0", 5, 0, 0 );
			HOSheep sheep = Make<HOSheep>( "HOSheep", "sheep", 0, 0, 1 );
			int actions = 0;
			// Counts the DoAction raises on Mechanizm_0; the landing on the island must raise it
			// exactly once.
			mechanizm.DoAction += e => actions++;
			sheep.AttachToKatapulta();
			// Status 5, set before firing, must be reset to 0 by the landing.
			katapulta.Status = 5;
			katapulta.Fire();
			// SheepOnIsland with a FlyTimeLimit of 1 ends the flight after one second. 1.1 seconds
			// are therefore enough to see the mechanism act and the sheep destroyed.
			sheep.SheepOnIsland = true;
			sheep.FlyTimeLimit = 1;
			Entities.Instance.Tick( 1.1f );
			Assert.Equal( 1, actions );
			Assert.Equal( 0, katapulta.Status );
			Assert.True( sheep.IsDestroyed );
		}

		[Fact]
		public void CannonPitchTiltsTheBarrelInItsTurnedFrame()
		{
			TestWorld.Start( withMap: true );
			HOCannon cannon = Make<HOCannon>( "HOCannon", "cannon", 0, 0, 0 );
			cannon.SetHorizontalValue( 90 );
			cannon.SetVerticalValue( 30 );
			// The barrel's forward axis (0, 1, 0) is first turned by the 90 degree yaw toward -X.
			// It is then tipped by the 30 degree pitch in that turned frame, giving (-cos 30, 0,
			// -sin 30) = (-0.866, 0, -0.5).
			AssertNear( new Vec3( -0.866f, 0, -0.5f ), new Vec3( 0, 1, 0 ) * cannon.PhysicsModel.GetBody( "Stvol" ).Rotation );
		}

		[Fact]
		public void CannonBallHitsTheTargetAndOtherwiseDiesAfterTenSeconds()
		{
			TestWorld.Start( withMap: true );
			HOCannon cannon = Make<HOCannon>( "HOCannon", "cannon", 0, 0, 0 );
			HOCollected target = Make<HOCollected>( "HOCollected", "target", 0, 6, 0.75f );
			Vec3? hit = null;
			// The handler records where the ball struck. The hit is expected at Y 5.5, before the
			// target's position at Y 6, and the ball must be gone right after.
			target.DoOnHitBullet += ( entity, pos ) => hit = pos;

			cannon.Fire();
			Entities.Instance.Tick( 1 );
			AssertNear( new Vec3( 0, 5.5f, 0.75f ), hit.Value );
			Assert.Empty( Map.Instance.Children.OfType<HOYadro>() );

			// Turned 180 degrees, the ball flies away from the target. It still exists at 9.9
			// seconds and is gone by 10.1, so a ball that hits nothing lives ten seconds.
			cannon.SetHorizontalValue( 180 );
			cannon.Fire();
			Entities.Instance.Tick( 9.9f );
			Assert.Single( Map.Instance.Children.OfType<HOYadro>() );
			Entities.Instance.Tick( 0.2f );
			Assert.Empty( Map.Instance.Children.OfType<HOYadro>() );
		}

		[Fact]
		public void FlyBoatPinsGearsOnItsAxlesAndActsWhenBothAreFilled()
		{
			TestWorld.Start( withMap: true );
			Make<HOCrane>( "HOCrane", "Krane", 20, 0, 0 );
			HOFlyBoat boat = Make<HOFlyBoat>( "HOFlyBoat", "boat", 0, 0, 0 );
			for( int n = 1; n <= 2; n++ )
			{
				// Adds two box shapes named Axis1 and Axis2 to the boat's first body: n * 4 - 6
				// puts them at X -2 and 2, both at height 1.
				BoxShape axle = boat.PhysicsModel.Bodies[ 0 ].CreateBoxShape();
				axle.Name = "Axis" + n;
				axle.Position = new Vec3( n * 4 - 6, 0, 1 );
				axle.Dimensions = new Vec3( 0.2f, 0.2f, 1 );
			}

			// A gear dropped at (-2, 0, 1.8), over Axis1, is pinned within 0.1 second and set to Z
			// 2. The boat is still not repaired while only one axle holds a gear.
			HOGear gear = Make<HOGear>( "HOGear", "gear1", -2, 0, 1.8f );
			Entities.Instance.Tick( 0.1f );
			Assert.True( gear.IsAttached );
			AssertNear( new Vec3( -2, 0, 2 ), gear.Position );
			Assert.False( boat.IsRepaired );

			Make<HOGear>( "HOGear", "gear2", 2, 0, 1.8f );
			Entities.Instance.Tick( 0.1f );
			// Once the second gear is pinned, the first gear's attached part has turned,
			// IsRepaired is true and the map receives CloseKranWindow.
			Assert.NotEqual( Quat.Identity, gear.AttachedObjects[ 0 ].RotationOffset );
			Assert.True( boat.IsRepaired );
			Assert.Contains( "CloseKranWindow", GameMap.Instance.ScreenMessages );
		}
	}
}
