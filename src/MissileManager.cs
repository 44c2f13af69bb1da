/*
 * Spawns and despawns missiles through SimplePool using missilePrefab. SpawnMissile returns null
 * when the pool gives no instance or the instance has no Missile component.
 */
using UnityEngine;

public class MissileManager : SingletonBehaviour<MissileManager>
{
    public GameObject missilePrefab;

    private void Start()
    {
    }
    
    private void Update()
    {
    }
    
    public Missile SpawnMissile(Vector3 position, Quaternion rotation)
    {
        Missile missile = null;
        
        GameObject missileInstance = SimplePool.Spawn(missilePrefab, position, rotation);
        if(missileInstance != null)
        {
            missile = missileInstance.GetComponent<Missile>();
        }

        return missile;
    }

    public void DespawnMissile(Missile missile)
    {
        SimplePool.Despawn(missile.gameObject);
    }
}
