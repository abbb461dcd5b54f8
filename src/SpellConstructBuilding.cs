/*
 * Lets a unit place a building: it shows a coloured preview under the cursor, checks the spot,
 * walks the caster there and then creates the building. FillContextSensitiveActionDescriptor runs
 * while the player chooses a spot: it lifts the point by the model's height offset, checks it with
 * IsValidPosition, moves it to a nearby free cell if needed, and keeps the OnRenderUI preview
 * alive through renderCounter. OnSpellInit then places a construction site and, for an OrderableAI
 * caster, issues a move order whose result OnIntellectOrderChange handles. OnSpellEffect removes
 * the caster's sites and creates the real building. The static buildings list and
 * buildingConstructors map are shared by every instance and drive the no-build-radius and overlap
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.UISystem;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.FileSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a spell of the SpellConstructBuilding type.
	/// </summary>
	public partial class SpellConstructBuilding : SpellOnTarget
	{
		/// <summary>Gets the type of this spell.</summary>
		public SpellConstructBuildingType Type
		{
			get { return _type; }
		}
		[TypeField]
		private SpellConstructBuildingType _type = null;

		/// <summary>
		/// Represents the method information that is passed with events.
		/// </summary>
		public delegate void ConstructionSiteConstructedDelegate(
			MapObject constructionSite, MapObjectType buildingType, Unit constructor );

		/// <summary>Occurs when construction of a building is started.</summary>
		public static event ConstructionSiteConstructedDelegate ConstructionSiteConstructed;

		/// <summary>
		/// Represents the method information that is passed with events.
		/// </summary>
		public delegate void BuildingConstructedDelegate( MapObject building, Unit constructor );

		/// <summary>Occurs when a building is constructed.</summary>
		public static event BuildingConstructedDelegate BuildingConstructed;

		static readonly string constructionSiteTypeNameSuffix = Encoding.Unicode.GetString(
			Convert.FromBase64String( "RAB1AG0AbQB5AEYAbwByAEMAbwBuAHMAdAByAHUAYwB0AGkAbwBuAFMAaQB0AGUA" ) );
		static readonly string validPositionFactionTypeName = Encoding.Unicode.GetString(
			Convert.FromBase64String( "RAB1AG0AbQB5AEYAYQBjAHQAaQBvAG4ARgBvAHIAQwBvAGwAbwByAFYAYQBsAGkAZABQAG8AcwBpAHQAaQBvAG4AVAByAHUAZQA=" ) );

		/// <summary>
		/// Finished buildings from OnBuildingCreated; IsValidPosition rejects any spot within
		/// NoBuildRadius of one of them.
		/// </summary>
		static List<MapObject> buildings = new List<MapObject>();
		/// <summary>
		/// Maps each construction site to the unit that placed it. Every spell instance shares it,
		/// so one caster's sites block other casters but never block the caster itself.
		/// </summary>
		static Dictionary<MapObject, Unit> buildingConstructors = new Dictionary<MapObject, Unit>();

		/// <summary>
		/// Holds one element while a preview is drawn: the caster's first site, or null if it has
		/// none. It is set back to null when the preview is torn down.
		/// </summary>
		public static MapObject[] ChoosingBuildingPlace;

		OrderableAI.GeneralOrder moveOrder;
		Vec3 creationPosition;
		/// <summary>
		/// Element 0 is the point the player picked and element 1 is the free point chosen near it.
		/// Both are NaN when no move was needed.
		/// </summary>
		Vec3[] targetPoints;
		/// <summary>
		/// Countdown shared by FillContextSensitiveActionDescriptor, which resets it to 2, and
		/// OnRenderUI, which decrements it. At 0 the preview is removed and the counter drops to
		/// -3.
		/// </summary>
		int renderCounter;
		Vec3 placementPosition;
		/// <summary>
		/// Lift that puts the bottom of the building's physics model on the ground point.
		/// </summary>
		float placementHeightOffset;
		bool validPosition;
		/// <summary>
		/// Colour state of the previous frame; the preview meshes are recoloured only when this
		/// differs from validPosition.
		/// </summary>
		bool lastValidPosition;
		List<BuildingPreview> previewMeshes;
		/// <summary>
		/// True while OnValidationTick and OnValidationDestroying are subscribed, so
		/// IsValidPosition subscribes them only once.
		/// </summary>
		bool validationHooked;
		/// <summary>
		/// Cached bounds of the building's physics model; Bounds.Zero means they must be loaded
		/// again.
		/// </summary>
		Bounds buildingBounds;
		Bounds mapBounds;
		/// <summary>
		/// Set to 2.5 ticks by every IsValidPosition call; the cached bounds are dropped only after
		/// it runs out.
		/// </summary>
		float validationTimer;

		/////////////////////////////////////////

		protected override bool OnSpellInit()
		{
			// If the target equals the picked point in X and Y, the spell builds at the relocated
			// point instead. When both entries are NaN the comparison is false, because NaN never
			// equals NaN, so TargetPoint is kept.
			creationPosition = TargetPoint;
			if( creationPosition.ToVec2() == targetPoints[ 0 ].ToVec2() )
				creationPosition = targetPoints[ 1 ];

			// A NaN target means no spot was chosen, so nothing is ordered or created.
			if( float.IsNaN( creationPosition.X ) )
				return true;

			// A caster that takes orders walks to the spot first, and creation waits for
			// OnIntellectOrderChange. Any other caster builds at once.
			OrderableAI intellect = Speller.Intellect as OrderableAI;
			if( intellect != null )
			{
				moveOrder = new MoveAI.MoveOrder( creationPosition );
				intellect.Order = moveOrder;
				intellect.OrderChange += OnIntellectOrderChange;
			}
			else
				DoCreation();

			// The site is placed in both cases, so a spot is claimed while the caster is still
			// walking.
			CreateConstructionSite();

			return true;
		}

		MapObject CreateConstructionSite()
		{
			// Without a configured site type, one is looked up by name, or created once and then
			// reused by later calls. A UnitWithBodyMovement site is used for body-movement
			// buildings and a MapObjectExtended site for the rest.
			if( Type.ConstructionSiteType == null )
			{
				if( Type.BuildingType is UnitWithBodyMovementType )
				{
					string typeName = typeof( UnitWithBodyMovement ).Name + constructionSiteTypeNameSuffix;
					Type.ConstructionSiteType = (UnitWithBodyMovementType)EntityTypes.Instance.GetByName( typeName );
					if( Type.ConstructionSiteType == null )
					{
						Type.ConstructionSiteType = (UnitWithBodyMovementType)EntityTypes.Instance.ManualCreateType( typeName,
							EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( UnitWithBodyMovement ).Name ) );
						( (UnitWithBodyMovementType)Type.ConstructionSiteType ).BodyMovementModule =
							UnitWithBodyMovementType.BodyMovementModuleMode.Building;
					}
				}
				else
				{
					string typeName = typeof( MapObjectExtended ).Name + constructionSiteTypeNameSuffix;
					Type.ConstructionSiteType = (MapObjectExtendedType)EntityTypes.Instance.GetByName( typeName );
					if( Type.ConstructionSiteType == null )
					{
						Type.ConstructionSiteType = (MapObjectExtendedType)EntityTypes.Instance.ManualCreateType( typeName,
							EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( MapObjectExtended ).Name ) );
					}
				}
			}

			// The shared site type takes its size or blockade flag from the building type on each
			// call, so it matches whichever building is being placed.
			if( Type.ConstructionSiteType is UnitWithBodyMovementType && Type.BuildingType is UnitWithBodyMovementType )
			{
				( (UnitWithBodyMovementType)Type.ConstructionSiteType ).BodyMovementModuleProperties.Height =
					( (UnitWithBodyMovementType)Type.BuildingType ).BodyMovementModuleProperties.Height;
				( (UnitWithBodyMovementType)Type.ConstructionSiteType ).BodyMovementModuleProperties.Radius =
					( (UnitWithBodyMovementType)Type.BuildingType ).BodyMovementModuleProperties.Radius;
			}

			if( Type.ConstructionSiteType is MapObjectExtendedType && Type.BuildingType is MapObjectExtendedType )
			{
				( (MapObjectExtendedType)Type.ConstructionSiteType ).MotionMap_BlockadePosition =
					( (MapObjectExtendedType)Type.BuildingType ).MotionMap_BlockadePosition;
			}

			MapObject createdConstructionSite = null;
			if( Type.ConstructionSiteType != null )
			{
				if( Type.BuildingType is MapObjectExtendedType &&
					( (MapObjectExtendedType)Type.BuildingType ).MotionMap_BlockadePosition )
				{
					// A site type without a physics model borrows the building's model for this
					// one creation, and the old value is restored afterwards, so the shared type
					// stays unchanged.
					string oldPhysicsModel = Type.ConstructionSiteType.PhysicsModel;
					bool physicsModelReplaced = false;
					if( string.IsNullOrEmpty( Type.ConstructionSiteType.PhysicsModel ) )
					{
						physicsModelReplaced = true;
						Type.ConstructionSiteType.PhysicsModel = Type.BuildingType.PhysicsModel;
					}

					createdConstructionSite = CreateMapObject( Type.ConstructionSiteType, delegate( MapObject building, Unit constructor )
					{
						// Dictionary.Add throws if the same site is already registered.
						buildingConstructors.Add( building, constructor );
						if( ConstructionSiteConstructed != null )
							ConstructionSiteConstructed( building, Type.BuildingType, constructor );
					}, physicsModelReplaced );

					Type.ConstructionSiteType.PhysicsModel = oldPhysicsModel;
				}
				else
				{
					createdConstructionSite = CreateMapObject( Type.ConstructionSiteType, delegate( MapObject building, Unit constructor )
					{
						buildingConstructors.Add( building, constructor );
						if( ConstructionSiteConstructed != null )
							ConstructionSiteConstructed( building, Type.BuildingType, constructor );
					}, false );
				}
			}

			Unit unit = createdConstructionSite as Unit;
			// The site joins the caster's faction when it has an intellect.
			if( unit != null && unit.Intellect != null )
				unit.Intellect.Faction = Speller.Faction;

			return createdConstructionSite;
		}

		void OnIntellectOrderChange( OrderableAI.GeneralOrder order, OrderableAI.GeneralOrder.ResultValue orderResult,
			OrderableAI.GeneralOrder sourceOrder, Unit subUnit, OrderableAI subUnitIntelligence )
		{
			// Sites are kept only when the move order ends in success. Any other change, or a
			// missing caster, removes them.
			bool removeConstructionSites = true;

			if( Speller != null )
			{
				OrderableAI orderableAI = Speller.Intellect as OrderableAI;
				// The handler unsubscribes on its first call, so it reacts to a single order
				// change.
				if( orderableAI != null )
					orderableAI.OrderChange -= OnIntellectOrderChange;

				if( order == moveOrder )
				{
					moveOrder = null;
					if( orderResult == OrderableAI.GeneralOrder.ResultValue.Success )
					{
						removeConstructionSites = false;
						// Sites left waiting for the effect must still be removed if the caster
						// dies first.
						Speller.Destroying += OnSpellerDestroying;

						bool isCreationAllowed = true;
						// Creation handlers can veto the build by setting the flag to false. With
						// several handlers, each one sees the value left by the one before it.
						CreationEventInvoker.InvokeCreation( Speller, ref isCreationAllowed );
						if( isCreationAllowed )
							DoCreation();
					}
				}
			}

			if( removeConstructionSites )
				RemoveConstructionSites( Speller );
		}

		#region RemoteAccess

		/// <summary>Provides access to the construction functionality of the spell.</summary>
		public class RemoteAccess : Spell.RemoteAccess
		{
			/// <summary>Represents the method that handles the <see cref="Creation"/> event.</summary>
			public delegate void CreationDelegate( MagicianUnit builder, ref bool isCreationAllowed );

			/// <summary>Invoked when a creation of the building is taking place.</summary>
			public static event CreationDelegate Creation;

			/// <summary>
			/// Raises the <see cref="Creation"/> event.
			/// </summary>
			/// <param name="isCreationAllowed"></param>
			/// <param name="builder">Is what has made the building.</param>
			protected static void InvokeCreationEvent( MagicianUnit builder, ref bool isCreationAllowed )
			{
				// Each handler receives the flag by reference; the value left by the last handler
				// wins.
				if( Creation != null )
					Creation( builder, ref isCreationAllowed );
			}

			/// <summary>
			/// Sets the target of the spell and creates the construction site there.
			/// </summary>
			/// <param name="spell"></param>
			/// <param name="targetPoint">The target point of the construction.</param>
			/// <returns></returns>
			public static MapObject ConstructConstructionSite( SpellConstructBuilding spell, Vec3 targetPoint )
			{
				// The target is set first because CreateConstructionSite reads the spell's Type
				// and Speller state rather than the point.
				spell.SetTarget( targetPoint );
				return spell.CreateConstructionSite();
			}

			/// <summary>
			/// Creates the building of the spell.
			/// </summary>
			/// <param name="spell"></param>
			/// <param name="building"></param>
			public static void DoConstructBuilding( SpellConstructBuilding spell, MapObject building )
			{
				spell.ConstructBuilding( building );
			}

			/// <summary>
			/// Performs the creation of the spell.
			/// </summary>
			/// <param name="spell"></param>
			public static void DoCreation( SpellConstructBuilding spell )
			{
				spell.DoCreation();
			}
		}

		#endregion

		#region spell effect

		protected override bool OnSpellEffect()
		{
			// OnSpellerDestroying is called directly, after the handler is detached, so the
			// caster's sites go away before the real building takes the spot.
			Speller.Destroying -= OnSpellerDestroying;
			OnSpellerDestroying( Speller );

			ConstructBuilding( Type.BuildingType );

			return true;
		}

		#endregion

		void ConstructBuilding( object type )
		{
			// OnBuildingCreated adds the result to the buildings list and raises
			// BuildingConstructed.
			CreateMapObject( type, OnBuildingCreated, false );
		}

		void OnSpellerDestroying( Entity sender )
		{
			sender.Destroying -= OnSpellerDestroying;
			// Removes the sites of the unit that is being destroyed.
			RemoveConstructionSites( (Unit)sender );
		}

		void RemoveConstructionSites( Unit sender )
		{
			//remove created construction sites
			foreach( KeyValuePair<MapObject, Unit> pair in buildingConstructors )
			{
				// Sites are only marked for deletion here. Removing entries from the dictionary
				// inside this foreach would throw an InvalidOperationException.
				if( pair.Value == sender )
					pair.Key.SetShouldDelete();
			}
		}

		/////////////////

		public override string FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor,
			ContextSensitiveActionDescriptor.ContextIDValue contextID )
		{
			// A null descriptor returns an empty string. A caster that is busy with another spell
			// returns null and has both actions cleared.
			if( contextSensitiveActionDescriptor == null )
				return "";

			if( Speller == null || Speller.ActiveSpell != null )
			{
				validPosition = false;
				contextSensitiveActionDescriptor.ActionOnMapObject = null;
				contextSensitiveActionDescriptor.ActionOnPosition = null;
				return null;
			}

			placementPosition = contextSensitiveActionDescriptor.Position;
			// With no ground point, the hovered object's position is used, lowered by its floor
			// height when it is a body-movement unit.
			if( float.IsNaN( placementPosition.X ) || float.IsNaN( placementPosition.Y ) || float.IsNaN( placementPosition.Z ) )
			{
				MapObject mapObject = contextSensitiveActionDescriptor.MapObject;
				if( mapObject != null )
				{
					placementPosition = mapObject.Position;
					UnitWithBodyMovementType unitType = mapObject.Type as UnitWithBodyMovementType;
					if( unitType != null )
						placementPosition.Z -= unitType.BodyMovementModuleProperties.FloorHeight;
				}
			}

			if( float.IsNaN( placementHeightOffset ) )
			{
				placementHeightOffset = 0;
				if( Type.BuildingType.PhysicsModel != null )
				{
					PhysicsModel physicsModel = PhysicsWorld.Instance.LoadPhysicsModel( Type.BuildingType.PhysicsModel );
					// For example, a model whose bounds start at Z -1.5 gives an offset of 1.5, so
					// a ground point at Z 10 becomes 11.5.
					placementHeightOffset = -physicsModel.GetGlobalBounds().Minimum.Z;
					physicsModel.Dispose();
				}
			}

			placementPosition = placementPosition + placementHeightOffset * Vec3.ZAxis;
			validPosition = IsValidPosition( placementPosition );

			targetPoints = new Vec3[ 2 ];
			targetPoints[ 0 ] = new Vec3( float.NaN, float.NaN, float.NaN );
			targetPoints[ 1 ] = new Vec3( float.NaN, float.NaN, float.NaN );

			// When the spot is blocked, the path-find grid is searched near it for the nearest
			// free point.
			if( !validPosition && RTSGridPathFindSystem.Instance != null )
			{
				//find a free place nearby
				List<Vec3> candidates = new List<Vec3>();
				RTSGridPathFindSystem.Instance.DoFindPosition( placementPosition.ToVec2(), null,
					RTSGridPathFindSystem.FreeMovement, delegate( Vec3 pos )
					{
						// Each probed point is dropped to the motion-map height. Points with no
						// height, or points that fail validation, are skipped.
						pos.Z = RTSGridPathFindSystem.Instance.GetMotionMapHeight( pos.ToVec2() );
						if( !float.IsNaN( pos.Z ) && IsValidPosition( pos ) )
							candidates.Add( pos );

						Vec2i cell = RTSGridPathFindSystem.Instance.GetMapMotionPosition( placementPosition.ToVec2() );
						Vec2 cellPosition = new Vec2( mapBounds.Minimum.X, mapBounds.Minimum.Y ) +
							new Vec2( (float)cell.X, (float)cell.Y ) * RTSGridPathFindSystem.Instance.Type.FieldSize;

						if( candidates.Count > 0 )
							return true;
						// The callback returns true once it has a candidate, or once the probe is
						// more than 16 units away (a squared distance over 256) from the origin of
						// the cell under the cursor.
						return ( cellPosition - pos.ToVec2() ).LengthSqr() > 256f;
					} );

				if( candidates.Count > 0 )
				{
					Vec3 nearest = new Vec3( float.NaN, float.NaN, float.NaN );
					float nearestDistanceSqr = float.PositiveInfinity;
					foreach( Vec3 candidate in candidates )
					{
						// Only horizontal distance decides which candidate is nearest.
						float distanceSqr = ( placementPosition - candidate ).ToVec2().LengthSqr();
						if( nearestDistanceSqr > distanceSqr )
						{
							nearestDistanceSqr = distanceSqr;
							nearest = candidate;
						}
					}
					nearest.Z = RTSGridPathFindSystem.Instance.GetMotionMapHeight( nearest.ToVec2() );

					targetPoints = new Vec3[ 2 ];
					targetPoints[ 0 ] = placementPosition;
					targetPoints[ 1 ] = nearest;

					// The relocated point gets the same lift, and the preview and action now use
					// it.
					placementPosition = nearest + placementHeightOffset * Vec3.ZAxis;
					validPosition = true;
				}
			}

			string result;
			if( validPosition )
			{
				contextSensitiveActionDescriptor.ActionOnMapObject = null;
				// Only a valid spot gets a ground action; both branches return an empty
				// description.
				contextSensitiveActionDescriptor.ActionOnPosition = DoSpellOnGround;
				result = "";
			}
			else
			{
				contextSensitiveActionDescriptor.ActionOnMapObject = null;
				contextSensitiveActionDescriptor.ActionOnPosition = null;
				result = "";
			}

			// After a teardown the counter starts at -3, so two calls in a row are needed to reach
			// -1 and hook the preview again. Setting lastValidPosition to the opposite value
			// forces a recolour on the next frame.
			if( renderCounter < 0 )
			{
				renderCounter++;
				if( renderCounter == -1 )
				{
					lastValidPosition = !validPosition;
					renderCounter = 2;
					ScreenControlManager.Instance.RenderUI += OnRenderUI;
				}
			}
			else
				renderCounter = 2;

			return result;
		}

		void OnRenderUI( EControl sender, GuiRenderer renderer )
		{
			// A null previewMeshes means this is the first frame after hooking, so the caster's
			// site is published and the meshes are built.
			if( previewMeshes == null )
			{
				ChoosingBuildingPlace = new MapObject[ 1 ];
				ChoosingBuildingPlace[ 0 ] = null;
				foreach( KeyValuePair<MapObject, Unit> pair in buildingConstructors )
				{
					if( pair.Value == Speller )
					{
						ChoosingBuildingPlace[ 0 ] = pair.Key;
						break;
					}
				}
				CreatePreviewMeshes();
			}

			// Reaching 0 means FillContextSensitiveActionDescriptor has not renewed the counter
			// for two frames, so the preview is removed.
			if( renderCounter == 0 )
			{
				ChoosingBuildingPlace = null;
				DestroyPreviewMeshes();
				renderCounter = -3;
			}
			else
				renderCounter--;

			if( previewMeshes == null )
				return;

			bool colorChanged = false;
			if( lastValidPosition != validPosition )
			{
				lastValidPosition = validPosition;
				colorChanged = true;
			}

			foreach( BuildingPreview preview in previewMeshes )
			{
				if( colorChanged )
				{
					// Green means valid and red means blocked. The faction type is named
					// PreviewFactionTrue or PreviewFactionFalse, from bool.ToString, and its
					// colour is set only when the type is created.
					ColorValue color = validPosition ? new ColorValue( 0, 1, 0 ) : new ColorValue( 1, 0, 0 );
					string factionTypeName = "PreviewFaction" + validPosition;
					FactionType factionType = (FactionType)EntityTypes.Instance.GetByName( factionTypeName );
					if( factionType == null )
					{
						factionType = (FactionType)EntityTypes.Instance.ManualCreateType( factionTypeName,
							EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( Faction ).Name ) );
						factionType.Color = color;
					}

					foreach( MovableObject movableObject in preview.SceneNode.MovableObjects )
					{
						MeshObject meshObject = movableObject as MeshObject;
						if( meshObject != null )
						{
							for( int n = 0; n < meshObject.Mesh.SubMeshes.Length; n++ )
								Faction.ColorizeTransparent( meshObject, n, factionType );
						}
					}
				}

				// The preview follows the cursor every frame, even when its colour is unchanged.
				preview.Position = placementPosition;
			}
		}

		void DestroyPreviewMeshes()
		{
			ScreenControlManager.Instance.RenderUI -= OnRenderUI;

			foreach( BuildingPreview preview in previewMeshes )
			{
				// The attached objects are copied to a list first, because detaching them while
				// enumerating the node's own collection would change that collection mid-loop.
				List<MovableObject> movableObjects = new List<MovableObject>();
				foreach( MovableObject movableObject in preview.SceneNode.MovableObjects )
					movableObjects.Add( movableObject );

				foreach( MovableObject movableObject in movableObjects )
				{
					preview.SceneNode.Detach( movableObject );
					movableObject.Dispose();
				}
			}

			// Scene nodes are disposed in a second pass, after all their objects have been
			// detached and disposed.
			foreach( BuildingPreview preview in previewMeshes )
				preview.SceneNode.Dispose();

			// Two faction types found by name are destroyed when present.
			FactionType factionType = (FactionType)EntityTypes.Instance.GetByName( validPositionFactionTypeName );
			if( factionType != null )
				EntityTypes.Instance.ManualDestroyType( factionType );

			factionType = (FactionType)EntityTypes.Instance.GetByName( "MeniMharr" );
			if( factionType != null )
				EntityTypes.Instance.ManualDestroyType( factionType );

			previewMeshes = null;
		}

		void OnValidationTick( Entity entity )
		{
			validationTimer -= Entity.TickDelta;
			// Waits until no validation has run for 2.5 ticks and the preview has stopped, then
			// unhooks and clears the cached bounds.
			if( !( validationTimer <= 0 ) )
				return;
			if( renderCounter > 0 )
				return;

			Tick -= OnValidationTick;
			OnValidationDestroying( entity );
		}

		void OnValidationDestroying( Entity entity )
		{
			validationHooked = false;
			Destroying -= OnValidationDestroying;
			// Bounds.Zero makes the next IsValidPosition call reload the model bounds and the map
			// bounds.
			buildingBounds = Bounds.Zero;
		}

		public bool IsValidPosition( Vec3 position )
		{
			MapObject blockingObject = null;
			return IsValidPosition( position, ref blockingObject );
		}

		bool IsValidPosition( Vec3 position, ref MapObject blockingObject )
		{
			bool valid = true;
			Bounds checkBounds = Bounds.Zero;
			Rect motionMapRect = Rect.Zero;

			// Each check pushes back the moment when the cached bounds are dropped.
			validationTimer = 2.5f * Entity.TickDelta;

			Map.GetObjectsDelegate checkObject = delegate( MapObject obj )
			{
				if( obj == null )
					return;
				Unit constructor;
				buildingConstructors.TryGetValue( obj, out constructor );
				if( constructor != Speller )
					valid = false;
			};

			if( buildingBounds == Bounds.Zero )
			{
				mapBounds = Map.Instance.InitialCollisionBounds;
				PhysicsModel physicsModel = PhysicsWorld.Instance.LoadPhysicsModel( Type.BuildingType.PhysicsModel );
				buildingBounds = physicsModel.GetGlobalBounds();
				physicsModel.Dispose();
			}

			// The cached model bounds are moved to the tested position. The motion map is checked
			// over their horizontal extent.
			Bounds bounds = buildingBounds + position;
			checkBounds = bounds;
			motionMapRect = new Rect( bounds.Minimum.ToVec2(), bounds.Maximum.ToVec2() );

			if( RTSGridPathFindSystem.Instance != null )
			{
				//ignore own construction sites
				MapObject removedObject = null;
				// The caster's own sites are taken off the motion map while it is checked, so the
				// caster can rebuild on its own claim. All of them are restored afterwards.
				foreach( KeyValuePair<MapObject, Unit> pair in buildingConstructors )
				{
					if( pair.Value == Speller )
					{
						removedObject = pair.Key;
						RTSGridPathFindSystem.Instance.DoTempRemoveObjectFromMotionMap( removedObject );
					}
				}

				valid = RTSGridPathFindSystem.Instance.IsFreeInMapMotion( motionMapRect,
					new List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>>() );

				if( removedObject != null )
					RTSGridPathFindSystem.Instance.RestoreAllTempRemovedObjectsFromMotionMap();

				float fieldSize = RTSGridPathFindSystem.Instance.Type.FieldSize;
				float halfHeight = 0.5f * ( bounds.Maximum.Z - bounds.Minimum.Z );

				// checkBounds grows to whole grid cells at half the model height. With field size
				// 2 and map minimum 0, a minimum cell of 1 gives an edge of 2, and a maximum cell
				// of 3 becomes 4, giving an edge of 8.
				Vec2i cell = RTSGridPathFindSystem.Instance.GetMapMotionPosition( bounds.Minimum.ToVec2() );
				Vec2 cellPosition = new Vec2( mapBounds.Minimum.X, mapBounds.Minimum.Y ) +
					new Vec2( (float)cell.X, (float)cell.Y ) * fieldSize;
				checkBounds.Add( new Vec3( cellPosition.X, cellPosition.Y, halfHeight ) );

				cell = RTSGridPathFindSystem.Instance.GetMapMotionPosition( bounds.Maximum.ToVec2() ) + new Vec2i( 1, 1 );
				cellPosition = new Vec2( mapBounds.Minimum.X, mapBounds.Minimum.Y ) +
					new Vec2( (float)cell.X, (float)cell.Y ) * fieldSize;
				checkBounds.Add( new Vec3( cellPosition.X, cellPosition.Y, halfHeight ) );
			}

			// A configured grid property must also be free in the same rectangle.
			if( valid && Type.GridPropertyID != null )
			{
				CollectionEditorType.EntityTypeCollectionItem<PropertyIDType> item =
					new CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>();
				item.EntityType = Type.GridPropertyID;
				List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>> items =
					new List<CollectionEditorType.EntityTypeCollectionItem<PropertyIDType>>();
				items.Add( item );
				if( RTSGridPathFindSystem.Instance != null )
					valid = RTSGridPathFindSystem.Instance.IsFreeInMapMotion( motionMapRect, items );
			}

			if( valid )
			{
				foreach( KeyValuePair<MapObject, Unit> pair in buildingConstructors )
				{
					// Another caster's site within NoBuildRadius blocks the spot and is reported
					// through blockingObject. A site already passed in as blockingObject is
					// skipped.
					if( ( pair.Key.Position - position ).LengthFast() <= Type.NoBuildRadius )
					{
						if( pair.Value == Speller )
							continue;
						if( blockingObject != null && blockingObject == pair.Key )
							continue;
						blockingObject = pair.Key;
						valid = false;
						break;
					}
				}

				if( valid )
				{
					foreach( MapObject building in buildings )
					{
						if( ( building.Position - position ).LengthFast() <= Type.NoBuildRadius )
						{
							valid = false;
							break;
						}
					}
				}
			}

			if( !valid )
				return false;

			// The first successful check starts the timer that later drops the cached bounds.
			if( !validationHooked )
			{
				validationHooked = true;
				Tick += OnValidationTick;
				Destroying += OnValidationDestroying;
			}

			// Physics bodies overlapping the cell-aligned bounds are checked first, and the method
			// stops at the first one that blocks.
			Body[] bodies = PhysicsWorld.Instance.VolumeCast( checkBounds, 6 );
			foreach( Body body in bodies )
			{
				checkObject( MapSystemWorld.GetMapObjectByBody( body ) );
				if( !valid )
					return false;
			}

			Bounds getObjectsBounds = new Bounds( checkBounds );
			// The search area is widened horizontally by half its size on each side, with Z left
			// unchanged. Only objects whose position lies inside checkBounds and that have a
			// physics model are tested.
			Vec3 size = checkBounds.GetSize();
			size.Z = 0;
			getObjectsBounds.Expand( 0.5f * size );
			Map.Instance.GetObjects( getObjectsBounds, delegate( MapObject obj )
			{
				if( !checkBounds.IsContainsPoint( obj.Position ) )
					return;
				if( obj.PhysicsModel == null )
					return;
				checkObject( obj );
			} );

			return valid;
		}

		static void OnBuildingCreated( MapObject building, Unit constructor )
		{
			// Recorded for later NoBuildRadius checks.
			buildings.Add( building );
			if( BuildingConstructed != null )
				BuildingConstructed( building, constructor );
		}

		static void OnBuildingDestroying( Entity entity )
		{
			// Removes the entity from both shared collections, whether it is a site or a finished
			// building.
			buildingConstructors.Remove( (MapObject)entity );
			buildings.Remove( (MapObject)entity );
		}

		/// <summary>
		/// Exists to reach the protected static InvokeCreationEvent from inside the spell.
		/// </summary>
		class CreationEventInvoker : RemoteAccess
		{
			public static void InvokeCreation( MagicianUnit builder, ref bool isCreationAllowed )
			{
				InvokeCreationEvent( builder, ref isCreationAllowed );
			}
		}

		class BuildingPreview
		{
			SceneNode sceneNode;
			Vec3 offset;
			Vec3 position;

			public SceneNode SceneNode
			{
				get { return sceneNode; }
			}

			public Vec3 Offset
			{
				get { return offset; }
			}

			public Vec3 Position
			{
				get { return position; }
				// Moving the preview places its scene node at the new position plus the stored
				// offset.
				set
				{
					position = value;
					sceneNode.Position = position + offset;
				}
			}
		}
	}
}
