/*
 * Runs a one-off scripted fight the first time the controlled player enters the region. On entry
 * it marks the fight as begun, can move a named blocker object to a set position, and starts the
 * fight music. Each tick after that, it checks the objects inside the region against a list of
 * object types. Once none of them remains, it deletes a named blocker object and switches to the
 * resume music, doing so a single time. The begun, complete and finished flags are serialized with
 * the region, so a saved map keeps the fight's progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    /// <summary>
    /// One entry of the fight check list: an object type whose presence in the region keeps the
    /// fight open. The region compares an object's Type to this Type with ==, so only objects of
    /// exactly that type count.
    /// </summary>
    public class FightConditionsItem
    {
        [Entity.FieldSerialize]
        bool ignoreInheritedClasses = false;

        [Entity.FieldSerialize]
        MapObjectType objType = null;

        [Browsable(false)]
        public bool IgnoreInheritedClasses
        {
            get { return ignoreInheritedClasses; }
            set
            {
                ignoreInheritedClasses = value;
            }
        }

        /// <summary>
        /// Gets or sets the object maping to the Entity Type.
        /// </summary>
        public MapObjectType Type
        {
            get { return objType; }
            set
            {
                objType = value;
            }
        }
    }


    public class StartFightRegionType : RegionType
    {
    }

    public class StartFightRegion : Region
    {
        [FieldSerialize]
        private List<FightConditionsItem> fightCheckConditions = new List<FightConditionsItem>();

        [FieldSerialize]
        private bool _hasHappened = false;

        [FieldSerialize]
        private bool _isComplete = false;

        [FieldSerialize]
        private string _musicToPlay;

        [FieldSerialize]
        private string _musicToResume;

        [FieldSerialize]
        private string _blockerObjectToDie;

        /// <summary>
        /// A value of Vec3.Zero means no move, because the entry handler relocates the blocker only
        /// when this is non-zero. The origin itself therefore cannot serve as a blocker position.
        /// </summary>
        [FieldSerialize]
        private Vec3 _blockerObjectToBlock;

        [FieldSerialize]
        private string _blockerObjectToBlockName;

        /// <summary>
        /// Set after the completion actions run, so the blocker removal and the resume music happen
        /// once.
        /// </summary>
        [FieldSerialize]
        private bool _finalLock;

        [Description("Name of the object to delete when the fight condition has been met.")]
        public string BlockerObjectToDie { get { return this._blockerObjectToDie; } set { _blockerObjectToDie = value; } }

        [Description("Give a position to move a object into position and block a player from leaving.")]
        public Vec3 BlockerObjectToBlock { get { return this._blockerObjectToBlock; } set { _blockerObjectToBlock = value; } }

        [Description("Give name of object to move into position and block a player from leaving.")]
        public string BlockerObjectToBlockName { get { return this._blockerObjectToBlockName; } set { _blockerObjectToBlockName = value; } }



        [Description("Pick which type files should be checked for inside of the fight region. ex. enemy units, keycards, weapons")]
        public List<FightConditionsItem> FightCheckConditions { get { return fightCheckConditions; } set { fightCheckConditions = value; } }

        [Editor(typeof(Engine.Utils.EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string MusicToPlayForFight
        {
            get { return _musicToPlay; }
            set { _musicToPlay = value; }
        }

        [Editor(typeof(Engine.Utils.EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string MusicToResumeAfterFight
        {
            get { return _musicToResume; }
            set { _musicToResume = value; }
        }


        private StartFightRegionType _type = null;
        public new StartFightRegionType Type { get { return _type; } }


        #region Map Object Overrides

        #region Entity Overrides

        protected override void OnDestroy()
        {
            ObjectIn -= StartFightRegion_ObjectIn;
            base.OnDestroy();
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            ObjectIn += StartFightRegion_ObjectIn;
            // AddTimer registers the region for ticks; without it OnTick, which holds the
            // completion check, would not run.
            AddTimer();
        }

        protected override void OnPreloadResources()
        {
            base.OnPreloadResources();

            // Both music tracks are created as streams during preload; empty names are skipped.
            if (!String.IsNullOrEmpty(MusicToPlayForFight))
                SoundWorld.Instance.SoundCreate(MusicToPlayForFight, SoundMode.Stream);
            if (!String.IsNullOrEmpty(MusicToResumeAfterFight))
                SoundWorld.Instance.SoundCreate(MusicToResumeAfterFight, SoundMode.Stream);
        }

        protected override void OnTick()
        {
            base.OnTick();
            // Before the player has entered, the list is not scanned, and only a stored
            // _isComplete can trigger the block below.
            if (this._hasHappened)
                foreach (FightConditionsItem fightCondition in fightCheckConditions)
                {
                    // Any condition type present in the region ends the tick with the fight still
                    // open. With an empty condition list the loop does nothing and _isComplete
                    // keeps its earlier value, so the fight never completes on its own. Example:
                    // with conditions {A, B} and one B object inside, A sets _isComplete true,
                    // then B matches, resets it to false and returns.
                    if (this.ObjectsInRegion.Any(r => r.Type == fightCondition.Type))
                    {
                        this._isComplete = false;
                        return;
                    }
                    else
                        this._isComplete = true;
                }
            if (this._isComplete)
            {
                if (!this._finalLock)
                {
                    if (!String.IsNullOrEmpty(this._blockerObjectToDie))
                    {
                        MapObject obj;
                        // GetByName gives null for an unknown name, and the as cast gives null for
                        // a non-MapObject. Either way nothing is deleted, but the music still
                        // switches.
                        obj = Entities.Instance.GetByName(_blockerObjectToDie) as MapObject;
                        if (obj != null)
                        {
                            obj.SetDeleted();
                            EngineConsole.Instance.Print("Removed blocker object: " + obj.Name);
                        }

                    }
                EngineConsole.Instance.Print("Starting resume music " + _musicToResume);
                GameMusic.MusicPlay(this._musicToResume, true);
                this._finalLock = true;

                }
            }
        }


   


        #endregion
        #endregion


        void StartFightRegion_ObjectIn(Entity entity, MapObject obj)
        {
            if (PlayerIntellect.Instance != null && PlayerIntellect.Instance.ControlledObject == obj)
            {
                // On a server the handler only warns and leaves _hasHappened false.
                if (EntitySystemWorld.Instance.IsServer())
                {
                    Log.Warning("StartFightRegion: Networking mode is not supported.");
                    return;
                }

                // Only the first player entry starts the fight; later entries return here.
                if (_hasHappened)
                    return;

                this._hasHappened = true;

                if (!String.IsNullOrEmpty(this._blockerObjectToBlockName))
                {
                    MapObject ent;
                    ent = Entities.Instance.GetByName(_blockerObjectToBlockName) as MapObject;
                    if (ent != null && this._blockerObjectToBlock != Vec3.Zero)
                    {
                        ent.Position = this._blockerObjectToBlock;
                        EngineConsole.Instance.Print(String.Format("Placed blocker object: {0} into position at {1}", ent.Name, this._blockerObjectToBlock.ToString()));
                    }
                }

                EngineConsole.Instance.Print("Starting fight music " + _musicToPlay);
                GameMusic.MusicPlay(_musicToPlay, true);
            }
        }
    }
}
