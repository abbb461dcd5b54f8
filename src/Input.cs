using System.Collections.Generic;
using System.Reflection;
using Engine.UISystem;

namespace GameEntities
{
	/// <summary>
	/// Passes the keys a window gets on to its listeners: a key bound to an action in the settings'
	/// InputBindings calls the listener's [Input] method named after the action, with the action's value.
	/// </summary>
	public static class Input
	{
		class Listener
		{
			public object Target;
			public EControl Window;
		}

		static readonly List<Listener> listeners = new List<Listener>();

		public static void AddListener( object listener, Unit unit, EControl window )
		{
			listeners.Add( new Listener { Target = listener, Window = window } );
		}

		public static void RemoveListener( object listener )
		{
			listeners.RemoveAll( l => l.Target == listener );
		}

		/// <summary>
		/// The latest listener of the window is asked first; the first method returning true handles the key.
		/// </summary>
		public static bool DoKeyDown( EControl window, KeyEvent e )
		{
			if( GameMap.Settings == null || GameMap.Settings.InputBindings == null )
				return false;
			foreach( CollectionEditorType.ActionCollectionItem action in GameMap.Settings.InputBindings.Actions )
			{
				if( action.Key != e.Key )
					continue;
				Listener[] list = listeners.FindAll( l => l.Window == window ).ToArray();
				for( int i = list.Length - 1; i >= 0; i-- )
				{
					MethodInfo method = list[ i ].Target.GetType().GetMethod( action.Name, new[] { typeof( string ) } );
					if( method != null && method.IsDefined( typeof( InputAttribute ), true ) &&
						(bool)method.Invoke( list[ i ].Target, new object[] { action.Value } ) )
						return true;
				}
			}
			return false;
		}
	}
}
