/*
 * Runs ClipperLib polygon boolean operations on float paths. Each path is added as subject or clip
 * and converted to integer points with FixedPointScale, and the Clipper keeps every added path
 * until Clear. DoClip executes the chosen operation into a reused integer pool, then converts the
 * result back with the same scale. The result goes either into a caller's PathPool or into a new
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using ClipperLib;

public class PathClipper {

	public enum PathType {
		Subject,
		Clip
	}

	public enum ClipType {
		Difference,
		Intersection,
		Union,
		Xor
	}

	/// <summary>
	/// Both conversions read this scale, so it must stay the same from adding paths to clipping
	/// them.
	/// </summary>
	private float _fixedPointScale = 100f;

	private Clipper _c = new Clipper();

	private IntPathPool _intPathPool = new IntPathPool();

	public float FixedPointScale {
		get { return _fixedPointScale; }
		set { _fixedPointScale = value; }
	}

	public void Clear()
	{
		_c.Clear();
		_intPathPool.Clear();
	}

	// Add a path to the path clipper.
	public void AddPath(List<Vector2> path, PathType pathType) {
		PolyType polyType = PolyType.ptSubject;
		if (pathType == PathType.Clip) polyType = PolyType.ptClip;
		List<IntPoint> intPath = Handy.PathToIntPath(path, _fixedPointScale);
		// true adds the path as a closed polygon.
		_c.AddPath(intPath, polyType, true);
	}

	// Add multiple paths to the path clipper.
	public void AddPaths(List<List<Vector2>> paths, PathType pathType) {
		for (int i = 0; i < paths.Count; i++) {
			AddPath(paths[i], pathType);
		}
	}

	public void AddPaths(ListOfListOfVector2 paths, PathType pathType) {
		for (int i = 0; i < paths.Count; i++) {
			AddPath(paths[i], pathType);
		}
	}

	// Clip the path.
	public void DoClip(PathPool outPool, ClipType clipType)
	{
		ClipperLib.ClipType clipperClip = ClipperLib.ClipType.ctDifference;
		// Even-odd filling treats areas covered an even number of times as outside.
		PolyFillType pft = PolyFillType.pftEvenOdd;
		PolyFillType pct = PolyFillType.pftEvenOdd;

		if (clipType == ClipType.Intersection) {
			clipperClip = ClipperLib.ClipType.ctIntersection;
		}
		else if (clipType == ClipType.Union) {
			clipperClip = ClipperLib.ClipType.ctUnion;
			// Union uses non-zero filling instead, so overlapping paths with the same winding
			// merge rather than cancel.
			pft = PolyFillType.pftNonZero;
			pct = PolyFillType.pftNonZero;
		}
		else if (clipType == ClipType.Xor) {
			clipperClip = ClipperLib.ClipType.ctXor;
		}

		// The pool is reused between calls, so it is emptied before each result.
		_intPathPool.Clear();
		_c.Execute(clipperClip, _intPathPool, pft, pct);
		Handy.IntPathsToPathsPool(outPool, _intPathPool.Active, _fixedPointScale);
	}
		
	public ListOfListOfVector2 DoClip(ClipType clipType)
	{
		ClipperLib.ClipType clipperClip = ClipperLib.ClipType.ctDifference;
		PolyFillType pft = PolyFillType.pftEvenOdd;
		PolyFillType pct = PolyFillType.pftEvenOdd;
		
		if (clipType == ClipType.Intersection) {
			clipperClip = ClipperLib.ClipType.ctIntersection;
		}
		else if (clipType == ClipType.Union) {
			clipperClip = ClipperLib.ClipType.ctUnion;
			pft = PolyFillType.pftNonZero;
			pct = PolyFillType.pftNonZero;
		}
		else if (clipType == ClipType.Xor) {
			clipperClip = ClipperLib.ClipType.ctXor;
		}
		
		_intPathPool.Clear();
		_c.Execute(clipperClip, _intPathPool, pft, pct);

		ListOfListOfVector2 paths = Handy.IntPathsToPaths(_intPathPool.Active, _fixedPointScale);
		return paths;
	}
}
