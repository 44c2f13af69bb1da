using UnityEngine;
using System;
using System.Collections.Generic;
using Hybreed.MeshUtility;

// Much the same as MeshStuff, except something you can insert stuff into at runtime.
[System.Serializable]
public class DynamicMesh {

	private Pool<LOD> _lods;

	// to distribute the work across multiple frames
	private int _bakingLOD = 0;
	private int _bakingLODMesh = 0;

	public DynamicMesh() {
		_lods = new Pool<LOD> (true);
		_lods.ClearFunc = delegate(LOD item) {
			item.Clear();
		};
	}

	public void Clear() {
		_lods.Clear();
		_bakingLOD = 0;
		_bakingLODMesh = 0;
	}

	private LOD GetLOD(int lodIx) {
		// Grows the pool until the index exists; each new LOD gets its position in the active list
		// as lodIx.
		while (lodIx >= _lods.Active.Count) {
			LOD l = _lods.Take();
			l.lodIx = _lods.Active.Count-1;
		}
		return _lods.Active[lodIx];
	}

	/// <summary>
	/// Pool entry i is appended into LOD i, so pool order defines detail level.
	/// </summary>
	public void AppendLODs(MeshStuffPool meshStuffPool, Vector3 position, Quaternion rotation, Vector3 scale) {
		for (int i = 0; i < meshStuffPool.Active.Count; i++) {
			LOD lod = GetLOD(i);
			lod.Append(meshStuffPool.Active[i], position, rotation, scale);
		}
	}

	public void Prebake() {
		for (int i = 0; i < _lods.Active.Count; i++) {
			_lods.Active[i].Prebake();
		}
	}

	public void Bake(MeshPool meshPool, bool recalculateNormals) {
		for (int i = 0; i < _lods.Active.Count; i++) {
			LOD lod = _lods.Active[i];
			lod.Bake(meshPool, recalculateNormals);
		}
	}

	/// <summary>
	/// Bakes one mesh per call and returns true once all LODs are done, then resets so the next
	/// call starts over; with no LODs it completes at once.
	/// </summary>
	public bool BakeTimeSliced(MeshPool meshPool, bool recalculateNormals = false) {
		bool complete = false;
		// do a bit of the work
		if (_bakingLOD < _lods.Active.Count) {
			LOD lod = _lods.Active[_bakingLOD];
			if (_bakingLODMesh < lod.BakedMeshCount) {
				lod.Bake(meshPool, _bakingLODMesh, recalculateNormals);
				_bakingLODMesh++;
			}
			// incrase counter for next time
			if (_bakingLODMesh == lod.BakedMeshCount) {
				_bakingLOD++;
				_bakingLODMesh = 0;
			}
		}
		// check if we're complete
		if (_bakingLOD == _lods.Active.Count) {
			complete = true;
			_bakingLOD = 0;
			_bakingLODMesh = 0;
		}
		
		return complete;
	}

	/// <summary>
	/// Renames all of this LOD's meshes after the step, not just the new ones.
	/// </summary>
	private void BakeStep(MeshPool meshPool, int lodIx, int meshIx, bool recalculateNormals) {
		// you are baking a multiple baked-meshes, per level of detail.
		// so, if you have 
		// LOD0: stone, brick, force-field
		// LOD1: stone, brick, force-field
		// LOD2: stone, brick, force-field
		// You have stone, brick and forcefield on all of those LODs.
		LOD lod = _lods.Active[lodIx];
		if (meshIx < lod.BakedMeshCount) {
			lod.Bake(meshPool, meshIx, recalculateNormals);
		}
		for (int j = 0; j < lod.BakedMeshes.Count; j++) {
			lod.BakedMeshes[j].name = "LOD " + lodIx;
		}
	}

	// spawn a really poor hierarchy.
	public void SpawnMeshRenderers(GameObjectPool gameObjectPool, Material material, Transform parent) {

		// pickup the active objects before we spawn any more
		int baseActive = gameObjectPool.Active.Count;

		for (int i = 0; i < _lods.Active.Count; i++) {
			LOD lod = _lods.Active[i];
			int usedCount = 0;
			for (int j = 0; j < lod.BakedMeshes.Count; j++) {
				Mesh mesh = lod.BakedMeshes[j];

				GameObject meshObj = null;
				// usedCount restarts per LOD, so every LOD reuses the same object slots; later
				// LODs overwrite earlier ones on those objects.
				int gIx = baseActive + usedCount;
				if (gIx < gameObjectPool.Active.Count) {
					meshObj = gameObjectPool.Active[gIx];
				}
				else {
					meshObj = gameObjectPool.Take();
				}
				meshObj.SetActive(true);
				meshObj.name = "Mesh Renderer";
				meshObj.transform.SetParent(parent, false);

				MeshFilter mf = meshObj.GetComponent<MeshFilter>();
				if (mf == null) {
					mf = meshObj.AddComponent<MeshFilter>();
				}
				MeshRenderer mr = meshObj.GetComponent<MeshRenderer>();
				if (mr == null) {
					mr = meshObj.AddComponent<MeshRenderer>();
				}
				MeshLODSelector mLOD = meshObj.GetComponent<MeshLODSelector>();
				if (mLOD == null) {
					mLOD = meshObj.AddComponent<MeshLODSelector>();
				}
				
				// Only LOD 0 to 2 get a distance; higher levels get 0.
				float maxDistance = 0.0f;
				if (i == 0)
					maxDistance = 150.0f;
				if (i == 1)
					maxDistance = 250.0f;
				if (i == 2)
					maxDistance = 400.0f;
				
				mLOD.SetMesh(mesh, i, maxDistance);
				mr.material = material;

				usedCount++;
			}
		}

	}


	protected class LOD {

		public int lodIx;
		private MeshStuff _meshStuff = new MeshStuff();
		private List<Mesh> _bakedMeshes = new List<Mesh>();

		public int BakedMeshCount { get { return _meshStuff.BakedMeshCount;} }
		public List<Mesh> BakedMeshes { get { return _bakedMeshes;} }

		public void Clear() {
			_meshStuff.Clear();
			_bakedMeshes.Clear();
		}

		public void Append(MeshStuff meshStuff, Matrix4x4 matrix) {
			if (_meshStuff == null) {
				_meshStuff = new MeshStuff();
			}
			_meshStuff.Append(meshStuff, matrix);
		}
		
		public void Append(MeshStuff meshStuff, Vector3 position, Quaternion rotation, Vector3 scale) {
			if (_meshStuff == null) {
				_meshStuff = new MeshStuff();
			}
			_meshStuff.Append(meshStuff, position, rotation, scale);
		}
		
		public void Prebake() {
			if (_meshStuff != null) {
				_meshStuff.Prebake();
			}
		}
		
		public void Bake(MeshPool meshPool, bool recalculateNormals) {
			// if for some reason you are using this LOD slot, but there's nothing in it,
			// then it's just not done.
			if (_meshStuff == null)
				return;
			
			for (int i = 0; i < _meshStuff.BakedMeshCount; i++) {
				Bake(meshPool, i, recalculateNormals);
			}
		}

		public void Bake(MeshPool meshPool, int meshIx, bool recalculateNormals) {
			// if for some reason you are using this LOD slot, but there's nothing in it,
			// then it's just not done.
			if (_meshStuff == null)
				return;
			
			// Baked meshes are found as whatever the pool activated during this call.
			int start = meshPool.Active.Count;
			_meshStuff.Bake(meshPool, meshIx, recalculateNormals);
			for (int i = start, j = meshPool.Active.Count; i < j; i++) {
				Mesh m = meshPool.Active[i];
				_bakedMeshes.Add(m);
				// The names use lodIx, which GetLOD set when the LOD was taken.
				m.name = "LOD " + lodIx;
			}
		}
	}
}
