/*
 * Spawns a unit three units in front of the casting unit, gives it the caster's faction and
 * records it in the caster's SpawnedUnits, which OnIsPossible compares with the caster's slot
 * count. OnSpellInit raises the start event. OnSpellEffect creates the unit, optionally limits its
 * lifetime, orders its AI toward a rally object, then raises the instance CreateUnit event and the
 * static Global event. When a spawned unit is destroyed, part of the resource expense is paid back
 * to the caster's regenerator.
 */
using System;
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines spell which spawn a unit at a map.
	/// </summary>
	public partial class SpellSpawn : Spell
	{
		[Entity.TypeField]
		SpellSpawnType type;

		/// <summary>
		/// Occurs when creating a unit.
		/// </summary>
		public event CreateUnitStartDelegate CreateUnitStart;

		/// <summary>
		/// Occurs when created a unit.
		/// </summary>
		public event CreateUnitDelegate CreateUnit;

		/// <summary>
		/// When set, this replaces the default payback formula in Unit_Destroying; its return value
		/// is added to the regenerator.
		/// </summary>
		public DeliverResourcePaybackDelegate DeliverResourcePayback;

		/// <summary>
		/// Filled by the first FindRallyObject call and never cleared here, so every later spawn of
		/// this spell gets the same target.
		/// </summary>
		MapObject rallyObject;

		/////////////////////////////////////////

		[MethodImpl( MethodImplOptions.NoInlining )]
		public SpellSpawn()
		{
		}

		public SpellSpawnType Type
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return type; }
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected override bool OnIsPossible()
		{
			// With 3 spawn slots and 3 units already in SpawnedUnits, the spell is refused.
			if( Speller.SpawnedUnits.Count >= Speller.Type.NumberSpawnSlots )
				return false;//too many spawned units
			return true;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected override bool OnSpellInit()
		{
			if( !base.OnSpellInit() )
				return false;

			//show create unit start
			if( CreateUnitStart != null )
				CreateUnitStart( Type.UnitType, Type.ResourceExpense, Type.Resource );

			return true;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected override bool OnSpellEffect()
		{
			//location
			Vec3 spawnPosition = Speller.Position + Speller.Rotation.GetForward() * 3;

			//copy faction
			FactionType faction = null;
			if( Speller.Intellect != null )
				faction = Speller.Intellect.Faction;

			//create spawning unit
			Unit unit = null;
			if( Type.UnitType != null )
			{
				unit = Entities.Instance.Create( Type.UnitType, Map.Instance ) as Unit;

				if( unit != null )
				{
					unit.Faction = faction;
					unit.Position = spawnPosition;
					unit.OldPosition = unit.Position;
					unit.PostCreate();
				}
			}
			// Fails if the type has no UnitType or the created entity is not a Unit.
			if( unit == null )
				return false;

			//delete unit subscription
			unit.Destroying += Unit_Destroying;

			//delete on complete timer
			if( Type.LifeTime != 0 )
			{
				// The timer and lifeTime are captured by the closure, so each spawned unit counts
				// its own age.
				float timer = 0;
				float lifeTime = Type.LifeTime;

				Entity.TickDelegate onTick = delegate( Entity entity )
				{
					timer += Entity.TickDelta;

					// For example, with LifeTime 10 and ticks of 0.1, deletion is requested on
					// about the hundredth tick.
					if( timer >= lifeTime )
						unit.SetShouldDelete();
				};

				unit.Tick += onTick;
			}

			Speller.SpawnedUnits.Add( unit );

			//set rally target
			if( unit.Intellect is AttackAI )
			{
				( (OrderableAI)unit.Intellect ).Order = new AttackAI.AggressiveMoveOrder( FindRallyObject() );
			}
			else if( unit.Intellect is MoveAI )
			{
				( (OrderableAI)unit.Intellect ).Order = new MoveAI.MoveOrder( FindRallyObject() );
			}

			if( CreateUnit != null )
				CreateUnit( unit, Type.ResourceExpense, Type.Resource, Speller );

			GlobalEventInvoker.InvokeCreateUnit( unit, Type.ResourceExpense, Type.Resource,
				Speller );

			return true;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		void Unit_Destroying( Entity entity )
		{
			// Unsubscribing first makes the payback run only once per unit.
			entity.Destroying -= Unit_Destroying;

			// No payback when the caster no longer exists or has no regenerator for this resource.
			if( Speller == null )
				return;

			ResourceRegenerator regenerator = ResourceRegenerator.Get( Speller, Type.Resource );
			if( regenerator == null )
				return;

			if( DeliverResourcePayback != null )
			{
				regenerator.Resource += DeliverResourcePayback( (Unit)entity, Type.ResourceExpense, Type.Resource );
			}
			else
			{
				// Payback is 80% of the expense, scaled by remaining health. With expense 100 and
				// life 50 of a maximum of 200, it is 100 × 0.8 × 0.25 = 20.
				regenerator.Resource += Type.ResourceExpense * 0.8f *
					( ( (Dynamic)entity ).Life / ( (Dynamic)entity ).Type.LifeMax );
			}
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		MapObject FindRallyObject()
		{
			if( rallyObject != null )
				return rallyObject;

			// The caster is the fallback when no rally type is set or no map object of that type
			// exists.
			rallyObject = Speller;

			if( Type.RallyObjectType == null )
				return rallyObject;

			float foundDistance = float.PositiveInfinity;

			// Picks the map child of RallyObjectType that is nearest the caster.
			foreach( Entity entity in Map.Instance.Children )
			{
				if( entity.Type != Type.RallyObjectType )
					continue;

				if( entity is MapObject )
				{
					float distance = ( Speller.Position - ( (MapObject)entity ).Position ).LengthFast();

					if( distance < foundDistance )
					{
						foundDistance = distance;
						rallyObject = (MapObject)entity;
					}
				}
			}

			return rallyObject;
		}

		///////////////////////////////////////////////////////////////////////////////////////////

		class GlobalEventInvoker : Global
		{
			/// <summary>
			/// Derives from Global only to reach its protected InvokeCreateUnitEvent.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void InvokeCreateUnit( Unit unit, float resourceExpense,
				ResourceType resource, MagicianUnit speller )
			{
				InvokeCreateUnitEvent( unit, resourceExpense, resource, speller );
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////////

		public class Global : Spell.Global
		{
			/// <summary>
			/// Occurs when created a unit.
			/// </summary>
			public static event CreateUnitDelegate CreateUnit;

			[MethodImpl( MethodImplOptions.NoInlining )]
			protected static void InvokeCreateUnitEvent( Unit unit, float resourceExpense,
				ResourceType resource, MagicianUnit speller )
			{
				// Static subscribers hear about every spawn from every SpellSpawn.
				if( CreateUnit != null )
					CreateUnit( unit, resourceExpense, resource, speller );
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////////

		public class RemoteAccess : Spell.RemoteAccess
		{
			/// <summary>
			/// Raises only the static global event, using the spell's own expense and resource; the
			/// instance CreateUnit event is not raised.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void InvokeCreateUnitEvent( SpellSpawn spell, Unit unit )
			{
				GlobalEventInvoker.InvokeCreateUnit( unit, spell.Type.ResourceExpense, spell.Type.Resource,
					spell.Speller );
			}
		}
	}
}
