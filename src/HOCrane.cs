/*
 * Drives a crane made of three attached meshes found by alias (Magnit, Stolb, Stvol). Horizontal
 * input turns all three about the entity position, and vertical input slides the magnet along its
 * slider axis. ToggleMagnit picks a body to lift: the first body of the object named by
 * MagnetedObjectName, or else the topmost magnetic body in a capsule below the magnet. Update,
 * hooked to Tick in OnPostCreate, pulls that body up over about 1.1 seconds, and DoMagnetBody
 * attaches it so the input setters carry it along. It is released by a second toggle, by touching
 * anything but the magnet, or through Unmagnet, and ResetMagnetedBody restores its physics.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines an instance of the HOCrane entity.
	/// </summary>
	public class HOCrane : HOCollected
	{
		HOCraneType _type = null; public new HOCraneType Type { get { return _type; } }
		/// <summary>
		/// Last vertical input applied; SetVerticalValue moves the magnet by the difference from
		/// it, so it must follow every vertical call.
		/// </summary>
		float _initMagnitPosValue = 0;
		MapObjectAttachedMesh _magnitMesh = null;
		MapObjectAttachedMesh _stolbMesh = null;
		MapObjectAttachedMesh _stvolMesh = null;
		/// <summary>
		/// Body being pulled or held; while it is set but not yet attached, horizontal and vertical
		/// input are refused.
		/// </summary>
		Body _magnetedBody = null;
		Body.CollisionDelegate _magnetedBodyCollisionDelegate = null;
		bool _isMagnetedAttached = false;
		/// <summary>
		/// Horizontal value at the moment of attaching; the held body turns only by the change
		/// since then.
		/// </summary>
		float _horizontalMagnetedVal = 0;
		/// <summary>
		/// Search countdown in seconds started by ToggleMagnit; if it runs out while no body is
		/// picked, Update resets the magnet.
		/// </summary>
		float _timeToCancelMagneting = 0;
		/// <summary>
		/// Seconds left before a deferred ToggleMagnit fires; any input while nothing is attached
		/// cancels it.
		/// </summary>
		float _timeToDelayMagneting = 0;
		/// <summary>
		/// Translation axis of the magnet's slider joint, read in OnAttach; the Y axis default
		/// stays if no such axis is found.
		/// </summary>
		Vec3 _slideMagnedDirection = new Vec3(0, 1, 0);
		Vec3 _magnetStartPoint = new Vec3(0, 0, 0);
		Vec3 _magnetDirection = new Vec3(0, 0, 1);
		/// <summary>
		/// Pull progress from 1 at the start point down to 0 at the target; at 0.89 per second a
		/// pull takes about 1.12 seconds.
		/// </summary>
		float _magnetDistance = 0f;
		float _magnetSpeed = 0.89f;
		

		/// <summary>
		/// Seconds the magnet stays on looking for a body before turning itself off.
		/// </summary>
		private const float TimeToSwitchMagnetOn = 5f;
		[FieldSerializeAttribute] 
		protected Range _horizontalLimits = new Range(-40, 195);
		[FieldSerializeAttribute] 
		protected Range _verticalLimits = new Range(-1, 7);
		/// <summary>
		/// Length and radius of the capsule cast below the magnet; ToggleMagnit lengthens it by 3
		/// units.
		/// </summary>
		[FieldSerializeAttribute] 
		protected float _magnetZoneHeight = 15f;
		[FieldSerializeAttribute] 
		protected float _magnetZoneRadius = 0.95f;
		[FieldSerializeAttribute] 
		string _magnetedObjectName = string.Empty;

		/// <summary>
		/// Resolved from _magnetedObjectName by InitMagnetedObject; when set, ToggleMagnit lifts
		/// this object instead of searching.
		/// </summary>
		HOCollected _magnetedObject = null;

		#region Editor-time properties

		[EditorBrowsable(EditorBrowsableState.Always)]
		public Range HorizontalLimits { get { return _horizontalLimits; } set { _horizontalLimits = value; } }

		[EditorBrowsable(EditorBrowsableState.Always)]
		public Range VerticalLimits { get { return _verticalLimits; } set { _verticalLimits = value; } }

		[EditorBrowsable(EditorBrowsableState.Always)]
		public float MagnetZoneHight { get { return _magnetZoneHeight; } set { _magnetZoneHeight = value;} }

		[EditorBrowsable(EditorBrowsableState.Always)]
		public float MagnetZoneRadius { get { return _magnetZoneRadius; } set { _magnetZoneRadius = value;} }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsMagnetedAttached { get { return _isMagnetedAttached; } }

		/// <summary>
		/// During a pull Update does not decrement the search countdown, so this stays true from
		/// the toggle until the body attaches.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsMagneting { get { return (_timeToCancelMagneting > 0 || _timeToDelayMagneting > 0) || IsMagnetedAttached; } }
		
		#endregion   
   
		[EditorBrowsable(EditorBrowsableState.Always)]
		public string MagnetedObjectName 
		{ 
			get { 
				return _magnetedObjectName; 
			} 

			// The held reference is dropped only when the name changes; InitMagnetedObject then
			// looks up the new name, and it does nothing while a reference is still held.
			set { 
				if (value != _magnetedObjectName)
				if (_magnetedObject != null)
				{
					_magnetedObject = null;
				}

				_magnetedObjectName = value; 
				InitMagnetedObject();
			} 
		}

        /// <summary>
        /// Starting poses captured in OnAttach; SetHorizontalValue rotates from these rather than
        /// adding rotations, and SetVerticalValue shifts _initMagnitPos so a slide survives later
        /// turns.
        /// </summary>
        Vec3 _initMagnitPos; Quat _initMagnitRot;
        Vec3 _initStolbPos; Quat _initStolbRot;
        Vec3 _initStvolPos; Quat _initStvolRot;

		/// <summary>
		/// Recognises the crane parts by alias as each attached object is added and records their
		/// starting pose; particle effects start hidden and are shown only while the magnet is
		/// active.
		/// </summary>
		protected override void OnAttach(MapObjectAttachedObject attachedObject)
		{
			base.OnAttach(attachedObject);

			MapObjectAttachedMesh am = attachedObject as MapObjectAttachedMesh;
			if (am != null)
			{
				if (String.Compare(am.Alias, "Magnit") == 0)
				{
					_magnitMesh = am;
					_initMagnitPosValue = 0;
					_initMagnitPos = am.Body.Position;
					_initMagnitRot = am.Body.Rotation;
					// The magnet's own collisions let a pulled body attach as soon as it touches,
					// before the pull finishes.
					_magnitMesh.Body.Collision += new Engine.PhysicsSystem.Body.CollisionDelegate(HOCrane_MagnitCollision);


					// Walks the joints from last to first and takes the first translation axis
					// among indices 0 to 2 of a slider joint; setting i to 0 before the break ends
					// the outer loop.
					for (int i = am.Body.Joints.Count; i-- > 0; )
					{
						if (am.Body.Joints[i] is SliderJoint)
						{
							for (int j = 0; j < 3; j ++)
							{
								Engine.PhysicsSystem.Joint.BaseAxis bAxis = am.Body.Joints[i].GetAxisByIndex(j);
								if(bAxis != null && bAxis is Engine.PhysicsSystem.Joint.TranslationAxis) 
								{
									_slideMagnedDirection = bAxis.Direction;
									i = 0;
									break;
								}
							}
						}
					}
				}
				else if (String.Compare(am.Alias, "Stolb") == 0)
				{
					_stolbMesh = am;
                    _initStolbPos = am.Body.Position;
                    _initStolbRot = am.Body.Rotation;
				}
				else if (String.Compare(am.Alias, "Stvol") == 0)
				{
					_stvolMesh = am;                    
                    _initStvolPos = am.Body.Position;
                    _initStvolRot = am.Body.Rotation;
                    
				}
			}

			MapObjectAttachedParticle ap = attachedObject as MapObjectAttachedParticle;
			if (ap != null)
			{
				ap.Visible = false;
			}
		}

		protected override void OnPostCreate(bool loaded)
		{
			base.OnPostCreate(loaded);
			// Update then runs once per entity tick with the tick length in seconds.
			Tick += delegate { Update(TickDelta); };
			InitMagnetedObject();
		}

		/// <summary>
		/// Scans the map's direct children for a map object with exactly this name; when several
		/// match the last wins, and a match that is not HOCollected leaves the reference null.
		/// </summary>
		protected void InitMagnetedObject()
		{
			if (!String.IsNullOrEmpty(_magnetedObjectName) && _magnetedObject == null)
			{
				if (Map.Instance != null && Map.Instance.Children != null)
				{
					foreach(Entity e in Map.Instance.Children)
					{
						MapObject o = e as MapObject;
						if (o != null)
						{
							if (String.Compare(o.Name, _magnetedObjectName) == 0)
							{
								_magnetedObject = o as HOCollected;
							}
						}
					}
				}
			}
		}

        #region input

        public override float SetHorizontalValue(float a_value)
        {
			// Input while nothing is attached cancels a pending search or deferred toggle and
			// hides the particles.
			if (!IsMagnetedAttached && (_timeToCancelMagneting > 0 || _timeToDelayMagneting > 0))
			{
				_timeToCancelMagneting = 0;
				_timeToDelayMagneting = 0;
				SwitchParticles(false);
			}

			float initHorVal = horizontalValue;
			float ret = base.SetHorizontalValue(a_value);
			// While a body is still being pulled, the base value is set back to the previous one
			// and that result is returned.
			if (_magnetedBody != null && !_isMagnetedAttached)
			{
				return base.SetHorizontalValue(initHorVal);
			}

            if (_stolbMesh != null && _magnitMesh != null && _stvolMesh != null)
            {
				// Each part is yawed by -horizontalValue from its starting rotation, and the Stvol
				// and Magnit positions are rotated about the crane's Position so the magnet swings
				// around the pivot.
				Quat q = new Angles(0, 0, -horizontalValue).ToQuat();
				_stolbMesh.Body.Rotation = _initStolbRot * q;
				_stvolMesh.Body.Rotation = _initStvolRot * q;
				_magnitMesh.Body.Rotation = _initMagnitRot * q;

				Vec3 a;
				Vec3 rel = _initStvolPos - Position;
				Quat.Multiply(ref rel, ref q, out a);
				_stvolMesh.Body.Position = Position + a;

				rel = _initMagnitPos - Position;
				Quat.Multiply(ref rel, ref q, out a);
				_magnitMesh.Body.Position = Position + a;

				// An attached body keeps its offset from the magnet and turns only by the change
				// in horizontal value since attaching; sleeping with cleared forces stops physics
				// from moving it.
				if (_magnetedBody != null && _isMagnetedAttached)
				{
					q = new Angles(0, 0, -(horizontalValue - _horizontalMagnetedVal)).ToQuat();
					_magnetedBody.Position = _magnitMesh.Body.Position + _initMagnetedRelativePos;
					_magnetedBody.Rotation = q * _initMagnetedRot;
					_magnetedBody.Sleeping = true;
					_magnetedBody.ClearForces();
				}
			}

			return ret;
        }

		Vec3 _initMagnetedRelativePos;
		Quat _initMagnetedRot;

		public override float SetVerticalValue(float a_value)
        {
			if (!IsMagnetedAttached && (_timeToCancelMagneting > 0 || _timeToDelayMagneting > 0))
			{
				_timeToCancelMagneting = 0;
				_timeToDelayMagneting = 0;
				SwitchParticles(false);
			}

			float initVertVal = verticalValue;
			float ret = base.SetVerticalValue(a_value);
			if (_magnetedBody != null && !_isMagnetedAttached)
			{
				return base.SetVerticalValue(initVertVal);
			}

			if (_stolbMesh != null && _magnitMesh != null && _stvolMesh != null)
            {
				// The step is the difference from the previous vertical input: going from 2 to 3.5
				// moves the magnet 1.5 along the slide axis.
				Vec3 translate = _slideMagnedDirection * (a_value - _initMagnitPosValue);
                _initMagnitPosValue = a_value;

                Quat rotStolb = _stolbMesh.Body.Rotation;
				Vec3 rel;
				// The live magnet moves along the axis in the current Stolb frame, while
				// _initMagnitPos moves along it in the starting frame, so the next horizontal
				// rotation of _initMagnitPos lands on the slid position.
				Quat.Multiply(ref translate, ref rotStolb, out rel);
                _magnitMesh.Body.Position += rel;

                Quat.Multiply(ref translate, ref _initMagnitRot, out rel);
                _initMagnitPos += rel;
                
                if (_magnetedBody != null && _isMagnetedAttached)
                {
                    _magnetedBody.Position = _magnitMesh.Body.Position + _initMagnetedRelativePos;
                    _magnetedBody.Sleeping = true;
                    _magnetedBody.ClearForces();
                }
            }

			return ret;
		}

		/// <summary>
		/// Limits are enabled only when both bounds are nonzero, so passing 0 for either turns them
		/// off; only the first joint named sliderJoint1 is changed.
		/// </summary>
		public void SetVerticalLimits(float minLimit, float maxLimit)
		{
			if (_magnitMesh != null)
				for (int i = 0; i < _magnitMesh.Body.Joints.Count; i++)
				{
					if (String.Compare(_magnitMesh.Body.Joints[i].Name, "sliderJoint1") == 0)
					{
						SliderJoint ax = _magnitMesh.Body.Joints[i] as SliderJoint;
						if (ax != null)
						{
							ax.Axis.LimitLow = minLimit;
							ax.Axis.LimitHigh = maxLimit;
							ax.Axis.LimitsEnabled = minLimit != 0 && maxLimit != 0;
							break;
						}
					}
				}
		}

		/// <summary>
		/// Converts degree limits to radians on every hinge joint named hingeJoint1; whether limits
		/// are enabled is left unchanged.
		/// </summary>
		public void SetHorizontalLimits(float minLimit, float maxLimit)
		{
			if (_stolbMesh != null)
				for (int i = 0; i < _stolbMesh.Body.Joints.Count; i++)
				{
					if (String.Compare(_stolbMesh.Body.Joints[i].Name, "hingeJoint1") == 0)
					{
						HingeJoint ax = _stolbMesh.Body.Joints[i] as HingeJoint;
						if (ax != null)
						{
							ax.Axis.LimitLow = new Degree(minLimit).InRadians();
							ax.Axis.LimitHigh = new Degree(maxLimit).InRadians();
						}
					}
				}
		}

        #endregion

		/// <summary>
		/// With a magnet present and nothing held, the toggle is deferred by delay seconds through
		/// Update; otherwise it runs at once.
		/// </summary>
		public void ToggleMagnit(float delay)
		{
			if (_magnitMesh != null )
			{
				if ( _magnetedBody == null)
				{
					_timeToDelayMagneting = delay;
				}
				else
					ToggleMagnit();
			}
			else
				ToggleMagnit();
		}

		/// <summary>
		/// Starts a pull when nothing is held and releases otherwise; returns true only when a body
		/// was picked.
		/// </summary>
		public bool ToggleMagnit()
		{
			bool ret = false;
			if (_magnitMesh != null)
			{
				if (_magnetedBody == null)
				{
					SwitchParticles(true);
					// If no body gets picked, Update turns the magnet off when this countdown runs
					// out.
					_timeToCancelMagneting = TimeToSwitchMagnetOn;


					if (_magnetedObject != null)
					{
						if ( _magnetedObject.PhysicsModel != null && _magnetedObject.PhysicsModel.Bodies != null && _magnetedObject.PhysicsModel.Bodies.Length > 0)
						{
							_magnetedBody = _magnetedObject.PhysicsModel.Bodies[0];	
							// Contacts between this body and the other bodies are disabled, so it
							// can pass through them during the pull.
							SetupCollisions(_magnetedBody, false);

							_magnetedBody.ClearForces();

							_magnetedBody.LinearVelocity = new Vec3(0, 0, 0);
							_magnetedBody.AngularVelocity = new Vec3(0, 0, 0);

							_magnetStartPoint = _magnetedBody.Position;
							// The target Position puts the body's bounds top against the magnet's
							// bounds bottom. For example, a magnet centre at z 10 with height 2
							// and a body of height 1 centred on its Position give z 8.5, which
							// puts the body top at 9, the magnet bottom.
							Vec3 targetPoint = _magnitMesh.Body.GetGlobalBounds().GetCenter() - (new Vec3(0, 0, (_magnitMesh.Body.GetGlobalBounds().GetSize().Z + _magnetedBody.GetGlobalBounds().GetSize().Z) * 0.5f) + (_magnetedBody.GetGlobalBounds().GetCenter() - _magnetedBody.Position));
							_magnetDirection = targetPoint - _magnetStartPoint;
							_magnetDistance = 1f;
							ret = true;
						}
					}
					else
					{
						// Capsule reaching down from the magnet by zone height plus 3, with the
						// zone radius, gathers the candidate bodies.
						Capsule volumeForMagneting = new Capsule();
						volumeForMagneting.Point1 = _magnitMesh.Body.Position;
						volumeForMagneting.Point2 = volumeForMagneting.Point1 + new Vec3(0, 0, -(_magnetZoneHeight + 3));
						volumeForMagneting.Radius = _magnetZoneRadius;

						Body[] bodies = PhysicsWorld.Instance.VolumeCast(volumeForMagneting, (int)ContactGroup.CastOnlyContact);

						if (bodies != null)
						{
							for (int i = 0; i < bodies.Length; i++)
							{
								if (IsMagnetedObject(bodies[i]))
								{
									Body b = bodies[i];
									if (b != null)
									{
										// A second capsule starts above the candidate's top and
										// reaches up the same length; any other magnetic body
										// there means the candidate lies under a stack, so it is
										// skipped and only a top body is lifted.
										Capsule capsuleToTop = new Capsule();
										Bounds bounds = b.GetGlobalBounds();
										capsuleToTop.Point1 = bounds.GetCenter() + new Vec3(0, 0, bounds.GetSize().Z * 0.5f + _magnetZoneRadius);
										capsuleToTop.Point2 = capsuleToTop.Point1 + new Vec3(0, 0, _magnetZoneHeight + 3);
										capsuleToTop.Radius = _magnetZoneRadius;
										Body[] bsTocheck = PhysicsWorld.Instance.VolumeCast(capsuleToTop, (int)ContactGroup.CastOnlyContact);
										bool topNotFound = true;
										if (bsTocheck != null)
										{
											foreach (Body bCheckTop in bsTocheck)
											{
												if (bCheckTop != b && IsMagnetedObject(bCheckTop))
												{
													topNotFound = false;
													break;
												}
											}
										}

										if (topNotFound)
										{
											// Joints holding the body are disposed and cleared so
											// nothing pins it during the pull.
											if (b.Joints != null)
											{
												for (int j = 0; j < b.Joints.Count; j++ )
												{
													b.Joints[j].Dispose();
												}

												b.Joints.Clear();
											}

                                            _magnetedBody = b;

											_magnetStartPoint = _magnetedBody.Position;
											Vec3 targetPoint = _magnitMesh.Body.GetGlobalBounds().GetCenter() - (new Vec3(0, 0, (_magnitMesh.Body.GetGlobalBounds().GetSize().Z + _magnetedBody.GetGlobalBounds().GetSize().Z) * 0.5f) + (_magnetedBody.GetGlobalBounds().GetCenter() - _magnetedBody.Position));
											_magnetDirection = targetPoint - _magnetStartPoint;
											_magnetDistance = 1f;
											ret = true;
											break;
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// Second toggle: the held or pulled body is released and the attached flag
					// cleared.
					if (_magnetedBody != null)
						ResetMagnetedBody();
					_isMagnetedAttached = false;
				}
			}

			return ret;
		}

		#region Callbacks

		#endregion
        
		private void HOCrane_MagnitCollision(ref Engine.PhysicsSystem.CollisionEvent collisionEvent)
        {
			if (_magnetedBody != null)
			{
				if(!_isMagnetedAttached)
				if(collisionEvent.OtherShape.Body == _magnetedBody)
				{
					DoMagnetBody();
				}
			}
        }

		private void HOCrane_MagnetedObjectCollision(ref Engine.PhysicsSystem.CollisionEvent collisionEvent)
        {
			// Once attached, contact with anything other than the magnet releases the body.
			if (_magnetedBody != null)
			{
				if(collisionEvent.OtherShape.Body != _magnitMesh.Body)
				if (_isMagnetedAttached)
				{
					ToggleMagnit();
				}
			}
        }

		/// <summary>
		/// Undoes a pick: contacts are restored, gravity is turned back on, the body is woken and
		/// its collision handler removed. Particles and both timers are cleared even when nothing
		/// was held.
		/// </summary>
		public void ResetMagnetedBody()
		{
			if (_magnetedBody != null)
			{
				SetupCollisions(_magnetedBody, true);
				_magnetedBody.Static = false;
				_magnetedBody.EnableGravity = true;
				_magnetedBody.ClearForces();
				_magnetedBody.Sleeping = false;
				if (_magnetedBodyCollisionDelegate != null)
				{
					_magnetedBody.Collision -= _magnetedBodyCollisionDelegate;
					_magnetedBodyCollisionDelegate = null;
				}
				_magnetedBody = null;
			}

			SwitchParticles(false);
			_timeToCancelMagneting = 0;
			_timeToDelayMagneting = 0;
		}

		public void Update(float delta)
		{
			if (_magnetedBody != null)
			{
				// Each tick moves the body a share of the way along a straight line. With delta
				// 0.1 the distance goes from 1 to 0.911 and the body sits 8.9% along; reaching 0
				// puts it exactly on the target and attaches it.
				if (_magnetDistance > 0 && !_isMagnetedAttached)
				{
					_magnetDistance -= _magnetSpeed * delta;
					bool arrived = _magnetDistance <= 0;
					if (arrived)
					{
						_magnetDistance = 0;
					}

					_magnetedBody.Position = _magnetStartPoint + (1 - _magnetDistance) * _magnetDirection;
					if (arrived)
					{
						DoMagnetBody();
					}
				}
			}
			else if (_timeToCancelMagneting > 0)
			{
				// The search countdown runs only while no body is picked; when it passes zero the
				// magnet is reset.
				_timeToCancelMagneting -= delta;
				if (_timeToCancelMagneting < 0)
				{
					_timeToCancelMagneting = 0;							
						ResetMagnetedBody();

					SwitchParticles(false);
				}
			}

			if (_timeToDelayMagneting > 0)
			{
				// A pending delay keeps the particles shown; with a named object the delay is
				// skipped and the toggle fires on this tick, otherwise it waits out the countdown.
				SwitchParticles(true);
				if (_magnetedObject != null)
				{
					_timeToDelayMagneting = 0;
					ToggleMagnit();
				}
				else
				{
					_timeToDelayMagneting -= delta;
					if (_timeToDelayMagneting < 0)
					{
						_timeToDelayMagneting = 0;
						ToggleMagnit();
					}
				}
			}
		}

		/// <summary>
		/// Hiding the particles also clears the search countdown; every attached particle is
		/// switched.
		/// </summary>
		public void SwitchParticles(bool a_visible)
        {
			if (!a_visible)
				_timeToCancelMagneting = 0;
           foreach(MapObjectAttachedObject mo in AttachedObjects)
           {
				MapObjectAttachedParticle bap = mo as MapObjectAttachedParticle;
				if (bap != null)
				{
					bap.Visible = a_visible;
				} 
            }
        }

		
		/// <summary>
		/// Releases only when given the held body, through ToggleMagnit; it returns true in every
		/// case, and HOFlyBoat uses that result to go on placing a gear.
		/// </summary>
		public bool Unmagnet(Body magnetedBody)
		{
			if(magnetedBody == _magnetedBody)
			{
				ToggleMagnit();
				SwitchParticles(false);
			}
			return true;
		}

		#region AuxiliaryHelpers

		/// <summary>
		/// Sets the contact flag for every shape pair between the body and each other physics body
		/// whose internal user data is set and is not this crane: true restores contacts, false
		/// disables them.
		/// </summary>
		protected void SetupCollisions(Body body, bool yes)
		{
			if (body != null && body.Shapes != null)
			{
				foreach (Body b in PhysicsWorld.Instance.Bodies)
				{
					if (b._InternalUserData != null && 
						b._InternalUserData != this && 
						b != body)
					{
						foreach(Shape s in b.Shapes)
							foreach(Shape s0 in body.Shapes)
	                        PhysicsWorld.Instance.SetShapePairFlags(s, s0, yes ? ShapePairFlags.None : ShapePairFlags.DisableContacts);
					}
				}
			}
		}

		/// <summary>
		/// Stores the body's rotation and offset from the magnet for the input setters, records the
		/// horizontal value for relative turning, hooks release-on-contact and ends the pull.
		/// </summary>
		private void DoMagnetBody()
		{
			if (_magnetedBody != null)
			{
				SwitchParticles(true);
				_magnetedBody.EnableGravity = false;
				_magnetedBody.Sleeping = true;
				_magnetedBody.ClearForces();
				_isMagnetedAttached = true;

                _initMagnetedRot = _magnetedBody.Rotation;
				_initMagnetedRelativePos = _magnetedBody.Position - _magnitMesh.Body.Position;


                _magnetedBodyCollisionDelegate = new Engine.PhysicsSystem.Body.CollisionDelegate(HOCrane_MagnetedObjectCollision);
				_magnetedBody.Collision += _magnetedBodyCollisionDelegate;

				_horizontalMagnetedVal = horizontalValue;
				_magnetDistance = 0;
			}
		}

		/// <summary>
		/// Climbs a stack recursively: a box over the body's bounds, raised by 10% of its height,
		/// finds magnetic bodies, the one whose top is highest above the current top is followed,
		/// and the first body with nothing higher is returned; a non-magnetic start gives null.
		/// </summary>
		protected Body FindTopBody(Body a_body)
		{
			if (IsMagnetedObject(a_body))
			{
				Vec3 bSize = a_body.GetGlobalBounds().GetSize();
				Box checkBox = new Box(a_body.GetGlobalBounds());
				checkBox.Center += new Vec3(0, 0, bSize.Z * 0.1f);
				Body[] bodies = PhysicsWorld.Instance.VolumeCast(checkBox, (int)ContactGroup.CastOnlyContact);
				if (bodies != null && bodies.Length > 0)
				{
					float maxZ = a_body.GetGlobalBounds().GetCenter().Z + a_body.GetGlobalBounds().GetSize().Z * 0.5f;
					Body maxZBody = null;
					for (int i = 0; i < bodies.Length; i++)
					{
						if (IsMagnetedObject(bodies[i]))
						{
							float testZ = bodies[i].GetGlobalBounds().GetCenter().Z + bodies[i].GetGlobalBounds().GetSize().Z * 0.5f;
							if (testZ > maxZ)
							{
								maxZBody = bodies[i];
								maxZ = testZ;
							}
						}
					}

					if (maxZBody != null)
					{
						return FindTopBody(maxZBody);
					}
				}
				return a_body;
			}

			return null;
		}

		/// <summary>
		/// A body is magnetic when it belongs to an attached mesh other than the magnet whose owner
		/// is an HOCollected with IsMagnetic set.
		/// </summary>
		private bool IsMagnetedObject(Body a_body)
        {
			if (a_body != null && a_body.UserData != null)
			{
				MapObjectAttachedMesh am = a_body.UserData as MapObjectAttachedMesh;
				if (am != null && am != _magnitMesh)
				{
					HOCollected coll = am.Owner as HOCollected;
					if (coll != null && coll.IsMagnetic)
					{
						return true;
					}
				}
			}
			return false;
        }

		#endregion
	}
}
