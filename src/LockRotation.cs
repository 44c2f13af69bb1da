using UnityEngine;

public class LockRotation : MonoBehaviour 
{
	public Vector3 _euler;
	public float turnspeed = 10f;
	
	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () {
		// lock world rotation
		_euler = this.transform.rotation.eulerAngles;
		// Yaw is kept from the world rotation while pitch and roll are cleared, so the object
		// stays upright whatever its parent does.
		_euler.x = 0f;
		_euler.z = 0f;
		this.transform.rotation = Quaternion.Euler(_euler);
		
		//lock local rotation
		_euler = this.transform.localEulerAngles;
		// The second pass then clears the local yaw, leaving only the local pitch and roll that
		// survived the world step.
		_euler.y = 0f;
		this.transform.localRotation = Quaternion.Euler(_euler);
	}
}
