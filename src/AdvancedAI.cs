/*
 * Drives a BaseNps character through three modules that the AI owns and ticks in a fixed order.
 * The movement module walks a map curve or heads for a single point. The unit-finding module scans
 * a sphere around the character and reports visible enemies and damage sources. The attack module
 * turns toward the current target and fires ready weapons. The AI wires the modules' events to its
 * own handlers, so a seen or damaging unit stops the curve walk and becomes the target, and the
 * target's destruction resumes the walk. Each module caches its own character reference, refreshed
 * when the controlled object changes.
 */
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.Utils;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.FileSystem;
using GameCommon;
using GameEntities.AnimationLogic;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.AdvancedAI"/> entity type.
	/// </summary>
	public class AdvancedAI : AI
	{
		/// <summary>
		/// Gets the type object of the entity.
		/// </summary>
		public new AdvancedAIType Type
		{
			get { return _type; }
		}
		AdvancedAIType _type = null;

		[FieldSerialize]
		private bool enable = true;

		_Attack attack = new _Attack();
		[FieldSerialize]
		_FindUnit findUnit = new _FindUnit();
		_Movement movement = new _Movement();

		/// <summary>
		/// Every module gets its owner before any event is wired. Both ViewUnit and Attaced go to
		/// the same handler, so seeing an enemy and being hit by one are handled alike.
		/// </summary>
		public AdvancedAI()
		{
			movement.owner = this;
			findUnit.owner = this;
			attack.owner = this;

			attack.NeedChase += new Module.UnitPositions( NeedChase );
			attack.TargetDead += new Module.UnitEvent( TargetDead );
			findUnit.Attaced += new Module.UnitEvent( Attaced );
			findUnit.ViewUnit += new Module.UnitEvent( Attaced );
		}

		public bool Enable
		{
			// EnableChange runs on every assignment, even when the value does not change.
			set
			{
				enable = value;
				EnableChange();
			}
			get
			{
				return enable;
			}
		}

		protected virtual void EnableChange()
		{
			attack.EnableChange( enable );
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			AddTimer();
		}

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2( loaded );
			movement.StartWayMove();
		}

		/// <summary>
		/// Modules are ticked only while enabled, and Enable follows whether a character is
		/// controlled, so an AI with no character does no module work.
		/// </summary>
		protected override void OnTick()
		{
			base.OnTick();
			if( enable )
				TickIntelect();
		}

		protected override void OnControlledObjectChange( Unit oldObject )
		{
			base.OnControlledObjectChange( oldObject );

			if( ControlledObject != null )
				Enable = true;
			else
				Enable = false;

			// Each module reads owner.ControlledObject itself, so this runs after
			// base.OnControlledObjectChange has set the new object.
			movement.ChangeControlledUnit( oldObject );
			findUnit.ChangeControlledUnit( oldObject );
			attack.ChangeControlledUnit( oldObject );
		}

		protected override void OnControlledObjectRender( Camera camera )
		{
			base.OnControlledObjectRender( camera );

			// Debug arrows are drawn only for the default camera and only when game-specific debug
			// geometry is switched on.
			if( camera != RendererWorld.Instance.DefaultCamera )
				return;

			if( !EngineDebugSettings.DrawGameSpecificDebugGeometry )
				return;

			movement.DebugRender( camera );
			findUnit.DebugRender( camera );
			attack.DebugRender( camera );
		}

		/// <summary>
		/// Movement runs before finding and attack, so it steers by the previous tick's state.
		/// Finding runs before attack, so a target chosen this tick is attacked in the same tick.
		/// </summary>
		protected virtual void TickIntelect()
		{
			movement.Tick();
			findUnit.Tick();
			attack.Tick();
		}

		/// <summary>
		/// Runs for every visible enemy on each tick. With several enemies in view, the last one
		/// reported becomes the target. The curve walk is stopped, but a DoMoveTo point that is
		/// already set is kept.
		/// </summary>
		void Attaced( Unit Unit )
		{
			Print( "Attaced or view enemy unit - " + Unit.Name );

			movement.StopWayMove();
			attack.SetTarget( Unit );

			Print( "Set as target" );
		}

		void NeedChase( Vec3 pos )
		{
			Print( "Need chase" );
			movement.DoMoveTo( pos );
		}

		/// <summary>
		/// Renew resumes the curve walk only if a curve or a waypoint is still stored; after Reset
		/// it does nothing.
		/// </summary>
		void TargetDead( Unit Unit )
		{
			Print( "target is read! Renew movement" );
			movement.Renew();
		}

		/// <summary>
		/// Messages are dropped when no engine console exists.
		/// </summary>
		void Print( string Text )
		{
			if( EngineConsole.Instance == null )
				return;
			EngineConsole.Instance.Print( Text );
		}

		#region Attack
		public _Attack Attack
		{
			get { return attack; }
		}
		#endregion

		#region FindUnit
		public _FindUnit FindUnit
		{
			get { return findUnit; }
		}
		#endregion

		#region Movement
		public _Movement Movement
		{
			get { return movement; }
		}
		#endregion

		#region Module
		public abstract class Module
		{
			public delegate void UnitEvent( Unit Unit );
			public delegate void UnitPositions( Vec3 Pos );

			internal AdvancedAI owner = null;

			virtual public void EnableChange( bool Enable )
			{
			}

			virtual public void Tick()
			{
			}

			/// <summary>
			/// When there is no controlled object, nps keeps the previous character. A controlled
			/// object that is not a BaseNps makes nps null.
			/// </summary>
			virtual public void ChangeControlledUnit( Unit OldUnit )
			{
				if( owner.ControlledObject == null )
					return;

				nps = owner.ControlledObject as BaseNps;
			}

			virtual public void DebugRender( Camera camera )
			{
			}

			BaseNps nps;
			public BaseNps Nps
			{
				get { return nps; }
			}

			/// <summary>
			/// Casts a ray from 1.16 units above the character toward the unit, with length
			/// ViewRadius. It walks the hits in the order the results array gives them. The
			/// character's own bodies are skipped, a weapon that is not the unit is passed through,
			/// and any other object blocks the view. If the ray ends before the unit, for example
			/// when the unit is farther away than ViewRadius, the result is false.
			/// </summary>
			public bool LineOfSight( Unit Unit )
			{
				Ray ray = new Ray( Nps.Position + new Vec3( 0, 0, 1.16f ), ( Unit.Position - Nps.Position ).GetNormalizeFast() * Nps.ViewRadius );
				RayCastResult[] results = PhysicsWorld.Instance.RayCastPiercing( ray, 6 );

				foreach( RayCastResult result in results )
				{
					MapObject mapObject = MapSystemWorld.GetMapObjectByBody( result.Shape.Body );
					if( mapObject == Nps )
						continue;
					if( mapObject as Weapon == null )
						if( mapObject != Unit )
							return false;
					if( mapObject == Unit )
						return true;
				}

				return false;
			}
		}
		#endregion

		#region Attack
		public class _Attack : Module
		{
			[FieldSerialize]
			Unit curentTarget;
			public Unit CurentTarget
			{
				get { return curentTarget; }
			}

			public void SetTarget( Unit Target )
			{
				// The previous target is unsubscribed first, so only the current target's Destroying
				// reaches DestroyTarget, once.
				if( curentTarget != null )
					curentTarget.Destroying -= DestroyTarget;
				curentTarget = Target;
				curentTarget.Destroying += DestroyTarget;
			}

			public event UnitPositions NeedChase;

			public event UnitEvent TargetDead;

			/// <summary>
			/// Raised by the target's Destroying event. TargetDead fires only while a target is
			/// held, and the target is always cleared afterwards.
			/// </summary>
			void DestroyTarget( Entity entity )
			{
				if( TargetDead != null )
					if( curentTarget != null )
						TargetDead( ( Unit )entity );
				curentTarget = null;
			}

			[FieldSerialize]
			List<Weapon> weapons = new List<Weapon>();
			/// <summary>
			/// Duplicates are ignored, so calling this twice with the same weapon adds it once.
			/// </summary>
			public void AddWeapon( Weapon Weapon )
			{
				if( !weapons.Contains( Weapon ) )
					weapons.Add( Weapon );
			}

			public override void Tick()
			{
				base.Tick();

				if( curentTarget != null )
					Attack();
			}

			public override void ChangeControlledUnit( Unit OldUnit )
			{
				base.ChangeControlledUnit( OldUnit );

				// The weapon list is built again for the new character; weapons of a previous
				// character are dropped.
				weapons.Clear();
				if( owner.ControlledObject != null )
					UpdateInitialWeapons();
			}

			public override void DebugRender( Camera camera )
			{
				base.DebugRender( camera );

				if( curentTarget != null )
				{
					camera.DebugGeometry.Color = new ColorValue( 1, 0, 0 );
					camera.DebugGeometry.AddArrow( Nps.Position, curentTarget.Position );
				}
			}

			/// <summary>
			/// Only attached map objects that are weapons are collected. Other attachment kinds are
			/// skipped.
			/// </summary>
			void UpdateInitialWeapons()
			{
				foreach( MapObjectAttachedObject attached in owner.ControlledObject.AttachedObjects )
				{
					MapObjectAttachedMapObject attachedObject = attached as MapObjectAttachedMapObject;
					if( attachedObject != null )
					{
						Weapon weapon = attachedObject.MapObject as Weapon;
						if( weapon != null )
							if( !weapons.Contains( weapon ) )
								weapons.Add( weapon );
					}
				}
			}


			/// <summary>
			/// The character turns toward the target on every tick, whether or not any weapon can
			/// fire. Distance is measured in 3D between positions, and each ready weapon is tested
			/// against both of its modes.
			/// </summary>
			void Attack()
			{
				float lengthToTarget = ( curentTarget.Position - Nps.Position ).LengthFast();

				Nps.SetTurnToPosition( curentTarget.Position );

				foreach( Weapon weapon in weapons )
				{
					if( !weapon.Ready )
						continue;

					Range useDistanceRangeMainWeapon = weapon.Type.WeaponNormalMode.UseDistanceRange;
					Range useDistanceRangeAlternetiveWeapon = weapon.Type.WeaponAlternativeMode.UseDistanceRange;

					// Both modes are checked independently, so a weapon whose two ranges overlap
					// may try both in one tick. For example, at distance 10 with a normal range of
					// 0–50 and an alternative range of 5–20, both fire when the line of sight is
					// clear. Each mode casts its own line-of-sight ray.
					if( lengthToTarget >= useDistanceRangeMainWeapon.Minimum && lengthToTarget <= useDistanceRangeMainWeapon.Maximum && LineOfSight( curentTarget ) )
					{
						weapon.TryFire( false );
					}
					if( lengthToTarget >= useDistanceRangeAlternetiveWeapon.Minimum && lengthToTarget <= useDistanceRangeAlternetiveWeapon.Maximum && LineOfSight( curentTarget ) )
					{
						weapon.TryFire( true );
					}
				}
			}
		}
		#endregion

		#region FindUnit
		public class _FindUnit : Module
		{
			public event UnitEvent Attaced;

			public event UnitEvent ViewUnit;

			/// <summary>
			/// A null source, such as damage that came from neither a bullet nor an explosion, is
			/// not reported.
			/// </summary>
			void _Attaced( Unit Unit )
			{
				if( Unit == null )
					return;

				if( Attaced != null )
					Attaced( Unit );
			}

			void FindEnamyUnit( Unit Unit )
			{
				if( ViewUnit != null )
					ViewUnit( Unit );
			}

			/// <summary>
			/// A unit passes only if it has an intellect, lies within ViewDistance, falls inside
			/// the field of view, is in line of sight and belongs to a different faction. Only then
			/// is it reported through ViewUnit.
			/// </summary>
			void findUnit( MapObject mapObject )
			{
				Unit unit = ( Unit )mapObject;
				if( unit == null )
					return;
				if( unit.Intellect == null )
					return;

				Vec3 targetPos = unit.Position;
				Vec3 dir = targetPos - Nps.Position;
				float dist = dir.LengthFast();

				if( dist > Nps.FindUnits.ViewDistance )
					return;

				// The angle is computed on the horizontal plane only, so height differences do not
				// affect it.
				Vec2 forward = Nps.Rotation.GetForward().ToVec2().GetNormalizeFast();
				Vec2 targetDir = dir.ToVec2().GetNormalizeFast();
				float angle = ( float )MathUtils.GetVectorsAngle( forward, targetDir ).InDegrees();

				// A zero horizontal direction, such as a unit directly above or below, gives NaN
				// and is skipped.
				if( float.IsNaN( angle ) )
					return;

				// FoV is in degrees and split evenly to each side of forward. With FoV 150, a unit
				// 80° off forward is rejected because 80 > 75. A FoV of 0 or less, or of 360 or
				// more, disables the angle check.
				if( Nps.FindUnits.FoV > 0 && Nps.FindUnits.FoV < 360 )
					if( angle > Nps.FindUnits.FoV / 2 )
						return;

				if( LineOfSight( unit ) )
				{
					if( unit.Intellect.Faction != owner.Faction )
					{
						FindEnamyUnit( unit );
					}
				}
			}

			/// <summary>
			/// Only bullets and explosions name a source unit. For any other damage source, unit
			/// stays null and _Attaced ignores it.
			/// </summary>
			void OnDamage( Dynamic entity, MapObject prejudicial, Vec3 pos, float damage )
			{
				Unit unit = null;
				if( prejudicial is Bullet )
					unit = ( ( Bullet )prejudicial ).SourceUnit;
				if( prejudicial is Explosion )
					unit = ( ( Explosion )prejudicial ).SourceUnit;

				_Attaced( unit );
			}

			public int GetPriorityUnit( Unit Unit )
			{
				return ( int )Unit.Type.TargetPriority;
			}

			/// <summary>
			/// The sphere query only narrows the candidates. findUnit checks the distance again
			/// itself.
			/// </summary>
			public override void Tick()
			{
				base.Tick();

				Sphere sph = new Sphere();
				sph = new Sphere( Nps.Position, Nps.FindUnits.ViewDistance );

				Map.Instance.GetObjects( sph, Map.FilterGroups.Units, findUnit );
			}

			public override void ChangeControlledUnit( Unit OldUnit )
			{
				// The character subscribed before is unsubscribed first, and only a controlled
				// character is subscribed, so each hit is reported once.
				if( Nps != null )
					Nps.Damage -= OnDamage;

				base.ChangeControlledUnit( OldUnit );

				if( Nps != null && owner.ControlledObject != null )
					Nps.Damage += OnDamage;
			}
		}
		#endregion

		#region Movement
		/// <summary>
		/// Two flags select the behaviour. wayMove walks the stored curve point by point, and
		/// needMove heads for needPos. While walking, each tick copies the current waypoint into
		/// needPos, so steering always works on needPos.
		/// </summary>
		public class _Movement : Module
		{
			[FieldSerialize]
			float velosity = 1;
			public float Velosity
			{
				get { return velosity; }
				set { velosity = value; }
			}

			bool wayMove = false;
			bool needMove = false;
			public bool TurnToPoint = true;

			[FieldSerialize]
			Vec3 needPos;

			public bool Move
			{
				get { return needMove; }
			}

			public override void Tick()
			{
				base.Tick();

				if( wayMove || needMove )
				{
					UpdateMovement();
					UpdateMoveControlKeys();
				}
			}

			public override void DebugRender( Camera camera )
			{
				base.DebugRender( camera );

				if( needMove )
				{
					camera.DebugGeometry.Color = new ColorValue( 1, 1, 0 );
					camera.DebugGeometry.AddArrow( Nps.Position, needPos, 1 );
				}
			}

			[FieldSerialize]
			MapCurve wayCurve;
			[FieldSerialize]
			MapCurvePoint currentWayPoint;
			/// <summary>
			/// The curve object itself is stored as the first point to reach, before its Points
			/// list is followed.
			/// </summary>
			public void StartWayMove( MapCurve Way )
			{
				if( Way != null )
				{
					wayCurve = Way;
					currentWayPoint = Way;
					wayMove = true;
				}
			}

			public void StartWayMove()
			{
				MapCurve way = Nps.WayMovement.GetMapCurve();

				if( way != null )
				{
					wayCurve = way;
					currentWayPoint = way;
					wayMove = true;
				}
			}

			/// <summary>
			/// Switches from walking the curve to a direct move. The stored curve and waypoint
			/// stay, so Renew can resume the walk.
			/// </summary>
			public void DoMoveTo( Vec3 Positions )
			{
				wayMove = false;
				needMove = true;
				needPos = Positions;
			}

			/// <summary>
			/// Releases all four movement keys, including Backward, which this module never
			/// presses.
			/// </summary>
			public void StopAll()
			{
				wayMove = false;
				needMove = false;
				owner.ControlKeyRelease( GameControlKeys.Forward );
				owner.ControlKeyRelease( GameControlKeys.Left );
				owner.ControlKeyRelease( GameControlKeys.Right );
				owner.ControlKeyRelease( GameControlKeys.Backward );
			}

			public void StopWayMove()
			{
				wayMove = false;
			}

			public void Reset()
			{
				StopAll();
				wayCurve = null;
				currentWayPoint = null;
			}

			public void Renew()
			{
				if( wayCurve != null || currentWayPoint != null )
					wayMove = true;
			}

			void DoMoveTask( MapCurvePoint Point )
			{
				needMove = true;
				needPos = Point.Position;
			}

			/// <summary>
			/// Steers by comparing the yaw of the character's forward vector with the yaw toward
			/// needPos. With no needMove, all keys are released. Turning keys start after a 10°
			/// dead zone, and Forward is held only while the target is less than 90° to either
			/// side.
			/// </summary>
			void UpdateMoveControlKeys()
			{
				Radian aDist = 0;
				bool goHoot = false;
				bool goLeft = false;
				bool goRight = false;

				if( needMove )
				{
					Vec3 myPos = Nps.Position;
					Vec3 forward = Nps.Rotation.GetForward();

					Vec3 distToTarget = needPos - myPos;

					Radian startAngle = ( Radian )MathFunctions.ATan( forward.Y, forward.X );
					Radian finalAngle = ( Radian )MathFunctions.ATan( distToTarget.Y, distToTarget.X );

					// Wraps the difference into [-π, π] so the shorter turn is chosen. For
					// example, forward at 170° and target at -170° give -340°, which wraps to
					// +20°, so the character turns left.
					aDist = finalAngle - startAngle;
					while( aDist < ( Radian )( float )( -System.Math.PI ) ) aDist += ( float )System.Math.PI * 2;
					while( aDist > ( Radian )( float )( +System.Math.PI ) ) aDist -= ( float )System.Math.PI * 2;
					if( System.Math.Abs( ( float )aDist ) > new Degree( 10 ).InRadians() )
					{
						if( aDist > 0 )
							goLeft = true;
						else
							goRight = true;
					}

					if( aDist > ( Radian )( float )( -0.5 * System.Math.PI ) && aDist < ( Radian )( float )( 0.5 * System.Math.PI ) )
						goHoot = true;
				}

				// Turn speed is velosity/2 by default. It rises to aDist/2 + velosity only when
				// aDist is positive. With velosity 1 and aDist 0.4 rad, a left turn gets 1.2,
				// while any right turn stays at 0.5.
				float turnVelocity = velosity / 2;
				if( ( float )aDist > 0 )
					turnVelocity = ( ( float )aDist / 2 ) + velosity;

				if( TurnToPoint )
					Nps.SetTurnToPosition( needPos );


				if( goHoot )
					owner.ControlKeyPress( GameControlKeys.Forward, velosity );
				else
					owner.ControlKeyRelease( GameControlKeys.Forward );

				if( goLeft )
					owner.ControlKeyPress( GameControlKeys.Left, turnVelocity );
				else
					owner.ControlKeyRelease( GameControlKeys.Left );

				if( goRight )
					owner.ControlKeyPress( GameControlKeys.Right, turnVelocity );
				else
					owner.ControlKeyRelease( GameControlKeys.Right );
			}

			/// <summary>
			/// A point counts as reached within 2 units, measured in 3D. In a curve walk, reaching
			/// a point advances to the next one. If the current point is not in Points, IndexOf
			/// gives -1 and the step goes to index 0. In a direct move, reaching needPos stops
			/// everything and then tries to resume the curve.
			/// </summary>
			void UpdateMovement()
			{
				Vec3 Positions = Vec3.Zero;

				float aDist;

				if( wayMove )
				{
					Positions = currentWayPoint.Position;

					aDist = ( Nps.Position - Positions ).LengthFast();

					if( aDist <= 2 )
					{
						int indx = wayCurve.Points.IndexOf( currentWayPoint );
						indx++;
						if( indx < wayCurve.Points.Count )
						{
							currentWayPoint = wayCurve.Points[indx];
						}
						else
						{
							// At the end of the curve, a new curve is picked from the character's
							// way settings. If none is returned, the last point stays current and
							// this branch runs again on the next tick.
							StartWayMove( Nps.WayMovement.GetMapCurve() );
						}
					}
					if( currentWayPoint != null )
						DoMoveTask( currentWayPoint );
				}
				else
				{
					aDist = ( needPos - Nps.Position ).LengthFast();
					if( aDist <= 2 )
					{
						StopAll();
						Renew();
					}
				}
			}
		}
		#endregion

	}
}
