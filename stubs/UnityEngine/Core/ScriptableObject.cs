// Stand-in for UnityEngine.ScriptableObject: a data object made in code (CreateInstance) with the serializer's field filling.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.FillSerializedFields(so);
			Engine.CallMessage(so, "Awake");
			Engine.CallMessage(so, "OnEnable");
			return so;
		}
	}
}
