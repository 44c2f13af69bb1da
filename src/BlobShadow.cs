/*
 * Places a shadow quad under the occluder each late update. A ray cast down from above the
 * occluder's bounds center finds the ground. The quad sits just above the hit point and lies along
 * the surface it hit. It fades from maxAlpha toward zero as the distance grows, and is hidden when
 * nothing is hit within 100 units. The property block is rebuilt on script reload.
 */
using UnityEngine;
using Pathfinding;

[RequireComponent (typeof (Renderer))]
public class BlobShadow : MonoBehaviour, IScriptReloadListener
{

	public Collider occluder;
	private BoxCollider _boxCollider;

	public LayerMask layerMask;

	public float checkOffset = 1.0f;
	public float fudgeOffset = 0.001f;

	public float maxAlpha = 0.75f;
	public float fadeOutDistance = 10f;

	public float boxColliderScaleMod = 1.1f;

	[HideInInspector]
	[SerializeField]
	private Renderer _renderer;

	private MaterialPropertyBlock _matPropBlock;

	void Start ()
	{
		_renderer = GetComponent<Renderer> ();
		if (occluder is BoxCollider) {
			_boxCollider = occluder as BoxCollider;
		}

		InitProperties ();
	}

	private void InitProperties ()
	{
		_matPropBlock = new MaterialPropertyBlock ();
	}

	public void OnScriptReload ()
	{
		InitProperties ();
	}

	void LateUpdate ()
	{
		Vector3 p = occluder.bounds.center;

		// adjust scale
		if (_boxCollider != null) {
			transform.localScale = Handy.Vector3DToVector2D (_boxCollider.size) * boxColliderScaleMod;
		}

		// Starting checkOffset above the center lets the ray reach ground that is level with the
		// center.
		p.y += checkOffset;
		Ray ray = new Ray (p, new Vector3 (0, -1, 0));
		RaycastHit hitInfo;
		if (Physics.Raycast (ray, out hitInfo, 100f, layerMask)) {
			_renderer.enabled = true;

			Vector3 p2 = hitInfo.point;
			// Lifts the quad fudgeOffset above the hit so it does not sit exactly in the surface.
			p2.y += fudgeOffset;
			transform.position = p2;
			transform.rotation = hitInfo.transform.rotation;
			transform.Rotate (90, 0, 0);
			transform.RotateAround (transform.position, hitInfo.normal, -hitInfo.transform.rotation.eulerAngles.y);
			transform.RotateAround (transform.position, hitInfo.normal, transform.parent.rotation.eulerAngles.y);

			// set shadow opacity, higher when closer to the ground
			Color c = Color.black;
			// The distance runs from the ray origin. With maxAlpha 0.75 and fadeOutDistance 10, a
			// hit 4 units down gives 0.75 * 0.6 = 0.45, and 10 or more gives 0.
			c.a = maxAlpha * (1.0f - Mathf.Clamp01 (hitInfo.distance / fadeOutDistance));

			_renderer.GetPropertyBlock (_matPropBlock);
			_matPropBlock.SetColor ("_Color", c);
			_renderer.SetPropertyBlock (_matPropBlock);
		} else {
			_renderer.enabled = false;
		}
	}
}
