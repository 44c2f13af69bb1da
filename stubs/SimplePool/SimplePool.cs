// Stand-in for SimplePool (community prefab pool): one pool per prefab; Spawn reuses an inactive instance or instantiates one, Despawn deactivates it and puts it back.
using System.Collections.Generic;
using UnityEngine;

public static class SimplePool
{
	private class Pool
	{
		public readonly GameObject prefab;
		public readonly Stack<GameObject> inactive = new Stack<GameObject>();
		public int made;

		public Pool(GameObject prefab)
		{
			this.prefab = prefab;
		}
	}

	// Keyed by reference: two destroyed objects both equal null under Unity's ==.
	private static readonly Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>(ReferenceEqualityComparer.Instance);
	// Spawned objects that are out of their pool; a despawned object is not a member.
	private static readonly Dictionary<GameObject, Pool> _members = new Dictionary<GameObject, Pool>(ReferenceEqualityComparer.Instance);

	public static void Preload(GameObject prefab, int count)
	{
		GameObject[] spawned = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			spawned[i] = Spawn(prefab, Vector3.zero, Quaternion.identity);
		}
		for (int i = 0; i < count; i++)
		{
			Despawn(spawned[i]);
		}
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		Pool pool;
		if (!_pools.TryGetValue(prefab, out pool))
		{
			DropDestroyed();
			pool = new Pool(prefab);
			_pools.Add(prefab, pool);
		}

		GameObject go = null;
		while (go == null && pool.inactive.Count > 0)
		{
			go = pool.inactive.Pop();
		}
		if (go == null)
		{
			go = Object.Instantiate(prefab);
			go.name = prefab.name + " (" + pool.made++ + ")";
		}

		_members[go] = pool;
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.SetActive(true);
		return go;
	}

	public static void Despawn(GameObject go)
	{
		Pool pool;
		if (!_members.TryGetValue(go, out pool))
		{
			Debug.Log("Object '" + go.name + "' wasn't spawned from a pool. Destroying it instead.");
			Object.Destroy(go);
			return;
		}
		_members.Remove(go);
		go.SetActive(false);
		pool.inactive.Push(go);
	}

	public static bool IsPoolMember(GameObject go)
	{
		return _members.ContainsKey(go);
	}

	// Objects and prefabs destroyed since (an engine reset destroys them all) leave the pools.
	private static void DropDestroyed()
	{
		List<GameObject> dead = new List<GameObject>();
		foreach (GameObject prefab in _pools.Keys)
		{
			if (prefab == null)
			{
				dead.Add(prefab);
			}
		}
		foreach (GameObject go in _members.Keys)
		{
			if (go == null)
			{
				dead.Add(go);
			}
		}
		for (int i = 0; i < dead.Count; i++)
		{
			_pools.Remove(dead[i]);
			_members.Remove(dead[i]);
		}
	}
}
