using System;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="Gun"/> entity type.
	/// </summary>
	public class GunType : WeaponType
	{
		/// <summary>
		/// A firing mode: the bullet it shoots; each shot spends BulletExpense bullets (none when zero).
		/// </summary>
		public class GunMode : WeaponMode
		{
			[FieldSerialize( "bulletType" )]
			BulletType bulletType;

			[FieldSerialize( "bulletCapacity" )]
			int bulletCapacity;

			[FieldSerialize( "bulletExpense" )]
			int bulletExpense;

			public BulletType BulletType
			{
				get { return bulletType; }
				set { bulletType = value; }
			}

			public int BulletCapacity
			{
				get { return bulletCapacity; }
				set { bulletCapacity = value; }
			}

			public int BulletExpense
			{
				get { return bulletExpense; }
				set { bulletExpense = value; }
			}
		}

		[FieldSerialize( "normalMode" )]
		GunMode normalMode = new GunMode();

		[FieldSerialize( "alternativeMode" )]
		GunMode alternativeMode = new GunMode();

		public GunMode NormalMode
		{
			get { return normalMode; }
		}

		public GunMode AlternativeMode
		{
			get { return alternativeMode; }
		}

		public override WeaponMode WeaponNormalMode
		{
			get { return normalMode; }
		}

		public override WeaponMode WeaponAlternativeMode
		{
			get { return alternativeMode; }
		}
	}

	/// <summary>
	/// A weapon that shoots bullets of its mode's type toward where it aims.
	/// </summary>
	public class Gun : Weapon
	{
		int normalBullets;
		int alternativeBullets;

		//the target's motion, from its positions at the last calls
		MapObject lastTarget;
		Vec3 lastTargetPosition;
		float lastTargetTime;
		Vec3 targetVelocity;

		internal void TakeBullets( BulletType bulletType, int count )
		{
			GunType type = (GunType)Type;
			if( type.NormalMode.BulletType == bulletType )
				normalBullets = Math.Min( normalBullets + count, type.NormalMode.BulletCapacity );
			if( type.AlternativeMode.BulletType == bulletType )
				alternativeBullets = Math.Min( alternativeBullets + count, type.AlternativeMode.BulletCapacity );
		}

		/// <summary>
		/// Where to aim so that a bullet of the mode meets the target, given the target's motion since the last call.
		/// </summary>
		public bool GetAdvanceAttackTargetPosition( GunType.GunMode mode, MapObject target, bool considerTargetMotion,
			Vec3 targetPosition, out Vec3 result )
		{
			result = targetPosition;
			float time = Entities.Instance.TickTime;
			if( target != lastTarget )
				targetVelocity = Vec3.Zero;
			else if( time > lastTargetTime )
				targetVelocity = ( targetPosition - lastTargetPosition ) / ( time - lastTargetTime );
			lastTarget = target;
			lastTargetPosition = targetPosition;
			lastTargetTime = time;

			Vec3 velocity = targetVelocity;
			float speed = mode.BulletType != null ? mode.BulletType.Velocity : 0;
			if( !considerTargetMotion || speed <= 0 || velocity == Vec3.Zero )
				return true;

			//solve |d + v t| = speed t for the earliest t > 0
			Vec3 d = targetPosition - Position;
			float a = Vec3.Dot( velocity, velocity ) - speed * speed;
			float b = 2 * Vec3.Dot( d, velocity );
			float c = Vec3.Dot( d, d );
			time = -1;
			if( Math.Abs( a ) < 1e-6f )
			{
				if( b < 0 )
					time = -c / b;
			}
			else if( b * b - 4 * a * c >= 0 )
			{
				float root = (float)Math.Sqrt( b * b - 4 * a * c );
				foreach( float t in new float[] { ( -b - root ) / ( 2 * a ), ( -b + root ) / ( 2 * a ) } )
					if( t > 0 && ( time < 0 || t < time ) )
						time = t;
			}
			if( time <= 0 )
				return false;
			result = targetPosition + velocity * time;
			return true;
		}

		protected override bool OnFire( WeaponType.WeaponMode mode )
		{
			GunType.GunMode gunMode = (GunType.GunMode)mode;
			bool normal = gunMode == ( (GunType)Type ).NormalMode;
			int bullets = normal ? normalBullets : alternativeBullets;
			if( gunMode.BulletType == null || bullets < gunMode.BulletExpense )
				return false;
			if( normal )
				normalBullets -= gunMode.BulletExpense;
			else
				alternativeBullets -= gunMode.BulletExpense;

			Vec3 direction = float.IsNaN( forceFireRotationLookTo.X ) ? Rotation.GetForward() :
				( forceFireRotationLookTo - Position ).GetNormalize();
			Bullet bullet = (Bullet)Entities.Instance.Create( gunMode.BulletType, Map.Instance );
			bullet.Position = Position;
			bullet.Rotation = Quat.FromDirectionZAxisUp( direction );
			bullet.PostCreate();
			return true;
		}
	}
}
