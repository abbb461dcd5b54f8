// Stand-in for the game engine's API: Engine.PhysicsSystem (bodies, shapes, joints, casts against bounds; unit masses).
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace Engine.PhysicsSystem
{
	public enum ForceType
	{
		LinearImpulse,
	}

	public enum ShapePairFlags
	{
		None,
		DisableContacts,
	}

	public enum ContactGroup
	{
		CastOnlyContact = 31,
	}

	public enum CollisionContactGroup
	{
		Terrain = 4,
	}

	public struct CollisionEvent
	{
		public Shape ThisShape;
		public Shape OtherShape;
	}

	public struct RayCastResult
	{
		public Shape Shape;
		public Vec3 Position;
		public Vec3 Normal;
		public float Distance;
	}

	public abstract class Shape
	{
		public Body Body { get; internal set; }
		public string Name { get; set; }
		public int ContactGroup { get; set; }
		public Vec3 Position { get; set; }

		internal abstract Vec3 HalfSize { get; }

		public Bounds GetGlobalBounds()
		{
			Quat r = Body.Rotation;
			Vec3 h = HalfSize, c = Body.Position + Position * r;
			Vec3 x = new Vec3( h.X, 0, 0 ) * r, y = new Vec3( 0, h.Y, 0 ) * r, z = new Vec3( 0, 0, h.Z ) * r;
			Vec3 e = new Vec3( Math.Abs( x.X ) + Math.Abs( y.X ) + Math.Abs( z.X ), Math.Abs( x.Y ) + Math.Abs( y.Y ) + Math.Abs( z.Y ),
				Math.Abs( x.Z ) + Math.Abs( y.Z ) + Math.Abs( z.Z ) );
			return new Bounds( c - e, c + e );
		}
	}

	public class BoxShape : Shape
	{
		public Vec3 Dimensions { get; set; } = new Vec3( 1, 1, 1 );
		internal override Vec3 HalfSize { get { return Dimensions * .5f; } }
	}

	// Along the Z axis; Length is the distance between the centres of the end spheres.
	public class CapsuleShape : Shape
	{
		public float Length { get; set; } = 1;
		public float Radius { get; set; } = .5f;
		internal override Vec3 HalfSize { get { return new Vec3( Radius, Radius, Radius + Length * .5f ); } }
	}

	/// <summary>
	/// Joints constrain nothing in this stub: axes and limits are only stored, where the engine's
	/// joints hold their bodies together.
	/// </summary>
	public abstract class Joint
	{
		public class BaseAxis
		{
			public Vec3 Direction { get; set; } = Vec3.XAxis;
			public float LimitLow { get; set; }
			public float LimitHigh { get; set; }
			public bool LimitsEnabled { get; set; }
		}

		public class TranslationAxis : BaseAxis
		{
		}

		public string Name { get; set; }

		public abstract BaseAxis GetAxisByIndex( int index );

		public void Dispose() { }
	}

	public class SliderJoint : Joint
	{
		public TranslationAxis Axis { get; } = new TranslationAxis();
		public override BaseAxis GetAxisByIndex( int index ) { return index == 0 ? Axis : null; }
	}

	public class HingeJoint : Joint
	{
		public BaseAxis Axis { get; } = new BaseAxis();
		public override BaseAxis GetAxisByIndex( int index ) { return index == 0 ? Axis : null; }
	}

	// A new body is in the world at once; PushedToWorld = false takes it out.
	public class Body
	{
		public const string CharacterName = "character";

		public delegate void CollisionDelegate( ref CollisionEvent collisionEvent );
		public event CollisionDelegate Collision;

		Vec3 impulse, position;
		Quat rotation;
		bool pushedToWorld;

		public Body()
		{
			Rotation = OldRotation = Quat.Identity;
			PushedToWorld = true;
		}

		public string Name { get; set; }
		public Vec3 Position { get { return position; } set { position = value; PhysicsWorld.MoveOwner( this, false ); } }
		public Vec3 OldPosition { get; set; }
		public Quat Rotation { get { return rotation; } set { rotation = value; PhysicsWorld.MoveOwner( this, true ); } }
		public Quat OldRotation { get; set; }
		public Vec3 LinearVelocity { get; set; }
		public Vec3 AngularVelocity { get; set; }
		public float LinearDamping { get; set; }
		public float AngularDamping { get; set; }
		public bool Static { get; set; }
		public bool EnableGravity { get; set; } = true;
		public bool Sleeping { get; set; }
		public object UserData { get; set; }
		public object _InternalUserData { get; set; }
		public List<Shape> Shapes { get; } = new List<Shape>();
		public List<Joint> Joints { get; } = new List<Joint>();

		public bool PushedToWorld
		{
			get { return pushedToWorld; }
			set
			{
				pushedToWorld = value;
				PhysicsWorld.Instance.bodies.Remove( this );
				if( value )
					PhysicsWorld.Instance.bodies.Add( this );
			}
		}

		// A new shape takes the body's name.
		T AddShape<T>( T shape ) where T : Shape
		{
			shape.Body = this;
			shape.Name = Name;
			Shapes.Add( shape );
			return shape;
		}

		public BoxShape CreateBoxShape() { return AddShape( new BoxShape() ); }
		public CapsuleShape CreateCapsuleShape() { return AddShape( new CapsuleShape() ); }

		// The impulse is taken into the velocity on the next step, unless ClearForces drops it first.
		public void AddForce( ForceType type, float time, Vec3 vector, Vec3 pos )
		{
			impulse += vector;
			Sleeping = false;
		}

		public void ClearForces()
		{
			impulse = Vec3.Zero;
		}

		public void DebugRender( Engine.Renderer.DebugGeometry debugGeometry, float time, float alpha, bool simpleGeometry )
		{
			debugGeometry.AddBox( new Box( GetGlobalBounds() ) );
		}

		// Without shapes: the point at Position.
		public Bounds GetGlobalBounds()
		{
			Bounds bounds = new Bounds( Position );
			for( int n = 0; n < Shapes.Count; n++ )
			{
				if( n == 0 )
					bounds = Shapes[ n ].GetGlobalBounds();
				else
					bounds.Add( Shapes[ n ].GetGlobalBounds() );
			}
			return bounds;
		}

		/// <summary>
		/// Only linear motion is integrated here; AngularVelocity and AngularDamping are never
		/// applied, so a body never turns by itself, unlike in the engine's simulation.
		/// </summary>
		internal void Step( float delta )
		{
			if( Static || Sleeping )
				return;
			OldPosition = Position;
			OldRotation = Rotation;
			LinearVelocity += impulse;
			impulse = Vec3.Zero;
			if( EnableGravity )
				LinearVelocity += PhysicsWorld.Gravity * delta;
			LinearVelocity *= Math.Max( 0, 1 - LinearDamping * delta );
			Position += LinearVelocity * delta;
		}

		internal void OnCollision( Shape thisShape, Shape otherShape )
		{
			CollisionEvent e = new CollisionEvent { ThisShape = thisShape, OtherShape = otherShape };
			if( Collision != null )
				Collision( ref e );
		}
	}

	// How the model's bodies were declared: one per body, in the same order, with its transform in the model.
	public class PhysicsModelDeclaration
	{
		public class BodyDeclaration
		{
			public Vec3 Position { get; set; }
			public Quat Rotation { get; set; } = Quat.Identity;
			public Mat4 GetTransform() { return new Mat4( Rotation.ToMat3(), Position ); }
		}

		public List<BodyDeclaration> Bodies { get; } = new List<BodyDeclaration>();
	}

	public class PhysicsModel
	{
		List<Body> bodies = new List<Body>();

		public Body[] Bodies { get { return bodies.ToArray(); } }

		public PhysicsModelDeclaration ModelDeclaration { get; } = new PhysicsModelDeclaration();

		public Body CreateBody()
		{
			Body body = new Body();
			bodies.Add( body );
			ModelDeclaration.Bodies.Add( new PhysicsModelDeclaration.BodyDeclaration() );
			return body;
		}

		public Body GetBody( string name )
		{
			return bodies.Find( b => b.Name == name );
		}

		public void PushToWorld()
		{
			foreach( Body body in bodies )
				body.PushedToWorld = true;
		}

		public void Dispose()
		{
			foreach( Body body in bodies )
				body.PushedToWorld = false;
		}
	}

	// Stepped on each entity tick: gravity and velocities move awake dynamic bodies (landing on static ones), then every pair of
	// overlapping shapes of two bodies (contacts not disabled) raises Collision on both bodies.
	public class PhysicsWorld
	{
		public static readonly Vec3 Gravity = new Vec3( 0, 0, -9.81f );

		static PhysicsWorld instance;
		static Entities instanceEntities;

		internal List<Body> bodies = new List<Body>();
		HashSet<Tuple<Shape, Shape>> disabledPairs = new HashSet<Tuple<Shape, Shape>>();

		static PhysicsWorld()
		{
			Entities.Ticked += delta => Instance.Step( delta );
		}

		// One world per entity world: a new EntitySystemWorld.Init starts an empty one.
		public static PhysicsWorld Instance
		{
			get
			{
				if( instance == null || instanceEntities != Entities.Instance )
				{
					instance = new PhysicsWorld();
					instanceEntities = Entities.Instance;
				}
				return instance;
			}
		}

		public Body[] Bodies { get { return bodies.ToArray(); } }

		public void SetShapePairFlags( Shape shape1, Shape shape2, ShapePairFlags flags )
		{
			if( flags == ShapePairFlags.DisableContacts )
			{
				disabledPairs.Add( Tuple.Create( shape1, shape2 ) );
				disabledPairs.Add( Tuple.Create( shape2, shape1 ) );
			}
			else
			{
				disabledPairs.Remove( Tuple.Create( shape1, shape2 ) );
				disabledPairs.Remove( Tuple.Create( shape2, shape1 ) );
			}
		}

		/// <summary>
		/// Both debug colour setters do nothing here.
		/// </summary>
		public void SetForceDebugRenderColor( ColorValue color ) { }
		public void ResetForceDebugRenderColor() { }

		// Nearest first; Direction's length is the reach of the ray. Shapes of the contact group or of none (0), or all for CastOnlyContact.
		public RayCastResult[] RayCastPiercing( Ray ray, int contactGroup )
		{
			List<RayCastResult> results = new List<RayCastResult>();
			float length = ray.Direction.Length();
			foreach( Body body in bodies )
			{
				foreach( Shape shape in body.Shapes.FindAll( s => contactGroup == (int)ContactGroup.CastOnlyContact || s.ContactGroup == 0 || s.ContactGroup == contactGroup ) )
				{
					float scale;
					// Each shape is tested by its axis-aligned global bounds, not its true form,
					// so a ray can hit a capsule's empty corners where the engine would miss.
					Bounds b = shape.GetGlobalBounds();
					if( b.RayIntersection( ray, out scale ) && scale <= 1 )
					{
						Vec3 pos = ray.GetPointOnRay( scale );
						results.Add( new RayCastResult { Shape = shape, Position = pos, Distance = scale * length, Normal = BoxNormal( b, pos ) } );
					}
				}
			}
			results.Sort( ( a, b ) => a.Distance.CompareTo( b.Distance ) );
			return results.ToArray();
		}

		public RayCastResult RayCast( Ray ray, int contactGroup )
		{
			RayCastResult[] results = RayCastPiercing( ray, contactGroup );
			return results.Length != 0 ? results[ 0 ] : new RayCastResult();
		}

		static Vec3 BoxNormal( Bounds b, Vec3 p )
		{
			Vec3 d = p - b.GetCenter(), h = b.GetSize() * .5f, n = Vec3.Zero;
			float best = -1;
			for( int i = 0; i < 3; i++ )
			{
				float v = h[ i ] > 0 ? Math.Abs( d[ i ] ) / h[ i ] : 0;
				if( v > best )
				{
					best = v;
					n = ( i == 0 ? Vec3.XAxis : i == 1 ? Vec3.YAxis : Vec3.ZAxis ) * ( d[ i ] < 0 ? -1 : 1 );
				}
			}
			return n;
		}

		// The capsule is taken as its bounds.
		public Body[] VolumeCast( Capsule capsule, int contactGroup )
		{
			Vec3 r = new Vec3( capsule.Radius, capsule.Radius, capsule.Radius );
			Bounds b = new Bounds( capsule.Point1 - r, capsule.Point1 + r );
			b.Add( new Bounds( capsule.Point2 - r, capsule.Point2 + r ) );
			return VolumeCast( b );
		}

		public Body[] VolumeCast( Box box, int contactGroup )
		{
			// As with the capsule overload, contactGroup is not used, so bodies of every group are
			// returned.
			return VolumeCast( box.ToBounds() );
		}

		Body[] VolumeCast( Bounds bounds )
		{
			return bodies.FindAll( body => body.Shapes.Exists( s => Overlap( s.GetGlobalBounds(), bounds ) ) ).ToArray();
		}

		static bool Overlap( Bounds a, Bounds b )
		{
			return a.Minimum.X <= b.Maximum.X && b.Minimum.X <= a.Maximum.X && a.Minimum.Y <= b.Maximum.Y &&
				b.Minimum.Y <= a.Maximum.Y && a.Minimum.Z <= b.Maximum.Z && b.Minimum.Z <= a.Maximum.Z;
		}

		// A moved (or turned) dynamic body that is the first of a map object's model takes the object along.
		internal static void MoveOwner( Body body, bool turned )
		{
			MapObject owner = body._InternalUserData as MapObject;
			if( body.Static || owner == null || owner.PhysicsModel == null || Array.IndexOf( owner.PhysicsModel.Bodies, body ) != 0 )
				return;
			foreach( MapObjectAttachedObject attached in owner.AttachedObjects )
			{
				MapObjectAttachedMesh mesh = attached as MapObjectAttachedMesh;
				if( mesh == null || mesh.Body != body )
					continue;
				Vec3 position, scale;
				Quat rotation;
				mesh.GetGlobalTransform( out position, out rotation, out scale );
				if( turned ? !rotation.Equals( body.Rotation ) : position != body.Position )
				{
					Quat r = turned ? body.Rotation * mesh.RotationOffset.GetInverse() : owner.Rotation;
					owner.SetTransform( body.Position - ( mesh.PositionOffset * owner.Scale ) * r, r, owner.Scale );
				}
				return;
			}
		}

		// A dynamic body coming down onto a static one stops on top of it.
		void Land( Body body )
		{
			float fall = body.OldPosition.Z - body.Position.Z;
			if( body.Static || body.Sleeping || fall <= 0 )
				return;
			foreach( Body other in bodies.FindAll( b => b.Static ) )
			{
				foreach( Shape shape in other.Shapes )
				{
					foreach( Shape own in body.Shapes )
					{
						Bounds a = own.GetGlobalBounds(), b = shape.GetGlobalBounds();
						if( disabledPairs.Contains( Tuple.Create( own, shape ) ) || !Overlap( a, b ) || a.Minimum.Z + fall < b.Maximum.Z - .01f )
							continue;
						body.Position += new Vec3( 0, 0, b.Maximum.Z - a.Minimum.Z );
						body.LinearVelocity = Vec3.Zero;
						return;
					}
				}
			}
		}

		void Step( float delta )
		{
			Body[] all = bodies.ToArray();
			foreach( Body body in all )
			{
				body.Step( delta );
				Land( body );
			}
			for( int i = 0; i < all.Length; i++ )
			{
				for( int j = i + 1; j < all.Length; j++ )
				{
					Body a = all[ i ], b = all[ j ];
					foreach( Shape sa in a.Shapes.ToArray() )
					{
						foreach( Shape sb in b.Shapes.ToArray() )
						{
							if( !bodies.Contains( a ) || !bodies.Contains( b ) || disabledPairs.Contains( Tuple.Create( sa, sb ) ) ||
								!Overlap( sa.GetGlobalBounds(), sb.GetGlobalBounds() ) )
								continue;
							a.OnCollision( sa, sb );
							b.OnCollision( sb, sa );
						}
					}
				}
			}
		}
	}
}
