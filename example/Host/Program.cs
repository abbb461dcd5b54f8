// The start: a short host that does the engine's part and no more. It loads the game's entity library, reads
// commands (from FILE or standard input), creates entities from their type names, passes clicks and keys on,
// ticks the world and prints what the game prints.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Engine.EntitySystem;
using Engine.MapSystem;

static class Host
{
	/// <summary>
	/// Entities made by "create" wait here until the next command other than create, set or attach.
	/// That way a script can name them, set their fields and attach them before their PostCreate
	/// runs.
	/// </summary>
	static readonly List<Entity> pending = new List<Entity>();
	/// <summary>
	/// Objects made by "new", keyed by the name given on that line. Find, Convert and Show all look
	/// here.
	/// </summary>
	static readonly Dictionary<string, object> objects = new Dictionary<string, object>();
	/// <summary>
	/// Plain and Find look up classes in this assembly by their simple name.
	/// </summary>
	static readonly Assembly game = Assembly.Load( "GameEntities" );

	static int Main( string[] args )
	{
		// With the invariant culture, float.Parse and the type converters read "1.5" the same way
		// on every machine.
		System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		// Climbs from the program folder to each parent until one holds a Data folder. At the root
		// GetDirectoryName gives null, and then the relative path "./Data" is used.
		while( dir != null && !Directory.Exists( Path.Combine( dir, "Data" ) ) )
			dir = Path.GetDirectoryName( dir.TrimEnd( '/', '\\' ) );
		EntitySystemWorld.Init( Path.Combine( dir ?? ".", "Data" ) );
		// Only the first argument is used, as a script file; without one, commands come from
		// standard input.
		TextReader input = args.Length > 0 ? File.OpenText( args[ 0 ] ) : Console.In;
		string line;
		while( ( line = input.ReadLine() ) != null )
		{
			// Words are split on spaces and tabs. Blank lines and lines whose first word starts
			// with # are skipped and not echoed.
			string[] w = line.Trim().Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
			if( w.Length == 0 || w[ 0 ].StartsWith( "#" ) )
				continue;
			// Each command is echoed after "> " so the output can be matched to its input line.
			Console.WriteLine( "> " + line.Trim() );
			try
			{
				Run( w );
			}
			catch( Exception e )
			{
				// A failing command is printed and the loop goes on. Exceptions from reflected
				// calls arrive wrapped in TargetInvocationException, so the inner exception's type
				// and message are shown, e.g. "! FormatException: ...".
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Console.WriteLine( "! " + inner.GetType().Name + ": " + inner.Message );
			}
		}
		return 0;
	}

	static void Run( string[] w )
	{
		// Any other command first finishes the pending creations. For example, "create Box b"
		// followed by "tick 1" post-creates b before the tick.
		if( w[ 0 ] != "create" && w[ 0 ] != "set" && w[ 0 ] != "attach" )
			PostCreatePending();
		switch( w[ 0 ] )
		{
		case "create":
			{
				// The cast gives the ?? operands a common type. New entities go under the map when
				// there is one, else under the world.
				Entity parent = (Entity)Map.Instance ?? World.Instance;
				Entity entity = Entities.Instance.Create( w[ 1 ], parent );
				// The syntax is create TYPE [NAME [X Y Z]]. A position is set only when all three
				// coordinates are given and the entity is a MapObject.
				if( w.Length > 2 )
					entity.Name = w[ 2 ];
				if( w.Length > 5 && entity is MapObject )
					( (MapObject)entity ).Position = new Engine.MathEx.Vec3( float.Parse( w[ 3 ] ), float.Parse( w[ 4 ] ), float.Parse( w[ 5 ] ) );
				pending.Add( entity );
				break;
			}
		case "set":
			{
				object target = Find( w[ 1 ] );
				// When Find returned a class rather than an object, the member is looked up on
				// that class; SetValue ignores the target for static members.
				MemberInfo member = Member( target as Type ?? target.GetType(), w[ 2 ] );
				// The rest of the line, rejoined with single spaces, is the value. So "set a Text
				// hello world" sets the text "hello world".
				string text = string.Join( " ", w.Skip( 3 ) );
				if( member is PropertyInfo p )
					p.SetValue( target, Convert( text, p.PropertyType ) );
				else
					( (FieldInfo)member ).SetValue( target, Convert( text, ( (FieldInfo)member ).FieldType ) );
				break;
			}
		case "attach":
			( (MapObject)Find( w[ 1 ] ) ).Attach( new MapObjectAttachedMapObject { MapObject = (MapObject)Find( w[ 2 ] ) } );
			break;
		case "new":
			// The syntax is new CLASS NAME. Abstract classes become a runtime subclass through
			// Plain, and a second "new" with the same name replaces the earlier object.
			objects[ w[ 2 ] ] = Activator.CreateInstance( Plain( w[ 1 ] ) );
			break;
		case "call":
			Call( Find( w[ 1 ] ), w[ 2 ], w.Skip( 3 ).ToArray() );
			break;
		case "click":
			// Goes through Call, so an OnClick whose parameters are all optional matches as well.
			Call( Find( w[ 1 ] ), "OnClick", new string[ 0 ] );
			break;
		case "window":
			// The control is built with its parameterless constructor. Find later reaches it by
			// its class name.
			Engine.UISystem.ScreenControlManager.Instance.Controls.Add( (Engine.UISystem.Control)Activator.CreateInstance( Plain( w[ 1 ] ) ) );
			break;
		case "mouse":
			Engine.EngineApp.Instance.MousePosition = new Engine.MathEx.Vec2( float.Parse( w[ 1 ] ), float.Parse( w[ 2 ] ) );
			break;
		case "key":
			{
				// Key names are matched ignoring case. Each key is sent as a key-down and then at
				// once a key-up.
				Engine.UISystem.EKeys key = (Engine.UISystem.EKeys)Enum.Parse( typeof( Engine.UISystem.EKeys ), w[ 1 ], true );
				Engine.UISystem.ScreenControlManager.Instance.DoKeyDown( new Engine.UISystem.KeyEvent( key ) );
				Engine.UISystem.ScreenControlManager.Instance.DoKeyUp( new Engine.UISystem.KeyEvent( key ) );
				break;
			}
		case "on":
			{
				object target = Find( w[ 1 ] );
				EventInfo info = target.GetType().GetEvent( w[ 2 ] );
				// The syntax is on NAME EVENT [COMMAND...]. One expression parameter is made per
				// parameter of the event's delegate, so the compiled handler has exactly that
				// delegate's signature.
				ParameterExpression[] ps = info.EventHandlerType.GetMethod( "Invoke" ).GetParameters().Select( p => Expression.Parameter( p.ParameterType ) ).ToArray();
				// The handler boxes its arguments into an object array and passes them to Raised,
				// with the label "NAME.EVENT" and the remaining words as a follow-up command.
				Expression call = Expression.Call( typeof( Host ).GetMethod( "Raised", BindingFlags.NonPublic | BindingFlags.Static ), Expression.Constant( w[ 1 ] + "." + w[ 2 ] ), Expression.Constant( w.Skip( 3 ).ToArray() ),
					Expression.NewArrayInit( typeof( object ), ps.Select( p => Expression.Convert( p, typeof( object ) ) ) ) );
				// Handlers are never removed, and each "on" adds one more, so repeating a line
				// prints the event twice.
				info.AddEventHandler( target, Expression.Lambda( info.EventHandlerType, call, ps ).Compile() );
				break;
			}
		case "tick":
			Entities.Instance.Tick( float.Parse( w[ 1 ] ) );
			break;
		case "reload":
			{
				// The syntax is reload NAME. It saves the entity's fields to a text block,
				// destroys the entity, then creates a new one of the same type, parent and name,
				// loads the block and post-creates it as loaded.
				Entity saved = (Entity)Find( w[ 1 ] ), loaded;
				Engine.Utils.TextBlock block = new Engine.Utils.TextBlock();
				saved.Save( block );
				saved.SetDeleted();
				// The old entity is destroyed before the new one is made, so looking up the name
				// afterwards can only find the new one.
				Entities.Instance.DeleteEntitiesMarkedForDeletion();
				( loaded = Entities.Instance.Create( saved.Type, saved.Parent ) ).Name = saved.Name;
				loaded.Load( block );
				loaded.PostCreate( true );
				break;
			}
		case "print":
			{
				// A missing name is reported instead of throwing. With a member word, the dotted
				// path NAME.MEMBER is resolved by Find and printed through Show.
				object target = Find( w[ 1 ], false );
				if( target == null )
				{
					Console.WriteLine( w[ 1 ] + ": none (destroyed or closed)" );
					break;
				}
				if( w.Length > 2 )
					Console.WriteLine( w[ 1 ] + "." + w[ 2 ] + " = " + Show( Find( w[ 1 ] + "." + w[ 2 ] ) ) );
				else
					Console.WriteLine( Describe( target ) );
				break;
			}
		default:
			// This is thrown so Main prints it like any other error.
			throw new Exception( "unknown command '" + w[ 0 ] + "'" );
		}
	}

	// A library class; for an abstract one (a window, a handler the game program hands in) a plain subclass of it.
	static Type Plain( string name )
	{
		// First throws when no class has the name. Each abstract lookup defines a new dynamic
		// assembly, and CreateType can only finish when the class leaves no abstract member
		// unimplemented.
		Type type = game.GetTypes().First( t => t.Name == name );
		if( type.IsAbstract )
			type = AppDomain.CurrentDomain.DefineDynamicAssembly( new AssemblyName( "HostSubclasses" ), System.Reflection.Emit.AssemblyBuilderAccess.Run )
				.DefineDynamicModule( "HostSubclasses" ).DefineType( type.Name, TypeAttributes.Public, type ).CreateType();
		return type;
	}

	static void PostCreatePending()
	{
		// The list is copied and cleared before any PostCreate runs. A PostCreate can raise an
		// event whose "on" command calls Run again, and that must not meet the same entities or a
		// list being changed.
		List<Entity> list = new List<Entity>( pending );
		pending.Clear();
		foreach( Entity entity in list )
			entity.PostCreate( true );
	}

	/// <summary>
	/// A plain name is tried as a live or pending entity, then a "new" object, then an on-screen
	/// control by class name, then a game class. When nothing matches and required is false, null
	/// is returned instead of throwing.
	/// </summary>
	static object Find( string name, bool required = true )
	{
		// NAME.MEMBER.INDEX... reaches unnamed objects, e.g. magician.Spells.0
		string[] path = name.Split( '.' );
		if( path.Length > 1 )
		{
			object value = Find( path[ 0 ] );
			foreach( string part in path.Skip( 1 ) )
			{
				// Each later part is applied to the value so far: all digits index it as an IList,
				// any other part names a property or field. A null part-way makes the next step
				// throw.
				MemberInfo member = part.All( char.IsDigit ) ? null : Member( value as Type ?? value.GetType(), part );
				value = member == null ? ( (System.Collections.IList)value )[ int.Parse( part ) ] :
					member is PropertyInfo p ? p.GetValue( value ) : ( (FieldInfo)member ).GetValue( value );
			}
			return value;
		}
		// Pending entities are searched too, so set and attach can name an entity before its
		// PostCreate.
		Entity entity = Entities.Instance.GetByName( name ) ?? pending.FirstOrDefault( e => e.Name == name );
		if( entity != null )
			return entity;
		if( objects.ContainsKey( name ) )
			return objects[ name ];
		// Controls match by class name only, so with two windows of one class the first one wins.
		object control = Engine.UISystem.ScreenControlManager.Instance.Controls.FirstOrDefault( c => c.GetType().Name == name );
		if( control == null )
			control = game.GetTypes().FirstOrDefault( t => t.Name == name );
		if( control == null && required )
			throw new Exception( "no entity or window named '" + name + "'" );
		return control;
	}

	static MemberInfo Member( Type type, string name )
	{
		const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		// Walks the base types one by one, because reflection on a derived type does not return
		// private members declared in its bases. On each level a property is preferred to a field
		// of the same name.
		for( Type t = type; t != null; t = t.BaseType )
		{
			MemberInfo member = (MemberInfo)t.GetProperty( name, flags | BindingFlags.DeclaredOnly ) ?? t.GetField( name, flags | BindingFlags.DeclaredOnly );
			if( member != null )
				return member;
		}
		throw new Exception( type.Name + " has no member '" + name + "'" );
	}

	static void Call( object target, string name, string[] args )
	{
		// Takes methods with the name that accept at least as many parameters as there are words,
		// where every extra parameter is optional, and prefers the one with the fewest extras.
		// Given Foo(int) and Foo(int, bool b = false), one word picks Foo(int).
		MethodInfo method = ( target as Type ?? target.GetType() ).GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static )
			.Where( m => m.Name == name && m.GetParameters().Length >= args.Length &&
				m.GetParameters().Skip( args.Length ).All( p => p.IsOptional ) )
			.OrderBy( m => m.GetParameters().Length - args.Length ).FirstOrDefault();
		if( method == null )
			throw new Exception( target.GetType().Name + " has no method '" + name + "' taking " + args.Length + " arguments" );
		ParameterInfo[] ps = method.GetParameters();
		// Words are converted to the parameter types in order, and the missing ones take their
		// declared defaults.
		object[] values = ps.Select( ( p, i ) => i < args.Length ? Convert( args[ i ], p.ParameterType ) : p.DefaultValue ).ToArray();
		object result = method.Invoke( target, values );
		// Only non-void results are printed, as "= VALUE".
		if( method.ReturnType != typeof( void ) )
			Console.WriteLine( "= " + Show( result ) );
	}

	/// <summary>
	/// Text is tried as: the word null, a fitting "new" object, an entity type, an entity (through
	/// Find, which throws if the name is missing), an enum ignoring case, a static Parse(string),
	/// and last the type converter. For a float, "1.5" goes to float.Parse and gives 1.5.
	/// </summary>
	static object Convert( string text, Type type )
	{
		if( text == "null" )
			return null;
		// A "new" object is used only when it fits the target type; otherwise the same word is
		// converted as text.
		if( objects.ContainsKey( text ) && type.IsInstanceOfType( objects[ text ] ) )
			return objects[ text ];
		if( typeof( EntityType ).IsAssignableFrom( type ) )
			return EntityTypes.Instance.GetByName( text );
		if( typeof( Entity ).IsAssignableFrom( type ) )
			return Find( text );
		if( type.IsEnum )
			return Enum.Parse( type, text, true );
		MethodInfo parse = type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof( string ) }, null );
		if( parse != null && type != typeof( string ) )
			return parse.Invoke( null, new object[] { text } );
		return TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( text );
	}

	/// <summary>
	/// The handlers built by "on" call this. It prints the event's label and arguments, then runs
	/// the follow-up command through Run, so its exceptions reach the code that raised the event.
	/// </summary>
	static void Raised( string name, string[] command, object[] args )
	{
		Console.WriteLine( name + "( " + string.Join( ", ", args.Select( Show ) ) + " )" );
		if( command.Length > 0 )
			Run( command );
	}

	static string Show( object value )
	{
		// The host's own objects that only tell their class (e.g. handlers) by their names; an event by its handlers.
		if( value != null && objects.ContainsValue( value ) && value.ToString() == value.GetType().ToString() )
			return objects.First( o => o.Value == value ).Key;
		// A delegate is shown as the list of its handlers' targets; a static handler shows as
		// null.
		if( value is Delegate d )
			value = d.GetInvocationList().Select( h => h.Target );
		if( value is Entity e )
			return e.Name;
		// Strings are enumerable but are printed whole. Other collections are printed item by
		// item, e.g. "[a, b]".
		if( value is System.Collections.IEnumerable list && !( value is string ) )
			return "[" + string.Join( ", ", list.Cast<object>().Select( Show ) ) + "]";
		return value == null ? "null" : value.ToString();
	}

	static string Describe( object target )
	{
		// Anything that is not an entity is described by its class name alone.
		if( !( target is Entity ) )
			return target.GetType().Name;
		Entity entity = (Entity)target;
		string text = entity.Name + " (" + entity.GetType().Name + ")";
		if( entity is MapObject m )
			text += " position " + m.Position + " visible " + m.Visible;
		// An entity marked for deletion but not yet destroyed gets " deleted" added.
		return text + ( entity.IsSetDeleted ? " deleted" : "" );
	}
}
