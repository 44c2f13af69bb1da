// Stand-in for UnityEngine.Animator (engine): bool parameters play the clips the scene code registers with AddClip; a clip's animation events call their methods on the GameObject once its length has played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2,
	}

	public class Animator : Behaviour
	{
		[Serializable]
		public class Clip
		{
			public string parameter;
			public bool value;
			public float length;
			public string[] eventMethods;
		}

		class Playing
		{
			public Clip clip;
			public float time;
		}

		// Animators whose GameObject is active and which are enabled.
		internal static readonly List<Animator> s_active = new List<Animator>();

		[SerializeField] List<Clip> _clips = new List<Clip>();
		public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;
		public float speed = 1f;

		[NonSerialized] Dictionary<string, bool> _boolValues;
		[NonSerialized] List<Playing> _playingClips;

		Dictionary<string, bool> _bools => _boolValues ?? (_boolValues = new Dictionary<string, bool>());
		List<Playing> _playing => _playingClips ?? (_playingClips = new List<Playing>());

		// Stand-in only: what the Unity editor's animator controller held.
		public void AddClip(string parameter, bool value, float length, params string[] eventMethods)
		{
			_clips.RemoveAll(c => c.parameter == parameter && c.value == value);
			_clips.Add(new Clip { parameter = parameter, value = value, length = length, eventMethods = eventMethods ?? new string[0] });
		}

		public bool GetBool(string name)
		{
			return _bools.TryGetValue(name, out bool value) && value;
		}

		public void SetBool(string name, bool value)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogWarning("Animator is not playing an AnimatorController (" + name + ")");
				return;
			}
			if (GetBool(name) == value)
				return;
			_bools[name] = value;
			// A new value leaves the state that parameter drove.
			_playing.RemoveAll(p => p.clip.parameter == name);
			var clip = _clips.Find(c => c.parameter == name && c.value == value);
			if (clip != null)
				_playing.Add(new Playing { clip = clip, time = 0f });
		}

		public void Update(float deltaTime)
		{
			Advance(deltaTime * speed);
		}

		void Advance(float dt)
		{
			if (_playing.Count == 0)
				return;
			var finished = new List<Clip>();
			foreach (var p in _playing.ToArray())
			{
				p.time += dt;
				if (p.time >= p.clip.length)
				{
					_playing.Remove(p);
					finished.Add(p.clip);
				}
			}
			foreach (var clip in finished)
			{
				foreach (var method in clip.eventMethods)
				{
					if (!isActiveAndEnabled)
						return;
					Engine.SendMessage(gameObject, method, null);
				}
			}
		}

		// Like Unity's default (keepAnimatorStateOnDisable off): an animator starts from default parameters each time it is enabled.
		internal override void EngineEnable()
		{
			_boolValues = null;
			_playingClips = null;
			if (!s_active.Contains(this))
				s_active.Add(this);
		}

		internal override void EngineDisable()
		{
			s_active.Remove(this);
			_boolValues = null;
			_playingClips = null;
		}

		internal override void EngineDestroy()
		{
			EngineDisable();
		}

		internal static void StepAll(float dt, float unscaledDt)
		{
			foreach (var animator in s_active.ToArray())
			{
				if (animator != null && animator.isActiveAndEnabled)
					animator.Advance((animator.updateMode == AnimatorUpdateMode.UnscaledTime ? unscaledDt : dt) * animator.speed);
			}
		}
	}
}
