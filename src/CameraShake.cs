/*
 * Wobbles its transform's local position and angles. Each channel eases with SmoothStep between
 * random points on the unit sphere, scaled by its amount, and snaps back to zero when its amount
 * is zero or less. CameraFollow disables it and calls DoUpdate itself.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	float _subShakePosTimer;
	float _subShakeRotTimer;
	Vector3 _lastSubShakePos, _nextSubShakePos;
	Vector3 _lastSubShakeRot, _nextSubShakeRot;

	public float shakePosAmount = 0.7f;
	public float shakeRotAmount = 0.7f;


	public float subShakePosDuration = 0.2f;
	/// <summary>
	/// Length of the current hop; used as 0.1 before the first hop is chosen.
	/// </summary>
	float _subShakePosDuration = 0.1f;

	public float subShakeRotDuration = 0.2f;
	float _subShakeRotDuration = 0.1f;

	void LateUpdate ()
	{
		if (enabled == false)
			return;

		DoUpdate ();
	}

	public void DoUpdate ()
	{
		if (shakePosAmount > 0)
		{
			// position shake
			_subShakePosTimer += Time.deltaTime;

			if (_subShakePosTimer > _subShakePosDuration)
			{
				_subShakePosTimer = 0f;
				// Both points start at zero, so the first hop leaves from the centre.
				_lastSubShakePos = _nextSubShakePos;
				_nextSubShakePos = UnityEngine.Random.onUnitSphere;
				// Hop time scales with hop length so motion speed stays roughly even: a full
				// 2-unit hop at 0.2 takes 0.4 s.
				_subShakePosDuration = subShakePosDuration * (_nextSubShakePos - _lastSubShakePos).magnitude;
			}

			float posAlpha = Mathf.SmoothStep ( 0f, 1f, _subShakePosTimer / _subShakePosDuration);
			Vector3 subShakePos = Vector3.Lerp (_lastSubShakePos, _nextSubShakePos, posAlpha);
			transform.localPosition = subShakePos * shakePosAmount;
		}
		else
		{
			transform.localPosition = Vector3.zero;
		}

		if (shakeRotAmount > 0)
		{
			// rotation shake
			_subShakeRotTimer += Time.deltaTime;

			if (_subShakeRotTimer > _subShakeRotDuration)
			{
				_subShakeRotTimer = 0f;
				_lastSubShakeRot = _nextSubShakeRot;
				_nextSubShakeRot = UnityEngine.Random.onUnitSphere;
				_subShakeRotDuration = subShakeRotDuration * (_nextSubShakeRot - _lastSubShakeRot).magnitude;
			}

			float rotAlpha = Mathf.SmoothStep ( 0f, 1f, _subShakeRotTimer / _subShakeRotDuration);
			Vector3 subShakeRot = Vector3.Lerp (_lastSubShakeRot, _nextSubShakeRot, rotAlpha);

			transform.localEulerAngles = subShakeRot * shakeRotAmount;
		}
		else
		{
			transform.localEulerAngles = Vector3.zero;
		}
	}
}
