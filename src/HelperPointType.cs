/*
 * Type class for helper points that adds nothing to MapObjectType.
 */
#region Using Directives

using Engine.MapSystem;

#endregion

namespace GameEntities
{
    public class HelperPointType : MapObjectType
    {
        public HelperPointType()
        {
        }
    }
}
