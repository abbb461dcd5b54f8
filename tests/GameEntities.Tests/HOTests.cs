/*
 * Checks the single behaviours of the HO entities: clicking, help billboards and pulses, motion
 * along map curves, fall recovery, tick functors, animation and tween completion, delayed sounds,
 * reloading, and the collect, fly and show effects. Most tests build one entity with Create, which
 * restarts the world with a map. They then advance time with Entities.Instance.Tick and read back
 * position, scale, status or the events raised. Reload runs the same save, delete, load and
 * loaded-PostCreate sequence for any map object.
 */
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.Utils;
using Xunit;

namespace GameEntities.Tests
{
	public class HOTests
	{
		/// <summary>
		/// A plain object with one float property for tweeners to drive; TweenPairs names it by the
		/// string "Value".
		/// </summary>
		public class Tweened
		{
			public float Value { get; set; }
		}

		/// <summary>
		/// Restarts the world with a map and creates the entity under it. The cast makes a type
		/// that is not an HOCollected fail here rather than inside the test.
		/// </summary>
		static HOCollected Create( string type = "HOCollected" )
		{
			TestWorld.Start( withMap: true );
			return (HOCollected)TestWorld.Create( type, null );
		}

		/// <summary>
		/// Gives a fresh HOCollected a MapCurve holding one point at (x, 0, 0). point is returned
		/// so a test can read the time the curve gives it.
		/// </summary>
		static HOCollected OnCurve( float x, out MapCurvePoint point )
		{
			HOCollected item = Create();
			var curve = (MapCurve)TestWorld.Create( "MapCurve", null );
			point = (MapCurvePoint)TestWorld.Create( "MapCurvePoint", null );
			point.Position = new Vec3( x, 0, 0 );
			point.Curve = curve;
			item.MapCurve = curve;
			return item;
		}

		[Fact]
		public void ClickPlaysSoundHidesHelpAndRaisesClick()
		{
			HOCollected item = Create();
			item.Help = (HOHelp)TestWorld.Create( "HOHelp", null );
			Dynamic clicked = null;
			item.Click += e => clicked = e;
			// OnClick plays the click sound and raises Click with the item itself. By the next
			// tick the help object attached to the item is destroyed.
			item.OnClick();
			Assert.Equal( "HO/Sounds/main_item_right_click.ogg", SoundWorld.Instance.LastSoundPlayed );
			Assert.Same( item, clicked );
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.True( item.Help.IsDestroyed );
		}

		[Fact]
		public void HelpBlinksItsBillboards()
		{
			HOHelp help = (HOHelp)Create( "HOHelp" );
			Entities.Instance.Tick( .5f );
			var billboard = (MapObjectAttachedBillboard)help.AttachedObjects[ 0 ];
			// After half a second the billboard's alpha equals sin(0.5), about 0.479, so the blink
			// follows the sine of the elapsed time.
			Assert.Equal( (float)System.Math.Sin( .5 ), billboard.Color.Alpha, 2 );
		}

		[Fact]
		public void MovesAlongCurveAndReportsTrackFinishedOnce()
		{
			MapCurvePoint point;
			HOCollected item = OnCurve( 3, out point );
			item.MoveOnPath = MoveTypes.OneTime;
			int finished = 0;
			item.TrackFinished += e => finished++;
			// OneTime motion covers the 3 units in one second: X is 1.5 after half a second and
			// stays at 3 after another second. TrackFinished is raised once even though time ran
			// past the end.
			Entities.Instance.Tick( .5f );
			Assert.Equal( 1.5f, item.Position.X, 1 );
			Entities.Instance.Tick( 1 );
			Assert.Equal( new Vec3( 3, 0, 0 ), item.Position );
			Assert.Equal( 1, finished );
		}

		// The curve runs from X 0 at time 0 to X 3 at time 1; three ticks pass the end once.
		[Theory]
		[InlineData( MoveTypes.Cycled, .95f, .15f, MoveTypes.Cycled )]
		[InlineData( MoveTypes.PingPong, .95f, 2.85f, MoveTypes.PingPongReverse )]
		[InlineData( MoveTypes.OneTimeReverse, .05f, 0, MoveTypes.None )]
		[InlineData( MoveTypes.CycledReverse, .05f, 2.85f, MoveTypes.CycledReverse )]
		[InlineData( MoveTypes.PingPongReverse, .05f, .15f, MoveTypes.PingPong )]
		[InlineData( MoveTypes.Reset, .5f, 0, MoveTypes.None )]
		public void TrackEndWrapsReflectsOrStopsByMode( MoveTypes mode, float start, float x, MoveTypes after )
		{
			MapCurvePoint point;
			HOCollected item = OnCurve( 3, out point );
			// The expected values follow from three ticks adding 0.1 to MoveTime. Cycled from 0.95
			// wraps past 1 to 0.05, giving X 0.15. PingPong reflects to 0.95, giving X 2.85, and
			// turns into PingPongReverse. TrackProgress reports X over the length 3.
			item.MoveOnPath = mode;
			item.MoveTime = start;
			int finished = 0;
			float progress = -1;
			item.TrackFinished += e => finished++;
			item.TrackProgress += ( e, t ) => progress = t;
			Entities.Instance.Tick( 3 * Entity.TickDelta );
			Assert.Equal( x, item.Position.X, 2 );
			Assert.Equal( x / 3, progress, 2 );
			Assert.Equal( 1, finished );
			Assert.Equal( after, item.MoveOnPath );
		}

		[Fact]
		public void CurveSpeedRetimesPointsByLength()
		{
			MapCurvePoint point;
			HOCollected item = OnCurve( 6, out point );
			// At speed 2 the 6-unit curve takes 3, so CalculateCurveLenghtByTime sets the point's
			// Time to its length divided by the speed.
			item.СurveSpeed = 2;
			item.CalculateCurveLenghtByTime();
			Assert.Equal( 3, point.Time, 2 );
		}

		[Fact]
		public void FallBelowLimitRestoresSavedTransform()
		{
			HOCollected item = Create();
			item.Position = new Vec3( 1, 2, 3 );
			// With OnlyZ, setting a Z of -30 keeps the new X and Y but puts back the last kept Z
			// of 3.
			item.RestorePosition = RestorePosition.OnlyZ;
			item.Position = new Vec3( 5, 5, -30 );
			Assert.Equal( new Vec3( 5, 5, 3 ), item.Position );
			// Full puts back the whole last kept position, (5, 5, 3), when Z drops to -21, and
			// makes the mesh body static again.
			item.RestorePosition = RestorePosition.Full;
			var body = ( (MapObjectAttachedMesh)item.AttachedObjects[ 0 ] ).Body;
			body.Static = false;
			item.Position = new Vec3( 0, 0, -21 );
			Assert.Equal( new Vec3( 5, 5, 3 ), item.Position );
			Assert.True( body.Static );
		}

		[Fact]
		public void FinishedTickFunctorsAreDropped()
		{
			HOCollected item = Create();
			int kept = 0, done = 0;
			// A functor returning false is dropped after its first run, while one returning true
			// stays. Over two ticks the kept functor runs twice and the two finished ones once
			// each, so both counts are 2.
			item.AddTickFunctor( ( o, d ) => { done++; return false; } );
			item.AddTickFunctor( ( o, d ) => { kept++; return true; } );
			item.AddTickFunctor( ( o, d ) => { done++; return false; } );
			Entities.Instance.Tick( 2 * Entity.TickDelta );
			Assert.Equal( 2, kept );
			Assert.Equal( 2, done );
		}

		[Fact]
		public void AnimationFinishedIsRaisedOnceAndCanChain()
		{
			HOCollected item = Create();
			// SetAnimation returns true for an animation the item has. The handler restarts Open
			// from inside AnimFinished on the first call only, so three seconds see exactly two
			// finishes.
			Assert.True( item.SetAnimation( "Open", false ) );
			int finished = 0;
			item.AnimFinished += e => { if( finished++ == 0 ) item.SetAnimation( "Open", false ); };
			Entities.Instance.Tick( 3 );
			Assert.Equal( 2, finished );
		}

		[Fact]
		public void TweenerReachesTargetCompletesAndStartsChained()
		{
			TestWorld.Start();
			var target = new Tweened();
			var second = new Tweened();
			var third = new Tweened();
			// The durations match the ticks the test gives: 5 ticks bring target to 10, and 2 more
			// bring second, started by the chain, to 4, and third, started from the callback, to
			// 6.
			var chained = new Tweener( second, new TweenPairs { { "Value", 4 } }, Tweener.Linear, 2, 0 );
			var tweener = new Tweener( target, new TweenPairs { { "Value", 10 } }, Tweener.EaseOutQuad, 5, 0, chained );
			object completed = null;
			// The callback starts a tweener of its own while the tick walks the tweeners.
			tweener.OnComplete( r => { completed = r; Tweener.Add( new Tweener( third, new TweenPairs { { "Value", 6 } }, Tweener.Linear, 1, 0 ) ); }, target );
			Tweener.Add( tweener );
			Entities.Instance.Tick( 5 * Entity.TickDelta );
			// Completion sets the exact end value and passes the object given to OnComplete, here
			// target, to the callback.
			Assert.Equal( 10, target.Value );
			Assert.Same( target, completed );
			Entities.Instance.Tick( 2 * Entity.TickDelta );
			Assert.Equal( 4, second.Value );
			Assert.Equal( 6, third.Value );
		}

		[Fact]
		public void PlaySoundWithDelayWaits()
		{
			HOCollected item = Create();
			// The 0.5 second delay holds the sound back: it is not played at 0.4 seconds and is
			// played by 0.6.
			item.PlaySound( "late.ogg", .5f );
			Entities.Instance.Tick( .4f );
			Assert.NotEqual( "late.ogg", SoundWorld.Instance.LastSoundPlayed );
			Entities.Instance.Tick( .2f );
			Assert.Equal( "late.ogg", SoundWorld.Instance.LastSoundPlayed );
		}

		[Fact]
		public void ExploseDiesAfterItsAnimation()
		{
			TestWorld.Start( withMap: true );
			var explose = (HOExplose)TestWorld.Create( "HOExplose", null );
			// The explosion lives through its animation: it still exists at 0.4 seconds and is
			// destroyed and hidden by 0.7.
			Entities.Instance.Tick( .4f );
			Assert.False( explose.IsDestroyed );
			Entities.Instance.Tick( .3f );
			Assert.True( explose.IsDestroyed );
			Assert.False( explose.Visible );
		}

		[Fact]
		public void BrokenSawGearTurnsToNextFullTurnThenIsFixed()
		{
			HOCollected saw = Create( "HOSawGear" );
			saw.Status = (int)HealthStatuses.Broken;
			// Clicking a Broken saw gear turns it on to its next full turn. It is still Broken at
			// 0.3 seconds and Fixed by 0.5.
			saw.OnClick();
			Entities.Instance.Tick( .3f );
			Assert.Equal( (int)HealthStatuses.Broken, saw.Status );
			Entities.Instance.Tick( .2f );
			Assert.Equal( (int)HealthStatuses.Fixed, saw.Status );
		}

		[Fact]
		public void ReloadKeepsHiddenPartsStatusAndLimits()
		{
			HOCollected item = Create();
			// A hidden attached part, a Status of 3 and the crane's limits must survive the
			// reload. The limits print as "-40 195" and "-1 7" under the invariant culture that
			// TestWorld.Start sets.
			item.AttachedObjects[ 0 ].Visible = false;
			item.Status = 3;
			HOCollected loaded = Reload( item );
			Assert.False( loaded.AttachedObjects.Single( a => a.Alias == "Body" ).Visible );
			Assert.Equal( 3, loaded.Status );
			HOCrane crane = Reload( (HOCrane)TestWorld.Create( "HOCrane", null ) );
			Assert.Equal( "-40 195", crane.HorizontalLimits.ToString() );
			Assert.Equal( "-1 7", crane.VerticalLimits.ToString() );
		}

		// As the host's reload: saved as a map save does, destroyed, made again from the block and post-created as loaded.
		static T Reload<T>( T entity ) where T : MapObject
		{
			// The block is filled before the entity is deleted, and the deletion is carried out
			// before the copy is made. The old entity is therefore gone when the new one, of the
			// same type and parent, loads the block.
			var block = new TextBlock();
			entity.Save( block );
			entity.SetDeleted();
			Entities.Instance.DeleteEntitiesMarkedForDeletion();
			T loaded = (T)Entities.Instance.Create( entity.Type, entity.Parent );
			loaded.Load( block );
			loaded.PostCreate( true );
			return loaded;
		}

		[Fact]
		public void FlyToInvertoryWaitsFliesThenIsCollectedBackAtStart()
		{
			HOCollected item = Create();
			// The item waits 0.2 seconds before moving, reaches Y 2, half way to the point at Y 4,
			// after 0.5 seconds in all, and by 0.8 is collected, hidden, disabled and back at its
			// start, Vec3.Zero.
			GameMap.Instance.InvertoryPos = new Vec3( 0, 4, 0 );
			item.FlyToInvertory();
			Entities.Instance.Tick( .2f );
			Assert.Equal( 0, item.Position.Y );
			Entities.Instance.Tick( .3f );
			Assert.Equal( 2, item.Position.Y, 2 );
			Entities.Instance.Tick( .3f );
			Assert.Equal( Vec3.Zero, item.Position );
			Assert.False( item.Visible || item.Enabled );
			Assert.True( item.Collected );
		}

		[Fact]
		public void CollectedSwellsAndShrinksAwayThenShowGrowsBackAfterItsDelay()
		{
			HOCollected item = Create();
			// ObjectCollected first swells the item above 1.1 in scale, then shrinks it to zero
			// and hides and disables it within 0.75 seconds.
			item.ObjectCollected();
			Entities.Instance.Tick( .15f );
			Assert.True( item.Scale.X > 1.1f );
			Entities.Instance.Tick( .6f );
			Assert.Equal( Vec3.Zero, item.Scale );
			Assert.False( item.Visible || item.Enabled );
			// ObjectShow(0.2) keeps the scale at zero through the delay, then grows it back to 1
			// and leaves the item visible, enabled and no longer Collected.
			item.ObjectShow( .2f );
			Entities.Instance.Tick( .15f );
			Assert.Equal( Vec3.Zero, item.Scale );
			Entities.Instance.Tick( .8f );
			Assert.Equal( new Vec3( 1, 1, 1 ), item.Scale );
			Assert.True( item.Visible && item.Enabled && !item.Collected );
		}

		[Fact]
		public void HelpPulsesTheMeshUpThenBackToOne()
		{
			HOCollected item = Create();
			// DoHelp scales the first attached part, not the item: the Z of its ScaleOffset
			// reaches 1.4 at 0.2 seconds and is back to 1 by 1.2.
			item.DoHelp();
			Entities.Instance.Tick( .2f );
			Assert.Equal( 1.4f, item.AttachedObjects[ 0 ].ScaleOffset.Z, 2 );
			Entities.Instance.Tick( 1 );
			Assert.Equal( new Vec3( 1, 1, 1 ), item.AttachedObjects[ 0 ].ScaleOffset );
		}

		[Fact]
		public void PositionOffsetsReplaceEachOtherAndMoveTheMeshBounds()
		{
			HOCollected item = Create();
			item.Position = new Vec3( 1, 0, 0 );
			// SetPosition and GetPosition work on the point where the mesh shows, whatever the
			// offset. After SetPosition(4, 0, 0) GetPosition returns that point, and the bounds
			// minimum (3.5, -0.5, -0.5) shows the unit mesh centred on it.
			item.SetPositionOffset( new Vec3( 0, 0, 2 ) );
			item.SetPosition( new Vec3( 4, 0, 0 ) );
			Assert.Equal( new Vec3( 4, 0, 0 ), item.GetPosition() );
			Assert.Equal( new Vec3( 3.5f, -.5f, -.5f ), item.GetBounds().Minimum );
			// A part attached after the first offset takes the next one too.
			item.AddHideParticles();
			item.SetPositionOffset( new Vec3( 0, 0, 1 ) );
			Assert.Equal( new Vec3( 0, 0, 1 ), item.AttachedObjects.Last().PositionOffset );
		}

		[Fact]
		public void QuestionBobsUpAndSquashesAroundItsRestPose()
		{
			HOCollected question = Create( "HOQuestion" );
			// One tick in, the question sits at Z 0.4 and is stretched to 1.25 in Z. After 0.87
			// more seconds it is back at Z 0.
			Entities.Instance.Tick( Entity.TickDelta );
			Assert.Equal( .4f, question.Position.Z, 2 );
			Assert.Equal( 1.25f, question.Scale.Z, 2 );
			Entities.Instance.Tick( .87f );
			Assert.Equal( 0, question.Position.Z, 2 );
		}

		[Fact]
		public void CollectedBGFindsItsBackgroundBillboard()
		{
			var bg = (HOCollectedBG)Create( "HOCollectedBG" );
			// Once the entity is created, Background refers to the attached object whose Alias is
			// Background.
			Assert.Equal( "Background", bg.Background.Alias );
		}

		[Fact]
		public void SawGearSpinsWhileFixingAndStopsWhenFixed()
		{
			HOCollected saw = Create( "HOSawGear" );
			saw.Status = (int)HealthStatuses.Fixing;
			// While the gear is Fixing, its first part turns each tick. Once Fixed it keeps its
			// last rotation, so the offset after 0.1 more seconds still equals turned.
			Entities.Instance.Tick( .1f );
			Quat turned = saw.AttachedObjects[ 0 ].RotationOffset;
			Assert.NotEqual( Quat.Identity, turned );
			saw.Status = (int)HealthStatuses.Fixed;
			Entities.Instance.Tick( .1f );
			Assert.Equal( turned, saw.AttachedObjects[ 0 ].RotationOffset );
		}
	}
}
