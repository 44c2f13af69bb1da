// Stand-in for Supersonic (Supersonic ad SDK, Supersonic.Agent): a rewarded video is available once initRewardedVideo has been called; showing it rewards its placement on the next frame and closes, unless the player closes it first.
using UnityEngine;

public class Supersonic
{
	private static readonly Supersonic _agent = new Supersonic();

	private bool _rewardedVideoInitialised;

	public static Supersonic Agent
	{
		get { return _agent; }
	}

	public void start()
	{
	}

	public void validateIntegration()
	{
		Debug.Log("Supersonic stand-in: integration has nothing to validate");
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		_rewardedVideoInitialised = true;
		SupersonicEvents.RaiseRewardedVideoInitSuccess();
		SupersonicEvents.RaiseVideoAvailabilityChanged(true);
	}

	public bool isRewardedVideoAvailable()
	{
		return _rewardedVideoInitialised;
	}

	public void showRewardedVideo(string placementName)
	{
		if (!_rewardedVideoInitialised)
		{
			SupersonicEvents.RaiseRewardedVideoShowFail(new SupersonicError(509, "Show Fail - No ads to show"));
			return;
		}
		GameObject go = new GameObject("SupersonicRewardedVideo");
		go.hideFlags = HideFlags.HideAndDontSave;
		go.AddComponent<SupersonicRewardedVideo>().placementName = placementName;
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}
}

// The video "plays" for one frame, then rewards its placement, closes and goes away; one the player
// closes early (closedEarly) closes without a reward.
public class SupersonicRewardedVideo : MonoBehaviour
{
	public string placementName;
	public bool closedEarly;

	private void Update()
	{
		Destroy(gameObject);
		if (!closedEarly)
		{
			SupersonicEvents.RaiseRewardedVideoAdRewarded(new SupersonicPlacement(placementName));
		}
		SupersonicEvents.RaiseRewardedVideoAdClosed();
	}
}
