/*
 * Gives a MonoBehaviour type a static accessor that finds the scene's instance on first use and
 * caches it.
 */
using UnityEngine;

namespace ElriNex
{
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			// A missing or destroyed instance repeats the scene search; if none is found, it logs
			// and returns null.
			if( instance == null )
			{
				instance = (T) FindObjectOfType( typeof(T) );
				if( instance == null ) 
				{
					SLog.e( "Singleton::Instance_get - An instance of " + typeof(T) + " is needed in the scene, but there is none." );
				}
			}
			return instance;
		}
	}

	public static bool Exists
	{
		get
		{
			if( instance != null ) return true;
			if( FindObjectOfType( typeof(T) ) != null ) return true;
			return false;
		}
	}
}
}
