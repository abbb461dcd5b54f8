/*
 * Implements a unit whose movement is handed to a movement module that is created on first use
 * from its type's module properties. The unit passes creation, saving, turn-to and look queries,
 * and input listening on to that module. Each tick it works out a ground-relative velocity, from
 * the main body's velocity or from the position change since the last tick. The nested modules
 * share look state and a terrain raycast for ground height. The character module builds a static
 * capsule body and turns the unit with a per-tick yaw limit, the building module adopts an
 * existing body, and the aircraft module raises its ground height step by step.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Unit with connected body, to implement movement.
	/// </summary>
	public partial class UnitWithBodyMovement : Unit
	{
		//Type
		[Entity.TypeField]
		UnitWithBodyMovementType type = null;
		/// <summary>
		/// Type class of the object.
		/// </summary>
		public new UnitWithBodyMovementType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Created on the first read of BodyMovementModule, so the unit's type must already be set
		/// by then; every later read returns the same instance.
		/// </summary>
		UnitBodyMovementModule bodyMovementModule;
		Body mainBody;
		/// <summary>
		/// NaN marks that no earlier tick has been seen, so OnTick skips the position-difference
		/// velocity on the first tick.
		/// </summary>
		Vec3 oldPosition = new Vec3( float.NaN, float.NaN, float.NaN );

		/// <summary>
		/// Movement module for the object.
		/// </summary>
		[Browsable( false )]
		public UnitBodyMovementModule BodyMovementModule
		{
			get
			{
				if( bodyMovementModule == null )
					bodyMovementModule = Type.BodyMovementModuleProperties.GetNewBodyMovementModule( this );
				return bodyMovementModule;
			}
		}

		/// <summary>
		/// Main object body. Controls the object position.
		/// </summary>
		[Browsable( false )]
		public Body MainBody
		{
			get { return mainBody; }
		}

		protected override void OnPreCreate()
		{
			base.OnPreCreate();

			// This is the latest point at which the module is created, after base pre-creation has
			// run.
			BodyMovementModule.OnPreCreate();
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			BodyMovementModule.OnPostCreate( loaded );
			AddTimer();
		}

		//Ground relative velocity
		Vec3 groundRelativeVelocity = Vec3.Zero;
		[Browsable( false )]
		public Vec3 GroundRelativeVelocity
		{
			get { return groundRelativeVelocity; }
		}

		protected override void OnTick()
		{
			// Reset each tick so the value stays zero whenever the module reports that the unit is
			// not on the ground.
			groundRelativeVelocity = Vec3.Zero;

			if( BodyMovementModule.IsOnGround() )
			{
				// A static body, such as the character capsule, reports no useful velocity. In
				// that case the velocity comes from displacement: moving from (0,0,0) to (0.5,0,0)
				// with TickDelta 0.05 gives (10,0,0).
				if( MainBody != null && !MainBody.Static )
					groundRelativeVelocity = MainBody.LinearVelocity;
				else if( !float.IsNaN( oldPosition.X ) )
				{
					var unitMovement = ( Position - oldPosition );
					groundRelativeVelocity = unitMovement / TickDelta;
				}
			}

			// Updated on every tick, grounded or not, so the next difference always spans exactly
			// one tick.
			oldPosition = Position;

			//call after processing movement
			base.OnTick();
		}

		protected override void OnSave( TextBlock block )
		{
			base.OnSave( block );

			BodyMovementModule.OnSave( block );
		}

		public override void OnSetTurnToPosition( Vec3 pos )
		{
			base.OnSetTurnToPosition( pos );

			BodyMovementModule.OnSetTurnToPosition( pos );
		}

		public override Quat SetTurnToPositionWithRotation( Quat rotation, Vec3 shootPos )
		{
			// The base result is discarded; the caller gets the module's rotation. The two look
			// getters below follow the same pattern.
			base.SetTurnToPositionWithRotation( rotation, shootPos );

			return BodyMovementModule.SetTurnToPositionWithRotation( rotation, shootPos );
		}

		public override Vec3 GetInterpolatedLookAtPosition()
		{
			base.GetInterpolatedLookAtPosition();

			return BodyMovementModule.GetInterpolatedLookAtPosition();
		}

		public override Quat GetInterpolatedLookRotation()
		{
			base.GetInterpolatedLookRotation();

			return BodyMovementModule.GetInterpolatedLookRotation();
		}

		protected override void OnAddListener( Unit intellectedRootUnit, Engine.UISystem.EControl window )
		{
			base.OnAddListener( intellectedRootUnit, window );

			// The same module instance is removed in OnRemoveListener, which matches because the
			// module is created only once.
			Input.AddListener( BodyMovementModule, intellectedRootUnit, window );
		}

		protected override void OnRemoveListener()
		{
			base.OnRemoveListener();

			Input.RemoveListener( BodyMovementModule );
		}




		/// <summary>
		/// The default members do nothing or fall back to the owner's interpolated position and
		/// rotation, and the default IsOnGround reports true.
		/// </summary>
		public abstract class UnitBodyMovementModule
		{
			protected UnitWithBodyMovement owner;
			protected Vec3 desiredVelocity;
			/// <summary>
			/// The maximum element of each axis of the moving object velocity.
			/// </summary>
			protected float maxVelocity;

			//for Look at position
			protected Vec3 seePosition;

			//for LookRotation
			protected Quat lookRotation;

			/// <summary>
			/// Ignore control keys and process MoveVector manually for a 2 ticks.
			/// </summary>
			protected int forceMoveVectorTimer = 0;

			/// <summary>
			/// Gets _THE_ maximum velocity. Server use only.
			/// </summary>
			[Browsable( false )]
			public float _DONTUSEMaxVelocity
			{
				get { return maxVelocity; }
			}

			/// <summary>
			/// Return last look at position.
			/// </summary>
			[Browsable( false )]
			public Vec3 SeePosition
			{
				get { return seePosition; }
			}

			/// <summary>
			/// Gets or sets the look at rotation of the object.
			/// </summary>
			[Browsable( false )]
			public Quat LookRotation
			{
				get { return lookRotation; }
				internal set { lookRotation = value; }
			}

			public virtual void OnPreCreate()
			{ }

			public virtual void OnPostCreate( bool loaded )
			{ }

			public virtual void OnSave( TextBlock block )
			{ }

			/// <summary>
			/// Sets the ForceMoveVector.
			/// </summary>
			/// <param name="vec"></param>
			public virtual void SetForceMoveVector( Vec3 vec )
			{
				// Uses 1000 as the maximum velocity when none is given.
				SetForceMoveVector( vec, 1000.0f );
			}

			/// <summary>
			/// Sets the ForceMoveVector.
			/// </summary>
			/// <param name="vec"></param>
			/// <param name="maxVelocity"></param>
			public virtual void SetForceMoveVector( Vec3 vec, float maxVelocity )
			{
				// The base version only arms the two-tick timer.
				forceMoveVectorTimer = 2;
			}

			public virtual void OnSetTurnToPosition( Vec3 pos )
			{ }

			public virtual Quat SetTurnToPositionWithRotation( Quat rotation, Vec3 shootPos )
			{
				return GetInterpolatedLookRotation();
			}


			public virtual Vec3 GetInterpolatedLookAtPosition()
			{
				return owner.GetInterpolatedPosition();
			}

			public virtual Quat GetInterpolatedLookRotation()
			{
				return owner.GetInterpolatedRotation();
			}

			public virtual bool IsOnGround()
			{
				return true;
			}

			/// <summary>
			/// Casts up to three downward rays against terrain only, from Z 1000 with length 2000,
			/// so hits between Z 1000 and -1000 are found. For pos (5,5) the tries start at (5,5),
			/// (5.1,5) and (5,5.1). If no ray hits, the method returns 0.
			/// </summary>
			public virtual float GetGroundHeight( Vec2 pos )
			{
				RayCastResult[] result = null;
				for( int nTries = 0; nTries < 3; nTries++ )
				{
					Vec2 offset = Vec2.Zero;
					//larger margin in case of pos is on edge of the ground
					if( nTries == 1 )
						offset = new Vec2( 0.1f, 0 );
					else if( nTries == 2 )
						offset = new Vec2( 0, 0.1f );
					// The direction carries the same offset plus 0.001 on X and Y, so each ray is
					// slightly tilted rather than exactly vertical.
					Ray ray = new Ray( new Vec3( pos.X + offset.X, pos.Y + offset.Y, 1000 ), new Vec3( 0.001f + offset.X, 0.001f + offset.Y, -2000 ) );
					// With a NaN origin the raycast is skipped and result keeps the previous try's
					// value.
					if( !float.IsNaN( ray.Origin.X ) && !float.IsNaN( ray.Origin.Y ) )
						result = PhysicsWorld.Instance.RayCastPiercing( ray, (int)CollisionContactGroup.Terrain );
					if( result != null && result.Length != 0 )
						break;
				}

				if( result == null || result.Length == 0 )
					return 0;

				//первый
				return result[ 0 ].Position.Z;
			}
		}



		public class AircraftModule : CharacterModule
		{
			UnitWithBodyMovementType.AircraftModuleType type;
			float groundHeight;

			public AircraftModule( UnitWithBodyMovement owner )
				: base( owner )
			{
				// Throws InvalidCastException if the type's module properties are not
				// AircraftModuleType.
				type = (UnitWithBodyMovementType.AircraftModuleType)owner.Type.BodyMovementModuleProperties;
			}

			public override void OnPostCreate( bool loaded )
			{
				base.OnPostCreate( loaded );

				// Calls the base raycast directly, because this class's override returns
				// groundHeight, which is still 0 at this point.
				float startHeight = base.GetGroundHeight( owner.Position.ToVec2() );
				float offset = 0;

				Entity.TickDelegate handler = null;
				// Climbs 0.1 per tick until FlyHeight is reached, then clamps and unsubscribes
				// itself; a FlyHeight of 2 takes about twenty ticks. The handler variable is
				// declared first so the delegate can refer to itself.
				handler = delegate( Entity entity )
				{
					offset += 0.1f;
					if( offset >= type.FlyHeight )
					{
						offset = type.FlyHeight;
						owner.Tick -= handler;
					}
					groundHeight = startHeight + offset;
				};
				owner.Tick += handler;
			}

			/// <summary>
			/// Ignores pos. It returns 0 until the first climbing tick, then the terrain height at
			/// the spawn point plus the current offset.
			/// </summary>
			public override float GetGroundHeight( Vec2 pos )
			{
				return groundHeight;
			}
		}

		public partial class BuildingModule : UnitBodyMovementModule
		{
			UnitWithBodyMovementType.UnitBodyMovementModuleType type;

			public override void OnPostCreate( bool loaded )
			{
				base.OnPostCreate( loaded );

				// If the model has no bodies, mainBody stays null and OnTick falls back to
				// position differences.
				if( owner.PhysicsModel != null && owner.PhysicsModel.Bodies.Length > 0 )
					owner.mainBody = owner.PhysicsModel.Bodies[ 0 ];
			}
		}

		public partial class CharacterModule : UnitBodyMovementModule
		{
			UnitWithBodyMovementType.UnitBodyMovementModuleType type;

			float lastTickTime;
			float turnedAngle;
			bool subscribedToTick;

			public override void OnPostCreate( bool loaded )
			{
				base.OnPostCreate( loaded );

				LookRotation = owner.Rotation;

				// The capsule length excludes the two hemispherical caps: Height 1.8 and Radius
				// 0.4 give Length 1.0, so the total is 1.8. Old position and rotation are set
				// equal to the current ones, so the body does not interpolate from the origin.
				owner.CreatePhysicsModel();
				owner.mainBody = owner.PhysicsModel.CreateBody();
				owner.mainBody.Name = Body.CharacterName;
				owner.mainBody.Static = true;
				CapsuleShape capsule = owner.mainBody.CreateCapsuleShape();
				capsule.Length = type.Height - type.Radius * 2;
				capsule.Radius = type.Radius;
				capsule.ContactGroup = 2;
				owner.mainBody.Position = owner.Position;
				owner.mainBody.OldPosition = owner.Position;
				owner.mainBody.Rotation = owner.Rotation;
				owner.mainBody.OldRotation = owner.Rotation;
				owner.PhysicsModel.PushToWorld();
			}

			public override Quat SetTurnToPositionWithRotation( Quat rotation, Vec3 shootPos )
			{
				// Stores the target, turns at once within this tick's yaw budget, and returns the
				// module's interpolated look rotation.
				seePosition = shootPos;
				LookRotation = rotation;
				UpdateRotation();
				return base.SetTurnToPositionWithRotation( rotation, shootPos );
			}

			void UpdateRotation()
			{
				Owner_Tick( owner );
			}

			void Owner_Tick( Entity sender )
			{
				// The yaw budget is per simulation tick and is shared by direct calls and the Tick
				// handler. It resets only when TickTime changes.
				if( lastTickTime != Simulation.TickTime )
				{
					lastTickTime = Simulation.TickTime;
					turnedAngle = 0;
				}

				Quat rotation = owner.Rotation;
				SphereDir current = SphereDir.FromVector( rotation.GetForward() );
				Quat look = LookRotation;
				SphereDir difference = SphereDir.FromVector( look.GetForward() ) - current;
				difference.Horizontal = MathFunctions.RadiansNormalize180( difference.Horizontal );
				difference.Vertical = MathFunctions.RadiansNormalize180( difference.Vertical );

				// Stops when both angle differences are within 0.0001 radians.
				if( !( Math.Abs( difference.Horizontal ) > 0.0001f || Math.Abs( difference.Vertical ) > 0.0001f ) )
					return;

				// During the first three ticks after creation the unit snaps straight to the look
				// direction with no limit.
				if( ( Entities.Instance.TickTime - owner.CreateTime ) / Entity.TickDelta > 3 )
				{
					float step = Math.Abs( difference.Horizontal );
					// With AngularMaxVelocity.Yaw 180 and TickDelta 0.05, the budget is about
					// 0.157 rad per tick. A 0.5 rad difference is therefore cut to 0.157 and
					// finished on later ticks, and the vertical difference is never limited.
					MathFunctions.Clamp( ref step, 0,
						Entity.TickDelta * MathFunctions.DegToRad( type.AngularMaxVelocity.Yaw ) - turnedAngle );

					if( step != Math.Abs( difference.Horizontal ) )
					{
						// Stays subscribed to Tick while the turn is unfinished, and unsubscribes
						// once a step covers the full remaining yaw.
						if( !subscribedToTick )
						{
							subscribedToTick = true;
							owner.Tick += Owner_Tick;
						}
					}
					else if( subscribedToTick )
					{
						subscribedToTick = false;
						owner.Tick -= Owner_Tick;
					}

					difference.Horizontal = Math.Sign( difference.Horizontal ) * step;
					turnedAngle += Math.Abs( difference.Horizontal );
				}

				// Rebuilds the rotation from the limited direction with Z kept up, so roll is
				// discarded.
				owner.Rotation = Quat.FromDirectionZAxisUp( ( current + difference ).GetVector() );
			}
		}
	}
}
