using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameCommon;
using GameCommon.Utils;

namespace GameEntities
{
    public class SecurityCameraType : DynamicType
    {
    }

    public class SecurityCamera : Dynamic
    {
        private SecurityCameraType _type = null;
        public new SecurityCameraType Type { get { return _type; } }


        protected override void OnRender(Camera camera)
        {
            base.OnRender(camera);

            //ensure that security camera is always in Default animation state unless ForceAnimation is called on it
            if (this.forceAnimationRemainingTime == 0.0f)
                SetForceAnimation("Default", false);
        }
    }
}
