/*
 * Checks map regions and world objects in a test world: regions that react when a player unit
 * enters them, the physics bodies of regions and doors, scope and camera defaults, and the player
 * inventory. Region tests place the region at the origin and a unit 10 m away on X. EnterTwice
 * then moves the unit in, out and in again, and the test compares captured output or world flags
 * to see how often the region fired. Inventory tests work on PlayerInventory.Instance after
 * PlayerInventory.Init, and touch its list directly where a test needs a full inventory.
 */
using System;
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Xunit;

namespace GameEntities.Tests
{
	public class WorldObjectTests
	{
		/// <summary>
		/// Ten metres along X, clear of a region at the origin.
		/// </summary>
		static readonly Vec3 outside = new Vec3( 10, 0, 0 );

		// Moves the object into the region at the origin, out and in again (running the game on, which the credits pause).
		static string EnterTwice( MapObject obj )
		{
			// Returns everything written while the three moves run, so callers can count how often
			// a region reported.
			return TestWorld.Output( () =>
			{
				foreach( Vec3 position in new[] { Vec3.Zero, outside, Vec3.Zero } )
				{
					obj.Position = position;
					EntitySystemWorld.Instance.Simulation = true;
					Entities.Instance.Tick( Entity.TickDelta );
				}
			} );
		}

		/// <summary>
		/// Counts occurrences of part, since splitting yields one more piece than there are
		/// matches: "aXbXc" split by "X" gives 3 pieces, so 2.
		/// </summary>
		static int Count( string text, string part )
		{
			return text.Split( new[] { part }, StringSplitOptions.None ).Length - 1;
		}

		[Fact]
		public void NoWalkRegionHasStaticBoxOnlyWhileActive()
		{
			TestWorld.Start( withMap: true );
			NoWalkRegion region = (NoWalkRegion)Entities.Instance.Create( "NoWalkRegion", Map.Instance );
			region.Scale = new Vec3( 2, 3, 4 );
			// Scale is set before PostCreate, so the box is built with it: its dimensions equal
			// the scale, and the body is static and registered in the physics world.
			region.PostCreate();
			Body body = region.PhysicsModel.Bodies.Single();
			Assert.True( body.Static );
			Assert.Equal( new Vec3( 2, 3, 4 ), ( (BoxShape)body.Shapes.Single() ).Dimensions );
			Assert.Contains( body, PhysicsWorld.Instance.Bodies );

			// Deactivating drops the physics model and removes its body from the world.
			region.Active = false;
			Assert.Null( region.PhysicsModel );
			Assert.DoesNotContain( body, PhysicsWorld.Instance.Bodies );
		}

		[Fact]
		public void ForceAutosaveRegionAsksForOneAutosave()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "ForceAutosaveRegion", null );
			string output = EnterTwice( TestWorld.Unit<Unit>( "PlayerCharacter", "PlayerIntellect", null, outside.X ) );
			Assert.True( GameWorld.Instance.ShouldForceAutosave );
			// Entering twice writes one line, so the region fires only on the first entry.
			Assert.Equal( 1, Count( output, "ForceAutosaveRegion" ) );
		}

		[Fact]
		public void ForceAutosaveRegionSavesNothingForTank()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "ForceAutosaveRegion", null );
			EnterTwice( TestWorld.Unit<Unit>( "Tank", "PlayerIntellect", null, outside.X ) );
			// A tank under player control does not trigger the autosave.
			Assert.False( GameWorld.Instance.ShouldForceAutosave );
		}

		[Fact]
		public void EndCreditsRegionOpensCreditsOnce()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "EndCreditsRegion", null );
			EnterTwice( TestWorld.Unit<Unit>( "PlayerCharacter", "PlayerIntellect", null, outside.X ) );
			// The second entry opens no second credits window.
			Assert.Single( ScreenControlManager.Instance.Controls.OfType<CreditsWindow>() );
		}

		[Fact]
		public void StartFightRegionBlocksUntilListedTypesAreGone()
		{
			TestWorld.Start( withMap: true );
			MapObject blocker = (MapObject)TestWorld.Create( "MapObject", null, "blocker" );
			TestWorld.Create( "MapObject", null, "gate" );
			Unit enemy = (Unit)TestWorld.Create( "Tank", null );
			StartFightRegion region = (StartFightRegion)Entities.Instance.Create( "StartFightRegion", Map.Instance );
			region.Scale = new Vec3( 4, 4, 4 );
			region.BlockerObjectToBlockName = "blocker";
			region.BlockerObjectToBlock = new Vec3( 5, 5, 0 );
			region.BlockerObjectToDie = "gate";
			region.MusicToPlayForFight = "Fight.ogg";
			region.MusicToResumeAfterFight = "Calm.ogg";
			// On entry the named blocker moves to BlockerObjectToBlock and the fight music starts.
			// Once no entity of a listed type is left, the gate object is deleted and the resume
			// music plays.
			region.FightCheckConditions.Add( new FightConditionsItem { Type = enemy.Type } );
			region.PostCreate();
			Unit player = TestWorld.Unit<Unit>( "PlayerCharacter", "PlayerIntellect", null, outside.X );

			player.Position = Vec3.Zero;
			Entities.Instance.Tick( 0.1f );
			Assert.Equal( new Vec3( 5, 5, 0 ), blocker.Position );
			Assert.Equal( "Fight.ogg", SoundWorld.Instance.LastSoundPlayed );
			// The gate stays while the tank lives.
			Assert.NotNull( Entities.Instance.GetByName( "gate" ) );

			enemy.Die();
			Entities.Instance.Tick( 0.1f );
			Assert.Null( Entities.Instance.GetByName( "gate" ) );
			Assert.Equal( "Calm.ogg", SoundWorld.Instance.LastSoundPlayed );
		}

		[Fact]
		public void StartSoundRegionPlaysOnce()
		{
			TestWorld.Start( withMap: true );
			( (StartSoundRegion)TestWorld.Create( "StartSoundRegion", null ) ).SoundPath = "Hello.ogg";
			// Two entries play the sound only once.
			Assert.Equal( 1, Count( EnterTwice( TestWorld.Unit<Unit>( "PlayerCharacter", "PlayerIntellect", null, outside.X ) ), "Sound: Hello.ogg" ) );
		}

		[Fact]
		public void StartSoundRegionPreloadsItsSoundAsStream()
		{
			TestWorld.Start( withMap: true );
			StartSoundRegion region = (StartSoundRegion)Entities.Instance.Create( "StartSoundRegion", Map.Instance );
			region.SoundPath = "Hello.ogg";
			region.PostCreate();
			// The preloaded sound sits in a private field that is read by reflection, and it must
			// be opened in stream mode.
			object sound = typeof( StartSoundRegion ).GetField( "_sound", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).GetValue( region );
			Assert.Equal( SoundMode.Stream, ( (Sound)sound ).Mode );
		}

		[Fact]
		public void TankRammerDeletesAIUnitsButNotTanks()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "TankRammer", null );
			Unit bot = (Unit)TestWorld.Create( "Unit", null );
			( (MoveAI)TestWorld.Create( "MoveAI", null ) ).ControlledObject = bot;
			Unit tank = (Unit)TestWorld.Create( "Tank", null );
			( (MoveAI)TestWorld.Create( "MoveAI", null ) ).ControlledObject = tank;
			Entities.Instance.Tick( Entity.TickDelta );
			// The plain AI-controlled unit is destroyed within one tick. The AI-controlled tank is
			// not even marked deleted, and the rammer's sound plays.
			Assert.True( bot.IsDestroyed );
			Assert.False( tank.IsSetDeleted );
			Assert.EndsWith( "LOCK1.ogg", SoundWorld.Instance.LastSoundPlayed );
		}

		[Fact]
		public void InstantDeathRegionKillsPlayersTank()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "InstantDeathRegion", null );
			Unit tank = TestWorld.Unit<Unit>( "Tank", "PlayerIntellect", null, outside.X );
			tank.Position = Vec3.Zero;
			Entities.Instance.Tick( Entity.TickDelta );
			// Moving the player's tank into the region destroys it within one tick.
			Assert.True( tank.IsDestroyed );
		}

		[Fact]
		public void DetermineEncounterRegionAsksTheWorld()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "DetermineEncoutnerRegion", null );
			EnterTwice( TestWorld.Unit<Unit>( "PlayerCharacter", "PlayerIntellect", null, outside.X ) );
			// Entering raises the world's ShouldDetermineEncounter flag.
			Assert.True( GameWorld.Instance.ShouldDetermineEncounter );
		}

		[Fact]
		public void DoubleDoorSlidesLeavesApartAndBack()
		{
			TestWorld.Start( withMap: true );
			DoubleDoor door = (DoubleDoor)TestWorld.Create( "DoubleDoor", null );
			Body leaf = door.PhysicsModel.GetBody( "door1" );
			door.Opened = true;
			// Opening plays DoorOpen at once. The leaf starts at Y 0.5 and slides at 1 m/s. At 0.5
			// s it is at 1 and Opened still reads false because the move is unfinished; at 1.1 s
			// it is at 1.5 and reads true.
			Assert.Equal( "Sounds/DoorOpen.ogg", SoundWorld.Instance.LastSoundPlayed );
			Entities.Instance.Tick( 0.5f );
			Assert.Equal( 1, leaf.Position.Y, 2 );
			Assert.False( door.Opened );
			Entities.Instance.Tick( 0.6f );
			Assert.Equal( 1.5f, leaf.Position.Y, 3 );
			Assert.True( door.Opened );

			door.Opened = false;
			// Closing plays DoorClose and slides the leaf back to 0.5.
			Assert.Equal( "Sounds/DoorClose.ogg", SoundWorld.Instance.LastSoundPlayed );
			Entities.Instance.Tick( 1.1f );
			Assert.Equal( 0.5f, leaf.Position.Y, 3 );
		}

		[Fact]
		public void DoubleDoorTurnedAboutSlidesItsLeavesTurnedWithIt()
		{
			TestWorld.Start( withMap: true );
			DoubleDoor door = (DoubleDoor)TestWorld.Create( "DoubleDoor", null );
			Body leaf = door.PhysicsModel.GetBody( "door1" );
			// Quat(0,0,1,0) is a half turn about Z, so the leaf's start mirrors to Y -0.5 and it
			// opens towards -1.5.
			door.Rotation = new Quat( 0, 0, 1, 0 );
			Assert.Equal( -0.5f, leaf.Position.Y, 3 );
			door.Opened = true;
			Entities.Instance.Tick( 1.1f );
			Assert.Equal( -1.5f, leaf.Position.Y, 3 );
		}

		[Fact]
		public void ScopeTypeSavedWithItsDefaultSoundLoadsThatSound()
		{
			TestWorld.Start( withMap: true );
			// A save leaves out the values equal to their defaults: the type loads with no sound given.
			EntityTypes.Instance.ManualCreateType( "SniperScope", EntityTypes.Instance.GetClassInfoByEntityClassName( "Scope" ) );
			Scope scope = (Scope)TestWorld.Create( "SniperScope", null );
			Assert.Equal( "scope", scope.Type.ScopeSound );
		}

		[Fact]
		public void SecurityCameraReturnsToDefaultAnimation()
		{
			TestWorld.Start( withMap: true );
			SecurityCamera camera = (SecurityCamera)TestWorld.Create( "SecurityCamera", null );
			MeshObject.AnimationState[] states = camera.AttachedObjects.OfType<MapObjectAttachedMesh>().Single().MeshObject.AnimationStates;
			// Alarm is forced onto animation state 1 and is still playing at 0.5 s; by 1.1 s the
			// camera is back on state 0 with Alarm off.
			camera.SetForceAnimation( "Alarm", false );
			Entities.Instance.Tick( 0.5f );
			Assert.True( states[ 1 ].Enable );
			Entities.Instance.Tick( 0.6f );
			Assert.True( states[ 0 ].Enable );
			Assert.False( states[ 1 ].Enable );
		}

		[Fact]
		public void PlayerInventoryStacksEqualItemsAndRemovesQuantities()
		{
			TestWorld.Start( withMap: true );
			TestWorld.Create( "LogItem", null );
			ItemType logType = (ItemType)EntityTypes.Instance.GetByName( "LogItem" );
			PlayerInventory.Init();
			PlayerInventory inventory = PlayerInventory.Instance;
			inventory.AddInventoryItem( new InventoryItem { ItemType = logType } );
			inventory.AddInventoryItem( new InventoryItem { ItemType = logType } );
			// Two equal items stack into one entry of quantity 2, and GetTempInventoryItem returns
			// that same entry.
			Assert.Equal( "LOG: LogItem (2) @ [$1]", inventory.Inventory.Single().ToString() );
			Assert.Same( inventory.Inventory[ 0 ], inventory.GetTempInventoryItem( "LogItem" ) );

			inventory.RemoveInventoryItem( new InventoryItem { ItemType = logType } );
			Assert.Equal( 1, inventory.Inventory.Single().Quantity );
			// Removing 5 from a stack of 1 takes the entry out entirely instead of leaving a
			// negative quantity.
			inventory.RemoveInventoryItem( new InventoryItem { ItemType = logType, Quantity = 5 } );
			Assert.False( inventory.FindInventory( "LogItem" ) );
		}

		[Fact]
		public void PlayerInventoryTakesNoNewSlotPastFortyFiveButStillStacks()
		{
			TestWorld.Start();
			ItemType logType = (ItemType)EntityTypes.Instance.GetByName( "LogItem" );
			PlayerInventory.Init();
			PlayerInventory inventory = PlayerInventory.Instance;
			// Fills all 45 slots directly, bypassing AddInventoryItem.
			for( int n = 0; n < 45; n++ )
				inventory.Inventory.Add( new InventoryItem { ItemType = logType } );
			// A new item type finds no free slot and is refused. A log stacks into the first
			// entry, which rises to 2 while the count stays at 45.
			Assert.False( inventory.AddInventoryItem( new InventoryItem { ItemType = (ItemType)EntityTypes.Instance.GetByName( "AudioLog" ) } ) );
			Assert.True( inventory.AddInventoryItem( new InventoryItem { ItemType = logType } ) );
			Assert.Equal( 45, inventory.Inventory.Count );
			Assert.Equal( 2, inventory.Inventory[ 0 ].Quantity );
		}

		[Fact]
		public void PlayerInventoryPassesCreditsOnlyToAListener()
		{
			TestWorld.Start();
			PlayerInventory.Init();
			PlayerInventory inventory = PlayerInventory.Instance;
			// With no InventoryMacroEvent listener, giving credits throws; with a listener, the
			// event is raised with ADD_CURRENCY and the amount.
			Assert.Throws<Exception>( () => inventory.GivePlayerCredits( 10 ) );
			object credits = null;
			inventory.InventoryMacroEvent += ( name, data ) => credits = name + " " + data;
			Assert.True( inventory.GivePlayerCredits( 10 ) );
			Assert.Equal( "ADD_CURRENCY 10", credits );
		}

		[Fact]
		public void PlayerInventoryRereadsTheLastWeaponFromTheWorldOnceCleared()
		{
			TestWorld.Start();
			PlayerInventory.Init();
			PlayerInventory inventory = PlayerInventory.Instance;
			inventory.LastEquippedWeaponName = "Pistol";
			World.Instance.SetCustomSerializationValue( "lastEquippedWeaponName", "Rifle" );
			// Clearing the remembered name makes the property read it back from the world's custom
			// value lastEquippedWeaponName.
			inventory.ClearLastEquippedWeaponFromMemory();
			Assert.Equal( "Rifle", inventory.LastEquippedWeaponName );
		}
	}
}
