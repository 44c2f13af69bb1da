/*
 * Pays the CASH_BONUS transient into the player's cash when a session ends without MissionFailed,
 * then may offer a rewarded video paying twice that amount.
 */
using UnityEngine;

public class SessionRewardManager : SingletonBehaviour<SessionRewardManager>
{
	void Start()
	{
		GameManager.sigSessionStarted += OnSessionStarted;
		GameManager.sigSessionFinished += OnSessionFinished;
	}

	void OnSessionStarted(SessionType session)
	{
		EnableBonusVideo(false);
	}
	
	void OnSessionFinished(SessionType session, SessionResult result)
	{
		if ( result == SessionResult.MissionFailed )
		{
			return;
		}

		int cashReward = Transient.GetInt("CASH_BONUS", 0);

		StatsManager.UpdateStat("STAT_CASH_REWARD", cashReward);

		GameManager.Instance.player.IncrementCash(cashReward, false);
		
		// Offered only with a positive bonus and an available ad; the offer is withdrawn at the
		// next session start or once the video pays out.
		bool bonusVideoAvailable = AdManager.Instance.IsRewardedVideoAvailable && cashReward > 0;

		if (bonusVideoAvailable)
		{
			int cashRewardDouble = cashReward * 2;
			Transient.SetInt("DOUBLE_CASH_REWARD", cashRewardDouble);
		}

		EnableBonusVideo(bonusVideoAvailable);
	}

	void EnableBonusVideo(bool enable)
	{
		Transient.SetBool("BONUS_VIDEO_AVAILABLE", enable);
	}

	public void PlayBonusVideo()
	{
		AdManager.Instance.PlayRewardedVideoWithCallback("AD_DOUBLE_CASH", (RewardedAd rewardedAd) =>
		{
			int cashBonus = Transient.GetInt("DOUBLE_CASH_REWARD", 0);
			GameManager.Instance.player.IncrementCash(cashBonus, true);
			EnableBonusVideo(false);
		});
	}
}
