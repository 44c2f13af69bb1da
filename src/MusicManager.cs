/*
 * Plays music presets through one AudioSource and controls the music mixer's volume. The enabled
 * state mirrors the "Music" pref: Start subscribes to changes and applies the stored value, and
 * each change writes the pref back, refreshes the mixer and raises sigMusicEnabled. Every frame
 * the current preset instance is advanced with unscaled time, and it calls PlayPreset when its
 * clip should change. Instances come from a pool, so switching back to a preset resumes from its
 * stored time.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : SingletonBehaviour<MusicManager> {

	[SerializeField]
    AudioMixer _musicMixer;

    [SerializeField]
    AudioSource _musicAudioSource;

    [SerializeField]
    Pool<MusicPresetInstance> _presetInstancePool;

    /// <summary>
    /// The instance advanced in Update; it is replaced by each PlayPresetInternal.
    /// </summary>
    MusicPresetInstance _presetInstance = null;

    public Action<bool> sigMusicEnabled;

    [SerializeField]
    float _musicVolume = 1;

    [SerializeField]
    bool _musicEnabled = true;

    string _musicPrefsKey = "Music";

    public bool MusicEnabled {
        get {
            return _musicEnabled;
        }
        set {
            this.EnableMusic(value);
        }
    }

    void Start() {
        // A new pool replaces any serialized one, so pool contents set in the Inspector are
        // discarded here.
        this._presetInstancePool = new Pool<MusicPresetInstance>(true);

        //music
        PrefsManager.AddChangedSignal(_musicPrefsKey, OnPrefsChanged);
        // Applies the stored pref at start-up, defaulting to enabled when none is stored.
        OnPrefsChanged(_musicPrefsKey);

        PauseManager.sigPause += OnPause;
    }

    private void OnPause(bool paused) {
        this.RefreshMixerAttributes();
    }

    void Update() {
        if(_presetInstance != null) {
            // Unscaled time keeps preset timing independent of the game's time scale.
            _presetInstance.Update(Time.unscaledDeltaTime);
        }
    }

    void OnPrefsChanged(string key) {
        if (key == _musicPrefsKey) {
            EnableMusic(PrefsManager.GetBool(_musicPrefsKey,true));
        }
    }

    void EnableMusic(bool enable) {
        // Only a real change acts. If writing the pref raises the changed signal again, the nested
        // call finds the value equal and returns.
        if (_musicEnabled != enable) {
            _musicEnabled = enable;
            PrefsManager.SetBool(_musicPrefsKey, _musicEnabled);
            this.RefreshMixerAttributes();

            if(sigMusicEnabled != null) {
                sigMusicEnabled(_musicEnabled);
            }
        }
    }

    void RefreshMixerAttributes() {

        // A volume from 0 to 1 is mapped linearly onto -80 to 0 dB: 1 gives 0, 0.5 gives -40, and
        // disabled or paused gives -80.
        float volume = _musicEnabled ? _musicVolume : 0;

        if(PauseManager.IsPaused) {
            volume = 0;
        }

        float attenuation = Mathf.LerpUnclamped(-80, 0, volume);
        _musicMixer.SetFloat("MusicVolume", attenuation);
    }

    MusicPresetInstance FindPresetInstance(MusicPreset preset) {
        MusicPresetInstance result = null;
        // A linear search by reference over the pool's active instances; it returns null if the
        // preset has none yet.
        for(int i = 0; i < _presetInstancePool.Active.Count; ++i) {
            if(_presetInstancePool.Active[i].Preset == preset) {
                result = _presetInstancePool.Active[i];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Plays the preset.
    /// </summary>
    /// <param name="preset">Preset.</param>
    public static void PlayPreset(MusicPreset preset) {
        if(MusicManager._instance != null) {
            MusicManager._instance.PlayPresetInternal(preset);
        }
    }

    void PlayPresetInternal(MusicPreset preset) {

        MusicPresetInstance presetInstance = this.FindPresetInstance(preset);

        if(presetInstance == null) {
            presetInstance = _presetInstancePool.Take();
            presetInstance.SetPreset(preset);
        }

        _musicAudioSource.clip = presetInstance.GetCurrentClip();
        // The stored time is applied, so a resumed preset continues where it left off. Play is
        // only called when the source is stopped; a playing source takes the new clip and time
        // without a restart call.
        _musicAudioSource.time = presetInstance.PlaybackTime;
        if(!_musicAudioSource.isPlaying) {
            _musicAudioSource.Play();
        }

        _presetInstance = presetInstance;
    }

}
