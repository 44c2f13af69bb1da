/*
 * Turns one touch into press and release calls on InputManager for the left or right digital
 * input. OnTouchBegin claims a touch only while none is held, then runs OnTouchUpdate at once.
 * Each later update compares that step's move, in pixels, to hotspotRadius: a bigger move releases
 * the button and a smaller one presses it again. Ending, cancelling or disabling releases the
 * button and frees the slot.
 */
using UnityEngine;

public class GestureButton : GestureAction {
	public InputDirection _direction;

	/// <summary>
	/// -1 means no touch is held; any other value is the id of the touch being followed.
	/// </summary>
	private int _activeId = -1;
	private Vector2 _lastPosition;
	private bool _isDown = false;

	public float hotspotRadius = 5f;

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (_activeId != -1) {
			OnTouchCancelled(_activeId, Vector2.zero);
		}
	}

	public override TouchResponse OnTouchBegin(int id, Vector2 position)
	{
		if (_activeId == -1) {
			_activeId = id;
			_lastPosition = position;
			_isDown = false;
			// The position equals _lastPosition here, so the delta is zero and the button is
			// pressed immediately.
			OnTouchUpdate(id, position);
			return GestureAction.TouchResponse.Accept;
		}
		else {
			return GestureAction.TouchResponse.Ignore;
		}
	}
	
	public override TouchResponse OnTouchUpdate(int id, Vector2 position)
	{
		if (_activeId == id) {
			Vector2 delta = position - _lastPosition;
			// Positions are screen fractions, so the move is scaled to pixels as hotspotRadius is.
			delta.Scale(new Vector2(Screen.width, Screen.height));
			// Example: on a 1000x500 screen a step of (0.003, 0) is 3 pixels, which is within the
			// default 5, so the button goes down or stays down.
			if (delta.magnitude <= hotspotRadius && _isDown == false) {
				SetDown(true, position);
			}
			else if (delta.magnitude > hotspotRadius && _isDown == true) {
				SetDown(false, position);
			}
			_lastPosition = position;
		}

		return GestureAction.TouchResponse.Accept;
	}

	void SetDown(bool isDown, Vector2 position)
	{
		if (_isDown != isDown) {
			_isDown = isDown;
			if (_isDown) {
				if (_direction == InputDirection.Left){
					InputManager.Instance.HandleDigitalLeftDown(position);
				}
				if (_direction == InputDirection.Right){
					InputManager.Instance.HandleDigitalRightDown(position);
				}
			}
			else {
				if (_direction == InputDirection.Left){
					InputManager.Instance.HandleDigitalLeftUp(position);
				}
				if (_direction == InputDirection.Right){
					InputManager.Instance.HandleDigitalRightUp(position);
				}
			}
		}
	}
	
	public override void OnTouchEnd(int id, Vector2 position)
	{
		if (_activeId == id) {
			_activeId = -1;
			if (_isDown) {
				SetDown(false, position);
			}
		}
	}
	
	// Called when a touch has been removed without being explicitly released
	public override void OnTouchCancelled(int id, Vector2 position)
	{
		OnTouchEnd(id, position);
	}
}
