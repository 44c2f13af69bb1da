/*
 * After Play, advances a timer each frame and invokes every event whose window overlaps that
 * frame's step. The window runs from time to time plus duration, and the event gets a progress
 * value from 0 to 1.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

[System.Serializable]
public class TimedEvent {
	public float time;
	public float duration;
	public FloatEvent sigEvent;

	public void Invoke(float progress) {
		sigEvent.Invoke(progress);
	}
}

public class TimedEventScheduler : MonoBehaviour {

	public List<TimedEvent> events;
	
	public bool isRunning;
	public float timer;

	void Start () {
	}
	
	void Update () {
		if (isRunning) {
			float startTimer = timer;
			timer += Time.deltaTime;
			
			for (int i = 0; i < events.Count; i++) {
				TimedEvent evt = events[i];
				float progress = -1.0f;
				
				// For example, an event at 2 s lasting 1 s first fires in a frame from 1.99 to
				// 2.01 with progress 0.01. It last fires in the frame crossing 3 s, with progress
				// 1.
				if (startTimer <= evt.time + evt.duration && evt.time < timer) {
					if (evt.duration > 0) {
						progress = Mathf.Clamp01((timer - evt.time)/evt.duration);
					}
					else {
						progress = 1.0f;
					}
				}
				
				if (progress >= 0) {
					evt.Invoke(progress);
				}
			}
		}
	}
	
	public void Play() {
		this.isRunning = true;
		this.timer = 0;
	}
}
