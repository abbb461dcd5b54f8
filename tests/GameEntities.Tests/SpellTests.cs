/*
 * Exercises spells and influences on magicians and troopers in a world with a map. It covers the
 * Life cost, the stun on the caster and the Invulnerable condition on the target, recovery time,
 * summoning with its payback, and breaking a cast. It also checks how influences stack, regenerate
 * and block one another. Units come from TestWorld.Unit, which places them on the X axis under an
 * intellect of the given faction. Some tests change a shared entity type before creating units
 * from it.
 */
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Xunit;

namespace GameEntities.Tests
{
	public class SpellTests
	{
		/// <summary>
		/// Short names for the two conditions the tests read with IsConditionsAllSet.
		/// </summary>
		const MapObjectExtended.ConditionValue Stunned = MapObjectExtended.ConditionValue.Stunned;
		const MapObjectExtended.ConditionValue Invulnerable = MapObjectExtended.ConditionValue.Invulnerable;

		/// <summary>
		/// Looks an influence type up by name; the cast fails here if the name belongs to another
		/// kind of type.
		/// </summary>
		static InfluenceType Influence( string name )
		{
			return (InfluenceType)EntityTypes.Instance.GetByName( name );
		}

		[Fact]
		public void SpellAddInfluenceCostsStunsAndRecovers()
		{
			TestWorld.Start( withMap: true );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Unit target = TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 );
			Spell spell = magician.Spells[ 0 ];
			spell.SetTarget( target );
			Assert.True( spell.Perform() );
			// Casting spell 0 leaves the caster at 70 Life and stuns it at once.
			Assert.Equal( 70, magician.Life );
			Assert.True( magician.IsConditionsAllSet( Stunned ) );
			// After 1.1 seconds the stun is over and the target is Invulnerable, yet a recast is
			// still refused.
			Entities.Instance.Tick( 1.1f );
			Assert.False( magician.IsConditionsAllSet( Stunned ) );
			Assert.True( target.IsConditionsAllSet( Invulnerable ) );
			Assert.False( spell.Perform() );
			Entities.Instance.Tick( 5 );
			// After the 5 second wait Life must cover the cost: 20 is refused and 40 is enough.
			magician.Life = 20;
			Assert.False( spell.Perform() );
			magician.Life = 40;
			Assert.True( spell.Perform() );
		}

		[Fact]
		public void InstantSpellCastAfterTheMapStartsLands()
		{
			TestWorld.Start( withMap: true );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Unit target = TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 );
			Spell spell = magician.Spells[ 0 ];
			// With CreationTime 0, a cast made after a 0.1 second tick, once the map has started,
			// still lands the Invulnerable condition and leaves no ActiveSpell.
			spell.Type.CreationTime = 0;
			Entities.Instance.Tick( 0.1f );
			spell.SetTarget( target );
			Assert.True( spell.Perform() );
			Entities.Instance.Tick( 0.1f );
			Assert.True( target.IsConditionsAllSet( Invulnerable ) );
			Assert.Null( magician.ActiveSpell );
		}

		[Fact]
		public void SpellOnTargetActsOnEnemiesOnly()
		{
			TestWorld.Start( withMap: true );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Unit target = TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 );
			var descriptor = new ContextSensitiveActionDescriptor { MapObject = target };
			// With the OwnFaction context no action is offered. With EnemyFaction the action casts
			// on the target, returns true and charges the caster down to 70.
			magician.Spells[ 0 ].FillContextSensitiveActionDescriptor( ref descriptor, ContextSensitiveActionDescriptor.ContextIDValue.OwnFaction );
			Assert.Null( descriptor.ActionOnMapObject );
			magician.Spells[ 0 ].FillContextSensitiveActionDescriptor( ref descriptor, ContextSensitiveActionDescriptor.ContextIDValue.EnemyFaction );
			Assert.True( descriptor.ActionOnMapObject( target ) );
			Assert.Equal( 70, magician.Life );
		}

		[Fact]
		public void SpellSpawnSummonsToRallyAndPaysBack()
		{
			TestWorld.Start( withMap: true );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			MapObject rally = (MapObject)TestWorld.Create( "RallyPoint", null );
			rally.Position = new Vec3( 3, 10, 0 );
			Spell spell = magician.Spells[ 1 ];
			// Spell 1 needs no target: one second later a single minion of the caster's faction
			// stands near the rally point, at X 3 and Y above 0.5. The spell is refused while the
			// minion lives, with the caster at 80.
			Assert.True( spell.Perform() );
			Entities.Instance.Tick( 1 );
			Unit minion = magician.SpawnedUnits.Single();
			Assert.Equal( "GoodFaction", minion.Faction.Name );
			Assert.True( minion.Position.X == 3 && minion.Position.Y > 0.5f );
			Assert.False( spell.Perform() );
			Assert.Equal( 80, magician.Life );
			// When the minion is destroyed after 3 more seconds, the caster's Life rises from 80
			// to 96.
			Entities.Instance.Tick( 3 );
			Assert.True( minion.IsDestroyed );
			Assert.Equal( 96, magician.Life );
		}

		[Fact]
		public void SpellSpawnWithNoUnitTypeSummonsNothing()
		{
			TestWorld.Start( withMap: true );
			( (SpellSpawnType)EntityTypes.Instance.GetByName( "SummonSpell" ) ).UnitType = null;
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Assert.True( magician.Spells[ 1 ].Perform() );
			Entities.Instance.Tick( 1 );
			Assert.Null( magician.ActiveSpell );
			Assert.Empty( magician.SpawnedUnits );
		}

		[Fact]
		public void BreakSpellAbortsCasting()
		{
			TestWorld.Start( withMap: true );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Unit target = TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 );
			magician.Spells[ 0 ].SetTarget( target );
			magician.Spells[ 0 ].Perform();
			// The caster's weapon is hidden while casting. DoBreakSpell ends the cast, so neither
			// the stun nor the Invulnerable condition remains and the weapon shows again.
			Entities.Instance.Tick( 0.2f );
			Assert.False( magician.ActiveWeapon.Visible );
			magician.DoBreakSpell();
			Entities.Instance.Tick( 2.5f );
			Assert.False( magician.IsConditionsAllSet( Stunned ) );
			Assert.False( target.IsConditionsAllSet( Invulnerable ) );
			Assert.True( magician.ActiveWeapon.Visible );
		}

		[Fact]
		public void StunHoldsAttackerAndNeedsAI()
		{
			TestWorld.Start( withMap: true );
			ArmedUnit attacker = TestWorld.Unit<ArmedUnit>( "Trooper", "AttackAI", "GoodFaction", 0 );
			TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 );
			// A stun on an attacker under AttackAI keeps it from firing at the enemy 5 away for
			// the first 0.5 seconds, so no Bullet exists.
			Assert.True( GameEntities.Influence.Add( Spell.StunInfluence, attacker, 1, null ) != null );
			Entities.Instance.Tick( 0.5f );
			Assert.Empty( Map.Instance.Children.OfType<Bullet>() );
			// On a trooper with no intellect, the stun is marked for deletion as soon as it is
			// added.
			Unit free = TestWorld.Unit<Unit>( "Trooper", null, null, 9 );
			Assert.True( GameEntities.Influence.Add( Spell.StunInfluence, free, 1, null ).IsSetDeleted );
		}

		[Fact]
		public void RegenerationAddsShareEachTick()
		{
			TestWorld.Start( withMap: true );
			Unit unit = TestWorld.Unit<Unit>( "Trooper", "AI", "GoodFaction", 0 );
			unit.Life = 20;
			// From Life 20, a Regeneration of 2 seconds puts Life between 40 and 50 after one
			// second and about 70 after 2.5, a total gain of 50 spread over the ticks.
			GameEntities.Influence.Add( Influence( "Regeneration" ), unit, 2, null );
			Entities.Instance.Tick( 1 );
			Assert.InRange( unit.Life, 40, 50 );
			Entities.Instance.Tick( 1.5f );
			Assert.InRange( unit.Life, 69.9f, 70.1f );
		}

		[Fact]
		public void LifeTimeResourceIsTheTimeLeft()
		{
			TestWorld.Start( withMap: true );
			( (ResourceablePropertyType)EntityTypes.Instance.GetByName( "Health" ) ).Property = ResourceablePropertyType.PropertyValue.LifeTime;
			( (DynamicType)EntityTypes.Instance.GetByName( "Magician" ) ).LifeTime = 40;
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Spell spell = magician.Spells[ 0 ];
			spell.SetTarget( TestWorld.Unit<Unit>( "Trooper", "AI", "BadFaction", 5 ) );
			Assert.True( spell.Perform() );
			Assert.Equal( 100, magician.Life );
			Entities.Instance.Tick( 11 );
			Assert.False( spell.Perform() );
		}

		[Fact]
		public void SlotNotInUseGivesASpellThatCannotBeCast()
		{
			TestWorld.Start( withMap: true );
			var type = (MagicianUnitType)EntityTypes.Instance.GetByName( "Magician" );
			// With slot 1 unused and an empty slot inserted at 0, the magician still gets two
			// spells. Spells[1] cannot be cast and Spells[0] can.
			type.Spells[ 1 ].InUse = false;
			type.Spells.Insert( 0, new CollectionEditorType.EntityTypeSlotCollectionItem<SpellType>() );
			MagicianUnit magician = TestWorld.Unit<MagicianUnit>( "Magician", "AI", "GoodFaction", 0 );
			Assert.Equal( 2, magician.Spells.Count );
			Assert.False( magician.Spells[ 1 ].Perform() );
			Assert.True( magician.Spells[ 0 ].Perform() );
		}

		[Fact]
		public void InvulnerableLastsUntilTheLastShieldAndNeedsLife()
		{
			TestWorld.Start( withMap: true );
			Unit unit = TestWorld.Unit<Unit>( "Trooper", "AI", "GoodFaction", 0 );
			// Shields of 1 and 2 keep the unit Invulnerable at 1.5 seconds, and the condition ends
			// by 2.5, when the longer one has run out.
			GameEntities.Influence.Add( Influence( "Shield" ), unit, 1, null );
			GameEntities.Influence.Add( Influence( "Shield" ), unit, 2, null );
			Entities.Instance.Tick( 1.5f );
			Assert.True( unit.IsConditionsAllSet( Invulnerable ) );
			Entities.Instance.Tick( 1 );
			Assert.False( unit.IsConditionsAllSet( Invulnerable ) );
			// On a plain Dynamic with no Life the shield sets no condition.
			Dynamic rock = (Dynamic)TestWorld.Create( "Dynamic", null );
			GameEntities.Influence.Add( Influence( "Shield" ), rock, 1, null );
			Entities.Instance.Tick( 0.1f );
			Assert.False( rock.IsConditionsAllSet( Invulnerable ) );
		}

		[Fact]
		public void BlockedGroupIsRemovedAndRefused()
		{
			TestWorld.Start( withMap: true );
			Unit unit = TestWorld.Unit<Unit>( "Trooper", "AI", "GoodFaction", 0 );
			GameEntities.Influence.Add( Influence( "Shield" ), unit, 10, null );
			// A Ward added with a Shield clears the Invulnerable condition, and a further Shield
			// is refused, with Add returning null.
			GameEntities.Influence.Add( Influence( "Ward" ), unit, 10, null );
			Entities.Instance.Tick( 0.1f );
			Assert.False( unit.IsConditionsAllSet( Invulnerable ) );
			Assert.Null( GameEntities.Influence.Add( Influence( "Shield" ), unit, 10, null ) );
		}
	}
}
