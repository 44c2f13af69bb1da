/*
 * Writes an outline color into the owning vehicle's VehicleRenderer property block each frame,
 * which that renderer then applies to its mesh. The color is the default, or a flash between two
 * colors while the vehicle is in the oncoming lane. It is eased toward that target at
 * _interpSpeed.
 */
using UnityEngine;

public class VehicleOutlineRenderer : MonoBehaviour
{
    private VehicleRenderer _vehicleRenderer;
    private VehiclePhysics _vehiclePhysics;
    private VehicleProxy _vehicleProxy;
    private Color _color;

    [SerializeField]
    private Color _defaultColor;
    [SerializeField]
    private Color _oncomingColor1;
    [SerializeField]
    private Color _oncomingColor2;
    [SerializeField]
    private Color _boostingColor;
    [SerializeField]
    private float _flashSpeed = 10;
    [SerializeField]
    private float _interpSpeed = 4;

    #region Unity Methods

    private void Start()
    {
        InitProperties();
        
        _color = _defaultColor;
    }

    private void InitProperties()
    {
        if (_vehicleRenderer == null)
        {
            _vehicleRenderer = GetComponent<VehicleRenderer>();
        }
        if (_vehiclePhysics == null)
        {
            _vehiclePhysics = GetComponentInParent<VehiclePhysics>();
        }
        // The proxy lookup waits for the physics parent; Update retries until both are found.
        if (_vehicleProxy == null && _vehiclePhysics != null)
        {
            _vehicleProxy = VehicleManager.Instance.GetVehicleProxy(_vehiclePhysics);
        }
    }

    private void Update()
    {
        InitProperties();
        if (_vehicleRenderer == null || _vehicleProxy == null)
        {
            return;
        }
        MaterialPropertyBlock matPropBlock = _vehicleRenderer.MatPropBlock;
        if (matPropBlock == null)
        {
            return;
        }

        Color targetColor = _defaultColor;
        if (_vehicleProxy.InOncomingLane)
        {
            // The sine is mapped to 0..1, so at _flashSpeed 10 one flash cycle takes about 0.63
            // seconds.
            targetColor = Color.Lerp(_oncomingColor1, _oncomingColor2, Mathf.Sin(Time.time * _flashSpeed) * .5f + .5f);
        }

        _color = Color.Lerp(_color, targetColor, Time.deltaTime * _interpSpeed);
        matPropBlock.SetColor("_OutlineColor", _color);
    }

    #endregion
}
