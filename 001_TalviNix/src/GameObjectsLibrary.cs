/*
 * Keeps a static name-to-prefab lookup shared by every GameObjectsLibrary instance and by callers
 * of its static methods. Each instance adds its PrefabsList in Awake, survives scene loads, and
 * removes the list in OnDestroy. GetObject then resolves a name against all lists still
 * registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectsLibrary : MonoBehaviour
{
	public PrefabsList prefabs;
	private static List< PrefabsList > _libraries;
	private static Dictionary< string, GameObject > _objectCache;

	private void Awake()
	{
		DontDestroyOnLoad( this.gameObject ); // stay alive always.
		AddLibrary( prefabs );				  // connect.
	}

	private void OnDestroy()
	{
		RemoveLibrary( prefabs ); // disconnect.
	}

	public static void Clear()
	{
		if ( _libraries != null )
			_libraries.Clear();

		if ( _objectCache != null )
			_objectCache.Clear();
	}

	public static void AddLibrary( PrefabsList library )
	{
		if ( _libraries == null )
			_libraries = new List< PrefabsList >();

		if ( !_libraries.Contains( library ) )
			_libraries.Add( library );

		if ( _objectCache == null )
			_objectCache = new Dictionary< string, GameObject >();

		// Entries are keyed by prefab name, so on a clash the list added later overwrites earlier
		// entries; empty slots are skipped.
		for ( int i = 0; i < library.prefabs.Length; i++ )
		{
			GameObject obj = library.prefabs[ i ];
			if ( obj )
				_objectCache[ obj.name ] = obj;
		}
	}

	public static void RemoveLibrary( PrefabsList library )
	{
		if ( _libraries != null )
			_libraries.Remove( library );

		for ( int i = 0; i < library.prefabs.Length; i++ )
		{
			GameObject obj = library.prefabs[ i ];
			if ( obj )
			{
				if ( _objectCache.ContainsKey( obj.name ) )
					_objectCache.Remove( obj.name );
			}
		}

		// Another library may still provide a removed name.
		if ( _libraries != null )
			foreach ( PrefabsList lib in _libraries )
				AddLibrary( lib );
	}

	public static GameObject GetObject( string name )
	{
		if ( _objectCache == null )
			return null;

		GameObject obj = null;
		_objectCache.TryGetValue( name, out obj );

		// Unity's overloaded == also treats a destroyed object as null, so a destroyed entry is
		// returned as a real null.
		if ( obj == null )
			return null;
		else
			return obj;
	}

}
