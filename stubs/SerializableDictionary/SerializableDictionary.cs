// Stand-in for SerializableDictionary<TKey,TValue> (community snippet): a Dictionary that Unity's serializer saves as a list of keys and a list of values.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
	[SerializeField]
	private List<TKey> _keys = new List<TKey>();
	[SerializeField]
	private List<TValue> _values = new List<TValue>();

	public void OnBeforeSerialize()
	{
		_keys.Clear();
		_values.Clear();
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			_keys.Add(pair.Key);
			_values.Add(pair.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		Clear();
		if (_keys.Count != _values.Count)
		{
			throw new Exception(string.Format("SerializableDictionary: {0} keys and {1} values", _keys.Count, _values.Count));
		}
		for (int i = 0; i < _keys.Count; i++)
		{
			this[_keys[i]] = _values[i];
		}
	}
}
