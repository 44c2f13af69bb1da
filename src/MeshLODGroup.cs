using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One model's meshes from most to least detailed.
/// </summary>
public class MeshLODGroup : ScriptableObject
{
	[SerializeField] private List<Mesh> _meshes = new List<Mesh>();

	public List<Mesh> Meshes { get { return _meshes; } }
	public int MeshLODCount { get { return _meshes.Count; } }

	/// <summary>
	/// Levels past the last give the last (least detailed) mesh; an empty group gives null.
	/// </summary>
	public Mesh GetMeshLOD(int lod)
	{
		if (_meshes.Count == 0)
		{
			return null;
		}
		return _meshes[Mathf.Clamp(lod, 0, _meshes.Count - 1)];
	}
}
