/*
 * Keeps a list of timed lines. Each Update adds the frame time to every line's age and drops lines
 * older than their duration, walking backwards so a removal skips no entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugLine {
	public Vector3 p0;
	public Vector3 p1;
	public Color color;
	public float time;
	public float duration;

	public bool worldSpace;
}

public class DebugLines : MonoBehaviour {

	public List<DebugLine> lines = new List<DebugLine>();

	public bool onlyShowWhenSelected = true;

	void Start () {
	}
	
	void Update () {
		if (!enabled)
			return;

		for (int i = lines.Count-1; i >= 0; i--) {
			DebugLine l = lines[i];
			l.time += Time.deltaTime;

			if (l.time > l.duration) {
				lines.RemoveAt(i);
			}
		}
	}

	public void AddLine(Vector3 p0, Vector3 p1, Color color, bool worldSpace, float duration = 2) {
		if (!enabled)
			return;

		DebugLine line = new DebugLine();
		// Lines not in world space are stored in this object's local space.
		if (!worldSpace) {
			p0 = transform.InverseTransformPoint(p0);
			p1 = transform.InverseTransformPoint(p1);
		}
		line.p0 = p0;
		line.p1 = p1;
		line.color = color;
		line.worldSpace = worldSpace;
		line.duration = duration;
		line.time = 0;
		lines.Add(line);
	}
}
