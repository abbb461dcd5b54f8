/*
 * Plays a sound once, the first time the locally controlled player enters the region. The sound is
 * created in stream mode while resources preload. If that did not happen, it is created on demand
 * at entry and then played on the default sound channel group. The _hasHappened flag is
 * serialized, but the Sound instance is not.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using GameCommon;
using GameCommon.Utils;

namespace GameEntities
{
    public class StartSoundRegionType : RegionType
    {
    }

    public class StartSoundRegion : Region
    {
        [FieldSerialize]
        private bool _hasHappened = false;

        Sound _sound;

        [FieldSerialize]
        private string _soundPath;

        [Editor(typeof(Engine.Utils.EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SoundPath
        {
            get { return _soundPath; }
            set { _soundPath = value; }
        }
//Note this is for client side only.  It doesn't make sense to only make a sound happen for the server.

        private StartSoundRegionType _type = null;
        public new StartSoundRegionType Type { get { return _type; } }


        #region Map Object Overrides

        #region Entity Overrides

        protected override void OnDestroy()
        {
            ObjectIn -= StartSoundRegion_ObjectIn;
            base.OnDestroy();
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            ObjectIn += StartSoundRegion_ObjectIn;
        }
        #endregion

        #region Common
        protected override void OnPreloadResources()
        {
            base.OnPreloadResources();

            // The null check keeps a repeated preload from creating a second sound instance.
            if (!String.IsNullOrEmpty(_soundPath) && this._sound == null)
            {
                _sound = SoundWorld.Instance.SoundCreate(_soundPath, SoundMode.Stream);
            }
        }
        #endregion

        #endregion


        void StartSoundRegion_ObjectIn(Entity entity, MapObject obj)   
        {
            if (PlayerIntellect.Instance != null && PlayerIntellect.Instance.ControlledObject == obj)
            {
                // Server instances only warn, and the flag stays unset.
                if (EntitySystemWorld.Instance.IsServer())
                {
                    Log.Warning("StartSoundRegion: Networking mode is not supported.");
                    return;
                }

                if (_hasHappened)
                    return;

                if (!String.IsNullOrEmpty(_soundPath))
                {
                    // Fallback for when preload did not create the sound. If creation fails, the
                    // method returns before setting _hasHappened, so a later entry tries again.
                    if (_sound == null)
                    {
                        _sound = SoundWorld.Instance.SoundCreate(_soundPath, SoundMode.None);
                        if (_sound == null)
                            return;
                    }

                    SoundWorld.Instance.SoundPlay(_sound, EngineApp.Instance.DefaultSoundChannelGroup, .5f);

                    // Set only after the play call. With an empty SoundPath the flag is never set,
                    // and every entry repeats the checks without effect.
                    _hasHappened = true;
                }
            }
        }
    }
}
