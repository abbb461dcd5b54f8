/*
 * Implements a clickable scene object whose behaviour runs from its timer tick. After creation it
 * points each attached mesh's scene node UserData at itself, records its transform and starts any
 * stored animation looping. OnTick runs registered tick functors, advances the active animation
 * states, restores the saved transform when the object drops below a height limit and moves it
 * along an assigned curve. It also plays the transitions set up by FlyToInvertory, ObjectCollected
 * and ObjectShow, which share the posFrom, posTo and flyDelta fields. OnSave and OnLoad keep each
 * aliased attachment's visibility, which OnAttach applies when that attachment is attached again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using System.ComponentModel;

using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Utils;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.SoundSystem;

using GameCommon;

namespace GameEntities
{
	public class HOCollected : Dynamic    
    {
        /// <summary>
        /// Uniform mesh scale used by DoHelp and DoHelpRev; 1 is the resting size, and both write
        /// it into every attached mesh's ScaleOffset.
        /// </summary>
        private float helpSize = 1;

        public HOCollectedType Type { get { return _type; } }

        private HOCollectedType _type = null;

        /// <summary>
        /// Each attachment's position offset as it was before SetPositionOffset changed it; stays
        /// null until the first SetPositionOffset call.
        /// </summary>
        protected Dictionary<MapObjectAttachedObject, Vec3> _baseOffsetPositions = null;

        #region Physics

        /// <summary>
        /// For each attached mesh that had a physics body when attached, holds the body and the
        /// Static flag it had then; RestorePositions in Full mode writes that flag back.
        /// </summary>
        protected Dictionary<MapObjectAttachedObject, PhysicsData> _physicsData = new Dictionary<MapObjectAttachedObject, PhysicsData>();

        public class PhysicsData
        {
            public Body Body
            {
                get { return _body; }
                set { _body = value; }
            }

            public bool Static
            {
                get { return _static; }
                set { _static = value; }
            }

            Body _body = null;
            bool _static = false;
        }

        #endregion Physics

        #region Attached Object State Save File

        /// <summary>
        /// Saved state per attachment alias, with keys compared ignoring case. OnLoad fills it from
        /// the saved blocks, OnAttach reads it when an attachment with that alias arrives, and
        /// OnSave rebuilds it from the attachments present at save time.
        /// </summary>
        protected Dictionary<string, AttachedObjectSaveStateData> _savedAttachedObjectsStates = new Dictionary<string, AttachedObjectSaveStateData>(StringComparer.OrdinalIgnoreCase);

		#endregion Attached Object State Save File

        #region Tick Functor

        /// <summary>
        /// Callbacks that OnTick calls every tick with this object and TickDelta; one that returns
        /// false is removed after that tick.
        /// </summary>
        private List<TickFunctor> _tickFunctors = new List<TickFunctor>();

        /// <summary>
        /// Returns the new functor's index in the list, or -1 for null, and calls AddTimer so that
        /// OnTick runs. The index is a list position, so once an earlier entry is removed, here or
        /// by OnTick, later functors sit one place lower.
        /// </summary>
        public int AddTickFunctor(TickFunctor functor)
		{
			if (functor != null)
			{
				AddTimer();
				_tickFunctors.Add(functor);

                return _tickFunctors.Count - 1;
			}

            return -1;
		}

        public void RemoveTickFunctor(int index)
        {
            // Indexes outside the list are ignored.
            if (index >= 0 && index < _tickFunctors.Count)
            {
                _tickFunctors.RemoveAt(index);
            }
        }

        #endregion Tick Functor

        #region Archive properties

        [DefaultValue(false)]
        [Category("zExtra")]
        public bool DisableGlow
        {
            get { return disableGlow; }
            set { disableGlow = value; }
        }
        [FieldSerialize]
        [DefaultValue(false)]
        protected bool disableGlow = false;


        [Category("zExtra")]
        [DefaultValue(CursorTypes.Standart)]
        public CursorTypes СursorType
        {
            get { return cursorType; }
            set { cursorType = value; }
        }
        [FieldSerialize]
        [DefaultValue(CursorTypes.Standart)]
        protected CursorTypes cursorType = CursorTypes.Standart;


        [EditorBrowsable( EditorBrowsableState.Always )]
        [DefaultValue( 0 )]
        [Category( "zExtra" )]
        [Description( "Статус объекта, для использования в скриптах." )]
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
        [FieldSerialize]
        [DefaultValue(0)]
        protected int status = 0;


        [DefaultValue(0)]
        [FieldSerialize]
        protected int helpIndex = 0;
        [Description("Чем выше индекс - тем выше приоритет хэлпа, -1 - не выводить.")]
        [DefaultValue(0)]
        public int HelpIndex
        {
            get { return helpIndex; }
            set { helpIndex = value; }
        }


        /// <summary>
        /// Name of the animation OnPostCreate starts looping when the object is created;
        /// SetAnimation does not write it, so it keeps whatever value was set through this
        /// property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(null)]
        [Description("Текущая анимация.")]
        [Category("zExtra")]
        public string CurrentAnimation
        {
            get { return currentAnimation; }
            set { currentAnimation = value; }
        }
        [FieldSerialize]
        [DefaultValue(null)]
        protected string currentAnimation;


        /// <summary>
        /// States enabled by the last SetAnimation call. OnTick advances each by TickDelta and
        /// clears the list once a non-looping one has ended.
        /// </summary>
        protected ICollection<MeshObject.AnimationState> currentAnimationState = new List<MeshObject.AnimationState>();

        /// <summary>
        /// Advanced only by OnTick, and only while animation is allowed and some state is tracked;
        /// starting a new animation does not reset it.
        /// </summary>
        [DefaultValue(0f)]
        protected float animTime = 0f;
        [DefaultValue(0f)]
        public float AnimTime
        {
            get { return animTime; }
            set { animTime = value; }
        }


        /// <summary>
        /// When set, OnClick hides this help before raising Click.
        /// </summary>
        HOHelp _help = null;
        public HOHelp Help
        {
            get { return _help; }
            set { _help = value; }
        }


        // sound click
        [DefaultValue("HO/Sounds/main_item_right_click.ogg")]
        [FieldSerialize]
        private string soundClick = "HO/Sounds/main_item_right_click.ogg";
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Editor(typeof(EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue("HO/Sounds/main_item_right_click.ogg")]
        [Category("zExtra")]
        [Description("Звук при клике по объекту.")]
        public string SoundClick
        {
            get { return soundClick; }
            set { soundClick = value; }
        }

        #endregion Archive properties

        // animation
        public bool SetAnimation(string a_aniName)
        {
            // Plays the named animation looping from time 0 on every attached mesh that has it.
            return SetAnimation( a_aniName, true, 0 );
        }
        public bool SetAnimation(string a_aniName, bool a_loop)
        {
            return SetAnimation(a_aniName, a_loop, 0);
        }
        /// <summary>
        /// Walks every attached mesh's animation states, enabling those whose name equals a_aniName
        /// exactly, with the given loop flag and start time, and disabling every other state.
        /// Returns true if any state matched. With no match every state ends disabled and the
        /// tracked list stays empty, so OnTick has nothing to advance.
        /// </summary>
        public bool SetAnimation(string a_aniName, bool a_loop, float a_timePos)
        {
            bool set = false;

            // Cleared first so OnTick only advances the states chosen by this call.
            this.currentAnimationState.Clear();

            foreach (MapObjectAttachedObject o in base.AttachedObjects)
            {
                MapObjectAttachedMesh mesh = o as MapObjectAttachedMesh;
                if (mesh != null)
                {
                    MeshObject meshObject = mesh.MeshObject;
                    if (meshObject != null)
                    {
                        if (meshObject.AnimationStates != null)
                        {
                            foreach (MeshObject.AnimationState state in meshObject.AnimationStates)
                            {
                                if (state.Name == a_aniName)
                                {
                                    state.Enable = true;
                                    set = true;
                                    state.Loop = a_loop;
                                    state.TimePosition = a_timePos;
                                    this.currentAnimationState.Add(state);
                                }
                                else
                                    state.Enable = false;
                            }
                        }
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Same as the overload above, but only meshes whose Alias equals a_meshName exactly are
        /// touched. States on other meshes keep their Enable flags, yet the tracked list is still
        /// cleared, so OnTick stops advancing them while they stay enabled.
        /// </summary>
        public bool SetAnimation(string a_meshName, string a_aniName, bool a_loop, float a_timePos)
        {
            bool set = false;

            this.currentAnimationState.Clear();

            foreach (MapObjectAttachedObject o in base.AttachedObjects)
            {
                MapObjectAttachedMesh mesh = o as MapObjectAttachedMesh;
                if (mesh != null && mesh.Alias == a_meshName)
                {
                    MeshObject meshObject = mesh.MeshObject;
                    if (meshObject != null)
                    {
                        if (meshObject.AnimationStates != null)
                        {
                            foreach (MeshObject.AnimationState state in meshObject.AnimationStates)
                            {
                                if (state.Name == a_aniName)
                                {
                                    state.Enable = true;
                                    set = true;
                                    state.Loop = a_loop;
                                    state.TimePosition = a_timePos;
                                    this.currentAnimationState.Add(state);
                                }
                                else
                                    state.Enable = false;
                            }
                        }
                    }
                }
            }
            return set;
        }

        #region on move

        [Category("Track")]
        [Description("Траектория.")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public MapCurve MapCurve
        {
            get { return mapCurve; }
            set
            {
                // The relationship moves from the old curve to the new one, so the object is only
                // linked to the curve it follows; setting null just drops the old link.
                if (mapCurve != null)
                    base.RemoveRelationship(mapCurve);

                mapCurve = value;

                if (mapCurve != null)
                    base.AddRelationship(mapCurve);
            }
        }
        [FieldSerialize]
        [DefaultValue(null)]
        protected MapCurve mapCurve;


        /// <summary>
        /// OnTick moves the object along mapCurve only while this is not None. The curve movers set
        /// it back to None when a one-time or Reset run ends, and swap PingPong with
        /// PingPongReverse at each end.
        /// </summary>
        [Category("Track")]
		[DefaultValue( MoveTypes.None )]
        [EditorBrowsable( EditorBrowsableState.Always )]
        [Description("Ездить по траектории.")]
        public MoveTypes MoveOnPath
        {
            get { return moveOnPath; }
            set { moveOnPath = value; }
        }
        [FieldSerialize]
        [DefaultValue(MoveTypes.None)]
        protected MoveTypes moveOnPath = MoveTypes.None;


        /// <summary>
        /// None leaves the rotation alone. ByCurve copies the curve's rotation and ToForvard faces
        /// the direction of travel; the curve movers apply both each tick.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Track")]
        [Description("Направление при движении по траектории.")]
        [DefaultValue(RotateTypes.None)]
        public RotateTypes RotateOnPath
        {
            get { return rotateOnPath; }
            set { rotateOnPath = value; }
        }
        [DefaultValue(RotateTypes.None)]
        [FieldSerialize]
        protected RotateTypes rotateOnPath = RotateTypes.None;


        /// <summary>
        /// ByRotation makes the curve movers copy the yaw, pitch and roll of the curve's rotation
        /// into the X, Y and Z scale.
        /// </summary>
        [Category("Track")]
        [Description("Масштабирование при движении по траектории.")]
        [DefaultValue(ScaleTypes.None)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public ScaleTypes ScaleOnPath
        {
            get { return scaleOnPath; }
            set { scaleOnPath = value; }
        }
        [DefaultValue(ScaleTypes.None)]
        [FieldSerialize]
        protected ScaleTypes scaleOnPath = ScaleTypes.None;


        /// <summary>
        /// Current time along the curve for MoveOnCurveByTime; the end handling folds it back into
        /// the range from 0 to the curve's maximum time.
        /// </summary>
        [Browsable(false)]
        public float MoveTime
        {
            get { return moveTime; }
            set { moveTime = value; }
        }
        public float moveTime = 0;
        /// <summary>
        /// Position along the curve as a fraction from 0 to 1, used by MoveOnCurveByCoefficient.
        /// </summary>
        public float moveCoefficient = 0;


        /// <summary>
        /// Curve length measured by CalculateCurveLenghtByTime or
        /// CalculateCurveLenghtByCoefficient. While it is 0 and curveSpeed is not,
        /// MoveOnCurveByTime measures the curve before moving.
        /// </summary>
        public float curveLenght = 0;

        /// <summary>
        /// When nonzero, CalculateCurveLenghtByTime rewrites the curve's point times so the path is
        /// covered at this distance per unit of curve time; a failed calculation resets it to 0.
        /// </summary>
        [DefaultValue(0f)]
        [FieldSerialize]
        private float curveSpeed = 0;
        [Category("Track")]
        [Description("Скорость движения по траектории (для движения с постоянной скоростью).")]
        [DefaultValue(0f)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public float СurveSpeed
        {
            get { return curveSpeed; }
            set { curveSpeed = value; }
        }

        #endregion on move

        #region on click

        /// <summary>
        /// Values stored and returned by SetHorizontalValue, SetVerticalValue and the matching
        /// getters.
        /// </summary>
        [FieldSerialize]
        protected float horizontalValue = 0;
        [DefaultValue(0f)]
        [Category("zExtra")]
        public float HorizontalValue
        {
            get { return horizontalValue; }
            set { horizontalValue = value; }
        }

        [FieldSerialize]
        protected float verticalValue = 0;
        [DefaultValue(0f)]
        [Category("zExtra")]
        public float VerticalValue
        {
            get { return verticalValue; }
            set { verticalValue = value; }
        }

        #endregion on click

        // Ray Editor Picking by Mesh
        List<Vec3> tempVertices = new List<Vec3>();
        /// <summary>
        /// Buffers reused by OnGetEditorSelectionByRay1, refilled with each tested mesh's vertices
        /// and triangle indices.
        /// </summary>
        List<int> tempIndices = new List<int>();

        [FieldSerialize]
        [DefaultValue(false)]
        private bool enabled = false;
        [DefaultValue(false)]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Set by FlyToInvertory and ObjectCollected and cleared by ObjectShow, which set or clear
        /// enabled the opposite way. OnTick runs the collect transition while this is true and no
        /// flight is active.
        /// </summary>
        [FieldSerialize]
        [DefaultValue(false)]
        private bool collected = false;
        [DefaultValue(false)]
        public bool Collected
        {
            get { return collected; }
            set { collected = value; }
        }

        /// <summary>
        /// While true, OnTick advances neither the animation states nor animTime;
        /// EnableAnimation(false) sets it and EnableAnimation(true) clears it.
        /// </summary>
        private bool _noAnimation = false;
        public bool NoAnimation
        {
            get { return _noAnimation; }
            set { _noAnimation = value; }
        }
        public void EnableAnimation(bool a_set)
        {
            _noAnimation = !a_set;
        }

        #region States

        /// <summary>
        /// Transform recorded by SavePositions and put back by RestorePositions; the rotation
        /// starts as the identity quaternion.
        /// </summary>
        protected Vec3 _savedPosition = new Vec3(0, 0, 0);
        protected Vec3 _savedScale = new Vec3(0, 0, 0);
        protected Quat _savedRotation = new Quat(0, 0, 0, 1);

        #endregion States

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            foreach (MapObjectAttachedObject ao in AttachedObjects)
            {
                MapObjectAttachedMesh aom = ao as MapObjectAttachedMesh;
                if (aom != null)
                {
                    aom.SceneNode.UserData = this;
                }
            }

            // Records the starting transform as the target of a later RestorePositions.
            SavePositions();

            //start anim
            if (this.currentAnimation != null)
            {
                // The stored animation starts looping at a random time position, which staggers
                // objects that share the same animation.
                this.SetAnimation(this.currentAnimation, true, World.Instance.Random.NextFloat() * 10);
            }
            // Animation, path movement, fall restore and tick functors all run from OnTick.
            AddTimer();
        }

        #region Events

		public delegate void ClickDelegate(Dynamic entity);
        [LogicSystemBrowsable (true)]
        public event ClickDelegate Click;
        /// <summary>
        /// Plays the click sound, which is skipped when its name is empty, hides any attached help,
        /// then raises Click.
        /// </summary>
        public virtual void OnClick()
        {
            PlaySound(this.soundClick);

            if (Help != null)
            {
                Help.HideHelp();
            }
                     
            if (Click != null)
                Click(this);
        }

		public delegate void DoActionDelegate(Dynamic entity);
        [LogicSystemBrowsable (true)]
        public event DoActionDelegate DoAction;
        /// <summary>
        /// Only raises DoAction; doOnHitBullet, doHit, animFinished, trackFinished and
        /// ProgressTrack likewise just raise their events when there is a subscriber.
        /// </summary>
        public virtual void doAction()
        {
            if (DoAction != null)
                DoAction(this);
        }

		public delegate void DoOnHitBulletDelegate(Dynamic entity, Vec3 a_pos);
        [LogicSystemBrowsable (true)]
        public event DoOnHitBulletDelegate DoOnHitBullet;
        public virtual void doOnHitBullet(Vec3 a_pos)
        {
            if (DoOnHitBullet != null)
                DoOnHitBullet(this, a_pos);
        }

		public delegate void DoHitDelegate(Dynamic entity, Shape a_shape);
        [LogicSystemBrowsable (true)]
        public event DoHitDelegate DoHit;
        public virtual void doHit(Shape a_shape)
        {
            if (DoHit != null)
                DoHit(this, a_shape);
        }


		public delegate void AnimFinishedDelegate(Dynamic entity);
        [LogicSystemBrowsable (true)]
        public event AnimFinishedDelegate AnimFinished;
        /// <summary>
        /// Called by OnTick once, after a tracked non-looping animation has ended and the tracked
        /// states are cleared.
        /// </summary>
        public virtual void animFinished()
        {
            if (AnimFinished != null)
                AnimFinished(this);
        }


		public delegate void TrackFinishedDelegate(Dynamic entity);
        [LogicSystemBrowsable (true)]
        public event TrackFinishedDelegate TrackFinished;
        /// <summary>
        /// Called by the curve movers at each end of the path: when a one-time run stops, at each
        /// wrap of a cycled run and at each turn of a ping-pong run. MoveOnCurveByTime also calls
        /// it for Reset; MoveOnCurveByCoefficient does not.
        /// </summary>
        public virtual void trackFinished()
        {
            if (TrackFinished != null)
                TrackFinished(this);
        }


		public delegate void TrackProgressDelegate(Dynamic entity, float progressTime);
        [LogicSystemBrowsable (true)]
        public event TrackProgressDelegate TrackProgress;
        /// <summary>
        /// MoveOnCurveByTime calls it every tick with moveTime after the end handling has adjusted
        /// it, before the new position is applied.
        /// </summary>
        public virtual void ProgressTrack(float time)
        {
            if (TrackProgress != null)
                TrackProgress(this, time);
        }


        public virtual float SetHorizontalValue(float a_value)
        {
            horizontalValue = a_value;
            return horizontalValue;
        }
        public virtual float SetVerticalValue(float a_value)
        {
            verticalValue = a_value;
            return verticalValue;
        }

        #endregion Events




        #region Magnetiс

        [FieldSerialize]
        [DefaultValue(false)]
        protected bool isMagneted = false;
        [DefaultValue(false)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public bool IsMagnetic
        {
            get { return isMagneted; }
            set { isMagneted = value; }
        }

        #endregion Magnetiс

        #region Restore Position

        [FieldSerialize]
        [DefaultValue(RestorePosition.No)]
        protected RestorePosition restorePosition = RestorePosition.No;
        [DefaultValue(RestorePosition.No)]
        [Description("Как восстанавливать объект при падении ниже отметки заданной в RestorPostionLimit.")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public RestorePosition RestorePosition
        {
            get { return restorePosition; }
            set 
            {
                // Choosing any mode other than No records the current transform first, so a later
                // restore returns the object to where it stood when the mode was chosen.
                if ( value != RestorePosition.No )
                {
                    SavePositions();
                }


                restorePosition = value; 
            }
        }

        /// <summary>
        /// DoRestorPostionDefault reports a fall when Position.Z is below this value: with -20, a Z
        /// of -20.5 triggers a restore and a Z of exactly -20 does not.
        /// </summary>
        [FieldSerialize]
        [DefaultValue(-20f)]
        protected float restorPostionLimit = -20f;
        [DefaultValue(-20f)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public float RestorPostionLimit
        {
            get { return restorPostionLimit; }
            set { restorPostionLimit = value; }
        }


        #endregion Restore Position

        #region Public interface

        /// <summary>
        /// Returns the first attached mesh whose Alias matches ignoring case, or null when none
        /// does.
        /// </summary>
        [LogicSystemBrowsable(true)]
        public virtual MapObjectAttachedMesh GetAttachedMeshByAlias(string alias)
        {
            foreach (MapObjectAttachedObject ao in this.AttachedObjects)
            {
                MapObjectAttachedMesh mesh = ao as MapObjectAttachedMesh;
                if (mesh != null && String.Compare(mesh.Alias, alias, true) == 0)
                {
                    return mesh;
                }
            }
            return null;
        }

        public virtual void Fire()
        {
        }

        public virtual float GetHorizontalValue()
        {
            return horizontalValue;
        }

        public virtual float GetVerticalValue()
        {
            return verticalValue;
        }

        [LogicSystemBrowsable(true)]
        public void FastDestroyParticleSystems()
        {
            // Detaching changes the attached-object collection, which cannot keep being
            // enumerated, so each particle found ends the pass and a new pass starts. The loop
            // stops after a pass that finds no particle. Each particle and its scene node are
            // hidden before being detached.
            for (; ; )
            {
                bool detached = false;
                foreach (MapObjectAttachedObject ao in this.AttachedObjects)
                {
                    MapObjectAttachedParticle particle = ao as MapObjectAttachedParticle;
                    if (particle != null)
                    {
                        particle.Visible = false;
                        particle.SceneNode.Visible = false;
                        Detach(particle);

                        detached = true;
                        break;
                    }
                }
                if (!detached)
                    break;
            }
        }

        public void PlaySound(string a_soundName)
        {
            // Nothing plays for a null or empty name or when SoundCreate returns null. The sound
            // goes to the default channel group, and the returned channel is not kept, so it
            // cannot be stopped from here.
            if (!string.IsNullOrEmpty(a_soundName))
            {
                Sound sound = SoundWorld.Instance.SoundCreate(a_soundName, default(SoundMode));
                if (sound != null)
                {
                    VirtualChannel channel = SoundWorld.Instance.SoundPlay(sound, EngineApp.Instance.DefaultSoundChannelGroup, 1.0f);
                }
            }
        }
        public void PlaySound(string a_soundName, float a_time)
        {
            // Hands HOFunctorMgr a callback that plays a_soundName, passing a_time along with it;
            // the callback ignores its own argument.
            Func fu = delegate( object args )
            {
                PlaySound( a_soundName );

                return 0;
            };

            HOFunctorMgr.Instance.AddFunctor(a_time, fu, null);
        }

        #endregion Public interface

        // Ray Editor Picking by Mesh
        public bool OnGetEditorSelectionByRay1(Ray ray, out Vec3 pos, ref float priority)
        {
            // Counts attached meshes. When there is at least one, the object is picked only by
            // hitting a mesh triangle; otherwise its map bounds are used.
            int countAttachedMeshObject = 0;
            int count = 0;
            foreach (MapObjectAttachedObject a in this.AttachedObjects)
            {
                MapObjectAttachedMesh mesh = a as MapObjectAttachedMesh;
                if (mesh != null)
                {
                    countAttachedMeshObject++;
                    MapObjectTypeAttachedMesh mot = (MapObjectTypeAttachedMesh)mesh.TypeObject;
                    count++;
                }
            }

            if (countAttachedMeshObject != 0 && countAttachedMeshObject == count)
            {
                foreach (MapObjectAttachedObject ao in base.AttachedObjects)
                {
                    MapObjectAttachedMesh aom = ao as MapObjectAttachedMesh;
                    if (aom == null)
                        continue;
                    if (aom.MeshObject == null)
                        continue;

                    // Fills the shared buffers with the mesh geometry; the indices are read in
                    // threes, one triangle each.
                    aom.MeshObject.Mesh.GetSomeGeometry(ref this.tempVertices, ref this.tempIndices);

                    SceneNode sceneNode = aom.SceneNode;

                    // Builds the local-to-world matrix of the mesh's scene node from rotation,
                    // scale and position. Its inverse moves the ray into mesh space so the
                    // triangles need no transforming, and mat maps the hit point back to world
                    // space.
                    Mat4 mat = new Mat4(sceneNode.Rotation.ToMat3() * Mat3.FromScale(sceneNode.Scale), sceneNode.Position);

                    Ray localRay = mat.GetInverse() * ray;

                    for (int n = 0; n < this.tempIndices.Count; n += 3)
                    {
                        Vec3 v0 = this.tempVertices[this.tempIndices[n]];
                        Vec3 v1 = this.tempVertices[this.tempIndices[n + 1]];
                        Vec3 v2 = this.tempVertices[this.tempIndices[n + 2]];
                        if (MathUtils.IntersectTriangleRay(v0, v1, v2, localRay))
                        {
                            // The reported position is the centre of the first hit triangle in
                            // index order, the average of its three corners, not the exact
                            // crossing point.
                            pos = mat * ((v0 + v1 + v2) * 0.33333334f);
                            return true;
                        }
                    }
                }
                // Meshes exist but none was hit, so the object is not picked.
                pos = Vec3.Zero;
                return false;
            }

            // Without meshes the object is always picked. pos is where the ray meets MapBounds, or
            // Position when the ray misses the bounds.
            float i;
            if (base.MapBounds.RayIntersection(ray, out i))
                pos = ray.GetPointOnRay(i);
            else
                pos = Position;
            return true;
        }

        /// <summary>
        /// Applies visibility saved for the attachment's alias, if OnLoad recorded one. For a mesh
        /// with a physics body, the body's UserData is set to the attachment and its current Static
        /// flag is kept for RestorePositions. A non-empty saved material name is given to every
        /// sub-object of the mesh.
        /// </summary>
        protected override void OnAttach(MapObjectAttachedObject attachedObject)
        {
            base.OnAttach(attachedObject);

            AttachedObjectSaveStateData aosData = null;
            if (!string.IsNullOrEmpty(attachedObject.Alias) && _savedAttachedObjectsStates.TryGetValue(attachedObject.Alias, out aosData))
            {
                attachedObject.Visible = aosData.Visible;
            }

            // Физика
            MapObjectAttachedMesh attachedMesh = attachedObject as MapObjectAttachedMesh;
            if (attachedMesh != null)
            {
                if (attachedMesh.Body != null)
                {
                    attachedMesh.Body.UserData = attachedMesh;

                    PhysicsData physicsData = new PhysicsData();
                    physicsData.Body = attachedMesh.Body;
                    physicsData.Static = attachedMesh.Body.Static;

                    // Indexed assignment replaces an earlier entry for the same attachment instead
                    // of throwing.
                    _physicsData[attachedObject] = physicsData;
                }

                if (attachedMesh.MeshObject != null && aosData != null && !string.IsNullOrEmpty( aosData.MaterialName ))
                {
                    foreach (MeshObject.SubObject subObject in attachedMesh.MeshObject.SubObjects)
                    {
                        subObject.MaterialName = aosData.MaterialName;
                    }
                }
            }
        }

		#region Restore Position

		/// <summary>
		/// Called on creation and whenever a restore mode other than No is chosen.
		/// </summary>
		public void SavePositions()
		{
			_savedPosition = Position;
			_savedRotation = Rotation;
			_savedScale = Scale;
		}

		public virtual void RestorePositions()
        {
            if (restorePosition != RestorePosition.No)
            {
                // The mode is No while the transform is set, so a RestorePositions call reached
                // again through SetTransform and OnSetTransform returns at once instead of
                // starting another restore. The mode is put back afterwards.
                RestorePosition saveRestorePositionMode = restorePosition;
                restorePosition = RestorePosition.No;

                // Full restores position, rotation and scale, then gives each recorded body back
                // the Static flag it had when attached.
                if( saveRestorePositionMode == RestorePosition.Full )
                {
				    SetTransform(_savedPosition, _savedRotation, _savedScale);

                    foreach (MapObjectAttachedObject ao in _physicsData.Keys)
                    {
                        if (_physicsData[ao].Static != _physicsData[ao].Body.Static)
                        {
                            _physicsData[ao].Body.Static = _physicsData[ao].Static;
                        }
                    }
            
                }
                else if( saveRestorePositionMode == RestorePosition.OnlyZ )
                {
                    // OnlyZ keeps the current X and Y but takes Z, rotation and scale from the
                    // saved transform; body Static flags are left as they are.
                    SetTransform( new Vec3( Position.X, Position.Y, _savedPosition.Z ), _savedRotation, _savedScale );
                }

                restorePosition = saveRestorePositionMode;
			}
		}

		protected override void OnSetTransform(ref Vec3 pos, ref Quat rot, ref Vec3 scl)
		{
            base.OnSetTransform(ref pos, ref rot, ref scl);

            // Every transform change is checked against the height limit, so a move below it is
            // restored at once rather than on the next tick.
            if( DoRestorPostionDefault( pos ) )
            { 
                RestorePositions();
            }
        }

        #endregion Restore Position

        #region Fly

        /// <summary>
        /// flyDelta is the elapsed time of the running transition, negative while a delay is still
        /// counting down. posFrom and posTo hold start and end positions for the flight but start
        /// and end scales for the collect and show-up transitions. attachedParticle is the effect
        /// added by the last AddHideParticles or AddFlyToInvertoryParticles call.
        /// </summary>
        bool flyToInvertory = false;
        float flyDelta = 0;
        Vec3 posFrom;
        Vec3 posTo;
        MapObjectAttachedParticle attachedParticle = null;

        /// <summary>
        /// Starts the flight handled in OnTick. The object is shown and marked collected and
        /// disabled, the start point and GameMap.Instance.InvertoryPos are recorded, and a trail
        /// effect is attached.
        /// </summary>
        public void FlyToInvertory()
        {
            Visible = true;

            Collected = true;
            Enabled = false;

            flyToInvertory = true;
            flyDelta = 0;

            posFrom = Position;
            posTo = GameMap.Instance.InvertoryPos;

            AddTimer();
            AddFlyToInvertoryParticles();
        }

        /// <summary>
        /// particlesCreated turns true once the hide effect's particle system exists and has been
        /// sized to the object's bounds; showUp marks a running ObjectShow transition.
        /// </summary>
        bool particlesCreated = false;
        bool showUp = false;

        public string GetCursorType()
        {
            // Returns the enum member's name as text.
            return cursorType.ToString();
        }

        #endregion Fly

        #region Move
        /// <summary>
        /// Samples the curve in 0.001 steps of time, starting at the curve's own Time and running
        /// through each point's time. The distances between samples are summed into curveLenght,
        /// and the running total is recorded when each point is reached. If every point after the
        /// first has a total, point i + 1 gets the time total divided by curveSpeed: with
        /// curveSpeed 2, a point 6 units along gets time 3. With no curve, or with a total missing,
        /// curveSpeed is reset to 0 and a message is printed.
        /// </summary>
        public void CalculateCurveLenghtByTime()
        {
            if (mapCurve == null)
            {
                curveSpeed = 0f;
                EngineConsole.Instance.Print("No MapCurve.");
            }
            else
            {
                Vec3 oldPoint = mapCurve.Position;
                Vec3 newPoint = mapCurve.Position;
                this.curveLenght = 0;

                List<float> step_time = new List<float>();


                mapCurve.AutomaticTimeStep = 0;
                float stepPoint = 0.001f;

                float old_time = mapCurve.Time;
                for (int i = 0; i < mapCurve.Points.Count; i++)
                {
                    // Steps needed to reach this point's time, rounded up. A point whose time is
                    // not later than the previous one gets zero or fewer steps and so no total;
                    // the count check below expects exactly one point, normally the first, to have
                    // none.
                    int count_step = (int)Math.Ceiling((mapCurve.Points[i].Time - old_time) / stepPoint);

                    float time = old_time;

                    int j = -1;
                    while (++j < count_step)
                    {
                        time += stepPoint;
                        // если частично до точки то последний шаг до точки
                        if (time >= mapCurve.Points[i].Time || j + 1 == count_step)
                        {
                            time = mapCurve.Points[i].Time;
                            // Jumping j to the last step ends the loop on this point and leaves j
                            // equal to count_step afterwards, which marks the point as reached.
                            j = count_step - 1;
                        }
                        newPoint = mapCurve.CalculateCurvePointByTime(time);
                        Vec3 curveStep = newPoint - oldPoint;

                        curveLenght += curveStep.Length();
                        oldPoint = newPoint;
                    }
                    if (j == count_step && j != 0)
                    {
                        step_time.Add(curveLenght);
                    }
                    old_time = time;

                }

                if ((mapCurve.Points.Count - 1) == step_time.Count)
                {
                    // Points after the first are given times counting down by 1 from 10000 at the
                    // last point, then each is overwritten with its length-based time.
                    float save_time = 10000;
                    for (int i = mapCurve.Points.Count - 1; i > 0; i--)
                    {
                        mapCurve.Points[i].Time = save_time;
                        save_time -= 1;
                    }

                    for (int i = 0; i < step_time.Count; i++)
                    {
                        float time = step_time[i] / this.curveSpeed;

                        mapCurve.Points[i + 1].Time = time;
                    }
                }
                else
                {
                    curveSpeed = 0f;
                    EngineConsole.Instance.Print("Error auto calculate MapCurve.");
                }
            }
        }

        /// <summary>
        /// Measures the curve first if it has a speed but no length yet. Forward modes add
        /// TickDelta to moveTime and reverse modes subtract it. An end is handled according to the
        /// mode, then the position, and optionally the rotation and scale, are taken from the curve
        /// at moveTime. With no curve nothing moves and moveOnPath is left unchanged.
        /// </summary>
        public void MoveOnCurveByTime()
        {
            MapCurve curve = mapCurve;

            if (this.curveLenght == 0 && this.curveSpeed != 0)
            {
                CalculateCurveLenghtByTime();
            }

            if (this.moveOnPath != MoveTypes.None && curve != null)
            {
                if (this.moveOnPath == MoveTypes.OneTime || this.moveOnPath == MoveTypes.Cycled || this.moveOnPath == MoveTypes.PingPong)
                {
                    this.moveTime += TickDelta;
                    if (this.moveTime >= curve.GetCurveMaxTime())
                    {
                        if (this.moveOnPath == MoveTypes.OneTime)
                        {
                            this.moveTime = curve.GetCurveMaxTime();
                            this.moveOnPath = MoveTypes.None;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.Cycled)
                        {
                            // Subtracting the maximum time keeps the overshoot: on a curve ending
                            // at 4, a moveTime of 4.2 continues from 0.2.
                            this.moveTime -= curve.GetCurveMaxTime();
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.PingPong)
                        {
                            // Reflects the overshoot back: with a maximum of 4, 3.9 plus a tick of
                            // 0.3 gives 4.2, which becomes 3.8 and now moves backwards.
                            this.moveTime = curve.GetCurveMaxTime() - (this.moveTime - curve.GetCurveMaxTime());
                            this.moveOnPath = MoveTypes.PingPongReverse;
                            trackFinished();
                        }
                    }
                }
                else if (this.moveOnPath == MoveTypes.OneTimeReverse || this.moveOnPath == MoveTypes.CycledReverse || this.moveOnPath == MoveTypes.PingPongReverse)
                {
                    this.moveTime -= TickDelta;
                    if (this.moveTime < 0)
                    {
                        if (this.moveOnPath == MoveTypes.OneTimeReverse)
                        {
                            this.moveTime = 0;
                            this.moveOnPath = MoveTypes.None;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.CycledReverse)
                        {
                            this.moveTime += curve.GetCurveMaxTime();
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.PingPongReverse)
                        {
                            // Reflects below zero the same way: -0.1 becomes 0.1 and the object
                            // moves forward again.
                            this.moveTime = -this.moveTime;
                            this.moveOnPath = MoveTypes.PingPong;
                            trackFinished();
                        }
                    }
                }
                else if (this.moveOnPath == MoveTypes.Reset)
                {
                    this.moveTime = 0;
                    this.moveOnPath = MoveTypes.None;
                    trackFinished();
                }

                ProgressTrack(moveTime);

                // Set position from curve
                Position = curve.CalculateCurvePointByTime(moveTime);

                // Set rotation from curve
                if (rotateOnPath != RotateTypes.None)
                {
                    if (this.rotateOnPath == RotateTypes.ByCurve)
                    {
                        Rotation = curve.CalculateCurveRotationByTime(moveTime);
                    }
                    else
                    {
                        if (this.rotateOnPath == RotateTypes.ToForvard)
                        {
                            Vec3 pointTickForvard;
                            // ToForvard faces a point 0.001 further along; near the end that point
                            // is taken from the start of the curve, with the time wrapped by the
                            // maximum.
                            if (this.moveTime + 0.001f <= curve.GetCurveMaxTime())
                            {
                                pointTickForvard = curve.CalculateCurvePointByTime(this.moveTime + 0.001f);
                            }
                            else
                            {
                                pointTickForvard = curve.CalculateCurvePointByTime(this.moveTime + 0.001f - curve.GetCurveMaxTime());
                            }

                            Vec3 forward = pointTickForvard - Position;
                            this.Rotation = Quat.FromDirectionZAxisUp(forward);
                        }
                    }
                }

                // Set scale from curve
                if (scaleOnPath != ScaleTypes.None)
                {
                    if (this.scaleOnPath == ScaleTypes.ByCurve)
                    {
                    }
                    else
                    {
                        // ByRotation copies the curve rotation's yaw, pitch and roll into the X, Y
                        // and Z scale.
                        if (this.scaleOnPath == ScaleTypes.ByRotation)
                        {
                            Quat q = curve.CalculateCurveRotationByTime(this.moveTime);
                            Angles a = q.ToAngles();
                            this.Scale = new Vec3(a.Yaw, a.Pitch, a.Roll);
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Sums the distances between points sampled at coefficients 0.0001 apart, starting from
        /// the curve's Position and stopping below 1. Unlike the time-based version it changes no
        /// point times. Without a curve it resets curveSpeed to 0 and prints a message.
        /// </summary>
        public void CalculateCurveLenghtByCoefficient()
        {
            if (mapCurve == null)
            {
                curveSpeed = 0f;
                EngineConsole.Instance.Print("No MapCurve.");
            }
            else
            {
                Vec3 oldPoint = mapCurve.Position;
                Vec3 newPoint = mapCurve.Position;
                float a;
                this.curveLenght = 0;

                for (a = 0.0001f; a < 1; a += 0.0001f)
                {
                    newPoint = mapCurve.CalculateCurvePointByCoefficient(a);
                    Vec3 curveStep = newPoint - oldPoint;
                    this.curveLenght += curveStep.Length();

                    oldPoint = newPoint;
                }
            }
        }

        /// <summary>
        /// Moves by coefficient so the object covers curveSpeed distance per time unit: speed 2 on
        /// a 10-unit curve over a 0.5 tick adds 2 × 0.5 / 10 = 0.1. It does nothing while
        /// curveLenght is 0, so CalculateCurveLenghtByCoefficient must run first. End handling
        /// mirrors MoveOnCurveByTime with 1 as the end, except that Reset raises no TrackFinished
        /// and no progress is reported.
        /// </summary>
        public void MoveOnCurveByCoefficient()
        {
            if (this.curveLenght == 0)
            {
                return;
            }

            if (this.moveOnPath != MoveTypes.None && mapCurve != null)
            {
                if (this.moveOnPath == MoveTypes.OneTime || this.moveOnPath == MoveTypes.Cycled || this.moveOnPath == MoveTypes.PingPong)
                {
                    this.moveCoefficient += TickDelta * curveSpeed / curveLenght;
                    if (this.moveCoefficient >= 1f)
                    {
                        if (this.moveOnPath == MoveTypes.OneTime)
                        {
                            this.moveCoefficient = 1f;
                            this.moveOnPath = MoveTypes.None;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.Cycled)
                        {
                            this.moveCoefficient -= 1f;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.PingPong)
                        {
                            this.moveCoefficient = 1f - (this.moveCoefficient - 1f);
                            this.moveOnPath = MoveTypes.PingPongReverse;
                            trackFinished();
                        }
                    }
                }
                else if (this.moveOnPath == MoveTypes.OneTimeReverse || this.moveOnPath == MoveTypes.CycledReverse || this.moveOnPath == MoveTypes.PingPongReverse)
                {
                    this.moveCoefficient -= TickDelta * curveSpeed / curveLenght;
                    if (this.moveCoefficient < 0f)
                    {
                        if (this.moveOnPath == MoveTypes.OneTimeReverse)
                        {
                            this.moveCoefficient = 0f;
                            this.moveOnPath = MoveTypes.None;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.CycledReverse)
                        {
                            this.moveCoefficient += 1f;
                            trackFinished();
                        }
                        else if (this.moveOnPath == MoveTypes.PingPongReverse)
                        {
                            this.moveCoefficient = -this.moveCoefficient;
                            this.moveOnPath = MoveTypes.PingPong;
                            trackFinished();
                        }
                    }
                }
                else if (this.moveOnPath == MoveTypes.Reset)
                {
                    this.moveCoefficient = 0f;
                    this.moveOnPath = MoveTypes.None;
                }

                // Set position from curve
                Position = mapCurve.CalculateCurvePointByCoefficient(moveCoefficient);

                // Set rotation from curve
                if (rotateOnPath != RotateTypes.None)
                {
                    if (this.rotateOnPath == RotateTypes.ByCurve)
                    {
                        Rotation = mapCurve.CalculateCurveRotationByCoefficient(moveCoefficient);
                    }
                    else
                    {
                        if (this.rotateOnPath == RotateTypes.ToForvard)
                        {
                            Vec3 pointTickForvard;
                            // Faces a point 0.0001 further along the curve.
                            pointTickForvard = mapCurve.CalculateCurvePointByCoefficient(this.moveCoefficient + 0.0001f);

                            Vec3 forward = pointTickForvard - Position;
                            this.Rotation = Quat.FromDirectionZAxisUp(forward);
                        }
                    }
                }

                // Set scale from curve
                if (scaleOnPath != ScaleTypes.None)
                {
                    if (this.scaleOnPath == ScaleTypes.ByCurve)
                    {
                    }
                    else
                    {
                        if (this.scaleOnPath == ScaleTypes.ByRotation)
                        {
                            Quat q = mapCurve.CalculateCurveRotationByCoefficient(this.moveCoefficient);
                            Angles a = q.ToAngles();
                            this.Scale = new Vec3(a.Yaw, a.Pitch, a.Roll);
                        }
                    }
                }
            }
        }

        public void MoveOnCurve()
        {
            if (this.curveSpeed == 0)
            {
                MoveOnCurveByTime();
            }
            else
            {
                MoveOnCurveByTime();
            }
        }

        #endregion Move

        protected override void OnTick()
        {
            base.OnTick();

            List<int> toRemoveIdxs = new List<int>();
            int idx = _tickFunctors.Count;
            // Functors run from the last index down. A functor may add another one, as DoHelp's
            // does; the new one is appended past the starting index, so it first runs on the next
            // tick and does not shift the indexes queued for removal.
            while (idx-- > 0)
            {
                if (!_tickFunctors[idx](this, TickDelta))
                    toRemoveIdxs.Add(idx);
            }
            // Removal indexes were collected in descending order and are removed in that order;
            // each RemoveAt then leaves the indexes still to be removed unchanged.
            foreach (int removeIdx in toRemoveIdxs)
                _tickFunctors.RemoveAt(removeIdx);

            //Animations
            bool animationEnded = false;

            // Each tracked state advances by TickDelta. Once any non-looping state has ended, all
            // tracked states are dropped and AnimFinished is raised once, so later ticks stop
            // advancing them.
            if (!_noAnimation && this.currentAnimationState.Count > 0)
            {
                foreach (MeshObject.AnimationState state in this.currentAnimationState)
                {
                    state.AddTime(TickDelta);

                    if (!state.Loop && state.HasEnded())
                    {
                        animationEnded = true;
                    }
                }
                if (animationEnded)
                {
                    this.currentAnimationState.Clear();
                    animFinished();
                }

                animTime += TickDelta;
            }

            #region Restore Position

            if( DoRestorPostionDefault( this.Position ) )
            {
                RestorePositions();
            }

            #endregion Restore Position

            #region Move on path

            if (this.moveOnPath != MoveTypes.None)
            {
                MoveOnCurve();
            }

            #endregion Move on path

            // Flight timeline, with flyDelta counting tick time. Up to 0.25 the object only waits.
            // From 0.25 to 0.75 it moves in a straight line; the factor (flyDelta − 0.25) × 2 is
            // 0.5 at flyDelta 0.5. After that it jumps back to posFrom, is hidden and the trail
            // effect is detached.
            if (this.flyToInvertory)
            {
                if (flyDelta < 0.25f)
                {
                    flyDelta += TickDelta;
                }
                else if (flyDelta < 0.75f)
                {
                    flyDelta += TickDelta;

                    Position = Vec3.Lerp(posFrom, posTo, (flyDelta - 0.25f) * 2);
                }
                else
                {
                    Position = posFrom;
                    Visible = false;

                    Collected = true;
                    Enabled = false;

                    Detach(attachedParticle);

                    flyToInvertory = false;
                }
            }

            else if (Collected)
            {
                // Collect transition started by ObjectCollected. It first waits until the hide
                // effect's particle system exists and sizes it to the object's bounds. Then a
                // negative flyDelta counts the delay down, and the scale grows from the
                // collection-time scale toward 1.4 for 0.15 (factor 4 × flyDelta). It then shrinks
                // from 1.4 toward zero for the next 0.4 (factor 2 × elapsed), and finally the
                // object is hidden at zero scale and its timer removed.
                if (!particlesCreated)
                {
                    if (attachedParticle != null)
                    {
                        if (attachedParticle.ParticleSystem != null)
                        {
                            particlesCreated = true;

                            Bounds bounds = MapBounds;
                            attachedParticle.ScaleOffset = bounds.GetSize();
                        }
                    }
                }
                else
                {
                    if (flyDelta < 0)
                    {
                        flyDelta += TickDelta;
                    }
                    else if (flyDelta < 0.15f)
                    {
                        flyDelta += TickDelta;

                        Scale = Vec3.Lerp(posFrom, new Vec3(1.4f, 1.4f, 1.4f), 4 * (flyDelta));
                    }
                    else if (flyDelta < 0.55f)
                    {
                        float delta = flyDelta - 0.15f;
                        flyDelta += TickDelta;

                        Scale = Vec3.Lerp(new Vec3(1.4f, 1.4f, 1.4f), posTo, 2 * delta);
                    }
                    else
                    {
                        Scale = new Vec3(0, 0, 0);
                        Visible = false;
                        
                        RemoveTimer();
                    }
                }
            }

            else if (showUp)
            {
                // Show-up transition started by ObjectShow. The scale stays zero while the delay
                // counts down, then grows from zero toward one with factor 2 × flyDelta, which is
                // 0.5 at flyDelta 0.25. It is set to exactly one once flyDelta reaches 0.5.
                if (flyDelta < 0)
                {
                    flyDelta += TickDelta;
                    Scale = new Vec3(0, 0, 0);
                }
                else if (flyDelta < 0.5f)
                {
                    flyDelta += TickDelta;

                    Scale = Vec3.Lerp(posFrom, posTo, 2 * (flyDelta));
                }
                else
                {
                    Scale = new Vec3(1, 1, 1);
                    showUp = false;
                }
            }
        }

		/// <summary>
		/// Fall test shared by OnTick and OnSetTransform.
		/// </summary>
		protected virtual bool DoRestorPostionDefault(Vec3 pos)
		{
            return (pos.Z < restorPostionLimit);
        }

		/// <summary>
		/// Rebuilds the alias table from child blocks named attachedObject, compared ignoring case.
		/// The alias comes from the alias attribute, otherwise from the block's data. A new entry
		/// starts hidden, and only a visible attribute that parses as a boolean changes that, so a
		/// block without one hides the attachment when it is attached. Repeated aliases share one
		/// entry.
		/// </summary>
		protected override bool OnLoad(Engine.Utils.TextBlock block)
        {
            bool res = base.OnLoad(block);

            _savedAttachedObjectsStates.Clear();
            foreach (TextBlock child in block.Children)
            {
                if (string.Compare(child.Name, "attachedObject", true) == 0)
                {
                    string alias = child.Data;
                    if (child.IsAttributeExist("alias"))
                    {
                        alias = child.GetAttribute("alias");
                    }

                    if (!string.IsNullOrEmpty(alias))
                    {
                        AttachedObjectSaveStateData aosData = null;
                        if (!_savedAttachedObjectsStates.TryGetValue(alias, out aosData))
                        {
                            aosData = new AttachedObjectSaveStateData(alias, false);
                            _savedAttachedObjectsStates[alias] = aosData;
                        }

                        if (aosData != null)
                        {
                            if (child.IsAttributeExist("visible"))
                            {
                                bool visible = false;
                                alias = child.GetAttribute("visible");
                                if (bool.TryParse(alias, out visible))
                                {
                                    aosData.Visible = visible;
                                }
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Writes one attachedObject block per distinct non-empty alias, compared ignoring case,
        /// with its current visibility; the first attachment wins when aliases repeat. The alias
        /// table is rebuilt to match what was written, and material names are not saved.
        /// </summary>
        protected override void OnSave(Engine.Utils.TextBlock block)
        {
            _savedAttachedObjectsStates.Clear();
            foreach (MapObjectAttachedObject attachedObject in AttachedObjects)
            {
                if (!string.IsNullOrEmpty( attachedObject.Alias ) && !_savedAttachedObjectsStates.ContainsKey(attachedObject.Alias) )
                {
                    AttachedObjectSaveStateData  aosData = new AttachedObjectSaveStateData(attachedObject.Alias, attachedObject.Visible);
                    _savedAttachedObjectsStates[attachedObject.Alias] = aosData;

                    TextBlock child = block.AddChild("attachedObject");

                    if (child != null)
                    {
                        child.SetAttribute("alias", attachedObject.Alias);
                        child.SetAttribute("visible", attachedObject.Visible.ToString() );
                    }
                }
            }

            base.OnSave(block);
        }

        /// <summary>
        /// Per-alias saved state. The parameterless constructor gives an empty alias and material
        /// and visible true; the other takes the alias and visibility and leaves the material
        /// empty.
        /// </summary>
        public class AttachedObjectSaveStateData
        {
            private string _alias;
            public string Alias
            {
                get { return _alias; }
                set { _alias = value; }
            }

            private string _materialName;
            public string MaterialName
            {
                get { return _materialName; }
                set { _materialName = value; }
            }

            private bool _visible;
            public bool Visible
            {
                get { return _visible; }
                set { _visible = value; }
            }

            public AttachedObjectSaveStateData()
            {
                Alias = string.Empty;
                MaterialName = string.Empty;
                Visible = true;
            }
            public AttachedObjectSaveStateData(string alias, bool visible)
            {
                Alias = alias;
                MaterialName = string.Empty;
                Visible = visible;
            }
        }


        /// <summary>
        /// Starts the collect transition run by OnTick. posFrom takes the current scale and posTo
        /// zero as scale endpoints, the object is marked collected and disabled, and the hide
        /// effect is attached.
        /// </summary>
        public void ObjectCollected()
        {
			posFrom = Scale;
			posTo = new Vec3(0,0,0);

			collected = true;
			enabled = false;

            flyDelta = 0;

			AddTimer();
            AddHideParticles();
        }

        public void ObjectCollected(float a_delay)
        {
            ObjectCollected();
            // The delay is stored as a negative flyDelta that OnTick counts up to zero before
            // scaling: a_delay 0.3 waits 0.3 time units.
            flyDelta = -a_delay;
        }

        /// <summary>
        /// Starts the show-up transition from scale 0 to 1 and makes the object visible and
        /// enabled. AddTimer restarts ticking, which the collect transition stops when it ends.
        /// </summary>
        public void ObjectShow()
        {
            posFrom = new Vec3(0, 0, 0);
            posTo = new Vec3(1, 1, 1);
            Scale = new Vec3(0, 0, 0);

            collected = false;

            Visible = true;
            enabled = true;

            showUp = true;

            flyDelta = 0;

            AddTimer();
        }

        public void ObjectShow(float a_delay)
        {
            ObjectShow();
			Scale = new Vec3(0, 0, 0);
            flyDelta = -a_delay;
        }

        public void AddHideParticles()
        {
            attachedParticle = new MapObjectAttachedParticle();
            attachedParticle.ParticleName = "HideObjectEffect";
            // The effect ignores the owner's scale, so it keeps its size while OnTick shrinks the
            // object.
            attachedParticle.UseOwnerScale = false;
            attachedParticle.Visible = true;
            Attach(attachedParticle);
        }
        public void RemoveHideParticles()
        {
            if (attachedParticle != null)
                Detach(attachedParticle);
        }

        public void AddFlyToInvertoryParticles()
        {
            attachedParticle = new MapObjectAttachedParticle();
            attachedParticle.ParticleName = "Sled";
            attachedParticle.UseOwnerScale = false;
            attachedParticle.Visible = true;
            Attach(attachedParticle);
        }


        /// <summary>
        /// Attaches another map object at its current placement. The position offset is its
        /// position relative to this object, turned into this object's frame by the inverse
        /// rotation, and the rotation offset is its rotation relative to this one. A null argument
        /// is ignored.
        /// </summary>
        public void AttachAuto(MapObject a_mapObject)
        {
            //Attach object to Dynamic
            if (a_mapObject == null)
                return;

            Quat rot = a_mapObject.Rotation;

            MapObjectAttachedMapObject mapObject = new MapObjectAttachedMapObject();
            mapObject.MapObject = a_mapObject;
            mapObject.PositionOffset = (a_mapObject.Position - Position) * Rotation.GetInverse();
            mapObject.RotationOffset = rot * Rotation.GetInverse();
            mapObject.DetachOnOwnerDestroy = true;
            mapObject.Visible = true;
            Attach(mapObject);
        }

        /// <summary>
        /// The first call records each part's base offset. Later calls add the new offset to that
        /// base, so offsets do not pile up. A part attached after the first call has its offset
        /// recorded as its base when a call first meets it.
        /// </summary>
        public void SetPositionOffset(Vec3 offset)
        {
            if (_baseOffsetPositions == null)
            {
                _baseOffsetPositions = new Dictionary<MapObjectAttachedObject, Vec3>();
                foreach (MapObjectAttachedObject ao in AttachedObjects)
                {
                    _baseOffsetPositions[ao] = ao.PositionOffset;
                }
            }

            foreach (MapObjectAttachedObject ao in AttachedObjects)
            {
                if (!_baseOffsetPositions.ContainsKey(ao))
                    _baseOffsetPositions[ao] = ao.PositionOffset;
                // Offsets do not add up across calls: with a base offset (1, 0, 0), calling with
                // (0, 2, 0) and then (0, 3, 0) leaves (1, 3, 0), not (1, 5, 0).
                ao.PositionOffset = _baseOffsetPositions[ao] + offset;
            }
        }

        public void SetPosition(Vec3 position)
        {
            // Moves the attachments, not the object, by the difference from Position: with
            // Position (5, 0, 0) and a target of (7, 0, 0), every attachment sits 2 along X from
            // its base offset. Calling again with the same target gives the same result.
            SetPositionOffset(position - Position);
        }
        /// <summary>
        /// Averages the box centres of the attached meshes, so centres at (0, 0, 0) and (2, 0, 0)
        /// give (1, 0, 0); with no mesh it returns Position.
        /// </summary>
        public Vec3 GetPosition()
        {
            Vec3 pos = new Vec3( 0f, 0f, 0f );

            int cnt = 0;

            foreach (MapObjectAttachedObject ao in AttachedObjects)
            {
                MapObjectAttachedMesh aom = ao as MapObjectAttachedMesh;
                if (aom != null)
                {
                    cnt++;
                    pos += aom.GetBox().Center;
                }
            }
            if (cnt > 0)
            {
                return pos / (float)cnt;
            }

            return Position;
        }


        /// <summary>
        /// Union of the world bounds of the attached meshes' scene nodes, started from the first
        /// mesh; with no mesh the default Bounds value is returned.
        /// </summary>
        public Bounds GetBounds()
        {
            Bounds bounds = new Bounds();
            bool setBounds = false;

            foreach (MapObjectAttachedObject ao in AttachedObjects)
            {
                MapObjectAttachedMesh aom = ao as MapObjectAttachedMesh;
                if (aom != null)
                {
                    if (!setBounds)
                    {
                        setBounds = true;
                        bounds = aom.SceneNode.GetWorldBounds();
                    }
                    else
                    {
                        bounds.Add(aom.SceneNode.GetWorldBounds());
                    }
                }
            }

            return bounds;
        }

        /// <summary>
        /// Makes the meshes pulse. A functor grows helpSize by 2 per time unit from 1, so about
        /// 0.25 time units pass before it reaches 1.5. On that tick it starts DoHelpRev and removes
        /// itself without applying the last value.
        /// </summary>
        public void DoHelp()
        {
            helpSize = 1;

            AddTickFunctor(delegate(HOCollected obj, float delta)
            {
				helpSize += 2 * delta;
                if (helpSize >= 1.5)
                {
                    DoHelpRev();
                    return false;
                }

                foreach (MapObjectAttachedObject mo in AttachedObjects)
                {
                    MapObjectAttachedMesh mesh = mo as MapObjectAttachedMesh;
                    if (mesh != null)
						mesh.ScaleOffset = new Vec3(helpSize, helpSize, helpSize);
                }
                return true;
            });
        }

        /// <summary>
        /// Shrinks helpSize by 2 per time unit, clamped at 1, and applies it to every mesh each
        /// tick; the functor removes itself after the tick that reaches 1, leaving ScaleOffset at
        /// 1.
        /// </summary>
        public void DoHelpRev()
        {
			AddTickFunctor(delegate(HOCollected obj, float delta)
				{
				helpSize -= 2 * delta;
                if (helpSize < 1)
				{
                    helpSize = 1;
                }

                foreach (MapObjectAttachedObject mo in AttachedObjects)
                {
                    MapObjectAttachedMesh mesh = mo as MapObjectAttachedMesh;
                    if (mesh != null)
						mesh.ScaleOffset = new Vec3(helpSize, helpSize, helpSize);
                }

                if (helpSize == 1)
                    return false;
                else
                    return true;
            });
        }
    }
}
