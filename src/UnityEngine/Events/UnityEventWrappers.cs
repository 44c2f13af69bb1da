/*
 * Declares serializable, non-generic UnityEvent subclasses with no argument or with a bool, float,
 * Rigidbody, Collision or GameObject argument, so Unity can show and save them as fields.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events {

	[System.Serializable]
	public class VoidEvent : UnityEvent {

	}
	[System.Serializable]
	public class BoolEvent : UnityEvent<bool> {
		
	}
	[System.Serializable]
	public class FloatEvent : UnityEvent<float> {
		
	}
	[System.Serializable]
	public class RigidbodyEvent : UnityEvent<Rigidbody> {
		
	}
	[System.Serializable]
	public class CollisionEvent : UnityEvent<Collision> {
		
	}
	[System.Serializable]
	public class GameObjectEvent : UnityEvent<GameObject> {
		
	}
}
