// Stand-in for UnityEngine.Time: advanced by Engine.Frame from the host's frame time.
namespace UnityEngine
{
	public static class Time
	{
		static float _timeScale = 1f;

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value < 0f ? 0f : value; }
		}

		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static bool inFixedTimeStep { get; internal set; }

		internal static void Reset()
		{
			_timeScale = 1f;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			fixedDeltaTime = 0.02f;
			time = 0f;
			unscaledTime = 0f;
			fixedTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			inFixedTimeStep = false;
		}
	}
}
