using UnityEngine;

/// <summary>
/// Smooths a visual child between physics steps: the body moves only in FixedUpdate, and the
/// target is drawn between the last two stepped poses.
/// </summary>
public class FixedUpdateInterpolation : MonoBehaviour
{
	[SerializeField]
	Transform _target;

	Vector3 _targetLocalPosition;
	Quaternion _targetLocalRotation = Quaternion.identity;
	Vector3 _prevPosition;
	Vector3 _position;
	Quaternion _prevRotation = Quaternion.identity;
	Quaternion _rotation = Quaternion.identity;
	float _timeSinceStep;

	void Awake()
	{
		if (_target != null)
		{
			_targetLocalPosition = _target.localPosition;
			_targetLocalRotation = _target.localRotation;
		}
		Reinit();
	}

	// Forgets the stepped history, after a teleport or respawn.
	public void Reinit()
	{
		_prevPosition = _position = transform.position;
		_prevRotation = _rotation = transform.rotation;
		_timeSinceStep = 0;
		Apply(1f);
	}

	// Moves the stepped history with the world when the floating origin shifts.
	public void OnTranslate(Vector3 delta)
	{
		_prevPosition += delta;
		_position += delta;
	}

	void FixedUpdate()
	{
		_prevPosition = _position;
		_prevRotation = _rotation;
		_position = transform.position;
		_rotation = transform.rotation;
		_timeSinceStep = 0;
	}

	void LateUpdate()
	{
		_timeSinceStep += Time.deltaTime;
		Apply(Mathf.Clamp01(_timeSinceStep / Time.fixedDeltaTime));
	}

	void Apply(float t)
	{
		if (_target == null)
		{
			return;
		}

		Vector3 position = Vector3.Lerp(_prevPosition, _position, t);
		Quaternion rotation = Quaternion.Slerp(_prevRotation, _rotation, t);
		_target.position = position + rotation * _targetLocalPosition;
		_target.rotation = rotation * _targetLocalRotation;
	}
}
