using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace GameEntities
{
    /// <summary>
    /// Defines a <see cref="Settings"/>.
    /// </summary>
    public class Settings : Entity
    {
        /// <summary>
        /// Filled from the matching SettingsType when the entity is created.
        /// </summary>
        [TypeField]
        private SettingsType _type;

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        public new SettingsType Type
        {
            // Hides the base Type so callers get the settings type without a cast.
            get { return _type; }
        }
    }
}
