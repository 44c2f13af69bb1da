/*
 * Shows a stat's formatted value on the TypogenicText on the same object. The public stat id is
 * polled every frame; when it differs from the last applied copy, the label moves its sigOnChanged
 * handler to the newly looked-up instance and redraws.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(TypogenicText))]
public class StatLabel : MonoBehaviour 
{	
	public String stat;
	private String _stat;
	private TypogenicText _label;
	private StatInstance _statInstance;
	
	#region MONO BEHAVIOUR //********************************
	void Awake()
	{
		_label = GetComponent<TypogenicText>();
	}	
	
	void OnEnable()
	{
		// Runs the id check first, so the redraw below uses the current instance.
		Update();
		if (_statInstance != null)
		{
			UpdateLabel(_statInstance, _statInstance.Value);
		}
	}
	
	void Update () 
	{
		// when the stat field has changed, look up the corresponding stat instance
		// and subscribe to changes
		if (_stat != stat)
		{
			if (_statInstance != null)
			{
				_statInstance.sigOnChanged -= UpdateLabel;
			}
			
			// Recorded before the lookup, so an unknown id logs one error per change instead of
			// one per frame.
			_stat = stat;
			if (!string.IsNullOrEmpty(_stat))
			{
				_statInstance = StatsManager.Instance.GetStatInstanceById(stat);
				if (_statInstance != null)
				{
					_statInstance.sigOnChanged += UpdateLabel;
					UpdateLabel(_statInstance, _statInstance.Value);
				}
				else
				{
                    Debug.LogError("No stat "+stat+" for label "+name);
				}
			}
			else
			{
				_statInstance = null;
			}
		}
	}

	void OnDestroy()
	{
		// The stat outlives this label, so its handler comes off here.
		if (_statInstance != null)
		{
			_statInstance.sigOnChanged -= UpdateLabel;
		}
	}
	#endregion // *******************************************
	
	#region METHODS //***************************************
	private void UpdateLabel(StatInstance statInstance, float value)
	{
		if (_statInstance == null)
		{
			return;
		}
		
		if (_label != null)
		{
            // An unset Min stat is reset to float.MaxValue, so it is shown blank rather than
            // formatted; every other type is formatted.
            if (statInstance.HasBeenSet || statInstance.StatType != Stat.Type.Min)
            {
                _label.Text = StatsManager.Instance.FormatStatValue(statInstance.StatId, value);
            }
            else
            {
                _label.Text = string.Empty;
            }
           
		}
	}
	#endregion //********************************************
}
