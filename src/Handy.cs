using System.Collections.Generic;
using ClipperLib;
using UnityEngine;

/// <summary>
/// Conversions between the top-view plane (Vector2 x, y = world x, z) and the world, and between
/// float paths and Clipper's fixed-point paths.
/// </summary>
public static class Handy
{
	public static Vector2 Vector3DToVector2D(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 Vector2DToVector3D(Vector2 v, float height)
	{
		return new Vector3(v.x, height, v.y);
	}

	public static List<IntPoint> PathToIntPath(List<Vector2> path, float scale)
	{
		List<IntPoint> intPath = new List<IntPoint>(path.Count);
		for (int i = 0; i < path.Count; i++)
		{
			intPath.Add(new IntPoint((long)Mathf.Round(path[i].x * scale), (long)Mathf.Round(path[i].y * scale)));
		}
		return intPath;
	}

	public static ListOfListOfVector2 IntPathsToPaths(List<List<IntPoint>> intPaths, float scale)
	{
		ListOfListOfVector2 paths = new ListOfListOfVector2();
		for (int i = 0; i < intPaths.Count; i++)
		{
			ListOfVector2 path = new ListOfVector2();
			AddIntPath(path, intPaths[i], scale);
			paths.Add(path);
		}
		return paths;
	}

	/// <summary>
	/// Takes one path from the pool for each fixed-point path.
	/// </summary>
	public static void IntPathsToPathsPool(PathPool pool, List<List<IntPoint>> intPaths, float scale)
	{
		for (int i = 0; i < intPaths.Count; i++)
		{
			List<Vector2> path = pool.Take();
			path.Clear();
			AddIntPath(path, intPaths[i], scale);
		}
	}

	private static void AddIntPath(List<Vector2> path, List<IntPoint> intPath, float scale)
	{
		float inverse = 1.0f / scale;
		for (int j = 0; j < intPath.Count; j++)
		{
			path.Add(new Vector2(intPath[j].X * inverse, intPath[j].Y * inverse));
		}
	}
}
