/*
 * Declares two delegate types nested in OrderableAI: one reports a change of general order with
 * the old order's result, the other a change of target with the weapon and mode. Both also pass
 * the performing unit and its AI.
 */
using Engine.MapSystem;

namespace GameEntities
{
	public abstract partial class OrderableAI
	{
		public delegate void OrderChangeDelegate( GeneralOrder oldOrder, GeneralOrder.ResultValue oldOrderResult,
			GeneralOrder order, Unit orderPerformingUnit, OrderableAI orderPerformingAI );

		public delegate void TargetChangeDelegate( MapObject target, Weapon weapon, WeaponType.WeaponMode mode,
			Unit orderPerformingUnit, OrderableAI orderPerformingAI );
	}
}
