/*
 * Shows or hides its own GameObject by comparing a stat's value with target under the chosen
 * criteria. It re-evaluates on every sigOnChanged of the stat instance looked up from the stat id.
 */
using UnityEngine;

public class StatVisibility : MonoBehaviour 
{
	public enum Criteria 
	{
		ShowWhenLT,
		ShowWhenLTEq,
		ShowWhenEq,
		ShowWhenGTEq,
		ShowWhenGT
	}
	
	public string stat;
	private string _stat;
	public float target;
	public Criteria criteria;
	private StatInstance _statInstance;
	
	#region MONO BEHAVIOUR //****************************
	void Awake()
	{		
		// Binds in Awake, so visibility is set before the first frame.
		Update();
	}
		
	void Update()
	{
		// when the stat field has changed, look up the corresponding stat instance
		// and subscribe to changes
		if (_stat != stat)
		{
			if (_statInstance != null)
			{
				_statInstance.sigOnChanged -= OnStatChanged;
			}
			
			// Recorded before the lookup, so a missing stat logs once per id change.
			_stat = stat;
			_statInstance = StatsManager.Instance.GetStatInstanceById(stat);
			if (_statInstance != null)
			{
				_statInstance.sigOnChanged += OnStatChanged;				
				OnStatChanged(_statInstance, _statInstance.Value);
			}
			else
			{
				Debug.LogError("No stat " + stat + " for label " + name);
			}
		}
	}	

	void OnDestroy()
	{
		// The stat outlives this object, so its handler comes off here.
		if (_statInstance != null)
		{
			_statInstance.sigOnChanged -= OnStatChanged;
		}
	}
	#endregion //***************************************
	
	#region CALLBACKS //********************************
	private void OnStatChanged(StatInstance instance, float value)
	{
		bool shouldShow = false;
		if (criteria == Criteria.ShowWhenLT)
		{
			shouldShow = (value < target);
		}
		if (criteria == Criteria.ShowWhenLTEq)
		{
			shouldShow = (value <= target);
		}
		if (criteria == Criteria.ShowWhenEq)
		{
			// Exact float equality, so a value of 2.9999 does not match a target of 3.
			shouldShow = (value == target);
		}
		if (criteria == Criteria.ShowWhenGTEq)
		{
			shouldShow = (value >= target);
		}
		if (criteria == Criteria.ShowWhenGT)
		{
			shouldShow = (value > target);
		}
		
		// A hidden object gets no Update calls, so id changes are not picked up while it is
		// hidden; the subscription stays, and a later change of the stat can show it again.
		gameObject.SetActive(shouldShow);
	}
	#endregion //***************************************
}
