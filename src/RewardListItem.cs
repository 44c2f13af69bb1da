/*
 * A scroll list row that shows one timed reward: its title and description ids, a countdown, and a
 * cash or race-token amount. SetRewardInstance changes which reward the row watches, moves its
 * three event subscriptions from the old instance to the new one, and then redraws. While a reward
 * is set, Update redraws only the timer part each frame. A reward change redraws everything, a
 * start-time change redraws the timer, and destruction asks the owning StoreList to remove and
 * destroy this row. CollectReward passes a collect on to the reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardListItem : ScrollListItem
{
    [SerializeField]
    private TypogenicText _titleLabel;
    [SerializeField]
    private TypogenicText _descLabel;
    [SerializeField]
    private TypogenicText _timerLabel;
    [SerializeField]
    private TypogenicText _virtualCashLabel;
    [SerializeField]
    private TypogenicText _raceTokensLabel;
    [SerializeField]
    private Slider _countdownSlider;
    [SerializeField]
    private GameObject _timerObject;
    [SerializeField]
    private GameObject _collectObject;



    /// <summary>
    /// Null until SetRewardInstance supplies one; Refresh and Update return early while it is null.
    /// </summary>
    private RewardInstance _rewardInstance;

    void OnEnable()
    {
        Refresh();
    }

    void OnDisable()
    {
    }

    private void InitProperties()
    {
    }

	// Update is called once per frame
	void Update()
    {
        if (_rewardInstance == null)
            return;

        RefreshTimeDisplay();
    }

    public void SetRewardInstance(RewardInstance rewardInstance)
    {
        // Returning on the same instance keeps the handlers from being added twice, which would
        // make each signal run them twice.
        if (_rewardInstance == rewardInstance)
            return;

        // Remove callbacks
        if (_rewardInstance != null)
        {
            // Unsubscribing from the previous instance first stops it calling into this row once
            // it is replaced, for example when CloseTimedRewardItem passes null.
            _rewardInstance.sigDestroyed -= OnTimedRewardDestroyed;
            _rewardInstance.sigRewardChanged -= OnTimedRewardChanged;
            _rewardInstance.sigStartTimeChanged -= OnTimedRewardStartTimeChanged;
        }

        _rewardInstance = rewardInstance;

        if (_rewardInstance != null)
        {
            _rewardInstance.sigDestroyed += OnTimedRewardDestroyed;
            _rewardInstance.sigRewardChanged += OnTimedRewardChanged;
            _rewardInstance.sigStartTimeChanged += OnTimedRewardStartTimeChanged;
        }

        Refresh();
    }

    void Refresh()
    {
        InitProperties();

        if (_rewardInstance == null)
            return;

        if (_titleLabel != null)
        {
            _titleLabel.Text = _rewardInstance.Reward.TitleId;
        }

        if (_descLabel != null)
        {
            _descLabel.Text = _rewardInstance.Reward.DescId;
        }

        // Timer
        RefreshTimeDisplay();
        
        if (_virtualCashLabel != null)
        {
            // The reward's unit string picks at most one of the two amount labels to show; for any
            // other unit both are hidden.
            if (_rewardInstance.Reward.Units == "UNIT_CASH")
            {
                _virtualCashLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_CASH", _rewardInstance.Reward.Amount);
                _virtualCashLabel.gameObject.SetActive(true);
            }
            else
            {
                _virtualCashLabel.gameObject.SetActive(false);
            }
        }

        if (_raceTokensLabel != null)
        {
            if (_rewardInstance.Reward.Units == "UNIT_RACE_TOKENS")
            {
                _raceTokensLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TOKENS", _rewardInstance.Reward.Amount);
                _raceTokensLabel.gameObject.SetActive(true);
            }
            else
            {
                _raceTokensLabel.gameObject.SetActive(false);
            }
        }
    }

    private void RefreshTimeDisplay()
    {
        if (_timerLabel != null)
        {
            // Seconds remaining go through the shared UNIT_TIME formatter on every call, so the
            // text ticks down as Update calls this each frame.
            _timerLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_TIME", _rewardInstance.GetSecondsRemaining());
        }

        // When both objects are assigned, exactly one is active: the timer while the reward is not
        // ready, the collect object once IsReady is true.
        bool isReady = _rewardInstance.IsReady;
        if (_timerObject != null)
            _timerObject.SetActive(isReady == false);

        if (_collectObject != null)
            _collectObject.SetActive(isReady == true);
    }

    private void OnTimedRewardDestroyed(RewardInstance rewardInstance)
    {
        // The parent list is expected to carry a StoreList; if it has none, the row stays in
        // place.
        StoreList storeList = _parentList.GetComponent<StoreList>();
        if (storeList != null)
        {
            storeList.CloseTimedRewardItem(this);
        }
    }

    private void OnTimedRewardChanged(RewardInstance rewardInstance)
    {
        Refresh();
    }

    private void OnTimedRewardStartTimeChanged(RewardInstance rewardInstance)
    {
        RefreshTimeDisplay();
    }

    public void CollectReward()
    {
        if (_rewardInstance == null)
            return;

        _rewardInstance.Collect();
    }
}
