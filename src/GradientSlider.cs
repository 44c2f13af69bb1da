/*
 * Passes a clamped 0 to 1 value and a cycle amount to this renderer's shader as _Value and _Cycle
 * through a property block. Setting Value does nothing when the clamped value is unchanged.
 * Otherwise it updates the material and raises sigValueChanged. With _cycleWhenFull, cycling is 1
 * only at a full value.
 */
using UnityEngine;

public class GradientSlider : MonoBehaviour {

	private MaterialPropertyBlock _matPropBlock;
	private Renderer _renderer;

	[SerializeField]
	private float _value;
	public float Value {
		get {
			return _value;
		}
		set {
			SetValue(value);
		}
	}

	[SerializeField]
	private bool _cycleWhenFull;

	[SerializeField]
	private float _cycleColors;
	public float CycleColors {
		get {
			return _cycleColors;
		}
		set {
			SetCycleColors(value);
		}
	}

	public System.Action<GradientSlider, float> sigValueChanged;

	void Start () {
		InitProperties();
	}

	private void InitProperties() {
		if (_matPropBlock == null) {
			_matPropBlock = new MaterialPropertyBlock();
		}
		if (_renderer == null) {
			_renderer = GetComponent<Renderer>();
		}
		if (_renderer != null && _matPropBlock != null) {
			// Reads the current block first so properties set elsewhere are kept.
			_renderer.GetPropertyBlock(_matPropBlock);
		}

		UpdateMaterial();
	}

	private void UpdateMaterial() {
		if (_matPropBlock != null) {
			_matPropBlock.SetFloat("_Value", _value);
			_matPropBlock.SetFloat("_Cycle", _cycleColors);
			if (_renderer != null) {
				_renderer.SetPropertyBlock(_matPropBlock);
			}
		}
	}

	private void SetValue(float value) {
		float f = Mathf.Clamp01(value);
		// For example, setting 1.4 stores 1, and setting 1.4 again changes nothing and raises no
		// signal.
		if (_value != f) {
			_value = f;

			if (_cycleWhenFull) {
				SetCycleColors(_value == 1 ? 1 : 0);
			}
			
			UpdateMaterial();
			if (sigValueChanged != null) {
				sigValueChanged(this, _value);
			}
		}
	}

	private void SetCycleColors(float cycle) {
		if (_cycleColors != cycle) {
			_cycleColors = cycle;
			UpdateMaterial();
		}
	}
}
