/*
 * Scroll list entry whose public handler starts endless mode through GameManager.
 */
using UnityEngine;

public class GameModeListItem : ScrollListItem {
	
	public void StartEndlessMode() {
		GameManager.Instance.OnStartEndless();
	}

}
