using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A 2D path with one vertex (UV and height) per point, for MeshTessellator.
/// </summary>
public class Polygon2D
{
	public struct Vertex
	{
		public Vector2 uv;
		// Added to the tessellator's height for this point.
		public float height;

		public Vertex(Vector2 uv, float height)
		{
			this.uv = uv;
			this.height = height;
		}
	}

	public List<Vector2> path = new List<Vector2>();
	public List<Vertex> vertices = new List<Vertex>();

	public void Clear()
	{
		path.Clear();
		vertices.Clear();
	}

	public void SetPath(List<Vector2> points)
	{
		path.Clear();
		path.AddRange(points);
	}

	/// <summary>
	/// u = 0, v = distance along the path to the point.
	/// </summary>
	public void GenerateUVsFromPathDistances()
	{
		vertices = new List<Vertex>(path.Count);
		float distance = 0;
		for (int i = 0; i < path.Count; i++)
		{
			if (i > 0)
			{
				distance += (path[i] - path[i - 1]).magnitude;
			}
			vertices.Add(new Vertex(new Vector2(0, distance), 0));
		}
	}
}
