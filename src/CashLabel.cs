/*
 * Shows the player's cash on the attached text, setting it once at Start and again each time the
 * player raises its cash-changed signal; with no player the text is cleared.
 */
using UnityEngine;

[RequireComponent(typeof(TypogenicText))]
public class CashLabel : MonoBehaviour {
	
	private TypogenicText _text;

	private Player _player;
	// Use this for initialization
	void Start () {
		_text = GetComponent<TypogenicText>();
		_player = GameManager.Instance.player;
		if (_player != null) {
			_player.sigCashChanged += OnCashChanged;
		}
		UpdateLabel();
	}

	private void OnCashChanged(Player player, int cash) {
		UpdateLabel();
	}

	private void UpdateLabel() {
		if (_text == null) {
			return;
		}
		if (_player == null) {
			_text.Text = string.Empty;
			return;
		}
		// N0 formats with the current culture's group separators and no decimals, e.g. 12345 as
		// 12,345 under en-US.
		_text.Text = _player.Cash.ToString("N0");
	}
}
