/*
 * Declares an editor-configurable, serialized map object type that holds a material name, a grid
 * size and an update interval; only the grid size is validated.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.PhysicsSystem;
using Engine.Utils;

namespace GameEntities
{
    public class BlinkGridType : MapObjectType
    {
        [FieldSerialize]
        private string materialName = "";
        [Editor(typeof(EditorMaterialUITypeEditor), typeof(UITypeEditor))]
        public string MaterialName
        {
            get { return materialName; }
            set { materialName = value; }
        }

        [FieldSerialize]
        private Vec2i gridSize = new Vec2i(8, 8);
        [DefaultValue(typeof(Vec2i), "8 8")]
        public Vec2i GridSize
        {
            get { return gridSize; }
            set
            {
                // If either axis is outside 1..60, the whole value is rejected. A warning is
                // logged and the previous size stays, so setting (8, 61) leaves the grid at its
                // previous size, such as the default (8, 8).
                if (value.X <= 0 || value.X > 60
                    || value.Y <= 0 || value.Y > 60)
                {
                    Log.Warning("Invalid GridSize. Should be in an interval [1, 60].");
                    return;
                }

                gridSize = value;
            }
        }

        [FieldSerialize]
        private float updateTime = 1.0f;
        [DefaultValue(1.0f)]
        public float UpdateTime
        {
            get { return updateTime; }
            // There is no range check here, so zero or negative intervals are stored as given.
            set { updateTime = value; }
        }
    }

}
