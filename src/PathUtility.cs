using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queries on open 2D polylines (x = world x, y = world z). Normals point to the right of the
/// direction of travel in the top view (travelling +y, the right is +x), so a positive offset is on
/// the right-hand side.
/// </summary>
public static class PathUtility
{
	public enum PathType
	{
		Open
	}

	/// <summary>
	/// Per-path data, filled on first use; Clear() must be called when the path's points change.
	/// </summary>
	public class Cache
	{
		public float totalDistance;

		// distances[i] is the length of the segment from point i to i + 1 (0 for the last point);
		// cumulative[i] is the distance from the start to point i.
		internal List<float> distances = new List<float>();
		internal List<float> cumulative = new List<float>();
		internal List<Vector2> segmentNormals = new List<Vector2>();
		internal List<Vector2> normals = new List<Vector2>();
		internal List<Vector2> miters = new List<Vector2>();

		private bool _hasDistances;
		private bool _hasNormals;
		// A cache handed a different or changed path refills itself instead of answering for the
		// old one.
		private List<Vector2> _path;
		private int _count;
		private Vector2 _first;
		private Vector2 _last;

		public void Clear()
		{
			_hasDistances = false;
			_hasNormals = false;
			_path = null;
			totalDistance = 0;
		}

		private void Validate(List<Vector2> points)
		{
			int count = points.Count;
			if (_path != points || _count != count || (count > 0 && (_first != points[0] || _last != points[count - 1])))
			{
				_hasDistances = false;
				_hasNormals = false;
				_path = points;
				_count = count;
				_first = count > 0 ? points[0] : Vector2.zero;
				_last = count > 0 ? points[count - 1] : Vector2.zero;
			}
		}

		// Generators fill caches on worker threads while the main thread may read the same path.
		internal void EnsureDistances(List<Vector2> points)
		{
			lock (this)
			{
				FillDistances(points);
			}
		}

		internal void EnsureNormals(List<Vector2> points)
		{
			lock (this)
			{
				FillNormals(points);
			}
		}

		private void FillDistances(List<Vector2> points)
		{
			Validate(points);
			if (_hasDistances)
			{
				return;
			}

			distances.Clear();
			cumulative.Clear();
			float total = 0;
			for (int i = 0; i < points.Count; i++)
			{
				float length = i < points.Count - 1 ? (points[i + 1] - points[i]).magnitude : 0;
				distances.Add(length);
				cumulative.Add(total);
				total += length;
			}
			totalDistance = total;
			_hasDistances = true;
		}

		private void FillNormals(List<Vector2> points)
		{
			FillDistances(points);
			if (_hasNormals)
			{
				return;
			}

			int count = points.Count;
			segmentNormals.Clear();
			normals.Clear();
			miters.Clear();

			// Zero-length segments borrow the normal of the nearest real segment before them (or
			// after them at the start).
			int firstValid = -1;
			for (int s = 0; s < count - 1; s++)
			{
				if (distances[s] > 0)
				{
					segmentNormals.Add(RightOf((points[s + 1] - points[s]) / distances[s]));
					if (firstValid < 0)
					{
						firstValid = s;
					}
				}
				else
				{
					segmentNormals.Add(segmentNormals.Count > 0 ? segmentNormals[s - 1] : Vector2.zero);
				}
			}
			for (int s = 0; s < firstValid; s++)
			{
				segmentNormals[s] = segmentNormals[firstValid];
			}

			for (int i = 0; i < count; i++)
			{
				if (count < 2)
				{
					normals.Add(Vector2.zero);
					miters.Add(Vector2.zero);
					continue;
				}

				Vector2 before = segmentNormals[Mathf.Max(i - 1, 0)];
				Vector2 after = segmentNormals[Mathf.Min(i, count - 2)];
				Vector2 normal = (before + after).normalized;
				if (normal.sqrMagnitude == 0)
				{
					normal = after;
				}

				// The miter keeps both neighbouring offset segments at the full offset distance.
				float cos = Vector2.Dot(normal, after);
				float scale = cos > 0.25f ? 1.0f / cos : 4.0f;
				normals.Add(normal);
				miters.Add(normal * scale);
			}
			_hasNormals = true;
		}
	}

	private static Vector2 RightOf(Vector2 forward)
	{
		return new Vector2(forward.y, -forward.x);
	}

	private static Cache Use(Cache cache)
	{
		return cache ?? new Cache();
	}

	/// <summary>
	/// Finds the segment holding the distance (clamped to the path) and the fraction along it.
	/// </summary>
	private static void Locate(List<Vector2> points, float distance, Cache cache, out int segment, out float alpha)
	{
		cache.EnsureDistances(points);
		segment = 0;
		alpha = 0;
		int count = points.Count;
		if (count < 2)
		{
			return;
		}

		if (distance >= cache.totalDistance)
		{
			segment = count - 2;
			alpha = 1;
			return;
		}
		if (distance <= 0)
		{
			return;
		}

		// Last segment whose start is at or before the distance.
		int lo = 0;
		int hi = count - 2;
		while (lo < hi)
		{
			int mid = (lo + hi + 1) / 2;
			if (cache.cumulative[mid] <= distance)
			{
				lo = mid;
			}
			else
			{
				hi = mid - 1;
			}
		}
		segment = lo;
		float length = cache.distances[lo];
		alpha = length > 0 ? Mathf.Clamp01((distance - cache.cumulative[lo]) / length) : 0;
	}

	public static List<float> GenerateDistances(List<Vector2> points, Cache cache)
	{
		cache = Use(cache);
		cache.EnsureDistances(points);
		return cache.distances;
	}

	public static float GenerateTotalDistance(List<Vector2> points, PathType pathType, Cache cache = null)
	{
		cache = Use(cache);
		cache.EnsureDistances(points);
		return cache.totalDistance;
	}

	/// <summary>
	/// Unit normal per point, averaged from the segments either side.
	/// </summary>
	public static List<Vector2> GenerateNormals(List<Vector2> points, PathType pathType, Cache cache = null)
	{
		cache = Use(cache);
		cache.EnsureNormals(points);
		return cache.normals;
	}

	public static Vector2 PointAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		if (points.Count == 0)
		{
			return Vector2.zero;
		}

		cache = Use(cache);
		int segment;
		float alpha;
		Locate(points, distance, cache, out segment, out alpha);
		if (points.Count == 1)
		{
			return points[0];
		}
		return Vector2.LerpUnclamped(points[segment], points[segment + 1], alpha);
	}

	public static Vector2 ForwardAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		Vector2 normal = NormalAtDistance(points, distance, pathType, cache);
		return new Vector2(-normal.y, normal.x);
	}

	/// <summary>
	/// The right-hand normal of the segment at the distance, so a point found by
	/// GetNearestLinearPoint and moved along it by its offset lands back where it was.
	/// </summary>
	public static Vector2 NormalAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		if (points.Count < 2)
		{
			return Vector2.zero;
		}

		cache = Use(cache);
		int segment;
		float alpha;
		Locate(points, distance, cache, out segment, out alpha);
		cache.EnsureNormals(points);
		return cache.segmentNormals[segment];
	}

	/// <summary>
	/// The lateral direction that Track moves a position along by its offset: the same as the normal.
	/// </summary>
	public static Vector2 TangentAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		return NormalAtDistance(points, distance, pathType, cache);
	}

	public static Vector3 PositionAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		Vector2 point = PointAtDistance(points, distance, pathType, cache);
		return new Vector3(point.x, 0, point.y);
	}

	public static Quaternion RotationAtDistance(List<Vector2> points, float distance, PathType pathType, Cache cache = null)
	{
		Vector2 forward = ForwardAtDistance(points, distance, pathType, cache);
		if (forward.sqrMagnitude == 0)
		{
			return Quaternion.identity;
		}
		return Quaternion.LookRotation(new Vector3(forward.x, 0, forward.y));
	}

	/// <summary>
	/// Moves every point along its miter normal, so each offset segment runs parallel to its source
	/// at the given distance. The cache is the source path's.
	/// </summary>
	public static void Offset(List<Vector2> result, List<Vector2> path, float offset, PathType pathType, Cache cache = null)
	{
		cache = Use(cache);
		cache.EnsureNormals(path);
		result.Clear();
		for (int i = 0; i < path.Count; i++)
		{
			result.Add(path[i] + cache.miters[i] * offset);
		}
	}

	public static List<Vector2> Offset(List<Vector2> path, float offset, PathType pathType, Cache cache = null)
	{
		List<Vector2> result = new List<Vector2>(path.Count);
		Offset(result, path, offset, pathType, cache);
		return result;
	}

	public static Vector2 GetNearestLinearPoint(Vector2 point, List<Vector2> path, PathType pathType)
	{
		int index;
		float alpha;
		float offset;
		return GetNearestLinearPoint(point, path, pathType, out index, out alpha, out offset);
	}

	/// <summary>
	/// The nearest point on the segments; index is the segment's first point, alpha the fraction
	/// along it, offset the signed distance (positive on the right).
	/// </summary>
	public static Vector2 GetNearestLinearPoint(Vector2 point, List<Vector2> path, PathType pathType, out int index, out float alpha, out float offset)
	{
		index = 0;
		alpha = 0;
		offset = 0;
		if (path.Count == 0)
		{
			return point;
		}
		if (path.Count == 1)
		{
			offset = (point - path[0]).magnitude;
			return path[0];
		}

		Vector2 nearest = path[0];
		float bestSqr = float.MaxValue;
		for (int s = 0; s < path.Count - 1; s++)
		{
			Vector2 a = path[s];
			Vector2 ab = path[s + 1] - a;
			float lengthSqr = ab.sqrMagnitude;
			float t = lengthSqr > 0 ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSqr) : 0;
			Vector2 candidate = a + ab * t;
			float sqr = (point - candidate).sqrMagnitude;
			if (sqr < bestSqr)
			{
				bestSqr = sqr;
				nearest = candidate;
				index = s;
				alpha = t;
			}
		}

		Vector2 segment = path[index + 1] - path[index];
		Vector2 toPoint = point - nearest;
		float side = Vector2.Dot(toPoint, RightOf(segment));
		offset = side < 0 ? -toPoint.magnitude : toPoint.magnitude;
		return nearest;
	}

	public static Vector2 GetNearestPoint(Vector2 point, List<Vector2> path, PathType pathType, out int index, out float alpha)
	{
		float offset;
		return GetNearestLinearPoint(point, path, pathType, out index, out alpha, out offset);
	}

	/// <summary>
	/// Distance from the start to point index, plus alpha of the segment after it.
	/// </summary>
	public static float GetDistanceForIndex(List<Vector2> path, int index, float alpha, Cache cache = null)
	{
		if (path.Count == 0)
		{
			return 0;
		}

		cache = Use(cache);
		cache.EnsureDistances(path);
		index = Mathf.Clamp(index, 0, path.Count - 1);
		return cache.cumulative[index] + alpha * cache.distances[index];
	}

	public static float DistanceAtPoint(List<Vector2> path, int index, float alpha, Cache cache = null)
	{
		return GetDistanceForIndex(path, index, alpha, cache);
	}

	/// <summary>
	/// Copies the part of inPath that starts at point startIndex and runs for distance, ending on an
	/// interpolated point (or at the path's end).
	/// </summary>
	public static void Extract(List<Vector2> outPath, Cache outCache, List<Vector2> inPath, int startIndex, float distance, Cache inCache = null)
	{
		outPath.Clear();
		if (outCache != null)
		{
			outCache.Clear();
		}
		if (inPath.Count == 0)
		{
			return;
		}

		inCache = Use(inCache);
		inCache.EnsureDistances(inPath);
		startIndex = Mathf.Clamp(startIndex, 0, inPath.Count - 1);
		outPath.Add(inPath[startIndex]);

		float remaining = distance;
		for (int i = startIndex; i < inPath.Count - 1 && remaining > 0; i++)
		{
			float length = inCache.distances[i];
			if (length < remaining)
			{
				outPath.Add(inPath[i + 1]);
			}
			else
			{
				outPath.Add(Vector2.Lerp(inPath[i], inPath[i + 1], remaining / length));
			}
			remaining -= length;
		}
	}
}
