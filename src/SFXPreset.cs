using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound asset with either one fixed clip or a list to choose from at random.
/// </summary>
[CreateAssetMenu()]
public class SFXPreset : ScriptableObject {

    [SerializeField]
    AudioClip clip;

    [SerializeField]
    List<AudioClip> clips;

    public float volumeScale = 1f;

    public SFX type = SFX.UI;
    
    /// <summary>
    /// Gets the clip.
    /// </summary>
    /// <value>The clip.</value>
    public AudioClip Clip {
        get { return this.clip; }
    }

    public List<AudioClip> Clips {
        get { return this.clips; }
    }

    /// <summary>
    /// Gets the next clip based on random probability if clips
    /// is present, otherwise the basic clip.
    /// </summary>
    /// <value>The next clip.</value>
    public AudioClip NextClip {
        get {
            AudioClip clip = this.clip;

            // A fixed clip always wins; the list is used only when no single clip is set. An empty
            // list gives null.
            if(clip == null) {
                if(clips.Count > 0) {
                    int index = UnityEngine.Random.Range(0, clips.Count);
                    clip = clips[index];
                }
            }

            return clip;
        }
    }

}
