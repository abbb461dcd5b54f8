/*
 * Each tick, unless the parent is marked deleted, adds a fixed per-tick gain to the parent's
 * regenerator for the configured resource.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;


namespace GameEntities
{
	/// <summary>
	/// Defines the influence that has a purpose to increase source of an object.
	/// </summary>
	public class ResourceRegeneratingInfluence : Influence
	{
		[TypeField]
		ResourceRegeneratingInfluenceType type;

		float performGain = float.NaN;

		/////////////////////////////////////////

		public ResourceRegeneratingInfluenceType Type
		{
			get { return type; }
		}

		/////////////////////////////////////////
		protected override void OnTick( )
		{
			base.OnTick( );

			if( Parent.IsSetDeleted )
				return;

			var r = ResourceRegenerator.Get( ( MapObject )Parent, Type.Resource );
			if( r == null )
				return;

			// NaN means the gain is not yet computed; the first tick fixes it so the percent
			// spreads over the remaining time, e.g. 0.1 × 100 × 50 / 100 / 5 = 1 per tick.
			if( float.IsNaN( performGain ) )
			{
				performGain = TickDelta * r.ResourceMax * Type.GainPercentOfMaxValue / 100.0f / RemainingTime;

				// A sign mismatch, such as from a negative RemainingTime, falls back to the whole
				// percent of max every tick.
				if( Math.Sign( performGain ) != Math.Sign( Type.GainPercentOfMaxValue ) )
					performGain = r.ResourceMax * Type.GainPercentOfMaxValue / 100.0f;
			}

			r.Resource = r.Resource + performGain;
		}
	}
}
