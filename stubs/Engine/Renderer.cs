// Stand-in for the game engine's API: Engine.Renderer. Nothing is drawn; scene nodes, meshes and animation states keep what is asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class Mesh
	{
		public string Name { get; internal set; }
		public Bounds Bounds { get; internal set; }

		// The stand-in mesh is its bounding box: 8 corners, 12 triangles.
		public void GetSomeGeometry( ref List<Vec3> vertices, ref List<int> indices )
		{
			Vec3[] points = null;
			new Box( Bounds ).ToPoints( ref points );
			vertices = new List<Vec3>( points );
			indices = new List<int> { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
		}
	}

	public class MeshObject
	{
		public class AnimationState
		{
			float timePosition;

			public string Name { get; internal set; }
			public float Length { get; internal set; }
			public bool Enable { get; set; }
			public bool Loop { get; set; }

			public float TimePosition
			{
				get { return timePosition; }
				set { timePosition = Loop && Length > 0 ? value % Length : Math.Min( Math.Max( value, 0 ), Length ); }
			}

			public void AddTime( float time )
			{
				TimePosition = timePosition + time;
			}

			public bool HasEnded()
			{
				return !Loop && timePosition >= Length;
			}
		}

		public class SubObject
		{
			public string MaterialName { get; set; }
		}

		public Mesh Mesh { get; private set; }
		public AnimationState[] AnimationStates { get; private set; }
		public SubObject[] SubObjects { get; private set; }

		// animations: "name:length name:length ..."
		internal MeshObject( Mesh mesh, string animations )
		{
			Mesh = mesh;
			SubObjects = new[] { new SubObject() };
			List<AnimationState> states = new List<AnimationState>();
			foreach( string item in ( animations ?? "" ).Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] pair = item.Split( ':' );
				states.Add( new AnimationState { Name = pair[ 0 ], Length = pair.Length > 1 ? float.Parse( pair[ 1 ], CultureInfo.InvariantCulture ) : 1 } );
			}
			AnimationStates = states.ToArray();
		}
	}

	public class SceneNode
	{
		internal Bounds bounds = new Bounds( Vec3.Zero );

		public Vec3 Position { get; set; }
		public Quat Rotation { get; set; } = Quat.Identity;
		public Vec3 Scale { get; set; } = new Vec3( 1, 1, 1 );
		public bool Visible { get; set; } = true;
		public object UserData { get; set; }

		internal Box GetBox()
		{
			return new Box( new Bounds( bounds.Minimum * Scale, bounds.Maximum * Scale ), Position, Rotation.ToMat3() );
		}

		public Bounds GetWorldBounds()
		{
			return GetBox().ToBounds();
		}
	}

	public class SceneManager
	{
		public static SceneManager Instance { get; } = new SceneManager();

		internal List<SceneNode> sceneNodes = new List<SceneNode>();

		public IList<SceneNode> SceneNodes { get { return sceneNodes.AsReadOnly(); } }
	}

	public class ParticleEmitter
	{
		public float ParticleVelocity { get; set; } = 1;
		public float TimeToLive { get; set; } = 1;
	}

	public class ParticleSystem
	{
		public string Name { get; internal set; }
		public ParticleEmitter[] Emitters { get; } = new[] { new ParticleEmitter() };
	}

	public class DebugGeometry
	{
		public void AddBox( Box box )
		{
		}
	}

	public class Camera
	{
		public Vec3 Position { get; set; }
		public DebugGeometry DebugGeometry { get; } = new DebugGeometry();

		/// <summary>
		/// Every point maps to the screen centre here, whatever its position, unlike a real camera
		/// projection.
		/// </summary>
		public Vec2 ProjectToScreenCoordinates( Vec3 position )
		{
			return new Vec2( .5f, .5f );
		}
	}

	public class RendererWorld
	{
		public static RendererWorld Instance { get; } = new RendererWorld();

		public Camera DefaultCamera { get; } = new Camera();
	}

	public class HighLevelMaterial
	{
		public string Name { get; internal set; }
	}

	public class ShaderBaseMaterial : HighLevelMaterial
	{
		public enum MaterialBlendingTypes
		{
			Opaque,
			AlphaAdd,
		}

		public class MapItem
		{
			public string Texture { get; set; }
		}

		public ColorValue DiffuseScale { get; set; }
		public MapItem Diffuse1Map { get; } = new MapItem();
		public MaterialBlendingTypes Blending { get; set; }

		public void UpdateBaseMaterial()
		{
		}
	}

	public class HighLevelMaterialManager
	{
		Dictionary<string, HighLevelMaterial> materials = new Dictionary<string, HighLevelMaterial>();

		public static HighLevelMaterialManager Instance { get; } = new HighLevelMaterialManager();

		public HighLevelMaterial GetMaterialByName( string name )
		{
			HighLevelMaterial material;
			materials.TryGetValue( name, out material );
			return material;
		}

		/// <summary>
		/// baseMaterialName is ignored here; every material is created as a ShaderBaseMaterial
		/// whatever base type is named.
		/// </summary>
		public HighLevelMaterial CreateMaterial( string name, string baseMaterialName )
		{
			return materials[ name ] = new ShaderBaseMaterial { Name = name };
		}
	}
}
