/*
 * Implements a projectile that, on hitting a collectible, calls its action, bullet-hit and hit
 * handlers, and that dies once its accumulated tick time passes 10.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.Utils;
using ProjectCommon;


namespace GameEntities
{
    public class HOYadroType : BulletType
    {

	}

	public class HOYadro : Bullet
	{
		HOYadroType _type = null;
		public new HOYadroType Type { get { return _type; } }
		
		float iTimer = 0;

        private void Body_Collision(ref CollisionEvent collisionEvent)
        {
            Body thisBody = collisionEvent.ThisShape.Body;
            Body hitBody = collisionEvent.OtherShape.Body;

            if (hitBody.Name == "Stvol" || hitBody.Name == "Lafet")
            {
            }
            else
            {
            }
        }

        protected override void OnHit(Shape shape, Vec3 normal, MapObject obj)
        {
            // Hits on shapes named "Stvol" or "Lafet" are ignored entirely, and base.OnHit is not
            // called for them either.
            if (shape.Name == "Stvol" || shape.Name == "Lafet")
            {
            }
            else
            {
                HOCollected collected = obj as HOCollected;
                if (collected != null)
                {
                    // The calls run in order: doAction, then doOnHitBullet with this projectile's
                    // position, then doHit with the struck shape. Objects that are not
                    // collectibles only reach base.OnHit.
                    collected.doAction();
                    collected.doOnHitBullet(Position);
                    collected.doHit(shape);
                }
                base.OnHit(shape, normal, obj); 
            }
        }

        protected override void OnTick()
        {
            base.OnTick();
            iTimer += TickDelta;

            // iTimer sums TickDelta, so the projectile lives a little over 10 units of accumulated
            // tick time regardless of the tick rate.
            if (iTimer > 10)
            {
                Die();
                
            }
        }
	}
}
