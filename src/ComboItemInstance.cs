/*
 * Tracks one active combo entry: Begin starts it, StackItem adds repeats, End gives the alert a
 * timed duration, and Clear resets the object for reuse. OneShot items add their points on every
 * stack. Stat items subscribe to a stat and recalculate points each time the stat crosses a
 * multiple of StatMeasure. The optional alert shows the localized id, a repeat count or the
 * current stat value, and sigIncreased reports each points change.
 */
using System;
using System.Text;
using UnityEngine;

public class ComboItemInstance
{
	public ComboItem Item
	{
		get { return _item; }
	}

	public int Points
	{
		get { return _points; }
	}

	public int Stack
	{
		get { return _stack; }
	}
 

	private ComboItem _item;
	private int _points;
	private int _stack;
	private AlertInstance _alertInstance;
	private float _comboItemAlertDuration;

	public Action<ComboItemInstance, int> sigIncreased;

	private StatInstance _statInstance;
	private float _prevStatValue;

	private AlertManager _alertManager;

	private int _timesIncreased;

	private StringBuilder _sb = new StringBuilder();

	public void Clear()
	{
		// Stops the stat subscription before _item is nulled below, because StopStat reads
		// _item.type.
		if (_statInstance != null)
		{
			StopStat();
		}

		if (_alertInstance != null)
		{
			_alertInstance.Hide();
		}
		_alertInstance = null;

		_item = null;
		_points = 0;
		_stack = 0;
		_timesIncreased = 0;
		sigIncreased = null;
	}

	public void Begin(ComboItem item, AlertManager alertManager, float comboItemAlertDuration)
	{
		_item = item;
		_alertManager = alertManager;
		_comboItemAlertDuration = comboItemAlertDuration;

		if(_item.type == ComboItem.Type.OneShot)
		{
			_points = item.points;
		}
		else
		{
			_points = 0;
		}

		// Stat items show no alert at Begin; their first alert appears once OnStatChanged sees the
		// stat cross its first measure.
		if (_item.type == ComboItem.Type.Stat)
		{
			StartStat();
		}
		else if (alertManager != null && _item.AlertPrefab != null)
		{
			ShowAlert();
			UpdateAlertInstance(0F);

			if (sigIncreased != null)
			{
				sigIncreased(this, _timesIncreased);
			}
		}
	}

	private void ShowAlert()
	{
		if (_alertInstance != null)
		{
			// Unhooked before hiding, so the old alert's completion cannot null the new
			// _alertInstance assigned below.
			_alertInstance.sigHideCompleted -= OnAlertHideCompleted;
			_alertInstance.Hide();
		}
		if (_alertManager != null)
		{
			_alertManager.Clear();
		}

		if (_alertManager != null && _item.AlertPrefab != null)
		{
			_alertInstance = _alertManager.CreateAlertInstance(_item.AlertPrefab, _item.id, "TITLE", null);
			_alertInstance.PrefabInstance.SetBackgroundColor(_item.backgroundColor);

			_alertInstance.sigHideCompleted += OnAlertHideCompleted;
		}
	}

	public void StackItem(ComboItem item, float comboItemAlertDuration)
	{
		if(_item.type == ComboItem.Type.OneShot)
		{
			_points += item.points;
		}
		_stack++;

		if(_item.type == ComboItem.Type.Stat)
		{
			StartStat();
		}
		else if (sigIncreased != null)
		{
			sigIncreased(this, _timesIncreased);
		}

		// OnAlertHideCompleted nulls the reference when an alert finishes hiding, so a stack that
		// arrives after that creates a fresh alert.
		if (_alertInstance == null)
		{
			ShowAlert();
		}

		if(_alertInstance !=null)
		{
			_alertInstance.Duration = 0F;
		}

		UpdateAlertInstance(_points);
	}

	public void End()
	{
		StopStat();
		if (_alertInstance != null)
		{
			_alertInstance.Duration = _comboItemAlertDuration + _item.timeoutDelay;
		}
	}

	private void OnAlertHideCompleted()
	{
		_alertInstance = null;
	}

	private void StartStat()
	{
		if(_item.type != ComboItem.Type.Stat)
		{
			return;
		}

		_statInstance = StatsManager.Instance.CreateStatInstance(_item.stat);
		_statInstance.sigOnChanged += OnStatChanged;
		_prevStatValue = 0F;
		_timesIncreased = 0;
	}

	private void StopStat()
	{
		if (_item.type != ComboItem.Type.Stat)
		{
			return;
		}

		_statInstance.sigOnChanged -= OnStatChanged;
		StatsManager.Instance.DestroyStatInstance(_statInstance);
		_statInstance = null;
	}

	private void OnStatChanged(StatInstance statInstance, float value)
	{
		// Integer bucket of the stat per measure. With StatMeasure 100 and points 2, a change from
		// 95 to 130 moves the bucket from 0 to 1, so points become 260 and the alert shows 100,
		// the start of the bucket.
		int prevValueInt = (int)(_prevStatValue / _item.StatMeasure);
		int valueInt = (int)(value / _item.StatMeasure);

		if (prevValueInt != valueInt)
		{
			_points = (int)(value * _item.points);

			if (sigIncreased != null)
			{
				// Listeners get the count from before this crossing is added, so the first
				// crossing reports 0.
				sigIncreased(this, _timesIncreased);
			}

			_timesIncreased++;

			ShowAlert();
			UpdateAlertInstance(valueInt * _item.StatMeasure);
		}

		_prevStatValue = value;
	}

	private void UpdateAlertInstance(float value)
	{
		if(_alertInstance == null)
		{
			return;
		}

		string alertMsg = null;
		if (_statInstance != null)
		{
			_sb.Length = 0;
			_sb.Append(LocalizationManager.Localize(_item.id));
			_sb.Append(" ");
			_sb.Append(StatsManager.Instance.FormatStatValue(_statInstance.StatId, value));

			alertMsg = _sb.ToString();
		}
		else if(_stack == 0)
		{
			alertMsg = LocalizationManager.Localize(_item.id);
		}
		else
		{
			// The count includes the first occurrence, so a _stack of 2 reads "x3".
			alertMsg = LocalizationManager.Localize(_item.id) + " x" + (_stack + 1);
		}

		_alertInstance.Message = alertMsg;
	}
}
