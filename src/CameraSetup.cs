using UnityEngine;
using System;

[CreateAssetMenu]
public class CameraSetup : ScriptableObject
{
	public Vector3 offsetPosition = new Vector3(0,0,0);
	[Range(0f, 1f)]
	public float rotateWithVelocityScale = 0.5f;
	
	// what is the distance from the target position along the offset direction
	[Range(0.0f, 500.0f)]
	public float offsetLength = 10f;

	// when the target changes position camera will lerp to that position
	// but set it to 0 and the camera will jump to it
	public float translateSpeed = 2f;
	
	// camera will rotate with the target when they move
	// turning it off means camera will not rotate
	public bool rotateWithTarget = true;
	
	// when the target starts moving or it's velocity
	// is enough, the camera will rotate to look in the
	// same direction. works in 3D
	public bool rotateWithVelocity = true;
	
	// speed the camera rotates towards its goal direction, 0 snaps instantly
	public float rotateSpeed = 2f;
	
	// rotation of the camera around the target
	public Vector3 rotation = new Vector3(0f, 0f, 0f);
	
	// this is the point we look at
	public Vector3 lookAtOffsetPosition = new Vector3(0f, 0f, 0f);
	
	// far clip plane distance of the camera
	public float farClipPlane = 500f;

	// used for the orthographic camera only
	[Header("Camera Settings - Orthographic")]
	public float minOrthoSize = 20f;
	public float maxOrthoSize = 40f;

	// used for the perspective camera only
	[Header("Camera Settings - Perspective")]
	[Range(1f, 179f)] // stops it flickering between 180
	public float minFieldOfView = 45f;
	[Range(1f, 179f)] // stops it flickering between 180
	public float maxFieldOfView = 60f;

	[Header("Camera Settings")]

	//camera zoom-in speed
	public float zoomSpeed = 2f;
	
	// can set a delay for when zooming in. 0 for instant
	public float zoomInDelay = 2f;
	
	// zoom in speed is scaled by this amount while the zoom in delay runs. being 
	// 1 means normal speed, 0 stops zooming in
	[Range(0f, 1f)]
	public float zoomInSpeedScale = 1f;
	
	// the speed where the camera will start zooming
	public float minZoomVelocity = 10f;
	
	// anything faster then this will use the maximum zoom
	// defined by maxOrthoSize or maxFieldOfView
	public float maxZoomVelocity = 40f;

    [Header("Camera shake - Perspective")]
    public float shakePosAmount;
    public float shakePosDuration = 0.2f;
    public float shakeRotDuration = 0.2f;
    public float shakeRotAmount;

    // we will use this to find the up direction on the camera
	// example is a third person camera where you want it to
	// always stick to the worlds axis, set this to Vector3.up
	public Vector3 lookAtUp = Vector3.up;

	//Motion blur
	public float blurAmount;

	//HSV
	[SerializeField]
	private float _brightness;

	//HSV
	[SerializeField]
	private float _contrast;

	//HSV
	[SerializeField]
	private float _vignette;

	//Depth of field
	public DOFSettings dofSettings;
    
    public float Brightness
    {
        get { return _brightness; }
    }

    public float Contrast
    {
        get { return _contrast; }
    }

    public float Vignette
    {
        get { return _vignette; }
    }

    /// <summary>
    /// Check the attributes are valid numbers to stop breaking maths in the CameraFollow class
    /// </summary>
    public void ValidateAttributes()
	{
		// negative values are clamped to 0
		translateSpeed = Mathf.Max(0, translateSpeed);
		rotateSpeed = Mathf.Max(0, rotateSpeed);
		offsetLength = Mathf.Max(0, offsetLength);
	}

	[Serializable]
	public struct DOFSettings
	{
		public float amount;
		public float focalDistance;
		public float focalSize;
		public float smoothness;
		
		public static DOFSettings Lerp(DOFSettings a, DOFSettings b, float alpha)
		{
			DOFSettings c = new DOFSettings();
			c.amount = Mathf.Lerp(a.amount, b.amount, alpha);
			c.focalDistance = Mathf.Lerp(a.focalDistance, b.focalDistance, alpha);
			c.focalSize = Mathf.Lerp(a.focalSize, b.focalSize, alpha);
			c.smoothness = Mathf.Lerp(a.smoothness, b.smoothness, alpha);

			return c;
		}
	}
}
