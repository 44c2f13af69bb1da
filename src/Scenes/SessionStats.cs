using UnityEngine;

/// <summary>
/// Ties the session stats to the game: StatsManager's session starts and finishes with
/// GameManager's, and STAT_SESSION_TIME counts the game time spent racing (race or endless
/// active), which the race and endless results read as the session's time. STAT_ENDLESS_SCORE
/// counts the endless run's overtakes and takedowns, a point each.
/// </summary>
public class SessionStats : MonoBehaviour
{
	bool _isTiming;
	float _time;
	int _endlessScore;

	void OnEnable()
	{
		GameManager.sigSessionStarted += OnSessionStarted;
		GameManager.sigSessionFinished += OnSessionFinished;
	}

	void OnDisable()
	{
		GameManager.sigSessionStarted -= OnSessionStarted;
		GameManager.sigSessionFinished -= OnSessionFinished;
	}

	void Start()
	{
		GameManager.Instance.sigGameStateChanged += OnGameStateChanged;
		EndlessManager.Instance.sigRacerOvertaken += OnEndlessScored;
		EndlessManager.Instance.sigRacerDestroyed += (racer, wasOvertaken) => OnEndlessScored(racer);
	}

	void OnSessionStarted(SessionType session)
	{
		_time = 0f;
		_endlessScore = 0;
		StatsManager.OnSessionStart();
	}

	void OnEndlessScored(VehicleProxy racer)
	{
		_endlessScore++;
		StatsManager.UpdateStat("STAT_ENDLESS_SCORE", _endlessScore);
	}

	void OnSessionFinished(SessionType session, SessionResult result)
	{
		StatsManager.OnSessionFinish();
	}

	void OnGameStateChanged(GameManager.GameState state)
	{
		_isTiming = state == GameManager.GameState.RaceActive || state == GameManager.GameState.EndlessActive;
	}

	void Update()
	{
		if (_isTiming)
		{
			_time += Time.deltaTime;
			StatsManager.UpdateStat("STAT_SESSION_TIME", _time);
		}
	}
}
