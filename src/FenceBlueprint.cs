using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fence laid along a road edge: pieces cycled in order, on the inside and/or outside of turns.
/// Each piece's LOD meshes are copied into a MeshStuffPool by Prepare, on the main thread, because
/// FenceGenerator reads them on its worker thread.
/// </summary>
[CreateAssetMenu]
public class FenceBlueprint : ScriptableObject
{
	[Serializable]
	public class Section
	{
		public enum CollisionType
		{
			None,
			Bounds,
			Mesh
		}

		public CollisionType collision = CollisionType.Bounds;
		public MeshLODGroup meshLODGroup;
		/// <summary>Length of road one piece covers before FenceGenerator rescales it.</summary>
		public MinMaxFloat length = new MinMaxFloat(10.0f, 10.0f);

		[SerializeField]
		private MinMaxFloat _rotationInDegrees = new MinMaxFloat(0.0f, 0.0f);
		[SerializeField]
		private float _scale = 1.0f;

		[NonSerialized]
		private MeshStuffPool _meshStuffPool;
		[NonSerialized]
		private Bounds _bounds;

		public MinMaxFloat RotationInDegrees { get { return _rotationInDegrees; } }
		public float Scale { get { return _scale; } }
		public MeshStuffPool MeshStuffPool { get { return _meshStuffPool; } }
		public Bounds Bounds { get { return _bounds; } }

		public float GetLength(System.Random random)
		{
			return length.Lerp((float)random.NextDouble());
		}

		public void Prepare()
		{
			if (_meshStuffPool != null)
			{
				return;
			}

			_meshStuffPool = new MeshStuffPool();
			_bounds = new Bounds(Vector3.zero, Vector3.one);

			if (meshLODGroup != null && meshLODGroup.MeshLODCount > 0)
			{
				_meshStuffPool.AddMeshLODGroup(meshLODGroup);
				Mesh mesh = meshLODGroup.GetMeshLOD(0);
				if (mesh != null)
				{
					_bounds = mesh.bounds;
				}
			}
		}
	}

	public List<Section> sections = new List<Section>();
	/// <summary>Outward distance from the road edge.</summary>
	public float offset = 1.0f;
	public bool useOnInsideOfTurn = true;
	public bool useOnOutsideOfTurn = true;
	/// <summary>Sections turning less than this (degrees) get no fence from this blueprint.</summary>
	public float minAbsExitRotation = 0.0f;

	public bool UseOnTrackEdge(bool edgeIsInsideOfTurn, float absExitRotation)
	{
		if (absExitRotation < minAbsExitRotation)
		{
			return false;
		}

		return edgeIsInsideOfTurn ? useOnInsideOfTurn : useOnOutsideOfTurn;
	}

	public void Prepare()
	{
		for (int i = 0; i < sections.Count; i++)
		{
			sections[i].Prepare();
		}
	}
}
