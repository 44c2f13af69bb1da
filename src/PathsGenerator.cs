using Belvivia;
using UnityEngine;

[System.Serializable]
public class PathsGenerator : ThingProcessor<Section, SectionPaths> {

	[SerializeField]
	[HideInInspector]
	private ListOfVector2 _centerPath = new ListOfVector2();
	[SerializeField]
	[HideInInspector]
	private ListOfVector2 _leftEdge = new ListOfVector2();
	[SerializeField]
	[HideInInspector]
	private ListOfVector2 _rightEdge = new ListOfVector2();
	[SerializeField]
	[HideInInspector]
	private ListOfVector2 _laneMarkerPath = new ListOfVector2();
	[SerializeField]
	[HideInInspector]
	private PathUtility.Cache _cache = new PathUtility.Cache();

	public PathsGenerator() : base("PathsGenerator") { }

	private void Clear() {
		this._centerPath.Clear();
		this._leftEdge.Clear();
		this._rightEdge.Clear();
		this._laneMarkerPath.Clear();
		this._cache.Clear();
	}

	protected override bool ProcessThing(Section section, SectionPaths paths) {
		this.GenerateLines(paths, section);

		section.paths = paths;
		section.State = Section.BuildState.PathsComplete;
		return true;
	}

	/// <summary>
	/// Builds the centre line, road and terrain edges, lane markers and lane centre paths from the
	/// track path and the lane widths.
	/// </summary>
	private void GenerateLines(SectionPaths paths, Section section) {
		this.Clear();

		float worldWidth = TrackGenerator.Instance.worldWidth;

		// Set the center line of the road
		this._centerPath.Clear();
		for (int i = 0; i < section.TrackPath.Count; ++i) {
			this._centerPath.Add(section.TrackPath[i]);
		}

		int numLanes = section.Blueprint.lanes.Count;
		float roadWidth = 0.0f;
		float centerLaneOffset = 0.0f;
		for (int i = 0; i < numLanes; ++i) {
			LaneBlueprint lane = section.Blueprint.lanes[i];
			// The centre line runs through the middle of the Center-type lane. If there is none,
			// the offset stays 0 and the centre line becomes the left edge.
			if (lane.type == LaneBlueprint.Type.Center) {
				centerLaneOffset = roadWidth + lane.width * 0.5f;
			}
			roadWidth += lane.width;
		}
		// The distance from the centre line to the right edge. For widths 3, 2 and 3 with the
		// middle lane as Center, centerLaneOffset is 4 and this is 4.
		float forwardLaneOffset = roadWidth - centerLaneOffset;

		// Set road and terrain edges
		paths.centerLine.SetPoints(this._centerPath);
		paths.maxRoadWidth = roadWidth;
		paths.terrainWidth = worldWidth;

		PathUtility.Offset(this._leftEdge, this._centerPath, -centerLaneOffset, PathUtility.PathType.Open);
		paths.roadEdges[0].SetPoints(this._leftEdge);

		PathUtility.Offset(this._rightEdge, this._centerPath, forwardLaneOffset, PathUtility.PathType.Open);
		paths.roadEdges[1].SetPoints(this._rightEdge);

		paths.terrainEdges[0].SetPoints(PathUtility.Offset(this._centerPath, -centerLaneOffset - worldWidth * 0.5f, PathUtility.PathType.Open));
		paths.terrainEdges[1].SetPoints(PathUtility.Offset(this._centerPath, forwardLaneOffset + worldWidth * 0.5f, PathUtility.PathType.Open));

		// Create lane marker paths
		float laneOffset = -centerLaneOffset;
		for (int i = 0; i < numLanes; ++i) {
			LaneBlueprint lane = section.Blueprint.lanes[i];
			// This is each lane's right boundary, so the last marker coincides with the right road
			// edge. The lane's own centre path sits half a width back from it.
			laneOffset += lane.width;

			this._laneMarkerPath.Clear();
			PathUtility.Offset(this._laneMarkerPath, this._centerPath, laneOffset, PathUtility.PathType.Open, this._cache);

			SectionPath newPath = paths.TakePath();
			newPath.SetPoints(this._laneMarkerPath);
			paths.LaneMarkers.Add(newPath);

			if (lane.type == LaneBlueprint.Type.Forward) {
				SectionPath markingPath = paths.TakePath();
				this._laneMarkerPath.Clear();
				PathUtility.Offset(this._laneMarkerPath, this._centerPath, laneOffset - lane.width * 0.5f, PathUtility.PathType.Open, this._cache);
				markingPath.SetPoints(this._laneMarkerPath);
				paths.ForwardLanes.Add(markingPath);
			} else if (lane.type == LaneBlueprint.Type.Oncoming) {
				SectionPath markingPath = paths.TakePath();
				this._laneMarkerPath.Clear();
				PathUtility.Offset(this._laneMarkerPath, this._centerPath, laneOffset - lane.width * 0.5f, PathUtility.PathType.Open, this._cache);
				markingPath.SetPoints(this._laneMarkerPath);
				paths.OncomingLanes.Add(markingPath);
			}
		}
	}

}
