// Stand-in for the game engine's API: Engine.EntitySystem (entities, types, world, ticking).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Engine.Utils;

namespace Engine.EntitySystem
{
	public class Entity
	{
		[AttributeUsage( AttributeTargets.Field )]
		public class FieldSerializeAttribute : Attribute
		{
			public FieldSerializeAttribute() { }
			public FieldSerializeAttribute( string propertyName ) { PropertyName = propertyName; }
			public string PropertyName { get; private set; }
		}

		[AttributeUsage( AttributeTargets.Field )]
		public class TypeFieldAttribute : Attribute
		{
		}

		public delegate void TickDelegate( Entity entity );
		public delegate void DestroyingDelegate( Entity entity );

		internal EntityType type;
		string name = "";
		Entity parent;
		internal List<Entity> children = new List<Entity>();
		List<Entity> relationships = new List<Entity>();
		internal bool timer;
		bool postCreated;
		bool setDeleted;
		internal bool destroyed;
		float createTime;

		public event TickDelegate Tick;
		public event DestroyingDelegate Destroying;

		public static float TickDelta { get { return 1f / 30; } }

		public EntityType Type { get { return type; } }
		public string Name { get { return name; } set { name = value ?? ""; } }
		public Entity Parent { get { return parent; } }
		public IList<Entity> Children { get { return children.AsReadOnly(); } }
		public object UserData { get; set; }
		public float CreateTime { get { return createTime; } }
		public bool IsPostCreated { get { return postCreated; } }
		public bool IsSetDeleted { get { return setDeleted; } }
		public bool IsDestroyed { get { return destroyed; } }

		internal void DoCreate( EntityType type, Entity parent )
		{
			this.type = type;
			for( System.Type t = GetType(); t != typeof( Entity ); t = t.BaseType )
			{
				FieldInfo[] fields = t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				FieldInfo field = fields.FirstOrDefault( f => f.IsDefined( typeof( TypeFieldAttribute ), false ) ) ??
					fields.FirstOrDefault( f => f.Name == "_type" );
				if( field != null && field.FieldType.IsInstanceOfType( type ) )
					field.SetValue( this, type );
			}
			this.parent = parent;
			if( parent != null )
				parent.children.Add( this );
			createTime = Entities.Instance.TickTime;
			OnPreCreate();
			OnCreate();
		}

		public void PostCreate()
		{
			PostCreate( false );
		}

		public void PostCreate( bool loaded )
		{
			OnPreloadResources();
			postCreated = true;
			OnPostCreate( loaded );
			OnPostCreate2( loaded );
		}

		internal void DoTick()
		{
			if( timer )
				OnTick();
			if( Tick != null )
				Tick( this );
		}

		internal bool Ticking { get { return ( timer || Tick != null ) && postCreated && !setDeleted && !destroyed; } }

		internal void DoDestroy()
		{
			if( destroyed )
				return;
			destroyed = true;
			foreach( Entity child in children.ToArray() )
				child.DoDestroy();
			if( Destroying != null )
				Destroying( this );
			OnDestroy();
			foreach( Entity entity in relationships.ToArray() )
			{
				entity.relationships.Remove( this );
				entity.OnRelatedEntityDelete( this );
			}
			relationships.Clear();
			if( parent != null )
				parent.children.Remove( this );
		}

		public void AddTimer()
		{
			timer = true;
		}

		public void RemoveTimer()
		{
			timer = false;
		}

		public void SetDeleted()
		{
			setDeleted = true;
		}

		public void SetShouldDelete()
		{
			if( OnShouldDelete() )
				SetDeleted();
		}

		public void AddRelationship( Entity entity )
		{
			if( entity != null && !relationships.Contains( entity ) )
			{
				relationships.Add( entity );
				entity.relationships.Add( this );
			}
		}

		public void RemoveRelationship( Entity entity )
		{
			if( entity != null && relationships.Remove( entity ) )
				entity.relationships.Remove( this );
		}

		public SendDataWriter BeginNetworkMessage( IList<RemoteEntityWorld> remoteEntityWorlds, System.Type messageClassType, ushort messageIdentifier )
		{
			// This stub ignores the remote worlds, message class and identifier and returns an
			// empty writer, unlike the engine, which starts a message addressed to those worlds.
			return new SendDataWriter();
		}

		public SendDataWriter BeginNetworkMessage( System.Type messageClassType, ushort messageIdentifier )
		{
			return BeginNetworkMessage( EntitySystemWorld.Instance.RemoteEntityWorlds, messageClassType, messageIdentifier );
		}

		/// <summary>
		/// This stub does nothing here, unlike the engine, which sends the message begun by
		/// BeginNetworkMessage.
		/// </summary>
		public void EndNetworkMessage()
		{
		}

		protected virtual void OnPreCreate() { }
		protected virtual void OnCreate() { }
		protected virtual void OnPostCreate( bool loaded ) { }
		protected virtual void OnPostCreate2( bool loaded ) { }
		protected virtual void OnTick() { }
		protected virtual void OnDestroy() { }
		protected virtual bool OnShouldDelete() { return true; }
		protected virtual void OnRelatedEntityDelete( Entity entity ) { }
		protected virtual void OnPreloadResources() { }
		protected virtual void Server_OnClientConnectedBeforePostCreate( RemoteEntityWorld remoteEntityWorld ) { }

		protected virtual bool OnLoad( TextBlock block )
		{
			return FieldSerializer.Load( this, block, typeof( Entity ) );
		}

		protected virtual void OnSave( TextBlock block )
		{
			FieldSerializer.Save( this, block, typeof( Entity ) );
		}

		// A map save and load: the entity's own state into a block, and back into a new entity before its post-create.
		public bool Load( TextBlock block ) { return OnLoad( block ); }
		public void Save( TextBlock block ) { OnSave( block ); }

		public override string ToString()
		{
			return name != "" ? name : GetType().Name;
		}
	}

	public class EntityType
	{
		[AttributeUsage( AttributeTargets.Field )]
		public class FieldSerializeAttribute : Attribute
		{
			public FieldSerializeAttribute() { }
			public FieldSerializeAttribute( string propertyName ) { PropertyName = propertyName; }
			public string PropertyName { get; private set; }
		}

		internal string name = "";
		internal string filePath;
		internal EntityTypes.ClassInfo classInfo;

		public string Name { get { return name; } }
		public string FullName { get { return name; } }
		public string FilePath { get { return filePath; } }
		public EntityTypes.ClassInfo ClassInfo { get { return classInfo; } }
		public bool AllowEmptyName { get; set; }
		public bool AllowEditorCreate { get; set; } = true;
		public EntityNetworkTypes NetworkType { get; set; }

		// The [FieldSerialize] fields are filled before OnLoad runs.
		protected virtual bool OnLoad( TextBlock block )
		{
			return true;
		}

		protected virtual void OnLoaded() { }
		protected virtual void OnPreloadResources() { }

		internal bool Load( TextBlock block ) { return FieldSerializer.Load( this, block, typeof( EntityType ) ) && OnLoad( block ); }
		internal void Loaded() { OnLoaded(); OnPreloadResources(); }

		public override string ToString()
		{
			return name;
		}
	}

	public enum EntityNetworkTypes
	{
		NotSynchronized,
		Synchronized,
	}

	public class EntityTypes
	{
		public sealed class ClassInfo
		{
			internal ClassInfo( System.Type entityClassType, System.Type entityTypeClassType )
			{
				EntityClassType = entityClassType;
				EntityTypeClassType = entityTypeClassType;
			}
			public System.Type EntityClassType { get; private set; }
			public System.Type EntityTypeClassType { get; private set; }
			public override string ToString() { return EntityClassType.Name; }
		}

		internal string dataPath;
		Dictionary<string, ClassInfo> classes = new Dictionary<string, ClassInfo>();
		Dictionary<string, EntityType> types = new Dictionary<string, EntityType>( StringComparer.OrdinalIgnoreCase );
		Dictionary<string, string> typeFiles;

		public static EntityTypes Instance { get; private set; }

		internal EntityTypes( string dataPath )
		{
			this.dataPath = dataPath;
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
				if( !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any( n => n.Name == typeof( Entity ).Assembly.GetName().Name ) )
					foreach( AssemblyName reference in assembly.GetReferencedAssemblies() )
						try { Assembly.Load( reference ); }
						catch( IOException ) { }
			List<System.Type> all = new List<System.Type>();
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				if( assembly.IsDynamic )
					continue;
				try { all.AddRange( assembly.GetTypes() ); }
				catch( ReflectionTypeLoadException e ) { all.AddRange( e.Types.Where( t => t != null ) ); }
			}
			Dictionary<string, System.Type> typeClasses = new Dictionary<string, System.Type>();
			foreach( System.Type t in all.Where( t => typeof( EntityType ).IsAssignableFrom( t ) && !t.IsAbstract ) )
				if( !typeClasses.ContainsKey( t.Name ) || t.Assembly != typeof( Entity ).Assembly )
					typeClasses[ t.Name ] = t;
			foreach( System.Type t in all.Where( t => typeof( Entity ).IsAssignableFrom( t ) && !t.IsAbstract && !t.IsGenericTypeDefinition ) )
			{
				System.Type typeClass = null;
				for( System.Type c = t; typeClass == null && c != typeof( object ); c = c.BaseType )
					typeClasses.TryGetValue( c.Name + "Type", out typeClass );
				if( !classes.ContainsKey( t.Name ) || t.Assembly != typeof( Entity ).Assembly )
					classes[ t.Name ] = new ClassInfo( t, typeClass ?? typeof( EntityType ) );
			}
			Instance = this;
		}

		public ICollection<EntityType> Types
		{
			get
			{
				foreach( string name in TypeFiles.Keys.ToArray() )
					GetByName( name );
				return types.Values;
			}
		}

		Dictionary<string, string> TypeFiles
		{
			get
			{
				if( typeFiles != null )
					return typeFiles;
				typeFiles = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
				if( dataPath != null && Directory.Exists( dataPath ) )
				{
					foreach( string file in Directory.GetFiles( dataPath, "*.type", SearchOption.AllDirectories ) )
					{
						string error;
						TextBlock block = TextBlock.Parse( File.ReadAllText( file ), out error );
						if( block != null )
							foreach( TextBlock child in block.Children.Where( c => c.Name == "type" ) )
								typeFiles[ child.Data ] = file;
					}
				}
				return typeFiles;
			}
		}

		public ClassInfo GetClassInfoByEntityClassName( string name )
		{
			ClassInfo classInfo;
			classes.TryGetValue( name, out classInfo );
			return classInfo;
		}

		public EntityType GetByName( string name )
		{
			EntityType type;
			if( string.IsNullOrEmpty( name ) )
				return null;
			if( types.TryGetValue( name, out type ) )
				return type;
			string path;
			if( TypeFiles.TryGetValue( name, out path ) )
			{
				_ManualLoadType( path );
				if( types.TryGetValue( name, out type ) )
					return type;
			}
			ClassInfo classInfo = GetClassInfoByEntityClassName( name );
			if( classInfo == null )
			{
				string className = name.EndsWith( "Type" ) ? name.Substring( 0, name.Length - 4 ) : name;
				classInfo = classes.Values.FirstOrDefault( c => c.EntityTypeClassType.Name == className + "Type" );
			}
			if( classInfo == null )
				return null;
			type = ManualCreateType( name, classInfo );
			type.Loaded();
			return type;
		}

		public EntityType ManualCreateType( string typeName, ClassInfo classInfo )
		{
			EntityType type = (EntityType)Activator.CreateInstance( classInfo.EntityTypeClassType, true );
			type.name = typeName;
			type.classInfo = classInfo;
			types[ typeName ] = type;
			return type;
		}

		public void ManualDestroyType( EntityType type )
		{
			if( type != null && types.ContainsKey( type.Name ) && types[ type.Name ] == type )
				types.Remove( type.Name );
		}

		public EntityType _ManualLoadType( string fileName )
		{
			string realPath = Path.IsPathRooted( fileName ) ? fileName : Path.Combine( dataPath ?? "", fileName );
			if( !File.Exists( realPath ) )
			{
				Log.Error( "EntityTypes: file not found \"" + fileName + "\"" );
				return null;
			}
			string error;
			TextBlock root = TextBlock.Parse( File.ReadAllText( realPath ), out error );
			if( root == null )
			{
				Log.Error( "EntityTypes: " + fileName + ": " + error );
				return null;
			}
			string virtualPath = fileName;
			if( dataPath != null && Path.GetFullPath( realPath ).StartsWith( Path.GetFullPath( dataPath ) ) )
				virtualPath = Path.GetFullPath( realPath ).Substring( Path.GetFullPath( dataPath ).Length ).TrimStart( '/', '\\' ).Replace( '\\', '/' );
			EntityType last = null;
			foreach( TextBlock block in root.Children.Where( c => c.Name == "type" ) )
			{
				ClassInfo classInfo = GetClassInfoByEntityClassName( block.GetAttribute( "class" ) );
				if( classInfo == null )
				{
					Log.Error( "EntityTypes: " + fileName + ": unknown class \"" + block.GetAttribute( "class" ) + "\"" );
					return null;
				}
				EntityType type = ManualCreateType( block.Data, classInfo );
				type.filePath = virtualPath;
				if( !type.Load( block ) )
				{
					types.Remove( type.Name );
					return null;
				}
				type.Loaded();
				last = type;
			}
			return last;
		}

		public void _ManualUnloadType( EntityType type )
		{
			ManualDestroyType( type );
		}
	}

	public class Entities
	{
		internal List<Entity> entities = new List<Entity>();
		long tickCount;
		double tickRemainder;

		public static Entities Instance { get; private set; }

		public static event Action<float> Ticked;

		internal Entities()
		{
			Instance = this;
		}

		public float TickTime { get { return (float)( tickCount * (double)Entity.TickDelta ); } }

		public Entity Create( EntityType type, Entity parent )
		{
			if( type == null )
			{
				Log.Error( "Entities: Create: type is null" );
				return null;
			}
			Entity entity = (Entity)Activator.CreateInstance( type.ClassInfo.EntityClassType, true );
			if( parent == null && World.Instance != null && !( entity is World ) )
				parent = World.Instance;
			entities.Add( entity );
			entity.DoCreate( type, parent );
			return entity;
		}

		public Entity Create( string typeName, Entity parent )
		{
			EntityType type = EntityTypes.Instance.GetByName( typeName );
			if( type == null )
			{
				Log.Error( "Entities: Create: type \"" + typeName + "\" not found" );
				return null;
			}
			return Create( type, parent );
		}

		public Entity GetByName( string name )
		{
			return entities.FirstOrDefault( e => !e.destroyed && e.Name == name );
		}

		public string GetUniqueName( string prefix )
		{
			for( int n = 1; ; n++ )
				if( GetByName( prefix + n ) == null )
					return prefix + n;
		}

		public void Tick( float seconds )
		{
			tickRemainder += seconds;
			while( tickRemainder >= Entity.TickDelta - 1e-5 )
			{
				tickRemainder -= Entity.TickDelta;
				tickCount++;
				if( EntitySystemWorld.Instance.Simulation )
				{
					foreach( Entity entity in entities.ToArray() )
						if( entity.Ticking )
							entity.DoTick();
					if( Ticked != null )
						Ticked( Entity.TickDelta );
				}
				EngineApp.Instance.DoTick( Entity.TickDelta );
				DeleteEntitiesMarkedForDeletion();
			}
		}

		public void DeleteEntitiesMarkedForDeletion()
		{
			foreach( Entity entity in entities.ToArray() )
				if( entity.IsSetDeleted && !entity.destroyed )
					entity.DoDestroy();
			entities.RemoveAll( e => e.destroyed );
		}

		internal void DestroyAll()
		{
			foreach( Entity entity in entities.ToArray() )
				if( entity.Parent == null )
					entity.DoDestroy();
			foreach( Entity entity in entities.ToArray() )
				entity.DoDestroy();
			entities.Clear();
		}
	}

	public class EngineRandom : Random
	{
		public float NextFloat()
		{
			return (float)NextDouble();
		}

		public float NextFloatCenter()
		{
			return (float)NextDouble() * 2 - 1;
		}
	}

	public class WorldType : EntityType
	{
	}

	public class World : Entity
	{
		Dictionary<string, object> customSerializationValues = new Dictionary<string, object>();

		public static World Instance { get; private set; }

		public EngineRandom Random { get; } = new EngineRandom();

		protected override void OnCreate()
		{
			base.OnCreate();
			Instance = this;
		}

		protected override void OnDestroy()
		{
			if( Instance == this )
				Instance = null;
			base.OnDestroy();
		}

		public object GetCustomSerializationValue( string name )
		{
			object value;
			customSerializationValues.TryGetValue( name, out value );
			return value;
		}

		public void SetCustomSerializationValue( string name, object value )
		{
			customSerializationValues[ name ] = value;
		}
	}

	public enum SerializationModes
	{
		Map,
		Editor,
	}

	public class EntitySystemWorld
	{
		public static EntitySystemWorld Instance { get; private set; }

		List<RemoteEntityWorld> remoteEntityWorlds = new List<RemoteEntityWorld>();

		public bool Simulation { get; set; } = true;
		public SerializationModes SerializationMode { get; set; } = SerializationModes.Map;
		public WorldType DefaultWorldType { get; private set; }
		public IList<RemoteEntityWorld> RemoteEntityWorlds { get { return remoteEntityWorlds.AsReadOnly(); } }

		/// <summary>
		/// These are fixed in this stub to a single world that is neither editor nor server, unlike
		/// the engine, where they follow the mode the world was started in.
		/// </summary>
		public bool IsEditor() { return false; }
		public bool IsServer() { return false; }
		public bool IsSingle() { return true; }

		public static void Init( string dataPath )
		{
			Shutdown();
			Instance = new EntitySystemWorld();
			Engine.FileSystem.VirtualFileSystem.ResourceDirectoryPath = dataPath;
			new EntityTypes( dataPath );
			new Entities();
			// The engine loads every type file when the world starts.
			EntityTypes.Instance.Types.ToList();
			Instance.DefaultWorldType = (WorldType)EntityTypes.Instance.GetByName( FindWorldClass().Name );
			Entities.Instance.Create( Instance.DefaultWorldType, null ).PostCreate();
		}

		static System.Type FindWorldClass()
		{
			System.Type best = typeof( World );
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where( a => !a.IsDynamic ) )
			{
				System.Type[] types;
				try { types = assembly.GetTypes(); }
				catch( ReflectionTypeLoadException e ) { types = e.Types.Where( t => t != null ).ToArray(); }
				foreach( System.Type t in types )
					if( best.IsAssignableFrom( t ) && !t.IsAbstract )
						best = t;
			}
			return best;
		}

		public static void Shutdown()
		{
			if( Entities.Instance != null )
				Entities.Instance.DestroyAll();
			Instance = null;
		}
	}

	[AttributeUsage( AttributeTargets.All )]
	public class LogicSystemBrowsableAttribute : Attribute
	{
		public LogicSystemBrowsableAttribute( bool browsable ) { }
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class LogicSystemCallStaticOverInstanceAttribute : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class AllowToCreateTypeBasedOnThisClassAttribute : Attribute
	{
		public AllowToCreateTypeBasedOnThisClassAttribute( bool allow ) { }
	}

	static class FieldSerializer
	{
		static string KeyOf( FieldInfo field )
		{
			foreach( object attribute in field.GetCustomAttributes( false ) )
			{
				if( attribute is Entity.FieldSerializeAttribute )
					return ( (Entity.FieldSerializeAttribute)attribute ).PropertyName ?? field.Name;
				if( attribute is EntityType.FieldSerializeAttribute )
					return ( (EntityType.FieldSerializeAttribute)attribute ).PropertyName ?? field.Name;
			}
			return null;
		}

		static IEnumerable<FieldInfo> Fields( System.Type type, System.Type stop )
		{
			for( System.Type t = type; t != null && t != stop && t != typeof( object ); t = t.BaseType )
				foreach( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					if( KeyOf( field ) != null )
						yield return field;
		}

		static bool IsSimple( System.Type type )
		{
			return type == typeof( string ) || type.IsEnum || type.IsPrimitive || typeof( EntityType ).IsAssignableFrom( type ) || typeof( Entity ).IsAssignableFrom( type ) ||
				type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof( string ) }, null ) != null ||
				TypeDescriptor.GetConverter( type ).CanConvertFrom( typeof( string ) );
		}

		public static object FromString( string value, System.Type type )
		{
			if( type == typeof( string ) )
				return value;
			if( type.IsEnum )
				return Enum.Parse( type, value.Replace( '|', ',' ), true );
			if( type == typeof( bool ) )
				return bool.Parse( value );
			if( type.IsPrimitive || type == typeof( decimal ) )
				return Convert.ChangeType( value, type, CultureInfo.InvariantCulture );
			if( typeof( EntityType ).IsAssignableFrom( type ) )
				return value == "" ? null : EntityTypes.Instance.GetByName( value );
			if( typeof( Entity ).IsAssignableFrom( type ) )
				return value == "" ? null : Entities.Instance.GetByName( value );
			MethodInfo parse = type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof( string ) }, null );
			if( parse != null )
				return parse.Invoke( null, new object[] { value } );
			return TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( value );
		}

		public static string ToString( object value )
		{
			if( value == null )
				return "";
			if( value is EntityType )
				return ( (EntityType)value ).Name;
			if( value is IFormattable )
				return ( (IFormattable)value ).ToString( null, CultureInfo.InvariantCulture );
			return value.ToString();
		}

		public static bool Load( object obj, TextBlock block, System.Type stop )
		{
			foreach( FieldInfo field in Fields( obj.GetType(), stop ) )
			{
				string key = KeyOf( field );
				System.Type type = field.FieldType;
				try
				{
					if( block.IsAttributeExist( key ) )
					{
						field.SetValue( obj, FromString( block.GetAttribute( key ), type ) );
						continue;
					}
					TextBlock child = block.FindChild( key );
					if( child == null )
						continue;
					if( typeof( IList ).IsAssignableFrom( type ) && type.IsGenericType )
					{
						System.Type itemType = type.GetGenericArguments()[ 0 ];
						IList list = (IList)field.GetValue( obj );
						if( list == null )
							field.SetValue( obj, list = (IList)Activator.CreateInstance( type ) );
						list.Clear();
						foreach( TextBlock itemBlock in child.Children )
							list.Add( LoadItem( itemBlock, itemType ) );
					}
					else if( !IsSimple( type ) )
						field.SetValue( obj, LoadItem( child, type ) );
				}
				catch( Exception e )
				{
					Log.Error( "Field \"" + key + "\" of " + obj.GetType().Name + ": " + ( e.InnerException ?? e ).Message );
					return false;
				}
			}
			return true;
		}

		static object LoadItem( TextBlock block, System.Type type )
		{
			if( IsSimple( type ) )
				return FromString( block.GetAttribute( "value" ), type );
			object item = Activator.CreateInstance( type, true );
			Load( item, block, null );
			return item;
		}

		public static void Save( object obj, TextBlock block, System.Type stop )
		{
			foreach( FieldInfo field in Fields( obj.GetType(), stop ) )
			{
				object value = field.GetValue( obj );
				string key = KeyOf( field );
				if( value is IList && !( value is string ) )
				{
					TextBlock child = block.AddChild( key );
					foreach( object item in (IList)value )
						SaveItem( child.AddChild( "item" ), item );
				}
				else if( value != null && !IsSimple( value.GetType() ) )
					Save( value, block.AddChild( key ), null );
				else
					block.SetAttribute( key, ToString( value ) );
			}
		}

		static void SaveItem( TextBlock block, object item )
		{
			if( item == null || IsSimple( item.GetType() ) )
				block.SetAttribute( "value", ToString( item ) );
			else
				Save( item, block, null );
		}
	}
}

namespace Engine.EntitySystem.Physics
{
	public static class PhysicsNamespace
	{
	}
}
