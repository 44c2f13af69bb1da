using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh data in plain lists, so it can be built on a worker thread. Prebake splits it into pieces
/// of at most kMaxVertices vertices (Unity's 16-bit index limit); Bake turns each piece into a
/// mesh on the main thread. Attribute lists are used only when they hold one entry per vertex.
/// </summary>
public class MeshStuff
{
	public const int kMaxVertices = 65000;

	private class Piece
	{
		public List<Vector3> vertices = new List<Vector3>();
		public List<Vector2> uvs = new List<Vector2>();
		public List<Color> colors = new List<Color>();
		public List<Vector3> normals = new List<Vector3>();
		public List<int> indices = new List<int>();

		public void Clear()
		{
			vertices.Clear();
			uvs.Clear();
			colors.Clear();
			normals.Clear();
			indices.Clear();
		}
	}

	private List<Vector3> _vertices = new List<Vector3>();
	private List<Vector2> _uvs = new List<Vector2>();
	private List<Color> _colors = new List<Color>();
	private List<Vector3> _normals = new List<Vector3>();
	private List<int> _indices = new List<int>();

	private List<Piece> _pieces = new List<Piece>();
	private int _pieceCount = -1;
	// The lists can be edited directly, so a prebake is trusted only while their sizes match.
	private int _prebakedVertexCount;
	private int _prebakedIndexCount;
	private int[] _remap;

	public List<Vector3> Vertices { get { return _vertices; } }
	public List<Vector2> UVs { get { return _uvs; } }
	public List<Color> Colors { get { return _colors; } }
	public List<Vector3> Normals { get { return _normals; } }
	public List<int> Indices { get { return _indices; } }

	public int BakedMeshCount
	{
		get
		{
			EnsurePrebaked();
			return _pieceCount;
		}
	}

	public void Clear()
	{
		_vertices.Clear();
		_uvs.Clear();
		_colors.Clear();
		_normals.Clear();
		_indices.Clear();
		_pieceCount = -1;
	}

	public void Append(MeshStuff other)
	{
		int baseIx = _vertices.Count;
		int count = other._vertices.Count;
		AppendAttribute(_uvs, other._uvs, baseIx, count);
		AppendAttribute(_colors, other._colors, baseIx, count);
		AppendAttribute(_normals, other._normals, baseIx, count);
		_vertices.AddRange(other._vertices);
		for (int i = 0; i < other._indices.Count; i++)
		{
			_indices.Add(baseIx + other._indices[i]);
		}
		_pieceCount = -1;
	}

	public void Append(MeshStuff other, Vector3 position, Quaternion rotation, Vector3 scale)
	{
		Append(other, Matrix4x4.TRS(position, rotation, scale));
	}

	/// <summary>
	/// Appends a transformed copy; a mirroring matrix also reverses the triangles so they keep
	/// facing outwards.
	/// </summary>
	public void Append(MeshStuff other, Matrix4x4 matrix)
	{
		int baseIx = _vertices.Count;
		int count = other._vertices.Count;
		AppendAttribute(_uvs, other._uvs, baseIx, count);
		AppendAttribute(_colors, other._colors, baseIx, count);

		Vector3 origin = matrix.MultiplyPoint(Vector3.zero);
		for (int i = 0; i < count; i++)
		{
			_vertices.Add(matrix.MultiplyPoint(other._vertices[i]));
		}

		if (other._normals.Count == count && count > 0)
		{
			while (_normals.Count < baseIx)
			{
				_normals.Add(Vector3.zero);
			}
			for (int i = 0; i < count; i++)
			{
				_normals.Add((matrix.MultiplyPoint(other._normals[i]) - origin).normalized);
			}
		}
		else
		{
			AppendAttribute(_normals, null, baseIx, count);
		}

		Vector3 ax = matrix.MultiplyPoint(Vector3.right) - origin;
		Vector3 ay = matrix.MultiplyPoint(Vector3.up) - origin;
		Vector3 az = matrix.MultiplyPoint(Vector3.forward) - origin;
		bool mirrored = Vector3.Dot(Vector3.Cross(ax, ay), az) < 0;
		for (int i = 0; i + 2 < other._indices.Count; i += 3)
		{
			_indices.Add(baseIx + other._indices[i]);
			_indices.Add(baseIx + other._indices[mirrored ? i + 2 : i + 1]);
			_indices.Add(baseIx + other._indices[mirrored ? i + 1 : i + 2]);
		}
		_pieceCount = -1;
	}

	public void Append(Mesh mesh, int subMesh)
	{
		if (mesh == null)
		{
			return;
		}

		int baseIx = _vertices.Count;
		Vector3[] vertices = mesh.vertices;
		int count = vertices.Length;
		AppendAttribute(_uvs, mesh.uv, baseIx, count);
		AppendAttribute(_colors, mesh.colors, baseIx, count);
		AppendAttribute(_normals, mesh.normals, baseIx, count);
		_vertices.AddRange(vertices);

		int[] triangles = mesh.GetTriangles(subMesh);
		for (int i = 0; i < triangles.Length; i++)
		{
			_indices.Add(baseIx + triangles[i]);
		}
		_pieceCount = -1;
	}

	public void Append(List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<int> indices)
	{
		int baseIx = _vertices.Count;
		int count = vertices.Count;
		AppendAttribute(_uvs, uvs, baseIx, count);
		AppendAttribute(_colors, colors, baseIx, count);
		AppendAttribute(_normals, null, baseIx, count);
		_vertices.AddRange(vertices);
		for (int i = 0; i < indices.Count; i++)
		{
			_indices.Add(baseIx + indices[i]);
		}
		_pieceCount = -1;
	}

	/// <summary>
	/// Keeps an attribute list aligned with the vertices: if either side has the attribute, the
	/// gaps are filled with default values.
	/// </summary>
	private static void AppendAttribute<T>(List<T> list, IList<T> source, int baseIx, int count)
	{
		bool hasSource = source != null && source.Count >= count;
		if (count == 0 || (!hasSource && list.Count == 0))
		{
			return;
		}
		while (list.Count < baseIx)
		{
			list.Add(default(T));
		}
		for (int i = 0; i < count; i++)
		{
			list.Add(hasSource ? source[i] : default(T));
		}
	}

	private void EnsurePrebaked()
	{
		if (_pieceCount < 0 || _prebakedVertexCount != _vertices.Count || _prebakedIndexCount != _indices.Count)
		{
			Prebake();
		}
	}

	/// <summary>
	/// Splits the triangles into pieces under the vertex limit. Data that fits in one mesh is used
	/// as it is, without a copy.
	/// </summary>
	public void Prebake()
	{
		_prebakedVertexCount = _vertices.Count;
		_prebakedIndexCount = _indices.Count;

		if (_vertices.Count == 0)
		{
			_pieceCount = 0;
			return;
		}
		if (_vertices.Count <= kMaxVertices)
		{
			_pieceCount = 1;
			return;
		}

		if (_remap == null || _remap.Length < _vertices.Count)
		{
			_remap = new int[_vertices.Count];
		}
		for (int i = 0; i < _vertices.Count; i++)
		{
			_remap[i] = -1;
		}

		bool hasUVs = _uvs.Count == _vertices.Count;
		bool hasColors = _colors.Count == _vertices.Count;
		bool hasNormals = _normals.Count == _vertices.Count;

		_pieceCount = 0;
		Piece piece = null;
		for (int t = 0; t + 2 < _indices.Count; t += 3)
		{
			if (piece == null || piece.vertices.Count + 3 > kMaxVertices)
			{
				// Vertices copied into the finished piece must be copied again into the new one.
				if (piece != null)
				{
					for (int i = 0; i < _vertices.Count; i++)
					{
						_remap[i] = -1;
					}
				}
				if (_pieces.Count <= _pieceCount)
				{
					_pieces.Add(new Piece());
				}
				piece = _pieces[_pieceCount++];
				piece.Clear();
			}

			for (int k = 0; k < 3; k++)
			{
				int ix = _indices[t + k];
				if (_remap[ix] < 0)
				{
					_remap[ix] = piece.vertices.Count;
					piece.vertices.Add(_vertices[ix]);
					if (hasUVs) piece.uvs.Add(_uvs[ix]);
					if (hasColors) piece.colors.Add(_colors[ix]);
					if (hasNormals) piece.normals.Add(_normals[ix]);
				}
				piece.indices.Add(_remap[ix]);
			}
		}
	}

	public void Bake(MeshPool meshPool)
	{
		int count = BakedMeshCount;
		for (int i = 0; i < count; i++)
		{
			Bake(meshPool, i, false);
		}
	}

	/// <summary>
	/// Fills one mesh taken from the pool with prebaked piece meshIx.
	/// </summary>
	public void Bake(MeshPool meshPool, int meshIx, bool recalculateNormals)
	{
		if (meshIx < 0 || meshIx >= BakedMeshCount)
		{
			return;
		}

		Mesh mesh = meshPool.Take();
		if (_vertices.Count <= kMaxVertices)
		{
			Fill(mesh, _vertices, _uvs, _colors, _normals, _indices);
		}
		else
		{
			Piece piece = _pieces[meshIx];
			Fill(mesh, piece.vertices, piece.uvs, piece.colors, piece.normals, piece.indices);
		}

		mesh.RecalculateBounds();
		if (recalculateNormals)
		{
			mesh.RecalculateNormals();
		}
	}

	public void CopyToMesh(Mesh mesh)
	{
		Fill(mesh, _vertices, _uvs, _colors, _normals, _indices);
	}

	private static void Fill(Mesh mesh, List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<Vector3> normals, List<int> indices)
	{
		mesh.Clear();
		mesh.SetVertices(vertices);
		if (uvs.Count == vertices.Count)
		{
			mesh.SetUVs(0, uvs);
		}
		if (colors.Count == vertices.Count)
		{
			mesh.SetColors(colors);
		}
		if (normals.Count == vertices.Count && normals.Count > 0)
		{
			mesh.SetNormals(normals);
		}
		mesh.SetTriangles(indices, 0);
	}
}
