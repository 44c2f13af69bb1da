/*
 * The first awakened component becomes the shared instance, and any later one deactivates its own
 * game object; OnScriptReload reassigns the instance to this component.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour, IScriptReloadListener where T : MonoBehaviour
{
	protected static T _instance;
	public static T Instance
	{
		get
		{
			return _instance;
		}
	}
	
	protected virtual void Awake()
	{
		if (_instance != null)
		{
			gameObject.SetActive(false);
			return;
		}
		
		_instance = this as T;
	}
	
	public virtual void OnScriptReload()
	{
		_instance = this as T;
	}
}
