// Stand-in for UnityEngine.ParticleSystem (engine): a plain emitter that spawns still particles at its rate while playing and ages them out after their lifetime; the module structs write through to the system as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
		Custom = 2,
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float remainingLifetime;
			public float startLifetime;
		}

		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system) { _system = system; }

			public bool enabled
			{
				get { return _system._emissionEnabled; }
				set { _system._emissionEnabled = value; }
			}

			public MinMaxCurve rate
			{
				get { return _system._emissionRate; }
				set { _system._emissionRate = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem _system;

			internal ShapeModule(ParticleSystem system) { _system = system; }

			public float radius
			{
				get { return _system._shapeRadius; }
				set { _system._shapeRadius = value; }
			}
		}

		/// <summary>
		/// These sub-emitters are only stored. None of them ever fires, whereas Unity spawns their
		/// particles on the birth, collision or death of a parent particle.
		/// </summary>
		public struct SubEmittersModule
		{
			readonly ParticleSystem _system;

			internal SubEmittersModule(ParticleSystem system) { _system = system; }

			public ParticleSystem birth0 { get { return _system._subBirth0; } set { _system._subBirth0 = value; } }
			public ParticleSystem birth1 { get { return _system._subBirth1; } set { _system._subBirth1 = value; } }
			public ParticleSystem collision0 { get { return _system._subCollision0; } set { _system._subCollision0 = value; } }
			public ParticleSystem collision1 { get { return _system._subCollision1; } set { _system._subCollision1 = value; } }
			public ParticleSystem death0 { get { return _system._subDeath0; } set { _system._subDeath0 = value; } }
			public ParticleSystem death1 { get { return _system._subDeath1; } set { _system._subDeath1 = value; } }
		}

		internal static readonly List<ParticleSystem> s_active = new List<ParticleSystem>();

		public float duration = 5f;
		public float startLifetime = 5f;
		public int maxParticles = 1000;
		public bool playOnAwake = true;
		public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;

		[SerializeField] bool _emissionEnabled = true;
		[SerializeField] MinMaxCurve _emissionRate = new MinMaxCurve(10f);
		[SerializeField] float _shapeRadius = 1f;
		[SerializeField] ParticleSystem _subBirth0, _subBirth1, _subCollision0, _subCollision1, _subDeath0, _subDeath1;

		[NonSerialized] List<Particle> _particleList;
		[NonSerialized] bool _playing;
		[NonSerialized] float _emitDebt;

		List<Particle> _particles => _particleList ?? (_particleList = new List<Particle>());

		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public SubEmittersModule subEmitters => new SubEmittersModule(this);

		public bool isPlaying => _playing;
		public int particleCount => _particles.Count;

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var system in Systems(withChildren))
				system._playing = true;
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (var system in Systems(withChildren))
				system._playing = false;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (var system in Systems(withChildren))
				system._particles.Clear();
		}

		public void Emit(int count)
		{
			// Unlike Unity, which scatters new particles over the shape and gives them a start
			// speed, every particle here starts at the origin. The shape radius is kept but never
			// read.
			var origin = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
			for (int i = 0; i < count && _particles.Count < maxParticles; i++)
				_particles.Add(new Particle { position = origin, remainingLifetime = startLifetime, startLifetime = startLifetime });
		}

		// Fast-forwards by t seconds; restart first clears the particles. Like Unity, the system is left paused.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (var system in Systems(withChildren))
			{
				if (restart)
				{
					system._particles.Clear();
					system._emitDebt = 0f;
				}
				system._playing = true;
				// This is one step of t, whereas Unity steps in fixed increments. For example,
				// with rate 10 and lifetime 5, Simulate(10, true, true) leaves 100 fresh
				// particles, each with 5 seconds left. Unity would keep about 50, of mixed ages.
				system.Step(t);
				system._playing = false;
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < maxParticles; i++)
				_particles.Add(particles[i]);
		}

		void Step(float dt)
		{
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				var p = _particles[i];
				p.remainingLifetime -= dt;
				p.position += p.velocity * dt;
				if (p.remainingLifetime <= 0f)
					_particles.RemoveAt(i);
				else
					_particles[i] = p;
			}
			if (_playing && _emissionEnabled)
			{
				_emitDebt += _emissionRate.constantMax * dt;
				int count = (int)_emitDebt;
				_emitDebt -= count;
				Emit(count);
			}
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}

		internal override void EngineEnable()
		{
			_particleList = null;
			_emitDebt = 0f;
			if (!s_active.Contains(this))
				s_active.Add(this);
			if (playOnAwake)
				_playing = true;
		}

		internal override void EngineDisable()
		{
			s_active.Remove(this);
			_playing = false;
			_particles.Clear();
		}

		internal override void EngineDestroy()
		{
			s_active.Remove(this);
		}

		internal static void StepAll(float dt)
		{
			foreach (var system in s_active.ToArray())
			{
				if (system != null)
					system.Step(dt);
			}
		}
	}
}
