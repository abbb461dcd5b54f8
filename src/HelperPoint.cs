/*
 * A map object that can move itself onto the heightmap terrain surface once its creation finishes.
 * OnPostCreate checks the serialized snap flag and, if set, calls SnapMapObjectToHeightmap.
 * Snapping happens only outside the editor and only when a map is loaded. It keeps X and Y, sets Z
 * to the terrain height plus 1.75, and reports the new Z on the engine console when one exists.
 */
#region Using Directives

using System.ComponentModel;
using System.Linq;
using Engine.EntitySystem;
using Engine.MapSystem;
using GameCommon;

#endregion

namespace GameEntities
{
    public class HelperPoint : MapObject
    {
        HelperPointType _type;

        /// <summary>
        /// Serialized with the object and false by default, so no snapping happens unless the flag
        /// is set.
        /// </summary>
        [FieldSerialize]
        [DefaultValue( "False" )]
        private bool shouldSnapToHeightmap = false;

        [DefaultValue( "False" )]
        public bool ShouldSnapToHeightmap
        {
            set
            {
                shouldSnapToHeightmap = value;
            }
            get
            {
                return shouldSnapToHeightmap;
            }
        }

        public HelperPointType Type
        {
            get { return _type; }
        }

        protected override void OnPostCreate( bool loaded )
        {
            base.OnPostCreate( loaded );
            // Runs after the base post-creation, so snapping uses the position that the base setup
            // leaves.
            if( shouldSnapToHeightmap )
            {
                SnapMapObjectToHeightmap();
            }
        }

        internal void SnapMapObjectToHeightmap()
        {
            // Inside the editor, or with no loaded map, the position is left as it was set.
            if( !EntitySystemWorld.Instance.IsEditor() && Map.Instance != null )
            {
                // Only the first HeightmapTerrain child of the map is used; if there is none,
                // nothing changes.
                HeightmapTerrain heightmap = Map.Instance.Children.OfType< HeightmapTerrain >().FirstOrDefault();
                if( heightmap != null )
                {
                    // Example: a point at (10, 20, 0) over terrain of height 5 moves to (10, 20,
                    // 6.75).
                    Position = new Engine.MathEx.Vec3( Position.X, Position.Y, heightmap.GetHeight( Position.ToVec2(), false ) + 1.75f );
                    if( EngineConsole.Instance != null )
                    {
                        EngineConsole.Instance.Print( "Updated " + Type.FullName + " position.Z to " + Position.Z.ToString() );
                    }
                }
            }
        }
    }
}
