/*
 * Holds one touch's id, position, time and phase, which GestureActions took it, and whether it is
 * locked; Clear resets only the last two.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestureTouch {
	public enum State {
		Down,
		Hold,
		Up,
		Cancelled
	}

	public int id;
	public Vector2 position;
	public float timeStamp;
	public State state;
	public List<GestureAction> actions = new List<GestureAction>();
	public bool locked = false;

	public void Clear()
	{
		actions.Clear();
		locked = false;
	}
}
