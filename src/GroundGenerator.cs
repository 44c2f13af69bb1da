using System.Collections.Generic;
using Belvivia;
using UnityEngine;

/// <summary>
/// Builds a section's road surface, kerb and both terrain strips. Road and kerb go into one
/// MeshStuff and terrain into another, and both are baked into one mesh.
/// </summary>
[System.Serializable]
public class GroundGenerator : ThingProcessor<Section, SectionMesh> {

	[HideInInspector]
	[SerializeField]
	private Pool<MeshUtility.MeshStuff> _meshStuffPool;

	public float uvScaleRoad = 1.0f;
	public float uvScaleTerrain = 1.0f;
	/// <summary>
	/// Negative, so the road surface sits below the terrain and the kerb is extruded down to it.
	/// </summary>
	public float roadHeight = -1.0f;

	private MeshUtility.MeshStuff _roadMeshStuff = new MeshUtility.MeshStuff();
	private MeshUtility.MeshStuff _leftTerrainMeshStuff = new MeshUtility.MeshStuff();
	private MeshUtility.MeshStuff _rightTerrainMeshStuff = new MeshUtility.MeshStuff();
	private MeshUtility.MeshStuff _edgeMeshStuff = new MeshUtility.MeshStuff();

	[SerializeField]
	private List<Vector2> _rightRoadEdge = new List<Vector2>();

	[SerializeField]
	[HideInInspector]
	private MeshTessellator _mt = new MeshTessellator();
	[SerializeField]
	[HideInInspector]
	private Polygon2D[] _roadPolygon = new Polygon2D[2];


	public GroundGenerator() : base("GroundGenerator") {
		this._roadPolygon[0] = new Polygon2D();
		this._roadPolygon[1] = new Polygon2D();
		this._meshStuffPool = new Pool<MeshUtility.MeshStuff>(true);
		this._meshStuffPool.ClearFunc = (item) => {
			item.Clear();
		};
	}

	private void Clear() {
		this._roadMeshStuff.Clear();
		this._rightRoadEdge.Clear();
		this._meshStuffPool.Return(this._meshStuffPool.Active);
		this._mt.Clear();
	}

	protected override bool ProcessThing(Section section, SectionMesh ground) {
		SectionPaths paths = section.paths;

		if (paths == null) {
			Debug.LogError("GroundGenerator: Received invalid section paths");
			return false;
		}

		if (section.Blueprint == null) {
			Debug.LogError("GroundGenerator: Received invalid section.Blueprint");
			return false;
		}

		if (section.Blueprint.lanes == null) {
			Debug.LogError("GroundGenerator: Received invalid section.Blueprint.lanes");
			return false;
		}

		this.Clear();

		// Road markings share submesh 0 with the road.
		ground.roadSubMesh = 0;
		ground.edgeSubMesh = 1;
		ground.terrainSubMesh = 2;
		ground.roadMarkingsSubMesh = 0;

		this._mt.positionZ = this.roadHeight;
		this._mt.uvScale = new Vector2(1.0f, this.uvScaleRoad);

		// Areas between road markings
		MeshUtility.MeshStuff scratchStuff = this._meshStuffPool.Take();
		this._roadMeshStuff.Clear();
		// Each lane is tessellated between its left boundary (the left road edge or the previous
		// marker) and its right boundary (its own marker, or the right edge for the last lane).
		for (int i = 0; i < section.Blueprint.lanes.Count; ++i) {
			LaneBlueprint lane = section.Blueprint.lanes[i];

			float u0 = lane.MinSpriteU;
			float u1 = lane.MaxSpriteU;

			if (i == 0) {
				this.GenerateRoadPolygon(this._roadPolygon[0], paths.roadEdges[0].Points, u0, paths.centerLine.Distance);
			} else {
				this.GenerateRoadPolygon(this._roadPolygon[0], paths.LaneMarkers[i - 1].Points, u0, paths.centerLine.Distance);
			}

			if (i == section.Blueprint.lanes.Count - 1) {
				this.GenerateRoadPolygon(this._roadPolygon[1], paths.roadEdges[1].Points, u1, paths.centerLine.Distance);
			} else {
				this.GenerateRoadPolygon(this._roadPolygon[1], paths.LaneMarkers[i].Points, u1, paths.centerLine.Distance);
			}

			this._mt.Clear();
			this._mt.AddPolygon(this._roadPolygon[0], MeshTessellator.PathType.Line);
			this._mt.AddPolygon(this._roadPolygon[1], MeshTessellator.PathType.Line);

			// The scratch buffer is reused for each lane and emptied after being appended.
			this._mt.DoTesselation(scratchStuff.Vertices, scratchStuff.UVs, scratchStuff.Indices, null);

			this._roadMeshStuff.Append(scratchStuff);
			scratchStuff.Clear();
		}
		this._meshStuffPool.Return(scratchStuff);

		// Road edging on both sides
		this._mt.uvScale = new Vector2(this.uvScaleTerrain, this.uvScaleTerrain);
		this._mt.positionZ = 0.0f;
		this._mt.Clear();
		this._mt.AddPath(paths.terrainEdges[0].Points, MeshTessellator.PathType.Line);
		this._mt.AddPath(paths.roadEdges[0].Points, MeshTessellator.PathType.Line);
		this._leftTerrainMeshStuff.Clear();
		this._mt.DoTesselation(this._leftTerrainMeshStuff.Vertices, this._leftTerrainMeshStuff.UVs, this._leftTerrainMeshStuff.Indices, null);

		this._mt.Clear();
		this._mt.AddPath(paths.roadEdges[1].Points, MeshTessellator.PathType.Line);
		this._mt.AddPath(paths.terrainEdges[1].Points, MeshTessellator.PathType.Line);
		this._rightTerrainMeshStuff.Clear();
		this._mt.DoTesselation(this._rightTerrainMeshStuff.Vertices, this._rightTerrainMeshStuff.UVs, this._rightTerrainMeshStuff.Indices, null);

		// Reversing the right edge makes the two edges form one continuous outline for the
		// extrusion.
		this._mt.Clear();
		for (int i = 0; i < paths.roadEdges[1].Points.Count; ++i) {
			this._rightRoadEdge.Add(paths.roadEdges[1].Points[i]);
		}
		this._rightRoadEdge.Reverse();
		this._mt.AddPath(this._rightRoadEdge, MeshTessellator.PathType.Line);
		this._mt.AddPath(paths.roadEdges[0].Points, MeshTessellator.PathType.Line);
		this._edgeMeshStuff.Clear();
		this._mt.DoExtrude(this.roadHeight, this._edgeMeshStuff.Vertices, this._edgeMeshStuff.UVs, this._edgeMeshStuff.Indices, null, false);

		// Extruded UVs come in top/bottom pairs, and the loop assumes an even count. The
		// along-path value is rescaled to world distance, and u is pinned to the world's kerb
		// sprite range.
		for (int i = 0; i < this._edgeMeshStuff.UVs.Count; i += 2) {
			Vector2 uv = this._edgeMeshStuff.UVs[i];
			uv.y = uv.x * paths.centerLine.Distance * this.uvScaleRoad;
			uv.x = section.World.MinRoadEdgingUV.x;
			this._edgeMeshStuff.UVs[i] = uv;

			uv = this._edgeMeshStuff.UVs[i + 1];
			uv.y = uv.x * paths.centerLine.Distance * this.uvScaleRoad;
			uv.x = section.World.MaxRoadEdgingUV.x;
			this._edgeMeshStuff.UVs[i + 1] = uv;

		}

		this._roadMeshStuff.Append(this._edgeMeshStuff);
		this._leftTerrainMeshStuff.Append(this._rightTerrainMeshStuff);

		section.mesh = ground;
		return true;
	}

	protected override bool FinalizeThing(Section section, SectionMesh sectionMesh) {
		MeshUtility.BakeToSingleMesh(sectionMesh.Mesh, new MeshUtility.MeshStuff[] { this._roadMeshStuff, this._leftTerrainMeshStuff });

		section.State = Section.BuildState.MeshComplete;
		return true;
	}

	/// <summary>
	/// Gives each point of the path the UV u, with v running from 0 to scaleV in proportion to
	/// distance along the path.
	/// </summary>
	private Polygon2D GenerateRoadPolygon(Polygon2D polygon, ListOfVector2 points, float u, float scaleV) {
		polygon.Clear();

		polygon.SetPath(points);

		polygon.vertices = new List<Polygon2D.Vertex>(points.Count);

		PathUtility.Cache cache = new PathUtility.Cache();
		List<float> distances = PathUtility.GenerateDistances(points, cache);

		float v = 0;
		for (int i = 0; i < distances.Count; ++i) {
			// A zero-length path makes totalDistance zero, and this division then produces NaN.
			Vector2 uv = new Vector2(u, v / cache.totalDistance * scaleV);
			polygon.vertices.Add(new Polygon2D.Vertex(uv, 0.0f));
			v += distances[i];
		}

		return polygon;
	}

	private MeshUtility.MeshStuff BuildRoadMarkings(MeshTessellator mt, SectionPath sectionPath) {
		MeshUtility.MeshStuff stuff = this._meshStuffPool.Take();
		stuff.Clear();

		const float kLineWidth = 0.5f;

		PathUtility.Cache cache = new PathUtility.Cache();
		List<Vector2> left = PathUtility.Offset(sectionPath.Points, -kLineWidth * 0.5f, PathUtility.PathType.Open, cache);
		List<Vector2> right = PathUtility.Offset(sectionPath.Points, kLineWidth * 0.5f, PathUtility.PathType.Open, cache);

		Polygon2D leftPoly = new Polygon2D();
		leftPoly.SetPath(left);
		leftPoly.GenerateUVsFromPathDistances();

		Polygon2D rightPoly = new Polygon2D();
		rightPoly.SetPath(right);
		rightPoly.GenerateUVsFromPathDistances();

		mt.Clear();
		mt.AddPolygon(leftPoly, MeshTessellator.PathType.Line);
		mt.AddPolygon(rightPoly, MeshTessellator.PathType.Line);

		stuff.Clear();
		mt.DoTesselation(stuff.Vertices, stuff.UVs, stuff.Indices, null);
        
		return stuff;
	}

	private void CopyStuffToMesh(Mesh mesh, MeshUtility.MeshStuff meshStuff) {
		meshStuff.CopyToMesh(mesh);
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}

}
