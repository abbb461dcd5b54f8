/*
 * An influence whose settings come from a BlockInfluenceGroupInfluenceType, read through Type.
 */
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="BlockInfluenceGroupInfluence"/>.
	/// </summary>
	public class BlockInfluenceGroupInfluence : Influence
	{
		[TypeField]
		BlockInfluenceGroupInfluenceType _type;
		public BlockInfluenceGroupInfluenceType Type { get { return _type; } }
	}
}
