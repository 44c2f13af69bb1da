// Stand-in for UnityEngine.Resources: there are no packed resources; Load finds only what was registered.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>();

		public static void Register(string path, Object obj) { _registered[path] = obj; }

		public static T Load<T>(string path) where T : Object
		{
			Object obj;
			return _registered.TryGetValue(path, out obj) ? obj as T : null;
		}

		internal static void Reset() { _registered.Clear(); }
	}
}
