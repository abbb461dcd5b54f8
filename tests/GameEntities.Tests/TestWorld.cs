using System.IO;
using Engine.EntitySystem;
using Engine.MapSystem;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace GameEntities.Tests
{
	static class TestWorld
	{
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
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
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
	}
}
