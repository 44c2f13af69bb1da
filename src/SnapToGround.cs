/*
 * Each late update, casts a ray from rayLength above along -up, twice rayLength long, and moves
 * the object to the first hit.
 */
using UnityEngine;

public class SnapToGround : MonoBehaviour {

	public LayerMask layerMask;
	public Vector3 up = Vector3.up;
	public float rayLength = 999.0f;

	void Start () {
	
	}
	
	void LateUpdate () {
		RaycastHit hit;
		if (Physics.Raycast(transform.position + (up * rayLength), -up, out hit, rayLength*2, layerMask)) {
			transform.position = hit.point;
		}
	}
}
