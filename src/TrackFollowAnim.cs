using UnityEngine;

/// <summary>
/// Slides a UI object along the track during screen enter and exit, easing the distance offset with
/// SmoothStep.
/// </summary>
public class TrackFollowAnim : MonoBehaviour, IScriptReloadListener
{
    //--------------
    // Editor Exposed
    //--------------
    public Transform target;
    public bool useUnscaledTime = false;
    public float enterOffset = 300;
    public float exitOffset = -300;
    public float duration = 5;
    public bool rotateWithTrack = true;

    //--------------
    // Private
    //--------------
    protected float _timer = 0;
    private float _startOffset;
    private float _endOffset;

    [SerializeField]
    private TrackPosition _trackPosition;

    [SerializeField][HideInInspector]
    protected Track _track = null; // Track that we're pulling from

    protected bool _isIntro;

    //--------------
    // DEBUG
    //--------------
    public bool debug = false;


    #region Methods

    //--------------
    // Methods
    //--------------

    void Awake()
    {
        InitSignals();
    }

    // Use this for initialization
    void Start () 
    {
        if (target == null)
        {
            target = transform;
        }
    }
    
    // Reloading scripts
    public void OnScriptReload()
    {
        InitSignals();
    }

    private void InitSignals()
    {
        UIScreen screen = transform.GetComponent<UIScreen>();
        if(screen != null)
        {
            // Handlers are added again on script reload, so the same handler can be added more
            // than once.
            screen.sigEnter += DoIntro;
            screen.sigExit += DoOutro;
        }
    }

    // Update is called once per frame
    void LateUpdate () 
    {
        DoUpdate();
    }

    private void DoUpdate()
    {
        if (_track == null)
        {
            _track = Track.Instance;
        }

        if (_track == null || _track.TrackDistance == 0)
        {
            return;
        }

        // Timer
        if (_timer > 0)
        {
            _timer -= (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            // The timer is clamped to zero, so the exact compare with 0 below will hit.
            _timer = Mathf.Max(0,_timer);

            // Disable once outro is complete!
            if (!_isIntro && _timer == 0)
            {
                SetEnabled(false);
            }
        }

        // if we're doing the outro, make sure we don't reset if we entered fully.
        if (!_isIntro && exitOffset == 0)
            return;

        // alpha runs from 0 to 1 as the timer falls; e.g. timer 2 of duration 5 gives 0.6.
        float alpha = 1 - (_timer / duration);
        float offset = Mathf.SmoothStep(_startOffset, _endOffset, alpha);

        // Convert the world position of the entity to a track position
        _track.WorldToTrackPosition(ref _trackPosition, target.position);

        // Convert back to world position!
        transform.position = _track.TrackToWorldPosition(_trackPosition, offset);

        if (debug)
        {
            Debug.Log("TrackFollowAnim trackPosition.distance=" + _trackPosition.distance + " " + _track.TrackDistance);
        }

        // Set up new rotation
        if (rotateWithTrack)
        {
            transform.forward = _track.TrackToWorldForward(_trackPosition, offset);
        }
    }

    // DoIntro()
    public void DoIntro()
    {
        _startOffset = enterOffset;
        _endOffset = 0;
        _timer = duration;
        _isIntro = true;
        DoUpdate();
    }

    // DoOutro()
    public void DoOutro()
    {
        _startOffset = 0;
        _endOffset = exitOffset;
        _timer = duration;
        _isIntro = false;
        DoUpdate();

    }

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }
    #endregion Methods
}
