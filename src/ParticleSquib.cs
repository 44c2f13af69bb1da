/*
 * Plays a list of particle systems, each after its own delay on a shared timer, plus an optional
 * sound, and returns its object to the pool once all have finished. Play resets the timer and
 * starts the run. Update then fires and tracks each item until none is pending.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleSquib : MonoBehaviour {
    public List<ParticleSquibItem> items;

    public bool isRunning;
    public float timer;

    [SerializeField]
    private SFXPreset _sfx;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    if (isRunning) {
	        float lastTimer = timer;
	        timer += Time.deltaTime;

	        bool complete = true;

	        // Null systems are skipped and do not keep the run open. An item fires on the frame
	        // its delay falls in [lastTimer, timer): with delay 0.5, a frame moving the timer from
	        // 0.4 to 0.52 fires it, and a delay of 0 fires on the first frame. After that it
	        // counts as running until timer passes its delay plus duration.
	        for (int i = 0; i < items.Count; i++) {
	            ParticleSquibItem item = items[i];
	            ParticleSystem psy = item.particleSystem;

	            if (psy == null) {
	                continue;
	            }

	            // play
	            if (item.delay >= lastTimer && item.delay < timer) {

                    ResetParticleSystem(psy);
                    psy.Play();
	                complete = false;
	            }
	            // check
                else if (timer < item.delay + psy.duration) {
                    complete = false;
                }
	        }

	        if (complete) {
	            isRunning = false;
	            if (SimplePool.IsPoolMember(gameObject)) {
	                SimplePool.Despawn(gameObject);
	            }
	        }
	    }
	}

    /// <summary>
    /// Restarts the system at time zero with its children and re-enables emission. It then does the
    /// same for each assigned sub emitter, so a pooled instance replays from the start.
    /// </summary>
    void ResetParticleSystem(ParticleSystem ps) {
        var emission = ps.emission;

        ps.Simulate(0, true, true);
        emission.enabled = true;

        var subEmitters = ps.subEmitters;
        if (subEmitters.birth0 != null) {
            ResetParticleSystem(subEmitters.birth0);
        }
        if (subEmitters.birth1 != null) {
            ResetParticleSystem(subEmitters.birth1);
        }
        if (subEmitters.collision0 != null) {
            ResetParticleSystem(subEmitters.collision0);
        }
        if (subEmitters.collision1 != null) {
            ResetParticleSystem(subEmitters.collision1);
        }
        if (subEmitters.death0 != null) {
            ResetParticleSystem(subEmitters.death0);
        }
        if (subEmitters.death1 != null) {
            ResetParticleSystem(subEmitters.death1);
        }
    }

    public void Play() {
        isRunning = true;
        timer = 0;

        if (_sfx != null) {
            SFXManager.Play3DSFX(_sfx, transform.position, transform);
        }
    }
}

[System.Serializable]
public class ParticleSquibItem {
    public ParticleSystem particleSystem;
    public float delay;
}
