/*
 * Keeps the effects it starts through ParticleEffectsManager, parented under this transform, and
 * drives their emission from one shared rate. PlayEffect records the spawned object and its
 * ParticleSystem, and StopEffect forgets both before handing the object back to the manager. The
 * rate is a fraction of each system's sustainable rate. It is applied to a system when that system
 * is added, and to all systems whenever SetEmissionRate changes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleController : MonoBehaviour {
	private List<GameObject> _particleEffectGameObjects = new List<GameObject>();
	private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

	[SerializeField]
	private float _emissionRate = 1f;

	public GameObject PlayEffect(ParticleEffect effect, Vector3 position, Vector3 forward, bool localSpace)
	{
		GameObject particleObject = ParticleEffectsManager.Instance.PlayEffect(effect, transform, position, forward, true);
		if (particleObject != null){
			_particleEffectGameObjects.Add(particleObject);

			ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();
			if (particleSystem != null){
				AddParticleSystem(particleSystem);
			}
		}

		return particleObject;
	}

	public void StopEffect(GameObject particleObject)
	{

		ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();
		if (particleSystem != null){
			RemoveParticleSystem(particleSystem);
		}

		_particleEffectGameObjects.Remove(particleObject);
		ParticleEffectsManager.Instance.StopEffect(particleObject);
	}

	public void StopAllEffects()
	{
		// Walks backwards because StopEffect removes the current item from the list.
		for (int i = _particleEffectGameObjects.Count - 1; i >= 0; i--){
			StopEffect(_particleEffectGameObjects[i]);
		}
	}

	public void AddParticleSystem(ParticleSystem particleSystem)
	{
		_particleSystems.Add(particleSystem);
		UpdateEmissionRate(particleSystem);
	}

	public void RemoveParticleSystem(ParticleSystem particleSystem)
	{
		_particleSystems.Remove(particleSystem);
	}

	public void SetEmissionRate(float t)
	{
		if (_emissionRate != t){
			_emissionRate = t;
			UpdateEmissionRates();
		}
	}

	private void UpdateEmissionRates()
	{
		for (int i = 0; i < _particleSystems.Count; i++){
			ParticleSystem particleSystem = _particleSystems[i];
			UpdateEmissionRate(particleSystem);
		}
	}

	private void UpdateEmissionRate(ParticleSystem particleSystem)
	{
		// A rate of zero or less switches emission off but leaves the system playing.
		bool enabled = _emissionRate > 0f ? true : false;

		if (enabled && !particleSystem.isPlaying)
			particleSystem.Play();

		ParticleSystem.EmissionModule emit = particleSystem.emission;
		emit.enabled = enabled;
		// The sustainable rate is maxParticles per lifetime, with lifetimes under one second
		// treated as one. For example, 100 particles at 2 s gives 50 per second, so a rate of 0.5
		// emits 25.
		float relMaxRate = particleSystem.maxParticles / Mathf.Max(1f, particleSystem.startLifetime);
		float rate = _emissionRate * relMaxRate;
		ParticleSystem.MinMaxCurve curve = emit.rate;
		curve.constantMin = rate;
		curve.constantMax = rate;
		emit.rate = curve;
	}
}
