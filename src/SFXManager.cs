/*
 * Routes sound effects and controls the SFX mixer. 2D clips go through one of two shared sources
 * with PlayOneShot, chosen by SFX type. 3D clips use pooled AudioSource objects, which are tracked
 * when autoCleanup is set and returned to the pool in Update once they stop.
 * RefreshMixerAttributes recomputes every mixer parameter whenever the enabled state, pause,
 * ducking or pitch changes. The enabled state mirrors the "SFX" pref. The static wrappers do
 * nothing when no instance exists.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using UnityEngine.Profiling;

public class SFXManager : SingletonBehaviour<SFXManager> {
	[SerializeField]
    AudioMixer _sfxMixer;

    [SerializeField]
    AudioSource _uiAudioSource;

    [SerializeField]
    AudioSource _2DGameAudioSource;

    [SerializeField]
    AudioSource _3DGameAudioPrefab;

    public Action<float> sigGlobalPitchChanged;
    public Action<bool> sigSFXEnabledChanged;
    public Action<float> sigSFXVolumeChanged;

    /// <summary>
    /// Holds only sources spawned with autoCleanup; sources spawned without it belong to the
    /// caller, who must pass them to DespawnAudioSource.
    /// </summary>
    List<AudioSource> _activeSources = new List<AudioSource>();

    /// <summary>
    /// Sets how fast the pitch follows the time scale: each frame closes a fraction deltaTime ×
    /// speed of the gap, which Lerp caps at the whole gap.
    /// </summary>
    [SerializeField]
    float _sfxPitchChangeSpeed = 10.0f;

    float _sfxPitch = 1;

    float _sfxVolume = 1;

    /// <summary>
    /// Chooses between the min and max game volume in the mixer; this is independent of the SFX
    /// enable and pause state.
    /// </summary>
    [SerializeField]
    bool _gameSoundsDucked = true;

    [SerializeField]
    float _gameVolumeMin = 0.8f;
    [SerializeField]
    float _gameVolumeMax = 0.95f;

    [SerializeField]
    bool _sfxEnabled = true;

    string _sfxPrefsKey = "SFX";

    public bool SFXEnabled {
        get {
            return _sfxEnabled;
        }
        set {
            this.SetSFXEnabled(value);
        }
    }

    void Start() {

        PrefsManager.AddChangedSignal(_sfxPrefsKey, OnPrefsChanged);
        OnPrefsChanged(_sfxPrefsKey);

        PauseManager.sigPause += OnPause;

        this.RefreshMixerAttributes();
    }

    private void OnPause(bool paused) {
        this.RefreshMixerAttributes();
    }

    void Update() {
        // With pitch 1, timeScale 0.5 and deltaTime 0.02 the factor is 0.2, giving 0.9 this frame.
        float pitch = Mathf.Lerp(_sfxPitch, GameManager.Instance.timeScale, Time.deltaTime * _sfxPitchChangeSpeed);
        if(_sfxPitch != pitch) {
            _sfxPitch = pitch;
            this.RefreshMixerAttributes();
        }

        // The loop runs in reverse because despawning removes entries from the list while it is
        // walked.
        for(int i = _activeSources.Count - 1; i >= 0; --i) {
            AudioSource audiosource = _activeSources[i];
            // A tracked source that has not started yet is also despawned here, so a source
            // spawned with autoCleanup must be played before the next Update.
            if (!audiosource.isPlaying) {
                DespawnAudioSourceInternal(audiosource);
            }
        }
    }

    void RefreshMixerAttributes() {
        float sfxVolume = _sfxEnabled ? _sfxVolume : 0;

        if(PauseManager.IsPaused) {
            sfxVolume = 0;
        }

        // Uses the same linear mapping onto -80 to 0 dB as the music volume; disabled or paused
        // gives -80.
        float attenuation = Mathf.LerpUnclamped(-80, 0, sfxVolume);
        _sfxMixer.SetFloat("SFXVolume", attenuation);
        _sfxMixer.SetFloat("MasterPitch", _sfxPitch);

        // A ducked game volume of 0.8 gives -16 dB, and 0.95 gives -4 dB.
        attenuation = Mathf.LerpUnclamped(-80, 0, _gameSoundsDucked ? _gameVolumeMin : _gameVolumeMax);

        _sfxMixer.SetFloat("GameVolume", attenuation);
    }

    void OnPrefsChanged(string key) {
        if (key == _sfxPrefsKey) {
            this.SetSFXEnabled(PrefsManager.GetBool(_sfxPrefsKey, true));
        }
    }

    public void DuckGameSounds(bool enable) {
        if(_gameSoundsDucked != enable) {
            _gameSoundsDucked = enable;
            this.RefreshMixerAttributes();
        }
    }

    void SetSFXEnabled(bool sfxEnabled) {
        if (_sfxEnabled != sfxEnabled) {
            _sfxEnabled = sfxEnabled;
            PrefsManager.SetBool(_sfxPrefsKey, sfxEnabled);
            this.RefreshMixerAttributes();

            if(sigSFXEnabledChanged != null) {
                sigSFXEnabledChanged(sfxEnabled);
            }
        }
    }

    void SetSFXVolume(float sfxVolume) {
        if(_sfxVolume != sfxVolume) {
            _sfxVolume = sfxVolume;
            this.RefreshMixerAttributes();

            if(sigSFXVolumeChanged != null) {
                sigSFXVolumeChanged(sfxVolume);
            }
        }
    }

    public void PlaySFXInternal(AudioClip clip, SFX type, float volumeScale = 1) {
        // Types other than Game and UI play nothing.
        if(type == SFX.Game) {
            _2DGameAudioSource.PlayOneShot(clip, volumeScale);
        } else if(type == SFX.UI) {
            _uiAudioSource.PlayOneShot(clip, volumeScale);
        }
    }

    public static void PlaySFX(AudioClip clip, SFX type, float volumeScale = 1) {
        if(SFXManager._instance != null) {
            SFXManager._instance.PlaySFXInternal(clip, type, volumeScale);
        }
    }

    public static void PlaySFX(SFXPreset preset) {
        if(preset != null) {
            // A random clip may be picked, and it can be null when the preset has no clip at all.
            AudioClip clip = preset.NextClip;
            SFXManager.PlaySFX(clip, preset.type, preset.volumeScale);
        }
    }

    void Play3DSFXInternal(SFXPreset preset, Vector3 position, Transform parent) {
        if(preset != null) {
            AudioSource audiosource = this.SpawnAudioSourceInternal(preset, position, parent);
            audiosource.Play();
        }
    }

    public static void Play3DSFX(SFXPreset preset, Vector3 position, Transform parent) {
        if(SFXManager._instance != null) {
            SFXManager._instance.Play3DSFXInternal(preset, position, parent);
        }
    }

    AudioSource SpawnAudioSourceInternal(SFXPreset preset, Vector3 position, Transform parent, bool autoCleanup = true) {
        AudioSource audiosource = null;
        // The object is spawned at the world position; reparenting with worldPositionStays true
        // keeps it there, and a null parent leaves it at the root.
        GameObject go = SimplePool.Spawn(_3DGameAudioPrefab.gameObject, position, Quaternion.identity);
        audiosource = go.GetComponent<AudioSource>();
        audiosource.clip = preset.NextClip;
        audiosource.loop = false;
        // The preset's volume scale becomes the source volume, since these sources are played with
        // Play, not PlayOneShot.
        audiosource.volume = preset.volumeScale;
        
        audiosource.transform.SetParent(parent, true);
        if(autoCleanup) {
            _activeSources.Add(audiosource);
        }

        return audiosource;
    }

    public static AudioSource SpawnAudioSource(SFXPreset preset, Vector3 position, Transform parent, bool autoCleanup = true) {
        AudioSource audiosource = null;
        if(SFXManager._instance != null) {
            audiosource = SFXManager._instance.SpawnAudioSourceInternal(preset, position, parent, autoCleanup);
        }

        return audiosource;
    }

    void DespawnAudioSourceInternal(AudioSource audiosource) {

        if(audiosource.isPlaying) {
            // Stopping first means the pooled object returns silent and does not carry the old
            // sound into its next use.
            audiosource.Stop();
        }

        SimplePool.Despawn(audiosource.gameObject);
        if(_activeSources.Contains(audiosource)) {
            _activeSources.Remove(audiosource);
        }
    }

    public static void DespawnAudioSource(AudioSource audiosource) {
        if(SFXManager._instance != null) {
            SFXManager._instance.DespawnAudioSourceInternal(audiosource);
        }
    }
}
