using UnityEngine;

/// <summary>
/// One piece of track as it moves through the generators: section-local nodes (starting at the
/// origin heading +y), then paths, ground mesh, fences and traffic. Pooled by TrackGenerator, so it
/// owns the buffers the generators fill and Clear empties them for reuse.
/// </summary>
public class Section
{
	public enum BuildState
	{
		None = 0,
		NodesComplete,
		PathsComplete,
		MeshComplete,
		FencesComplete,
		Complete
	}

	private ListOfVector2 _trackPath = new ListOfVector2();
	private Bounds2D _bounds;

	// Set by the generators once they are done with the buffers below.
	public SectionPaths paths;
	public SectionMesh mesh;

	private SectionPaths _pathsBuffer = new SectionPaths();
	private SectionMesh _meshBuffer = new SectionMesh();
	public MeshPool fenceMeshes = new MeshPool("FENCE");
	public MeshPool fenceCollision = new MeshPool("COLLISION");
	public Pool<NPCSetup> npcs = new Pool<NPCSetup>(true);

	public SectionBlueprintInstance BlueprintInstance { get; set; }
	public SectionBlueprint Blueprint { get { return BlueprintInstance != null ? BlueprintInstance.Blueprint : null; } }
	public World World { get { return BlueprintInstance != null ? BlueprintInstance.World : null; } }
	/// <summary>Degrees about Y between entry and exit heading; negative turns left.</summary>
	public float ExitRotation { get; set; }
	public ListOfVector2 TrackPath { get { return _trackPath; } }
	public Bounds2D Bounds { get { return _bounds; } }
	public BuildState State { get; set; }

	public SectionPaths PathsBuffer { get { return _pathsBuffer; } }
	public SectionMesh MeshBuffer { get { return _meshBuffer; } }

	/// <summary>
	/// Local bounds of the nodes only; SectionInstance widens its world bounds by the road and
	/// terrain.
	/// </summary>
	public void UpdateBounds()
	{
		Bounds2D bounds = new Bounds2D();

		if (_trackPath.Count > 0)
		{
			Vector2 min = _trackPath[0];
			Vector2 max = _trackPath[0];

			for (int i = 1; i < _trackPath.Count; i++)
			{
				min = Vector2.Min(min, _trackPath[i]);
				max = Vector2.Max(max, _trackPath[i]);
			}

			bounds.center = (min + max) * 0.5f;
			bounds.size = max - min;
		}

		_bounds = bounds;
	}

	public void Clear()
	{
		BlueprintInstance = null;
		ExitRotation = 0.0f;
		State = BuildState.None;
		_trackPath.Clear();
		_bounds = new Bounds2D();
		paths = null;
		mesh = null;
		_pathsBuffer.Clear();
		fenceMeshes.Clear();
		fenceCollision.Clear();
		npcs.Clear();
	}
}
