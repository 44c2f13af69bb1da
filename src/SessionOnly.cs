/*
 * Shows its GameObject only during the session types listed in showDuringSessions and hides it
 * whenever a session finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SessionOnly : MonoBehaviour
{
    public List<SessionType> showDuringSessions = new List<SessionType>();

	// Use this for initialization
	void Start()
    {
        GameManager.sigSessionStarted += OnSessionStarted;
        GameManager.sigSessionFinished += OnSessionFinished;

        // A session already running before Start has passed its start event, so it is applied here
        // directly.
        if (GameManager.Instance.InSession)
        {
            OnSessionStarted(GameManager.Instance.Session);
        }
    }

    void OnDestroy()
    {
        GameManager.sigSessionStarted -= OnSessionStarted;
        GameManager.sigSessionFinished -= OnSessionFinished;
    }

    void OnSessionStarted(SessionType session)
    {
        bool shouldShow = showDuringSessions.Contains(session);
        // Handlers stay subscribed while the object is inactive, so a later matching session turns
        // it back on.
        gameObject.SetActive(shouldShow);
    }

    void OnSessionFinished(SessionType session, SessionResult result)
    {
        gameObject.SetActive(false);
    }
}
