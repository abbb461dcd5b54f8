/*
 * Drives a throwable animal that is loaded into the catapult entity named "Katapulta_0".
 * AttachToKatapulta fixes the object to the catapult and holds its "Sheep" physics body static,
 * and Fire detaches it, applies a launch impulse and starts the flight timer. Once FlyTimeLimit
 * has passed, OnTick ends the flight. On the island the object dies, triggers "Mechanizm_0" and
 * resets the catapult status; otherwise Restore returns it, shows a failure message and reloads
 * it. Names containing "straus" get their own offset, aim and messages.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Engine.SoundSystem;
using Engine.Utils;
using GameCommon;

using GameCommon.CharacterControl;
using GameCommon.DecorativeObject;

using GameEntities.CharacterControl;


namespace GameEntities
{
	public class HOSheep : HOCollected
	{
		HOSheepType _type = null;
		public HOSheepType Type
		{
			get { return _type; }
		}

		MapObjectAttachedMapObject sheepAttached = null;
		/// <summary>
		/// Seconds since the last launch; it grows on every tick and Fire resets it to zero.
		/// </summary>
		float flyTime = 0.0f;
		bool isFly = false;
		bool noPhysics = false;
		Vec3 flyDirection = new Vec3( 0.0f, 0.0f, 0.0f );
		/// <summary>
		/// Rotation of the attachment captured at launch, used to aim the impulse.
		/// </summary>
		Quat direction;

		bool sheepOnIsland = false;
		public bool SheepOnIsland
		{
			get { return sheepOnIsland; }
			set { sheepOnIsland = value; }
		}

		[FieldSerialize]
		float force = 5.0f;
		public float Force
		{
			get { return force; }
			set { force = value; }
		}

		[FieldSerialize]
		float flyTimeLimit = 3.0f;
		public float FlyTimeLimit
		{
			get { return flyTimeLimit; }
			set { flyTimeLimit = value; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			sheepOnIsland = false;
			// The body is held static so the object stays in place until it is fired.
			Body sheepBody = PhysicsModel.GetBody( "Sheep" );
			if( sheepBody != null )
				sheepBody.Static = true;
			restorePosition = RestorePosition.Full;
		}

		protected override void OnTick()
		{
			base.OnTick();
			flyTime += TickDelta;
			// With the default limit of 3.0, the flight is judged three seconds of ticks after
			// Fire.
			if( isFly && flyTime >= flyTimeLimit )
			{
				isFly = false;
				if( SheepOnIsland )
				{
					Enabled = false;
					Visible = false;
					Die();
					HOCollected mechanizm = ( HOCollected )Entities.Instance.GetByName( "Mechanizm_0" );
					if( mechanizm != null )
						mechanizm.doAction();
					HOKatapulta katapulta = ( HOKatapulta )Entities.Instance.GetByName( "Katapulta_0" );
					if(katapulta != null)
						katapulta.Status = 0;
				}
				else
				{
					RestorePositions();
					Restore();
				}
			}
			else if ( isFly && noPhysics )
			{
				Body sheepBody = PhysicsModel.GetBody( "Sheep" );
				if ( sheepBody != null )
					sheepBody.Position += force * flyDirection * TickDelta;
			}
		}

		public void AttachToKatapulta()
		{
			HOKatapulta katapulta = null;
			{
				katapulta = ( HOKatapulta )Entities.Instance.GetByName( "Katapulta_0" );
			}
			// A disabled catapult counts as empty. Enabling it below marks it as loaded, so a
			// repeated call does nothing.
			if( katapulta != null && !katapulta.Enabled )
			{
				if( sheepAttached == null )
				{
					sheepAttached = new MapObjectAttachedMapObject();
					sheepAttached.MapObject = this;
					sheepAttached.DetachOnOwnerDestroy = true;
					// Names containing "straus" keep their current height above the catapult;
					// others sit 0.6 units above its origin.
					if ( Name.ToLower().Contains( "straus" ) )
					{
						Vec3 newOffset = sheepAttached.PositionOffset;
						newOffset.Z = Position.Z - katapulta.Position.Z;
						sheepAttached.PositionOffset = newOffset;
					}
					else
					{
						sheepAttached.PositionOffset = new Vec3( 0.0f, 0.0f, 0.6f );
					}
					katapulta.Attach( sheepAttached );
					katapulta.Register( sheepAttached, true );
				}
				katapulta.Enabled = true;

				katapulta.RecalcRotation();

				// Making the body dynamic, zeroing velocities and damping, and then making it
				// static again clears motion left over from a previous flight.
				Body sheepBody = PhysicsModel.GetBody( "Sheep" );
				sheepBody.Static = false;
				sheepBody.LinearVelocity = new Vec3( 0, 0, 0 );
				sheepBody.LinearDamping = 0.0f;
				sheepBody.AngularVelocity = new Vec3( 0, 0, 0 );
				sheepBody.AngularDamping = 0.0f;

				sheepBody.Static = true;
				isFly = false;
			}
		}

		public override void Fire()
		{
			if ( Help != null ) Help.HideHelp();

			Body sheepBody = PhysicsModel.GetBody( "Sheep" );
			HOKatapulta katapulta = null;
			{
			  katapulta = ( HOKatapulta )Entities.Instance.GetByName( "Katapulta_0" );
			}
			// Fires only while attached, so a second Fire before reloading has no effect.
			if( sheepBody != null && sheepAttached != null )
			{
				katapulta.Detach( sheepAttached );
				katapulta.Register( sheepAttached, false );
				// The attachment's rotation is saved before the reference is dropped, because it
				// aims the launch.
				this.direction = sheepAttached.RotationOffset;
				sheepAttached = null;

				katapulta.Enabled = false;

				sheepBody.Static = false;
				sheepBody.LinearVelocity = new Vec3( 0, 0, 0 );
				sheepBody.LinearDamping = 0.0f;
				sheepBody.AngularVelocity = new Vec3( 0, 0, 0 );
				sheepBody.AngularDamping = 0.0f;
				Vec3 direction = new Vec3( 0.0f, 1.0f, 0.0f );

				if ( !Name.ToLower().Contains( "straus" ) )
				{
					// The forward axis (0, 1, 0) is tilted by Angles(0, 0, -6) and then turned by
					// the saved rotation. The impulse is direction * force * 1000, so the default
					// force of 5 gives 5000 along a unit direction.
					direction = direction * new Angles( 0.0f, 0.0f, -6.0f ).ToQuat() * this.direction;
					sheepBody.AddForce( ForceType.LinearImpulse, 0.0f, direction * force * 1000.0f, new Vec3( 0.0f, 0.0f, 0.0f ) );
				}
				else
				{
					// This branch applies no tilt, and the direction is also kept in flyDirection.
					direction *= this.direction;
					flyDirection = direction;
					sheepBody.AddForce( ForceType.LinearImpulse, 0.0f, direction * force * 1000.0f, new Vec3( 0.0f, 0.0f, 0.0f ) );
				}
				flyTime = 0.0f;
				isFly = true;
			}
		}

		/// <summary>
		/// When the base class restores the position during a flight, the flight is cancelled and
		/// the object is reloaded.
		/// </summary>
		protected override bool DoRestorPostionDefault( Vec3 pos )
		{
			if ( base.DoRestorPostionDefault( pos ) )
			{
				if( isFly )
				{
					RestorePositions();
					Restore();
				}
				return true;
			}
			return false;
		}

		protected void Restore()
		{
			isFly = false;

			// A "straus" that reached the island skips both the message and the reloading.
			if ( Name.ToLower().Contains( "straus" ) )
			{
				if ( !SheepOnIsland )
				{
                    GameMap.Instance.ShowWindow( "DialogSmall" );
                    GameMap.Instance.AddScreenMessage( "Name:sheep_dead" );

                    // The random index is appended to the message key to choose among its
                    // variants.
                    int index = World.Instance.Random.Next( 0, 2 );
                    GameMap.Instance.AddScreenMessage( "Message:" + LanguageManager.Instance.Translate( "Level6Messages", "straus_bad_throw" + index.ToString() ) );
                }
				else
				{
					return;
				}
			}
			else
			{
                GameMap.Instance.AddScreenMessage( "SetDisabledAvatar:Cry" );
                GameMap.Instance.ShowWindow( "DialogSmall" );
                GameMap.Instance.AddScreenMessage( "Name:sheep_dead" );

                int index = World.Instance.Random.Next( 2 );
                GameMap.Instance.AddScreenMessage( "Message:" + LanguageManager.Instance.Translate( "Level1Messages", "dead_sheep" + index.ToString() ) );
            }

			// The catapult must be disabled first, because AttachToKatapulta only loads into a
			// disabled catapult.
			HOKatapulta katapulta = Entities.Instance.GetByName( "Katapulta_0" ) as HOKatapulta;
			if ( katapulta != null ) katapulta.Enabled = false;

			AttachToKatapulta();
		}
	}
}
