using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns 2D paths (x, y = world x, z) into mesh data at height positionZ: the strip between each
/// pair of added paths, or a wall hanging from each path.
/// </summary>
public class MeshTessellator
{
	public enum PathType
	{
		Line
	}

	public float positionZ = 0;
	public Vector2 uvScale = Vector2.one;

	private List<List<Vector2>> _paths = new List<List<Vector2>>();
	// The polygon a path came from (for its UVs), or null for a plain path.
	private List<Polygon2D> _polygons = new List<Polygon2D>();
	private List<float> _scratchA = new List<float>();
	private List<float> _scratchB = new List<float>();

	public void Clear()
	{
		_paths.Clear();
		_polygons.Clear();
	}

	public void AddPath(List<Vector2> path, PathType pathType)
	{
		_paths.Add(path);
		_polygons.Add(null);
	}

	public void AddPolygon(Polygon2D polygon, PathType pathType)
	{
		_paths.Add(polygon.path);
		_polygons.Add(polygon);
	}

	/// <summary>
	/// Fills the strip between consecutive paths with upward-facing triangles, pairing points by
	/// their fraction of each path's length, so the paths may have different point counts.
	/// </summary>
	public void DoTesselation(List<Vector3> vertices, List<Vector2> uvs, List<int> indices, List<Color> colors)
	{
		for (int p = 0; p + 1 < _paths.Count; p++)
		{
			int left = p;
			int right = p + 1;
			if (!IsOnRight(_paths[left], _paths[right]))
			{
				left = p + 1;
				right = p;
			}
			List<Vector2> a = _paths[left];
			List<Vector2> b = _paths[right];
			if (a.Count < 2 || b.Count < 2)
			{
				continue;
			}

			int baseA = vertices.Count;
			AddVertices(left, vertices, uvs, colors);
			int baseB = vertices.Count;
			AddVertices(right, vertices, uvs, colors);

			NormalisedDistances(a, _scratchA);
			NormalisedDistances(b, _scratchB);

			// Clockwise seen from above (left, forward, right) is the upper face in Unity.
			int i = 0;
			int j = 0;
			while (i < a.Count - 1 || j < b.Count - 1)
			{
				bool advanceA = j == b.Count - 1 || (i < a.Count - 1 && _scratchA[i + 1] <= _scratchB[j + 1]);
				if (advanceA)
				{
					indices.Add(baseA + i);
					indices.Add(baseA + i + 1);
					indices.Add(baseB + j);
					i++;
				}
				else
				{
					indices.Add(baseA + i);
					indices.Add(baseB + j + 1);
					indices.Add(baseB + j);
					j++;
				}
			}
		}
	}

	/// <summary>
	/// Hangs a wall of the given height (negative is down) from each path, facing the right of the
	/// path's direction. Vertices come in top/bottom pairs; uv.x is the fraction of the path's
	/// length, uv.y 0 at the top and 1 at the bottom.
	/// </summary>
	public void DoExtrude(float height, List<Vector3> vertices, List<Vector2> uvs, List<int> indices, List<Color> colors, bool closed)
	{
		for (int p = 0; p < _paths.Count; p++)
		{
			List<Vector2> path = _paths[p];
			if (path.Count < 2)
			{
				continue;
			}

			int count = closed ? path.Count + 1 : path.Count;
			float total = 0;
			for (int i = 1; i < count; i++)
			{
				total += (path[i % path.Count] - path[i - 1]).magnitude;
			}

			int baseIx = vertices.Count;
			float distance = 0;
			for (int i = 0; i < count; i++)
			{
				Vector2 point = path[i % path.Count];
				if (i > 0)
				{
					distance += (point - path[i - 1]).magnitude;
				}
				float u = total > 0 ? distance / total : 0;

				vertices.Add(new Vector3(point.x, positionZ, point.y));
				vertices.Add(new Vector3(point.x, positionZ + height, point.y));
				uvs.Add(new Vector2(u, 0));
				uvs.Add(new Vector2(u, 1));
				if (colors != null)
				{
					colors.Add(Color.white);
					colors.Add(Color.white);
				}
			}

			for (int i = 0; i < count - 1; i++)
			{
				int top0 = baseIx + i * 2;
				int bottom0 = top0 + 1;
				int top1 = top0 + 2;
				int bottom1 = top0 + 3;
				if (height <= 0)
				{
					indices.Add(top0); indices.Add(top1); indices.Add(bottom1);
					indices.Add(top0); indices.Add(bottom1); indices.Add(bottom0);
				}
				else
				{
					indices.Add(top0); indices.Add(bottom1); indices.Add(top1);
					indices.Add(top0); indices.Add(bottom0); indices.Add(bottom1);
				}
			}
		}
	}

	private void AddVertices(int pathIx, List<Vector3> vertices, List<Vector2> uvs, List<Color> colors)
	{
		List<Vector2> path = _paths[pathIx];
		Polygon2D polygon = _polygons[pathIx];
		bool polygonUVs = polygon != null && polygon.vertices != null && polygon.vertices.Count == path.Count;

		for (int i = 0; i < path.Count; i++)
		{
			Vector2 point = path[i];
			float height = polygonUVs ? polygon.vertices[i].height : 0;
			vertices.Add(new Vector3(point.x, positionZ + height, point.y));

			Vector2 uv = polygonUVs ? polygon.vertices[i].uv : point;
			uvs.Add(Vector2.Scale(uv, uvScale));
			if (colors != null)
			{
				colors.Add(Color.white);
			}
		}
	}

	private static void NormalisedDistances(List<Vector2> path, List<float> result)
	{
		result.Clear();
		float distance = 0;
		for (int i = 0; i < path.Count; i++)
		{
			if (i > 0)
			{
				distance += (path[i] - path[i - 1]).magnitude;
			}
			result.Add(distance);
		}
		for (int i = 0; i < result.Count; i++)
		{
			result[i] = distance > 0 ? result[i] / distance : (result.Count > 1 ? i / (float)(result.Count - 1) : 0);
		}
	}

	/// <summary>
	/// True when path b lies on the right of path a, judged at their starts.
	/// </summary>
	private static bool IsOnRight(List<Vector2> a, List<Vector2> b)
	{
		if (a.Count < 2 || b.Count < 1)
		{
			return true;
		}
		Vector2 forward = Vector2.zero;
		for (int i = 1; i < a.Count && forward.sqrMagnitude == 0; i++)
		{
			forward = a[i] - a[0];
		}
		Vector2 across = b[0] - a[0];
		// The right of forward (x, y) is (y, -x).
		return across.x * forward.y - across.y * forward.x >= 0;
	}
}
