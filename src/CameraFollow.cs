/*
 * Drives one camera rig from a stack of CameraSetupInstance objects, each wrapped in a pooled
 * SetupTransition whose weight fades in or out. AddSetup makes a setup the goal and fades every
 * other one out. RemoveSetup fades one out and, if it was the current goal, reactivates the next
 * remaining one. DoUpdate runs from LateUpdate or FixedUpdate, depending on updateMode, and writes
 * a weighted mean of the setups' pose, lens, shake and post-processing values onto this transform,
 * the camera and its optional effect components.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CameraFollow : MonoBehaviour, IScriptReloadListener
{
	public enum UpdateMode
	{
		LateUpdate,
		PhysicsUpdate
	}

	public Transform target;
	public Rigidbody targetRigidbody;

	// INSPECTOR
	public float defaultInterpDuration = 0.5f;
	[SerializeField]
	private CameraSetupInstance _setup;
	public UpdateMode updateMode = UpdateMode.LateUpdate;

	[SerializeField]
	protected Pool<SetupTransition> _transitions;
	[SerializeField]
	protected List<SetupTransition> _activeTransitions;

	public Camera _camera;
	private CameraShake _cameraShake;
	private SimpleUberPostProcess _motionBlur;
	private UnityStandardAssets.ImageEffects.DepthOfFieldDeprecated _depthOfField;
	
	void Awake()
	{
		// Clear is registered as the pool's ClearFunc; it resets a transition's setup, state,
		// amount, speed and autoRemove.
		_transitions = new Pool<SetupTransition>(true);
		_transitions.ClearFunc = (SetupTransition transition) =>
		{
			transition.Clear();
		};

		_activeTransitions = _transitions.Active;
	}

	void Start()
	{
		UpdateComponentRefs();

		//add this setup explicitly
		CameraSetupInstance setup = _setup;
		// _setup is cleared first because AddSetup returns early when given the instance it
		// already holds.
		_setup = null;
		AddSetup (setup, 0);
	}

	public void OnScriptReload()
	{
		UpdateComponentRefs();
	}

	void UpdateComponentRefs()
	{
		if (_camera == null)
		{
			_camera = Camera.main;
		}

		_cameraShake = _camera.GetComponent<CameraShake> ();

		if (_cameraShake != null)
		{
			// With the shake disabled it no longer runs from its own LateUpdate, so DoUpdate
			// drives it after pushing this frame's amounts into it.
			_cameraShake.enabled = false;
		}

		_motionBlur = _camera.GetComponent<SimpleUberPostProcess>();
		_depthOfField = _camera.GetComponent<UnityStandardAssets.ImageEffects.DepthOfFieldDeprecated>();
	}

	void LateUpdate()
	{
		if (updateMode == UpdateMode.LateUpdate)
		{
			DoUpdate();
		}
	}

	void FixedUpdate()
	{
		if (updateMode == UpdateMode.PhysicsUpdate)
		{
			DoUpdate();
		}
	}

	void DoUpdate()
	{
		// Unscaled time keeps the camera moving while Time.timeScale is slowed or zero.
		float timeDelta = Time.unscaledDeltaTime;
		
		// With no transitions only position, rotation, field of view, orthographic size and shake
		// follow _setup; far clip and post-processing keep their last blended values.
		if (_transitions == null || _transitions.Active.Count == 0)
		{
			if (_setup == null)
				return;

			// no active transitions, continue updating the camera for current setup
			_setup.UpdateCameraInstance (_camera, timeDelta);	
			this.transform.position = _setup.Position;
			this.transform.rotation = _setup.Rotation;

			_camera.fieldOfView = _setup.fieldOfView;
			_camera.orthographicSize = _setup.orthographicSize;

			UpdateCameraShake (_setup.setup.shakePosAmount, _setup.setup.shakePosDuration, _setup.setup.shakeRotAmount, _setup.setup.shakeRotDuration);
		}
		else
		{
			UpdateTransitions (timeDelta);
		}

		if (_cameraShake != null)
		{
			_cameraShake.DoUpdate ();
		}
	}

	/// <summary>
	/// Moves each listed setup's stored position by delta; UpdateCameraInstance lerps from that
	/// stored position, so this shifts the start of the lerp as well.
	/// </summary>
	public void OnTranslate(Vector3 delta)
	{
		for (int i = 0; i < _transitions.Active.Count; ++i)
		{
			SetupTransition transition = _transitions.Active[i];
			transition.setup.SetPosition (transition.setup.Position + delta);
		}
	}
	
	/// <summary>
	/// Adds the setup.
	/// </summary>
	/// <param name="setup">Setup.</param>
	public void AddSetup(CameraSetupInstance setup, float interpDuration)
	{		
		if (setup == null)
		{
			return;
		}

		if (_setup == setup)
		{
			return;
		}

		_setup = setup;
		// A negative duration selects defaultInterpDuration, and speed is its inverse: 0.5 s gives
		// 2 units of Amount per second.
		interpDuration = interpDuration < 0 ? defaultInterpDuration : interpDuration;
		
		float activateSpeed = 1 / interpDuration;
		
		// A setup already in the stack, for example one still fading out, reuses its transition
		// and fades back in from its current Amount. A new one is told to snap on its first
		// update.
		SetupTransition transition = FindTransition(setup);

		if (transition == null)
		{
			transition = _transitions.Take ();
			transition.setup = setup;
			setup.nextUpdateImmediate = true;
		}

		//deactivate any other transitions
		for (int i=0; i < _transitions.Active.Count; ++i)
		{
			// Others fade out at the new one's fade-in speed and keep their autoRemove flag, so
			// ones added here stay listed at zero weight as candidates for GetNextTransition.
			if (_transitions.Active[i] == transition)
				continue;

			_transitions.Active[i].Deactivate();
			_transitions.Active[i].speed = activateSpeed;
		}

		transition.Activate (_camera);
		transition.speed = activateSpeed;
		transition.autoRemove = false;
	}
	
	public SetupTransition GetActiveTransition()
	{
		for (int i = 0; i < _transitions.Active.Count; ++i)
		{
			SetupTransition transition = _transitions.Active [i];

			if (transition.IsActivating || transition.IsActive)
			{
				return transition;
			}
		}

		return null;
	}

	//get the next setup down the list
	SetupTransition GetNextTransition(SetupTransition fromTransition)
	{
		// Scans from the end for a transition of another setup not flagged for auto-removal; null
		// if none qualify.
		SetupTransition nextTransition = null;

		for (int i = _transitions.Active.Count - 1; i >= 0; --i)
		{
			SetupTransition transition = _transitions.Active [i];

			if (transition.setup == fromTransition.setup)
				continue;

			if (transition.autoRemove == false)
			{
				nextTransition = _transitions.Active [i];
				break;
			}
		}

		return nextTransition;
	}
	
	/// <summary>
	/// Removes the setup.
	/// </summary>
	/// <param name="setup">Setup.</param>
	public void RemoveSetup(CameraSetupInstance setup, float transitionDuration)
	{		
		SetupTransition transition = FindTransition(setup);

		if (transition == null)
		{
			Debug.LogError("Attempting to remove inactive CameraSetup - " + setup.gameObject.name);
			return;
		}

		//are we trying to remove the current active transition?
		SetupTransition currentTransition = GetActiveTransition();

		// Removing the current goal makes the next remaining setup the goal and restarts its
		// fade-in at the speed it was last given; if none remains, _setup keeps the removed one.
		if (currentTransition == transition)
		{
			//grab the next setup down the stack and use that for our goal
			SetupTransition nextTransition = GetNextTransition(transition);
			
			if (nextTransition != null)
			{
				_setup = nextTransition.setup;
				nextTransition.Activate(_camera);
			}
		}

		transitionDuration = transitionDuration < 0 ? defaultInterpDuration : transitionDuration;
		float speed = 1 / transitionDuration;
		
		//trigger transition out
		if (transition.IsActive || transition.IsActivating)
		{
			transition.Deactivate ();
			transition.speed = speed;
		}

		//remove transition from stack when finished
		if (transition.IsDeactive)
		{
			// Already idle, so handed straight back; otherwise it is flagged for UpdateTransition
			// to return once its fade-out reaches zero.
			_transitions.Return (transition);
		}
		else
		{
			transition.autoRemove = true;
		}
	}

	SetupTransition FindTransition(CameraSetupInstance setup)
	{
		SetupTransition transition = null;

		for (int i = 0; i < _transitions.Active.Count; ++i)
		{
			if (_transitions.Active [i].setup == setup)
			{
				transition = _transitions.Active [i];
				break;
			}
		}

		return transition;
	}

	void UpdateTransitions(float timeDelta)
	{
		if (_transitions == null)
			return;

		//update individual transition states
		//and remove any that have ended
		for (int i = _transitions.Active.Count-1; i >= 0; --i)
		{
			// Runs backwards so that returning an entry to the pool cannot shift entries not yet
			// visited.
			UpdateTransition( _transitions.Active[i], timeDelta);
		}
		
		//build average setup output model
		Vector3 averagePos = Vector3.zero;
		Quaternion averageRot = Quaternion.identity;
		
		float averageFov = 0;
		float averageOrthoSize = 0;
		
		float averageBlur = 0;
		float averageBrightness = 0;
		float averageContrast = 0;
		float averageVignette = 0;
		float averageFarClipPlane = 0;
		CameraSetup.DOFSettings averageDofSettings = new CameraSetup.DOFSettings();

		float averageShakePosAmount = 0;
		float averageShakePosDuration = 0;
		float averageShakeRotAmount = 0;
		float averageShakeRotDuration = 0;

		float totalTransitionAmount = 0;
		float maxTransitionAmount = 0;

		for (int i = 0; i < _transitions.Active.Count; ++i)
		{
			SetupTransition transition = _transitions.Active [i];

			//dont process inactive transitions
			if (transition.IsDeactive)
				continue;

			CameraSetupInstance setup = transition.setup;
			
			//calculate blend
			float blendAmount = Mathf.SmoothStep (0,1, transition.Amount);
			
			// This is a running weighted mean: blend is the smoothed weight over the weights
			// summed so far. Weights 1 then 0.5 give blends 1 and 1/3, so the result is 2/3 of the
			// first setup and 1/3 of the second. The first blend of 1 discards the zero and
			// identity start values.
			totalTransitionAmount += blendAmount;
			float blend = blendAmount / totalTransitionAmount;
			blend = Mathf.Clamp01(blend);
			
			averagePos = Vector3.Lerp (averagePos, setup.Position, blend);
			averageRot = Quaternion.Slerp (averageRot, setup.Rotation, blend);

			averageFov = Mathf.Lerp (averageFov, setup.fieldOfView, blend);
			averageOrthoSize = Mathf.Lerp (averageOrthoSize, setup.orthographicSize, blend);

			averageBlur = Mathf.Lerp (averageBlur, setup.setup.blurAmount, blend);
			averageBrightness = Mathf.Lerp (averageBrightness, setup.setup.Brightness, blend);
			averageContrast = Mathf.Lerp (averageContrast, setup.setup.Contrast, blend);
			averageVignette = Mathf.Lerp (averageVignette, setup.setup.Vignette, blend);
			averageFarClipPlane = Mathf.Lerp (averageFarClipPlane, setup.setup.farClipPlane, blend);
			averageDofSettings = CameraSetup.DOFSettings.Lerp (averageDofSettings, setup.setup.dofSettings, blend);

			averageShakePosAmount = Mathf.Lerp(averageShakePosAmount, setup.setup.shakePosAmount, blend);
			averageShakePosDuration = Mathf.Lerp (averageShakePosDuration, setup.setup.shakePosDuration, blend);
			averageShakeRotAmount = Mathf.Lerp(averageShakeRotAmount, setup.setup.shakeRotAmount, blend);
			averageShakeRotDuration = Mathf.Lerp (averageShakeRotDuration, setup.setup.shakeRotDuration, blend);

			// The first counted setup gets blend 1, and later blends never exceed it, so target
			// becomes that setup's target.
			if (blend > maxTransitionAmount)
			{
				maxTransitionAmount = blend;
				target = setup.target;
			}
		}
		
		//apply average output model to camera
		this.transform.position = averagePos;
		this.transform.rotation = averageRot;
		
		_camera.fieldOfView = averageFov;
		_camera.orthographicSize = averageOrthoSize;
		_camera.farClipPlane = averageFarClipPlane;

		UpdateCameraShake (averageShakePosAmount, averageShakePosDuration, averageShakeRotAmount, averageShakeRotDuration);
		
		if (_motionBlur != null)
		{
			_motionBlur.MotionBlur = averageBlur;
			_motionBlur.Brightness = averageBrightness;
			_motionBlur.Contrast = averageContrast;
			_motionBlur.Vignette = averageVignette;
		}

		if (_depthOfField != null)
		{
			_depthOfField.Amount = averageDofSettings.amount;
			_depthOfField.focalSize = averageDofSettings.focalSize;
			_depthOfField.focalPoint = averageDofSettings.focalDistance;
			_depthOfField.smoothness = averageDofSettings.smoothness;

			_depthOfField.enabled = (averageDofSettings.amount > 0f);
		}
	}

	void UpdateCameraShake(float shakePosAmount, float shakePosDuration, float shakeRotAmount, float shakeRotDuration)
	{
		if (_cameraShake != null)
		{
			_cameraShake.shakePosAmount = shakePosAmount;
			_cameraShake.subShakePosDuration = shakePosDuration;
			_cameraShake.shakeRotAmount = shakeRotAmount;
			_cameraShake.subShakeRotDuration = shakeRotDuration;
		}
	}

	void UpdateTransition(SetupTransition transition, float timeDelta)
	{
		transition.Update(_camera, timeDelta);

		//are we finished transitioning?
		if (transition.autoRemove && transition.IsDeactive)
		{
			_transitions.Return (transition);
		}
	}
}
