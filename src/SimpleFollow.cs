/*
 * Moves this object toward the target's position plus offset, taken in the target's space, and
 * turns its forward toward the target's heading. This runs in the update phase that updateMode
 * picks. Each step eases by speed times frame time, clamped to 1. A speed of zero or less snaps at
 * once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SimpleFollow : MonoBehaviour {

	public Transform transformToFollow;

	public float translateSpeed = 1.0f;
	public float rotateSpeed = 1.0f;
	public enum UpdateMode {
		NormalUpdate,
		LateUpdate,
		PhysicsUpdate
	};
	public UpdateMode updateMode = UpdateMode.LateUpdate;
	public bool rotateX = false;
	public Vector3 offset;
	[SerializeField]
	[HideInInspector]
	private Vector3 _velocity;
	public bool useUnscaledTime;

	void Start() {
	}

	void Update()
	{
		if (updateMode == UpdateMode.NormalUpdate)
			DoUpdate();
	}

	void LateUpdate()
	{
		if (updateMode == UpdateMode.LateUpdate)
			DoUpdate();
	}

	void FixedUpdate()
	{
		if (updateMode == UpdateMode.PhysicsUpdate)
			DoUpdate();
	}

	void DoUpdate()
	{
		if (transformToFollow == null)
			return;

		float deltaTime = Time.deltaTime;
		if (useUnscaledTime)
			deltaTime = Time.unscaledDeltaTime;

		bool debug = false;

		Vector3 euler = transformToFollow.rotation.eulerAngles;
		// Without rotateX the target's pitch is dropped, keeping the follower level.
		if (!rotateX)
			euler.x = 0;
		Vector3 rotTFollow = Quaternion.Euler(euler) * Vector3.forward;

		Vector3 posTFollow = transformToFollow.position + transformToFollow.TransformVector(offset);
		
		// positon
		if (translateSpeed > 0 && !debug) {
			// For example, translateSpeed 5 at 0.02 s closes 10% of the remaining gap each frame.
			float f = Mathf.Clamp01(translateSpeed * deltaTime);
			transform.position = Vector3.Lerp(transform.position, posTFollow, f);
		} else {
			transform.position = posTFollow;
		}
		
		// rotation
		if (rotateSpeed > 0 && !debug) {
			float f = Mathf.Clamp01(rotateSpeed * deltaTime);
			transform.forward = Vector3.Slerp(transform.forward, rotTFollow, f);
		} else {
			transform.forward = rotTFollow;
		}
	}
}
