/*
 * Renders the camera into a reduced-size temporary texture, then draws that to the screen through
 * a brightness, contrast, vignette and motion blur shader, or hands it to a depth of field effect.
 * Each frame, LateUpdate allocates the low-resolution target and points the camera at it.
 * OnPostRender detaches the target and runs OnRenderImageBUM with the screen as destination. Two
 * temporary accumulation textures alternate: the first holds the previous frame for _AccumTex, the
 * second receives this frame, and they swap after drawing.
 */
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.Utility;
using UnityEngine;

[AddComponentMenu("Image Effects/Color Adjustments/Simple Color Correction")]
public class SimpleUberPostProcess : PostEffectsBase
{
	private Camera _camera;
	private DepthOfFieldDeprecated _depthOfFieldEffect;

	[SerializeField]
	private Shader _uberShader;

	[SerializeField]
	private Material _uberMaterial;

	[SerializeField]
	private RenderTexture _sourceTexture;
	
	[SerializeField]
	private RenderTexture _accumTexture1;

	[SerializeField]
	private RenderTexture _accumTexture2;

	public float Brightness {
		get { return _brightness; }
		set { _brightness = value; }
	}

	public float Contrast {
		get { return _contrast; }
		set { _contrast = value; }
	}

	public float Vignette {
		get { return _vignette; }
		set { _vignette = value; }
	}

	public float MotionBlur {
		get { return _motionBlur; }
		set { _motionBlur = value; }
	}

	private RenderTexture AccumTexture {
		get { return _accumTexture1; }
	}

	public float RenderScale {
		get { return _renderScale; }
		set { _renderScale = value; }
	}

	[SerializeField]
	private float _brightness = 1.0f;

	[SerializeField]
	private float _contrast = 2.0f;

	[SerializeField]
	private float _vignette = 0.5f;

	[SerializeField]
	private float _motionBlur = 0.5f;

	[SerializeField]
	private float _renderScale = 0.5f;

	[SerializeField]
	private bool _useMotionBlur = true;

	[SerializeField]
	private bool _bypassShader = true;

	void Start()
	{
		CheckResources();
		// Without render texture support, motion blur is switched off once at start.
		if (!SystemInfo.supportsRenderTextures) {
			_useMotionBlur = false;
		}
	}

	void OnDisable() {
		// Accumulation textures come from GetTemporary, so they go back to the pool.
		RenderTexture.ReleaseTemporary(_accumTexture1);
		_accumTexture1 = null;
		RenderTexture.ReleaseTemporary(_accumTexture2);
		_accumTexture2 = null;
	}

	public override bool CheckResources() {
		_uberMaterial = CheckShaderAndCreateMaterial(_uberShader, _uberMaterial);

		if (!isSupported) {
			ReportAutoDisable();
		}
		if (_camera == null) {
			_camera = GetComponent<Camera>();
		}
		if (_depthOfFieldEffect == null) {
			_depthOfFieldEffect = GetComponent<DepthOfFieldDeprecated>();
		}
		return isSupported;
	}

	void LateUpdate() {
		if (_sourceTexture != null) {
			// Last frame's target goes back to the pool before a new one is taken, so only one
			// source texture is held.
			RenderTexture.ReleaseTemporary(_sourceTexture);
		}
		
		// The cast truncates: RenderScale 0.5 on a 1366x768 screen gives 683x384.
		int width = (int)(RenderScale * Screen.width);
		int height = (int)(RenderScale * Screen.height);
		_sourceTexture = RenderTexture.GetTemporary(width, height, 16);
		_sourceTexture.filterMode = FilterMode.Point;

		if (_camera != null) {
			_camera.targetTexture = _sourceTexture;
		}
	}
	
	void OnPostRender() {
		if (_camera != null) {
			// While the camera still targets a texture, a Blit to null would not reach the screen,
			// so the target is cleared first.
			_camera.targetTexture = null;
		}
		OnRenderImageBUM(_sourceTexture, null);
	}
	
	private RenderTexture UpdateAccumTexture(RenderTexture source, RenderTexture accumTexture) {
		int width = source.width;
		int height = source.height;
		// The texture is reused only when its size matches. For example, a 960x540 source against
		// a 1920x1080 texture releases it and takes a new 960x540 one without depth.
		if (accumTexture == null || accumTexture.width != width || accumTexture.height != height) {
			if (accumTexture != null) {
				RenderTexture.ReleaseTemporary(accumTexture);
			}
			accumTexture = RenderTexture.GetTemporary(width, height, 0);
			accumTexture.filterMode = FilterMode.Point;
		}
		return accumTexture;
	}

	private void OnRenderImageBUM (RenderTexture source, RenderTexture destination)
	{
		if (!source) {
			return;
		}

		if (!CheckResources())
		{
			Graphics.Blit (source, destination);
			return;
		}

		// If the accumulation texture was asked to destroy itself last frame
		// We mark it as RestoreExpected because we're stuffing it with stuff.
		if (_accumTexture1 != null) { 
			_accumTexture1.MarkRestoreExpected ();
		}

		if (_useMotionBlur) {
			_accumTexture2 = UpdateAccumTexture(_sourceTexture, _accumTexture2);
		}

		if (_uberMaterial != null) {
			_uberMaterial.SetFloat ("_Brightness", _brightness); 
			_uberMaterial.SetFloat ("_Contrast", _contrast);
			_uberMaterial.SetFloat ("_Vignette", _vignette);
			_uberMaterial.SetTexture ("_AccumTex", _accumTexture1);
			_uberMaterial.SetFloat ("_MotionBlur", _motionBlur);
		}

  		RenderTexture source2 = source;

		bool depthOfFieldEnabled = _depthOfFieldEffect != null && _depthOfFieldEffect.enabled;

		if (depthOfFieldEnabled) {
			// With depth of field on, the shader output goes into the second accumulation texture,
			// which then becomes the input to the depth of field pass; with bypass on, the raw
			// source is passed instead.
			if (!_bypassShader) {
				Graphics.Blit (source, _accumTexture2, _uberMaterial);
				source2 = _accumTexture2;
			}
		}
		else {
			if (_bypassShader) {
				Graphics.Blit(source, destination);
			}
			else if (_useMotionBlur && _motionBlur > 0.0f) {
				Graphics.Blit (source, _accumTexture2, _uberMaterial);
				Graphics.Blit (_accumTexture2, destination);
			} else {
				Graphics.Blit (_sourceTexture, destination, _uberMaterial);
			}
		}

		// After the swap, this frame's texture becomes the history, and the old history texture is
		// matched to the source size so it can be written next frame.
		var temp = _accumTexture1;
		_accumTexture1 = _accumTexture2;
		_accumTexture2 = temp;
		_accumTexture2 = UpdateAccumTexture(source, _accumTexture2);


		if (depthOfFieldEnabled) {
			_depthOfFieldEffect.OnRenderImageBUM (source2, destination);
		} 
	}
}
