/*
 * Flies a crane helicopter over the level to pick up items and set them down on matching spots.
 * After loading it pairs each liftable item with the objects it can be dropped on. A per-tick
 * state machine then lifts off, hovers, descends, grips, climbs back and lands. Activate, Move and
 * TryAttach are the outside entry points, and Move and TryAttach only act in the Ready state, so a
 * caller must activate first and wait for the lift-off to end. The crane's own Status picks the
 * current item, and ChangeState advances it once an item reaches its spot, either by a flight from
 * TryAttach or by Skip's scale animations.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameCommon;

namespace GameEntities
{
    /// <summary>
    /// Is itself an HOCollected, so it uses the same Status, Enabled and Help members as the items
    /// it carries.
    /// </summary>
    public class HOKranVertolet : HOCollected
    {
        #region Declarations
        #region Local class related

        /// <summary>
        /// Callback run when AnimateAppearing finishes; Skip uses it to chain the state change and
        /// the next placement.
        /// </summary>
        protected delegate void CallFunction();

        /// <summary>
        /// Links one liftable item and its scene node with every object it may be dropped on, each
        /// paired with the world position the item should end up at; CatchAngleLimit is how far the
        /// crane's hands close on this item.
        /// </summary>
        public class TargetObject
        {
            /// <summary>
            /// Gets or sets the map object.
            /// </summary>
            /// <value>The map object.</value>
            public HOCollected HOCollected
            {
                get { return _hoCollected; }
                set { _hoCollected = value; }
            }

            /// <summary>
            /// Gets or sets the scene node of map object.
            /// </summary>
            /// <value>The scene node.</value>
            public SceneNode SceneNode
            {
                get { return _sceneNode; }
                set { _sceneNode = value; }
            }

            /// <summary>
            /// Gets or sets the name of map object.
            /// </summary>
            /// <value>The name.</value>
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// Gets the collection of <see cref="HOCollected">HOCollected</see>
            /// and his position which this object can attach.
            /// </summary>
            /// <value>The collection with info.</value>
            public Dictionary<HOCollected, Vec3> TargetHOCollectedPoses
            {
                get { return _targetHOCollectedPoses; }
            }

            /// <summary>
            /// Gets or sets the <see cref="HOCollected">HOCollected</see>
            /// of target object.
            /// </summary>
            /// <value>The target map object.</value>
            public HOCollected TargetHOCollected
            {
                get
                {
                    // Returns whichever key the dictionary enumerates first, or null when no drop
                    // target is registered; code with a single destination treats it as the
                    // destination.
                    foreach (HOCollected i in _targetHOCollectedPoses.Keys)
                    {
                        return i;
                    }
                    return null;
                }
                set
                {
                    // Adds the target with its current position only when it is absent, so an
                    // existing entry keeps its position; a null value throws from ContainsKey.
                    if (!_targetHOCollectedPoses.ContainsKey(value))
                        _targetHOCollectedPoses[value] = value.Position;
                }
            }

            /// <summary>
            /// Gets or sets the position of target object.
            /// </summary>
            /// <value>The target map object position.</value>
            public Vec3 TargetPosition
            {
                get
                {
                    // Works like TargetHOCollected: the first pair's position, or the origin when
                    // the dictionary is empty.
                    foreach (var i in _targetHOCollectedPoses)
                    {
                        return i.Value;
                    }
                    return new Vec3(0f, 0f, 0f);
                }
                set
                {
                    // Overwrites only the first entry and does nothing when there are none, so
                    // TargetHOCollected has to be assigned before this.
                    foreach (HOCollected i in _targetHOCollectedPoses.Keys)
                    {
                        _targetHOCollectedPoses[i] = value;
                        return;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the catch angle allow.
            /// </summary>
            /// <value>The angles allowed.</value>
            public float CatchAngleLimit
            {
                get { return _catchAngleLimit; }
                set { _catchAngleLimit = value; }
            }

            /// <summary>
            /// Keyed by drop target; a diamond gets one entry per pedestal, and ChangeState removes
            /// a pedestal from every diamond once it is filled.
            /// </summary>
            protected Dictionary<HOCollected, Vec3> _targetHOCollectedPoses = new Dictionary<HOCollected, Vec3>();

            // HOCollected
            HOCollected _hoCollected;

            // SceneNode
            SceneNode _sceneNode;
            // Name of object
            string _name;
            // Catch angle allow
            float _catchAngleLimit;
        }

        #endregion

        /// <summary>
        /// Movement.
        /// </summary>
        public enum KranVertoletMove
        {
            /// <summary>
            /// With None, Move leaves X, Y and Z unchanged but still moves the pointer and picks
            /// the target again.
            /// </summary>
            None,
            Down,
            Up,
            Left,
            Right,
        }

        /// <summary>
        /// Kran vertolet state.
        /// </summary>
        enum KranVertoletState
        {
            /// <summary>
            /// Inactive and Ready are resting states; OnTick steps the other five until they end in
            /// Ready or Inactive.
            /// </summary>
            Inactive,
            Activating,
            Ready,
            Deactivating,
            Attaching,
            Returning,
            Catching,
        }

        // Type of vertolet.
        HOKranVertoletType _type = null;

        // Meshes by alias
        Dictionary<string, MapObjectAttachedMesh> _meshes = new Dictionary<string, MapObjectAttachedMesh>();

        /// <summary>
        /// Only Activate, TryAttach and OnTick change this; Move and TryAttach refuse to act unless
        /// it is Ready, and landing also needs Ready.
        /// </summary>
        KranVertoletState _state = KranVertoletState.Inactive;

        // Move speed of vertolet.
        float _moveSpeed = 8f;

        // Height shaking coeffcient
        float _shakingCoeff = 0f;

        // Lazer particle velocity coeff
        float lazerVelocityCoeff = 3.5f;

        // Activate offset
        Vec3[] _activatePositionOffsets = new Vec3[3];
        // Activate time
        float _activateTime = 2f;

        /// <summary>
        /// Scene node whose UserData is this crane, found in OnPostCreate2.
        /// </summary>
        SceneNode _vertoletNode;
        /// <summary>
        /// Item under the crane while its hands are empty (picked again by Move and TryAttach), or
        /// the item being carried once _bAttached is set.
        /// </summary>
        TargetObject _currentTargetObject = null;
        /// <summary>
        /// Set at catch time to the negative of the crane offset, so the item's offset is this plus
        /// _currentOffset and it moves exactly as the crane does from that moment.
        /// </summary>
        Vec3 _currentTargetObjectOffsetRelPos;
        /// <summary>
        /// True from the end of Attaching until TryAttach releases or CancelAttaching drops; while
        /// true OnTick drags the item and Move looks for drop spots instead of items.
        /// </summary>
        bool _bAttached = false;
        /// <summary>
        /// Set when a release found a drop spot; landing skips CancelAttaching while it is set, and
        /// Activate clears it.
        /// </summary>
        bool _bIsAboveTarget = false;

        // Exhaust gas particle
        MapObjectAttachedParticle _attachedParticle = null;
        // Lazer particle
        MapObjectAttachedParticle _attachedParticleLazer = null;
        // Pointer particle
        MapObjectAttachedParticle _attachedParticlePointer = null;
        
        // Discover radius
        float _discoverRadius = 2.5f;
        
        /// <summary>
        /// Crane offset from its map position, passed to SetPositionOffset whenever it changes;
        /// Move bounds X to -6..52 and Y to -18..22.
        /// </summary>
        Vec3 _currentOffset = new Vec3(0f, 0f, 0f);
        /// <summary>
        /// Base height the Ready bob swings around; Move, MoveInProgress and the ends of the state
        /// animations copy Z into it.
        /// </summary>
        float _currentHeight = 0f;

        // Attach offset
        Vec3[] _attachPositionOffsets = new Vec3[3];
        // Attach time curr
        float _attachTimeCurr = 0f;
        // Attach time
        float _attachTime = 1f;

        /// <summary>
        /// Rotor angle in degrees, advanced by OnTick and wrapped so it never stays above 360.
        /// </summary>
        float _vintAngle = 0f;

        /// <summary>
        /// Grip angle of the last caught item, kept so the lift-off and CancelAttaching can open
        /// the hands from it; zeroed when an activation or landing ends or an attach comes up
        /// empty.
        /// </summary>
        float _catchAngleLimit = 0f;
        /// <summary>
        /// While true, the Ready bob and pointer update in OnTick are paused.
        /// </summary>
        bool _moveInProgress = false;
        /// <summary>
        /// True while Skip's animations run; keeps OnTick and CancelAttaching from resetting the
        /// item's position offset and scale.
        /// </summary>
        bool _notRestorePos = false;
        /// <summary>
        /// Help key that was active before activation, put back on landing.
        /// </summary>
        string _oldAvatarHelp = string.Empty;

        // Targets
        Dictionary<string, TargetObject> _targetObjects = new Dictionary<string, TargetObject>(StringComparer.OrdinalIgnoreCase);

        // Activate time curr
        float _activateTimeCurr;

        // Active height
        float _activeHeight = 8f;

        /// <summary>
        /// Slot 0 is the height Returning climbs back to, recorded when an attach starts; slot 1
        /// receives GetZLimit's result.
        /// </summary>
        float[] _attachHeightLimits = new float[2];

        /// <summary>
        /// Current grip angle in degrees during Catching.
        /// </summary>
        float _handAngle = 0f;

        #endregion
        #region Accessors

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public HOKranVertoletType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [move in progress].
        /// </summary>
        /// <value><c>true</c> if [move in progress]; otherwise, <c>false</c>.</value>
        public bool MoveInProgress
        {
            get { return _moveInProgress; }
            set
            {
                _moveInProgress = value;
                // Starting or ending a move resets the bob phase and rebases the bob on the
                // current Z, so Ready resumes at sin(0) = 0 with no jump.
                _shakingCoeff = 0f;
                _currentHeight = _currentOffset.Z;
            }
        }

        /// <summary>
        /// Gets or sets the activation time.
        /// </summary>
        /// <value>The activation time.</value>
        public float ActivationTime
        {
            get { return _activateTime; }
            set { _activateTime = value; }
        }

        #endregion

        #region HOKranVertolet

        /// <summary>
        /// Indexes attached meshes by alias and hides every attached particle until needed, keeping
        /// the three known ones by case-insensitive alias. Meshes aliased left, right and vint must
        /// be present, since OnTick and CancelAttaching index them directly and a missing key
        /// throws.
        /// </summary>
        protected override void OnAttach(MapObjectAttachedObject attachedObject)
        {
            base.OnAttach(attachedObject);

            MapObjectAttachedMesh meshAttachedObject = attachedObject as MapObjectAttachedMesh;
            if (meshAttachedObject != null && !string.IsNullOrEmpty(attachedObject.Alias))
                _meshes[attachedObject.Alias] = meshAttachedObject;

            MapObjectAttachedParticle particleAttachedObject = attachedObject as MapObjectAttachedParticle;
            if (particleAttachedObject != null)
            {
                particleAttachedObject.Visible = false;
                
                if (string.Compare(particleAttachedObject.Alias, "Particle", true) == 0)
                    _attachedParticle = particleAttachedObject;
                else if (string.Compare(particleAttachedObject.Alias, "Lazer", true) == 0)
                    _attachedParticleLazer = particleAttachedObject;
                else if (string.Compare(particleAttachedObject.Alias, "Pointer", true) == 0)
                    _attachedParticlePointer = particleAttachedObject;
            }
        }

        /// <summary>
        /// Builds _targetObjects only for a loaded map, by scanning every scene node whose UserData
        /// is an HOCollected. Nothing assumes an order of nodes, so each branch creates the
        /// TargetObject if its partner branch has not yet run and then fills in its own half: item
        /// branches set HOCollected and SceneNode, destination branches add drop targets and
        /// CatchAngleLimit.
        /// </summary>
        protected override void OnPostCreate2(bool loaded)
        {
            base.OnPostCreate2(loaded);

            if (loaded)
            {
                TargetObject to = null;
                foreach (SceneNode i in SceneManager.Instance.SceneNodes)
                {
                    if (i.UserData == null)
                        continue;

                    HOCollected hoc = i.UserData as HOCollected;
                    if (hoc == null)
                        continue;

                    // Remembers this crane's own node.
                    if (hoc == this)
                        _vertoletNode = i;

                    // Статуя Кометы
                    if (string.Compare("l6_kometa_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.ContainsKey("l6_kometa_0"))
                        {
                            _targetObjects["l6_kometa_0"] = new TargetObject { Name = hoc.Name, HOCollected = hoc, SceneNode = i };
                        }

                        _targetObjects["l6_kometa_0"].HOCollected = hoc;
                        _targetObjects["l6_kometa_0"].SceneNode = i;
                    }
                    // Яичница
                    else if (string.Compare("l6_sphere02_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.ContainsKey("l6_sphere02_0"))
                        {
                            _targetObjects["l6_sphere02_0"] = new TargetObject { Name = hoc.Name };
                        }
                        _targetObjects["l6_sphere02_0"].HOCollected = hoc;
                        _targetObjects["l6_sphere02_0"].SceneNode = i;
                    }
                    // Алмаз
                    else if (string.Compare("l6_almaz01_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.ContainsKey("l6_almaz01_0"))
                        {
                            _targetObjects["l6_almaz01_0"] = new TargetObject { Name = hoc.Name };
                        }
                        _targetObjects["l6_almaz01_0"].HOCollected = hoc;
                        _targetObjects["l6_almaz01_0"].SceneNode = i;
                    }
                    // Алмаз
                    else if (string.Compare("l6_almaz02_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.ContainsKey("l6_almaz02_0"))
                        {
                            _targetObjects["l6_almaz02_0"] = new TargetObject { Name = hoc.Name };
                        }
                        _targetObjects["l6_almaz02_0"].HOCollected = hoc;
                        _targetObjects["l6_almaz02_0"].SceneNode = i;
                    }
                    // Алмаз
                    else if (string.Compare("l6_almaz03_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.ContainsKey("l6_almaz03_0"))
                        {
                            _targetObjects["l6_almaz03_0"] = new TargetObject { Name = hoc.Name };
                        }
                        _targetObjects["l6_almaz03_0"].HOCollected = hoc;
                        _targetObjects["l6_almaz03_0"].SceneNode = i;
                    }
                    // Вулкан
                    else if (string.Compare("l6_vulkan_0", hoc.Name, true) == 0)
                    {
                        // Only a volcano with attachments becomes a destination. Its drop position
                        // is its smokeVulcan particle's owner position plus the particle offset;
                        // without such a particle the entry keeps hoc.Position.
                        if ((hoc.AttachedObjects != null) && (hoc.AttachedObjects.Length > 0))
                        {
                            if (!_targetObjects.TryGetValue("l6_kometa_0", out to))
                            {
                                to = new TargetObject { Name = "l6_kometa_0" };
                                _targetObjects["l6_kometa_0"] = to;
                            }
                            if (to != null)
                            {
                                to.TargetHOCollected = hoc;
                                to.CatchAngleLimit = 45.0f;
                                foreach (MapObjectAttachedObject obj in hoc.AttachedObjects)
                                {
                                    MapObjectAttachedParticle p = obj as MapObjectAttachedParticle;
                                    if (p == null)
                                        continue;

                                    if (string.Compare(p.ParticleName, "smokeVulcan", true) != 0)
                                        continue;

                                    to.TargetPosition = obj.Owner.Position + obj.PositionOffset;
                                    break;
                                }
                            }
                        }
                    }
                    // Яйцо цыпленка
                    else if (string.Compare("l6_Pila2_0", hoc.Name, true) == 0)
                    {
                        if (!_targetObjects.TryGetValue("l6_sphere02_0", out to))
                        {
                            to = new TargetObject { Name = "l6_sphere02_0" };
                            _targetObjects["l6_sphere02_0"] = to;
                        }
                        if (to != null)
                        {
                            // The egg's drop position is the saw object's own position, with a 35
                            // degree grip.
                            to.TargetHOCollected = hoc;
                            to.TargetPosition = hoc.Position;
                            to.CatchAngleLimit = 35.0f;
                        }
                    }
                    // Постамент
                    else if (string.Compare("l6_Postament01_0", hoc.Name, true) == 0 ||
                        string.Compare("l6_Postament02_0", hoc.Name, true) == 0 ||
                        string.Compare("l6_Postament03_0", hoc.Name, true) == 0 )
                    {
                        // Each pedestal is registered for all three diamonds, 1.6 above its
                        // position, so any diamond fits any pedestal; with three pedestals each
                        // diamond ends up with three entries.
                        if (!_targetObjects.TryGetValue("l6_almaz01_0", out to))
                        {
                            to = new TargetObject { Name = "l6_almaz01_0" };
                            _targetObjects["l6_almaz01_0"] = to;
                        }
                        if (to != null)
                        {
                            to.TargetHOCollectedPoses[hoc] = hoc.Position + new Vec3(0f, 0f, 1.6f);
                            to.CatchAngleLimit = 55.0f;
                        }
                        to = null;
                        if (!_targetObjects.TryGetValue("l6_almaz02_0", out to))
                        {
                            to = new TargetObject { Name = "l6_almaz02_0" };
                            _targetObjects["l6_almaz02_0"] = to;
                        }
                        if (to != null)
                        {
                            to.TargetHOCollectedPoses[hoc] = hoc.Position + new Vec3(0f, 0f, 1.6f);
                            to.CatchAngleLimit = 55.0f;
                        }
                        if (!_targetObjects.TryGetValue("l6_almaz03_0", out to))
                        {
                            to = new TargetObject { Name = "l6_almaz03_0" };
                            _targetObjects["l6_almaz03_0"] = to;
                        }
                        if (to != null)
                        {
                            to.TargetHOCollectedPoses[hoc] = hoc.Position + new Vec3(0f, 0f, 1.6f);
                            to.CatchAngleLimit = 55.0f;
                        }
                    }
                }
            }
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);
        }

        /// <summary>
        /// Advances whichever state is active, then drags a caught item along with the crane and
        /// spins the rotor.
        /// </summary>
        protected override void OnTick()
        {
            base.OnTick();
            // Both move linearly over _activateTime from slot 0 toward slot 0 + slot 2 (slot 2
            // being slot 1 minus slot 0); lifting to height 8 in 2 s puts Z at 2 after 0.5 s.
            if (_state == KranVertoletState.Activating || _state == KranVertoletState.Deactivating)
            {
                _activateTimeCurr += Entity.TickDelta;
                if (_activateTimeCurr > _activateTime)
                {
                    // Clamping the timer and snapping to slot 1 end exactly on the target even
                    // when the last tick overshoots.
                    _activateTimeCurr = _activateTime;
                    _currentOffset = _activatePositionOffsets[1];
                    if (_state == KranVertoletState.Deactivating)
                    {
                        _state = KranVertoletState.Inactive;
                        ShowPointer(false);
                    }
                    else
                    {
                        _currentHeight = _currentOffset.Z;
                        _state = KranVertoletState.Ready;
                        ShowPointer(true);
                    }
                    // The hands are set back to the identity rotation, fully open, whatever angle
                    // they were at.
                    _meshes["left"].RotationOffset = new Quat(0f, 0f, 0f, 1f);
                    _meshes["right"].RotationOffset = new Quat(0f, 0f, 0f, 1f);
                    _catchAngleLimit = 0f;
                }
                else
                {
                    var k = _activateTimeCurr / _activateTime;
                    _currentOffset = _activatePositionOffsets[0] + _activatePositionOffsets[2] * k;
                    // After a catch the hands open over the same time, from the full
                    // CatchAngleLimit at k = 0 down to nothing at k = 1.
                    if (_catchAngleLimit > 0f)
                    {
                        k = 1 - k;
                        _meshes["left"].RotationOffset = new Angles(0f, -k * _catchAngleLimit, 0f).ToQuat();
                        _meshes["right"].RotationOffset = new Angles(0f, k * _catchAngleLimit, 0f).ToQuat();
                    }
                }
                SetPositionOffset(_currentOffset);
            }
            else if (_state == KranVertoletState.Attaching)
            {
                // Descends linearly over _attachTime from slot 0 to slot 1, both set by GetZLimit;
                // when an enabled item was out of range GetZLimit filled the timer and made both
                // slots equal, so this ends on the next tick.
                _attachTimeCurr += Entity.TickDelta;
                if (_attachTimeCurr >= _attachTime)
                {
                    _currentOffset = _attachPositionOffsets[1];
                    _currentHeight = _currentOffset.Z;
                    if (_currentTargetObject != null)
                    {
                        // With the offset negated, rel + current is zero right now, so the item
                        // stays where it is and then follows the crane: caught at Z = 3 and lifted
                        // back to 8, the item's offset becomes Z = 5.
                        _currentTargetObjectOffsetRelPos = -_currentOffset;
                        _bAttached = true;
                        // The exhaust particle that Move shows as a hint stays hidden while
                        // carrying.
                        _attachedParticle.Visible = false;
                        _state = KranVertoletState.Catching;
                        _catchAngleLimit = _currentTargetObject.CatchAngleLimit;
                        _handAngle = 0f;
                    }
                    else
                    {
                        // Nothing under the crane: no grip, straight back up.
                        _catchAngleLimit = 0f;
                        _state = KranVertoletState.Returning;
                    }
                }
                else
                {
                    _currentOffset = _attachPositionOffsets[0] + _attachPositionOffsets[2] * (_attachTimeCurr / _attachTime);
                }
                SetPositionOffset(_currentOffset);
            }
            else if (_state == KranVertoletState.Returning)
            {
                // Climbs at 10 units per second to the height saved when the attach began, e.g.
                // from 3 to 8 in 0.5 s.
                _currentOffset.Z += Entity.TickDelta * 10.0f;
                if (_currentOffset.Z > _attachHeightLimits[0])
                {
                    _currentOffset.Z = _attachHeightLimits[0];
                    _currentHeight = _currentOffset.Z;
                    _state = KranVertoletState.Ready;
                    ShowPointer(true);
                }
                SetPositionOffset(_currentOffset);
            }
            else if (_state == KranVertoletState.Catching)
            {
                if (_currentTargetObject != null)
                {
                    // Closes the hands at 50 degrees per second up to the item's limit, so 45
                    // degrees takes 0.9 s, then climbs.
                    _handAngle += Entity.TickDelta * 50.0f;
                    if (_handAngle >= _currentTargetObject.CatchAngleLimit)
                    {
                        _handAngle = _currentTargetObject.CatchAngleLimit;
                        _state = KranVertoletState.Returning;
                    }
                    _meshes["left"].RotationOffset = new Angles(0f, -_handAngle, 0f).ToQuat();
                    _meshes["right"].RotationOffset = new Angles(0f, _handAngle, 0f).ToQuat();
                }
                else
                {
                    _state = KranVertoletState.Returning;
                }
            }
            else if (_state == KranVertoletState.Ready)
            {
                if (!MoveInProgress)
                {
                    // The phase grows 2 radians per second, so Z swings ±1 around _currentHeight
                    // with a period of about 3.14 s.
                    _shakingCoeff += Entity.TickDelta * 2f;
                    _currentOffset.Z = _currentHeight + MathFunctions.Sin(_shakingCoeff);
                    SetPositionOffset(_currentOffset);

                    UpdatePointer();
                }
            }

            // Runs every tick in any state, so a caught item keeps following the crane through
            // Returning, Ready and Deactivating. While Skip's animations place the items
            // (_notRestorePos), the item is left where they put it.
            if (_currentTargetObject != null && _bAttached && !_notRestorePos)
                _currentTargetObject.HOCollected.SetPositionOffset(_currentTargetObjectOffsetRelPos + _currentOffset);

            // The rotor spins at 150 degrees per second in every state except Inactive.
            if (_state != KranVertoletState.Inactive)
            {
                _vintAngle += Entity.TickDelta * 150.0f;
                while (_vintAngle > 360.0f)
                    _vintAngle -= 360.0f;
                _meshes["vint"].RotationOffset = new Angles(0.0f, 0.0f, _vintAngle).ToQuat();
            }
        }

        /// <summary>
        /// Shows or hides the laser and the ground pointer together; either may be missing.
        /// </summary>
        private void ShowPointer(bool bYes)
        {
            if (_attachedParticleLazer != null)
            {
                _attachedParticleLazer.Visible = bYes;
            }
            if (_attachedParticlePointer != null)
            {
                _attachedParticlePointer.Visible = bYes;
            }
        }

        /// <summary>
        /// Casts a ray straight down from the crane's map position plus its offset and uses the hit
        /// distance for both the pointer and the laser.
        /// </summary>
        private void UpdatePointer()
        {
            Ray ray = new Ray();
            ray.Origin = Position + _currentOffset;
            ray.Direction = new Vec3(0f, 0f, -100.0f);

            RayCastResult result = PhysicsWorld.Instance.RayCast(ray, 6);
            // The hit point pulled back 0.1 toward the crane, as a vector from the crane.
            Vec3 dir = ray.Direction.GetNormalize() * (result.Distance - 0.1f);

            if (_attachedParticlePointer != null)
            {
                // The pointer's offset is the crane offset plus that vector, and the vector alone
                // is stored in _baseOffsetPositions under the pointer particle.
                _attachedParticlePointer.PositionOffset = _currentOffset + dir;
                _baseOffsetPositions[_attachedParticlePointer] = dir;
            }

            if (_attachedParticleLazer != null && _attachedParticleLazer.ParticleSystem != null &&
                _attachedParticleLazer.ParticleSystem.Emitters.Length == 1)
            {
                Vec3 posOffset = _attachedParticleLazer.PositionOffset;
                // Lowers the laser's offset by how far the crane now sits above _currentHeight;
                // the change is applied to the existing offset on each call.
                posOffset.Z -= _currentOffset.Z - _currentHeight;
                _attachedParticleLazer.PositionOffset = posOffset;
                // Particle speed is the hit distance times 3.5 over the lifetime: at distance 8
                // and TimeToLive 2 it is 14, so a particle covers 3.5 times the distance before it
                // dies. Only a laser with exactly one emitter is adjusted.
                _attachedParticleLazer.ParticleSystem.Emitters[0].ParticleVelocity = result.Distance *
                    lazerVelocityCoeff / _attachedParticleLazer.ParticleSystem.Emitters[0].TimeToLive;
            }
        }

        /// <summary>
        /// Starts a lift-off from Inactive or a landing from Ready; any other call, including an
        /// activate while active, returns false and changes nothing.
        /// </summary>
        public bool Activate(bool doActivate)
        {
            if (doActivate)
            {
                if (_state == KranVertoletState.Inactive)
                {
                    _oldAvatarHelp = GameMap.Instance.AvatarHelp;
                    if (Help != null) Help.HideHelp();

                    // Status 1 to 3 picks the help key for the current step; other values leave
                    // the help text as it is.
                    string[] arr = { "kometa_vulcan", "egg_pila", "almaz_postament" };
                    if ((Status > 0) && (Status <= arr.Length))
                    {
                        GameMap.Instance.AvatarHelp = arr[Status - 1];
                    }

                    _bIsAboveTarget = false;
                    // Drops anything still held before lifting off.
                    CancelAttaching();

                    _activatePositionOffsets[0] = new Vec3(0f, 0f, 0f);
                    _activatePositionOffsets[1] = new Vec3(0f, 0f, _activeHeight);
                    _activatePositionOffsets[2] = _activatePositionOffsets[1] - _activatePositionOffsets[0];
                    _activateTimeCurr = 0f;
                    _state = KranVertoletState.Activating;
                    return true;
                }
            }
            else if (_state == KranVertoletState.Ready)
            {
                GameMap.Instance.AvatarHelp = _oldAvatarHelp;
                if (Help != null) Help.HideHelp();
                // After a release that found a spot the item is already on its way there;
                // otherwise anything still held is dropped.
                if (!_bIsAboveTarget)
                {
                    CancelAttaching();
                }

                // Lands from wherever the crane is, X and Y included, back to zero offset.
                _activatePositionOffsets[0] = _currentOffset;
                _activatePositionOffsets[1] = new Vec3(0f, 0f, 0f);
                _activatePositionOffsets[2] = _activatePositionOffsets[1] - _activatePositionOffsets[0];
                _activateTimeCurr = 0f;
                _state = KranVertoletState.Deactivating;
                // The exhaust particle is hidden on landing; this line expects it to have been
                // attached.
                _attachedParticle.Visible = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes every attached object of the item pop and reappear at pos, then calls callFunc.
        /// The phases are: grow to 1.2 times, shrink to zero, SetPosition(pos), grow to 1.2 times,
        /// shrink back to the original scale. Speed is 2.8 times the original scale divided by
        /// ActivationTime, and the legs add up to 0.2 + 1.2 + 1.2 + 0.2 = 2.8 times the scale, so
        /// the whole animation takes ActivationTime; with 2 s and scale 1 the speed is 1.4 per
        /// second. A null item or one without attachments does nothing, and callFunc then never
        /// runs.
        /// </summary>
        void AnimateAppearing(HOCollected hoCollectedObj, Vec3 pos, CallFunction callFunc)
        {
            if (hoCollectedObj != null)
            {
                if ((hoCollectedObj.AttachedObjects != null) && (hoCollectedObj.AttachedObjects.Length > 0))
                {
                    Vec3[] oldScale = new Vec3[hoCollectedObj.AttachedObjects.Length];
                    Vec3[] newScale = new Vec3[hoCollectedObj.AttachedObjects.Length];
                    Vec3[] speed = new Vec3[hoCollectedObj.AttachedObjects.Length];
                    for (int i = 0; i < hoCollectedObj.AttachedObjects.Length; i++)
                    {
                        oldScale[i] = hoCollectedObj.AttachedObjects[i].ScaleOffset;
                        newScale[i] = new Vec3(oldScale[i].X * 1.2f, oldScale[i].Y * 1.2f, oldScale[i].Z * 1.2f);
                        speed[i] = new Vec3((2 * newScale[i].X - oldScale[i].X) / (ActivationTime / 2),
                                            (2 * newScale[i].Y - oldScale[i].Y) / (ActivationTime / 2),
                                            (2 * newScale[i].Z - oldScale[i].Z) / (ActivationTime / 2));
                    }
                    // The phase counter is captured by the closure, so each call keeps its own
                    // progress.
                    int state = 0;
                    hoCollectedObj.AddTickFunctor(
                        delegate(HOCollected obj, float delta)
                        {
                            if (state == 0)
                            {
                                for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                {
                                    obj.AttachedObjects[i].ScaleOffset += speed[i] * delta;
                                    // Phases are judged on X alone and advance as soon as any one
                                    // object crosses its limit.
                                    if (obj.AttachedObjects[i].ScaleOffset.X > newScale[i].X)
                                    {
                                        obj.AttachedObjects[i].ScaleOffset = newScale[i];
                                        state = 1;
                                    }
                                }
                            }
                            else if (state == 1)
                            {
                                bool reached = false;
                                for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                {
                                    obj.AttachedObjects[i].ScaleOffset -= speed[i] * delta;
                                    if (obj.AttachedObjects[i].ScaleOffset.X < 0.0f)
                                    {
                                        obj.AttachedObjects[i].ScaleOffset = new Vec3(0.0f, 0.0f, 0.0f);
                                        reached = true;
                                    }
                                }
                                if (reached)
                                {
                                    state = 2;
                                    // The move happens while the objects are at zero scale.
                                    obj.SetPosition(pos);
                                }
                            }
                            else if (state == 2)
                            {
                                for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                {
                                    obj.AttachedObjects[i].ScaleOffset += speed[i] * delta;
                                    if (obj.AttachedObjects[i].ScaleOffset.X > newScale[i].X)
                                    {
                                        obj.AttachedObjects[i].ScaleOffset = newScale[i];
                                        state = 3;
                                    }
                                }
                            }
                            else if (state == 3)
                            {
                                bool reached = false;
                                for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                {
                                    obj.AttachedObjects[i].ScaleOffset -= speed[i] * delta;
                                    if (obj.AttachedObjects[i].ScaleOffset.X < oldScale[i].X)
                                    {
                                        obj.AttachedObjects[i].ScaleOffset = oldScale[i];
                                        reached = true;
                                    }
                                }
                                if (reached)
                                {
                                    state = 4;
                                    if (callFunc != null)
                                        callFunc();
                                }
                            }

                            // Reports false once the callback has run.
                            return (state != 4);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Drops a carried item; does nothing unless _bAttached is set. Clearing the flag stops
        /// OnTick from dragging the item, and unless Skip is running its position offset is zeroed
        /// so it sits back at its own map position. It then regrows from zero to 1.2 times its
        /// scale and shrinks back while the crane's hands open from _catchAngleLimit. Speed is 1.4
        /// times the original scale divided by ActivationTime, so growing 1.2 and shrinking 0.2
        /// take ActivationTime in total; with 2 s and scale 1 that is 0.7 per second.
        /// </summary>
        private void CancelAttaching()
        {
            if (_bAttached)
            {
                _bAttached = false;
                if (_currentTargetObject != null)
                {
                    if (!_notRestorePos)
                    {
                        _currentTargetObject.HOCollected.SetPositionOffset(new Vec3(0f, 0f, 0f));
                    }
                    if ((_currentTargetObject.HOCollected.AttachedObjects != null) &&
                        (_currentTargetObject.HOCollected.AttachedObjects.Length > 0))
                    {
                        Vec3[] oldScale = new Vec3[_currentTargetObject.HOCollected.AttachedObjects.Length];
                        Vec3[] newScale = new Vec3[_currentTargetObject.HOCollected.AttachedObjects.Length];
                        Vec3[] speed = new Vec3[_currentTargetObject.HOCollected.AttachedObjects.Length];
                        for (int i = 0; i < _currentTargetObject.HOCollected.AttachedObjects.Length; i++)
                        {
                            oldScale[i] = _currentTargetObject.HOCollected.AttachedObjects[i].ScaleOffset;
                            newScale[i] = new Vec3(oldScale[i].X + oldScale[i].X * 0.2f,
                                                oldScale[i].Y + oldScale[i].Y * 0.2f,
                                                oldScale[i].Z + oldScale[i].Z * 0.2f);
                            speed[i] = new Vec3((2 * newScale[i].X - oldScale[i].X) / ActivationTime,
                                                (2 * newScale[i].Y - oldScale[i].Y) / ActivationTime,
                                                (2 * newScale[i].Z - oldScale[i].Z) / ActivationTime);
                        }
                        if (!_notRestorePos)
                        {
                            // Only the first attached object is reset to zero; any others start
                            // from their current scale.
                            _currentTargetObject.HOCollected.AttachedObjects[0].ScaleOffset = new Vec3(0f, 0f, 0f);
                        }
                        int state = 0;
                        float currScale = 0f;
                        _currentTargetObject.HOCollected.AddTickFunctor(
                            delegate(HOCollected obj, float delta)
                            {
                                if (state == 0)
                                {
                                    for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                    {
                                        var aux = 1.0f;
                                        if (!_notRestorePos)
                                        {
                                            obj.AttachedObjects[i].ScaleOffset += speed[i] * delta;
                                            // aux is 1 at zero scale and falls as the item grows,
                                            // reaching 0 at the original size and -0.2 at the
                                            // peak, so the hands open in step and slightly past
                                            // open before they snap to identity.
                                            aux = 1.0f - obj.AttachedObjects[i].ScaleOffset.X / oldScale[i].X;
                                        }
                                        else
                                        {
                                            // With _notRestorePos the scale is not stepped;
                                            // currScale stays 0, so aux stays 1 and the hands keep
                                            // the full grip angle.
                                            aux = 1.0f - currScale / oldScale[i].X;
                                        }
                                        if (obj.AttachedObjects[i].ScaleOffset.X > newScale[i].X)
                                        {
                                            if (!_notRestorePos)
                                            {
                                                obj.AttachedObjects[i].ScaleOffset = newScale[i];
                                            }
                                            state = 1;
                                            _meshes["left"].RotationOffset = new Quat(0f, 0f, 0f, 1f);
                                            _meshes["right"].RotationOffset = new Quat(0f, 0f, 0f, 1f);
                                        }
                                        else
                                        {
                                            _meshes["left"].RotationOffset = new Angles(0f, -aux * _catchAngleLimit, 0f).ToQuat();
                                            _meshes["right"].RotationOffset = new Angles(0f, aux * _catchAngleLimit, 0f).ToQuat();
                                        }
                                    }
                                }
                                else if (state == 1)
                                {
                                    for (int i = 0; i < obj.AttachedObjects.Length; i++)
                                    {
                                        if (!_notRestorePos)
                                        {
                                            obj.AttachedObjects[i].ScaleOffset -= speed[i] * delta;
                                        }
                                        if (obj.AttachedObjects[i].ScaleOffset.X < oldScale[i].X)
                                        {
                                            if (!_notRestorePos)
                                            {
                                                obj.AttachedObjects[i].ScaleOffset = oldScale[i];
                                            }
                                            state = 2;
                                        }
                                    }
                                }
                                // Reports false once an object has shrunk back to its original
                                // scale.
                                return (state != 2);
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Finishes the current step without flying. The next enabled item that has a drop target
        /// is moved into place by AnimateAppearing, and then ChangeState and CancelAttaching run as
        /// if it had been dropped there. cnt counts the items still to place from this call on: 1
        /// or 3 (Status 3) minus level. _notRestorePos stays true until the last callback clears
        /// it.
        /// </summary>
        public void Skip(int level)
        {
            if (Status > 0 && Status < 4)
            {
                string[] keys = { "l6_kometa_0", "l6_sphere02_0", "l6_almaz01_0", "l6_almaz02_0", "l6_almaz03_0" };

                CallFunction clb = null;
                TargetObject trgObj = null;
                int cnt = (Status == 3 ? 3 : 1) - level;
                _notRestorePos = true;
                // keys[Status - 1 + level] picks the current step's item. At Status 3, level 0 to
                // 2 walks the three diamonds. Items already disabled are skipped by raising level
                // and are taken off cnt too, so the recursion never indexes past the last diamond.
                while (_targetObjects.TryGetValue(keys[Status - 1 + level], out trgObj))
                {
                    if (trgObj.HOCollected.Enabled)
                    {
                        if (trgObj.TargetHOCollectedPoses.Count > 0)
                        {
                            // The item goes to its first drop target; for a diamond that is the
                            // first pedestal still listed, since ChangeState removes filled ones.
                            AnimateAppearing(trgObj.HOCollected, trgObj.TargetPosition,
                                clb = new CallFunction(
                                    delegate
                                        {
                                            ChangeState(trgObj.HOCollected, trgObj.TargetHOCollected);
                                            CancelAttaching();
                                            // The next diamond is taken only after this one's
                                            // animation ends, so the placements play one after
                                            // another.
                                            if (--cnt > 0)
                                                Skip(++level);
                                            else
                                                _notRestorePos = false;
                                        }
                                )
                            );
                        }
                        break;
                    }
                    --cnt;
                    if (++level >= 3)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in Ready. With doAttach and empty hands it records the current height to climb
        /// back to and starts the descent toward what GetZLimit finds; it still returns false.
        /// Without doAttach it tries a release: if a drop spot is near, the item flies straight to
        /// it over ActivationTime and ChangeState runs on arrival; otherwise the item is dropped
        /// through CancelAttaching. Returns true only for a successful release, and the crane
        /// itself stays Ready.
        /// </summary>
        public bool TryAttach(bool doAttach)
        {
            if (_state == KranVertoletState.Ready)
            {
                if (Help != null) Help.HideHelp();
                if (doAttach)
                {
                    if (!_bAttached)
                    {
                        _state = KranVertoletState.Attaching;

                        _attachHeightLimits[0] = _currentOffset.Z;
                        _attachHeightLimits[1] = GetZLimit(out _currentTargetObject);
                    }
                }
                else
                {
                    HOCollected foundTrg = null;
                    Vec3 foundPos;
                    if (FindTargetForAttach(out foundTrg, out foundPos))
                    {
                        _bIsAboveTarget = true;
                        // Clearing _bAttached first keeps OnTick from pulling the item back to the
                        // crane while it flies.
                        _bAttached = false;

                        Vec3 oldPos = _currentTargetObject.HOCollected.GetPosition();
                        Vec3 dir = foundPos - oldPos;
                        float len = dir.Normalize();
                        float currLen = 0f;
                        // Straight-line flight: a length of 4 over an ActivationTime of 2 gives 2
                        // units per second, and the last tick lands exactly on foundPos.
                        float speed = len / ActivationTime;
                        _currentTargetObject.HOCollected.AddTickFunctor(
                            (HOCollected obj, float delta) =>
                            {
                                currLen += speed * delta;
                                if (currLen < len)
                                {
                                    obj.SetPosition(oldPos + dir * currLen);
                                    return true;
                                }
                                else
                                {
                                    obj.SetPosition(foundPos);
                                    ChangeState(obj, foundTrg);
                                    return false;
                                }
                            }
                        );

                        return true;
                    }
                    else
                        CancelAttaching();
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the drop target closest in X and Y to the carried item, among those within 4.5
        /// units (discover radius plus 2) and lower than the item. The item's name must still be a
        /// key of _targetObjects. Returns false with a zero position when nothing is carried or
        /// nothing qualifies.
        /// </summary>
        private bool FindTargetForAttach(out HOCollected fTrg, out Vec3 fPos)
        {
            fTrg = null;
            fPos = new Vec3(0f, 0f, 0f);
            if (_bAttached && _currentTargetObject != null)
            {
                TargetObject to = null;
                float disc = _discoverRadius + 2f;
                if (_targetObjects.TryGetValue(_currentTargetObject.Name, out to))
                {
                    Vec3 trgPos = _currentTargetObject.HOCollected.GetPosition();
                    // Starting the best distance at 4.5² + 0.1 = 20.35 lets any target inside the
                    // radius (below 20.25) win the first comparison.
                    float len = disc * disc + 0.1f;
                    // Fallback just below the item; it is only returned when no target was chosen,
                    // and the result is then false.
                    Vec3 trgPosAlt = _currentTargetObject.HOCollected.GetPosition() - new Vec3(0f, 0f, 0.01f);
                    HOCollected trag = null;
                    foreach (HOCollected i in _currentTargetObject.TargetHOCollectedPoses.Keys)
                    {
                        Vec3 testPos = _currentTargetObject.TargetHOCollectedPoses[i];
                        float testLen = (testPos.ToVec2() - trgPos.ToVec2()).LengthSqr();
                        if (testLen < disc * disc && testPos.Z < trgPos.Z)
                        {
                            if (len > testLen)
                            {
                                trgPosAlt = _currentTargetObject.TargetHOCollectedPoses[i];
                                len = testLen;
                                trag = i;
                            }
                        }
                    }
                    fTrg = trag;
                    fPos = trgPosAlt;
                }
            }
            return (fTrg != null);
        }

        /// <summary>
        /// Applies the outcome of placing obj on trg, chosen by obj's name; names without an entry
        /// in _targetObjects do nothing. The comet step switches smoke particles, disables both
        /// objects and the crane and moves the crane's Status to 2. The egg step hides obj and
        /// moves the crane to 3. A diamond step leaves the crane at 3 and removes trg from all
        /// three diamonds' targets, so no second diamond lands on the same pedestal.
        /// </summary>
        public void ChangeState(HOCollected obj, HOCollected trg)
        {
            TargetObject to = null;
            if (_targetObjects.TryGetValue(obj.Name, out to))
            {
                if (string.Compare(obj.Name, "l6_kometa_0", true) == 0)
                {
                    // The particles switched belong to the comet entry's first drop target, not to
                    // trg.
                    foreach (MapObjectAttachedObject aItem in to.TargetHOCollected.AttachedObjects)
                    {
                        MapObjectAttachedParticle p = aItem as MapObjectAttachedParticle;
                        if (p == null)
                            continue;
                        if (string.Compare(p.ParticleName, "smokeVulcan", true) == 0)
                        {
                            p.Visible = false;
                        }
                        else if (string.Compare(p.ParticleName, "smokeVulcanOff", true) == 0)
                        {
                            p.Visible = true;
                        }
                    }
                    trg.Status = 1;
                    trg.OnClick();
                    trg.Enabled = false;
                    this.Enabled = false;
                    this.Status = 2;
                    obj.Enabled = false;
                }
                else if (string.Compare(obj.Name, "l6_sphere02_0", true) == 0)
                {
                    obj.Status = 2;
                    obj.Visible = false;
                    obj.OnClick();
                    trg.Status = 4;
                    trg.OnClick();
                    trg.Enabled = false;
                    this.Status = 3;
                    this.Enabled = false;
                    obj.Enabled = false;
                }
                else if (string.Compare(obj.Name, "l6_almaz01_0", true) == 0 ||
                    string.Compare(obj.Name, "l6_almaz02_0", true) == 0 ||
                    string.Compare(obj.Name, "l6_almaz03_0", true) == 0)
                {
                    obj.Status = 2;
                    obj.OnClick();
                    trg.Status = 1;
                    if (_targetObjects.ContainsKey("l6_almaz01_0"))
                    {
                        _targetObjects["l6_almaz01_0"].TargetHOCollectedPoses.Remove(trg);
                    }
                    if (_targetObjects.ContainsKey("l6_almaz02_0"))
                    {
                        _targetObjects["l6_almaz02_0"].TargetHOCollectedPoses.Remove(trg);
                    }
                    if (_targetObjects.ContainsKey("l6_almaz03_0"))
                    {
                        _targetObjects["l6_almaz03_0"].TargetHOCollectedPoses.Remove(trg);
                    }
                    obj.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Steps the crane one way, only in Ready. In any state it returns the scene node of the
        /// item under or held by the crane, or null, so the caller can highlight it.
        /// </summary>
        public SceneNode Move(KranVertoletMove moveType, float delta)
        {
            if (_state == KranVertoletState.Ready)
            {
                if (Help != null) Help.HideHelp();
                // o is below 1 inside an ellipse centred on (25, 20) with half-axes 30 in X and 15
                // in Y: offset (25, 20) gives o = 0, while (-6, 20) gives 31²/30² ≈ 1.07, outside.
                Vec2 mid = new Vec2(25f, 20f);
                float a = 30f;
                float b = 15f;
                float heightDir = 0f;
                float moveIncrement = _moveSpeed * delta;
                Vec2 fromMid = _currentOffset.ToVec2() - mid;
                float o = (fromMid.X * fromMid.X) / (a * a) + (fromMid.Y * fromMid.Y) / (b * b);

                // Inside the ellipse a step toward the centre climbs and a step away sinks, except
                // Up, which always climbs; outside it Up keeps the height and the other moves
                // sink.
                if (moveType == KranVertoletMove.Right)
                {
                    _currentOffset.X += moveIncrement;
                    if (_currentOffset.X > 52f)
                    {
                        _currentOffset.X = 52f;
                    }
                    if (o < 1f)
                        heightDir = fromMid.X < 0f ? 1 : -1;
                    else
                        heightDir = -1f;
                }
                else if (moveType == KranVertoletMove.Left)
                {
                    _currentOffset.X -= moveIncrement;
                    if (_currentOffset.X < -6f)
                    {
                        _currentOffset.X = -6f;
                    }
                    if (o < 1f)
                        heightDir = fromMid.X < 0f ? -1 : 1;
                    else
                        heightDir = -1f;
                }
                else if (moveType == KranVertoletMove.Up)
                {
                    _currentOffset.Y += moveIncrement;
                    if (_currentOffset.Y > 22f)
                    {
                        _currentOffset.Y = 22f;
                    }
                    if (o < 1f)
                        heightDir = 1f;
                }
                else if (moveType == KranVertoletMove.Down)
                {
                    _currentOffset.Y -= moveIncrement;
                    if (_currentOffset.Y < -18f)
                    {
                        _currentOffset.Y = -18f;
                    }
                    if (o < 1f)
                        heightDir = fromMid.Y > 0f ? 1 : -1;
                    else
                        heightDir = -1f;
                }

                // Height changes at 2 times the step on Status 1 and 1.2 times otherwise: speed 8
                // and delta 0.1 give a step of 0.8 and a climb of 1.6 at Status 1.
                _currentOffset.Z = _currentHeight + heightDir * (Status == 1 ? 2.0f : 1.2f) * moveIncrement;
                // Each limit is checked only in its own direction of travel, so a move that keeps
                // the height does not pull Z back into the band of _activeHeight to 25 above it.
                if (_currentOffset.Z < _activeHeight && heightDir < 0f)
                {
                    _currentOffset.Z = _activeHeight;
                }
                else if (_currentOffset.Z > _activeHeight + 25f && heightDir > 0f)
                {
                    _currentOffset.Z = _activeHeight + 25f;
                }
                _currentHeight = _currentOffset.Z;

                SetPositionOffset(_currentOffset);

                UpdatePointer();

                // While the hands are empty, the item in range becomes _currentTargetObject, and
                // the attach offsets are refreshed for TryAttach.
                if (!_bAttached)
                {
                    GetZLimit(out _currentTargetObject);
                }

                // The exhaust particle doubles as a hint: shown over a grabbable item, or while
                // carrying, over a reachable drop spot.
                if (_attachedParticle != null)
                {
                    if (!_bAttached)
                    {
                        _attachedParticle.Visible = (_currentTargetObject != null);
                    }
                    else if (_currentTargetObject != null)
                    {
                        HOCollected fTrg = null;
                        Vec3 fPos;
                        _attachedParticle.Visible = FindTargetForAttach(out fTrg, out fPos);
                    }
                }
            }
            return (_currentTargetObject != null ? _currentTargetObject.SceneNode : null);
        }

        /// <summary>
        /// Finds the current step's enabled item whose X and Y lie within ±_discoverRadius of the
        /// crane (a 5 by 5 square) and sets up the Attaching descent toward it. Returns that item's
        /// lift height, or 0.8 below the current Z when nothing matches. At Status 3 cnt runs 2, 1,
        /// 0, so the diamonds are tried 03, 02, 01 and the first one in range wins.
        /// </summary>
        protected float GetZLimit(out TargetObject nodeToHighlight)
        {
            nodeToHighlight = null;
            TargetObject to = null;

            int cnt = 1;
            if (Status == 1)
                _targetObjects.TryGetValue("l6_kometa_0", out to);
            if (Status == 2)
                _targetObjects.TryGetValue("l6_sphere02_0", out to);
            if (Status == 3)
            {
                cnt = 3;
            }
            while (cnt-- > 0)
            {
                if (Status == 3)
                {
                    _targetObjects.TryGetValue(string.Format("l6_almaz0{0}_0", cnt + 1), out to);
                }
                if (to != null)
                {
                    if (to.HOCollected.Enabled)
                    {
                        Vec3 objPos = to.HOCollected.GetPosition();
                        Vec3 vertoletPos = GetPosition();
                        if (objPos.X + _discoverRadius >= vertoletPos.X &&
                            objPos.X - _discoverRadius <= vertoletPos.X &&
                            objPos.Y + _discoverRadius >= vertoletPos.Y &&
                            objPos.Y - _discoverRadius <= vertoletPos.Y)
                        {
                            nodeToHighlight = to;
                            // The crane stops 1.2 above the top of the item's bounds for diamonds
                            // and 0.2 above it for the others.
                            objPos.Z = to.HOCollected.GetBounds().Maximum.Z + (Status == 3 ? 1.2f : 0.2f);
                            _attachPositionOffsets[0] = _currentOffset;
                            // Slot 1 is the item point minus (vertoletPos - _currentOffset), the
                            // same frame _currentOffset is kept in.
                            _attachPositionOffsets[1] = objPos - (vertoletPos - _currentOffset);
                            _attachPositionOffsets[2] = _attachPositionOffsets[1] - _attachPositionOffsets[0];
                            _attachTimeCurr = 0f;

                            if (Status == 1 || Status == 2 || Status == 3)
                            {
                                return objPos.Z;
                            }
                        }
                        else
                        {
                            // An enabled item out of range makes the next attach end at once: the
                            // timer is full and there is no movement.
                            _attachTimeCurr = _attachTime;
                            _attachPositionOffsets[0] = _currentOffset;
                            _attachPositionOffsets[1] = _currentOffset;
                        }
                    }
                }
            }
            // Nothing was found in range, so the returned height is 0.8 below the current one.
            return _currentOffset.Z - 0.8f;
        }

        #endregion
    }
}
