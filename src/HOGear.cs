/*
 * Implements a gear collectible that can be locked in place and spun. OnAttach picks which
 * attached mesh is the gear. SetAttached switches magnetism off and records that mesh's body
 * position. While attached, each tick pins the body at that position and turns the mesh's rotation
 * offset.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.PhysicsSystem;
using ProjectCommon;
using GameCommon;
using Engine.Utils;

namespace GameEntities
{
    public class HOGearType : HOCollectedType
    {

    }

    public class HOGear : HOCollected
    {
        HOGearType _type = null;
        public new HOGearType Type { get { return _type; } }

        MapObjectAttachedMesh _gearMesh = null;
        Vec3 _attachedPosition = new Vec3(0, 0, 0);
        float _rotationAngleSpeed = 5.0f;
        bool _isAttached = false;

        protected override void OnAttach(MapObjectAttachedObject attachedObject)
        {
            base.OnAttach(attachedObject);

            MapObjectAttachedMesh mesh = attachedObject as MapObjectAttachedMesh;
            if (mesh != null)
            {
                // Because && binds tighter than ||, the first mesh seen is taken as a fallback,
                // and any later mesh whose alias starts with "Shesterenka" replaces it.
                if ((!string.IsNullOrEmpty(mesh.Alias)) && mesh.Alias.StartsWith("Shesterenka") || _gearMesh == null)
                {
                    _gearMesh = mesh;
                }
            }
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);
            restorePosition = GameEntities.RestorePosition.Full;
        }

        public void SetAttached(bool yes)
        {
            _isAttached = yes;
            IsMagnetic = !_isAttached;

            if (_isAttached)
            {
                if (_gearMesh != null)
                {
                    // Without a gear mesh, the stored position keeps its last value, which is
                    // initially zero.
                    _attachedPosition = _gearMesh.Body.Position;
                }
            }
        }

        public bool IsAttached { get { return _isAttached; } }

        protected override void OnTick()
        {
            base.OnTick();

            if (_isAttached)
            {
                if (_gearMesh != null)
                {
                    _gearMesh.Body.Position = _attachedPosition;
                    _gearMesh.Body.ClearForces();
                    _gearMesh.Body.Sleeping = true;
                    
                    // The turn is a fixed _rotationAngleSpeed per tick, not scaled by TickDelta,
                    // and it compounds into the offset every tick.
                    _gearMesh.RotationOffset *= (new Angles(0, 0, _rotationAngleSpeed).ToQuat());
                }
            }
        }
    }
}
