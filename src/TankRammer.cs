/*
 * Deletes units with an Intellect that enter the region and plays an impact sound for each one.
 * Tanks, cranes, turrets, player characters and aircraft are left alone, as are non-unit objects
 * and units without an Intellect.
 */
using System;
using System.IO;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameCommon;
using GameCommon.Utils;
using Engine.SoundSystem;

namespace GameEntities
{
    public class TankRammerType : RegionType
    {
    }

    public class TankRammer : Region
    {

        private TankRammerType _type = null;
        public new TankRammerType Type { get { return _type; } }

        /// <summary>
        /// Relative sound path built with the platform's directory separator.
        /// </summary>
        private static string impactSoundPath = "Sounds" + Path.DirectorySeparatorChar + "impact" + Path.DirectorySeparatorChar + "expllock" + Path.DirectorySeparatorChar + "LOCK1.ogg";

        #region Map Object Overrides

        #region Entity Overrides

        protected override void OnDestroy()
        {
            ObjectIn -= TankRammer_ObjectIn;
            base.OnDestroy();
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            ObjectIn += TankRammer_ObjectIn;
        }

        #endregion
        #endregion


       /// <summary>
       /// Static because it uses no instance state; each region adds and removes this same method
       /// on its ObjectIn event.
       /// </summary>
       static void TankRammer_ObjectIn(Entity entity, MapObject obj)  //this means MapObject objects
        {
           if (obj is Tank || obj is Crane || obj is Turret || obj is PlayerCharacter || obj is Aircraft)
                return;

           Unit unit = obj as Unit;
           if (unit != null && unit.Intellect != null)  //do bots
                {
                    unit.SetShouldDelete();

                    // A new sound is created for every deleted unit. If creation fails, the unit
                    // is still marked for deletion and only the sound is skipped.
                    Sound sound = SoundWorld.Instance.SoundCreate(impactSoundPath, SoundMode.None);

                    if (sound == null)
                        return;

                    SoundWorld.Instance.SoundPlay(sound, EngineApp.Instance.DefaultSoundChannelGroup, .5f);
                }
            }
        }
}
