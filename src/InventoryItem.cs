/*
 * An inventory entry that pairs an item type with a quantity, a price, two bullet counts and an
 * optional Item reference. Each field carries both entity and entity-type serialize attributes.
 * Two copy constructors clone an entry, and one of them replaces the quantity. ToString builds a
 * label whose tag depends on the item type's class. CompareTo orders entries by type name, and
 * Equals treats two entries as equal when their types have the same file path.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.Utils;

#endregion

namespace GameEntities
{
    public class InventoryItem : IComparable, IEquatable< InventoryItem >
    {
        public const string INVENTORY_DEFAULT_ICON = @"Gui\HUD\BLOCK";
        public const string INVENTORY_UNKNOWN_ICON = @"Gui\HUD\BLOCKHUH";

        [EntityType.FieldSerialize]
        [Entity.FieldSerialize]
        int bulletCount1;
        [EntityType.FieldSerialize]
        [Entity.FieldSerialize]
        int bulletCount2;
        [Entity.FieldSerialize]
        [EntityType.FieldSerialize]
        ItemType itemType;
        /// <summary>
        /// A new entry starts with a price of 1 and a quantity of 1.
        /// </summary>
        [Entity.FieldSerialize]
        [EntityType.FieldSerialize]
        int price = 1;
        [Entity.FieldSerialize]
        [EntityType.FieldSerialize]
        int quantity = 1;

        public InventoryItem()
        {
        }

        public InventoryItem( InventoryItem copyItem )
        {
            price = copyItem.Price;
            // The Item reference is copied, so both entries point to the same Item object.
            Item = copyItem.Item;
            itemType = copyItem.ItemType;
            quantity = copyItem.Quantity;
            bulletCount1 = copyItem.BulletCount1;
            bulletCount2 = copyItem.BulletCount2;
        }

        /// <summary>
        /// Works like the plain copy but replaces the quantity. Example: copying an entry of 5 with
        /// newQuantity 2 gives an entry of 2 with the same type, price and bullet counts.
        /// </summary>
        public InventoryItem( InventoryItem copyItem, int newQuantity )
        {
            price = copyItem.Price;
            Item = copyItem.Item;
            itemType = copyItem.ItemType;
            quantity = newQuantity;
            bulletCount1 = copyItem.BulletCount1;
            bulletCount2 = copyItem.BulletCount2;
        }

        [Browsable( false )]
        public int BulletCount1
        {
            get { return bulletCount1; }
            set { bulletCount1 = value; }
        }

        [Browsable( false )]
        public int BulletCount2
        {
            get { return bulletCount2; }
            set { bulletCount2 = value; }
        }

        /// <summary>
        /// An auto-property with no serialize attribute, so unlike the fields it is not marked for
        /// serialization.
        /// </summary>
        [Browsable( false )]
        public Item Item
        {
            get;
            set;
        }

        public ItemType ItemType
        {
            get { return itemType; }
            set { itemType = value; }
        }

        public int Price
        {
            get { return price; }
            set { price = value; }
        }

        public int Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }

        public override string ToString()
        {
            string itemInfo = string.Empty;
            // If no item type is set, ToString returns "(not initialized)".
            if( itemType != null )
            {
                // The tag is chosen from the text of the type's ClassInfo, and any class not
                // listed here gets "MSC:".
                switch( itemType.ClassInfo.ToString() )
                {
                case "LogItem":
                    itemInfo = "LOG:";
                    break;
                case "BulletItem":
                    itemInfo = "AMO:";
                    break;
                case "HealthItem":
                    itemInfo = "AID:";
                    break;
                case "MiniGameItem":
                    itemInfo = "TOY:";
                    break;
                case "WeaponItem":
                    itemInfo = "WPN:";
                    break;
                default:
                    itemInfo = "MSC:";
                    break;
                }

                // Example: a type whose ClassInfo reads HealthItem, named Medkit, with quantity 3
                // and price 20, gives "AID: Medkit (3) @ [$20]".
                return string.Format( "{0} {1} ({2}) @ [${3}]", itemInfo, itemType.Name, quantity.ToString(), price.ToString() );
            }
            return "(not initialized)";
        }

        public int CompareTo( object obj )
        {
            // Any argument that is not an InventoryItem is reported through Log.FatalAsException,
            // and if that call returns, the result is 0.
            if( obj is InventoryItem )
            {
                InventoryItem item = (InventoryItem)obj;
                // Only the type names are compared, so two entries of the same type compare equal
                // whatever their quantity or price.
                return itemType.Name.CompareTo( item.ItemType.Name );
            }
            Log.FatalAsException( "Object is not an Inventory Item." );
            return 0;
        }

        public bool Equals( InventoryItem other )
        {
            // Equality depends only on the type's file path, so entries that differ in quantity,
            // price or bullet counts are still equal.
            return other.ItemType.FilePath == ItemType.FilePath;
        }
    }
}
