// Stand-in for UnityEngine.Mesh (engine): vertex data and triangles per sub-mesh; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Color[] _colors = new Color[0];
		readonly Vector2[][] _uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
		readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };
		Bounds _bounds;

		public Mesh()
		{
		}

		public int vertexCount
		{
			get { return _vertices.Length; }
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])_colors.Clone(); }
			set { _colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uvs[0].Clone(); }
			set { _uvs[0] = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])_uvs[1].Clone(); }
			set { _uvs[1] = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Bounds bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}

		public int subMeshCount
		{
			get { return _subMeshes.Count; }
			set
			{
				while (_subMeshes.Count > Math.Max(value, 0))
				{
					_subMeshes.RemoveAt(_subMeshes.Count - 1);
				}
				while (_subMeshes.Count < value)
				{
					_subMeshes.Add(new int[0]);
				}
			}
		}

		// All sub-meshes in order; setting replaces them with one sub-mesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] subMesh in _subMeshes)
				{
					all.AddRange(subMesh);
				}
				return all.ToArray();
			}
			set
			{
				_subMeshes.Clear();
				_subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
				RecalculateBounds();
			}
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])_subMeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			// Here an index at or past subMeshCount first adds empty sub-meshes up to it, while
			// Unity logs an error and leaves the mesh unchanged.
			if (submesh >= _subMeshes.Count)
			{
				subMeshCount = submesh + 1;
			}
			_subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
			RecalculateBounds();
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			SetTriangles(triangles != null ? triangles.ToArray() : null, submesh);
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			_vertices = inVertices.ToArray();
		}

		public void SetNormals(List<Vector3> inNormals)
		{
			_normals = inNormals.ToArray();
		}

		public void SetColors(List<Color> inColors)
		{
			_colors = inColors.ToArray();
		}

		public void SetColors(List<Color32> inColors)
		{
			_colors = inColors.ConvertAll(c => (Color)c).ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			_uvs[channel] = uvs.ToArray();
		}

		public void Clear()
		{
			Clear(true);
		}

		/// <summary>
		/// This stub ignores keepVertexLayout, whereas Unity uses it to decide whether the vertex
		/// attribute layout is kept.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_colors = new Color[0];
			for (int i = 0; i < _uvs.Length; i++)
			{
				_uvs[i] = new Vector2[0];
			}
			_subMeshes.Clear();
			_subMeshes.Add(new int[0]);
			_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds();
				return;
			}
			Vector3 min = _vertices[0];
			Vector3 max = _vertices[0];
			for (int i = 1; i < _vertices.Length; i++)
			{
				min = Vector3.Min(min, _vertices[i]);
				max = Vector3.Max(max, _vertices[i]);
			}
			_bounds.SetMinMax(min, max);
		}

		// Each vertex gets the average of the normals of the triangles that use it, weighted by their area.
		public void RecalculateNormals()
		{
			Vector3[] sums = new Vector3[_vertices.Length];
			foreach (int[] subMesh in _subMeshes)
			{
				for (int i = 0; i + 2 < subMesh.Length; i += 3)
				{
					int a = subMesh[i];
					int b = subMesh[i + 1];
					int c = subMesh[i + 2];
					Vector3 n = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
					sums[a] += n;
					sums[b] += n;
					sums[c] += n;
				}
			}
			for (int i = 0; i < sums.Length; i++)
			{
				sums[i] = sums[i].normalized;
			}
			_normals = sums;
		}

		/// <summary>
		/// This is empty here, while Unity marks the mesh for frequent updates.
		/// </summary>
		public void MarkDynamic()
		{
		}

		/// <summary>
		/// This is empty here, while Unity reorders the mesh data for faster rendering.
		/// </summary>
		public void Optimize()
		{
		}
	}
}
