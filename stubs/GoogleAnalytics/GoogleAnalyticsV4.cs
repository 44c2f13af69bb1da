// Stand-in for GoogleAnalyticsV4 (Google Analytics v4 Unity plugin): the scene's tracker; it accepts events and sessions and sends nothing.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public string bundleVersion;

	public void LogEvent(EventHitBuilder builder)
	{
	}

	public void StartSession()
	{
	}

	public void StopSession()
	{
	}
}
