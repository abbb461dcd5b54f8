/*
 * Spins an attached mesh whose alias starts with "Saw". While the gear is Fixing it spins without
 * stopping. While Broken, it spins until the limit set by OnClick and then switches to Fixed. Each
 * spin is applied about an axis tilted 12.75 degrees, by wrapping the spin between the tilt
 * quaternion and its inverse.
 */
using System;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// Defines logic of "HOSawGear" entity.
	/// </summary>
	public class HOSawGearType : HOCollectedType
	{

	}

	public class HOSawGear : HOCollected
	{
		HOSawGearType _type = null;
		new public HOSawGearType Type { get { return _type; } }

		MapObjectAttachedMesh _sawMesh = null;
		/// <summary>
		/// Degrees of spin per unit of TickDelta.
		/// </summary>
		float _rotationAngleSpeed = 800;
		float _rotationAngle = 0;
		float _rotationAngleLimit = 0;

		Quat _addRot;
		Quat _addRotInv;

		protected override void OnAttach( MapObjectAttachedObject attachedObject )
		{
			base.OnAttach( attachedObject );

			MapObjectAttachedMesh am = attachedObject as MapObjectAttachedMesh;
			if( am != null )
			{
				if( !string.IsNullOrEmpty( am.Alias ) && am.Alias.StartsWith( "Saw" ) )
				{
					_sawMesh = am;
				}
			}
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			_addRot = new Angles( 0, 0, 12.75f ).ToQuat();
			_addRotInv = _addRot.GetInverse();

		}

		protected override void OnTick()
		{
			base.OnTick();

			if( _sawMesh != null && Status == (int)HealthStatuses.Fixing )
			{
				_rotationAngle += _rotationAngleSpeed * TickDelta;
				_sawMesh.RotationOffset = _addRotInv * new Angles( 0, _rotationAngle, 0 ).ToQuat() * _addRot;
			}
			else if( _sawMesh != null && Status == (int)HealthStatuses.Broken )
			{
				_rotationAngle += _rotationAngleSpeed * TickDelta;
				if( _rotationAngle >= _rotationAngleLimit )
				{
					_rotationAngle = _rotationAngleLimit;
					_sawMesh.RotationOffset = _addRotInv * new Angles( 0, _rotationAngle, 0 ).ToQuat() * _addRot;
					Status = (int)HealthStatuses.Fixed;
				}
				else
					_sawMesh.RotationOffset = _addRotInv * new Angles( 0, _rotationAngle, 0 ).ToQuat() * _addRot;
			}
		}

		public override void OnClick()
		{
			base.OnClick();

			if( Status == (int)HealthStatuses.Broken )
			{
				int angle = (int)( Math.Floor( _rotationAngle ) );
				// Rounds up to the next full turn. An angle of 370 gives 370 + 350 = 720, and an
				// angle of exactly 360 also gives 720, one extra turn.
				_rotationAngleLimit = angle + ( 360 - ( angle % 360 ) );
			}
		}

	}
}
