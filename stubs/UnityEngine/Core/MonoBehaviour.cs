// Stand-in for UnityEngine.MonoBehaviour (engine): a script; its messages are found by name and called by the Engine's player loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _started;
		internal bool _startQueued;
		internal MethodInfo _fixedUpdate;
		internal MethodInfo _update;
		internal MethodInfo _lateUpdate;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (_gameObject == null || !_gameObject.activeInHierarchy || _destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(routine); }
	}
}
