using System.Collections.Generic;
using Belvivia;
using UnityEngine;

/// <summary>
/// Turns a section's fence blueprints into fence meshes along both road edges, plus a collision
/// mesh built from each fence piece's bounds or top LOD mesh.
/// </summary>
[System.Serializable]
public class FenceGenerator : ThingProcessor<Section, MeshPool> {
	private enum BoundsSide {
		Bottom = 0,
		Top = 1,
		Left = 2,
		Right = 3,
		Back = 4,
		Front = 5
	}

	/// <summary>
	/// Scratch buffers are reused across calls, so every section must start with Clear() before
	/// appending.
	/// </summary>
	private ListOfVector2 _scratchPath = new ListOfVector2();
	private PathUtility.Cache _cache = new PathUtility.Cache();
	private DynamicMesh _dynamicMesh = new DynamicMesh();
	private MeshUtility.MeshStuff _collisionMeshStuff = new MeshUtility.MeshStuff();
	private List<Vector3> _scratchVertices = new List<Vector3>();
	private List<int> _scratchIndices = new List<int>();

	public FenceGenerator() : base("FenceGenerator") { }

	private void Clear() {
		this._dynamicMesh.Clear();
		this._collisionMeshStuff.Clear();
	}

	protected override bool ProcessThing(Section section, MeshPool fenceMeshPool) {
		this.Clear();

		// Unseeded, so fence rotations and piece lengths differ each time the same section is
		// built.
		System.Random random = new System.Random();

		List<FenceBlueprint> fenceBlueprints = section.BlueprintInstance.FenceBlueprints;
		if (fenceBlueprints != null) {
			for (int i = 0; i < fenceBlueprints.Count; ++i) {
				FenceBlueprint fenceBlueprint = fenceBlueprints[i];
				this.ProcessBlueprint(section, fenceBlueprint, random);
			}
		}

		this._dynamicMesh.Prebake();
		return true;
	}

	private void ProcessBlueprint(Section section, FenceBlueprint blueprint, System.Random random) {
		float absExitRotation = Mathf.Abs(section.ExitRotation);
		bool isLeft = section.ExitRotation < 0.0f;

		// The left road edge is offset outward by negating the offset, then reversed so that both
		// sides run in the direction their fence meshes expect.
		if (blueprint.UseOnTrackEdge(isLeft, absExitRotation)) {
			this._scratchPath.Clear();
			PathUtility.Offset(this._scratchPath, section.paths.roadEdges[0].Points, -blueprint.offset, PathUtility.PathType.Open, section.paths.roadEdges[0].Cache);
			this._scratchPath.Reverse();
			this.ProcessBlueprintForPath(this._scratchPath, blueprint, random, true);
		}

		// The second pass covers the opposite edge, so the side flag is flipped before asking the
		// blueprint again.
		isLeft = !isLeft;
		if (blueprint.UseOnTrackEdge(isLeft, absExitRotation)) {
			this._scratchPath.Clear();
			PathUtility.Offset(this._scratchPath, section.paths.roadEdges[1].Points, blueprint.offset, PathUtility.PathType.Open, section.paths.roadEdges[1].Cache);
			this.ProcessBlueprintForPath(this._scratchPath, blueprint, random, false);
		}
	}

	/// <summary>
	/// Fills the whole path with fence pieces cycled in blueprint order, stretching or shrinking
	/// every piece by one common factor so the last one ends exactly at the path's end.
	/// </summary>
	public bool ProcessBlueprintForPath(ListOfVector2 path, FenceBlueprint fenceBlueprint, System.Random random, bool isLeftSide) {
		// An empty section list would make the modulo in the loops below divide by zero.
		if (fenceBlueprint.sections.Count == 0) {
			return false;
		}

		this._cache.Clear();
		float totalDistance = PathUtility.GenerateTotalDistance(path, PathUtility.PathType.Open, this._cache);

		// Both passes must draw identical lengths, so the second pass re-creates the generator
		// from this same seed.
		int seed = random.Next();
		System.Random tempRandom = new System.Random(seed);

		// first we process the fences to get an idea of the total path distance they will span
		float fenceSectionsTotalDistance = 0.0f;
		int i = 0;
		// Keeps adding pieces past the path length until a whole cycle of the blueprint is
		// complete. For example, with 3 pieces of 4 each on a 10 long path, it stops after 3
		// pieces (12), not 2 or 4.
		for (; fenceSectionsTotalDistance < totalDistance || i % fenceBlueprint.sections.Count != 0; ++i) {
			int fenceSectionIndex = i % fenceBlueprint.sections.Count;
			FenceBlueprint.Section fenceSection = fenceBlueprint.sections[fenceSectionIndex];

			float distance = fenceSection.GetLength(tempRandom);
			fenceSectionsTotalDistance += distance;
		}

		// This factor is at most 1, because the first pass overshoots. With 10 / 12 = 0.833, each
		// 4 long piece becomes about 3.33 long.
		float distanceScale = totalDistance / fenceSectionsTotalDistance;
		int numFenceSections = i;
		tempRandom = new System.Random(seed);

		// then we process them again but this time we scale the distances so they fill the entire path
		float distanceOnPath = 0.0f;
		for (i = 0; i != numFenceSections; ++i) {
			int fenceSectionIndex = i % fenceBlueprint.sections.Count;
			FenceBlueprint.Section fenceSection = fenceBlueprint.sections[fenceSectionIndex];

			Vector3 meshPosition = PathUtility.PositionAtDistance(path, distanceOnPath, PathUtility.PathType.Open, this._cache);
			Quaternion meshRotation = PathUtility.RotationAtDistance(path, distanceOnPath, PathUtility.PathType.Open, this._cache);

			// This uses the shared random, not tempRandom, so the per-piece rotation does not
			// disturb the replayed length sequence.
			Quaternion localRotation = Quaternion.Euler(0.0f, fenceSection.RotationInDegrees.Lerp(random.NextFloat()), 0.0f);
			Quaternion rotation = meshRotation * localRotation;

			Vector3 scale = new Vector3(fenceSection.Scale, fenceSection.Scale, fenceSection.Scale);
			if (isLeftSide) {
				// Mirrors left-side pieces on z, since that path was reversed and the pieces
				// should face the same way as on the right.
				scale.z = -scale.z;
			}

			this._dynamicMesh.AppendLODs(fenceSection.MeshStuffPool, meshPosition, rotation, scale);

			float distance = fenceSection.GetLength(tempRandom) * distanceScale;
			bool isFirstSection = i == 0;
			bool isLastSection = i == numFenceSections - 1;

			Matrix4x4 matrix = Matrix4x4.TRS(meshPosition, rotation, scale);

			this.AddCollisionVertices(fenceSection, matrix, distance, isFirstSection, isLastSection);

			distanceOnPath += distance;
		}

		return true;
	}

	/// <summary>
	/// Appends collision geometry for one placed piece. None adds nothing, and Bounds adds five
	/// quads with the bottom left open.
	/// </summary>
	private void AddCollisionVertices(FenceBlueprint.Section section, Matrix4x4 matrix, float length, bool isFirstSection, bool isLastSection) {
		if (section.collision == FenceBlueprint.Section.CollisionType.None) {
			return;
		}

		Bounds bounds = section.Bounds;

		if (section.collision == FenceBlueprint.Section.CollisionType.Bounds) {
			this.AppendQuadFromBounds(this._collisionMeshStuff, bounds, matrix, BoundsSide.Back);
			this.AppendQuadFromBounds(this._collisionMeshStuff, bounds, matrix, BoundsSide.Left);
			this.AppendQuadFromBounds(this._collisionMeshStuff, bounds, matrix, BoundsSide.Right);
			this.AppendQuadFromBounds(this._collisionMeshStuff, bounds, matrix, BoundsSide.Top);
			this.AppendQuadFromBounds(this._collisionMeshStuff, bounds, matrix, BoundsSide.Front);
		}

		if (section.collision == FenceBlueprint.Section.CollisionType.Mesh) {
			// Assumes the last active LOD is the one to collide against. An empty LOD list would
			// index -1.
			int topLodIndex = section.MeshStuffPool.Active.Count - 1;

			this._collisionMeshStuff.Append(section.MeshStuffPool.Active[topLodIndex], matrix);
			// A collision mesh only needs positions and indices, so the attributes copied along
			// with the mesh are dropped.
			this._collisionMeshStuff.UVs.Clear();
			this._collisionMeshStuff.Colors.Clear();
			this._collisionMeshStuff.Normals.Clear();
		}
	}

	/// <summary>
	/// Each face lists its corners in a fixed winding, so the two triangles 0-1-2 and 0-2-3 share
	/// the same facing.
	/// </summary>
	private void AppendQuadFromBounds(MeshUtility.MeshStuff meshStuff, Bounds bounds, Matrix4x4 matrix, BoundsSide side) {
		Vector3 v0, v1, v2, v3;

		Vector3 min = bounds.min;
		Vector3 max = bounds.max;

		switch (side) {
			case BoundsSide.Bottom:
				v0 = new Vector3(max.x, min.y, min.z);
				v1 = new Vector3(max.x, min.y, max.z);
				v2 = new Vector3(min.x, min.y, max.z);
				v3 = new Vector3(min.x, min.y, min.z);
				break;
			case BoundsSide.Top:
				v0 = new Vector3(min.x, max.y, min.z);
				v1 = new Vector3(min.x, max.y, max.z);
				v2 = new Vector3(max.x, max.y, max.z);
				v3 = new Vector3(max.x, max.y, min.z);
				break;
			case BoundsSide.Left:
				v0 = new Vector3(min.x, min.y, max.z);
				v1 = new Vector3(min.x, max.y, max.z);
				v2 = new Vector3(min.x, max.y, min.z);
				v3 = new Vector3(min.x, min.y, min.z);
				break;
			case BoundsSide.Right:
				v0 = new Vector3(max.x, min.y, min.z);
				v1 = new Vector3(max.x, max.y, min.z);
				v2 = new Vector3(max.x, max.y, max.z);
				v3 = new Vector3(max.x, min.y, max.z);
				break;
			case BoundsSide.Back:
				v0 = new Vector3(min.x, min.y, min.z);
				v1 = new Vector3(min.x, max.y, min.z);
				v2 = new Vector3(max.x, max.y, min.z);
				v3 = new Vector3(max.x, min.y, min.z);
				break;
			default:
			case BoundsSide.Front:
				v0 = new Vector3(max.x, min.y, max.z);
				v1 = new Vector3(max.x, max.y, max.z);
				v2 = new Vector3(min.x, max.y, max.z);
				v3 = new Vector3(min.x, min.y, max.z);
				break;
		}

		v0 = matrix.MultiplyPoint(v0);
		v1 = matrix.MultiplyPoint(v1);
		v2 = matrix.MultiplyPoint(v2);
		v3 = matrix.MultiplyPoint(v3);

		this._scratchVertices.Clear();
		this._scratchVertices.Add(v0);
		this._scratchVertices.Add(v1);
		this._scratchVertices.Add(v2);
		this._scratchVertices.Add(v3);

		this._scratchIndices.Clear();
		this._scratchIndices.Add(0);
		this._scratchIndices.Add(1);
		this._scratchIndices.Add(2);
		this._scratchIndices.Add(0);
		this._scratchIndices.Add(2);
		this._scratchIndices.Add(3);

		this._collisionMeshStuff.Append(this._scratchVertices, null, null, this._scratchIndices);
	}

	/// <summary>
	/// Render mesh baking is time sliced and may take several calls. Collision is baked only once
	/// it reports done, so the section is marked FencesComplete only after both are ready.
	/// </summary>
	protected override bool FinalizeThing(Section section, MeshPool fenceMeshPool) {
		bool baked = this._dynamicMesh.BakeTimeSliced(fenceMeshPool);

		if (baked) {
			this._collisionMeshStuff.Bake(section.fenceCollision);

			for (int i = 0; i < section.fenceCollision.Active.Count; ++i) {
				Mesh mesh = section.fenceCollision.Active[i];
				mesh.name = "COLLISION";
			}

			section.State = Section.BuildState.FencesComplete;
		}

		return baked;
	}
}
