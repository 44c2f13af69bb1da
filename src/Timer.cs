/*
 * Counts down from duration after StartTimer and invokes sigOnCompleted in the frame the count
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.Events;

public class Timer : MonoBehaviour {

	public float duration;
	public bool useUnscaledTime;

	[HeaderAttribute("Events")]
	public VoidEvent sigOnCompleted = new VoidEvent();

	[SerializeField]
	[HideInInspector]
	protected float _timer;


	void Start () {
	}
	
	void Update () {
		if (_timer > 0) {
			_timer -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			// Clamping to exactly 0 makes the equality test fire once and stops further counting.
			_timer = Mathf.Max(0.0f, _timer);
			
			if (_timer == 0) {
				sigOnCompleted.Invoke();
			}
		}
	}

	public void StartTimer() {
		_timer = duration;
	}
}
