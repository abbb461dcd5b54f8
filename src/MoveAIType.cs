using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.EntitySystem;
using System.Drawing.Design;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="MoveAI"/> for a <see cref="Unit"/>.
	/// </summary>
	public class MoveAIType : OrderableAIType
	{
		/// <summary>
		/// Has no settings of its own; everything it configures comes from OrderableAIType.
		/// </summary>
		public MoveAIType()
		{
		}
	}
}
