/*
 * Entity type for the cannon, holding the name of the entity type that Fire spawns as ammunition.
 */
using System.ComponentModel;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="HOCannon"/> entity type.
	/// </summary>
	public class HOCannonType : HOCollectedType
	{
		[DefaultValue( "Yadro" )]
		[Description( "Снаряд." )]
		[EditorBrowsable( EditorBrowsableState.Always )]
		[Category( "Extra" )]
		public string Ammo
		{
			get { return ammo; }
			set { ammo = value; }
		}
		[FieldSerialize()]
		[DefaultValue( "Yadro" )]
		protected string ammo = "Yadro";
	}
}
