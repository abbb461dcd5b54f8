using System;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>
	/// An additional entity to share the parent lifetime..
	/// </summary>
	public class ParentLifeTime : MapObject
	{
		[TypeField]
		ParentLifeTimeType _type = null;

		public new ParentLifeTimeType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Limits the lifetime of the parent object, then removes itself.
		/// </summary>
		protected override void OnAttachToMapObject()
		{
			base.OnAttachToMapObject();

			// The counter is captured by the tick handler, so each attachment keeps its own
			// running time for its parent.
			float counter = 0;
			float lifeTime = Type.LifeTime;
			Entity parent = AttachedMapObjectParent;
			if( parent != null )
			{
				// The handler stays on the parent after this helper is deleted, so the countdown
				// goes on without it.
				parent.Tick += delegate( Entity sender )
				{
					counter += Entity.TickDelta;

					if( counter >= lifeTime )
					{
						parent.SetShouldDelete();
					}
				};
			}

			// Removes the helper at once; it only exists to install the tick handler.
			SetDeleted();
		}
	}
}
