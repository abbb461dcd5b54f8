/*
 * Builds the world each test runs in: Start resets the entity system from the Data folder above
 * the test assembly, optionally adding a map. The helpers create entities and units under that
 * map. Tests run one at a time because they all share the one entity system and map.
 */
using System;
using System.IO;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace GameEntities.Tests
{
	static class TestWorld
	{
		/// <summary>
		/// Walks up from the assembly's folder until one of them holds a Data directory.
		/// </summary>
		public static string DataPath
		{
			get
			{
				string dir = Path.GetDirectoryName( new System.Uri( typeof( TestWorld ).Assembly.CodeBase ).LocalPath );
				while( !Directory.Exists( Path.Combine( dir, "Data" ) ) )
					dir = Path.GetDirectoryName( dir );
				return Path.Combine( dir, "Data" );
			}
		}

		public static void Start( bool withMap = false )
		{
			// The invariant culture keeps number formatting the same on every machine, which
			// string checks such as the crane limits rely on.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			// Shutting down first lets every test start from a new entity system.
			EntitySystemWorld.Shutdown();
			EntitySystemWorld.Init( DataPath );
			if( withMap )
				Create( "GameMap", null );
		}

		public static Entity Create( string typeName, Entity parent, string name = null )
		{
			Entity entity = Entities.Instance.Create( typeName, parent ?? Map.Instance );
			if( name != null )
				entity.Name = name;
			entity.PostCreate();
			return entity;
		}

		// A unit of the type at ( x 0 0 ), controlled by an intellect of the type ai (if any) of the faction (if any).
		public static T Unit<T>( string type, string ai, string faction, float x ) where T : Unit
		{
			T unit = (T)Entities.Instance.Create( type, Map.Instance );
			unit.Position = new Vec3( x, 0, 0 );
			unit.PostCreate();
			if( ai != null )
				Control( unit, ai, faction );
			return unit;
		}

		public static Intellect Control( Unit unit, string ai, string faction )
		{
			Intellect intellect = (Intellect)Create( ai, null );
			if( faction != null )
				intellect.Faction = (FactionType)EntityTypes.Instance.GetByName( faction );
			intellect.ControlledObject = unit;
			return intellect;
		}

		// What the action writes to the console.
		public static string Output( Action action )
		{
			var output = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut( output );
			try
			{
				action();
			}
			finally
			{
				// Restoring the old writer in finally leaves the console as it was even when the
				// action throws.
				Console.SetOut( old );
			}
			return output.ToString();
		}
	}
}
