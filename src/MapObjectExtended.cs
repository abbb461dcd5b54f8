/*
 * Extends a map object with a combinable condition bit set, a motion-map blockade flag taken from
 * its type, and a marker mesh that is attached below it on demand.
 * Management3dModel_GetMapObjectAttachedMapObject builds the marker on first use.
 * UpdateFactionMarkerColor tints it with a material per faction, and the normal and emphasized
 * state setters show it or make it pulse. After post-creation the object hooks the UI render event
 * to draw a health bar above its highest visible mesh, and it unhooks that event when it is
 * destroyed. Health bar position and distance are kept in static fields shared by every instance.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.UISystem;
using GameCommon;

namespace GameEntities
{
    public class MapObjectExtended : MapObject
	{
		/// <summary>
		/// Each value is a distinct bit, so several conditions can be held together in one field.
		/// </summary>
		[Flags]
		public enum ConditionValue
		{
			Invulnerable = 1,
			Stunned = 2,
		}

		[Entity.TypeField]
		MapObjectExtendedType _type = null;
		public MapObjectExtendedType Type { get { return _type; } }

		bool motionMap_BlockadePosition;
		[Browsable( false )]
		public bool MotionMap_BlockadePosition
		{
			get
			{
				// Until post-creation the getter re-reads the type's value on every call, so early
				// callers see the type setting.
				if( !IsPostCreated )
					motionMap_BlockadePosition = _type.MotionMap_BlockadePosition;
				return motionMap_BlockadePosition;
			}
			private set { motionMap_BlockadePosition = value; }
		}

		ConditionValue conditions;

		public Vec2i MapMotionPosition;

		MapObjectAttachedMapObject marker;
		string currentFactionName;
		bool isNormalState;
		bool isEmphasizedState;
		bool phaseNegative;
		bool needVisibleByState;

		static Vec2 healthBarScreenPosition = Vec2.Zero;
		static float healthBarDistance = 0;
		static object healthBarMapObject = null;

		/// <summary>
		/// Sets or clears every bit of the mask at once and leaves other bits alone; passing
		/// Invulnerable|Stunned with false clears both.
		/// </summary>
		public void SetConditions( ConditionValue conditions, bool value )
		{
			if( value )
				this.conditions |= conditions;
			else
				this.conditions &= ~conditions;
		}
		/// <summary>
		/// True only when every bit of the mask is set, so an empty mask (0) always returns true.
		/// </summary>
		public bool IsConditionsAllSet( ConditionValue conditions )
		{
			return ( this.conditions & conditions ) == conditions;
		}

		public virtual bool MouseSelectable
		{
			get { return _type.MouseSelectable; }
		}

		protected override void OnPreCreate()
		{
			base.OnPreCreate();

			// Mouse-selectable objects join filter group Group2 during pre-creation.
			if( Type.MouseSelectable )
				FilterGroups |= Map.FilterGroups.Group2;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// From here on the getter returns this stored value instead of reading the type.
			MotionMap_BlockadePosition = _type.MotionMap_BlockadePosition;

			// Both handlers stay subscribed until Entity_Destroying removes the ones it knows
			// about.
			ScreenControlManager.Instance.RenderUI += Marker_RenderUI;
			Destroying += Entity_Destroying;
		}


		protected virtual void OnAddListener( Unit intellectedRootUnit, EControl window ) { }
		/// <summary>
		/// The public Do methods only forward to virtual hooks, which are empty here and meant for
		/// subclasses to override.
		/// </summary>
		public void DoAddListener( Unit intellectedRootUnit, EControl window )
		{
			OnAddListener( intellectedRootUnit, window );
		}
		protected virtual void OnRemoveListener() { }
		public void DoRemoveListener()
		{
			OnRemoveListener();
		}

		protected override void OnAttach( MapObjectAttachedObject attachedObject )
		{
			base.OnAttach( attachedObject );

			if( attachedObject is MapObjectAttachedMapObject )
			{
				var attachedMapObject = (MapObjectAttachedMapObject)attachedObject;
				// An attached extended object takes over this object's blockade flag.
				if( attachedMapObject.MapObject is MapObjectExtended )
					( (MapObjectExtended)attachedMapObject.MapObject ).MotionMap_BlockadePosition = MotionMap_BlockadePosition;
			}
		}

		/// <summary>
		/// Builds the marker on the first call and returns the cached one afterwards. The marker is
		/// a "MeshObject" entity created under the same parent, post-created and attached; if that
		/// type is not found, the marker has no MapObject.
		/// </summary>
		MapObjectAttachedMapObject Management3dModel_GetMapObjectAttachedMapObject()
		{
			if( marker == null )
			{
				marker = new MapObjectAttachedMapObject();

				EntityType markerType = EntityTypes.Instance.GetByName( "MeshObject" );
				if( markerType != null )
				{
					markerType.AllowEmptyName = true;
					marker.MapObject = (MapObject)Entities.Instance.Create( markerType, Parent );
					marker.MapObject.PostCreate();
					Attach( marker );

					if( Type is UnitWithBodyMovementType )
					{
						// The marker sits 0.1 above the floor height; for example, a FloorHeight
						// of 0.5 gives a Z offset of -0.4.
						marker.PositionOffset = ( 0.1f - ( (UnitWithBodyMovementType)Type ).BodyMovementModuleProperties.FloorHeight ) * Vec3.ZAxis;
					}
					else
					{
						//bounds of all visible meshes
						Bounds bounds = new Bounds( Vec3.XAxis, Vec3.Zero );
						// Bounds start cleared, so the first box corner replaces them and later
						// corners extend them.
						foreach( MapObjectAttachedObject obj in AttachedObjects )
						{
							if( !( obj is MapObjectAttachedMesh ) || !obj.Visible )
								continue;

							var attachedMesh = (MapObjectAttachedMesh)obj;

							Vec3 position = GetInterpolatedPosition();
							Quat rotation = Rotation;
							if( attachedMesh.Body != null )
							{
								position = attachedMesh.Body.Position;
								rotation = attachedMesh.Body.Rotation;
							}

							Bounds meshBounds = attachedMesh.MeshObject.Mesh.Bounds;
							// Each mesh box is rotated by the body or object rotation combined
							// with the mesh rotation offset, then moved and scaled into world
							// space.
							Box box = new Box( meshBounds, Vec3.Zero, ( rotation * attachedMesh.RotationOffset ).ToMat3() );
							box.Center = position + attachedMesh.PositionOffset * rotation +
								( meshBounds.GetCenter() * ( rotation * attachedMesh.RotationOffset ) ) * attachedMesh.ScaleOffset;
							box.Extents = box.Extents * attachedMesh.ScaleOffset;

							Vec3[] points = null;
							box.ToPoints( ref points );
							foreach( Vec3 point in points )
							{
								if( bounds.IsCleared() )
									bounds = new Bounds( point );
								else
									bounds.Add( point );
							}
						}

						// Places the marker 0.1 above the lowest corner of the visible meshes,
						// relative to the object; a lowest Z of 2.0 with Position.Z 2.5 gives
						// -0.4.
						marker.PositionOffset = ( 0.1f + bounds.Minimum.Z - Position.Z ) * Vec3.ZAxis;
					}
				}

				// Faction colouring is set up only when the marker is first built; units with an
				// intellect also recolour when their faction changes.
				if( this is IFactioned )
				{
					UpdateFactionMarkerColor( ( (IFactioned)this ).Faction );

					if( this is Unit && ( (Unit)this ).Intellect != null )
						( (Unit)this ).Intellect.FactionChanged += Intellect_FactionChanged;
				}
			}

			// In the editor the marker is detached and its object marked deleted.
			if( EntitySystemWorld.Instance.IsEditor() && !marker.MapObject.IsSetDeleted )
			{
				Detach( marker );
				marker.MapObject.SetDeleted();
			}

			return marker;
		}

		void Intellect_FactionChanged( Intellect intellect, FactionType faction )
		{
			UpdateFactionMarkerColor( ( (IFactioned)this ).Faction );
		}

		void UpdateFactionMarkerColor( GameEntities.FactionType factionType )
		{
			if( Management3dModel_GetMapObjectAttachedMapObject().MapObject != null )
			{
				// Compares by faction name, using "null" when there is no faction, so repeated
				// calls with the same faction skip the material work.
				if( currentFactionName != ( factionType != null ? factionType.Name : "null" ) )
				{
					currentFactionName = ( factionType != null ? factionType.Name : "null" );

					foreach( var attachedObject in Management3dModel_GetMapObjectAttachedMapObject().MapObject.AttachedObjects )
					{
						if( attachedObject is MapObjectAttachedMesh )
						{
							for( int n = 0; n < ( (MapObjectAttachedMesh)attachedObject ).MeshObject.SubObjects.Length; n++ )
							{
								// One material per faction name is shared by all markers and
								// created only the first time it is missing.
								var textureName = ( factionType != null ? factionType.Name : "null" ) + "_MarkerF";

								ShaderBaseMaterial mat = HighLevelMaterialManager.Instance.GetMaterialByName( textureName ) as ShaderBaseMaterial;
								if( mat == null )
								{
									mat = HighLevelMaterialManager.Instance.CreateMaterial( textureName, null ) as ShaderBaseMaterial;

									// With no faction the marker is tinted blue.
									mat.DiffuseScale = factionType != null ? factionType.Color : new ColorValue( 0, 0, 1, 1 );

									mat.Diffuse1Map.Texture = "";

									mat.Blending = ShaderBaseMaterial.MaterialBlendingTypes.AlphaAdd;

									mat.UpdateBaseMaterial();
								}

								( (MapObjectAttachedMesh)attachedObject ).MeshObject.SubObjects[ n ].MaterialName = textureName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only on a real change, so repeated calls with the same value do nothing.
		/// </summary>
		public void Marker_SetNormalState( bool value )
		{
			if( isNormalState != value )
			{
				isNormalState = value;
				Marker_UpdateState();
			}
		}

		public void Marker_SetEmphasizedState( bool value )
		{
			if( IsSetDeleted )
				return;

			if( isEmphasizedState != value )
			{
				isEmphasizedState = value;

				// Only units with an OrderableAI pulse: emphasis hooks the app tick, and clearing
				// it unhooks the tick and resets the scale to 1.
				if( this is Unit && ( (Unit)this ).Intellect is OrderableAI )
				{
					if( isEmphasizedState )
					{
						EngineApp.Instance.Tick += Scale_Tick;
						UpdateFactionMarkerColor( ( (IFactioned)this ).Faction );
					}
					else
					{
						EngineApp.Instance.Tick -= Scale_Tick;
						Management3dModel_GetMapObjectAttachedMapObject().ScaleOffset = new Vec3( 1, 1, 1 );
						UpdateFactionMarkerColor( ( (IFactioned)this ).Faction );
					}
				}

				Marker_UpdateState();
			}
		}

		/// <summary>
		/// Each tick turns the marker about Z by a fixed quaternion (half-angle 0.005, so 0.01
		/// radians per tick whatever the delta) and moves the scale by 2 per second between 1 and
		/// 1.5. For example, at 1.49 with delta 0.01 the scale becomes 1.51, is clamped to 1.5, and
		/// the phase flips to shrinking.
		/// </summary>
		void Scale_Tick( float delta )
		{
			if( Management3dModel_GetMapObjectAttachedMapObject().MapObject.IsSetDeleted )
				EngineApp.Instance.Tick -= Scale_Tick;

			var m = Management3dModel_GetMapObjectAttachedMapObject();

			m.RotationOffset = m.RotationOffset * new Quat( new Vec3( 0, 0, MathFunctions.Sin( 0.005f ) ), MathFunctions.Cos( 0.005f ) );

			//scale
			{
				m.ScaleOffset = m.ScaleOffset + ( ( phaseNegative ? -1 : 1 ) * 2f * delta * new Vec3( 1, 1, 1 ) );
				Vec3 newScale = m.ScaleOffset;
				newScale.Clamp( new Vec3( 1, 1, 1 ), new Vec3( 1.5f, 1.5f, 1.5f ) );

				if( m.ScaleOffset != newScale )
				{
					m.ScaleOffset = newScale;
					phaseNegative = !phaseNegative;
				}
			}
		}

		void Marker_UpdateState()
		{
			//turning off/on
			{
				// The health bar flag is set when either marker state is on.
				if( !isNormalState && !isEmphasizedState )
					needVisibleByState = false;
				else
					needVisibleByState = true;
			}

			// Only OrderableAI units toggle marker visibility; for other objects the states only
			// affect the health bar flag.
			if( ( this is Unit && ( (Unit)this ).Intellect is OrderableAI ) )
				Management3dModel_GetMapObjectAttachedMapObject().Visible = isNormalState || isEmphasizedState;
		}

		void Marker_RenderUI( EControl control, GuiRenderer renderer )
		{
			// Shows the bar when a marker state is on, or when the unit's faction is listed in the
			// settings and the object is visible.
			bool show = needVisibleByState;
			if( !show && this is Unit && ( (Unit)this ).Intellect != null )
			{
				foreach( var item in GameMap.Settings.Appearance_HealthBar_ShowForFactions )
				{
					if( item.EntityType == ( (Unit)this ).Intellect.Faction )
					{
						if( Visible )
							show = true;
						break;
					}
				}
			}

			healthBarMapObject = null;

			float lifePercent = 1.0f;
			if( !show )
				return;

			Dynamic dynamicObject = this as Dynamic;
			// Objects that are not Dynamic, or have a LifeMax of 0, draw nothing, which also
			// avoids dividing by zero.
			if( dynamicObject == null || dynamicObject.Type.LifeMax == 0 )
				return;

			// For example, Life 30 with LifeMax 120 gives 0.25.
			lifePercent = dynamicObject.Life / dynamicObject.Type.LifeMax;

			ColorValue healthBarColor = new ColorValue( 1, 1, 0, 1 );
			// The bar is yellow for non-units or units without an intellect, the faction colour
			// for units with a faction, and red for an intellect without a faction.
			if( dynamicObject is Unit && ( (Unit)dynamicObject ).Intellect != null )
			{
				var factionType = ( (Unit)dynamicObject ).Intellect.Faction;
				if( factionType != null )
					healthBarColor = factionType.Color;
				else
					healthBarColor = new ColorValue( 1, 0, 0, 1 );
			}

			Vec2 position;
			float distance;
			GetHealthBarScreenPosition( dynamicObject, out position, out distance, renderer );

			SettingsType settings = GameMap.Settings;
			float width = settings.Appearance_HealthBar_Size_Width;
			// The bar's half-width is width/4/distance, so nearer objects draw larger bars, and
			// the black border reaches 0.01/distance further out. The fill starts at the left edge
			// and is width*lifePercent/2/distance wide. For example, with width 0.2, distance 2
			// and life 0.5, the bar spans ±0.025 and the fill ends at the centre.
			float height = settings.Appearance_HealthBar_Size_Height;

			//hp border
			renderer.AddQuad( new Rect(
				position.X - width / 4 / distance - 0.01f / distance,
				position.Y - height / 4 / distance - 0.01f / distance,
				position.X + width / 4 / distance + 0.01f / distance,
				position.Y + height / 4 / distance + 0.01f / distance ), new ColorValue( 0, 0, 0, 1 ) );

			//hp background
			renderer.AddQuad( new Rect(
				position.X - width / 4 / distance,
				position.Y - height / 4 / distance,
				position.X + width / 4 / distance,
				position.Y + height / 4 / distance ), new ColorValue( 0.5f, 0.5f, 0.5f, 1 ) );

			//hp
			renderer.AddQuad( new Rect(
				position.X - width / 4 / distance,
				position.Y - height / 4 / distance,
				position.X + ( width * lifePercent / 2 - width / 4 ) / distance,
				position.Y + height / 4 / distance ), healthBarColor );
		}

		/// <summary>
		/// Projects, with the default camera, a point at the top of the highest visible mesh plus
		/// the configured height. The results are kept in static fields, and a call for the same
		/// object as healthBarMapObject reuses them.
		/// </summary>
		static void GetHealthBarScreenPosition( MapObject mapObject, out Vec2 position, out float distance, GuiRenderer renderer )
		{
			if( mapObject != healthBarMapObject )
			{
				Vec3 localPos3 = mapObject.GetInterpolatedPosition();

				//top of the visible meshes
				foreach( MapObjectAttachedObject attachedObject in mapObject.AttachedObjects )
				{
					if( !( attachedObject is MapObjectAttachedMesh ) || !attachedObject.Visible )
						continue;

					var attachedMesh = (MapObjectAttachedMesh)attachedObject;

					Vec3 objectPosition = mapObject.GetInterpolatedPosition();
					Quat rot = mapObject.Rotation;
					if( attachedMesh.Body != null )
					{
						objectPosition = attachedMesh.Body.Position;
						rot = attachedMesh.Body.Rotation;
					}

					Bounds meshBounds = attachedMesh.MeshObject.Mesh.Bounds;
					Box box = new Box( meshBounds, Vec3.Zero, ( rot * attachedMesh.RotationOffset ).ToMat3() );
					box.Center = objectPosition + attachedMesh.PositionOffset * rot +
						( meshBounds.GetCenter() * ( rot * attachedMesh.RotationOffset ) ) * attachedMesh.ScaleOffset;
					box.Extents = box.Extents * attachedMesh.ScaleOffset;

					Bounds bounds = box.ToBounds();
					float maxZ = bounds.Maximum.Z;
					// The point only rises to a mesh top; it never drops below the object's own Z.
					if( localPos3.Z < maxZ )
						localPos3.Z = maxZ;
				}

				localPos3.Z += GameMap.Settings.Appearance_HealthBar_Position_Height;

				Camera camera = RendererWorld.Instance.DefaultCamera;

				// The distance is capped at 10.55156; because bar sizes divide by it, far objects
				// keep a minimum bar size.
				healthBarDistance = ( camera.Position - localPos3 ).LengthFast();
				if( healthBarDistance > 10.55156f )
					healthBarDistance = 10.55156f;

				healthBarScreenPosition = camera.ProjectToScreenCoordinates( localPos3 );
				// A projected coordinate of exactly 0 on either axis turns the whole position into
				// (-1, -1).
				if( healthBarScreenPosition.X == 0 || healthBarScreenPosition.Y == 0 )
					healthBarScreenPosition = new Vec2( -1, -1 );
			}

			distance = healthBarDistance;
			// Only the returned value goes through AspectRatio.Correct; the cached position stays
			// uncorrected.
			position = AspectRatio.Correct( healthBarScreenPosition, false );
		}

		/// <summary>
		/// Removes the render hook added in OnPostCreate and the faction hook added when the marker
		/// was built.
		/// </summary>
		void Entity_Destroying( Entity entity )
		{
			ScreenControlManager.Instance.RenderUI -= Marker_RenderUI;
			if( this is Unit && ( (Unit)this ).Intellect != null )
				( (Unit)this ).Intellect.FactionChanged -= Intellect_FactionChanged;
		}
	}
}
