/*
 * Base for spells cast on a map object or a ground position, hooking them into context-sensitive
 * actions. FillContextSensitiveActionDescriptor uses the type's OnlyOnGround flag and target
 * faction to decide which of the two handlers the descriptor receives, and the descriptor later
 * invokes that handler. When the type is ground-only, an object target is turned into a ground
 * point. Both handlers set the target and then call Perform.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.UISystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>A base class for spells on object or position.</summary>
	public abstract class SpellOnTarget : Spell
	{
		[Entity.TypeField] private SpellOnTargetType type;

		public static SpellOnTarget ChoosingTarget;

		/////////////////////////////////////////

		protected SpellOnTarget()
		{
		}

		static SpellOnTarget()
		{
		}

		/////////////////////////////////////////

		public SpellOnTargetType Type
		{
			get { return type; }
		}

		public override string FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor, ContextSensitiveActionDescriptor.ContextIDValue contextID )
		{
			// Ground-only spells skip the faction check: a clicked object is accepted whatever its
			// faction and later converted to a position in DoSpellOnObject, while a click with no
			// object goes straight to DoSpellOnGround.
			if( Type.OnlyOnGround )
			{
				if( contextSensitiveActionDescriptor.MapObject != null )
				{
					contextSensitiveActionDescriptor.ActionOnMapObject = DoSpellOnObject;
					contextSensitiveActionDescriptor.ActionOnPosition = null;
				}
				else
				{
					contextSensitiveActionDescriptor.ActionOnMapObject = null;
					contextSensitiveActionDescriptor.ActionOnPosition = DoSpellOnGround;
				}
				return a.x( "QwB1AHIAcwBvAHIAXwBUAGEAcgBnAGUAdAA=" );
			}

			SpellOnTargetType.TargetFactionType targetFaction = Type.TargetFaction;

			// Matches the hovered context against the faction filter. For example, an EnemyFaction
			// spell is allowed only in the EnemyFaction context; AllFactions adds OwnFaction; only
			// AllObjects also admits MyTeamBots. Any other context ID is rejected.
			bool allowed =
				( contextID == ContextSensitiveActionDescriptor.ContextIDValue.MyTeamBots &&
					targetFaction == SpellOnTargetType.TargetFactionType.AllObjects ) ||
				( contextID == ContextSensitiveActionDescriptor.ContextIDValue.OwnFaction &&
					( targetFaction == SpellOnTargetType.TargetFactionType.AllObjects ||
					targetFaction == SpellOnTargetType.TargetFactionType.AllFactions ||
					targetFaction == SpellOnTargetType.TargetFactionType.OwnFaction ) ) ||
				( contextID == ContextSensitiveActionDescriptor.ContextIDValue.EnemyFaction &&
					( targetFaction == SpellOnTargetType.TargetFactionType.AllObjects ||
					targetFaction == SpellOnTargetType.TargetFactionType.AllFactions ||
					targetFaction == SpellOnTargetType.TargetFactionType.EnemyFaction ) );

			if( allowed )
			{
				// Spells that are not ground-only act only on objects, so the position handler is
				// cleared.
				contextSensitiveActionDescriptor.ActionOnMapObject = DoSpellOnObject;
				contextSensitiveActionDescriptor.ActionOnPosition = null;
				return a.x( "QwB1AHIAcwBvAHIAXwBUAGEAcgBnAGUAdAA=" );
			}

			// With both handlers cleared there is nothing to invoke in this context, and a.x gets
			// a different argument from the accepting branches.
			contextSensitiveActionDescriptor.ActionOnMapObject = null;
			contextSensitiveActionDescriptor.ActionOnPosition = null;
			return a.x( "" );
		}

		/////////////////////////////////////////

		/// <summary>Spell logic.</summary>
		/// <param name="mapObject">Target to do spell.</param>
		protected bool DoSpellOnObject( MapObject mapObject )
		{
			if( !Type.OnlyOnGround )
			{
				SetTarget( mapObject );
				Perform();
				return true;
			}

			// For units with body movement, the floor height is subtracted from Z. A unit at Z 5
			// with FloorHeight 1.5 targets the ground at Z 3.5.
			Vec3 position = mapObject.Position;
			if( mapObject.Type is UnitWithBodyMovementType )
			{
				position.Z -= ( (UnitWithBodyMovementType)mapObject.Type ).BodyMovementModuleProperties.FloorHeight;
			}
			return DoSpellOnGround( position );
		}

		/// <summary>Spell logic.</summary>
		/// <param name="position">Target to do spell.</param>
		protected bool DoSpellOnGround( Vec3 position )
		{
			// The target is set before Perform runs, and the method reports true without checking
			// the outcome.
			SetTarget( position );
			Perform();
			return true;
		}
	}
}
