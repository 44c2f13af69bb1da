/*
 * Converts between a 2D input direction and a ground-plane world direction, rotating by the
 * camera's yaw only; Camera.main is used when no camera is given.
 */
using UnityEngine;

public class CameraTools
{
    static public Vector3 ScreenToWorldDirection(Vector2 direction, Camera camera = null)
    {
        if(camera == null)
        {
            camera = Camera.main;
        }
        
        Vector3 screenDirection = new Vector3(direction.x, 0, direction.y);
        Quaternion cameraProjectionQ = Quaternion.Euler(0f, camera.transform.eulerAngles.y, 0f);
        screenDirection = cameraProjectionQ * screenDirection;

        return screenDirection;
    }

	static public Vector2 WorldToScreenDirection(Vector3 direction, Camera camera = null)
	{
		if(camera == null)
		{
			camera = Camera.main;
		}
		
		Quaternion cameraProjectionQ = Quaternion.Euler(0f, -camera.transform.eulerAngles.y, 0f);
		Vector3 screenDirection = cameraProjectionQ * direction;
		
		return new Vector2(screenDirection.x, screenDirection.z);
	}
}
