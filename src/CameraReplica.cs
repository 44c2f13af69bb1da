/*
 * Each frame places this camera at offset in the other camera's local space, with that camera's
 * rotation turned by the _rotation Euler angles; with replicateFOV it also copies the projection
 * type, field of view and orthographic size.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraReplica : MonoBehaviour
{
	public Camera cameraToReplicate;
	private Camera _camera;

	public Vector3 offset;

	[SerializeField]
	Vector3 _rotation;

	public bool replicateFOV = true;

	void Awake ()
	{
		_camera = GetComponent<Camera>();
	}

	void Update ()
	{
		if (_camera != null && cameraToReplicate != null)
		{
			if (replicateFOV)
			{
				_camera.cameraType = cameraToReplicate.cameraType;
				_camera.orthographic = cameraToReplicate.orthographic;
				_camera.fieldOfView = cameraToReplicate.fieldOfView;
				_camera.orthographicSize = cameraToReplicate.orthographicSize;
			}

			_camera.transform.position = cameraToReplicate.transform.TransformPoint(offset);
			_camera.transform.rotation = cameraToReplicate.transform.rotation * Quaternion.Euler(_rotation);

		}
	}
}
