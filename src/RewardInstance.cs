/*
 * A timer that pairs a Reward with a start time: remaining seconds are counted from StartTime
 * against the reward's duration, and Collect fires sigCollected only once that count reaches zero.
 * The setters raise their change signals only when the value really changes, and Clear drops every
 * subscriber so the pooled instance can be reused.
 */
using UnityEngine;
using System;

[Serializable]
public class RewardInstance
{	
	private Reward _reward;		
	private DateTime _startTime;
	
	#region CALLBACKS //*************************************
    public Action<RewardInstance> sigCollected;
    public Action<RewardInstance> sigRewardChanged;
	public Action<RewardInstance> sigStartTimeChanged;
	public Action<RewardInstance> sigDestroyed;
	#endregion //********************************************
	
	#region PROPERTIES //************************************
	public Reward Reward
	{
		get { return _reward; }
		set { SetReward(value); }
	}
	
	public DateTime StartTime
	{
		get { return _startTime;  }
		set { SetStartTime(value); }
	}
	
	public bool IsReady 
	{
		get {
			return GetSecondsRemaining() == 0;
		}
	}
	#endregion //*********************************************
	
	#region METHODS //********************************************
	/// <summary>
	/// Dropping all subscribers lets the pooled instance be reused without old handlers firing;
	/// the reward is dropped without a signal, so no bound row is asked to show a null reward.
	/// </summary>
	public void Clear()
	{
		_reward = null;
		
        sigCollected = null;
        sigRewardChanged = null;
		sigStartTimeChanged = null;
		sigDestroyed = null;
	}	
	
	public void OnDestroy()
	{
		if (sigDestroyed != null)
		{
			sigDestroyed(this);
		}
	}
	
	public void SetReward(Reward reward)
	{
		// A reference comparison, so setting the same Reward object again raises no signal.
		if (_reward == reward)
		{
			return;
		}
				
		_reward = reward;
		if (sigRewardChanged != null)
		{
			sigRewardChanged(this);
		}							
	}
	
	public void SetStartTime(DateTime startTime)
	{
		if (_startTime == startTime)
		{
			return;
		}
				
		_startTime = startTime;
		if (sigStartTimeChanged != null)
		{
			sigStartTimeChanged(this);
		}		
	}
	
	public void Start ()
	{
		SetStartTime(DateTime.Now);
	}
	
	/// <summary>
	/// Needs a reward to be set. For example, a 5400-second reward started 600 s ago returns 4800;
	/// elapsed time is truncated to whole seconds and the result is clamped at 0.
	/// </summary>
	public int GetSecondsRemaining()
	{
		int timeLeft = _reward.TotalDurationSeconds - (int)(DateTime.Now - _startTime).TotalSeconds;		
		timeLeft = Mathf.Max(0, timeLeft);
		return timeLeft;
	}
	
	public void Update()
	{
		if (_reward == null)
		{
			return;
		}
		
		// Once now is past start plus the duration, the truncated elapsed seconds reach the total,
		// so the IsReady check inside Collect passes.
		TimeSpan duration = new TimeSpan(_reward.DurationHours, _reward.DurationMinutes, 0);
		DateTime expireTime = _startTime + duration;
		if (expireTime < DateTime.Now)
		{
			Collect();
		}
	}
	
	public void Collect ()
	{
        Debug.Log ("REWARDINSTANE COLLECT "+_reward.Id);
		Debug.Log (" IsReady "+IsReady);
		// Collect can be called early; it does nothing until the timer has run out.
		if (!IsReady)
		{
			return;
		}
		if (sigCollected != null)
		{			
			sigCollected(this);			
		}	
	}	
	
	public void SaveToPrefs(string prefix)
	{
	}
	
	public void LoadFromPrefs(string prefix)
	{		
	}	
	#endregion //*************************************************
}
