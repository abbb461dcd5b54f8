/*
 * Adds constructors to the character and building modules of UnitWithBodyMovement. Each keeps its
 * owner and reads the owner type's body movement properties, so the owner's Type must already be
 * set. The character module also copies MaxVelocity into its own field.
 */
using System.Drawing.Design;
using Engine.Utils;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.MathEx;

namespace GameEntities
{
	public partial class UnitWithBodyMovement
	{
		public partial class CharacterModule
		{
			public CharacterModule( UnitWithBodyMovement owner )
			{
				this.owner = owner;
				type = owner.Type.BodyMovementModuleProperties;
				maxVelocity = type.MaxVelocity;
			}
		}

		public partial class BuildingModule
		{
			public BuildingModule( UnitWithBodyMovement owner )
			{
				this.owner = owner;
				type = owner.Type.BodyMovementModuleProperties;
			}
		}
	}
}
