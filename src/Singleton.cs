/*
 * Lazily creates one shared instance of T with new() on first access, unless SetSingleton supplied
 * one.
 */
using UnityEngine;

public class Singleton<T> where T : new()
{
	protected static T _instance;

	public static void SetSingleton(T instance)
	{
		_instance = instance;
	}
	
    public static T Instance
    {
        get
        {
			if (_instance == null)
            {
				_instance = new T();
            }

            return _instance;
        }
    }
}
