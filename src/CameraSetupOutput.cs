using UnityEngine;
using System;

/// <summary>
/// Camera setup output.
/// This stores the output model of a set of CameraSetups with their transitions
/// </summary>
[Serializable]
public class CameraSetupOutput
{
	public Vector3 position = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;

	public float fieldOfView = 45f;
	public float orthographicSize = 60f;
}
