/*
 * Holds static values keyed by string in separate tables for strings, booleans, floats and ints,
 * with one change callback chain per id shared by all four tables. Each setter stores the value
 * and invokes that id's callbacks only when the key was missing or the value differs, so setting
 * the same value twice notifies once. Getters return the caller's default for a missing key.
 */
using System.Collections.Generic;

public class Transient
{
	private static Dictionary<string, System.Action<string>> _changedCallbacks = new Dictionary<string, System.Action<string>>();
	private static Dictionary<string, string> _strings = new Dictionary<string, string>();
	private static Dictionary<string, bool> _booleans = new Dictionary<string, bool>();
	private static Dictionary<string, float> _floats = new Dictionary<string, float>();
	private static Dictionary<string, int> _ints = new Dictionary<string, int>();
	
	public static void AddChangedSignal(string id, System.Action<string> callback)
	{
		// The entry is created with null first so that += can combine the callback onto it.
		if(!_changedCallbacks.ContainsKey(id))
		{
			_changedCallbacks.Add(id, null);
		}
		_changedCallbacks[id] += callback;
	}
	
	public static void RemoveChangedSignal(string id, System.Action<string> callback)
	{
		// The dictionary indexer throws KeyNotFoundException for an id that was never added, so
		// AddChangedSignal must come first.
		_changedCallbacks[id] -= callback;
	}
	
	public static bool ContainsString(string id)
	{
		return _strings.ContainsKey (id);
	}
	
	public static void SetString(string id, string value)
	{
		// A string and a number with the same id live in different tables but fire the same
		// callbacks.
		if (_strings.ContainsKey (id) == false || _strings[id] != value) 
		{
			_strings[id] = value;
			if(_changedCallbacks.ContainsKey(id) && _changedCallbacks[id] != null)
			{
				_changedCallbacks[id] (id);
			}
		}
	}
	
	public static string GetString(string id, string defaultValue = "")
	{
		if (_strings.ContainsKey (id)) 
		{
			return _strings [id];
		} 
		else 
		{
			return defaultValue;
		}
	}
	
	public static bool ContainsBool(string id)
	{
		return _booleans.ContainsKey (id);
	}
	
	public static void SetBool(string id, bool value)
	{
		if(_booleans.ContainsKey(id) == false || _booleans[id] != value)
		{
			_booleans[id] = value;
			if(_changedCallbacks.ContainsKey(id) && _changedCallbacks[id] != null)
			{
				_changedCallbacks[id](id);
			}
		}
	}
	
	public static bool GetBool(string id, bool defaultValue = false)
	{
		if (_booleans.ContainsKey (id)) 
		{
			return _booleans [id];
		} 
		else 
		{
			return defaultValue;
		}
	}
	
	public static bool ContainsFloat(string id)
	{
		return _floats.ContainsKey (id);
	}
	
	public static void SetFloat(string id, float value)
	{
		// Floats compare exactly, so any differing value notifies, however small the difference.
		if(_floats.ContainsKey(id) == false || _floats[id] != value)
		{
			_floats[id] = value;
			if(_changedCallbacks.ContainsKey(id) && _changedCallbacks[id] != null)
			{
				_changedCallbacks[id](id);
			}
		}
	}
	
	public static float GetFloat(string id, float defaultValue = 0)
	{
		if (_floats.ContainsKey (id)) 
		{
			return _floats [id];
		} 
		else 
		{
			return defaultValue;
		}
	}
	
	public static bool ContainsInt(string id)
	{
		return _ints.ContainsKey (id);
	}
	
	public static void SetInt(string id, int value)
	{
		if(_ints.ContainsKey(id) == false || _ints[id] != value)
		{
			_ints[id] = value;
			if(_changedCallbacks.ContainsKey(id) && _changedCallbacks[id] != null)
			{
				_changedCallbacks[id](id);
			}
		}
	}
	
	public static int GetInt(string id, int defaultValue = 0)
	{
		if (_ints.ContainsKey (id)) 
		{
			return _ints [id];
		} 
		else 
		{
			return defaultValue;
		}
	}
}
