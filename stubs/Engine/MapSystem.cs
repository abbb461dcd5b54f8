// Stand-in for the game engine's API: Engine.MapSystem (map, map objects and their attached objects, curves, regions, terrain).
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.Utils;

namespace Engine.MapSystem
{
	public class MapType : EntityType
	{
	}

	public class Map : Entity
	{
		[Flags]
		public enum FilterGroups
		{
			Group2 = 2,
		}

		public delegate void GetObjectsDelegate( MapObject obj );

		public static Map Instance { get; private set; }

		IEnumerable<MapObject> MapObjects { get { return Children.OfType<MapObject>().Where( o => o.IsPostCreated && !o.IsDestroyed ).ToArray(); } }

		protected override void OnCreate()
		{
			base.OnCreate();
			Instance = this;
			Entities.Ticked += OnTicked;
		}

		protected override void OnDestroy()
		{
			Entities.Ticked -= OnTicked;
			if( Instance == this )
				Instance = null;
			base.OnDestroy();
		}

		// After each tick: the old positions are taken and a frame is "rendered" (OnRender called, nothing drawn).
		void OnTicked( float delta )
		{
			foreach( MapObject obj in MapObjects )
			{
				obj.OldPosition = obj.Position;
				if( obj.Visible )
					obj.DoRender( RendererWorld.Instance.DefaultCamera );
			}
		}

		public void GetObjects( Sphere sphere, GetObjectsDelegate callback )
		{
			foreach( MapObject obj in MapObjects )
			{
				Bounds b = obj.MapBounds;
				Vec3 p = sphere.Center;
				Vec3 closest = new Vec3( Math.Max( b.Minimum.X, Math.Min( p.X, b.Maximum.X ) ),
					Math.Max( b.Minimum.Y, Math.Min( p.Y, b.Maximum.Y ) ), Math.Max( b.Minimum.Z, Math.Min( p.Z, b.Maximum.Z ) ) );
				if( ( closest - p ).Length() <= sphere.Radius )
					callback( obj );
			}
		}
	}

	public class EditorLayer
	{
		public bool Visible { get; set; } = true;
	}

	// Type files declare attached objects as child blocks: attachedMesh, attachedParticle, attachedBillboard,
	// attachedHelper (attributes: the [FieldSerialize] names below).
	public class MapObjectType : EntityType
	{
		List<MapObjectTypeAttachedObject> attachedObjects = new List<MapObjectTypeAttachedObject>();

		public IList<MapObjectTypeAttachedObject> AttachedObjects { get { return attachedObjects.AsReadOnly(); } }

		protected override bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;
			foreach( TextBlock child in block.Children.Where( c => c.Name.StartsWith( "attached" ) ) )
			{
				System.Type type = typeof( MapObjectType ).Assembly.GetType( "Engine.MapSystem.MapObjectTypeA" + child.Name.Substring( 1 ) );
				if( type == null )
					continue;
				MapObjectTypeAttachedObject item = (MapObjectTypeAttachedObject)Activator.CreateInstance( type, true );
				if( !FieldSerializer.Load( item, child, null ) )
					return false;
				attachedObjects.Add( item );
			}
			return true;
		}
	}

	public abstract class MapObjectTypeAttachedObject
	{
		[Entity.FieldSerialize( "alias" )]
		internal string alias = "";
		[Entity.FieldSerialize( "visible" )]
		internal bool visible = true;
		[Entity.FieldSerialize( "positionOffset" )]
		internal Vec3 positionOffset;
		[Entity.FieldSerialize( "rotationOffset" )]
		internal Quat rotationOffset = Quat.Identity;
		[Entity.FieldSerialize( "scaleOffset" )]
		internal Vec3 scaleOffset = new Vec3( 1, 1, 1 );

		internal abstract MapObjectAttachedObject CreateObject();
	}

	public class MapObjectTypeAttachedMesh : MapObjectTypeAttachedObject
	{
		[Entity.FieldSerialize( "meshName" )]
		internal string meshName = "";
		// The stand-in mesh is a box of this size.
		[Entity.FieldSerialize( "size" )]
		internal Vec3 size = new Vec3( 1, 1, 1 );
		// "name:length name:length ..."
		[Entity.FieldSerialize( "animations" )]
		internal string animations = "";
		// A body of this name in the owner's physics model (made when missing).
		[Entity.FieldSerialize( "body" )]
		internal string body = "";
		[Entity.FieldSerialize( "bodyStatic" )]
		internal bool bodyStatic;

		internal override MapObjectAttachedObject CreateObject() { return new MapObjectAttachedMesh(); }
	}

	public class MapObjectTypeAttachedParticle : MapObjectTypeAttachedObject
	{
		[Entity.FieldSerialize( "particleName" )]
		internal string particleName = "";

		internal override MapObjectAttachedObject CreateObject() { return new MapObjectAttachedParticle { ParticleName = particleName }; }
	}

	public class MapObjectTypeAttachedBillboard : MapObjectTypeAttachedObject
	{
		[Entity.FieldSerialize( "size" )]
		internal Vec2 size = new Vec2( 1, 1 );
		[Entity.FieldSerialize( "color" )]
		internal ColorValue color = new ColorValue( 1, 1, 1, 1 );

		internal override MapObjectAttachedObject CreateObject() { return new MapObjectAttachedBillboard { Size = size, Color = color }; }
	}

	public class MapObjectTypeAttachedHelper : MapObjectTypeAttachedObject
	{
		internal override MapObjectAttachedObject CreateObject() { return new MapObjectAttachedHelper(); }
	}

	public class MapObjectAttachedObject
	{
		Vec3 positionOffset;
		Quat rotationOffset = Quat.Identity;
		Vec3 scaleOffset = new Vec3( 1, 1, 1 );
		bool visible = true;

		public MapObject Owner { get; internal set; }
		public MapObjectTypeAttachedObject TypeObject { get; internal set; }
		public string Alias { get; set; } = "";
		public bool Visible { get { return visible; } set { visible = value; Update(); } }
		public Vec3 PositionOffset { get { return positionOffset; } set { positionOffset = value; Update(); } }
		public Quat RotationOffset { get { return rotationOffset; } set { rotationOffset = value; Update(); } }
		public Vec3 ScaleOffset { get { return scaleOffset; } set { scaleOffset = value; Update(); } }

		internal void InitFromType( MapObjectTypeAttachedObject type )
		{
			TypeObject = type;
			Alias = type.alias;
			visible = type.visible;
			positionOffset = type.positionOffset;
			rotationOffset = type.rotationOffset;
			scaleOffset = type.scaleOffset;
		}

		public void GetGlobalTransform( out Vec3 position, out Quat rotation, out Vec3 scale )
		{
			position = Owner.Position + ( positionOffset * Owner.Scale ) * Owner.Rotation;
			rotation = Owner.Rotation * rotationOffset;
			scale = scaleOffset * Owner.Scale;
		}

		internal virtual void OnAttach() { }
		internal virtual void OnDetach() { }

		// Follows the owner's transform and this object's offsets and visibility.
		internal virtual void Update() { }
	}

	public abstract class MapObjectAttachedSceneObject : MapObjectAttachedObject
	{
		public SceneNode SceneNode { get; } = new SceneNode();

		internal override void OnAttach()
		{
			SceneManager.Instance.sceneNodes.Add( SceneNode );
		}

		internal override void OnDetach()
		{
			SceneManager.Instance.sceneNodes.Remove( SceneNode );
		}

		internal override void Update()
		{
			if( Owner == null )
				return;
			Vec3 position, scale;
			Quat rotation;
			GetGlobalTransform( out position, out rotation, out scale );
			SceneNode.Position = position;
			SceneNode.Rotation = rotation;
			SceneNode.Scale = scale;
			SceneNode.Visible = Visible;
		}
	}

	public class MapObjectAttachedMesh : MapObjectAttachedSceneObject
	{
		public MeshObject MeshObject { get; private set; }
		public Body Body { get; private set; }

		public Box GetBox()
		{
			return SceneNode.GetBox();
		}

		// The body follows the mesh (and a moved dynamic main body moves the owner: PhysicsWorld.MoveOwner).
		internal override void Update()
		{
			base.Update();
			if( Body != null && Owner != null )
			{
				Body.Position = SceneNode.Position;
				Body.Rotation = SceneNode.Rotation;
			}
		}

		internal override void OnAttach()
		{
			base.OnAttach();
			MapObjectTypeAttachedMesh type = TypeObject as MapObjectTypeAttachedMesh ?? new MapObjectTypeAttachedMesh();
			Mesh mesh = new Mesh { Name = type.meshName, Bounds = new Bounds( type.size * -.5f, type.size * .5f ) };
			MeshObject = new MeshObject( mesh, type.animations );
			SceneNode.bounds = mesh.Bounds;
			if( type.body != "" )
			{
				Owner.CreatePhysicsModel();
				Body = Owner.PhysicsModel.GetBody( type.body );
				if( Body == null )
				{
					Vec3 position, scale;
					Quat rotation;
					GetGlobalTransform( out position, out rotation, out scale );
					Body = Owner.PhysicsModel.CreateBody();
					Body._InternalUserData = Owner;
					Body.Name = type.body;
					Body.Static = type.bodyStatic;
					Body.Position = Body.OldPosition = position;
					Body.Rotation = Body.OldRotation = rotation;
					Body.CreateBoxShape().Dimensions = type.size * scale;
					PhysicsModelDeclaration.BodyDeclaration declaration = Owner.PhysicsModel.ModelDeclaration.Bodies[ Owner.PhysicsModel.Bodies.Length - 1 ];
					declaration.Position = PositionOffset;
					declaration.Rotation = RotationOffset;
				}
			}
		}
	}

	public class MapObjectAttachedParticle : MapObjectAttachedSceneObject
	{
		public string ParticleName { get; set; }
		public bool UseOwnerScale { get; set; } = true;
		public ParticleSystem ParticleSystem { get; private set; }

		internal override void OnAttach()
		{
			base.OnAttach();
			ParticleSystem = new ParticleSystem { Name = ParticleName };
		}

		internal override void OnDetach()
		{
			base.OnDetach();
			ParticleSystem = null;
		}
	}

	public class MapObjectAttachedBillboard : MapObjectAttachedSceneObject
	{
		public Vec2 Size { get; set; } = new Vec2( 1, 1 );
		public ColorValue Color { get; set; } = new ColorValue( 1, 1, 1, 1 );
	}

	public class MapObjectAttachedHelper : MapObjectAttachedObject
	{
	}

	public class MapObjectAttachedMapObject : MapObjectAttachedObject
	{
		public MapObject MapObject { get; set; }
		public bool DetachOnOwnerDestroy { get; set; }

		internal override void OnAttach()
		{
			if( MapObject == null )
				return;
			MapObject.AttachedMapObjectParent = Owner;
			MapObject.DoAttachToMapObject();
		}

		internal override void OnDetach()
		{
			if( MapObject == null )
				return;
			MapObject.AttachedMapObjectParent = null;
			if( !DetachOnOwnerDestroy && Owner.IsDestroyed )
				MapObject.SetDeleted();
		}

		internal override void Update()
		{
			if( Owner == null || MapObject == null )
				return;
			Vec3 position, scale;
			Quat rotation;
			GetGlobalTransform( out position, out rotation, out scale );
			MapObject.SetTransform( position, rotation, scale );
			MapObject.Visible = Visible;
		}
	}

	public class MapObject : Entity
	{
		[TypeField]
		MapObjectType _type = null;

		[FieldSerialize( "position" )]
		Vec3 position;
		[FieldSerialize( "rotation" )]
		Quat rotation = Quat.Identity;
		[FieldSerialize( "scale" )]
		Vec3 scale = new Vec3( 1, 1, 1 );
		List<MapObjectAttachedObject> attachedObjects = new List<MapObjectAttachedObject>();

		public new MapObjectType Type { get { return _type; } }

		public Vec3 Position { get { return position; } set { SetTransform( value, rotation, scale ); } }
		public Quat Rotation { get { return rotation; } set { SetTransform( position, value, scale ); } }
		public Vec3 Scale { get { return scale; } set { SetTransform( position, rotation, value ); } }
		public Vec3 OldPosition { get; set; }
		public bool Visible { get; set; } = true;
		public Map.FilterGroups FilterGroups { get; set; }
		public EditorLayer EditorLayer { get; } = new EditorLayer();
		public MapObjectAttachedObject[] AttachedObjects { get { return attachedObjects.ToArray(); } }
		public MapObject AttachedMapObjectParent { get; internal set; }
		public PhysicsModel PhysicsModel { get; private set; }

		// The joined world bounds of the attached meshes; without meshes, the position.
		public Bounds MapBounds
		{
			get
			{
				Bounds bounds = new Bounds( Vec3.XAxis, Vec3.Zero );
				foreach( MapObjectAttachedMesh mesh in attachedObjects.OfType<MapObjectAttachedMesh>() )
				{
					if( bounds.IsCleared() )
						bounds = mesh.SceneNode.GetWorldBounds();
					else
						bounds.Add( mesh.SceneNode.GetWorldBounds() );
				}
				return bounds.IsCleared() ? new Bounds( position ) : bounds;
			}
		}

		// The box of the object's scale around its position.
		public Box GetBox()
		{
			return new Box( new Bounds( scale * -.5f, scale * .5f ), position, rotation.ToMat3() );
		}

		public Vec3 GetInterpolatedPosition() { return position; }
		public Quat GetInterpolatedRotation() { return rotation; }

		public void SetTransform( Vec3 pos, Quat rot, Vec3 scl )
		{
			OnSetTransform( ref pos, ref rot, ref scl );
		}

		protected virtual void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			position = pos;
			rotation = rot;
			scale = scl;
			foreach( MapObjectAttachedObject attachedObject in attachedObjects.ToArray() )
				attachedObject.Update();
			// Bodies that no mesh carries keep their place in the model (its declaration) as the object moves.
			for( int n = 0; PhysicsModel != null && n < PhysicsModel.Bodies.Length; n++ )
			{
				Body body = PhysicsModel.Bodies[ n ];
				if( attachedObjects.OfType<MapObjectAttachedMesh>().Any( m => m.Body == body ) )
					continue;
				body.Position = pos + ( PhysicsModel.ModelDeclaration.Bodies[ n ].Position * scl ) * rot;
				body.Rotation = rot * PhysicsModel.ModelDeclaration.Bodies[ n ].Rotation;
			}
		}

		public void Attach( MapObjectAttachedObject attachedObject )
		{
			if( attachedObject == null || attachedObject.Owner != null )
				return;
			attachedObject.Owner = this;
			attachedObjects.Add( attachedObject );
			attachedObject.OnAttach();
			attachedObject.Update();
			OnAttach( attachedObject );
		}

		public void Detach( MapObjectAttachedObject attachedObject )
		{
			if( attachedObject == null || !attachedObjects.Remove( attachedObject ) )
				return;
			OnDetach( attachedObject );
			attachedObject.OnDetach();
			attachedObject.Owner = null;
		}

		public MapObjectAttachedObject GetAttachedObjectByAlias( string alias )
		{
			return attachedObjects.Find( a => a.Alias == alias );
		}

		public void CreatePhysicsModel()
		{
			if( PhysicsModel == null )
				PhysicsModel = new PhysicsModel();
		}

		public void DestroyPhysicsModel()
		{
			if( PhysicsModel != null )
				PhysicsModel.Dispose();
			PhysicsModel = null;
		}

		/// <summary>
		/// This stub only creates a 3D sound and plays it on the default channel group. The
		/// needAttach argument is ignored, and the channel is not placed at or tied to the object's
		/// position, unlike the engine's 3D playback on a map object.
		/// </summary>
		public VirtualChannel SoundPlay3D( string name, float priority, bool needAttach )
		{
			return SoundWorld.Instance.SoundPlay( SoundWorld.Instance.SoundCreate( name, SoundMode.Mode3D ), EngineApp.Instance.DefaultSoundChannelGroup, priority );
		}

		/// <summary>
		/// The pitch argument is ignored in this stub, and only the volume is set on the channel,
		/// unlike the engine, which applies the requested pitch.
		/// </summary>
		public VirtualChannel SoundPlay3D( string name, float pitch, float priority, float volume, bool needAttach )
		{
			VirtualChannel channel = SoundPlay3D( name, priority, needAttach );
			if( channel != null )
				channel.Volume = volume;
			return channel;
		}

		internal void DoRender( Camera camera ) { OnRender( camera ); }
		internal void DoAttachToMapObject() { OnAttachToMapObject(); }

		// The type's attached objects are attached after creation (and after a load), before the object's own post-create code.
		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( Type != null )
			{
				foreach( MapObjectTypeAttachedObject typeObject in Type.AttachedObjects )
				{
					MapObjectAttachedObject attachedObject = typeObject.CreateObject();
					attachedObject.InitFromType( typeObject );
					Attach( attachedObject );
				}
			}
		}

		protected override void OnDestroy()
		{
			foreach( MapObjectAttachedObject attachedObject in attachedObjects.ToArray() )
				Detach( attachedObject );
			DestroyPhysicsModel();
			base.OnDestroy();
		}

		protected virtual void OnAttach( MapObjectAttachedObject attachedObject ) { }
		protected virtual void OnDetach( MapObjectAttachedObject attachedObject ) { }
		protected virtual void OnAttachToMapObject() { }
		protected virtual void OnRender( Camera camera ) { }
		protected virtual void OnEditorSelectionDebugRender( Camera camera, bool bigBorder, bool simpleGeometry ) { }

		protected virtual bool OnGetEditorSelectionByRay( Ray ray, out Vec3 pos, ref float priority )
		{
			pos = position;
			return false;
		}
	}

	public class MapGeneralObjectType : MapObjectType
	{
	}

	public class MapGeneralObject : MapObject
	{
	}

	// Flat: the height is the terrain's own Z.
	public class HeightmapTerrain : MapObject
	{
		public float GetHeight( Vec2 pos, bool checkBounds )
		{
			return Position.Z;
		}
	}

	public class MapCurvePoint : MapObject
	{
		MapCurve curve;

		[FieldSerialize( "time" )]
		float time;

		public float Time { get { return time; } set { time = value; } }

		// Setting the curve appends the point to it; with an automatic time step its time becomes index * step.
		public MapCurve Curve
		{
			get { return curve; }
			set
			{
				if( curve != null && curve != this )
					curve.Points.Remove( this );
				curve = value;
				if( curve != null && curve != this )
				{
					curve.Points.Add( this );
					if( curve.AutomaticTimeStep != 0 )
						time = ( curve.Points.Count - 1 ) * curve.AutomaticTimeStep;
				}
			}
		}

		protected override void OnDestroy()
		{
			Curve = null;
			base.OnDestroy();
		}
	}

	// The curve is its own first point. Between points, position goes in a straight line and rotation turns evenly.
	public class MapCurve : MapCurvePoint
	{
		public List<MapCurvePoint> Points { get; } = new List<MapCurvePoint>();
		public float AutomaticTimeStep { get; set; } = 1;

		public MapCurve()
		{
			Points.Add( this );
		}

		public float GetCurveMaxTime()
		{
			return Points[ Points.Count - 1 ].Time;
		}

		int GetSegment( float time, out float k )
		{
			int n = 0;
			while( n < Points.Count - 2 && time > Points[ n + 1 ].Time )
				n++;
			float span = n + 1 < Points.Count ? Points[ n + 1 ].Time - Points[ n ].Time : 0;
			k = span > 0 ? Math.Max( 0, Math.Min( 1, ( time - Points[ n ].Time ) / span ) ) : 1;
			return n;
		}

		public Vec3 CalculateCurvePointByTime( float time )
		{
			float k;
			int n = GetSegment( time, out k );
			return Vec3.Lerp( Points[ n ].Position, Points[ Math.Min( n + 1, Points.Count - 1 ) ].Position, k );
		}

		public Quat CalculateCurveRotationByTime( float time )
		{
			float k;
			int n = GetSegment( time, out k );
			Quat a = Points[ n ].Rotation, b = Points[ Math.Min( n + 1, Points.Count - 1 ) ].Rotation;
			float s = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W < 0 ? -1 : 1;
			Quat q = new Quat( a.X + ( s * b.X - a.X ) * k, a.Y + ( s * b.Y - a.Y ) * k, a.Z + ( s * b.Z - a.Z ) * k, a.W + ( s * b.W - a.W ) * k );
			float length = (float)Math.Sqrt( q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W );
			return new Quat( q.X / length, q.Y / length, q.Z / length, q.W / length );
		}

		public Vec3 CalculateCurvePointByCoefficient( float coefficient )
		{
			return CalculateCurvePointByTime( coefficient * GetCurveMaxTime() );
		}

		public Quat CalculateCurveRotationByCoefficient( float coefficient )
		{
			return CalculateCurveRotationByTime( coefficient * GetCurveMaxTime() );
		}
	}

	public class RegionType : MapObjectType
	{
	}

	// A box of the region's scale around its position; ObjectIn/ObjectOut are raised after each tick as map objects' positions enter or leave it.
	public class Region : MapObject
	{
		public delegate void ObjectInOutDelegate( Entity entity, MapObject obj );

		List<MapObject> objectsInRegion = new List<MapObject>();

		public event ObjectInOutDelegate ObjectIn;
		public event ObjectInOutDelegate ObjectOut;

		public IList<MapObject> ObjectsInRegion { get { return objectsInRegion.AsReadOnly(); } }

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			Entities.Ticked += CheckObjects;
		}

		protected override void OnDestroy()
		{
			Entities.Ticked -= CheckObjects;
			base.OnDestroy();
		}

		bool IsInside( MapObject obj )
		{
			Box box = GetBox();
			Vec3 local = box.Axis.GetInverse() * ( obj.Position - box.Center );
			return !obj.IsSetDeleted && !obj.IsDestroyed && Math.Abs( local.X ) <= box.Extents.X && Math.Abs( local.Y ) <= box.Extents.Y &&
				Math.Abs( local.Z ) <= box.Extents.Z;
		}

		void CheckObjects( float delta )
		{
			foreach( MapObject obj in objectsInRegion.ToArray() )
			{
				if( !IsInside( obj ) )
				{
					objectsInRegion.Remove( obj );
					if( ObjectOut != null )
						ObjectOut( this, obj );
				}
			}
			if( Parent == null )
				return;
			foreach( MapObject obj in Parent.Children.OfType<MapObject>().ToArray() )
			{
				if( obj != this && obj.IsPostCreated && !objectsInRegion.Contains( obj ) && IsInside( obj ) )
				{
					objectsInRegion.Add( obj );
					if( ObjectIn != null )
						ObjectIn( this, obj );
				}
			}
		}
	}
}
