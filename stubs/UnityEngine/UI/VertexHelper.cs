// Stand-in for UnityEngine.UI.VertexHelper (engine): collects UI vertices and triangle indices and writes them into a Mesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		readonly List<Vector3> _positions = new List<Vector3>();
		readonly List<Vector3> _normals = new List<Vector3>();
		readonly List<Color> _colors = new List<Color>();
		readonly List<Vector2> _uv0s = new List<Vector2>();
		readonly List<int> _indices = new List<int>();

		public void Clear()
		{
			_positions.Clear();
			_normals.Clear();
			_colors.Clear();
			_uv0s.Clear();
			_indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			AddVert(new UIVertex { position = position, normal = UIVertex.simpleVert.normal, color = color, uv0 = uv0 });
		}

		public void AddVert(UIVertex v)
		{
			_positions.Add(v.position);
			_normals.Add(v.normal);
			_colors.Add(v.color);
			_uv0s.Add(v.uv0);
		}

		// Indices are taken as given (relative to the helper's first vertex), as Unity does.
		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			if (verts != null)
				foreach (var v in verts)
					AddVert(v);
			if (indices != null)
				_indices.AddRange(indices);
		}

		public void FillMesh(Mesh mesh)
		{
			mesh.Clear();
			mesh.SetVertices(_positions);
			mesh.SetNormals(_normals);
			mesh.SetColors(_colors);
			mesh.SetUVs(0, _uv0s);
			mesh.SetTriangles(_indices, 0);
			mesh.RecalculateBounds();
		}
	}
}
