/*
 * Asset pairing a particle prefab with its preloaded pool size.
 */
using UnityEngine;

[CreateAssetMenu]
public class ParticleEffect : ScriptableObject {
    public GameObject prefab;
    public int startPoolCount = 1;
}
