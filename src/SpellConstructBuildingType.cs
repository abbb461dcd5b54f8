/*
 * Configures a targeted spell that places a building. It holds the building and construction-site
 * types, a grid property ID and a no-build radius, each serialized under its field name. It forces
 * ground targeting by overriding OnlyOnGround and takes its images from the building type.
 */
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>Defines @SpellConstructBuilding</summary>
	public class SpellConstructBuildingType : SpellOnTargetType
	{
		[FieldSerialize("buildingType")] private MapObjectType buildingType;
		[FieldSerialize("constructionSiteType")] private MapObjectType constructionSiteType;

		[FieldSerialize("gridPropertyID")] private PropertyIDType gridPropertyID;

		[FieldSerialize("noBuildRadius")] private float noBuildRadius;

		/////////////////////////////////////////

		public SpellConstructBuildingType()
		{
		}

		/////////////////////////////////////////

		[Browsable( false )]
		public override System.Collections.Generic.List<CollectionEditorType.TextureCollectionItem> Images
		{
			get 
			{
				// Images come only from a MapObjectExtendedType building with a non-null image
				// collection; a plain MapObjectType or a null BuildingType yields null.
				if( BuildingType is MapObjectExtendedType && ( (MapObjectExtendedType)BuildingType ).Images != null )
					return ( (MapObjectExtendedType)BuildingType ).Images.Images;
				else
					return null;
			}
		}

		[Browsable( false )]
		public override bool OnlyOnGround
		{
			// Fixed to true whatever the serialized onlyOnGround value holds, so SpellOnTarget
			// routes this spell to a ground position even when an object is clicked.
			get { return true; }
		}

		public MapObjectType BuildingType
		{
			get { return buildingType; }
			set { buildingType = value; }
		}

		public MapObjectType ConstructionSiteType
		{
			get { return constructionSiteType; }
			set { constructionSiteType = value; }
		}

		public PropertyIDType GridPropertyID
		{
			get { return gridPropertyID; }
			set { gridPropertyID = value; }
		}

		[DefaultValue( 0.0f )]
		public float NoBuildRadius
		{
			get { return noBuildRadius; }
			set { noBuildRadius = value; }
		}
	}
}
