/*
 * Pairs a resource entity with its ResourceablePropertyType, exposed through a Type property that
 * hides the base one.
 */
using System;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.Renderer;
using Engine.MathEx;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// A type of <see cref="Resource"/>.
	/// </summary>
	public class ResourceableProperty : Resource
	{
		[TypeField]
		ResourceablePropertyType _type = null;

		public new ResourceablePropertyType Type
		{
			get { return _type; }
		}
	}
}
