/*
 * Tracks a vehicle's health. Collisions work out damage that lowers a target health at once, and
 * Update eases the shown health toward that target while regenerating the target. Health reaching
 * zero fires events, a destroy sound and an explosion squib. FixedUpdate records pre-contact
 * position and velocity, which other vehicles read during their own damage maths. The vehicle
 * touched last is kept for two seconds so a takedown can be credited. Invincibility and
 * per-collider rubbing particles are also managed here.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(VehiclePhysics), typeof(Rigidbody))]
public class VehicleDamage : MonoBehaviour, IScriptReloadListener
{

	/// <summary>
	/// Set in SetTargetHealth so the gap between health and target closes in about
	/// _damageAbsorbDuration.
	/// </summary>
	private float _damageAbsorbSpeed;
	private float _damageAbsorbDuration = 0.2f;

	public ParticleEffect rubbingParticles;
	/// <summary>
	/// Holds one rubbing effect per touching collider; the effect is created on enter and stopped
	/// on exit.
	/// </summary>
	private Dictionary<Collider, GameObject> _colliderToRubbingParticles = new Dictionary<Collider, GameObject>();

	[SerializeField]
	private ParticleSquib _explosionSquib;
	public ParticleSquib ExplosionSquib {
		get{ return _explosionSquib; }
		set{ _explosionSquib = value; }
	}
	public ParticleSquib impactSquib;
	public LayerMask ignoreDamageMask;

	public float maxHealth                      = 10.0f;
	public float regenSpeed                     = 5;
	public float solidCollisionScale	          = 1;

	[SerializeField]
	private float _health;
	public float Health {
		get{ return _health; }
	}
	private float _targetHealth;
	private VehiclePhysics _vehiclePhysics;
	private Rigidbody _rigidbody;
	private DebugLines _debugLines;
	private Vector3 _prevPosition;
	public Vector3 PrevPosition{
		get{ return _prevPosition; }
	}
	private Vector3 _prevVelocity;
	public Vector3 PrevVelocity{
		get{ return _prevVelocity; }
	}
	private VehiclePhysics _lastVehicleTouched;
	public VehiclePhysics LastVehicleTouched{
		get{ return _lastVehicleTouched; }
	}
	private float _lastVehicleDuration 			    = 2;
	private float _lastVehicleTimer;
	private HashSet<VehiclePhysics> touchingVehicles = new HashSet<VehiclePhysics>();

	private float _invincibleTimer;
	public float invincibleDuration             = 4;
	private bool _isInvincible;
	public bool IsInvincible {
		get{ return _isInvincible; }
	}

	public SFXPreset impactSFX;
	private float _timeBetweenImpactAudio       = 0.05f;
	private float _timeSinceLastCollision;

	public SFXPreset destroySFX;

	public System.Action<float, float> sigHealthChanged;
	public System.Action sigZeroHealth;
	public System.Action<bool> sigIsInvincibleChanged;

	public void InitProperties() {
		if( _debugLines == null ) {
			_debugLines = GetComponent<DebugLines>();
		}

		if( _rigidbody == null ) {
			_rigidbody = GetComponent<Rigidbody>();
		}

		if( _vehiclePhysics == null ) {
			_vehiclePhysics = GetComponent<VehiclePhysics>();
		}

	}
		
	private void OnEnable() {
		InitProperties();
		Reinit();
	}

	public void OnScriptReload() {
		InitProperties();
	}

	private void Update() {
		if (!enabled) {
			return;
		}

		// Worked step: health 10, target 6 gives an absorb speed of 4 / 0.2 = 20 per second. An
		// unscaled step of 0.05 moves 1, leaving health at 9. Min stops overshoot, and healthDiff
		// / healthDiffMag restores the sign.
		float healthDiff = _targetHealth - _health;
		float healthDiffMag = Mathf.Abs(healthDiff);
		if (healthDiffMag > 0.01f) {
			float change = Time.unscaledDeltaTime * _damageAbsorbSpeed;
			change = Mathf.Min(healthDiffMag, change);
			change *= healthDiff / healthDiffMag;
			SetHealth(_health + change);
		}


		// Regen stops once the target reaches zero, so a destroyed vehicle does not recover. Each
		// call also resets the absorb speed to the remaining gap over 0.2 s.
		if (_targetHealth > 0) {
			//Regen
			float newTargetHealth = Mathf.Min(_targetHealth + (regenSpeed * Time.deltaTime), maxHealth);
			SetTargetHealth(newTargetHealth);
		}

		
		// Once the timer runs out, the next hit no longer credits that vehicle.
		if (_lastVehicleTimer > 0) {
			_lastVehicleTimer -= Time.deltaTime;
			if (_lastVehicleTimer <= 0) {
				_lastVehicleTouched = null;
			}
		}

		UpdateInvincibility( Time.deltaTime );
	}

	private void UpdateInvincibility( float timeDelta ) {
		if( _isInvincible ) {
			_invincibleTimer -= timeDelta;
			if( _invincibleTimer <= 0 ) {
				SetIsInvincible( false );
			}
		}
	}

	/// <summary>
	/// Passing true restarts the full timer even if already invincible; the event fires only when
	/// the state actually changes.
	/// </summary>
	public void SetIsInvincible( bool isInvincible ) {
		_invincibleTimer = isInvincible ? invincibleDuration : 0;
		if( _isInvincible != isInvincible ) {
			_isInvincible = isInvincible;
			sigIsInvincibleChanged( isInvincible );
		}
	}

	/// <summary>
	/// FixedUpdate runs before the physics step, so these values hold the state from before any
	/// contact resolved in that step.
	/// </summary>
	private void FixedUpdate() {
		_prevPosition = _rigidbody.position;
		_prevVelocity = _rigidbody.velocity;

		_timeSinceLastCollision += Time.deltaTime;
	}

	public void Reinit() {
		InitProperties();
		// Stats take priority over the serialized maxHealth.
		if (_vehiclePhysics != null && _vehiclePhysics.StatsInstance != null) {
			maxHealth = _vehiclePhysics.StatsInstance.MaxHealth;
		}

		SetHealth(maxHealth);
		_targetHealth = maxHealth;

		_lastVehicleTouched = null;
		_lastVehicleTimer = 0;

		//Clear the collider particles
		foreach (KeyValuePair<Collider, GameObject> entry in _colliderToRubbingParticles)
		{
			RemoveRubbingParticlesForCollider(entry.Key, clean:false);
		}
		_colliderToRubbingParticles.Clear();

		touchingVehicles.Clear();
	}

	/// <summary>
	/// Returns true only when this call brings the target to zero. Invincible, already-dead or
	/// non-positive damage changes nothing.
	/// </summary>
	public bool TakeDamage(float damage, VehiclePhysics fromVehicle = null) {
		bool isKilled = false;

		if (_isInvincible || _health <= 0 || damage <= 0) {
			return isKilled;
		}

		SetTargetHealth(_targetHealth - damage);

		if (_targetHealth <= 0) {
			isKilled = true;

			if (fromVehicle != null) {
				fromVehicle.OnOpponentTakedown(_vehiclePhysics);
			}
		}

		return isKilled;
	}


	private void SetTargetHealth(float targetHealth) {
		// A positive target sets a speed that closes the gap in _damageAbsorbDuration. A zero
		// target snaps health straight to zero, so death is immediate rather than eased.
		targetHealth = Mathf.Clamp(targetHealth, 0, maxHealth);
		if (_targetHealth != targetHealth) {
			_targetHealth = targetHealth;
			if (_targetHealth > 0) {
				float diff = Mathf.Abs(_targetHealth - _health);
				_damageAbsorbSpeed = diff / _damageAbsorbDuration;
			} else {
				SetHealth(_targetHealth);
			}
		}
	}

	public void SetHealth(float health) {
		// Events fire only when the clamped value changes, so repeated zero calls do not replay
		// the destroy effects.
		health = Mathf.Clamp(health, 0, maxHealth);
		if (_health != health) {
			_health = health;

			if (sigHealthChanged != null) {
				sigHealthChanged.Invoke(health, maxHealth);
			}

			if( _health == 0 ) {
				if (sigZeroHealth != null) {
					sigZeroHealth.Invoke();
				}

				//Emit
				SFXManager.Play3DSFX(destroySFX, transform.position, transform);

				if (_explosionSquib != null) {
					// Spawned at zero and parented with worldPositionStays false, so the squib
					// sits at the vehicle's origin.
					GameObject squibObj = SimplePool.Spawn(_explosionSquib.gameObject, Vector3.zero, Quaternion.identity);
					squibObj.transform.SetParent(transform, false);

					ParticleSquib squib = squibObj.GetComponent<ParticleSquib>();
					if (squib != null)
					{
						squib.Play();
					}
				}
			}
		}
	}

	private VehicleDamage GetVehicleDamageForCollider(Collision collision) {
		VehicleDamage otherVehicleDamage = collision.gameObject.GetComponent<VehicleDamage>();
		return otherVehicleDamage;
	}

	private float CalculateCollisionMagnitude (Collision collision) {
		Vector3 relVel = collision.relativeVelocity;
		// For a collider without a rigidbody, the vehicle's own velocity is added to the relative
		// velocity.
		if (collision.rigidbody == null) {
			relVel += _rigidbody.velocity;
		}
		float mag = relVel.magnitude;
		// Scales magnitude to a 0.02 s step: a 0.01 s fixed step halves it, and 0.02 leaves it
		// unchanged.
		float timeScale = Time.fixedDeltaTime / 0.02f; //Adjust relative to fixedupdate
		mag *= timeScale;
		return mag;
	}

	private void SetLastVehicleTouched ( VehiclePhysics vehicle ) {
		_lastVehicleTouched = vehicle;
		_lastVehicleTimer = _lastVehicleDuration;
	}

	private void OnHandleCollisionImpact(Collision collision) {
		if (!enabled) { return; }

		if (_health <= 0) {
			//Do nothing
			return;
		}

		float damage = 0;

		VehicleDamage otherDamage = GetVehicleDamageForCollider(collision);
		if (otherDamage != null) {
			VehiclePhysics otherVehicle = otherDamage.GetComponent<VehiclePhysics>();
			touchingVehicles.Add(otherVehicle);

			SetLastVehicleTouched ( otherVehicle );

			damage = CalculateCollisionMagnitude(collision);

			// facingDir points from the other vehicle's previous position to ours. collisionDir
			// points from the other object's transform to the first contact.
			Vector3 facingDir = (_prevPosition - otherDamage.PrevPosition);
			Vector3 collisionDir = collision.contacts[0].point - collision.transform.position;

			float prevFacingImpact = Vector3.Dot(collisionDir.normalized, facingDir.normalized);
			prevFacingImpact = Mathf.Clamp01(prevFacingImpact);

			float velDir = Vector3.Dot(_prevVelocity.normalized, otherDamage.PrevVelocity.normalized);
			// Maps the velocity dot d to (2 - d) / 2. Same heading (1) gives 0.5, perpendicular
			// gives 1, and head-on (-1) gives 1.5.
			velDir = (((1f - velDir) + 1f) * 0.5f);

			facingDir = otherDamage.PrevVelocity;
			float facingImpact = Vector3.Dot(collisionDir.normalized, facingDir.normalized);
			facingImpact = Mathf.Clamp01(facingImpact);


			// If the other vehicle was faster, damage depends on its approach and heading.
			// Otherwise it depends on how head-on our velocity met theirs, clamped so a glancing
			// or trailing hit gives zero.
			if (otherDamage.PrevVelocity.magnitude > _prevVelocity.magnitude) {
				//Get damage based on the other vehicle's facing
				damage *= (prevFacingImpact) * facingImpact * velDir;

			} else {
				//Get damage based on our facing
				damage *= Mathf.Clamp01(Vector3.Dot(-otherDamage.PrevVelocity.normalized, _prevVelocity.normalized));
			}

			if (otherDamage.IsInvincible) {
				// Touching an invincible vehicle deals the full remaining target health, which is
				// always lethal.
				damage = _targetHealth;
			}


			damage = Mathf.Max(0, damage);




			// Tests the other vehicle's layer bit against the mask.
			if ((ignoreDamageMask.value & (1 << otherDamage.gameObject.layer)) != 0) {
				damage = 0;
			}

		} else if (collision.rigidbody == null) {
			//Solid Collision

			damage = CalculateCollisionMagnitude(collision);
			damage *= solidCollisionScale;

			Vector3 dir = Vector3.Lerp(transform.forward, _rigidbody.velocity.normalized, 0.5f);
			Vector3 collisionDir = -collision.contacts[0].normal;
			// Blends forward and velocity direction, then compares with the inward contact normal.
			// Hitting from behind gives a negative result, which the damage > 0 check below
			// discards.
			float impact = Vector3.Dot(dir.normalized, collisionDir.normalized);
			damage *= impact;

			// A vehicle whose up axis points below horizontal takes its whole current health.
			if (Vector3.Dot(Vector3.up, transform.up) < 0) {
				//Collided with a surface on our top, instant death
				damage = _health;
			}

		}

		if (damage > 0) {
			// A wall hit within two seconds of touching a vehicle still credits that vehicle with
			// the takedown.
			TakeDamage(damage, _lastVehicleTouched);
		}


		//Draw debug lines
		if (_debugLines != null) {

			// For each contact, red shows the normal, blue the relative velocity and yellow the
			// impulse, each kept for 4 seconds.
			bool isSolidObject = collision.rigidbody == null;
			float life = 4f;
			for( int i = 0; i < collision.contacts.Length; i++ ) {
				Vector3 p = collision.contacts[i].point;
				Vector3 p2 = p + collision.contacts[i].normal;
				_debugLines.AddLine(p, p2, Color.red, isSolidObject, life);

				p = collision.contacts[i].point;
				p2 = p + collision.relativeVelocity;
				_debugLines.AddLine(p, p2, Color.blue, isSolidObject, life);

				p = collision.contacts[i].point;
				p2 = p + collision.impulse;
				_debugLines.AddLine(p, p2, Color.yellow, isSolidObject, life);
			}
		}
	}


	void OnCollisionEnter(Collision collision) {
		//Check for damage
		VehicleDamage od = GetVehicleDamageForCollider(collision);
		// The impact squib appears only for vehicle-on-vehicle hits, at the first contact point.
		if (od != null && impactSquib != null) {
			//Impact Squib
			GameObject squibObj = SimplePool.Spawn(impactSquib.gameObject, Vector3.zero, Quaternion.identity);
			squibObj.transform.SetParent(transform, false);
			squibObj.transform.position = collision.contacts[0].point;

			ParticleSquib squib = squibObj.GetComponent<ParticleSquib>();
			if (squib != null)
			{
				squib.Play();
			}
		}

		// Impact audio is skipped if the previous collision enter was under 0.05 s ago; the timer
		// resets at the end of this method.
		if (_timeSinceLastCollision >= _timeBetweenImpactAudio) {
			SFXManager.Play3DSFX( impactSFX, collision.contacts[0].point, transform );
		}

		
		OnHandleCollisionImpact(collision);

		if (rubbingParticles != null) {
			GameObject sparkObj = null;
			// Reuses the existing effect for this collider instead of spawning a second one.
			if (_colliderToRubbingParticles.ContainsKey(collision.collider)) {
				sparkObj = _colliderToRubbingParticles[collision.collider];
			} else {
				sparkObj = ParticleEffectsManager.Instance.PlayEffect(rubbingParticles, transform, collision.contacts[0].point, collision.contacts[0].normal, false);
				_colliderToRubbingParticles.Add(collision.collider, sparkObj);
			}

			
				
			ParticleSystem particleSystem = sparkObj.GetComponent<ParticleSystem>();
			if (particleSystem != null) {
				//Center the pivot and resize the particle emission area
				ParticleSystem.ShapeModule shape = particleSystem.shape;

				// Builds a bounding box around all contacts. Its diagonal becomes the emission
				// radius and its centre becomes the effect position.
				Vector3 minPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 maxPoint = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < collision.contacts.Length; i++) {
					ContactPoint contact = collision.contacts[i];
					minPoint = Vector3.Min(minPoint, contact.point);
					maxPoint = Vector3.Max(maxPoint, contact.point);
				}

				shape.radius = (maxPoint - minPoint).magnitude;

				particleSystem.transform.position = Vector3.Lerp(minPoint, maxPoint, 0.5f);
			}
		}

		_timeSinceLastCollision = 0;
	}

	void OnCollisionStay(Collision collision) {
		// While touching another vehicle's rigidbody, damage is handled again on every physics
		// step.
		if (collision.rigidbody == null) {
			return;
		}

		//Check for damage
		VehicleDamage od = GetVehicleDamageForCollider(collision);
		if (od != null) {
			OnHandleCollisionImpact(collision);
		}
	}

	private void OnCollisionExit(Collision collision) {
		RemoveRubbingParticlesForCollider(collision.collider);
		

		VehicleDamage od = GetVehicleDamageForCollider(collision);
		if (od != null) {
			VehiclePhysics otherVehicle = od.GetComponent<VehiclePhysics>();
			// Unlike enter, exit does not clear _lastVehicleTouched; that still waits for its
			// timer.
			touchingVehicles.Remove(otherVehicle);
		}
	}

	private void RemoveRubbingParticlesForCollider(Collider collider, bool clean = true) {
		if (!_colliderToRubbingParticles.ContainsKey(collider)) {
			return;
		}

		GameObject particleObj = _colliderToRubbingParticles[collider];
		ParticleEffectsManager.Instance.StopEffect(particleObj);
		
		// Passing false keeps the entry so the caller can clear the dictionary itself.
		if (clean) {
			_colliderToRubbingParticles.Remove(collider);
		}
	}
}
