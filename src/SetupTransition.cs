/*
 * Tracks how far one setup is blended in. Activate and Deactivate set the direction and fire the
 * setup's show or hide callbacks. Update moves Amount toward 1 or 0 at speed per second and fires
 * the completed callback on arrival. Update also advances the setup's pose unless the state is
 * Deactive.
 */
using UnityEngine;

[System.Serializable]
public class SetupTransition
{
	private enum State
	{
		Activating,
		Active,
		Deactivating,
		Deactive
	}

	public CameraSetupInstance	setup;
	[SerializeField]
	private float 		_amount;
	public float		speed;
	public bool			autoRemove;

	[SerializeField]
	private State		_state = State.Deactive;

	public float		Amount { get { return _amount; } }

	public bool			IsActive { get { return _state == State.Active; } }
	public bool			IsActivating { get { return _state == State.Activating; } }
	public bool			IsDeactivating { get { return _state == State.Deactivating; } }
	public bool			IsDeactive { get { return _state == State.Deactive; } }

	public void Clear()
	{
		setup = null;
		_state = State.Deactive;
		_amount = 0;
		speed = 0;
		autoRemove = false;
	}

	public void Update(Camera camera, float timeDelta)
	{
		if (IsDeactive)
			return;

		setup.UpdateCameraInstance (camera, timeDelta);

		if (IsActivating)
		{
			// At speed 2 and a 0.016 s step, Amount rises by 0.032 per update.
			_amount += speed * timeDelta;

			if (_amount >= 1)
			{
				_amount = 1;

				_state = State.Active;
				
				if (setup.sigShowCompleted != null)
					setup.sigShowCompleted();
			}
		}
		else if (IsDeactivating)
		{
			_amount -= speed * timeDelta;

			if (_amount <= 0)
			{
				_amount = 0;

				_state = State.Deactive;
				
				if (setup.sigHideCompleted != null)
					setup.sigHideCompleted();
			}
		}
	}

	public void Activate(Camera camera)
	{
		_state = State.Activating;

		//force immediate move to correct camera
		setup.nextUpdateImmediate = true;
		// Snaps the setup onto its goal pose before its weight starts to count.
		setup.UpdateCameraInstance (camera, 0);

		if (setup.sigShow != null)
			setup.sigShow();
	}
	
	public void Deactivate()
	{
		_state = State.Deactivating;

		if (setup.sigHide != null)
			setup.sigHide();
	}
}
