/*
 * Wraps the Supersonic rewarded-video agent: OnEnable hooks its events, Start initialises it for
 * the current platform and loads rewarded-ad rows from a CSV, and PlayRewardedVideoWithCallback
 * shows a video while holding a "VideoAd" system pause. A reward event maps its placement name to
 * a loaded RewardedAd and passes it to sigRewardedAdComplete, then to any one-shot callbacks.
 * Availability is mirrored into the Transient bool "REWARDED_VIDEO_AVAILABLE".
 */
using UnityEngine;
using System.Collections.Generic;

// --------------------------------------------------------------------------
// DEPENDANCIES:
// - Unity Singleton Base Behaviour
// - Hyper Casual Prefs Manager V2
// - Unity Pause Manager
// --------------------------------------------------------------------------
public class AdManager : SingletonBehaviour<AdManager> {
	/// <summary>
	/// App keys for each platform; Start passes whichever matches Application.platform, and an
	/// empty string on any other platform.
	/// </summary>
	public string appId_iOS;
	public string appId_Android;

    /// <summary>
    /// CSV asset with one row per rewarded ad; each row is handed to the RewardedAd constructor,
    /// and a null asset leaves the list empty.
    /// </summary>
    public  TextAsset cvsRewardedAds;

	public System.Action<RewardedAd> sigRewardedAdComplete;
    public System.Action<bool> sigRewardedAdAvailablityChanged;

	/// <summary>
	/// One-shot callbacks from PlayRewardedVideoWithCallback; they are invoked on the next matched
	/// reward and then cleared, unlike sigRewardedAdComplete, which stays subscribed.
	/// </summary>
	private System.Action<RewardedAd> _sigRewardedAdCompleteTransient;
    [SerializeField]
    private List<RewardedAd> _rewardedAds = new List<RewardedAd>();
	// Use this for initialization
	private void OnEnable () {
		SupersonicEvents.onRewardedVideoInitSuccessEvent += OnRewardedVideoInitSuccess;
		SupersonicEvents.onRewardedVideoInitFailEvent += OnRewardedVideoInitFail;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += OnSupersonicRewardedAdCompleted;
		SupersonicEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
		SupersonicEvents.onRewardedVideoShowFailEvent += OnRewardedVideoShowFail;
        SupersonicEvents.onVideoAvailabilityChangedEvent += OnVideoAvailabilityChangedEvent;
	}

	void Start() {
		Supersonic.Agent.start();
		if (Debug.isDebugBuild) {
			Supersonic.Agent.validateIntegration();
		}

		string appId = string.Empty;
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			appId = appId_iOS;
		}
		else if(Application.platform == RuntimePlatform.Android) {
			appId = appId_Android;
		}
		
		Supersonic.Agent.initRewardedVideo(appId, SystemInfo.deviceUniqueIdentifier);

		bool isAvailable = Supersonic.Agent.isRewardedVideoAvailable();
		Debug.Log("isRewardedVideoAvailable=" + isAvailable);

        // Publishes availability for other systems to read; in the editor this is always true.
        Transient.SetBool("REWARDED_VIDEO_AVAILABLE", IsRewardedVideoAvailable);
		LoadRewardedAds();
	}
    private void LoadRewardedAds () {
        if(cvsRewardedAds == null) {
            return;
        }
		List<Dictionary<string,string> > rows = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(cvsRewardedAds.text, rows);
		
        for(int i=0;i<rows.Count;i++) {
            RewardedAd rewardedAd = new RewardedAd(rows[i]);
			_rewardedAds.Add(rewardedAd);
        }
    }

    public RewardedAd GetRewardedAd(string id) {
        for (int i=0;i<_rewardedAds.Count;++i) {
            if(_rewardedAds[i].Id == id) {
                return _rewardedAds[i];
            }
        }
        Debug.LogError("No rewarded ad with id=" +id);
        return null;
    }

	private void OnApplicationPause( bool isPaused ) {
		if (isPaused) {
			Supersonic.Agent.onPause();
		}
		else {
			Supersonic.Agent.onResume();
		}   
	}

	public bool IsRewardedVideoAvailable {
		get {
            if(Application.isEditor) {
                return true;
            }
			bool isAvailable = false;
			
			isAvailable = Supersonic.Agent.isRewardedVideoAvailable();
			Debug.Log("isRewardedVideoAvailable=" + isAvailable);
			return isAvailable;
		}
	}

	//Invoked when initialization of RewardedVideo has succedded.
	private void OnRewardedVideoInitSuccess() {
		Debug.Log("AdManager.OnRewardedVideoInitSuccess");
        // Both init outcomes re-publish availability through the change handler, which queries the
        // agent again rather than trusting a passed value.
        OnVideoAvailabilityChangedEvent(IsRewardedVideoAvailable);
	}

	//Invoked when the initialization process has failed.
	private void OnRewardedVideoInitFail(SupersonicError error){
		Debug.Log("AdManager.OnRewardedVideoInitFail error " + error.getCode() +error.getDescription());
        OnVideoAvailabilityChangedEvent(IsRewardedVideoAvailable);
	}

	private void OnVideoAvailabilityChangedEvent(bool isAvailable) {
		Debug.Log("AdManager.OnVideoAvailabilityChangedEvent isAvailable=" + isAvailable);
		// The isAvailable argument is only logged; the stored value is re-read from
		// IsRewardedVideoAvailable.
		Transient.SetBool("REWARDED_VIDEO_AVAILABLE", IsRewardedVideoAvailable);
	}

	//Invoked when the video closes, with or without a reward.
	private void OnRewardedVideoAdClosed() {
		Debug.Log("AdManager.OnRewardedVideoAdClosed");
		PauseManager.Instance.AddSystemPause("VideoAd", false);
	}

	//Invoked when the video fails to show.
	private void OnRewardedVideoShowFail(SupersonicError error) {
		Debug.Log("AdManager.OnRewardedVideoShowFail error " + error.getCode() + error.getDescription());
		PauseManager.Instance.AddSystemPause("VideoAd", false);
	}

	private void OnSupersonicRewardedAdCompleted(SupersonicPlacement placement) {
        // The placement name serves as the rewarded-ad id, so CSV ids have to match the placement
        // names for GetRewardedAd to find them.
        string rewardedAdId = placement.getPlacementName();
		OnRewardedVideoAdCompleted(rewardedAdId);
	}

	// --------------------------------------------------------------------------
	// public methods
	// --------------------------------------------------------------------------
	public void PlayRewardedVideo(string rewardedAdId) {
		PlayRewardedVideoWithCallback(rewardedAdId, null);
	}

	public bool PlayRewardedVideoWithCallback(string rewardedAdId, System.Action<RewardedAd>callback) {
        Debug.Log("AdManager.PlayRewardedVideo rewardedAdId=" + rewardedAdId);
		// When no video is ready the callback still fires, with null, so callers learn of the
		// failure; nothing is paused and false is returned.
		if(IsRewardedVideoAvailable == false) {
			if(callback != null) {
				callback(null);
			}
	        return false;
		}

		if(callback != null) {
			// Delegates are combined, so callbacks from repeated calls made before a reward all
			// fire on that single reward.
			_sigRewardedAdCompleteTransient += callback;
		}

		// This pause reason is cleared when the video closes or fails to show, and by the reward
		// callback.
		PauseManager.Instance.AddSystemPause("VideoAd", true);
		Supersonic.Agent.showRewardedVideo(rewardedAdId);

		return true;
	}

	private void OnRewardedVideoAdCompleted (string rewardedAdId) {
        Debug.Log("AdManager:OnRewardedVideoAdCompleted rewardedAdId=" + rewardedAdId);
		// The reward event clears the pause too; removing an absent reason does nothing in
		// AddSystemPause, so the later close event changes no state.
		PauseManager.Instance.AddSystemPause("VideoAd", false);
        RewardedAd rewardedAd = GetRewardedAd(rewardedAdId);
        if(rewardedAd!=null) {
            if(sigRewardedAdComplete != null) {
                sigRewardedAdComplete(rewardedAd);
            }

			// Persistent listeners run before the one-shot ones, and the one-shot list is cleared
			// only when the id matches a loaded ad.
			if(_sigRewardedAdCompleteTransient != null) {
				_sigRewardedAdCompleteTransient(rewardedAd);
				_sigRewardedAdCompleteTransient = null;
			}
        }
	}
}
