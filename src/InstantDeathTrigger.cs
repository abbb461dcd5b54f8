/*
 * Kills the locally controlled player object when it enters the region. The region attaches its
 * ObjectIn handler after creation and detaches it on destroy. The handler ignores every object
 * except the one PlayerIntellect controls and does nothing on a server. It then tries the
 * controlled object as a PlayerCharacter and then as a Tank, and calls Die on whichever cast
 * succeeds.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameCommon;
using GameCommon.Utils;


namespace GameEntities
{
    public class InstantDeathRegionType : RegionType
    {
    }

    public class InstantDeathRegion : Region
    {

        private InstantDeathRegionType _type = null;
        public new InstantDeathRegionType Type { get { return _type; } }


        #region Map Object Overrides

        #region Entity Overrides

        protected override void OnDestroy()
        {
            ObjectIn -= InstantDeathRegion_ObjectIn;
            base.OnDestroy();
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            // Subscribing after base creation means entries are handled only once the region
            // exists. OnDestroy removes the same handler, so a destroyed region stops reacting.
            ObjectIn += InstantDeathRegion_ObjectIn;
        }
        #endregion
        #endregion


        void InstantDeathRegion_ObjectIn(Entity entity, MapObject obj)    //this means MapObject objects
        {
            if (PlayerIntellect.Instance != null && PlayerIntellect.Instance.ControlledObject == obj)
            {
                if (EntitySystemWorld.Instance.IsServer())
                {
                    Log.Warning("InstantDeathRegion: Networking mode is not supported.");
                    return;
                }

                try
                {
                    // A direct cast throws InvalidCastException when the controlled object has
                    // another type. The catch logs that and execution falls through to the Tank
                    // attempt, so a PlayerCharacter kill also prints the Tank failure message.
                    PlayerCharacter player = (PlayerCharacter)PlayerIntellect.Instance.ControlledObject;
                    if (player != null)
                    {
                        EngineConsole.Instance.Print("Player has entered a InstantDeathRegion and was killed.");
                        player.Die();
                    }
                }
                catch (Exception)
                {
                    EngineConsole.Instance.Print("Failed to typecast to playerchar...trying for tank...");
                }

                try
                {
                    Tank tank = (Tank)PlayerIntellect.Instance.ControlledObject;
                    if (tank != null)
                    {
                        EngineConsole.Instance.Print("Tank has entered a InstantDeathRegion and was killed.");
                        tank.Die();
                    }
                }
                catch (Exception)
                {
                    EngineConsole.Instance.Print("Failed to typecast to tank...trying for nothing...");
                }


            }

        }
    }
}
