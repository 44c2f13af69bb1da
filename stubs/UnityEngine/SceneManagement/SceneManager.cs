// Stand-in for UnityEngine.SceneManagement.SceneManager and UnityEngine.AsyncOperation (engine): a scene is built by the builder the project's scene code registered under its name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
		public float progress => isDone ? 1f : 0f;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	public static class SceneManager
	{
		// Registrations are the project's scene table, so an engine reset keeps them.
		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();

		// Stand-in only: the scene code names each scene and the code that builds it.
		public static void RegisterScene(string name, Action build)
		{
			s_builders[name] = build;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Build(sceneName, mode);
		}

		// The scene is built during the next frame, after Update; isDone turns true then.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!s_builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			s_pending.Add((sceneName, mode, op));
			return op;
		}

		static bool Build(string sceneName, LoadSceneMode mode)
		{
			if (!s_builders.TryGetValue(sceneName, out var build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			if (mode == LoadSceneMode.Single)
				Engine.DestroyAllObjects();
			build();
			return true;
		}

		internal static void StepLoads()
		{
			if (s_pending.Count == 0)
				return;
			var pending = s_pending.ToArray();
			s_pending.Clear();
			foreach (var (name, mode, op) in pending)
			{
				Build(name, mode);
				op.isDone = true;
			}
		}

		internal static void ResetStatics()
		{
			s_pending.Clear();
		}
	}
}
