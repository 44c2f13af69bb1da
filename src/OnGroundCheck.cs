/*
 * Casts a ray straight down from the object's position every frame, up to distance units against
 * layerMask. It raises sigLanded or sigTakeOff only when the grounded result differs from the
 * stored one.
 */
using UnityEngine;

public class OnGroundCheck : MonoBehaviour
{
  public LayerMask layerMask;

  [SerializeField]
  private bool _isOnGround;

  [Header("Events")]
  public UnityEngine.Events.UnityEvent sigLanded;
  public UnityEngine.Events.UnityEvent sigTakeOff;
  public float distance = 0.1f;


  [HideInInspector][SerializeField]
  private Ray _ray = new Ray();

  public bool IsOnGround {
    get{ return _isOnGround; }
  }

  void Update () {
    UpdateRay();

    RaycastHit hitInfo;
    bool currentIsOnGround = Physics.Raycast(_ray, out hitInfo, distance, layerMask );

    // Events fire only on a change, compared against the last stored value, which starts from its
    // serialized setting.
    if (_isOnGround != currentIsOnGround) {
      _isOnGround = currentIsOnGround;
      if (_isOnGround) {
        sigLanded.Invoke();
      } else {
        sigTakeOff.Invoke();
      }
    }
  }

  private void UpdateRay ()
  {
    _ray.origin = transform.position;
    _ray.direction = Vector3.down;
  }

}
