using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Unit"/> entity type.
	/// </summary>
	public class UnitType : DynamicType
	{
		[FieldSerialize( "maxVelocity" )]
		float maxVelocity;

		/// <summary>
		/// Speed at which a <see cref="MoveAI"/> moves the unit.
		/// </summary>
		[DefaultValue( 0.0f )]
		public float MaxVelocity
		{
			get { return maxVelocity; }
			set { maxVelocity = value; }
		}

		[FieldSerialize( "initialAI" )]
		AIType initialAI;

		/// <summary>
		/// The AI each unit of this type is created with.
		/// </summary>
		public AIType InitialAI
		{
			get { return initialAI; }
			set { initialAI = value; }
		}
	}

	/// <summary>
	/// A dynamic object an intellect can control.
	/// </summary>
	public class Unit : Dynamic, IFactioned
	{
		[TypeField]
		UnitType _type = null;
		public new UnitType Type { get { return _type; } }

		internal Intellect intellect;

		[Browsable( false )]
		public Intellect Intellect
		{
			get { return intellect; }
		}

		/// <summary>
		/// The faction of the unit's intellect.
		/// </summary>
		[Browsable( false )]
		public FactionType Faction
		{
			get { return intellect != null ? intellect.Faction : null; }
			set
			{
				if( intellect != null )
					intellect.Faction = value;
			}
		}

		public void SetTurnToPosition( Vec3 pos )
		{
			OnSetTurnToPosition( pos );
			Rotation = SetTurnToPositionWithRotation( Quat.FromDirectionZAxisUp( pos - Position ), pos );
		}

		public virtual void OnSetTurnToPosition( Vec3 pos )
		{
		}

		public virtual Quat SetTurnToPositionWithRotation( Quat rotation, Vec3 shootPos )
		{
			return rotation;
		}

		public virtual Vec3 GetInterpolatedLookAtPosition()
		{
			return GetInterpolatedPosition();
		}

		public virtual Quat GetInterpolatedLookRotation()
		{
			return GetInterpolatedRotation();
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			if( Type.InitialAI != null )
				( (Intellect)Entities.Instance.Create( Type.InitialAI, this ) ).ControlledObject = this;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( intellect != null && !intellect.IsPostCreated )
				intellect.PostCreate();
		}

		protected override void OnDestroy()
		{
			if( intellect != null )
				intellect.ControlledObject = null;
			base.OnDestroy();
		}
	}
}
