/*
 * Resets the credits scroll view to the scroll value (0, 1) every time this object is enabled.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour {

	[SerializeField] private ScrollView _creditsScrollView;

	private void OnEnable() {
		// Reset scroll value
		if (_creditsScrollView != null) {
			_creditsScrollView.SetScrollValue(new Vector2(0.0f, 1.0f));
		}
	}
}
