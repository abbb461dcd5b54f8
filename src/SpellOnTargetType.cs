/*
 * Base type data for targeted spells: a serialized ground-only flag and a faction filter, both
 * virtual so subtypes can override them, which SpellOnTarget reads when filling action
 * descriptors.
 */
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.UISystem;

namespace GameEntities
{
	/// <summary>Defines a base class for spells which applied to the object or position in map.</summary>
	public abstract class SpellOnTargetType : SpellType
	{
		[FieldSerialize("onlyOnGround")] private bool onlyOnGround;
		/// <summary>
		/// Starts as EnemyFaction, matching the DefaultValue on TargetFaction, so a spell with no
		/// stored value is limited to enemies.
		/// </summary>
		[FieldSerialize("_targetFaction")] protected TargetFactionType _targetFaction = TargetFactionType.EnemyFaction;

		/////////////////////////////////////////

		protected SpellOnTargetType()
		{
		}

		/////////////////////////////////////////

		public enum TargetFactionType : int
		{
			/// <summary>
			/// Only AllObjects also admits the MyTeamBots context in SpellOnTarget.
			/// </summary>
			AllObjects,
			AllFactions,
			EnemyFaction,
			OwnFaction
		}

		[DefaultValue( false )]
		public virtual bool OnlyOnGround
		{
			get { return onlyOnGround; }
			set { onlyOnGround = value; }
		}

		[DefaultValue( TargetFactionType.EnemyFaction )][Browsable( false )]public virtual TargetFactionType TargetFaction
		{
			get { return _targetFaction; }
			set { _targetFaction = value; }
		}
	}
}
