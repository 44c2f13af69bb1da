/*
 * Records hardware details into Transient, restores the saved graphics quality and applies it, and
 * adapts render scale and fog to a smoothed frame rate. Start runs InitQualityAttributes, which
 * loads the saved value through SetQuality. SetQuality stores, saves and broadcasts changes
 * through the static sigQualityChanged. Update smooths the frame rate every frame but changes
 * render scale only every _renderScaleCheckDelay seconds.
 */
using UnityEngine;
using System;

public class QualityManager : SingletonBehaviour<QualityManager>
{
    [SerializeField]
    private int _quality;
    [SerializeField]
    private int _imageEffectsThreshold;
    [SerializeField]
    private SimpleUberPostProcess _uberPostProcess;

    private int _systemMemorySize;
    private int _processorCount;
    private int _processorFrequency;
    private int _graphicsShaderLevel;
    private int _graphicsMemorySize;
    private float _timeTillNextResCheck;

    public static Action<int> sigQualityChanged;

    [SerializeField]
    private float _fps = 60;

    [SerializeField]
    private float _minRenderScale = 0.5f;
    [SerializeField]
    private float _renderScaleCheckDelay = 0.5f;

    public int Quality { get { return _quality; } }

    private void Start()
    {
        InitQualityAttributes();
        // Quality 0 gives t = 1 and level 0, quality 1 gives t = .5 and level 1, and 2 or more
        // gives t = 0 and level 2.
        float t = Mathf.Clamp01(1f - _quality / 2f);
        int qualityLevel = (int)Mathf.Lerp(2, 0, t);
        QualitySettings.SetQualityLevel(qualityLevel);
        int userFrameRate = 60;

        Application.targetFrameRate = userFrameRate;

        bool developmentBuild = false;
        Transient.SetBool("DEVELOPMENT_BUILD", developmentBuild);

        if (_uberPostProcess != null)
        {
            _uberPostProcess.RenderScale = 1f;
        }

    }

    private void Update()
    {
        float newFps = 1f / Time.unscaledDeltaTime;
        // Exponential smoothing weighted by frame time: at 60 fps the average moves about 1.7%
        // toward the new sample each frame.
        _fps = Mathf.Lerp(_fps, newFps, Time.unscaledDeltaTime);

        Transient.SetInt("SYS_FPS", (int)_fps);
        if (_uberPostProcess != null)
        {
            Transient.SetFloat("SYS_RENDERSCALE", _uberPostProcess.RenderScale);
        }

        _timeTillNextResCheck -= Time.unscaledDeltaTime;
        if (_timeTillNextResCheck < 0)
        {
            _timeTillNextResCheck = _renderScaleCheckDelay;
            if (_uberPostProcess != null)
            {
                float newRenderScale = _uberPostProcess.RenderScale;
                // Below 30 fps the scale drops by .1 and above 40 it rises by .05; between 30 and
                // 40 it stays. Fog turns off below 20 and on above 50, and the result is clamped
                // to _minRenderScale..1.
                if (_fps < 30f)
                {
                    newRenderScale -= .1f;
                    if (_fps < 20)
                    {
                        RenderSettings.fog = false;
                    }
                }
                else if (_fps > 40f)
                {
                    newRenderScale += .05f;
                    if (_fps > 50f)
                    {
                        RenderSettings.fog = true;
                    }
                }
                newRenderScale = Mathf.Clamp(newRenderScale, _minRenderScale, 1);
                _uberPostProcess.RenderScale = newRenderScale;
            }
        }
    }

    private void InitQualityAttributes()
    {
        int recommendedQuality = 0;

        _processorCount = SystemInfo.processorCount;
        Transient.SetInt("SYS_PROCESSOR_COUNT", _processorCount);

        _processorFrequency = SystemInfo.processorFrequency;
        Transient.SetInt("SYS_PROCESSOR_FREQUENCY", _processorFrequency);

        _graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
        Transient.SetInt("SYS_SHADER_LEVEL", _graphicsShaderLevel);

        _systemMemorySize = SystemInfo.systemMemorySize;
        Transient.SetInt("SYS_SYSTEM_MEMORY_SIZE", _systemMemorySize);

        _graphicsMemorySize = SystemInfo.graphicsMemorySize;
        Transient.SetInt("SYS_GRAPHICS_MEMORY_SIZE", _graphicsMemorySize);

        Transient.SetInt("SYS_SCREEN_WIDTH", Screen.width);
        Transient.SetInt("SYS_SCREEN_HEIGHT", Screen.height);

        recommendedQuality = PrefsManager.GetInt("GRAPHICS_QUALITY", 2);

        // Reset to -1 so SetQuality sees a change and fires sigQualityChanged even when the saved
        // value equals the serialized one.
        _quality = -1;
        SetQuality(recommendedQuality);
    }

    public void SetQuality(int quality)
    {
        // Repeated values are ignored, so listeners hear only real changes.
        if (_quality != quality)
        {
            _quality = quality;
            Transient.SetInt("GRAPHICS_QUALITY", _quality);
            PrefsManager.SetInt("GRAPHICS_QUALITY", _quality);

            if (sigQualityChanged != null)
            {
                sigQualityChanged(_quality);
            }
        }
    }
}
