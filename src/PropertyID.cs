using System;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Base class for resourceable property.
	/// </summary>
	public class PropertyID : Entity
	{
		/// <summary>
		/// Filled in by the engine from the entity's type and exposed as PropertyIDType through
		/// Type.
		/// </summary>
		[TypeField]
		PropertyIDType _type = null;

		public new PropertyIDType Type
		{
			get { return _type; }
		}
	}
}
