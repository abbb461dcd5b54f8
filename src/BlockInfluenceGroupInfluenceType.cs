/*
 * Holds the serialized settings of a blocking influence: the influence group it blocks, a level up
 * to which blocking applies, and whether blocked influences that already exist are removed.
 */
using System.ComponentModel;
using Engine.EntitySystem;

namespace GameEntities
{
	public class BlockInfluenceGroupInfluenceType : InfluenceType
	{
		/// <summary>
		/// May stay null when no group is chosen; nothing here checks it.
		/// </summary>
		[FieldSerialize( "blockedInfluenceGroup" )]
		InfluenceGroupType blockedInfluenceGroup;

		[FieldSerialize( "blockUpToLevel" )]
		float blockUpToLevel;

		[FieldSerialize( "removeExistingBlockedInfluences" )]
		bool removeExistingBlockedInfluences;

		/////////////////////////////////////////

		public InfluenceGroupType BlockedInfluenceGroup
		{
			get { return blockedInfluenceGroup; }
			set { blockedInfluenceGroup = value; }
		}

		/// <summary>
		/// A DefaultValue of 0 matches the field's own default, so an unset level serializes as
		/// unchanged.
		/// </summary>
		[DefaultValue( 0.0f )]
		public float BlockUpToLevel
		{
			get { return blockUpToLevel; }
			set { blockUpToLevel = value; }
		}

		/// <summary>
		/// Removes existing influences which are blocked by this influence.
		/// </summary>
		[DefaultValue( false )]
		public bool RemoveExistingBlockedInfluences
		{
			get { return removeExistingBlockedInfluences; }
			set { removeExistingBlockedInfluences = value; }
		}
	}
}
