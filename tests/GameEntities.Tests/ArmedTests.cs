/*
 * Drives armed units, their AttackAI and MoveAI intellects, bullets and weapon-lending influences
 * through a fresh map world, then checks what holds after a set span of simulated time. Each test
 * rebuilds the world with TestWorld.Start and places units with TestWorld.Unit; the assertions
 * read its last argument as the unit's X coordinate on the line y = 0. Entities.Instance.Tick then
 * advances every entity by the given seconds. Last, the test inspects positions, rotations and the
 * bullets found among the map's children. Handlers added to static events such as
 * RemoteAccess.DeliverActivity are removed again inside the test, so they do not reach later
 * tests.
 */
using System.Collections.Generic;
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Xunit;

namespace GameEntities.Tests
{
	public class ArmedTests
	{
		/// <summary>
		/// Collects every Bullet that is currently a child of the map, in the map's child order; a
		/// test that needs the newest shot sorts by CreateTime itself.
		/// </summary>
		static Bullet[] Bullets()
		{
			return Map.Instance.Children.OfType<Bullet>().ToArray();
		}

		/// <summary>
		/// The friendly trooper behind the shooter at -5 must draw no fire. Within 0.5 s exactly
		/// one bullet exists, lying between the shooter at 0 and the enemy at 10 and heading along
		/// +X.
		/// </summary>
		[Fact]
		public void AttackAIFiresAtEnemyInView()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "GoodFaction", -5 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", 10 );
			Entities.Instance.Tick( 0.5f );
			Bullet bullet = Bullets().Single();
			Assert.True( bullet.Position.X > 0 && bullet.Position.X < 10 && bullet.Rotation.GetForward().X > 0.99f );
		}

		/// <summary>
		/// The Hunter at 0 has one BadFaction Trooper 5 away at -5 and a HeavyTrooper 15 away at
		/// 15. After 0.2 s its only bullet must head along +X, so the farther HeavyTrooper is
		/// chosen over the nearer Trooper.
		/// </summary>
		[Fact]
		public void AttackAIPrefersPropertyIDMultiplier()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Unit<ArmedUnit>( "Trooper", "Hunter", "GoodFaction", 0 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", -5 );
			TestWorld.Unit<ArmedUnit>( "HeavyTrooper", "AI", "BadFaction", 15 );
			Entities.Instance.Tick( 0.2f );
			Assert.True( Bullets().Single().Rotation.GetForward().X > 0.99f );
		}

		/// <summary>
		/// A DeliverActivity handler that reports every object as Inactive must keep the AttackAI
		/// from firing for 0.5 s, even with an enemy in range.
		/// </summary>
		[Fact]
		public void InactiveUnitDoesNotAttack()
		{
			TestWorld.Start( withMap: true );
			RemoteAccess.DeliverActivityDelegate inactive = delegate( object o, ref RemoteAccess.Activity result ) { result = RemoteAccess.Activity.Inactive; };
			RemoteAccess.DeliverActivity += inactive;
			TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", 10 );
			Entities.Instance.Tick( 0.5f );
			RemoteAccess.DeliverActivity -= inactive;
			Assert.Empty( Bullets() );
		}

		/// <summary>
		/// The order names the target at 10, which then walks toward +Y; a shot at the nearer enemy
		/// at -5 would head along -X and fail the assertion.
		/// </summary>
		[Fact]
		public void AttackOrderAttacksItsTargetAndAimsAhead()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit attacker = TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", -5 );
			ArmedUnit target = TestWorld.Unit<ArmedUnit>( "Trooper", "MoveAI", "BadFaction", 10 );
			( (AttackAI)attacker.Intellect ).Order = new AttackAI.AttackOrder( target );
			( (MoveAI)target.Intellect ).Order = new MoveAI.MoveOrder( new Vec3( 10, 100, 0 ) );
			Entities.Instance.Tick( 1.1f );
			// The newest bullet is compared with the straight line to where the target stands now.
			// A forward Y more than 0.05 above that line means the shot was aimed ahead of the
			// target's +Y motion.
			Bullet bullet = Bullets().OrderBy( b => b.CreateTime ).Last();
			Vec3 direct = ( target.Position - attacker.Position ).GetNormalize();
			Assert.True( bullet.Rotation.GetForward().Y > direct.Y + 0.05f );
		}

		/// <summary>
		/// The attacker is ordered to (0,10,0) while an enemy stands at 10 on the X axis. For the
		/// first 1.5 s it must stay at the origin and fire exactly two bullets. Once the enemy is
		/// dead, 6 more seconds must bring it exactly to the order point.
		/// </summary>
		[Fact]
		public void AggressiveMoveHaltsToFireThenGoesOn()
		{
			TestWorld.Start( withMap: true );
			( (DynamicType)EntityTypes.Instance.GetByName( "Trooper" ) ).TargetPriority = 1;
			ArmedUnit attacker = TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			ArmedUnit enemy = TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", 10 );
			( (AttackAI)attacker.Intellect ).Order = new AttackAI.AggressiveMoveOrder( new Vec3( 0, 10, 0 ) );
			Entities.Instance.Tick( 1.5f );
			Assert.Equal( 2, Bullets().Length );
			Assert.Equal( Vec3.Zero, attacker.Position );
			enemy.Die();
			Entities.Instance.Tick( 6 );
			Assert.Equal( new Vec3( 0, 10, 0 ), attacker.Position );
		}

		/// <summary>
		/// TargetChange is subscribed only after a first 0.1 s tick, so the target picked in that
		/// tick is not recorded. After SetShouldDelete, the next tick must raise the event exactly
		/// once, with a null target.
		/// </summary>
		[Fact]
		public void DeletedAttackAIRaisesNoTargetChangeAfterItsNull()
		{
			TestWorld.Start( withMap: true );
			AttackAI ai = (AttackAI)TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 ).Intellect;
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", 10 );
			Entities.Instance.Tick( 0.1f );
			List<MapObject> targets = new List<MapObject>();
			ai.TargetChange += ( target, weapon, mode, unit, a ) => targets.Add( target );
			ai.SetShouldDelete();
			Entities.Instance.Tick( 0.1f );
			Assert.Equal( new MapObject[] { null }, targets );
		}

		/// <summary>
		/// A Soldier is moved to (0,5,0), and two RifleBullets start at x = -6: one in the
		/// soldier's lane y = 5 and one in the lane y = 0, where no soldier stands after the move.
		/// </summary>
		[Fact]
		public void BulletStopsAtMovedSoldierNotWhereItWas()
		{
			TestWorld.Start( withMap: true );
			( (MapObject)TestWorld.Create( "Soldier", null ) ).Position = new Vec3( 0, 5, 0 );
			Bullet[] bullets = { (Bullet)TestWorld.Create( "RifleBullet", null ), (Bullet)TestWorld.Create( "RifleBullet", null ) };
			bullets[ 0 ].Position = new Vec3( -6, 5, 0 );
			bullets[ 1 ].Position = new Vec3( -6, 0, 0 );
			Entities.Instance.Tick( 0.5f );
			Assert.True( bullets[ 0 ].IsDestroyed );
			// The free bullet travels from x = -6 to x = 4, that is 10 units in 0.5 s, so nothing
			// stopped it on y = 0.
			Assert.Equal( 4, bullets[ 1 ].Position.X, 3 );
		}

		/// <summary>
		/// Result starts as Aborted, so only the OrderChange raised when the order ends can make it
		/// Accomplished. The event passes the finished order's result as oldResult.
		/// </summary>
		[Fact]
		public void MoveAIMovesToOrderPointAndReportsAccomplished()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit unit = TestWorld.Unit<ArmedUnit>( "Trooper", "MoveAI", "GoodFaction", 0 );
			MoveAI ai = (MoveAI)unit.Intellect;
			OrderableAI.GeneralOrder.ResultValue result = OrderableAI.GeneralOrder.ResultValue.Aborted;
			ai.OrderChange += ( old, oldResult, order, u, a ) => result = oldResult;
			ai.Order = new MoveAI.MoveOrder( new Vec3( 1, 0, 0 ) );
			Entities.Instance.Tick( 0.3f );
			// Going from 0 toward x = 1, the first 0.3 s must bring the unit to between 0.5 and
			// 0.7, about 2 units per second. At that speed the next 0.3 s would carry it past 1,
			// yet it must end exactly on the point.
			Assert.True( unit.Position.X > 0.5f && unit.Position.X < 0.7f );
			Entities.Instance.Tick( 0.3f );
			Assert.Equal( new Vec3( 1, 0, 0 ), unit.Position );
			Assert.Equal( OrderableAI.GeneralOrder.ResultValue.Accomplished, result );
		}

		/// <summary>
		/// The attacker at 0 must turn to its enemy at -10, giving a forward X below -0.99. The
		/// walker going from (1,0,0) to (4,4,0) must face its path: the move (3,4) has length 5, so
		/// its forward Y is 4 / 5 = 0.8.
		/// </summary>
		[Fact]
		public void UnitsFaceWhereTheyFireAndWhereTheyGo()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit attacker = TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "BadFaction", -10 );
			ArmedUnit walker = TestWorld.Unit<ArmedUnit>( "Trooper", "MoveAI", "GoodFaction", 1 );
			( (MoveAI)walker.Intellect ).Order = new MoveAI.MoveOrder( new Vec3( 4, 4, 0 ) );
			Entities.Instance.Tick( 3 );
			Assert.True( attacker.Rotation.GetForward().X < -0.99f );
			Assert.Equal( new Vec3( 4, 4, 0 ), walker.Position );
			Assert.Equal( 0.8f, walker.Rotation.GetForward().Y, 3 );
		}

		/// <summary>
		/// The UseLauncher influence lasts 1 s. Meanwhile the active weapon is a Launcher, which
		/// fires once and refuses again 0.1 s later. After the influence ends, the Rifle is back
		/// and the unit holds a single weapon, so the lent one is not kept.
		/// </summary>
		[Fact]
		public void UseWeaponInfluenceLendsWeaponForItsTime()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit unit = TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "GoodFaction", 0 );
			Influence.Add( (InfluenceType)EntityTypes.Instance.GetByName( "UseLauncher" ), unit, 1, null );
			Assert.Equal( "Launcher", unit.ActiveWeapon.Type.Name );
			Assert.True( unit.WeaponTryFire( false, null ) );
			Entities.Instance.Tick( 0.1f );
			Assert.False( unit.WeaponTryFire( false, null ) );
			Entities.Instance.Tick( 1 );
			Assert.Equal( "Rifle", unit.ActiveWeapon.Type.Name );
			Assert.Single( unit.Weapons );
		}

		/// <summary>
		/// Each influence lasts 1.5 s, and the second starts at 1 s while the first still runs. At
		/// 2 s, past the first's end at 1.5 s, the Launcher must remain. At 3 s, past the second's
		/// end at 2.5 s, the Rifle is back with no extra weapon left.
		/// </summary>
		[Fact]
		public void SecondUseWeaponInfluenceReplacesTheFirst()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit unit = TestWorld.Unit<ArmedUnit>( "Trooper", "AI", "GoodFaction", 0 );
			InfluenceType type = (InfluenceType)EntityTypes.Instance.GetByName( "UseLauncher" );
			Influence.Add( type, unit, 1.5f, null );
			Entities.Instance.Tick( 1 );
			Influence.Add( type, unit, 1.5f, null );
			Entities.Instance.Tick( 1 );
			Assert.Equal( "Launcher", unit.ActiveWeapon.Type.Name );
			Entities.Instance.Tick( 1 );
			Assert.Equal( "Rifle", unit.ActiveWeapon.Type.Name );
			Assert.Single( unit.Weapons );

			// The earlier one already marked for deletion, destroyed only after the new one starts.
			Influence.Add( type, unit, 1, null ).SetShouldDelete();
			Influence.Add( type, unit, 1, null );
			// A Launcher after 0.1 s means that deleting the earlier influence does not take away
			// the weapon the new one lent.
			Entities.Instance.Tick( 0.1f );
			Assert.Equal( "Launcher", unit.ActiveWeapon.Type.Name );
			Entities.Instance.Tick( 1 );
			Assert.Equal( "Rifle", unit.ActiveWeapon.Type.Name );
			Assert.Single( unit.Weapons );
		}
	}
}
