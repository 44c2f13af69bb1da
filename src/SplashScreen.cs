using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the intro movie after Unity's own splash, shows the loading screen, loads the next scene
/// additively, then hides the loading screen after a delay.
/// </summary>
public class SplashScreen : MonoBehaviour
{
    public string movieFilename;

    [SerializeField]
    private float _hideDelay = 1.0f;
    private float _hideTimer = 0.0f;  // Timer that starts going down once the delay conditions are met

    [SerializeField]
    private bool _useAsycLoading = true;

    [SerializeField]
    private UIScreen _loadingScreen;

    [SerializeField]
    private AudioListener _audioListener;

    public string nextScene = "Main";

    private Camera _loadingCamera;

    private AsyncOperation _loadingOp;

    private bool _nextSceneLoaded = false;
    private bool _isShowing = false;

    private FullScreenMovieControlMode _movieControlMode = FullScreenMovieControlMode.CancelOnInput;
    private FullScreenMovieScalingMode _movieScalingMode = FullScreenMovieScalingMode.AspectFill;

    // Use this for initialization
    void Start ()
    {
        _loadingCamera = Camera.main;

        if (_loadingScreen != null)
        {
            _loadingScreen.sigShowCompleted += OnLoadingShowCompleted;
            _loadingScreen.sigHideCompleted += OnLoadingHideCompleted;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // Wait until Unity finishes loading the splash screen
        if (!Application.isShowingSplashScreen && !_isShowing)
        {
            _isShowing = true;
            Handheld.PlayFullScreenMovie(movieFilename, Color.black, _movieControlMode, _movieScalingMode);

            // First thing - show the intro screen, if assigned; without one the next scene loads at once
            if (_loadingScreen != null)
            {
                _loadingScreen.Show();
            }
            else
            {
                LoadNextScene();
            }
        }

        // Wait until we're showing to do this stuff
        if (_isShowing)
        {
            if (_loadingOp != null)
            {
                if (_loadingOp.isDone && !_nextSceneLoaded)
                {
                    OnNextSceneLoaded();
                }
            }

            // Decrease hide timer once our transition screen is done showing
            if (_hideTimer == 0 && (_loadingScreen == null || !_loadingScreen.IsHiding))
            {
                // We're safe to hide if the scene has loaded
                if (_nextSceneLoaded)
                {
                    _hideTimer = _hideDelay;
                    // Clearing the operation stops the isDone check from running again.
                    _loadingOp = null;
                }
            }
            else if (_hideTimer > 0)
            {
                _hideTimer -= Time.deltaTime;
                // Hide fires once, on the frame the countdown crosses zero; afterwards the timer
                // stays negative and neither branch rearms it.
                if (_hideTimer <= 0)
                {
                    if (_loadingScreen != null)
                    {
                        _loadingScreen.Hide();
                    }
                    else
                    {
                        OnLoadingHideCompleted(null);
                    }
                }
            }
        }
    }

    public void LoadNextScene()
    {
        if (_useAsycLoading)
        {
            // Additive loading keeps this scene, its camera and listener alive until the loading
            // screen hides.
            _loadingOp = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(nextScene, LoadSceneMode.Additive);

            OnNextSceneLoaded();
        }
    }

    void OnNextSceneLoaded()
    {
        if (_audioListener != null)
        {
            // Turns off this scene's listener once the next scene, which can bring its own, is
            // loaded.
            _audioListener.enabled = false;
        }

        _nextSceneLoaded = true;
    }

    void OnLoadingShowCompleted(UIScreen screen)
    {
        // Loading begins only after the show transition finishes, so the screen covers the load.
        LoadNextScene();
    }

    void OnLoadingHideCompleted(UIScreen screen)
    {
        _loadingCamera.enabled = false;
    }
}
