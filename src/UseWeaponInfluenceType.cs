using Engine.MathEx;
using Engine;
using Engine.EntitySystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.UISystem;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Engine.EntitySystem.Entity"/> type for <see cref="UseWeaponInfluence"/>.
	/// </summary>
	public class UseWeaponInfluenceType : InfluenceType
	{
        /// <summary>
		/// Represents a type of the weapon to use.
		/// </summary>
		[FieldSerialize( "weaponType" )]
		WeaponType weaponType = null;

        /// <summary>
        /// Weapon the unit is given for the duration of the influence; when it is a gun, both
        /// modes' capacities may be raised to one shot's expense.
        /// </summary>
        public WeaponType WeaponType
        {
            get { return weaponType; }
            set { weaponType = value; }
        }

	}
}
