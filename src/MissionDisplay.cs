/*
 * Shows the current race task through an animator and hides it after a set time. It follows
 * whichever TaskInstance is assigned: each update publishes the task text and shows the display,
 * and completion sets a transient flag and the animator's Completed flag. When the player starts,
 * the animator and completion flags are reset and the task is shown again. Show restarts the
 * countdown that Update runs down to Hide.
 */
using UnityEngine;

public class MissionDisplay : MonoBehaviour
{
    private Animator _animator;

    [SerializeField]
    private float _autoHideDuration = 2.0f;
    /// <summary>
    /// This is positive only while counting down; Show sets it to _autoHideDuration.
    /// </summary>
    private float _autoHideTimer = 0;

    private TaskInstance _taskInstance;
    public TaskInstance TaskInstance
    {
        get { return _taskInstance; }
        set { SetTaskInstance(value); }
    }

    void OnEnable()
    {
        RaceManager.sigPlayerStarted += OnPlayerStarted;
    }

    void OnDisable()
    {
        RaceManager.sigPlayerStarted -= OnPlayerStarted;
    }

    // Use this for initialization
    void Start()
    {
        InitProperties();
    }

    void Update()
    {
        // With a duration of 2, Hide runs on the first frame the timer reaches zero, about 2
        // seconds after the latest Show.
        if (_autoHideTimer > 0)
        {
            _autoHideTimer -= Time.deltaTime;
            if (_autoHideTimer <= 0)
            {
                Hide();
            }
        }
    }

    private void InitProperties()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }

    public void SetTaskInstance(TaskInstance taskInstance)
    {
        // The old task is unsubscribed before the switch so its events stop reaching this display;
        // passing null only detaches it.
        if (_taskInstance != null)
        {
            _taskInstance.sigOnTaskUpdated -= OnTaskUpdated;
            _taskInstance.sigOnTaskComplete -= OnTaskCompleted;
        }

        _taskInstance = taskInstance;

        if (_taskInstance != null)
        {
            _taskInstance.sigOnTaskUpdated += OnTaskUpdated;
            _taskInstance.sigOnTaskComplete += OnTaskCompleted;
        }
    }

    private void OnTaskUpdated(TaskInstance taskInstance)
    {
        // The text is read from the stored task, not from the argument.
        Transient.SetString("RACE_TASK_STATE", _taskInstance.LocalizedText);

        Show();
    }

    private void OnTaskCompleted(TaskInstance taskInstance)
    {
        Transient.SetBool("RACE_TASK_COMPLETED", true);

        if (_animator != null)
        {
            _animator.SetBool("Completed", true);
        }
    }

    private void OnPlayerStarted(VehicleProxy playerProxy)
    {
        if (_animator != null)
        {
            // Both flags are cleared before showing again, so each start begins not completed.
            _animator.SetBool("Show", false);
            _animator.SetBool("Completed", false);
        }

        Transient.SetBool("RACE_TASK_COMPLETED", false);

        // This reuses the update path to publish the task text and show the display.
        OnTaskUpdated(_taskInstance);
    }

    public void Show()
    {
        if (_animator != null)
        {
            _animator.SetBool("Show", true);
        }

        _autoHideTimer = _autoHideDuration;
    }

    public void Hide()
    {
        if (_animator != null)
        {
            _animator.SetBool("Show", false);
        }
    }
}
