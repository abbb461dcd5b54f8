/*
 * Runs a timed fade around a visibility switch of map objects whose names match a list of
 * patterns. Toggle starts the fade; when switching on, it first splits all world map objects into
 * those matching a pattern and the rest, remembering each one's visibility. OnTick raises a static
 * fade coefficient from 0 to 1 over half the time, then shows the matched objects and hides the
 * rest, or restores the remembered visibilities when switching off, and raises OnToggle. It then
 * lowers the coefficient back to 0 over the other half and raises OnToggle again. The coefficient
 * and the active flag are static, so only one fade runs at a time across all managers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.FileSystem;
using Engine.PhysicsSystem;

namespace GameEntities
{
    /// <summary>
    /// Defines a type of <see cref="ToggleSceneManager"/>.
    /// </summary>
    [AllowToCreateTypeBasedOnThisClassAttribute( false )]
    public class ToggleSceneManagerType : MapGeneralObjectType
	{
	}

	/// <summary>
	/// Defines a <see cref="MapObject"/> type of SceneManager.
	/// </summary>
	[LogicSystemBrowsable( true )]
    [LogicSystemCallStaticOverInstanceAttribute]
    public class ToggleSceneManager : MapGeneralObject
	{
		#region Public Fields

        /// <summary>
        /// Name patterns separated by semicolons, spaces or '|'. Each piece is a case-insensitive
        /// regular expression matched anywhere in an object's name, so Door also matches BackDoor2.
        /// Because '|' splits the list, a pattern cannot contain an alternation.
        /// </summary>
        [FieldSerialize]
        protected string entityNames = string.Empty;

        /// <summary>
        /// Flags passed to OnToggle: Faded plus Toggled or UnToggled at full fade, then Toggled or
        /// UnToggled alone when the fade has cleared.
        /// </summary>
        public enum TogglePhase : byte
        {
            Faded = 1,
            Toggled = 2,
            FadedToggling = (Faded | Toggled),
            UnToggled = 4,
            FadedUnToggling = (Faded | UnToggled)
        }

        public delegate void ToggleDelegate(ToggleSceneManager toggler, TogglePhase phase);

        #endregion Public Fields

        #region Private Fields

        private bool _toggleOn = false;
        /// <summary>
        /// _toggleOn is the direction of the running toggle. _state holds Toggling plus In or Out
        /// while this manager fades, and None when idle.
        /// </summary>
        private ToggleState _state = ToggleState.None;

        enum ToggleState : byte
        {
            None = 0x00,
            Toggling = 0x02,
            In = 0x04,
            Out = 0x08,
        }

        /// <summary>
        /// Remembers an object's visibility when it is scanned, and optionally per-attachment
        /// visibilities, so RestoreVisibility can put them back when toggling off.
        /// </summary>
        public class MapObjectVisibility
        {
            public bool Visible { get; set; }
            public MapObject MapObject { get; set; }
            private Dictionary<MapObjectAttachedObject, bool> _attachedObjects = null;
            public MapObjectVisibility(MapObject mapObject)
            {
                MapObject = mapObject;
                Visible = mapObject.Visible;
            }

            /// <summary>
            /// An empty alias records the value for every attachment, otherwise only for those
            /// whose alias matches ignoring case; the object's own remembered visibility is set to
            /// the value too. Nothing on screen changes until RestoreVisibility.
            /// </summary>
            public void SetAttachedObjectVisibility(string alias, bool visible)
            {
                if (MapObject != null)
                {
                    Visible = visible;
                    foreach (MapObjectAttachedObject attachedObject in MapObject.AttachedObjects)
                    {
                        if (string.IsNullOrEmpty(alias))
                        {
                            if (_attachedObjects == null) _attachedObjects = new Dictionary<MapObjectAttachedObject, bool>();
                            _attachedObjects[attachedObject] = visible;
                        }
                        else if (string.Compare(alias, attachedObject.Alias, true) == 0)
                        {
                            if (_attachedObjects == null) _attachedObjects = new Dictionary<MapObjectAttachedObject, bool>();
                            _attachedObjects[attachedObject] = visible;
                        }
                    }
                }
            }

            public void RestoreVisibility()
            {
                if (MapObject != null)
                {
                    MapObject.Visible = Visible;
                }

                if (_attachedObjects != null)
                {
                    foreach (MapObjectAttachedObject attachedObject in _attachedObjects.Keys)
                    {
                        if (attachedObject is MapObjectAttachedMapObject)
                        {
                            (attachedObject as MapObjectAttachedMapObject).Visible = _attachedObjects[attachedObject];
                        }
                        else if (attachedObject is MapObjectAttachedMesh)
                        {
                            (attachedObject as MapObjectAttachedMesh).Visible = _attachedObjects[attachedObject];
                        }
                        else if (attachedObject is MapObjectAttachedParticle)
                        {
                            (attachedObject as MapObjectAttachedParticle).Visible = _attachedObjects[attachedObject];
                        }
                        else
                        {
                            attachedObject.Visible = _attachedObjects[attachedObject];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// _mapObjects holds map objects whose names match a pattern and _mapObjectsRest every
        /// other map object in the world; Update rebuilds both when toggling on.
        /// </summary>
        Dictionary<MapObject, MapObjectVisibility> _mapObjects = new Dictionary<MapObject, MapObjectVisibility>();
        Dictionary<MapObject, MapObjectVisibility> _mapObjectsRest = new Dictionary<MapObject, MapObjectVisibility>();

        private ToggleSceneManagerType _type = null; // type

        /// <summary>
        /// _timeToggle is half the full toggle time and is the length of each fade phase;
        /// _lastToggleTime is the full time that Toggle(bool) reuses, starting at 2.
        /// </summary>
        float _timeToggle = 0.0f;
        float _timeToggleCurr = 0.0f;
        float _lastToggleTime = 2.0f;
        #endregion Private Fields

        #region Constructor

        public ToggleSceneManager()
        {
        }

        #endregion Constructor

        #region Public Methods

        public ToggleSceneManagerType Type
        {
            get { return _type; }
        }

        [LogicSystemBrowsable(false), EditorBrowsable( EditorBrowsableState.Always )]
        public string EntityNames
        {
            get
            {
                return entityNames;
            }
            set
            {
                entityNames = value;
            }
        }

        [LogicSystemBrowsable( false ), EditorBrowsable( EditorBrowsableState.Always )]
        public Vec3 CameraPosition
        {
            get
            {
                return cameraPosition;
            }
            set
            {
                cameraPosition = value;
            }
        }

        [LogicSystemBrowsable(false ), EditorBrowsable( EditorBrowsableState.Never )]
        public Vec3 OldCameraPosition;

        [FieldSerialize]
        protected Vec3 cameraPosition;

        [LogicSystemBrowsable(false ), EditorBrowsable( EditorBrowsableState.Always )]
        public Vec3 CameraDirection
        {
            get
            {
                return cameraDirection;
            }
            set
            {
                cameraDirection = value;
            }
        }

        [LogicSystemBrowsable(false ), EditorBrowsable( EditorBrowsableState.Always )]
        public Vec3 OldCameraDirection;

        [FieldSerialize]
        protected Vec3 cameraDirection;

        [LogicSystemBrowsable(false ), EditorBrowsable( EditorBrowsableState.Always )]
        public Vec3 CameraUp
        {
            get
            {
                return cameraUp;
            }
            set
            {
                cameraUp = value;
            }
        }

        [LogicSystemBrowsable(false ), EditorBrowsable( EditorBrowsableState.Always )]
        public Vec3 OldCameraUp;
        [FieldSerialize]
        protected Vec3 cameraUp;

        static string _splitters = "; |";
        public string[] GetNamesList()
        {
            // Returns the patterns, or an empty array when entityNames is null or empty.
            if (!string.IsNullOrEmpty(entityNames))
            {
                return entityNames.Split(_splitters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }

            return new string[0];
        }

        /// <summary>
        /// Called after <see cref="entityType"/> and <see cref="position"/> assigned and all other actions.
        /// </summary>
        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            // Only for a loaded map, walks breadth-first from World.Instance through Children and
            // hides each map object whose name matches any pattern. These objects are not
            // recorded, and the next Toggle(true) scans them while they are hidden, so toggling
            // off later hides them again.
            if (loaded)
            {
                List<Entity> IterLevel = new List<Entity>();
                IterLevel.Add(World.Instance);
                if (!string.IsNullOrEmpty(entityNames))
                {
                    string[] selectorizedNames = GetNamesList();

                    while (IterLevel.Count > 0)
                    {
                        Entity entity = IterLevel[0];
                        IterLevel.RemoveAt(0);
                        MapObject obj = entity as MapObject;
                        if (obj != null)
                        {
                            for (int i = selectorizedNames.Length; i-- > 0; )
                            {
                               Regex regEx = new Regex(selectorizedNames[i], RegexOptions.IgnoreCase);
                                if (regEx.Match(obj.Name).Success)
                                {
                                    obj.Visible = false;
                                }
                            }
                        }
                        IterLevel.AddRange(entity.Children);
                    }
                }
            }

            AddTimer();
        }

        
        /// <summary>
        /// Shared by every manager: 0 when no fade runs, rising to 1 at the moment of the switch.
        /// </summary>
        public static float GetFadeCoefficient()
        {
            return _fadeCoefficient;
        }
        static float _fadeCoefficient = 0.0f;
        static bool _fadeActivated = false;
        public static bool IsFadeActivated
        {
            get
            {
                return _fadeActivated;
            }
        }

        [LogicSystemBrowsable(true)]
        public void Toggle(float time, bool on)
        {
            // Ignored while any fade runs, since the flag is static, or while this manager is
            // mid-toggle. Half of time fades in and half fades out, so time 2 gives 1 each; with
            // time 0 the switch happens on the next tick and the fade ends on the one after.
            // Switching on rescans the world first. Switching off uses the lists from the last
            // switch on, so a first Toggle(false) has nothing to restore.
            if (_fadeActivated == false && _state == ToggleState.None)
            {
                _fadeCoefficient = 0.0f;
                _fadeActivated = true;

                _timeToggle = time * 0.5f;
                _timeToggleCurr = 0.0f;
                _lastToggleTime = time;
                _state = ToggleState.Toggling | ToggleState.In;
                _toggleOn = on;
                if (on) Update();
            }
        }

        [LogicSystemBrowsable(true)]
        public void Toggle(bool on)
        {
            // Uses the time of the last accepted Toggle call, or 2 before any.
            Toggle(_lastToggleTime, on);
        }

        /// <summary>
        /// Static, so handlers receive toggles from every manager.
        /// </summary>
        [LogicSystemBrowsable(true)]
        public static event ToggleDelegate OnToggle;

        #endregion Public Methods

        #region Protected Methods
        protected void Update()
        {
            _mapObjects.Clear();
            _mapObjectsRest.Clear();
            if (!string.IsNullOrEmpty(entityNames))
            {
                List<string> names = new List<string>();
                names.AddRange(entityNames.Split(_splitters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

                ScanWorldObjects(World.Instance, ref names);
            }
        }

        void ScanWorldObjects(Entity entity, ref List<string> names)
        {
            if (entity != null)
            {
                MapObject obj = (entity as MapObject);
                if (obj != null)
                {
                    // Patterns are tried from the last; i ends at -1 only when none matched, which
                    // picks the list. The object's visibility is captured now, before any switch.
                    int i = names.Count;
                    while (i-- > 0)
                    {
                        Regex regEx = new Regex(names[i], RegexOptions.IgnoreCase);
                        if (regEx.Match(obj.Name).Success)
                        {
                            break;
                        }
                    }
                    if (i > -1)
                    {
                        _mapObjects[obj] = new MapObjectVisibility(obj);
                    }
                    else
                    {
                        _mapObjectsRest[obj] = new MapObjectVisibility(obj);
                    }
                }

                foreach (Entity child in entity.Children)
                {
                    ScanWorldObjects(child, ref names);
                }
            }
        }

        /// <summary>
        /// Looks up an object in the non-matching list by name, ignoring case, and sets its
        /// remembered visibility to true, so toggling off makes it visible. It does not change what
        /// is shown now, and names in the matching list or unknown names are ignored.
        /// </summary>
        public void ForceSetToggledObjectVisible(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                MapObject mapObject = null;
                foreach (var o in _mapObjectsRest.Keys)
                {
                    if (string.Compare(o.Name, name, true) == 0)
                    {
                        mapObject = o;
                        break;
                    }
                }
                if (mapObject != null)
                {
                    MapObjectVisibility visibility = null;
                    if (!_mapObjectsRest.TryGetValue(mapObject, out visibility))
                    {
                        visibility = new MapObjectVisibility(mapObject);
                        _mapObjectsRest[mapObject] = visibility;
                    }
                    visibility.Visible = true;
                }
            }
        }

        protected override void OnTick()
        {
            base.OnTick();

            if ((_state & ToggleState.Toggling) == ToggleState.Toggling)
            {
                if ((_state & ToggleState.In) == ToggleState.In) // fade
                {
                    _timeToggleCurr += TickDelta;
                    // Fade in: the coefficient is elapsed time over _timeToggle, so 0.5 into a
                    // phase of length 1 gives 0.5.
                    if (_timeToggleCurr < _timeToggle)
                    {
                        _fadeCoefficient = _timeToggleCurr / _timeToggle;
                    }
                    else
                    {
                        // At full fade the switch happens and OnToggle is raised; the state moves
                        // to Out with the time restarted for the second half.
                        _fadeCoefficient = 1.0f;
                        DoToggle(_toggleOn);
                        _state = _state & ~ToggleState.In;
                        _state = _state | ToggleState.Out;
                        _timeToggleCurr = 0.0f;
                        if (OnToggle != null) OnToggle(this, TogglePhase.Faded | (_toggleOn ? TogglePhase.Toggled : TogglePhase.UnToggled));
					}
                }
                else if ((_state & ToggleState.Out) == ToggleState.Out)
                {
                    _timeToggleCurr += TickDelta;
                    if (_timeToggleCurr < _timeToggle)
                    {
                        // Fade out: the coefficient falls from 1 to 0. At the end the state
                        // returns to None and the static flag clears, so any manager may toggle
                        // again.
                        _fadeCoefficient = 1.0f - (_timeToggleCurr / _timeToggle);
                    }
                    else
                    {
                        _state = ToggleState.None;
                        _fadeActivated = false;
                        _fadeCoefficient = 0.0f;
                        _timeToggleCurr = 0.0f;
                        if (OnToggle != null) OnToggle(this, _toggleOn ? TogglePhase.Toggled : TogglePhase.UnToggled);
                    }
                }
            }
        }

        /// <summary>
        /// Switching on shows every matched object and hides every other scanned map object;
        /// switching off restores each recorded visibility in both lists.
        /// </summary>
        private void DoToggle(bool yes)
        {
            if (yes)
            {
                foreach (MapObject key in _mapObjects.Keys)
                {
                    key.Visible = yes;
                }

                foreach (MapObject key in _mapObjectsRest.Keys)
                {
                    key.Visible = !yes;
                }
            }
            else
            {
                foreach (MapObject key in _mapObjects.Keys)
                {
                    _mapObjects[key].RestoreVisibility();
                }

                foreach (MapObject key in _mapObjectsRest.Keys)
                {
                    _mapObjectsRest[key].RestoreVisibility();
                }
            }
        }

        #endregion Protected Methods
    }
}
