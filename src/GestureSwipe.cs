using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fires one direction signal per finger when the finger travels more than `distance` inches within
/// `timeout` seconds of touching down.
/// </summary>
public class GestureSwipe : GestureAction {
	// ----------------------------------------
	private struct SwipeItem {
		public float timer;
		public Vector2 startPosition;
	}

	// ----------------------------------------
	// public properties
	// ----------------------------------------
	public float distance = 0f;
	public float timeout = 0.1f;

	// signals
	public UnityEngine.Events.VoidEvent sigSwipeUp;
	public UnityEngine.Events.VoidEvent sigSwipeDown;
	public UnityEngine.Events.VoidEvent sigSwipeLeft;
	public UnityEngine.Events.VoidEvent sigSwipeRight;

	// ----------------------------------------
	// private fields
	// ----------------------------------------

	// timer
	private float _timer;

	// this dictionary allows the same swipe object to process several fingers swiping at the
	// same time.  the key is the unique id of the touch.
	private Dictionary<int, SwipeItem> _items = new Dictionary<int, SwipeItem>();

	// ----------------------------------------
	// public methods
	// ----------------------------------------
	public override TouchResponse OnTouchBegin(int id, Vector2 position) {
		SwipeItem item = new SwipeItem();
		item.timer = 0f;
		item.startPosition = position;
		_items[id] = item;

		return TouchResponse.Accept;
	}

	public override TouchResponse OnTouchUpdate(int id, Vector2 position) {
		// Throws if the id was never begun; GestureManager only calls this for touches that went
		// through OnTouchBegin.
		SwipeItem swipeItem = _items[id];
		swipeItem.timer += Time.deltaTime;
		_items[id] = swipeItem;

		// Going past the timeout returns Ignore, which makes GestureManager detach this action and
		// cancel the touch.
		if(swipeItem.timer > timeout) {
			return TouchResponse.Ignore;
		}

		// swipe direction
		Vector2 swipeDelta = position - _items[id].startPosition;
		// Scaling by the screen size turns normalised coordinates back into pixels so the distance
		// can be divided by dpi.
		swipeDelta.Scale(new Vector2(Screen.width, Screen.height));

		// convert distance into inches
		float dist = swipeDelta.magnitude;
		float dpi = Screen.dpi;
		if(dpi == 0) {
			// Screen.dpi is 0 when the platform cannot report it; this fallback avoids a divide by
			// zero. For example, 332 px / 166 = 2 inches.
			dpi = 166; // default
		}
		float distInInches = dist / dpi;

		// have we reached the require swipe distance?
		if(distInInches > distance) {
			// Setting the timer to timeout does not trip the strict `>` test on its own; the next
			// update adds deltaTime, pushes it past timeout and returns Ignore, so one swipe fires
			// only once.
			swipeItem.timer = timeout; // just to avoid duplicate swipes firing
			_items[id] = swipeItem;
			Vector2 dir = swipeDelta.normalized;

			// calculate angle between dir and up in degrees
			float angle = Vector2.Angle(Vector2.up, dir);

			// determine result
			if(angle < 45 || angle > 135) { 
				// vertical
				if(dir.y > 0f) {
					// up
					sigSwipeUp.Invoke();
				}
				else {
					// down
					sigSwipeDown.Invoke();
				}
			}
			else {
				// horizontal	
				if(dir.x < 0f) {
					// left
					sigSwipeLeft.Invoke();
				}
				else {
					// right
					sigSwipeRight.Invoke();
				}
			}

			return TouchResponse.Accept;
		}

		return TouchResponse.Accept; // currently my preferred option as it allows quick touches to still register as taps.
	}

	/// <summary>
	/// Runs one last check at release so a fast swipe that finishes within one frame still fires,
	/// then removes the per-finger state.
	/// </summary>
	public override void OnTouchEnd(int id, Vector2 position) {
		// perform a final check of swipe position
		OnTouchUpdate(id, position);
		_items.Remove(id);
	}

	public override void OnTouchCancelled(int id, Vector2 position) {
		_items.Remove(id);
	}
}
