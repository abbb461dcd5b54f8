/*
 * Spell type whose serialized settings name a unit type, a map object type and a lifetime in
 * seconds. Its icon list comes from the unit type rather than from its own data.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.FileSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="SpellSpawnType"/> entity type.
	/// </summary>
	public class SpellSpawnType : SpellType
	{
		//in seconds
		[FieldSerialize( "lifeTime" )]
		private float lifeTime;

		[FieldSerialize( "unitType" )]
		private UnitType unitType;

		[FieldSerialize( "_rallyObjectType" )]
		private MapObjectType _rallyObjectType;


		/////////////////////////////////////////

		[Browsable( false )]
		public override List<CollectionEditorType.TextureCollectionItem> Images
		{
			get
			{
				// Either the unit type or its image holder may be unset, and then no icons are
				// returned, which matches the base class default.
				if( unitType != null && unitType.Images != null )
					return unitType.Images.Images;
				return null;
			}
		}

		[DefaultValue( 0.0f )]
		public float LifeTime
		{
			get { return lifeTime; }
			set { lifeTime = value; }
		}

		public UnitType UnitType
		{
			get { return unitType; }
			set { unitType = value; }
		}

		public MapObjectType RallyObjectType
		{
			get { return _rallyObjectType; }
			set { _rallyObjectType = value; }
		}
	}
}
