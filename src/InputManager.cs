/*
 * Turns keyboard presses into vehicle actions: A and D become left and right presses and releases
 * through HandleDigitalInput, W boosts and S fires missiles. Each left or right change updates the
 * held-state table, raises the per-side and horizontal events, and appends a timestamped entry to
 * the pooled history. It then runs CheckDriftInitiation, which matches the newest history entries
 * against the pattern chosen by driftInitiation and raises sigDrift on a match. On the first
 * Update, Init wires the drift, boost and missile events to the player's VehiclePhysics and, if
 * one is present, to its MissileLauncher.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputManager : SingletonBehaviour<InputManager>
{
    [Header("Events")]
    public System.Action<bool, Vector2> sigDigitalLeft = null;
    public System.Action<bool, Vector2> sigDigitalRight = null;
	public System.Action<InputDirection, bool> sigDigitalInputHorizontal = null;
    public System.Action sigDrift = null;
	public System.Action sigBoost = null;
	public System.Action sigStopBoost = null;
	public System.Action sigFireMissiles = null;
	
	public enum DriftInitiation
	{
		DoubleTapDirection,
		BothDirectionsAtSameTime,
		BothDirectionsAtSameTimeAlt,
	}
	/// <summary>
	/// Chooses which of the three history patterns in CheckDriftInitiation raises a drift.
	/// </summary>
	public DriftInitiation driftInitiation;

	/// <summary>
	/// Held state per direction; Update fills it with Left and Right set to false, and
	/// HandleDigitalInput and the BothDirectionsAtSameTime check read it.
	/// </summary>
	private Dictionary<InputDirection, bool> _dirButtonState = new Dictionary<InputDirection, bool>(new DirectionComparer());
    
	/// <summary>
	/// Maximum seconds from the first press to the second press of a double tap.
	/// </summary>
	public float driftDoubleTapTimeout = 0.2f;
	public float driftFlickDirectionTimeout = 0.2f;
    
	public class InputHistoryItem
	{
		public InputDirection direction;
		public bool pressed;
		public float timeStamp;
	}
    /// <summary>
    /// Recorded presses and releases; CheckDriftInitiation reads the last entries of its Active
    /// list as the newest.
    /// </summary>
    private Pool<InputHistoryItem> _history = new Pool<InputHistoryItem>(true);

	/// <summary>
	/// Returns the first touch's position when any touch exists, otherwise the mouse position.
	/// </summary>
	public static Vector2 MousePosition
    {
		get
        {
			Vector2 position = Input.mousePosition;
			if (Input.touches.Length > 0)
            {
				position = Input.touches[0].position;
            }
			return position;
        }
    }
    
	public class DirectionComparer : EnumComparer<InputDirection>
	{}
	
	private bool _firstRun = true;
	
	// Use this for initialization
	void Start ()
	{
		_firstRun = true;
	}

	/// <summary>
	/// Each call adds the handlers again, so Update guards it with _firstRun to subscribe them only
	/// once.
	/// </summary>
	void Init()
	{
		VehiclePhysics vehiclePhysics = GameManager.Instance.PlayerPhysics;
		sigDrift += vehiclePhysics.StartDrift;
		sigBoost += vehiclePhysics.StartBoost;
		sigStopBoost += vehiclePhysics.StopBoost;
		
		MissileLauncher ml = vehiclePhysics.GetComponent<MissileLauncher>();
		if(ml != null)
		{
			sigFireMissiles += ml.TryLaunchMissiles;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Init is deferred from Start to the first Update; _firstRun makes it run once.
		if(_firstRun)
		{
			Init();
			_firstRun = false;
		}
		
		if (_dirButtonState.Count == 0)
		{
		    _dirButtonState[InputDirection.Left] = false;
		    _dirButtonState[InputDirection.Right] = false;
		}
		
		// Fixed positions passed to the left and right handlers, (0.2, 0.2) and (0.8, 0.2).
		const float l_position = 0.1f + 0.1f;
		const float r_position = 1.0f - (0.1f + 0.1f);
		const float y_position = 0.1f + 0.1f;
		Vector2 leftPos = new Vector2(l_position, y_position);
		Vector2 rightPos = new Vector2(r_position, y_position);
		
        // Down and up are checked with else-if, so a key that goes down and up in one frame only
        // sends the press; the next press then makes up the lost release through the repeat
        // handling in HandleDigitalInput.
        if (Input.GetKeyDown(KeyCode.A))
        {
            HandleDigitalLeftDown(leftPos);
        }
        else if (Input.GetKeyUp(KeyCode.A))
        {
            HandleDigitalLeftUp(leftPos);
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            HandleDigitalRightDown(rightPos);
        }
        else if (Input.GetKeyUp(KeyCode.D))
        {
            HandleDigitalRightUp(rightPos);
        }
		
		if(Input.GetKeyDown(KeyCode.W))
		{
			DoBoost();
		}

		if(Input.GetKeyDown(KeyCode.S))
		{
			DoFireMissiles();
		}

        float expiredTimestamp = Time.realtimeSinceStartup - 1;
        PurgeHistory(expiredTimestamp);
	}
    
    private void PurgeHistory(float minTime)
    {
        int minCount = 10;
        _history.TrimActive(minCount);
    }
    
    public void CheckDriftInitiation()
    {
		if(driftInitiation == DriftInitiation.DoubleTapDirection)
		{
	        // Double tap: the newest three entries must share a direction and read press, release,
	        // press, with the two presses less than driftDoubleTapTimeout apart; e.g. Left down at
	        // 1.00, up at 1.08, down at 1.15 gives 0.15 < 0.2 and drifts.
	        List<InputHistoryItem> historyList = _history.Active;
	        if (historyList.Count < 3)
	        {
	            return;
	        }
	        
	        if (historyList[historyList.Count - 1].direction == InputDirection.Left ||
	            historyList[historyList.Count - 1].direction == InputDirection.Right)
	        {
	            //correct pattern
	            if (historyList[historyList.Count - 1].direction == historyList[historyList.Count - 2].direction &&
	                historyList[historyList.Count - 2].direction == historyList[historyList.Count - 3].direction)
	            {
	                if (historyList[historyList.Count - 1].pressed && !historyList[historyList.Count - 2].pressed &&
	                    historyList[historyList.Count - 3].pressed)
	                {
	                    if (historyList[historyList.Count - 1].timeStamp - historyList[historyList.Count - 3].timeStamp < driftDoubleTapTimeout)
	                    {
	                        DoDrift();
	                    }
	                }
	            }
	        }
		}
		else if(driftInitiation == DriftInitiation.BothDirectionsAtSameTime)
		{
			List<InputHistoryItem> historyList = _history.Active;
	        if (historyList.Count < 2)
	        {
	            return;
	        }

			// One direction must still be held while the other is tapped: hold Right, then Left
			// down and Left up, and on the release the last two entries are a Left press then a
			// Left release while Right is held, so a drift is raised. A lone tap fails because
			// both states are false after its release.
			if( _dirButtonState[InputDirection.Left] || _dirButtonState[InputDirection.Right]) 
			{
		        if (historyList[historyList.Count - 2].direction == historyList[historyList.Count - 1].direction &&
		            historyList[historyList.Count - 2].pressed && !historyList[historyList.Count - 1].pressed)
		        {
					DoDrift();
		        }
			}
		}
		else if(driftInitiation == DriftInitiation.BothDirectionsAtSameTimeAlt)
		{
			List<InputHistoryItem> historyList = _history.Active;
	        if (historyList.Count < 2)
	        {
	            return;
	        }
		
	        // Drifts when the newest two entries are presses of different directions with no
	        // release between them, e.g. Left down then Right down.
	        if (historyList[historyList.Count - 2].direction != historyList[historyList.Count - 1].direction &&
	            historyList[historyList.Count - 2].pressed && historyList[historyList.Count - 1].pressed)
	        {
				DoDrift();
	        }
		}
    }
    
    private void HandleDigitalInput(InputDirection direction, bool pressed, Vector2 position)
    {
        // For a repeated press or release, the opposite change is processed first; a second Left
        // press therefore reaches listeners and history as a Left release followed by the Left
        // press.
        if (_dirButtonState[direction] == pressed)
        {
            //should never get this case, but if we do, invert the last pressed state
            HandleDigitalInput(direction, !pressed, position);
        }

        _dirButtonState[direction] = pressed;

        if (direction == InputDirection.Left)
        {
			if(sigDigitalLeft != null)
			{
				sigDigitalLeft(pressed, position);
			}
			if(sigDigitalInputHorizontal != null)
			{
				sigDigitalInputHorizontal(direction, pressed);
            }
		}
        else if (direction == InputDirection.Right)
        {
			if(sigDigitalRight != null)
			{
				sigDigitalRight(pressed, position);
			}
			if(sigDigitalInputHorizontal != null)
			{
				sigDigitalInputHorizontal(direction, pressed);
			}
        }
        
        // The entry is written before CheckDriftInitiation so that the check sees this event as
        // the newest.
        InputHistoryItem item = _history.Take();
		item.direction = direction;
		item.pressed = pressed;
        item.timeStamp = Time.realtimeSinceStartup;
        CheckDriftInitiation();        
    }

#region Events

    public void HandleDigitalLeftDown(Vector2 position)
    {
        HandleDigitalInput(InputDirection.Left, true, position);
    }

    public void HandleDigitalLeftUp(Vector2 position)
    {
        HandleDigitalInput(InputDirection.Left, false, position);
    }

    public void HandleDigitalRightDown(Vector2 position)
    {
        HandleDigitalInput(InputDirection.Right, true, position);
    }

    public void HandleDigitalRightUp(Vector2 position)
    {
        HandleDigitalInput(InputDirection.Right, false, position);
    }

    public void DoDrift()
    {
		if(sigDrift != null)
		{
        	sigDrift();
		}
    }
	
	public void DoBoost()
	{
		if(sigBoost != null)
		{
			sigBoost();
		}
	}
	
	public void StopBoost()
	{
		if(sigStopBoost != null)
		{
			sigStopBoost();
		}
	}
	
	public void DoFireMissiles()
	{
		if(sigFireMissiles != null)
		{
			sigFireMissiles();
		}
	}

#endregion
}
