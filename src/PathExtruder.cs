/*
 * Grows or shrinks float paths with ClipperLib offsetting. Each added path is converted to integer
 * points with FixedPointScale and given a join and end style from PathType. DoExtrude offsets
 * every path added since the last Clear by delta and converts the result back, either into a new
 * list or into a caller's PathPool.
 */
using System.Collections.Generic;
using UnityEngine;
using ClipperLib;

public class PathExtruder {
	private float _fixedPointScale = 100f;
	
	private ClipperOffset _co = new ClipperOffset();

	private IntPathPool _intPathPool = new IntPathPool();

	public float FixedPointScale {
		get { return _fixedPointScale; }
		set { _fixedPointScale = value; }
	}
	
	public enum PathType {
		OpenLineRound,
		OpenLineSquare,
		OpenLineButt,

		ClosedLineRound,
		ClosedLineSquare,

		PolygonRound,
		PolygonSquare
	}

	public void Clear()
	{
		_co.Clear();
		_intPathPool.Clear();
	}

	public void AddPath(List<Vector2> path, PathType pathType) {
		List<IntPoint> intPath = Handy.PathToIntPath(path, _fixedPointScale);
		
		// The defaults match OpenLineRound and apply to any value the switch does not list.
		JoinType joinType = JoinType.jtRound;
		EndType endType = EndType.etOpenRound;
		
		switch (pathType) {
		case PathType.OpenLineRound:
			joinType = JoinType.jtRound;  endType = EndType.etOpenRound;
			break;
		case PathType.OpenLineSquare:
			joinType = JoinType.jtSquare; endType = EndType.etOpenSquare;
			break;
		// Butt ends are cut flush at the endpoints, while corners still get square joins.
		case PathType.OpenLineButt:
			joinType = JoinType.jtSquare; endType = EndType.etOpenButt;
			break;
		case PathType.ClosedLineRound:
			joinType = JoinType.jtRound;  endType = EndType.etClosedLine;
			break;
		case PathType.ClosedLineSquare:
			joinType = JoinType.jtSquare; endType = EndType.etClosedLine;
			break;
		case PathType.PolygonRound:
			joinType = JoinType.jtRound;  endType = EndType.etClosedPolygon;
			break;
		case PathType.PolygonSquare:
			joinType = JoinType.jtSquare; endType = EndType.etClosedPolygon;
			break;
		}
		
		_co.AddPath(intPath, joinType, endType);
	}
	
	// Add multiple paths to the path extruder.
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
	
	public ListOfListOfVector2 DoExtrude(float delta) {
		List<List<IntPoint>> resultPaths = new List<List<IntPoint>>();

		// delta is scaled by FixedPointScale: 0.5 at the default scale of 100 offsets by 50
		// integer units.
		_co.Execute(ref resultPaths, delta * _fixedPointScale);
		return Handy.IntPathsToPaths(resultPaths, _fixedPointScale);
	}

	public void DoExtrude(PathPool pathPool, float delta) {
		// The reused pool is emptied first so that earlier results do not mix in.
		_intPathPool.Clear();
		_co.Execute(_intPathPool, delta * _fixedPointScale);
		Handy.IntPathsToPathsPool(pathPool, _intPathPool.Active, _fixedPointScale);
	}
}
