/*
 * End-of-race reward screen. Show works out the cash prize from the race and finishing place, then
 * sets animator flags for a medal step and a mission step. OnMedalPrizeStart and
 * OnMissionPrizeStart publish the running prize to RACE_PRIZE and mark their step started. Update
 * waits until the prize label stops animating and _endDuration more seconds pass, then ends the
 * running steps and hides the screen. When hiding completes, the prize is added to the player's
 * cash.
 */
using UnityEngine;

public class RaceWinScreen : UIScreen
{
    private int _cashPrize = 0;

    [SerializeField]
    private TransientLabel _cashPrizeLabel;
    [SerializeField]
    private float _endDuration = 1.0f;
    [SerializeField]
    private SFXPreset _sfxYeeeaaaaah;
    [SerializeField]
    private SFXPreset _sfxMedalImpact;
    [SerializeField]
    private SFXPreset _sfxMissionShow;
    [SerializeField]
    private SFXPreset _sfxMissionComplete;

    private Race _race;
    private int _racePosition;

    /// <summary>
    /// Each step has need, started and finished flags; a step counts as running from started until
    /// finished.
    /// </summary>
    private bool _needsMedalPrize = false;
    private bool _medalPrizeStarted = false;
    private bool _medalPrizeFinished = false;
    private bool _needsMissionPrize = false;
    private bool _missionPrizeStarted = false;
    private bool _missionPrizeFinished = false;

    private float _endTimer = 0;
    /// <summary>
    /// Finishing at or below a place already reached pays a quarter.
    /// </summary>
    private float _prizeMoneyReductionScale = 0.25f;

    protected override void Awake()
    {
        base.Awake();

        sigHideCompleted += OnScreenHideCompleted;
    }

    void Update()
    {
        if (IsHiding || IsHidden)
        {
            return;
        }

        bool areAnySeqsEnabled = false;
        if (_needsMedalPrize && _medalPrizeStarted && !_medalPrizeFinished)
        {
            areAnySeqsEnabled = true;
        }

        if (_needsMissionPrize && _missionPrizeStarted && !_missionPrizeFinished)
        {
            areAnySeqsEnabled = true;
        }

        // The end timer grows only while a step runs and the label is still, and it is reset when
        // each step starts; with a duration of 1, a step ends one second after the counting stops.
        if (areAnySeqsEnabled && !_cashPrizeLabel.IsAnimating)
        {
            _endTimer += Time.deltaTime;
            if (_endTimer > _endDuration)
            {
                // Both checks run in the same frame, so two running steps end together.
                if (_needsMedalPrize && _medalPrizeStarted && !_medalPrizeFinished)
                {
                    _medalPrizeFinished = true;
                    Animator.SetBool("ShowMedal", false);

                    // With no mission step to follow, the medal step hides the screen.
                    if (!_needsMissionPrize)
                    {
                        Hide();
                    }
                }
                if (_needsMissionPrize && _missionPrizeStarted && !_missionPrizeFinished)
                {
                    _missionPrizeFinished = true;
                    Animator.SetBool("ShowMissionComplete", false);

                    Hide();
                }
            }
        }
    }

    public void Show(Race race, int racePosition, bool missionComplete)
    {
        _needsMedalPrize = false;
        _medalPrizeStarted = false;
        _medalPrizeFinished = false;
        _needsMissionPrize = false;
        _missionPrizeStarted = false;
        _missionPrizeFinished = false;

        _cashPrize = 0;

        _race = race;
        _racePosition = racePosition;

        // Places are zero-based, so only places 0 to 2 earn a medal.
        _needsMedalPrize = (_racePosition < 3);
        _needsMissionPrize = missionComplete;

        // First place pays PrizeMoney, second half and third a quarter, with integer division:
        // 1000 gives 1000, 500 and 250, and 999 gives 999, 499 and 249.
        int[] raceCashPrize = new int[3];
        raceCashPrize[0] = race.PrizeMoney;
        raceCashPrize[1] = race.PrizeMoney / 2;
        raceCashPrize[2] = race.PrizeMoney / 4;

        if (racePosition >= 0 && racePosition < raceCashPrize.Length)
        {
            _cashPrize = raceCashPrize[racePosition];
        }

        // Improving a past best pays only what the old place's prize lacked: old third to new first
        // pays 1000 minus 250, so 750.
        if (race.BestPosition > racePosition)
        {
            // Subtract out old prize
            if (race.BestPosition < raceCashPrize.Length)
            {
                // An old place outside the table, such as 5, subtracts nothing; a race never
                // placed has BestPosition below 0, fails both tests and pays the full prize.
                _cashPrize -= raceCashPrize[race.BestPosition];
            }
        }
        else if (race.BestPosition >= 0) // Had complished this race at a place already.
        {
            // Equal to or worse than the old best: second place again on 1000 pays 500 times 0.25,
            // which is 125.
            _cashPrize = (int)(_cashPrize * _prizeMoneyReductionScale);
        }

        // RACE_PRIZE starts at 0 and rises only when a step starts.
        Transient.SetInt("RACE_PRIZE", 0);

        UIScreenManager.Instance.SetScreen(this);

        Animator.SetBool("ShowMedal", _needsMedalPrize);
        Animator.SetBool("ShowMissionComplete", _needsMissionPrize);
    }

    public void OnMedalPrizeStart()
    {
        Transient.SetInt("RACE_PRIZE", _cashPrize);
        _medalPrizeStarted = true;
        _endTimer = 0;
    }

    public void OnMissionPrizeStart()
    {
        // Always double race win prize.
        if (_racePosition == 0)
        {
            _cashPrize *= 2;
        }
        else
        {
            // Any other place adds MissionPrize, so third place on 1000 with a 300 mission prize
            // pays 250 plus 300, which is 550.
            _cashPrize += _race.MissionPrize;
        }

        Transient.SetInt("RACE_PRIZE", _cashPrize);
        _missionPrizeStarted = true;
        _endTimer = 0;
    }

    private void OnScreenHideCompleted(UIScreen screen)
    {
        // The prize paid is whatever it stands at when hiding completes, so the mission bonus is
        // included only if that step started.
        GameManager.Instance.player.IncrementCash(_cashPrize, false);
    }

    public void PlaySfxYeeeaaah()
    {
        SFXManager.PlaySFX(_sfxYeeeaaaaah);
    }

    public void PlaySfxMedalImpact()
    {
        SFXManager.PlaySFX(_sfxMedalImpact);
    }

    public void PlaySfxMissionShow()
    {
        SFXManager.PlaySFX(_sfxMissionShow);
    }

    public void PlaySfxMissionComplete()
    {
        SFXManager.PlaySFX(_sfxMissionComplete);
    }
}
