// Stand-in for the UnityEngine.Profiling namespace: SFXManager imports it and uses none of it.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}
