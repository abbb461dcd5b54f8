using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// A side units belong to, with its colour.
	/// </summary>
	public class FactionType : EntityType
	{
		[FieldSerialize( "color" )]
		ColorValue color = new ColorValue( 1, 1, 1 );

		[DefaultValue( typeof( ColorValue ), "1 1 1" )]
		public ColorValue Color
		{
			get { return color; }
			set { color = value; }
		}
	}

	/// <summary>
	/// The entity class of <see cref="FactionType"/>, so that type files can declare factions.
	/// </summary>
	public class Faction : Entity
	{
	}
}
