/*
 * Offers a timed revive. Entering the screen starts a countdown, finishing the show pauses the
 * game, and the player can watch a rewarded ad before time runs out. A timeout, or an ad that
 * fails to show, goes back to the previous screen, unpauses and raises sigTimedOut. A rewarded ad
 * does the same but raises sigRevived.
 */
using UnityEngine;

public class ReviveScreen : UIScreen
{
    [SerializeField]
    private float _duration = 3;
    /// <summary>
    /// This is positive while counting down; 0 stops Update's countdown.
    /// </summary>
    protected float _timer = 0;

    public System.Action sigRevived;
    public System.Action sigTimedOut;

    void OnEnable()
    {
        sigEnter += StartCountdown;

        sigShowCompleted += OnReviveScreenShowCompleted; 
    }

    void OnDisable()
    {
        sigEnter -= StartCountdown;

        sigShowCompleted -= OnReviveScreenShowCompleted; 
    }

    void Update()
    {
        if (_timer > 0)
        {
            // Unscaled delta time keeps the countdown independent of Time.timeScale.
            _timer -= Time.unscaledDeltaTime;
            // Progress runs from 1 down to 0, so 1.5 seconds left of 3 publishes 0.5.
            Transient.SetFloat("REVIVE_TIMER_PROGRESS", _timer / _duration);
            if (_timer <= 0)
            {
                Debug.Log("REVIVE TIME OUT");
                TimeOut();
            }
        }
    }

    private void StartCountdown()
    {
        Debug.Log("REVIVE START COUNTDOWN");

        _timer = _duration;
    }

    private void OnReviveScreenShowCompleted(UIScreen screen)
    {
        // Pause
        GameManager.Instance.timeScale = 0;
    }

    private void HideAndUnpause()
    {
        _timer = 0;
        UIScreenManager.Instance.BackToPrevScreen();

        // Unpause
        GameManager.Instance.timeScale = 1;
    }

    private void TimeOut()
    {
        HideAndUnpause();

        if (sigTimedOut != null)
        {
            sigTimedOut();
        }
    }

    public void WatchAdForRevive()
    {
        // The request is ignored once the countdown has ended, and zeroing the timer stops a
        // timeout while the ad plays.
        if (_timer <= 0) return;

        _timer = 0;
        
        AdManager.Instance.PlayRewardedVideoWithCallback("AD_REVIVE", (rewardedAd) =>
        {
            // A null result counts as a failed ad and leads to the timeout path.
            if (rewardedAd != null)
            {
                Debug.Log("REVIVE PLAYER");
                
                Revive();
            }
            else
            {
                Debug.Log("REVIVE FAILED TO SHOW AD");
                
                TimeOut();
            }
        });
    }

    private void Revive()
    {
        HideAndUnpause();

        if (sigRevived != null)
        {
            sigRevived();
        }
    }
}
