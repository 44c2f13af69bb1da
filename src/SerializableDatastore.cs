/*
 * Stores string, float and int values by key in a dictionary Unity can serialize, with lookups
 * falling back to a parent store. Each element holds its value as an object, which Unity does not
 * serialize. So before serializing, the value is written into the hidden _string field, and after
 * loading it is parsed back according to the stored type.
 */
using UnityEngine;
using System.Globalization;

[System.Serializable]
public class DatastoreElementValue {
}

[System.Serializable]
public class DatastoreElement : ISerializationCallbackReceiver {

	[SerializeField]
	public DatastoreElementType type;
	[SerializeField]
	public object value;

	[SerializeField]
	[HideInInspector]
	private Object _object;
	[HideInInspector]
	[SerializeField]
	private string _string;

	/// <summary>
	/// String, Float and Int values are written to _string, numbers in the invariant culture.
	/// </summary>
	public void OnBeforeSerialize() {
		if (type == DatastoreElementType.String) {
			_string = (string)value;
		}
		else if (type == DatastoreElementType.Float) {
			// A null value is written as 0.
			float floatValue = 0;
			if (value != null) {
				floatValue = (float)value;
			}
			_string = floatValue.ToString(CultureInfo.InvariantCulture);
		}
		else if (type == DatastoreElementType.Int) {
			int intValue = 0;
			if (value != null) {
				intValue = (int)value;
			}
			_string = intValue.ToString(CultureInfo.InvariantCulture);
		}
	}

	public void OnAfterDeserialize() {
		if (type == DatastoreElementType.String) {
			value = _string;
		}
		else if (type == DatastoreElementType.Float) {
			float floatValue;
			// If parsing fails, value is left as it was.
			if (float.TryParse(_string, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) {
				value = floatValue;
			}
		}
		else if (type == DatastoreElementType.Int) {
			int intValue;
			if (int.TryParse(_string, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue)) {
				value = intValue;
			}
		}
	}
}

[System.Serializable]
public class SerializableDatastoreDictionary : SerializableDictionary<string, DatastoreElement> {}

[System.Serializable]
public class SerializableDatastore {
	
	[SerializeField]
	protected SerializableDatastore _parent;
	public SerializableDatastore Parent {
		get {
			return _parent;
		}
		set {
			_parent = value;
		}
	}

	[SerializeField]
	public SerializableDatastoreDictionary dictionary = new SerializableDatastoreDictionary();

	/// <summary>
	/// Only float, int and string are accepted. Any other type logs an error and stores nothing. An
	/// existing entry for the key is replaced.
	/// </summary>
	public void SetValue<T>(string key, T value) {
		DatastoreElement v = new DatastoreElement();
		if (typeof(T) == typeof(float)) {
			v.type = DatastoreElementType.Float;
		}
		else if (typeof(T) == typeof(int)) {
			v.type = DatastoreElementType.Int;
		}
		else if (typeof(T) == typeof(string)) {
			v.type = DatastoreElementType.String;
		}
		else {
			Debug.LogError("Cannot store '" + typeof(T).ToString() + "' objects in SerializableDatastore");
			return;
		}
		v.value = value;
		dictionary[key] = v;
	}

	public T GetValue<T>(string key) {
		DatastoreElement v;
		if (dictionary.TryGetValue(key, out v)) {
			// Unboxing throws if T is not the stored type.
			return (T)v.value;
		}
		else if (_parent != null) {
			// A key missing here is looked up through the parent chain. If it is missing
			// everywhere, the result is default(T).
			return _parent.GetValue<T>(key);
		}
		
		return default(T);
	}
}
