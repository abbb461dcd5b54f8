/*
 * Implements a hint marker that pulses the alpha of its attached billboards each tick and deletes
 * itself when HideHelp is called.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.Utils;
using Engine.NetworkSystem;
using GridPathFinding;
using GameCommon;
using ProjectCommon;
using System.Drawing.Design;

namespace GameEntities
{
    public class HOHelpType : HOCollectedType
    {
    }

    public class HOHelp : HOCollected
    {
        HOHelpType _type = null;
        public new HOHelpType Type { get { return _type; } }

        float localTime = 0;

        protected override void OnTick()
        {
            base.OnTick();

            localTime += TickDelta;

            foreach (MapObjectAttachedObject attachObj in AttachedObjects)
            {
                MapObjectAttachedBillboard attachBild = attachObj as MapObjectAttachedBillboard;
                if (attachBild != null)
                {
                    if (localTime > 0)
                    {
                        // Alpha is the absolute value of sin(localTime), cycling between 0 and 1
                        // with period pi. At localTime near 1.57 it is 1, and near 3.14 it is back
                        // close to 0; the colour stays white.
                        attachBild.Color = new ColorValue(1, 1, 1, (float)Math.Abs(Math.Sin(localTime)));
                    }
                }
            }
        }

        public void HideHelp()
        {
            // Removes the whole entity rather than just hiding it.
            SetDeleted();
        }
    }
}
