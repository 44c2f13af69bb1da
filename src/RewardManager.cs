/*
 * A singleton that loads reward definitions from a CSV asset, keeps running RewardInstance timers
 * in a pool and persists them through PrefsManager. Start restores saved timers and, only when
 * none were restored, starts every reward flagged ActivateOnStartup at the current time. When a
 * timer is collected, sigRewardCollected listeners are told, and the instance either moves on to
 * the follow-up reward or goes back to the pool. The active set is then saved again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RewardManager : SingletonBehaviour<RewardManager>
{
    #region INSPECTOR //*****************************************
	[SerializeField]
	private TextAsset _csvRewards;
    #endregion //*************************************************
	
	private Pool<RewardInstance> _instancePool;
	
	[SerializeField]
	private List<Reward> _rewards = new List<Reward>();
	
	public Action<Reward> sigRewardCollected;
	
	#region MONO BEHAVIOUR //************************************
	void Start()
	{		 
		_instancePool = new Pool<RewardInstance>();
		
		// pool specific logic
		_instancePool.ClearFunc = delegate(RewardInstance item) 
		{ 
			item.Clear(); 
		};
		
		// Definitions must be loaded first, since restoring saved timers looks rewards up by id.
		LoadRewards();
		LoadFromPrefs();
		
		if (_instancePool.Active.Count == 0)
		{
			for (int i = 0; i < _rewards.Count; ++i)
			{
				Reward reward = _rewards[i];
				if (reward.ActivateOnStartup)
				{
					StartRewardInstance(reward, DateTime.Now);
				}
			}
			
			if (_instancePool.Active.Count > 0)
			{
				SaveToPrefs();
			}
		}
	}
	#endregion //*********************************************
	
	#region METHODS //*******************************************
	private void LoadRewards()
	{
		if (_csvRewards == null)
			return;
		
		// Rows are appended after any rewards already in the serialized list; where ids are
		// duplicated, GetReward returns the first.
		List<Dictionary<string, string>> rewards = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(_csvRewards.text, rewards);	
		
		for (int i = 0; i < rewards.Count; ++i)
		{
			Reward reward = new Reward(rewards[i]);
			_rewards.Add(reward);
		}
	}

	private RewardInstance StartRewardInstance (Reward reward,DateTime time)
	{		
		RewardInstance instance = _instancePool.Take();
		instance.SetReward(reward);
		instance.SetStartTime(time);		
		// This gives exactly one subscription per taken instance, since the pool's clear step
		// dropped the previous ones.
		instance.sigCollected += OnRewardInstanceCollected;
		return instance;
	}
	
	public void Log()
	{
		Debug.Log("Active Timed Rewards (" + _instancePool.Active.Count + " items):");
		for (int i = 0; i < _instancePool.Active.Count; ++i)
		{
			RewardInstance instance = _instancePool.Active[i];
			Debug.Log("\tid=" + instance.Reward.Id);
			Debug.Log("\tstartTime=" + instance.StartTime);
		}
	}
	
	public void LoadFromPrefs()
	{
		// The layout is REWARD_COUNT, then REWARD_1_ID, REWARD_1_START and so on, numbered from 1.
		// An entry is skipped when its id is empty or unknown, or when its start time does not
		// parse.
		int count = PrefsManager.GetSecuredInt("REWARD_COUNT", 0);
		for (int i = 0; i < count; ++i)
		{
			string prefix = "REWARD_" + (i + 1) + "_";
			string id = PrefsManager.GetString(prefix + "ID", string.Empty);
			string start = PrefsManager.GetString(prefix + "START", string.Empty);
			
			if (!string.IsNullOrEmpty(id))
			{
				Reward reward = GetReward(id);
				DateTime startTime;
				if (reward != null &&
					DateTime.TryParse(start, out startTime))
				{					
					StartRewardInstance(reward, startTime);
				}
			}	
		}
	}

	public void SaveToPrefs()
	{
		// Keys beyond the new count are left in place but are ignored, because loading reads only
		// up to REWARD_COUNT.
		PrefsManager.SetSecuredInt("REWARD_COUNT", _instancePool.Active.Count);			
		for (int i = 0; i < _instancePool.Active.Count; ++i)
		{
			RewardInstance instance = _instancePool.Active[i];
			string prefix = "REWARD_" + (i + 1) + "_";
			PrefsManager.SetString(prefix + "ID", instance.Reward.Id);
			PrefsManager.SetString(prefix + "START", instance.StartTime.ToString());
		}
	}

	public Reward GetReward (string id)
	{
		for (int i = 0; i < _rewards.Count; ++i)
		{
			if (_rewards[i].Id == id)
			{
				return _rewards[i];
			}
		}
		Debug.LogError("Unabel to find reward with id=" + id);
		return null;
	}
	
	public RewardInstance GetRewardInstance (string id)
	{
		for (int i = 0; i < _instancePool.Active.Count; ++i)
		{
			if (_instancePool.Active[i].Reward.Id == id)
			{
				return _instancePool.Active[i];
			}
		}
		return null;
	}
	#endregion //************************************************
	
	#region CALLBACKS //*****************************************
	/// <summary>
	/// With a follow-up reward the same instance is reused and restarted now; otherwise, or when
	/// the follow-up id is not in the table, it is returned to the pool.
	/// </summary>
	private void OnRewardInstanceCollected(RewardInstance rewardInstance)
	{
        Debug.Log("RewardManager COLLECTED "+rewardInstance.Reward.Id);
		Reward reward = rewardInstance.Reward;		
		if (sigRewardCollected != null)
		{				
			sigRewardCollected(reward);
		}
		
		// An empty NextReward ends the chain without calling GetReward, so no error is logged for
		// it.
		Reward nextReward = string.IsNullOrEmpty(reward.NextReward) ? null : GetReward(reward.NextReward);
		if (nextReward != null)
		{
			rewardInstance.SetReward(nextReward);
			rewardInstance.Start();
		}
		else
		{
			rewardInstance.OnDestroy();
			_instancePool.Return(rewardInstance);
		}									
		
		// Saves both outcomes: the new start time of a chained reward, or the removal of a
		// finished one.
		SaveToPrefs();
	}
	#endregion //************************************************
}	
