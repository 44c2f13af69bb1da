/*
 * Ties one pooled AlertPrefab to a timed, prioritised alert record. Init spawns the prefab,
 * subscribes to its signals and starts the record hidden; Show and Hide drive the prefab, and only
 * the prefab's hide-completed signal marks the record hidden again and raises sigHideCompleted.
 * Update counts the duration down while shown, and Clear undoes Init for reuse, so Init must come
 * before the calls that reach the prefab.
 */
using System;
using UnityEngine;

public class AlertInstance 
{
	// references
	private AlertPrefab _prefabInstance;

	// properties
	public string _title;
	private string _message;
	public Sprite icon;

	// Alert Timing
	private float _duration;
	private float _timer;

	// State
	private bool _isHidden;
	private bool _isHiding;
	/// <summary>
	/// Higher values are placed first by the manager's layout sort.
	/// </summary>
	public int priority;
	/// <summary>
	/// Scratch slot the manager overwrites with the list position on each layout pass, used to
	/// break priority ties.
	/// </summary>
	public int tempIndex;

	// Signals
	public Action sigShowCompleted;
	public Action sigHideCompleted;

	// Public Interface
	// ----------------
	public AlertPrefab PrefabInstance { get { return _prefabInstance; } }
	public string Title { get { return _title; } set { SetTitle(value); } }
	public string Message { get { return _message; } set { SetMessage(value); } }
	public float Duration { get { return _duration; } set { SetDuration(value); } }
	public bool IsHidden { get { return _isHidden; } }

	// Pooling
	public void Clear()
	{
		// clear out all the vars
		_prefabInstance.sigShowCompleted -= OnShowCompleted;
		_prefabInstance.sigHideStarted -= OnHideStarted;
		_prefabInstance.sigHideCompleted -= OnHideCompleted;

		// return the prefab to the pool
		SimplePool.Despawn(_prefabInstance.gameObject);
		_prefabInstance = null;

		_title = null;
		_message = null;
		icon = null;
		_duration = 0f;
		_timer = 0f;
		_isHidden = true;
		_isHiding = false;
		priority = 0;
		tempIndex = 0;
		sigShowCompleted = null;
		sigHideCompleted = null;
	}

	// "Public" Interface
    // ------------------
	public void Init(GameObject prefab, string message, string title, Sprite icon, float duration)
    {
		// instantiate the alert instance
		GameObject instance = SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity);
		_prefabInstance = instance.GetComponent<AlertPrefab>();
		_prefabInstance.Init(message, title, icon);

		// link the two in events
		_prefabInstance.sigShowCompleted += OnShowCompleted;
		_prefabInstance.sigHideStarted += OnHideStarted;
		_prefabInstance.sigHideCompleted += OnHideCompleted;

		_title = title;
		_message = message;
		this.icon = icon;
		_isHidden = true;
		SetDuration(duration);
    }
    
    public void Update(float timeDelta)
    {
        if (_isHidden) return;
        
        // A duration of 0 or less never starts a countdown, so the alert stays until hidden by
        // hand; with duration 3 and 0.02-second frames, Hide runs at about the 150th shown frame.
        // Show does not reset the timer, so a later Show is not timed again.
        if (_timer > 0)
        {
            _timer -= timeDelta;
            if (_timer <= 0)
            {
                Hide();
            }
        }
    }

	public void Show()
    {
        // Also runs mid-hide: clearing _isHiding makes OnHideCompleted ignore the prefab's pending
        // hide signal, so the record stays shown and is not returned.
        if (_isHidden || _isHiding) 
        {
            _isHidden = false;
            _isHiding = false;

            _prefabInstance.Show();
        }
    }

	public void Hide()
    {
        // Skipped while hiding or hidden so the prefab's hide is not started twice.
        if (!_isHidden && !_isHiding)
        {
            _isHiding = true;

            _prefabInstance.Hide();
        }
    }

	public void HideImmediately()
    {
        // Marked as hiding, so the prefab's hide signal completes the hide and the alert goes back
        // to the pool.
        _isHiding = true;
        _prefabInstance.HideImmediately();
    }
    
    void OnShowCompleted()
    {
        if (sigShowCompleted != null)
        {
            sigShowCompleted();
        }
    }

    void OnHideStarted()
    {
        // Set here too so a hide the prefab starts by itself still completes through
        // OnHideCompleted.
        _isHiding = true;
    }

    void OnHideCompleted()
    {
        // Only a hide this record knows about finishes it; sigHideCompleted is the manager's cue
        // to return the record.
        if (_isHiding)
        {
            _isHiding = false;
            _isHidden = true;


			if (sigHideCompleted != null)
            {
                sigHideCompleted();
            }
        }
    }

    void SetTitle(string title)
    {
        if (_title != title)
        {
            _title = title;
            if (_prefabInstance != null && _prefabInstance.titleLabel != null)
            {
                _prefabInstance.titleLabel.Text = title;
            }
        }
    }

    void SetMessage(string message)
    {
        if (_message != message)
        {
            _message = message;
            if (_prefabInstance != null && _prefabInstance.messageLabel != null)
            {
                _prefabInstance.messageLabel.Text = message;
            }
        }
    }

    void SetDuration(float duration)
    {
        // Setting Duration restarts the countdown from the new value.
        _timer = duration;
        _duration = duration;
    }
}
