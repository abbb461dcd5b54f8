// Stand-in for the game engine's math API (Engine.MathEx): only what the game files call, plain but real math.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	static class Txt
	{
		public static float[] Floats( string text, int count )
		{
			string[] parts = text.Split( new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries );
			if( parts.Length != count )
				throw new FormatException( string.Format( "Expected {0} numbers in \"{1}\".", count, text ) );
			float[] result = new float[ count ];
			for( int n = 0; n < count; n++ )
				result[ n ] = float.Parse( parts[ n ], CultureInfo.InvariantCulture );
			return result;
		}

		public static string Join( params float[] values )
		{
			string[] parts = new string[ values.Length ];
			for( int n = 0; n < values.Length; n++ )
				parts[ n ] = values[ n ].ToString( CultureInfo.InvariantCulture );
			return string.Join( " ", parts );
		}

		public static bool Slab( Vec3 o, Vec3 d, Vec3 min, Vec3 max, out float t0, out float t1 )
		{
			t0 = float.NegativeInfinity;
			t1 = float.PositiveInfinity;
			for( int i = 0; i < 3; i++ )
			{
				if( Math.Abs( d[ i ] ) < 1e-12f )
				{
					if( o[ i ] < min[ i ] || o[ i ] > max[ i ] )
						return false;
					continue;
				}
				float a = ( min[ i ] - o[ i ] ) / d[ i ], b = ( max[ i ] - o[ i ] ) / d[ i ];
				t0 = Math.Max( t0, Math.Min( a, b ) );
				t1 = Math.Min( t1, Math.Max( a, b ) );
			}
			return t0 <= t1 && t1 >= 0;
		}
	}

	// Lets text fields/properties ("1 2 3") convert to and from the value types.
	public class MathTextConverter<T> : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( value is string )
				return typeof( T ).GetMethod( "Parse", new[] { typeof( string ) } ).Invoke( null, new[] { value } );
			return base.ConvertFrom( context, culture, value );
		}
	}

	[TypeConverter( typeof( MathTextConverter<Vec2> ) )]
	public struct Vec2
	{
		public float X, Y;
		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y ) { X = x; Y = y; }

		public static Vec2 operator +( Vec2 a, Vec2 b ) { return new Vec2( a.X + b.X, a.Y + b.Y ); }
		public static Vec2 operator -( Vec2 a, Vec2 b ) { return new Vec2( a.X - b.X, a.Y - b.Y ); }
		public static Vec2 operator *( Vec2 a, Vec2 b ) { return new Vec2( a.X * b.X, a.Y * b.Y ); }
		public static bool operator ==( Vec2 a, Vec2 b ) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=( Vec2 a, Vec2 b ) { return !( a == b ); }
		public override bool Equals( object obj ) { return obj is Vec2 && this == (Vec2)obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ); }

		public float LengthSqr() { return X * X + Y * Y; }

		public static Vec2 Parse( string text ) { float[] v = Txt.Floats( text, 2 ); return new Vec2( v[ 0 ], v[ 1 ] ); }
		public override string ToString() { return Txt.Join( X, Y ); }
	}

	[TypeConverter( typeof( MathTextConverter<Vec2i> ) )]
	public struct Vec2i
	{
		public int X, Y;

		public Vec2i( int x, int y ) { X = x; Y = y; }

		public static Vec2i Parse( string text ) { float[] v = Txt.Floats( text, 2 ); return new Vec2i( (int)v[ 0 ], (int)v[ 1 ] ); }
		public override string ToString() { return X + " " + Y; }
	}

	[TypeConverter( typeof( MathTextConverter<Vec3> ) )]
	public struct Vec3
	{
		public float X, Y, Z;
		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );
		public static readonly Vec3 XAxis = new Vec3( 1, 0, 0 );
		public static readonly Vec3 YAxis = new Vec3( 0, 1, 0 );
		public static readonly Vec3 ZAxis = new Vec3( 0, 0, 1 );

		public Vec3( float x, float y, float z ) { X = x; Y = y; Z = z; }

		public float this[ int index ]
		{
			get { return index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException(); }
		}

		public static Vec3 operator +( Vec3 a, Vec3 b ) { return new Vec3( a.X + b.X, a.Y + b.Y, a.Z + b.Z ); }
		public static Vec3 operator -( Vec3 a, Vec3 b ) { return new Vec3( a.X - b.X, a.Y - b.Y, a.Z - b.Z ); }
		public static Vec3 operator -( Vec3 a ) { return new Vec3( -a.X, -a.Y, -a.Z ); }
		public static Vec3 operator *( Vec3 a, Vec3 b ) { return new Vec3( a.X * b.X, a.Y * b.Y, a.Z * b.Z ); }
		public static Vec3 operator *( Vec3 a, float s ) { return new Vec3( a.X * s, a.Y * s, a.Z * s ); }
		public static Vec3 operator *( float s, Vec3 a ) { return a * s; }
		public static Vec3 operator /( Vec3 a, float s ) { return new Vec3( a.X / s, a.Y / s, a.Z / s ); }
		public static Vec3 operator *( Vec3 v, Quat q )
		{
			Vec3 u = new Vec3( q.X, q.Y, q.Z );
			Vec3 t = 2 * Cross( u, v );
			return v + q.W * t + Cross( u, t );
		}
		public static bool operator ==( Vec3 a, Vec3 b ) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=( Vec3 a, Vec3 b ) { return !( a == b ); }
		public override bool Equals( object obj ) { return obj is Vec3 && this == (Vec3)obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 ); }

		public static float Dot( Vec3 a, Vec3 b ) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
		public static Vec3 Cross( Vec3 a, Vec3 b ) { return new Vec3( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X ); }
		public static Vec3 Lerp( Vec3 a, Vec3 b, float t ) { return a + ( b - a ) * t; }

		public float Length() { return (float)Math.Sqrt( X * X + Y * Y + Z * Z ); }
		public float LengthFast() { return Length(); }
		public float Normalize()
		{
			float len = Length();
			if( len != 0 )
				this = this / len;
			return len;
		}
		public float NormalizeFast() { return Normalize(); }
		public Vec3 GetNormalize() { Vec3 v = this; v.Normalize(); return v; }
		public Vec2 ToVec2() { return new Vec2( X, Y ); }
		public void Clamp( Vec3 min, Vec3 max )
		{
			X = Math.Min( Math.Max( X, min.X ), max.X );
			Y = Math.Min( Math.Max( Y, min.Y ), max.Y );
			Z = Math.Min( Math.Max( Z, min.Z ), max.Z );
		}

		public static Vec3 Parse( string text ) { float[] v = Txt.Floats( text, 3 ); return new Vec3( v[ 0 ], v[ 1 ], v[ 2 ] ); }
		public override string ToString() { return Txt.Join( X, Y, Z ); }
		public string ToString( int precision )
		{
			string f = "0." + new string( '#', precision );
			return X.ToString( f, CultureInfo.InvariantCulture ) + " " + Y.ToString( f, CultureInfo.InvariantCulture ) + " " +
				Z.ToString( f, CultureInfo.InvariantCulture );
		}
	}

	public struct Vec4
	{
		public float X, Y, Z, W;

		public Vec4( Vec3 v, float w ) { X = v.X; Y = v.Y; Z = v.Z; W = w; }

		public Vec3 ToVec3() { return new Vec3( X, Y, Z ); }
	}

	[TypeConverter( typeof( MathTextConverter<Quat> ) )]
	public struct Quat
	{
		public float X, Y, Z, W;
		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w ) { X = x; Y = y; Z = z; W = w; }
		public Quat( Vec3 v, float w ) : this( v.X, v.Y, v.Z, w ) { }

		public static Quat operator *( Quat a, Quat b )
		{
			return new Quat(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z );
		}

		public static void Multiply( ref Vec3 v, ref Quat q, out Vec3 result ) { result = v * q; }

		public Quat GetInverse()
		{
			float n = X * X + Y * Y + Z * Z + W * W;
			return n == 0 ? this : new Quat( -X / n, -Y / n, -Z / n, W / n );
		}

		public Vec3 GetForward() { return Vec3.XAxis * this; }

		public Mat3 ToMat3() { return new Mat3( Vec3.XAxis * this, Vec3.YAxis * this, Vec3.ZAxis * this ); }

		public Angles ToAngles()
		{
			float roll = (float)Math.Atan2( 2 * ( W * X + Y * Z ), 1 - 2 * ( X * X + Y * Y ) );
			float pitch = (float)Math.Asin( Math.Max( -1, Math.Min( 1, 2 * ( W * Y - Z * X ) ) ) );
			float yaw = (float)Math.Atan2( 2 * ( W * Z + X * Y ), 1 - 2 * ( Y * Y + Z * Z ) );
			return new Angles( MathFunctions.RadToDeg( roll ), MathFunctions.RadToDeg( pitch ), MathFunctions.RadToDeg( yaw ) );
		}

		public static Quat FromAxisAngle( Vec3 axis, float radians )
		{
			float s = (float)Math.Sin( radians / 2 );
			return new Quat( axis * s, (float)Math.Cos( radians / 2 ) );
		}

		// The rotation turning the X axis onto the direction, keeping Z up (no roll).
		public static Quat FromDirectionZAxisUp( Vec3 dir )
		{
			float yaw = (float)Math.Atan2( dir.Y, dir.X );
			float pitch = -(float)Math.Atan2( dir.Z, Math.Sqrt( dir.X * dir.X + dir.Y * dir.Y ) );
			return FromAxisAngle( Vec3.ZAxis, yaw ) * FromAxisAngle( Vec3.YAxis, pitch );
		}

		public static Quat Parse( string text ) { float[] v = Txt.Floats( text, 4 ); return new Quat( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] ); }
		public override string ToString() { return Txt.Join( X, Y, Z, W ); }
	}

	// Degrees: Roll about X, Pitch about Y, Yaw about Z.
	[TypeConverter( typeof( MathTextConverter<Angles> ) )]
	public struct Angles
	{
		public float Roll, Pitch, Yaw;
		public static readonly Angles Zero = new Angles( 0, 0, 0 );

		public Angles( float roll, float pitch, float yaw ) { Roll = roll; Pitch = pitch; Yaw = yaw; }

		public float this[ int index ]
		{
			get { return index == 0 ? Roll : index == 1 ? Pitch : index == 2 ? Yaw : throw new IndexOutOfRangeException(); }
		}

		public Quat ToQuat()
		{
			return Quat.FromAxisAngle( Vec3.ZAxis, MathFunctions.DegToRad( Yaw ) ) *
				Quat.FromAxisAngle( Vec3.YAxis, MathFunctions.DegToRad( Pitch ) ) *
				Quat.FromAxisAngle( Vec3.XAxis, MathFunctions.DegToRad( Roll ) );
		}

		public static Angles Parse( string text ) { float[] v = Txt.Floats( text, 3 ); return new Angles( v[ 0 ], v[ 1 ], v[ 2 ] ); }
		public override string ToString() { return Txt.Join( Roll, Pitch, Yaw ); }
	}

	// Columns Item0..Item2 are the images of the X, Y, Z axes.
	public struct Mat3
	{
		public Vec3 Item0, Item1, Item2;
		public static readonly Mat3 Identity = new Mat3( Vec3.XAxis, Vec3.YAxis, Vec3.ZAxis );

		public Mat3( Vec3 item0, Vec3 item1, Vec3 item2 ) { Item0 = item0; Item1 = item1; Item2 = item2; }

		public static Mat3 FromScale( Vec3 s ) { return new Mat3( new Vec3( s.X, 0, 0 ), new Vec3( 0, s.Y, 0 ), new Vec3( 0, 0, s.Z ) ); }

		public static Vec3 operator *( Mat3 m, Vec3 v ) { return m.Item0 * v.X + m.Item1 * v.Y + m.Item2 * v.Z; }
		public static Mat3 operator *( Mat3 a, Mat3 b ) { return new Mat3( a * b.Item0, a * b.Item1, a * b.Item2 ); }

		public Mat3 GetInverse()
		{
			Vec3 r0 = Vec3.Cross( Item1, Item2 ), r1 = Vec3.Cross( Item2, Item0 ), r2 = Vec3.Cross( Item0, Item1 );
			float det = Vec3.Dot( Item0, r0 );
			r0 = r0 / det; r1 = r1 / det; r2 = r2 / det;
			return new Mat3( new Vec3( r0.X, r1.X, r2.X ), new Vec3( r0.Y, r1.Y, r2.Y ), new Vec3( r0.Z, r1.Z, r2.Z ) );
		}
	}

	// Columns; Item3 holds the translation.
	public struct Mat4
	{
		public Vec4 Item0, Item1, Item2, Item3;

		public Mat4( Mat3 rotation, Vec3 translation )
		{
			Item0 = new Vec4( rotation.Item0, 0 );
			Item1 = new Vec4( rotation.Item1, 0 );
			Item2 = new Vec4( rotation.Item2, 0 );
			Item3 = new Vec4( translation, 1 );
		}

		Mat3 ToMat3() { return new Mat3( Item0.ToVec3(), Item1.ToVec3(), Item2.ToVec3() ); }

		public Mat4 GetInverse()
		{
			Mat3 inv = ToMat3().GetInverse();
			return new Mat4( inv, -( inv * Item3.ToVec3() ) );
		}

		public static Vec3 operator *( Mat4 m, Vec3 v ) { return m.ToMat3() * v + m.Item3.ToVec3(); }
		public static Ray operator *( Mat4 m, Ray r ) { return new Ray( m * r.Origin, m.ToMat3() * r.Direction ); }
	}

	public struct Ray
	{
		public Vec3 Origin, Direction;

		public Ray( Vec3 origin, Vec3 direction ) { Origin = origin; Direction = direction; }

		public Vec3 GetPointOnRay( float scale ) { return Origin + Direction * scale; }
	}

	// Minimum above Maximum on any axis means cleared (empty).
	public struct Bounds
	{
		public Vec3 Minimum, Maximum;

		public Bounds( Vec3 minimum, Vec3 maximum ) { Minimum = minimum; Maximum = maximum; }
		public Bounds( Vec3 point ) : this( point, point ) { }

		public bool IsCleared() { return Minimum.X > Maximum.X || Minimum.Y > Maximum.Y || Minimum.Z > Maximum.Z; }

		public Vec3 GetCenter() { return ( Minimum + Maximum ) * .5f; }
		public Vec3 GetSize() { return Maximum - Minimum; }

		public void Add( Vec3 p )
		{
			Minimum = new Vec3( Math.Min( Minimum.X, p.X ), Math.Min( Minimum.Y, p.Y ), Math.Min( Minimum.Z, p.Z ) );
			Maximum = new Vec3( Math.Max( Maximum.X, p.X ), Math.Max( Maximum.Y, p.Y ), Math.Max( Maximum.Z, p.Z ) );
		}

		public void Add( Bounds b )
		{
			Add( b.Minimum );
			Add( b.Maximum );
		}

		public bool RayIntersection( Ray ray, out float scale )
		{
			float t0, t1;
			bool hit = Txt.Slab( ray.Origin, ray.Direction, Minimum, Maximum, out t0, out t1 );
			scale = hit ? Math.Max( t0, 0 ) : 0;
			return hit;
		}

	}

	public struct Box
	{
		public Vec3 Center, Extents;
		public Mat3 Axis;

		public Box( Bounds bounds ) : this( bounds, Vec3.Zero, Mat3.Identity ) { }
		public Box( Bounds bounds, Vec3 origin, Mat3 axis )
		{
			Axis = axis;
			Center = origin + axis * bounds.GetCenter();
			Extents = bounds.GetSize() * .5f;
		}

		public void Expand( float d ) { Extents = Extents + new Vec3( d, d, d ); }

		public void ToPoints( ref Vec3[] points )
		{
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			for( int n = 0; n < 8; n++ )
			{
				Vec3 corner = new Vec3( ( n & 1 ) != 0 ? Extents.X : -Extents.X, ( n & 2 ) != 0 ? Extents.Y : -Extents.Y,
					( n & 4 ) != 0 ? Extents.Z : -Extents.Z );
				points[ n ] = Center + Axis * corner;
			}
		}

		public Bounds ToBounds()
		{
			Vec3[] points = null;
			ToPoints( ref points );
			Bounds b = new Bounds( points[ 0 ] );
			foreach( Vec3 p in points )
				b.Add( p );
			return b;
		}

		public bool RayIntersection( Ray ray, out float scale1, out float scale2 )
		{
			Mat3 inv = Axis.GetInverse();
			return Txt.Slab( inv * ( ray.Origin - Center ), inv * ray.Direction, -Extents, Extents, out scale1, out scale2 );
		}
	}

	public struct Sphere
	{
		public Vec3 Center;
		public float Radius;

		public Sphere( Vec3 center, float radius ) { Center = center; Radius = radius; }

	}

	public struct Capsule
	{
		public Vec3 Point1, Point2;
		public float Radius;
	}

	public struct Rect
	{
		public float Left, Top, Right, Bottom;

		public Rect( float left, float top, float right, float bottom ) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public bool IsContainsPoint( Vec2 p ) { return p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom; }
	}

	[TypeConverter( typeof( MathTextConverter<Range> ) )]
	public struct Range
	{
		public float Minimum, Maximum;

		public Range( float minimum, float maximum ) { Minimum = minimum; Maximum = maximum; }

		public static Range Parse( string text ) { float[] v = Txt.Floats( text, 2 ); return new Range( v[ 0 ], v[ 1 ] ); }
		public override string ToString() { return Txt.Join( Minimum, Maximum ); }
	}

	public struct Degree
	{
		float value;

		public Degree( float value ) { this.value = value; }

		public float InRadians() { return MathFunctions.DegToRad( value ); }
	}

	// Radians: Horizontal around Z from the X axis, Vertical up from the XY plane.
	public struct SphereDir
	{
		public float Horizontal, Vertical;

		public SphereDir( float horizontal, float vertical ) { Horizontal = horizontal; Vertical = vertical; }

		public static SphereDir FromVector( Vec3 v )
		{
			return new SphereDir( (float)Math.Atan2( v.Y, v.X ), (float)Math.Atan2( v.Z, Math.Sqrt( v.X * v.X + v.Y * v.Y ) ) );
		}

		public static SphereDir operator +( SphereDir a, SphereDir b ) { return new SphereDir( a.Horizontal + b.Horizontal, a.Vertical + b.Vertical ); }
		public static SphereDir operator -( SphereDir a, SphereDir b ) { return new SphereDir( a.Horizontal - b.Horizontal, a.Vertical - b.Vertical ); }

		public Vec3 GetVector()
		{
			float c = (float)Math.Cos( Vertical );
			return new Vec3( c * (float)Math.Cos( Horizontal ), c * (float)Math.Sin( Horizontal ), (float)Math.Sin( Vertical ) );
		}
	}

	[TypeConverter( typeof( MathTextConverter<ColorValue> ) )]
	public struct ColorValue
	{
		public float Red, Green, Blue, Alpha;

		public ColorValue( float red, float green, float blue ) : this( red, green, blue, 1 ) { }
		public ColorValue( float red, float green, float blue, float alpha ) { Red = red; Green = green; Blue = blue; Alpha = alpha; }

		public static ColorValue Parse( string text )
		{
			string[] parts = text.Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
			float[] v = Txt.Floats( text, parts.Length == 3 ? 3 : 4 );
			return new ColorValue( v[ 0 ], v[ 1 ], v[ 2 ], v.Length == 4 ? v[ 3 ] : 1 );
		}
		public override string ToString() { return Txt.Join( Red, Green, Blue, Alpha ); }
	}

	public static class MathFunctions
	{
		public static float Sin( float radians ) { return (float)Math.Sin( radians ); }
		public static float Cos( float radians ) { return (float)Math.Cos( radians ); }
		public static float DegToRad( float degrees ) { return degrees * (float)Math.PI / 180; }
		public static float RadToDeg( float radians ) { return radians * 180 / (float)Math.PI; }

		public static float RadiansNormalize180( float radians )
		{
			while( radians > Math.PI )
				radians -= 2 * (float)Math.PI;
			while( radians < -Math.PI )
				radians += 2 * (float)Math.PI;
			return radians;
		}

		public static void Clamp( ref float value, float min, float max )
		{
			if( value < min )
				value = min;
			if( value > max )
				value = max;
		}
	}

	public static class MathUtils
	{
		public static bool IntersectTriangleRay( Vec3 v0, Vec3 v1, Vec3 v2, Ray ray )
		{
			Vec3 e1 = v1 - v0, e2 = v2 - v0;
			Vec3 p = Vec3.Cross( ray.Direction, e2 );
			float det = Vec3.Dot( e1, p );
			if( Math.Abs( det ) < 1e-12f )
				return false;
			Vec3 t = ray.Origin - v0;
			float u = Vec3.Dot( t, p ) / det;
			if( u < 0 || u > 1 )
				return false;
			Vec3 q = Vec3.Cross( t, e1 );
			float v = Vec3.Dot( ray.Direction, q ) / det;
			if( v < 0 || u + v > 1 )
				return false;
			return Vec3.Dot( e2, q ) / det >= 0;
		}
	}
}
