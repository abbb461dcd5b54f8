/*
 * Turns a cannon: the whole entity yaws by horizontalValue and the "Stvol" barrel body pitches by
 * verticalValue. Both setters recompute this rotation. Fire spawns a projectile of the type's Ammo
 * at the "Helper" attachment, then plays a sound and the barrel's fire animation.
 */
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines logic of "HOCannon" entity.
	/// </summary>
	public class HOCannon : HOCollected
	{
		HOCannonType _type = null;
		public new HOCannonType Type { get { return _type; } }

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			AddTimer();

			// Seeds the yaw from the rotation the cannon was placed with.
			SetHorizontalValue( Rotation.ToAngles().Yaw );
		}

		public override float SetHorizontalValue( float a_value )
		{
			float tmp = base.SetHorizontalValue( a_value );
			RecalcRotation();
			return tmp;
		}

		public override float SetVerticalValue( float a_value )
		{
			float tmp = base.SetVerticalValue( a_value );
			RecalcRotation();
			return tmp;
		}

		public override void Fire()
		{
			PlaySound( "HO/Sounds/main_cannon.ogg" );

			Vec3 pos;
			Quat rot;
			Vec3 vel;

			HOYadro tmpObj = (HOYadro)Entities.Instance.Create( Type.Ammo, Map.Instance );

			MapObjectAttachedObject ao = GetAttachedObjectByAlias( "Helper" );
			if( ao != null )
			{
				MapObjectAttachedHelper h = ao as MapObjectAttachedHelper;
				if( h != null )
				{
					h.GetGlobalTransform( out pos, out rot, out vel );

					tmpObj.Position = pos;
					// The projectile takes the helper's orientation turned by a further 90
					// degrees. Without the helper it keeps its default placement.
					tmpObj.Rotation = rot * new Angles( 0, 0, 90 ).ToQuat();
				}
			}

			tmpObj.PostCreate();

			SetAnimation( "Stvol", "Fire", false, 0 );
		}

		public void RecalcRotation()
		{
			Rotation = new Angles( 0, 0, horizontalValue ).ToQuat();

			Body stvol = PhysicsModel.GetBody( "Stvol" );
			if( stvol != null )
			{
				// The barrel's rotation is the body yaw combined with the negated vertical value.
				Quat angleY = new Angles( -verticalValue, 0, 0 ).ToQuat();
				stvol.Rotation = Rotation * angleY;
			}
		}

	}
}
