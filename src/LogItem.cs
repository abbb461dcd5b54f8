/*
 * An item that marks its type as requiring a name when it is created, and as able to be picked up
 * after post-creation.
 */
using System;
using Engine.EntitySystem;
using Engine.Utils;
using GameCommon;
using Engine.MapSystem;

namespace GameEntities
{
    /// <summary>
    /// Defines a LogItem
    /// </summary>
    public class LogItem : Item
    {
        LogItemType _type;

        public LogItemType Type
        {
            get { return _type; }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            Type.AllowEmptyName = false;
        }

        protected override void OnPostCreate( bool loaded )
        {
            base.OnPostCreate( loaded );

            // This is applied after base post-creation on every creation, whether the item was
            // loaded or not.
            Type.CanBePickedUp = true;
        }
    }
}
