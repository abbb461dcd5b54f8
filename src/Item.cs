using System.ComponentModel;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines an <see cref="Item"/> entity type.
	/// </summary>
	public class ItemType : DynamicType
	{
		[FieldSerialize( "canBePickedUp" )]
		bool canBePickedUp;

		[DefaultValue( false )]
		public bool CanBePickedUp
		{
			get { return canBePickedUp; }
			set { canBePickedUp = value; }
		}
	}

	/// <summary>
	/// A thing lying on the map that can be picked up.
	/// </summary>
	public class Item : Dynamic
	{
	}
}
