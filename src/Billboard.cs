/*
 * Sets this object's rotation to the main camera's, tilted about x by horizMod times 90 degrees,
 * in FixedUpdate or Update as updateWithPhysics picks, even in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Billboard : MonoBehaviour {

	[Range(-1.0f, 1.0f)]
	public float horizMod = 0;

	public bool updateWithPhysics = true;

	void Update () {
		if (updateWithPhysics)
			return;
		DoUpdate();
	}
	
	void FixedUpdate() {
		if (!updateWithPhysics)
			return;
		DoUpdate();
	}
	
	void DoUpdate() {
		Transform cam = Camera.main.transform;
		Quaternion q = cam.rotation;
		q *= Quaternion.Euler(90*horizMod,0,0);
		transform.rotation = q;
	}
}
