/*
 * Each frame rebuilds the orthographic projection from screen aspect and orthographicSize, then
 * stretches it vertically by an amount set by the x rotation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OrthogonalTiltFix : MonoBehaviour {
    public float heightMod = 1.4222f;
    
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	    float aspect = (float) Screen.width / Screen.height;
		
		
		Matrix4x4 projection = Matrix4x4.Ortho
		(
			-this.GetComponent<Camera>().orthographicSize * aspect, 
			this.GetComponent<Camera>().orthographicSize * aspect, 
			-this.GetComponent<Camera>().orthographicSize, 
			this.GetComponent<Camera>().orthographicSize, 
			this.GetComponent<Camera>().nearClipPlane, 
			this.GetComponent<Camera>().farClipPlane
		);

		float rot = this.transform.rotation.eulerAngles.x;
		// angleMod is 1 at 0 and 90 degrees and 0 at 45, so s runs from 1 to heightMod.
		float angleMod = Mathf.Abs((45 - rot%90)/45);

		float s = 1f * angleMod + heightMod * (1 - angleMod);
		projection = Matrix4x4.Scale(new Vector3(1f, s, 1f)) * projection;


		this.GetComponent<Camera> ().projectionMatrix = projection;

	}
}
