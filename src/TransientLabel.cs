using UnityEngine;
using UnityEngine.Serialization;

//! Listens to a transient and updates the label with its contents. Handles numbers and text. This object must have a Label component.
[RequireComponent(typeof(TypogenicText))]
public class TransientLabel : MonoBehaviour 
{
	/// <summary>
	/// Keeps values saved under the old field name.
	/// </summary>
	[FormerlySerializedAs("transientId")]
	[SerializeField] private string _id;
	
	public string Id
	{
		get { return _id; }
		set { SetId(value); }
	}
	
	[SerializeField] private TransientType _transientType;
	public string unitId = "UNIT_NULL";

	[SerializeField] private bool _animateChange;

	// Base number of seconds a change takes
	[SerializeField] private float _animateDurationBase = 2.0f;

	// Seconds added to _animateDurationBase per unit of change
	[SerializeField] private float _animateDurationValueScale = 2.0f;
	[SerializeField] private bool _animateStartFromZero = true;

	// Animate values this is to
	private float _animStartValue;
	private float _animEndValue;
	
	// Animate timer value (starts at 0 and animates upwards)
	private float _animTimer;
	
	// Animate duration (values of change take different amounts of time)
	private float _animDuration;

	// Used by animator. Represents the current value we are displaying.
	private float _value;

	public bool IsAnimating { get { return _animateChange && _animTimer < _animDuration; } }
	
	//! Label component we're going to set the text on
	private TypogenicText _label;
	
	private void Awake()
	{
		if (_label == null)
		{
			_label = GetComponent<TypogenicText>();
		}
	}
	
	private void OnEnable()
	{
		AddCallback();
	}
	
	private void OnDisable()
	{
		RemoveCallback();
	}
	
	private void AddCallback()
	{
		if (!string.IsNullOrEmpty(_id))
		{
			Transient.AddChangedSignal(_id, UpdateLabel);	
		}
		
		// Runs even without an id, so the label is set as soon as it is enabled.
		UpdateLabel(_id);
	}
	
	private void RemoveCallback()
	{
		if (!string.IsNullOrEmpty(_id))
		{
			Transient.RemoveChangedSignal(_id, UpdateLabel);	
		}
	}

	private void Update()
	{
		if (IsAnimating)
		{
			// Animation uses scaled time, so it stops while the game is paused.
			_animTimer += Time.deltaTime;
			float t = Mathf.Clamp01(_animTimer / _animDuration);
			_value = Mathf.Lerp(_animStartValue, _animEndValue, t);
			UpdateLabelNumericalValue();
		}
	}
	
	//! Sets the ID even if the label is already active
	private void SetId(string id)
	{
		if (_id != id)
		{
			// The callback is swapped only when enabled; otherwise OnEnable will register it with
			// the new id.
			if (enabled)
			{
				RemoveCallback();
			}
			
			_id = id;
			
			if (enabled)
			{
				AddCallback();
			}
		}
	}

	// Update label text, accounts for animation too.
	private void UpdateLabel(string id)
	{
		// Signals for other ids are ignored.
		if (_id != id) { return; }
		
		if (_label == null) { return; }
		
		if (_transientType == TransientType.String)
		{
			_label.Text = Transient.GetString(_id);
		}
		else if (_transientType == TransientType.Bool)
		{
			_label.Text = Transient.GetBool(_id).ToString();
		}
		else
		{
			if (_animateChange)
			{
				// When animating, _value is left as it is, so the count starts from the shown
				// value or from zero.
				_animStartValue = _animateStartFromZero ? 0 : _value;
				_animEndValue = GetTransientValue();
				// Duration grows with the size of the change; from 0 to 3 with both defaults at 2
				// it takes 2 + 3*2 = 8 seconds.
				_animDuration = _animateDurationBase + Mathf.Abs(_animEndValue - _animStartValue) * _animateDurationValueScale;
				_animTimer = 0;
			}
			else
			{
				_value = GetTransientValue();
			}

			UpdateLabelNumericalValue();
		}
	}
	
	public void RestartAnimation()
	{
		_animTimer = 0;
	}

	private float GetTransientValue()
	{
		// Types other than Float and Int give 0.
		float value = 0;

		if (_transientType == TransientType.Float)
		{
			value = Transient.GetFloat(_id);
		}
		
		if (_transientType == TransientType.Int)
		{
			value = Transient.GetInt(_id);
		}

		return value;
	}

	// Set label text to value (no string/bool)
	private void UpdateLabelNumericalValue()
	{
		if (_label == null) { return; }

		// Value could be anything, format it according to the unit id
		_label.Text = StatsManager.Instance.FormatUnitValue(unitId, _value);
	}
}
