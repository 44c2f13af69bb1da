/*
 * Pools GameObjects that each carry a mesh filter, mesh collider, mesh renderer and
 * MeshLODSelector. InitFunc adds those components once, when an item is created, and records them
 * in a lookup dictionary that both closures share. When an item is returned, ClearFunc reads the
 * components back from that dictionary, deactivates the object, resets its local transform and
 * detaches meshes and materials, so the next Take starts blank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A concrete, non-generic list type, so the pool's lists can be serialized.
/// </summary>
[Serializable]
public class ListOfGameObject : ListOf<GameObject> {}

[Serializable]
public class GameObjectPool : TypedPool<GameObject, ListOfGameObject>
{
	private struct GameObjectInfo
	{
		public MeshFilter meshFilter;
		public MeshCollider meshCollider;
		public MeshRenderer meshRenderer;
		public MeshLODSelector meshLODSelector;
	}

	#region CONSTRUCTORS //**************************************
	public GameObjectPool() : base(true) 
	{
		Dictionary<GameObject, GameObjectInfo> lookup = new Dictionary<GameObject, GameObjectInfo>();

		// pool-specific initialization logic
		InitFunc = delegate(GameObject item)
		{				
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = Vector3.one;

			GameObjectInfo info = new GameObjectInfo();
			info.meshFilter = item.AddComponent<MeshFilter>();				
			info.meshCollider = item.AddComponent<MeshCollider>();				
			info.meshRenderer = item.AddComponent<MeshRenderer>();				
			info.meshLODSelector = item.AddComponent<MeshLODSelector>();										

			lookup[item] = info;
		};

		// pool-specific clear logic
		ClearFunc = delegate(GameObject item)
		{
			item.SetActive(false);
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = Vector3.one;

			// Needs InitFunc to have run for this item; an item with no lookup entry throws
			// KeyNotFoundException here.
			GameObjectInfo info = lookup[item];				
			info.meshFilter.sharedMesh = null;
			info.meshCollider.enabled = false;
			info.meshCollider.sharedMesh = null;
			info.meshCollider.material = null;
			info.meshRenderer.enabled = false;
			info.meshRenderer.material = null;				
			info.meshLODSelector.enabled = false;
			info.meshLODSelector.Clear();
		};					
	}		
	#endregion //*************************************************
}
