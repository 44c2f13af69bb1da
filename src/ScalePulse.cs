using UnityEngine;

//! Pulse scale of object between 1 and maxScale at hz frequency
public class ScalePulse : MonoBehaviour 
{
	//! Max scale of pulsing
	public float maxScale = 1.2f;
	
	//! Frequency of pulse
	public float hz = 0.5f;
	
	private float _timer;
	
	
	private void Start()
	{
		
	}

	private void Update()
	{
		// Unscaled time keeps the pulse going while the game is paused or slowed.
		_timer += Time.unscaledDeltaTime;
		
		// Offset is half the swing. With maxScale 1.2, offset is 0.1 and the scale runs from 1.0
		// to 1.2 around 1.1.
		float offset = (maxScale - 1.0f) * 0.5f;
		
		float scale = 1.0f + offset + Mathf.Sin(_timer * Mathf.PI * 2.0f * hz) * offset;
		
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
