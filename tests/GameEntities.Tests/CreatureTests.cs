/*
 * Exercises the eSimple, eFlex and eTree creatures on a map: dying of age, wandering, eating trees
 * and other flexes, starving and mating. Create makes an entity through TestWorld.Create and casts
 * it to the wanted class. Ticks advances the world by exactly count entity ticks, by passing count
 * * Entity.TickDelta to Entities.Instance.Tick. Tests set fields such as Energy, Hungry, Age and
 * Libido directly before ticking, and compare eFlex.GetCount before and after.
 */
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Xunit;

namespace GameEntities.Tests
{
	public class CreatureTests
	{
		static T Create<T>( string type ) where T : Entity
		{
			return (T)TestWorld.Create( type, null );
		}

		static void Ticks( int count )
		{
			Entities.Instance.Tick( count * Entity.TickDelta );
		}

		/// <summary>
		/// An eLove entity, used here as an eSimple, is still there after 89 ticks and gone after
		/// 91, so it dies on the 90th or 91st tick.
		/// </summary>
		[Fact]
		public void SimpleDiesAtMaxAge()
		{
			TestWorld.Start( withMap: true );
			eSimple simple = Create<eSimple>( "eLove" );
			Ticks( 89 );
			Assert.False( simple.IsDestroyed );
			Ticks( 2 );
			Assert.True( simple.IsDestroyed );
		}

		/// <summary>
		/// Placed at (100,-100), the flex's first task after one tick aims at (50,-50). Then 7.5 s
		/// later it must stand within 50 of the origin on both axes.
		/// </summary>
		[Fact]
		public void IdleFlexWandersWithinTheMap()
		{
			TestWorld.Start( withMap: true );
			eFlex flex = Create<eFlex>( "eFlex" );
			flex.Position = new Vec3( 100, -100, 0 );
			Ticks( 1 );
			Assert.Equal( new Vec3( 50, -50, 0 ), flex.CurrentTask.Position );
			Entities.Instance.Tick( 7.5f );
			Assert.True( System.Math.Abs( flex.Position.X ) <= 50 && System.Math.Abs( flex.Position.Y ) <= 50 );
		}

		/// <summary>
		/// A hunger of 5 meets a tree of energy 50. After two ticks the flex is no longer hungry,
		/// and the tree is down to between 44.8 and 45, about the 5 eaten.
		/// </summary>
		[Fact]
		public void FlexEatsTree()
		{
			TestWorld.Start( withMap: true );
			eTree tree = Create<eTree>( "eTree" );
			tree.Energy = 50;
			eFlex flex = Create<eFlex>( "eFlex" );
			flex.Hungry = 5;
			flex.AddTask( new eFlex.eTask( eFlex.eTask.Types.Eat, tree ) );
			Ticks( 2 );
			Assert.InRange( tree.Energy, 44.8f, 45f );
			Assert.Equal( 0, flex.Hungry );
		}

		/// <summary>
		/// Walk and Meat are zeroed and no task is given, so the flex chooses on its own. After 1 s
		/// the near tree at x = 5 has lost more than 5 energy and the far one at 15 has lost none.
		/// </summary>
		[Fact]
		public void HungryFlexFindsTheNearestTree()
		{
			TestWorld.Start( withMap: true );
			eTree far = Create<eTree>( "eTree" ), near = Create<eTree>( "eTree" );
			far.Position = new Vec3( 15, 0, 0 );
			near.Position = new Vec3( 5, 0, 0 );
			far.Energy = near.Energy = 50;
			eFlex flex = Create<eFlex>( "eFlex" );
			flex.Walk = flex.Meat = 0;
			flex.Hungry = 5;
			Entities.Instance.Tick( 1 );
			Assert.True( near.Energy < 45 );
			Assert.Equal( 50, far.Energy );
		}

		/// <summary>
		/// The tree holds only 2 energy against a hunger of 5, so it is eaten out and removed.
		/// Hunger ends between 3 and 3.1, that is 5 - 2 = 3 with a little slack.
		/// </summary>
		[Fact]
		public void TreeEatenOutIsRemoved()
		{
			TestWorld.Start( withMap: true );
			eTree tree = Create<eTree>( "eTree" );
			tree.Energy = 2;
			eFlex flex = Create<eFlex>( "eFlex" );
			flex.Hungry = 5;
			flex.AddTask( new eFlex.eTask( eFlex.eTask.Types.Eat, tree ) );
			Ticks( 2 );
			Assert.True( tree.IsDestroyed );
			Assert.InRange( flex.Hungry, 3f, 3.1f );
		}

		/// <summary>
		/// A flex eaten by another is not destroyed but marked Dead with a MaxAge of 10, and an
		/// eScull entity appears among the map's children.
		/// </summary>
		[Fact]
		public void FlexBittenBecomesCarcass()
		{
			TestWorld.Start( withMap: true );
			eFlex victim = Create<eFlex>( "eFlex" );
			victim.Energy = 50;
			eFlex eater = Create<eFlex>( "eFlex" );
			eater.Hungry = 5;
			eater.AddTask( new eFlex.eTask( eFlex.eTask.Types.Eat, victim ) );
			Ticks( 2 );
			Assert.True( victim.Dead );
			Assert.Equal( 10, victim.MaxAge );
			Assert.Contains( Map.Instance.Children, e => e.Type.Name == "eScull" );
		}

		// Old age and hunger strike in the same tick: the creature leaves the count once.
		[Fact]
		public void StarvingFlexDiesOnce()
		{
			TestWorld.Start( withMap: true );
			eFlex flex = Create<eFlex>( "eFlex" );
			// The count is read before the tick, so a drop of exactly one can be checked.
			int count = eFlex.GetCount();
			flex.Hungry = 11;
			flex.MaxAge = 0;
			Ticks( 1 );
			Assert.True( flex.IsDestroyed );
			Assert.Equal( count - 1, eFlex.GetCount() );
		}

		/// <summary>
		/// Both partners have Age 21 and Libido 6. Two ticks after the Sex task, the flex count is
		/// one higher, the one new flex has a MaxAge of 98 to 102, and the mother's libido is spent
		/// to 0.
		/// </summary>
		[Fact]
		public void MatingMakesChild()
		{
			TestWorld.Start( withMap: true );
			eFlex mother = Create<eFlex>( "eFlex" );
			eFlex father = Create<eFlex>( "eFlex" );
			mother.Age = father.Age = 21;
			mother.Libido = father.Libido = 6;
			int count = eFlex.GetCount();
			mother.AddTask( new eFlex.eTask( eFlex.eTask.Types.Sex, father ) );
			Ticks( 2 );
			Assert.Equal( count + 1, eFlex.GetCount() );
			eFlex child = Map.Instance.Children.OfType<eFlex>().Single( f => f != mother && f != father );
			Assert.InRange( child.MaxAge, 98f, 102f );
			Assert.Equal( 0, mother.Libido );
		}
	}
}
