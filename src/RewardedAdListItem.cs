/*
 * A scroll list row for one rewarded ad, identified by a string id. Setting a new id redraws the
 * row from the ad that AdManager returns for it. The title and description texts are the id with
 * _TITLE and _DESC appended, and the amount appears on the cash or race-token label.
 * PlayRewardedAd asks AdManager to play that ad, and its callback only logs the result.
 */
using UnityEngine;
using System;


public class RewardedAdListItem : ScrollListItem
{
    public TypogenicText titleLabel;
    public TypogenicText descLabel;

    [SerializeField]
    private TypogenicText _virtualCashLabel;
    [SerializeField]
    private TypogenicText _raceTokensLabel;

    [SerializeField]
    private MeshFilter _meshFilter;


    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _matPropBlock;
    private string _rewardedAdId;

    void OnEnable()
    {
        Refresh();
    }

    void OnDisable()
    {
    }

    private void InitProperties()
    {
        if (_matPropBlock == null)
            _matPropBlock = new MaterialPropertyBlock();

        if (_meshFilter != null && _meshRenderer == null)
            _meshRenderer = _meshFilter.GetComponent<MeshRenderer>();
    }

    public void SetRewardedAdId(string rewardedAdId)
    {
        // The same id returns at once, so re-setting it costs no redraw.
        if (_rewardedAdId == rewardedAdId)
            return;

        _rewardedAdId = rewardedAdId;
        Refresh();
    }

    void Refresh()
    {
        InitProperties();

        // With no id yet, as when enabled before SetRewardedAdId, or with an id AdManager doesn't
        // know, the labels stay as they were.
        if (String.IsNullOrEmpty(_rewardedAdId))
            return;

        RewardedAd rewardedAd = AdManager.Instance.GetRewardedAd(_rewardedAdId);
        if (rewardedAd == null)
            return;

        if (titleLabel != null)
        {
            titleLabel.Text = _rewardedAdId + "_TITLE";
        }

        if (descLabel != null)
        {
            descLabel.Text = _rewardedAdId + "_DESC";
        }

        if (_virtualCashLabel != null)
        {
            // Unlike timed rewards, an amount of zero or less hides the label even when the unit
            // matches.
            if (rewardedAd.Units == "UNIT_CASH" && rewardedAd.Amount > 0)
            {
                _virtualCashLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_CASH", rewardedAd.Amount);
                _virtualCashLabel.gameObject.SetActive(true);
            }
            else
            {
                _virtualCashLabel.gameObject.SetActive(false);
            }
        }

        if (_raceTokensLabel != null)
        {
            if (rewardedAd.Units == "UNIT_RACE_TOKENS" && rewardedAd.Amount > 0)
            {
                _raceTokensLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TOKENS", rewardedAd.Amount);
                _raceTokensLabel.gameObject.SetActive(true);
            }
            else
            {

                _raceTokensLabel.gameObject.SetActive(false);
            }
        }
    }

    public void PlayRewardedAd()
    {
        AdManager.Instance.PlayRewardedVideoWithCallback(_rewardedAdId, (RewardedAd obj) =>
        {
            Debug.Log("OnRewardedAdCompleted success=" + obj);


        });
    }
}
