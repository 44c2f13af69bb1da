using UnityEngine;
using System;

[Serializable]
public class StatInstance
{		
	#region FIELDS /**************************************
	[SerializeField]
	private string _statId;
	private Stat _stat = null;
	[SerializeField]
	private bool _hasBeenSet = false;
	[SerializeField]
	private float _value = 0;	

	[SerializeField]
	private bool _userFacing = false;
	[SerializeField]
	private bool _serialize = false;
	[SerializeField]
	private string _prefix = null;
	[SerializeField]
	private string _id = null;
    #endregion //***************************************


    #region CALLBACKS /*************************************
    public Action<StatInstance,float> sigOnChanged;
	#endregion /*****************************************


	#region FIELDS /**************************************
	private bool _saveDirty = false;
	private bool _inSession = false;
	#endregion //***************************************
	

	#region PROPERTIES /**********************************
	public string StatId
	{
		get { return _statId; }
		set { SetStat(value); }
	}
	
	public Stat Stat 
	{
		get { return _stat; }
	}
	
	public bool HasBeenSet 
	{
		get { return _hasBeenSet; }
	}
	
	public float Value 
	{
		get { return (_hasBeenSet) ? _value : 0; }
	}

	public bool IsUserFacing
	{
		get { return _userFacing; }
		set { _userFacing = value; }
	}
	
	public bool Serialize
	{
		get { return _serialize; }
		set { SetSerialize(value); } 
	}

	public string Prefix
	{
		get { return _prefix; }
		set { SetPrefix(value); }
	}

	public string Id {
		get { return _id; }
	}

	public Stat.Type StatType {
		get { return _stat.StatType; }
	}
	#endregion //***************************************
	
	#region BEHAVIOUR //************************************
	private void OnSessionStarted()
	{
		_inSession = true;
	}
	
	private void OnSessionFinished()
	{
		_inSession = false;
		if (_saveDirty)
		{
			Save();
			_saveDirty = false;
		}
	}
	
	private void TrySerialize()
	{
		if (!_serialize)
		{
			return;
		}

		if (_inSession)
		{
			_saveDirty = true;
		}
		else
		{
			Save();
		}
	}
	#endregion //***************************************

	#region METHODS /*************************************
	public void Clear ()
	{
		OnSessionFinished ();

		_statId = null;
		_stat = null;		
		_hasBeenSet = false;
		_value = 0f;
		_prefix = null;
		SetSerialize(false);
		_userFacing = false;

		StatsManager.sigOnSessionStart -= OnSessionStarted;
		StatsManager.sigOnSessionFinish -= OnSessionFinished;
		sigOnChanged = null;
	}	
	
	public void SetStat (string statId)
	{
		if (_statId != statId)
		{
			// Taken off first, so a reused instance holds one subscription whatever its ids.
			StatsManager.sigOnSessionStart -= OnSessionStarted;
			StatsManager.sigOnSessionFinish -= OnSessionFinished;
			StatsManager.sigOnSessionStart += OnSessionStarted;
			StatsManager.sigOnSessionFinish += OnSessionFinished;
			_statId = statId;
			_id = _prefix + _statId;
			_stat = StatsManager.Instance.GetStatById(_statId);
		}
		Reset ();
	}

	private void SetSerialize(bool serialize)
	{
		if (_serialize != serialize)
		{
			if (_serialize)
			{
				StatsManager.sigOnSessionStart -= OnSessionStarted;
				StatsManager.sigOnSessionFinish -= OnSessionFinished;
			}

			_serialize = serialize;

			if (_serialize)
			{
				StatsManager.sigOnSessionStart += OnSessionStarted;
				StatsManager.sigOnSessionFinish += OnSessionFinished;
			}
		}
	}

	private void SetPrefix(string prefix)
	{
		if (_prefix != prefix)
		{
			_prefix = prefix;
			_id = _prefix + _statId;
		}
	}
	
	public void Reset()
	{
		if (_stat == null)
		{
			return;
		}
		
		float prevValue = _value;
		switch (_stat.StatType)
		{
		case Stat.Type.Incremental:
			_value = 0f;
			break;
		case Stat.Type.Min:
			_value = float.MaxValue;
			break;
		case Stat.Type.Max:
			_value = float.MinValue;
			break;
		case Stat.Type.Value:
			_value = 0f;
			break;
		}
		_hasBeenSet = false;
		
		// invoke callback only when value has changed
		bool valueChanged = (prevValue != _value);
		if (valueChanged)
		{
			if (sigOnChanged != null)
			{
				sigOnChanged(this, _value);
			}
			
			if (_serialize && PrefsManager.HasKey(_id))
			{
				PrefsManager.DeleteKey(_id);
			}
		}
	}

	// updates the current value of the stat,
	// return true when the value has changed
	public bool Update(float value)
	{
		bool valueChanged = false;

		if (_stat == null)
		{
			return valueChanged;
		}
		
		float prevValue = _value;
		switch (_stat.StatType)
		{
		case Stat.Type.Incremental:
			_value += value;
			break;
		case Stat.Type.Min:
			_value = Mathf.Min(value, _value);
			break;
		case Stat.Type.Max:
			_value = Mathf.Max(value, _value);
			break;
		case Stat.Type.Value:
			_value = value;
			break;
		}
		
		// detect change
		valueChanged = ((!_hasBeenSet) || (prevValue != _value));
		_hasBeenSet = true;
		
		// invoke callback only when value has changed
		if (valueChanged)
		{
			if (sigOnChanged != null)
			{
				sigOnChanged(this, _value);
			}

			TrySerialize();
		}

		return valueChanged;
	}

	public void Load()
	{
		if (PrefsManager.HasKey(_id))
		{
			Update(PrefsManager.GetFloat(_id, 0f));
		}
	}

	public void Save()
	{
		if (!_hasBeenSet)
		{
			return;
		}

		PrefsManager.SetFloat(_id, _value);
	}	
	#endregion //***************************************
}
