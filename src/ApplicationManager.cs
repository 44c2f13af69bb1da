/*
 * Keeps only the first ApplicationManager, destroying later copies' objects, then initialises
 * CloudManager.
 */
using UnityEngine;

public class ApplicationManager : SingletonBehaviour<ApplicationManager> {
	override protected void Awake() {
		if(ApplicationManager._instance != null) {
			Destroy(this.gameObject);
			return;
		}
		base.Awake();
		CloudManager.Init();
	}
}
