using UnityEngine;

/// <summary>
/// Base for touch handlers; enabling and disabling adds and removes it with GestureManager.
/// </summary>
public abstract class GestureAction : MonoBehaviour {
	// Indicates how other GestureTouches should be treated.
	public enum TouchResponse {
		Accept,		// Let other touches also accept this touch. 
		Exclusive,	// Don't let any other response to this touch.
		Ignore		// Ignore this touch. Let other gesture reactions try to accept it.
	}

	public abstract TouchResponse OnTouchBegin(int id, Vector2 position);
	public abstract TouchResponse OnTouchUpdate(int id, Vector2 position);
	
	public abstract void OnTouchEnd(int id, Vector2 position);
	// Called when a touch has been removed without being explicitly released
	public abstract void OnTouchCancelled(int id, Vector2 position);

	protected virtual void OnEnable()
	{
		GestureManager.Instance.RegisterAction(this);
	}

	protected virtual void OnDisable()
	{
		GestureManager.Instance.UnregisterAction(this);
	}
}
