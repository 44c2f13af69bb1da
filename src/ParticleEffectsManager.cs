/*
 * Pools and plays particle effect prefabs, then returns stopped instances to the pool once their
 * particles have died out. AddEffect registers an effect and preloads its pool. PlayEffect spawns
 * and starts an instance, and StopEffect turns its emission off and queues it for Update to
 * despawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ParticleEffectsManager : SingletonBehaviour<ParticleEffectsManager> {
    [SerializeField]
    private List<ParticleEffect> _preloadEffects = new List<ParticleEffect>();

    private List<ParticleEffect> _effects = new List<ParticleEffect>();

    private List<GameObject> _despawn = new List<GameObject>();

    void Start() {
        for (int i = 0; i < _preloadEffects.Count; i++) {
            AddEffect(_preloadEffects[i]);
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the next entry; each object waits here until its
    /// last live particle is gone.
    /// </summary>
    void Update () {
        for (int i = _despawn.Count - 1; i >= 0; i--) {
            GameObject obj = _despawn[i];
            ParticleSystem particle = obj.GetComponent<ParticleSystem>();
            if (particle && particle.particleCount == 0) {
                SimplePool.Despawn(obj);
                _despawn.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A second registration is logged and ignored, so the pool is not preloaded twice.
    /// </summary>
    public void AddEffect(ParticleEffect effect) {
        if (_effects.Contains(effect)) {
            Debug.LogError("Trying to add ParticleEffect twice - " + effect);
            return;
        }

        _effects.Add(effect);
        SimplePool.Preload(effect.prefab, effect.startPoolCount);
    }

    public GameObject PlayEffect(ParticleEffect effect, Transform parent, Vector3 position, Vector3 forward, bool localSpace = false) {
        if (localSpace && parent == null) {
            Debug.LogError("Invalid parent for ParticleEffect");
            return null;
        }

        // With localSpace, position and direction are given relative to parent and are converted
        // to world space before spawning.
        if (localSpace) {
            position = parent.TransformPoint(position);
            forward = parent.TransformVector(forward);
        }

        GameObject obj = SimplePool.Spawn(effect.prefab, position, Quaternion.identity);
        obj.transform.forward = forward;
        obj.transform.SetParent(parent);

        // A squib runs its own timed sequence. A plain particle system only has emission
        // re-enabled, which undoes an earlier StopEffect on a reused pooled instance.
        ParticleSquib squib = obj.GetComponent<ParticleSquib>();
        if (squib) {
            squib.Play();
        }
        else {
            var particle = obj.GetComponent<ParticleSystem>();
            if (particle != null) {
                var main = particle.emission;
                main.enabled = true;
            }
        }

        return obj;
    }

    /// <summary>
    /// An object already queued is refused so it cannot be despawned twice.
    /// </summary>
    public void StopEffect(GameObject particleObject) {
        if (_despawn.Contains(particleObject)) {
            Debug.LogError("Attempting to double despawn! " + particleObject);
            return;
        }

        var emission = particleObject.GetComponent<ParticleSystem>().emission;
        emission.enabled = false;

        _despawn.Add(particleObject);
    }
}
