using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="SetConditionInfluence"/>.
	/// </summary>
	public abstract class SetConditionInfluence : Influence
	{
		[Entity.TypeField]
		SetConditionInfluenceType _type;

		protected abstract MapObjectExtended.ConditionValue conditionID { get; }

		/// <summary>
		/// Gets the type of the entity.
		/// </summary>
		public new SetConditionInfluenceType Type
		{
			get { return _type; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			// Base setup runs first so the influence is fully attached before it marks its parent.
			base.OnPostCreate( loaded );

			// A parent already queued for deletion is left untouched; the cast assumes every
			// parent is a MapObjectExtended.
			if( !Parent.IsSetDeleted )
				( (MapObjectExtended)Parent ).SetConditions( conditionID, true );
		}

		protected override void OnDestroy()
		{
			// Several influences of one kind may share a parent, so the condition is cleared only
			// when this is the last living one.
			if( !Parent.IsSetDeleted )
			{
				//count other living influences of the same kind on the parent
				int sameKindCount = 0;
				foreach( Entity child in Parent.Children )
				{
					if( child.IsSetDeleted )
						continue;
					if( !( child is SetConditionInfluence ) )
						continue;
					if( child == this )
						continue;
					// Exact runtime type is compared, so a derived kind never keeps a sibling's
					// condition alive.
					if( child.GetType() != this.GetType() )
						continue;

					sameKindCount++;
				}

				//remove condition from parent
				if( sameKindCount == 0 )
					( (MapObjectExtended)Parent ).SetConditions( conditionID, false );
			}

			// Base teardown runs last, after the parent's conditions are settled.
			base.OnDestroy();
		}
	}

	/// <summary>
	/// Defines a type of the <see cref="SetConditionInfluenceType"/>.
	/// </summary>
	public abstract class SetConditionInfluenceType : InfluenceType
	{
	}
}
