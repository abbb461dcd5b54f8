using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Bullet"/> entity type.
	/// </summary>
	public class BulletType : DynamicType
	{
		[FieldSerialize]
		float velocity;

		/// <summary>
		/// Speed along the bullet's forward axis.
		/// </summary>
		public float Velocity
		{
			get { return velocity; }
			set { velocity = value; }
		}
	}

	/// <summary>
	/// A shot: it flies straight on from where it is created and is told of every shape on its way
	/// until a hit kills it.
	/// </summary>
	public class Bullet : Dynamic
	{
		[TypeField]
		BulletType _type = null;
		public new BulletType Type { get { return _type; } }

		Vec3 velocity;

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			velocity = Rotation.GetForward() * Type.Velocity;
			AddTimer();
		}

		protected override void OnTick()
		{
			base.OnTick();

			Vec3 start = Position, step = velocity * TickDelta;
			foreach( RayCastResult result in PhysicsWorld.Instance.RayCastPiercing( new Ray( start, step ), (int)ContactGroup.CastOnlyContact ) )
			{
				MapObject obj = result.Shape.Body._InternalUserData as MapObject;
				if( obj == this )
					continue;
				Position = result.Position;
				OnHit( result.Shape, result.Normal, obj );
				if( IsSetDeleted )
					return;
			}
			Position = start + step;
		}

		protected virtual void OnHit( Shape shape, Vec3 normal, MapObject obj )
		{
			Die();
		}
	}
}
