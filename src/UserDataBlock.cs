/*
 * Attaches typed items to the UserData of an entity, a control, or the screen root by keeping a
 * dictionary in UserData that maps each item's runtime type to a one-element array. Each runtime
 * type holds at most one item, and setting another item of that type overwrites it. Single-item
 * Get and Remove look up the exact type T, while the collection Get scans every entry and returns
 * those assignable to T.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Engine.EntitySystem;
using Engine.UISystem;

namespace GameEntities
{
	/// <summary>
	/// Class for use the Entity/EControl/ScreenControlManager.UserData property.
	/// </summary>
	public static class UserDataBlock
	{
		public static void Set( Entity entity, object item )
		{
			entity.UserData = Set( entity.UserData, item );
		}

		public static void Set( EControl eControl, object item )
		{
			eControl.UserData = Set( eControl.UserData, item );
		}

		public static void Set( object item )
		{
			EControl root = ScreenControlManager.Instance;
			root.UserData = Set( root.UserData, item );
		}

		/// <summary>
		/// A UserData value that is not such a dictionary, null included, is replaced and its old
		/// value dropped. A null item throws at GetType.
		/// </summary>
		static object Set( object userData, object item )
		{
			if( !( userData is Dictionary<Type, object[]> ) )
			{
				userData = new Dictionary<Type, object[]>();
				( (Dictionary<Type, object[]>)userData ).Add( item.GetType(), new object[] { item } );
				return userData;
			}

			// get an old array of items
			object[] items;
			if( !( (Dictionary<Type, object[]>)userData ).TryGetValue( item.GetType(), out items ) )
			{
				// add to empty
				( (Dictionary<Type, object[]>)userData ).Add( item.GetType(), new object[] { item } );
				return userData;
			}
			else
				// replace the existent instance of item
				items[ 0 ] = item;

			return userData;
		}

		public static bool Get<T>( Entity entity, out T item )
		{
			return Get<T>( entity.UserData, out item );
		}

		public static bool Get<T>( EControl eControl, out T item )
		{
			return Get<T>( eControl.UserData, out item );
		}

		public static bool Get<T>( out T item )
		{
			return Get<T>( ScreenControlManager.Instance.UserData, out item );
		}

		/// <summary>
		/// The lookup key is exactly typeof(T), so an item stored as a subclass is not found when
		/// asking for its base type; use the collection overload for that.
		/// </summary>
		static bool Get<T>( object userData, out T item )
		{
			item = default( T );
			bool result = false;

			if( userData is Dictionary<Type, object[] > )
			{
				object[] items;
				result = ( (Dictionary<Type, object[]>)userData ).TryGetValue( typeof( T ), out items );
				if( result )
				{
					// The cast always succeeds, because the entry was keyed by the item's own
					// runtime type.
					item = (T)items[ 0 ];
				}
			}

			return result;
		}

		public static bool Get<T>( Entity entity, out ReadOnlyCollection<T> results )
		{
			return Get<T>( entity.UserData, out results );
		}

		public static bool Get<T>( EControl eControl, out ReadOnlyCollection<T> results )
		{
			return Get<T>( eControl.UserData, out results );
		}

		public static bool Get<T>( out ReadOnlyCollection<T> results )
		{
			return Get<T>( ScreenControlManager.Instance.UserData, out results );
		}

		/// <summary>
		/// Unlike the exact lookup, `is T` also matches subclasses and interfaces, so several
		/// entries can be returned. When nothing matches, results is null rather than empty.
		/// </summary>
		static bool Get<T>( object userData, out ReadOnlyCollection<T> results )
		{
			List<T> resultsBuffer = new List<T>();

			if( userData is Dictionary<Type, object[]> )
				foreach( var item in (Dictionary<Type, object[]>)userData )
				{
					//find instance by T type
					if( item.Value[ 0 ] is T )
						resultsBuffer.Add( (T)item.Value[ 0 ] );
				}

			if( resultsBuffer.Count > 0 )
			{
				results = new ReadOnlyCollection<T>( resultsBuffer );
				return true;
			}

			results = null;
			return false;
		}
	}

	public static class UserDataBlock<T>
	{
		public static bool Remove( Entity entity )
		{
			return Remove( entity.UserData );
		}

		public static bool Remove( EControl eControl )
		{
			return Remove( eControl.UserData );
		}

		public static bool Remove()
		{
			return Remove( ScreenControlManager.Instance.UserData );
		}

		/// <summary>
		/// Returns false when UserData is not a dictionary or has no entry keyed exactly by T.
		/// </summary>
		static bool Remove( object userData )
		{
			return userData is Dictionary<Type, object[]> && ( (Dictionary<Type, object[]>)userData ).Remove( typeof( T ) );
		}
	}
}
