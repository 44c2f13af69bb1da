using UnityEngine;

/// <summary>
/// Fades the text and sprite by distance from the camera.
/// </summary>
public class FadeTextByCameraDistance : MonoBehaviour
{
public Camera _camera;
	public TypogenicText label;
	public SpriteRenderer _spriteRenderer;
	public float minOpacity;
	
	// The maximum opacity (when close to the camera)
	public float maxOpacity = 1.0f;

	// The distance from the camera where the opacity is 100%
	public float minDistance = 10.0f;

	// The distance from the camera where the opacity is 0%
	public float maxDistance = 50.0f;

	// Use this for initialization
	void Start()
	{
		if (_camera == null)
		{
			_camera = Camera.main;
		}
		
		if (label == null)
		{
			label = GetComponent<TypogenicText>();
		}
		
		if (_spriteRenderer == null)
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (_camera == null) { return; }
		// Both checks guard the divide below; an equal or inverted range would give a zero or
		// negative span and a meaningless fraction.
		if (minDistance >= maxDistance) { return; }

		float distance = (transform.position - _camera.transform.position).magnitude;

		// Worked number: with 10 and 50, a distance of 30 gives nDist 0.5 and opacity halfway
		// between max and min. Lerp clamps, so nearer than minDistance stays at maxOpacity.
		float nDist = (distance - minDistance) / (maxDistance - minDistance);
		float v = Mathf.Lerp(maxOpacity, minOpacity, nDist); // Note: we reverse min/max because the nDist value is the opposite.

		if (label != null)
		{
			label.Alpha = v;
		}

		if (_spriteRenderer != null)
		{
			Color c = _spriteRenderer.color;
			c.a = v;
			_spriteRenderer.color = c;
		}
	}
}
