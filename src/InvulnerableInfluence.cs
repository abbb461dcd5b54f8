using System;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="InvulnerableInfluence"/> entity type.
	/// </summary>
	public class InvulnerableInfluenceType : SetConditionInfluenceType
	{
	}

	/// <summary>
	/// Defines an influence for setting invulnerable.
	/// </summary>
	public class InvulnerableInfluence : SetConditionInfluence
	{
		[Entity.TypeField]
		InvulnerableInfluenceType type;

		public static new InvulnerableInfluenceType GetStaticType( string entityName )
		{
			// The existing type is returned when registered; otherwise one is created on demand
			// under this name, so repeated calls reuse it.
			var t = (InvulnerableInfluenceType)EntityTypes.Instance.GetByName( entityName );
			if( t == null )
				t = (InvulnerableInfluenceType)EntityTypes.Instance.ManualCreateType( entityName,
					EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( InvulnerableInfluence ).Name ) );
			return t;
		}

		/// <summary>
		/// Gets the type type of this instance.
		/// </summary>
		public InvulnerableInfluenceType Type
		{
			get { return type; }
		}

		/// <summary>
		/// The only difference from the base influence is which condition it sets.
		/// </summary>
		protected override MapObjectExtended.ConditionValue conditionID
		{
			get { return MapObjectExtended.ConditionValue.Invulnerable; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Assumes the parent is a Dynamic. A parent whose type has a LifeMax of zero removes
			// this influence right after creation.
			if( ( (Dynamic)Parent ).Type.LifeMax == 0 )
				SetDeleted();
		}
	}
}
