/*
 * Drives a vehicle's engine and effect sounds. Each frame it derives revs as speed over the parent
 * VehiclePhysics' TopSpeed, unless calculateRevs is off, and maps revs through each element's
 * pitch and volume curves. It starts or stops the turn sounds when the turning condition changes.
 * Drift sounds follow the physics' drift begin and end events, and a boost-ready sound plays when
 * boost reaches its maximum during a session.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleAudio : MonoBehaviour
{
	/// <summary>
	/// Input to every element's curves; when computed, it exceeds 1 once speed passes TopSpeed,
	/// since Range only limits the inspector.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float revs;
	
	[System.Serializable]
	public class Element
	{
		public bool mute;
		public AudioSource audioSource;
		/// <summary>
		/// The default curves run linearly from (0,0) to (1,1), so revs 0.5 gives pitch 0.5 and
		/// volume 0.5 times volumeScale.
		/// </summary>
		public AnimationCurve pitchCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve volumeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public float volumeScale = 1.0f;
	}
	
	[SerializeField]
	private List<Element> _elements = new List<Element>();
	
	private Rigidbody _rigidbody;
	
	private VehiclePhysics _vehiclePhysics;
	
	public bool calculateRevs = true;

	[Header("Audio")]
	public SFXPreset driftBeginSFX;
	public SFXPreset driftLoopSFX;
	public SFXPreset driftEndSFX;
	
	private AudioSource _driftLoopSource;

	public SFXPreset turnBeginSFX;
	public SFXPreset turnLoopSFX;
	public SFXPreset turnEndSFX;
	
	[SerializeField]
	private SFXPreset _boostReadySFX;
	
	private AudioSource _turnStartSource;
	private AudioSource _turnLoopSource;
	private bool _isTurning;
		
	// Use this for initialization
	void Start ()
	{
		InitProperties();
		
		_vehiclePhysics.sigDriftBegin += OnDriftBegin;
		_vehiclePhysics.sigDriftEnd += OnDriftEnd;
		_vehiclePhysics.sigBoostChanged += OnBoostChanged;
	}
	
	void InitProperties()
	{
		if (_rigidbody == null) 
		{
			_rigidbody = GetComponentInParent<Rigidbody>();
		}
		
		if (_vehiclePhysics == null) 
		{
			_vehiclePhysics = GetComponentInParent<VehiclePhysics>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(_rigidbody == null || _vehiclePhysics == null)
		{
			return;	
		}
		
		if (calculateRevs) {
			revs = _rigidbody.velocity.magnitude / _vehiclePhysics.TopSpeed;
		}
		
		for(int i = 0; i < _elements.Count; ++i)
		{
			Element element = _elements[i];
			AudioSource source = element.audioSource;
			
			if(source != null)
			{
				source.pitch = element.pitchCurve.Evaluate(revs);
				float volume = 0;
				// A muted element still has its pitch updated; only its volume is forced to 0.
				if(!element.mute)
				{
					volume = element.volumeCurve.Evaluate(revs) * element.volumeScale;
				}
				source.volume = volume;
			}
		}
		
		// Turning needs an undamaged vehicle, IsTurning, and steering beyond 0.5 in either
		// direction, e.g. -0.7 counts and 0.4 does not.
		bool turning = !_vehiclePhysics.IsDamaged && _vehiclePhysics.IsTurning && Mathf.Abs(_vehiclePhysics.InputSteering) > 0.5f;
		if(_isTurning != turning)
		{
			// The end handler runs before the flag flips and the begin handler after it, so each
			// change runs exactly one of them.
			if(_isTurning)
			{
				OnTurnEnd();
			}
			
			_isTurning = turning;
			
			if(_isTurning)
			{
				OnTurnBegin();
			}
		}
	}
	
	private void OnDriftBegin()
	{
		SFXManager.Play3DSFX(driftBeginSFX, transform.position, transform);
		
		_driftLoopSource = SFXManager.SpawnAudioSource(driftLoopSFX, transform.position, transform, true);
		_driftLoopSource.loop = true;
		// The loop is delayed by the begin clip's length so that it starts when that sound ends;
		// with no clip it starts at once.
		float delay = 0;
		if(driftBeginSFX.Clip != null)
		{
			delay = driftBeginSFX.Clip.length;
		}
		_driftLoopSource.PlayDelayed(delay);
	}
	
	private void OnDriftEnd()
	{
		SFXManager.DespawnAudioSource(_driftLoopSource);
		_driftLoopSource = null;
		
		SFXManager.Play3DSFX(driftEndSFX, transform.position, transform);
	}
	
	private void OnTurnBegin()
	{
		_turnStartSource = SFXManager.SpawnAudioSource(turnBeginSFX, transform.position, transform, false);
		_turnStartSource.Play();
		
		_turnLoopSource = SFXManager.SpawnAudioSource(turnLoopSFX, transform.position, transform, false);
		_turnLoopSource.loop = true;
		_turnLoopSource.PlayDelayed(_turnStartSource.clip.length);
	}
	
	private void OnTurnEnd()
	{
		// The end sound plays only once the start clip has finished, so a turn cut short during
		// its start sound gets no end sound.
		if(!_turnStartSource.isPlaying)
		{
			SFXManager.Play3DSFX(turnEndSFX, transform.position, transform);
		}
		
		SFXManager.DespawnAudioSource(_turnStartSource);
		_turnStartSource = null;
		
		SFXManager.DespawnAudioSource(_turnLoopSource);
		_turnLoopSource = null;
	}
	
	private void OnBoostChanged(VehiclePhysics vehiclePhysics, float boostAmount, float maxBoostAmount)
	{
		// Equality is exact, so the sound plays only when the reported amount equals the maximum,
		// and never while the session is None.
		if(boostAmount == maxBoostAmount && GameManager.Instance.Session != SessionType.None)
		{
			SFXManager.PlaySFX(_boostReadySFX);
		}
	}
}
