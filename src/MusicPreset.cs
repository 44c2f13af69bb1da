/*
 * Defines a music preset asset and the per-preset playback state. MusicPreset lists clips with a
 * playback type. MusicPresetInstance tracks a clip index and elapsed time, advanced by
 * MusicManager each frame. When the time passes the clip's length, the playback type decides what
 * happens next: move to another clip and call MusicManager.PlayPreset to load it, or wrap the time
 * to loop the same clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class MusicPreset : ScriptableObject {

    [SerializeField]
    MusicPlaybackType _playbackType;

    [SerializeField]
    float _playbackTime;

    [SerializeField]
    List<AudioClip> _clips = new List<AudioClip>();

    public MusicPlaybackType PlaybackType {
        get { return _playbackType; }
    }

    public List<AudioClip> Clips {
        get { return _clips; }
    }

    public float PlaybackTime {
        get { return _playbackTime; }
    }
}

[Serializable]
public class MusicPresetInstance {
    [SerializeField]
    MusicPreset _preset;

    [SerializeField]
    float _playbackTime;

    /// <summary>
    /// Index into the preset's clip list; it is reset to 0 whenever a preset is assigned.
    /// </summary>
    [SerializeField]
    int _clipIndex;

    public MusicPreset Preset {
        get { return _preset; }
    }

    public float PlaybackTime {
        get { return _playbackTime; }
    }

    public int ClipIndex {
        get { return _clipIndex; }
    }

    public void SetPreset(MusicPreset preset) {
        _preset = preset;
        _clipIndex = 0;
        _playbackTime = 0.0f;
    }

    /// <summary>
    /// Returns null when the index is past the end, including for an empty list; Update then does
    /// nothing.
    /// </summary>
    public AudioClip GetCurrentClip() {
        AudioClip clip = null;
        if(_clipIndex < _preset.Clips.Count) {
            clip = _preset.Clips[_clipIndex];
        }
        return clip;
    }

    public void Update(float timeDelta) {

        AudioClip clip = this.GetCurrentClip();

        if(clip == null) {
            return;
        }
        bool next = false;

        // Only this counter is compared with the clip's length; the AudioSource itself is not
        // read.
        _playbackTime += timeDelta;

        if(_playbackTime >= clip.length) {
            next = true;
        }

        if(!next) {
            return;
        }

        bool timeClamp = false;

        if(_preset.PlaybackType == MusicPlaybackType.SingleClip && _preset.Clips.Count == 1) {
            timeClamp = true;
        }
        else if(this.Preset.PlaybackType == MusicPlaybackType.RandomClip) {
            // Adds 1 to Count-1 (the integer Range excludes its maximum), so the new index always
            // differs when there is more than one clip. With 4 clips, index 2 and a roll of 3
            // gives (2+3)%4 = 1. With a single clip the index stays 0.
            _clipIndex = (_clipIndex + UnityEngine.Random.Range(1, _preset.Clips.Count)) % _preset.Clips.Count;
            _playbackTime = 0.0f;
            // Time is reset before the call, because PlayPreset finds this same instance and
            // applies its time to the source.
            MusicManager.PlayPreset(_preset);
        }
        else if(this.Preset.PlaybackType == MusicPlaybackType.IntroThenLoop) {
            // Clip 0 is the intro and plays once; after it, clip 1 keeps looping through the time
            // wrap below.
            if(_clipIndex == 0) {
                _clipIndex++;
                _playbackTime = 0.0f;
                MusicManager.PlayPreset(_preset);
            } else {
                timeClamp = true;
            }
        }
        if(timeClamp) {
            // The time wraps by whole clip lengths: length 30 and time 31.5 gives 1.5.
            while(_playbackTime >= clip.length) {
                _playbackTime -= clip.length;
            }
        }
    }
}
