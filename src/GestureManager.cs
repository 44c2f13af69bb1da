using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Routes mouse and touch input into one pool of GestureTouch objects and feeds them to registered
/// GestureActions once per frame, keyed by finger id.
/// </summary>
public class GestureManager : SingletonBehaviour<GestureManager> {

	// ----------------------------------------
	// private fields
	// ----------------------------------------

	// the pool which stores all active touches
	[SerializeField] Pool<GestureTouch> _touchPool = new Pool<GestureTouch>(true);

	// this mapping just helps us retrieve an existing touch by its finger id.
	Dictionary<int, GestureTouch> _idToTouch = new Dictionary<int, GestureTouch>();

	// this keeps track of all GestureActions that have registered for gestures
	[SerializeField] List<GestureAction> _actions = new List<GestureAction>();

	// --------------------------------------------------------------------------
	// MonoBehaviour Messages
	// --------------------------------------------------------------------------
	void Start() {
		// Pooled touches are reused, so each one must be reset when returned or it would carry the
		// previous finger's actions and lock flag into a new touch.
		_touchPool.ClearFunc = (touch) => {
			touch.Clear();
		};

		// turn off the mouse emulation for touch as we are going to use
		// both mouse input (editor only) and touch input.  Having both
		// interpreted as touch causes confusion and breaks other system
		// that are listening for mouse events.
		Input.simulateMouseWithTouches = false;
	}
	
	/// <summary>
	/// Order matters: touches are first marked Up, input polling then flips live ones back to Hold
	/// or Down, actions see the result, and only then are Up touches returned to the pool. Touches
	/// absent from this frame's input therefore end with one Up frame.
	/// </summary>
	void Update () {
		// set all existing touches to up.
		// this will be overridden for active touches in the input updates
		for (int i = 0; i < _touchPool.Active.Count; i++) {
			_touchPool.Active[i].state = GestureTouch.State.Up;
		}

		UpdateMouseInput();
		UpdateTouchInput();
		UpdateActions();

		// remove any old touches
		RemoveInactiveTouches();
	}

	// --------------------------------------------------------------------------
	// input processing
	// --------------------------------------------------------------------------
	void UpdateMouseInput() {
		// firstly, take the mouse position and generate a touch event.
		// it is borderline silly to process this oddball id through the same
		// touch system, but it lets us reuse all the same touch logic we have
		// written for handling touch input.
		if (Input.GetMouseButton(0)) {
			// The mouse shares the finger-id dictionary with real touches, so it needs an id that
			// touch input does not produce.
			int id = 99; // this can't collide with real touch ids
			Vector2 position = Input.mousePosition;

			UpdateTouch(id, position, false);
		}
	}

	void UpdateTouchInput() {
		for (int i = 0; i < Input.touchCount; i++) {

			int fingerId = Input.touches[i].fingerId;
			Vector2 position = Input.touches[i].position;
			TouchPhase phase = Input.touches[i].phase;
			bool isFinished = false;
			
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
				isFinished = true;
			}

			UpdateTouch(fingerId, position, isFinished);
		}
	}

	// called by the per frame input polling to update touches.
	// there is a seperation between this function and the polling
	// step just so that this function can be reused by mouse
	// input as well as by real touch inputs.
	void UpdateTouch(int id, Vector2 position, bool isFinished) {
		// A tracked id becomes Hold and a new id becomes Down; a finishing touch is forced to Up
		// after that, so a touch that begins and ends in the same frame goes straight to Up and
		// never gets a Down frame.
		GestureTouch touch = null;

		// take or get a GestureTouch
		if(_idToTouch.ContainsKey(id)) {
			// get an existing touch with this pointer id.
			// either it is still down, or it is ending this frame
			touch = _idToTouch[id];
			touch.state = GestureTouch.State.Hold;
		}
		else {
			// a touch we aren't tracking. create one.
			touch = _touchPool.Take();
			touch.id = id;
			touch.state = GestureTouch.State.Down;
			_idToTouch[id] = touch;
		}

		if(isFinished) {
			touch.state = GestureTouch.State.Up;
		}
		 
		// we will normalise the position against the device dimensions
		position.x /= Screen.width;
		// Positions are stored as 0..1 fractions of the screen so they compare directly with
		// RectTransform anchors; for example x=540 on a 1080-wide screen becomes 0.5.
		position.y /= Screen.height;
		touch.position = position;
		touch.timeStamp = Time.time;
	}

	// used to remove touches that are flagged as up and
	// place them back into the cache of available touches
	void RemoveInactiveTouches() {
		// Iterates backwards because Return removes entries from the Active list while looping.
		for (int i = _touchPool.Active.Count - 1; i >= 0; i--) {
			GestureTouch touch = _touchPool.Active[i];
			if (touch.state == GestureTouch.State.Up) {
				_idToTouch.Remove(touch.id);
				_touchPool.Return(touch);
			}
		}
	}

	// --------------------------------------------------------------------------
	// logic
	// --------------------------------------------------------------------------
	void UpdateActions() {
		for (int i = 0; i < _actions.Count; i++) {
			GestureAction action = _actions[i];
			UpdateAction(action);
		}
	}

	// given a GestureAction, apply the current set of input touches to it.
	void UpdateAction(GestureAction action) {
		for (int j = 0; j < _touchPool.Active.Count; j++) {
			GestureTouch touch = _touchPool.Active[j];

			// is the GestureAction already engaged with this touch?
			// A touch locked by an earlier action this frame is not offered to the others.
			if (touch.state == GestureTouch.State.Down && !touch.locked) {
				// we have a new touch

				// if you haven't already engaged with this touch, we
				// need to test that it falls within the region of the
				// GestureAction to determine if you will engage or not
				RectTransform rt = action.GetComponent<RectTransform>();

				// Hit testing uses anchorMin and anchorMax as screen fractions, so it only matches
				// the visible rect when the action's anchors span its area and its parent covers
				// the whole screen.
				if (rt == null) {
					// if there is no rect transform, we cant detect a hit zone
					Debug.LogError("action(" + action + " ) does not have a RectTransform");
				}
				else {
					// test against the rect transform using anchors as the positional data.
					if (touch.position.x >= rt.anchorMin.x && touch.position.x <= rt.anchorMax.x) {
						if (touch.position.y >= rt.anchorMin.y && touch.position.y <= rt.anchorMax.y) {
							// touch begin inside the action's zone
							GestureAction.TouchResponse response = action.OnTouchBegin(touch.id, touch.position);

							// register our response, to the touch and the action
							if (response == GestureAction.TouchResponse.Accept) {
								// Accepted touches are shared with other actions; Exclusive ones
								// cancel every other action already attached to the touch.
								touch.actions.Add(action);
							} else if (response == GestureAction.TouchResponse.Exclusive) {
								// because this action has declared an exlusive lock on the touch,
								// no other actions can see the touch at all.
								LockActionToTouch(action, touch);
							}
						}
					}
				}
			}
			else if(touch.actions.Contains(action)) {
				// the GestureAction has already handled the initial touch, but now we have
				// new input for an existing touch
				switch (touch.state) {
					case GestureTouch.State.Hold:
					// a hold can update, or abort
					GestureAction.TouchResponse response = action.OnTouchUpdate(touch.id, touch.position);
					// Ignore detaches the action from this touch, so it receives neither later
					// updates nor OnTouchEnd for it.
					if (response == GestureAction.TouchResponse.Exclusive) {
						LockActionToTouch(action, touch);
					}
					else if(response == GestureAction.TouchResponse.Ignore) {
						// this abort the touch - its similar to touch being cancelled
						action.OnTouchCancelled(touch.id, touch.position);
						touch.actions.Remove(action);
					}
					break;

					// Up is delivered once, because the touch is returned to the pool later in the
					// same frame.
					case GestureTouch.State.Up:
					// end
					action.OnTouchEnd(touch.id, touch.position);
					break;
				}
			}
		}
	}

	// when a GestureAction locks a touch, cancel all the other actions that
	// interacted with the touch, as no other actions can hear about it now.
	void LockActionToTouch(GestureAction action, GestureTouch touch) {
		// Every other attached action is cancelled before the list is cleared, so none of them is
		// left waiting for an end event.
		for (int i = 0; i < touch.actions.Count; i++) {
			if(touch.actions[i] != action) {
				touch.actions[i].OnTouchCancelled(touch.id, touch.position);
			}
		}

		touch.actions.Clear();
		touch.locked = true;

		// add ourselves back in again as we are now the only active action.
		touch.actions.Add(action);
	}

	// --------------------------------------------------------------------------
	// public methods
	// --------------------------------------------------------------------------
	public void RegisterAction(GestureAction action) {
		_actions.Add(action);
	}

	public void UnregisterAction(GestureAction action) {
		_actions.Remove(action);
	}
}
