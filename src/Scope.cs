using System;
using Engine.EntitySystem;
using System.ComponentModel;
using Engine.MapSystem;
using GameCommon;
using Engine;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.Scope"/> entity type.
	/// </summary>
	public class Scope : Dynamic
	{
		/// <summary>
		/// Serialized with the entity but hidden from the editor; it is changed in code only.
		/// </summary>
		[FieldSerialize]
		bool scopeG = false;
		[Browsable(false)]
		public bool ScopeG
		{
			get { return scopeG; }
			set { scopeG = value; }
		}

		/// <summary>
		/// Not serialized, so after a load it is false.
		/// </summary>
		bool shoot = false;
		[Browsable(false)]
		public bool Shoot
		{
			get { return shoot; }
			set { shoot = value; }
		}

		/// <summary>
		/// Gets the type object of the entity.
		/// </summary>
		public new ScopeType Type
		{
			get { return _type; }
		}
		ScopeType _type = null;
	}
}
