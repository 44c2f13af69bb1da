/*
 * Drives one vehicle's shader inputs through a MaterialPropertyBlock: paint colors, damage tint,
 * an invincibility emissive cycle, flickering misc lights, and brake-light trail size while
 * boosting. Start subscribes to events from the parent VehicleSetupInstance, VehiclePhysics and
 * VehicleDamage; handlers only set fields. Update turns those fields into colors and pushes the
 * block to the MeshRenderer. Enabling and disabling register the renderer with VehicleLODManager,
 * and SetLOD swaps in a mesh from _meshLODGroup. The script also runs in edit mode, and
 * OnScriptReload refills references.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class VehicleRenderer : MonoBehaviour, IScriptReloadListener
{
    #region Private member data

    //Invincible state stuff
    private float _invincibleTimer;
    private bool _isInvincible = false;
    private float _damageTimer;
    [SerializeField]
    private MeshLODGroup _meshLODGroup;

    //Shader uniforms
    [Range(0.0f, 1.0f)]
    public float miscLight1;
    [Range(0.0f, 1.0f)]
    public float miscLight2;

    private VehicleDamage _vehicleDamage;
    private VehicleSetupInstance _setupInstance;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _matPropBlock;
    private bool _dirty;
    private bool _brakeTrailsEnabled;
    private float _brakeTrailAlpha;

    #endregion
    public Color mainPaint = Color.red;
    public Color secondaryPaint = Color.white;

    public Color undamagedColor = Color.white;
    public Color damagedColor = Color.black;

    public List<Color> invincibleColors = new List<Color>();

    public float _invincibleColorChangeSpeed = 2;

    private Color _tint = new Color(1f, 1f, 1f, 0f);
    private Color _emissive = new Color(0f, 0f, 0f, 0f);
    public float damageDelay = .2f;
    public float damageDuration = 1f;

    //Shader uniforms
    [Range(0.0f, 1.0f)]
    public float headlights = 1.0f;
    [Range(0.0f, 1.0f)]
    public float brakes = 0.5f;
    [Range(0.0f, 1.0f)]
    public float indicators = 0.5f;
    private float sineSpeed = 15.0f;

    public bool useRandomPaintColours = true;

    [SerializeField]
    private float _brakeTrailStartWidth = .15f;
    [SerializeField]
    private float _brakeTrailEndWidth = .1f;
    [SerializeField]
    private float _brakeTrailTime = .3f;
    [SerializeField]
    private float _brakeTrailChangeSpeed = 2f;

    public MeshLODGroup MeshLODGroup { get { return _meshLODGroup; } set { _meshLODGroup = value; } }
    public MeshRenderer MeshRenderer { get { return _meshRenderer; } }
    public MaterialPropertyBlock MatPropBlock { get { return _matPropBlock; } }

    #region Unity Methods

    private void OnEnable()
    {
        VehicleLODManager.AddVehicleRender(this);
    }

    private void OnDisable()
    {
        VehicleLODManager.RemoveVehicleRender(this);
    }

    private void Start()
    {
        InitProperties();

        // Applies the current setup at once, then follows later changes.
        VehicleSetupInstance setupInstance = transform.GetComponentInParent<VehicleSetupInstance>();
        if (setupInstance != null)
        {
            setupInstance.sigSetupChanged += OnSetupChanged;
            OnSetupChanged(setupInstance.Setup);
        }
        VehiclePhysics vehiclePhysics = transform.GetComponentInParent<VehiclePhysics>();
        if (vehiclePhysics != null)
        {
            vehiclePhysics.sigDamageChanged.AddListener(OnDamaged);
            vehiclePhysics.sigBoostBegin += OnBoostBegin;
            vehiclePhysics.sigBoostEnd += OnBoostEnd;
        }
        if (_vehicleDamage != null)
        {
            _vehicleDamage.sigIsInvincibleChanged += OnInvincibilityChanged;
        }
    }

    public void OnScriptReload()
    {
        InitProperties();
    }

    /// <summary>
    /// Fills any missing reference; called from Start, after script reloads, and from
    /// UpdateMeshMaterialProperties when the block is missing.
    /// </summary>
    public void InitProperties()
    {
        if (_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
        }
        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }
        if (_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }
        if (_vehicleDamage == null)
        {
            _vehicleDamage = GetComponentInParent<VehicleDamage>();
        }
        if (_setupInstance == null)
        {
            _setupInstance = GetComponentInParent<VehicleSetupInstance>();
        }
    }

    private void Update()
    {
        // Mapped to 0..1; the two misc lights are complementary and complete a cycle about every
        // 0.42 seconds at sineSpeed 15.
        float sine = Mathf.Sin(sineSpeed * Time.time) * 0.5f + 0.5f;
        miscLight1 = sine;
        miscLight2 = (1.0f - sine);

        if (_damageTimer > 0)
        {
            _damageTimer -= Time.deltaTime;
            if (_damageTimer <= 0)
            {
                _damageTimer = 0f;
            }
            // OnDamaged starts the timer at damageDuration + damageDelay, so t is negative during
            // the delay and Color.Lerp, which clamps t, keeps undamagedColor. With delay .2 and
            // duration 1: timer 1.2 gives t 0, timer .5 gives .5, and timer 0 gives damagedColor,
            // which holds until OnDamaged(false).
            float t = 1 - _damageTimer / damageDuration;
            _tint = Color.Lerp(undamagedColor, damagedColor, t);
        }

        // Reset every frame, so the emissive has color only while UpdateInvincibleEffect sets it.
        _emissive = Color.black;
        UpdateInvincibleEffect(Time.deltaTime);
        UpdateBrakeTrails(Time.deltaTime);
        _dirty = true;

        if (_dirty)
        {
            UpdateMeshMaterialProperties();
            _dirty = false;
        }
    }

    #endregion

    #region Private Methods

    private void UpdateInvincibleEffect(float timeDelta)
    {
        if (_isInvincible && invincibleColors.Count > 0)
        {
            _invincibleTimer += timeDelta;
            // Blends neighbouring colors and wraps: with 3 colors, speed 2 and timer 1.3,
            // colorIndex is 2.6, blending color 2 into color 0 by .6.
            float colorIndex = (_invincibleTimer * _invincibleColorChangeSpeed) % invincibleColors.Count;
            int lowerColorIndex = (int)colorIndex;
            int upperColorIndex = (lowerColorIndex + 1) % invincibleColors.Count;
            float lerpFactor = colorIndex - lowerColorIndex;
            _emissive = Color.Lerp(invincibleColors[lowerColorIndex], invincibleColors[upperColorIndex], lerpFactor);
            // The emissive alpha fades in over the first second of invincibility.
            _emissive.a *= Mathf.Clamp01(_invincibleTimer);
        }
    }

    private void OnDamaged(bool damaged)
    {
        _damageTimer = damaged ? (damageDuration + damageDelay) : 0;
        if (!damaged)
        {
            _tint = undamagedColor;
        }
    }

    private void OnBoostBegin()
    {
        _brakeTrailsEnabled = true;
    }

    private void OnBoostEnd()
    {
        _brakeTrailsEnabled = false;
    }

    private void UpdateBrakeTrails(float deltaTime)
    {
        float targetAlpha = _brakeTrailsEnabled ? 1 : 0;
        // Eases toward 1 while boosting and 0 otherwise, closing deltaTime *
        // _brakeTrailChangeSpeed of the remaining gap each frame.
        _brakeTrailAlpha = Mathf.Lerp(_brakeTrailAlpha, targetAlpha, deltaTime * _brakeTrailChangeSpeed);

        UpdateBrakeTrailRenderer(_setupInstance.leftBrakeLightTrail);
        UpdateBrakeTrailRenderer(_setupInstance.rightBrakeLightTrail);
    }

    private void UpdateBrakeTrailRenderer(TrailRenderer trail)
    {
        if (trail == null)
        {
            return;
        }

        // At alpha 0 both widths and the trail time are 0, hiding the trail; at 1 the serialized
        // sizes apply.
        trail.startWidth = Mathf.Lerp(0, _brakeTrailStartWidth, _brakeTrailAlpha);
        trail.endWidth = Mathf.Lerp(0, _brakeTrailEndWidth, _brakeTrailAlpha);
        trail.time = Mathf.Lerp(0, _brakeTrailTime, _brakeTrailAlpha);
    }

    private void OnSetupChanged(VehicleSetup setup)
    {
        // Random paint applies when enabled or when there is no setup; both colors share one hue,
        // with lightness .7 for main and .9 for secondary.
        if (useRandomPaintColours || setup == null)
        {
            float baseHue = UnityEngine.Random.value;
            mainPaint = new ColorHSL(baseHue, 0.8f, 0.7f, 1.0f);
            secondaryPaint = new ColorHSL(Mathf.Repeat(baseHue, 1.0f), 0.8f, 0.9f, 1.0f);
        }
        else if (setup != null)
        {
            mainPaint = setup.mainPaint;
            secondaryPaint = setup.secondaryPaint;
        }
    }

    private void OnInvincibilityChanged(bool isInvincible)
    {
        _isInvincible = isInvincible;
        // Restarting the timer begins the color cycle and alpha fade again on each change.
        _invincibleTimer = 0f;
    }

    private void UpdateMeshMaterialProperties()
    {
        if (_matPropBlock == null)
        {
            InitProperties();
        }

        _matPropBlock.SetColor("_Tint", _tint);
        _matPropBlock.SetColor("_Emissive", _emissive);
        _matPropBlock.SetColor("_MainPaint", mainPaint);
        _matPropBlock.SetColor("_SecondaryPaint", secondaryPaint);

        _matPropBlock.SetFloat("_Headlights", headlights);
        _matPropBlock.SetFloat("_Brakes", brakes);
        _matPropBlock.SetFloat("_Indicators", indicators);
        _matPropBlock.SetFloat("_MiscLight1", miscLight1);
        _matPropBlock.SetFloat("_MiscLight2", miscLight2);
        _meshRenderer.SetPropertyBlock(_matPropBlock);
    }

    public void SetLOD(int lod)
    {
        _meshFilter.sharedMesh = _meshLODGroup.GetMeshLOD(lod);
    }

    #endregion

}
