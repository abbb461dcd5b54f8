using System.ComponentModel;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines an <see cref="Intellect"/> entity type.
	/// </summary>
	public class IntellectType : EntityType
	{
	}

	/// <summary>
	/// The mind of a unit: its faction and the unit it controls.
	/// </summary>
	public class Intellect : Entity
	{
		public delegate void FactionChangedDelegate( Intellect sender, FactionType faction );

		[FieldSerialize]
		FactionType faction;

		Unit controlledObject;

		public event FactionChangedDelegate FactionChanged;

		public FactionType Faction
		{
			get { return faction; }
			set
			{
				if( faction == value )
					return;
				faction = value;
				if( FactionChanged != null )
					FactionChanged( this, faction );
			}
		}

		/// <summary>
		/// The unit under control; setting it makes this the unit's intellect.
		/// </summary>
		[Browsable( false )]
		public Unit ControlledObject
		{
			get { return controlledObject; }
			set
			{
				if( controlledObject == value )
					return;
				if( controlledObject != null && controlledObject.intellect == this )
					controlledObject.intellect = null;
				controlledObject = value;
				if( controlledObject != null )
				{
					if( controlledObject.intellect != null )
						controlledObject.intellect.controlledObject = null;
					controlledObject.intellect = this;
				}
			}
		}

		protected override void OnDestroy()
		{
			ControlledObject = null;
			base.OnDestroy();
		}
	}
}
