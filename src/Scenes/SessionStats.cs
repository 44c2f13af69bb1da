using UnityEngine;

/// <summary>
/// The scene's join of the session stats: StatsManager's session starts and finishes with
/// GameManager's, and STAT_SESSION_TIME counts the game time spent racing (race or endless
/// active), which the race and endless results read as the session's time.
/// </summary>
public class SessionStats : MonoBehaviour
{
	bool _isTiming;
	float _time;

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
	}

	void OnSessionStarted(SessionType session)
	{
		_time = 0f;
		StatsManager.OnSessionStart();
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
