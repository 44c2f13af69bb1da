/*
 * Each late frame, turns this object to the player's heading with a fixed forward tilt and eases
 * its local position toward a point ahead of the player, keeping its own height.
 */
using UnityEngine;

public class GiantTextBillboard : MonoBehaviour
{

    [SerializeField]
    private Transform _player;
    [SerializeField]
    private float _offset = 0.5f;
    [SerializeField]
    private float _speed = 1.0f;
    [SerializeField]
    private float _xRotation = 45.0f;

    // Use this for initialization
    void Start()
    {

    }

    void LateUpdate()
    {
        if (_player == null)
        {
            return;
        }

        // Only the player's yaw is kept, so the text stays upright whichever way the player
        // pitches or rolls.
        Vector3 angles = _player.rotation.eulerAngles;
        angles.x = 0;
        angles.z = 0;

        transform.rotation = Quaternion.Euler(angles) * Quaternion.Euler(_xRotation, 0, 0);

        Vector3 goalPosition = _player.rotation * Vector3.forward * _offset;
        goalPosition.y = transform.localPosition.y;

        // Vector3.Lerp clamps its factor to 0..1, so at 60 fps with speed 1 the object covers
        // about a sixtieth of the remaining gap each frame.
        transform.localPosition = Vector3.Lerp(transform.localPosition, goalPosition, Time.deltaTime * _speed);
    }
}
