/*
 * Influence that sets the Stunned condition on its parent. At creation it deletes itself unless
 * the parent is a unit with an AI intellect, and it clears any forced fire rotation on an armed
 * parent's active weapon.
 */
using System;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="StunInfluence"/> entity type.
	/// </summary>
	public class StunInfluence : SetConditionInfluence
	{
		[TypeField]
		private StunInfluenceType type = null;

		/////////////////////////////////////////

		public StunInfluenceType Type
		{
			get { return type; }
		}

		protected override MapObjectExtended.ConditionValue conditionID
		{
			get { return MapObjectExtended.ConditionValue.Stunned; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			//only units controlled by AI keep the influence
			if( !( Parent is Unit ) || !( ( ( Unit )Parent ).Intellect is AI ) )
				SetDeleted();

			// This check still runs after SetDeleted above, because nothing returns early.
			if( Parent is ArmedUnit && ( ( ArmedUnit )Parent ).ActiveWeapon != null )
				( ( ArmedUnit )Parent ).ActiveWeapon.ResetForceFireRotationLookTo();
		}

		/////////////////////////////////////////
	}
}
