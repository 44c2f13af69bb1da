using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A Section placed in the world (on Track.sectionPrefab, pooled by SimplePool). The section's
/// local nodes are carried into world XZ by this transform; EnableDisplay shows the ground with its
/// collider, the fences with theirs, and the race triggers across the road.
/// </summary>
public class SectionInstance : MonoBehaviour
{
	[SerializeField]
	private Material _groundMaterial;
	[SerializeField]
	private Material _fenceMaterial;
	[SerializeField]
	private float _raceTriggerHeight = 6.0f;
	[SerializeField]
	private float _raceTriggerDepth = 4.0f;

	// RaceTrigger keeps its type in a private serialized field, set here as the editor would.
	private static readonly FieldInfo s_raceTriggerType = typeof(RaceTrigger).GetField("_trigger", BindingFlags.Instance | BindingFlags.NonPublic);

	private Section _section;
	private ListOfVector2 _trackPath = new ListOfVector2();
	private PathUtility.Cache _trackPathCache = new PathUtility.Cache();
	private Bounds2D _bounds;
	private bool _displayEnabled;
	private GameObjectPool _meshObjects;
	private List<GameObject> _raceTriggers = new List<GameObject>();

	public Section Section { get { return _section; } }
	/// <summary>The section's nodes in world XZ.</summary>
	public ListOfVector2 TrackPath { get { return _trackPath; } }
	public PathUtility.Cache TrackPathCache { get { return _trackPathCache; } }
	public float Distance { get { return _trackPath.Count > 1 ? PathUtility.GenerateTotalDistance(_trackPath, PathUtility.PathType.Open, _trackPathCache) : 0.0f; } }
	public Bounds2D Bounds { get { return _bounds; } }
	public bool DisplayEnabled { get { return _displayEnabled; } }

	public void SetSection(Section section)
	{
		DisableDisplay();
		_section = section;
		UpdateTrackPath();
	}

	/// <summary>
	/// Joins this section to the end of prev: placed at prev's last node, heading prev's exit
	/// direction.
	/// </summary>
	public void TranslateToOtherSectionExit(SectionInstance prev)
	{
		Vector2 exit = prev.TrackPath[prev.TrackPath.Count - 1];
		transform.position = Handy.Vector2DToVector3D(exit, prev.transform.position.y);
		transform.rotation = prev.transform.rotation * Quaternion.Euler(0.0f, prev.Section.ExitRotation, 0.0f);

		UpdateTrackPath();
	}

	/// <summary>
	/// The transform has already moved with the track; the world path follows it.
	/// </summary>
	public void OnTranslate(Vector3 delta)
	{
		UpdateTrackPath();
	}

	private void UpdateTrackPath()
	{
		_trackPath.Clear();
		_trackPathCache.Clear();
		_bounds = new Bounds2D();

		if (_section == null)
		{
			return;
		}

		for (int i = 0; i < _section.TrackPath.Count; i++)
		{
			_trackPath.Add(LocalToWorld2D(_section.TrackPath[i]));
		}

		// The node bounds are widened by the road and the terrain beside it, so any point on this
		// section's ground falls inside.
		Bounds2D local = _section.Bounds;
		Vector2 min = local.min;
		Vector2 max = local.max;
		Vector2 c0 = LocalToWorld2D(min);
		Vector2 c1 = LocalToWorld2D(max);
		Vector2 c2 = LocalToWorld2D(new Vector2(min.x, max.y));
		Vector2 c3 = LocalToWorld2D(new Vector2(max.x, min.y));
		Vector2 worldMin = Vector2.Min(Vector2.Min(c0, c1), Vector2.Min(c2, c3));
		Vector2 worldMax = Vector2.Max(Vector2.Max(c0, c1), Vector2.Max(c2, c3));

		float margin = GetRoadWidth();
		TrackGenerator generator = TrackGenerator.Instance;
		if (generator != null)
		{
			margin += generator.worldWidth * 0.5f;
		}

		Bounds2D bounds = new Bounds2D();
		bounds.center = (worldMin + worldMax) * 0.5f;
		bounds.size = worldMax - worldMin + new Vector2(margin * 2.0f, margin * 2.0f);
		_bounds = bounds;
	}

	private Vector2 LocalToWorld2D(Vector2 point)
	{
		return Handy.Vector3DToVector2D(transform.TransformPoint(Handy.Vector2DToVector3D(point, 0.0f)));
	}

	private float GetRoadWidth()
	{
		float width = 0.0f;
		SectionBlueprint blueprint = _section.Blueprint;

		if (blueprint != null && blueprint.lanes != null)
		{
			for (int i = 0; i < blueprint.lanes.Count; i++)
			{
				width += blueprint.lanes[i].width;
			}
		}

		return width;
	}

	public void EnableDisplay()
	{
		if (_displayEnabled || _section == null)
		{
			return;
		}

		_displayEnabled = true;

		if (_meshObjects == null)
		{
			_meshObjects = new GameObjectPool();
		}

		if (_section.mesh != null)
		{
			ShowMesh("Ground", _section.mesh.Mesh, _groundMaterial, true, true, LayerMask.NameToLayer("Ground"));
		}

		// Every fence LOD is baked; only the most detailed one is shown.
		for (int i = 0; i < _section.fenceMeshes.Active.Count; i++)
		{
			Mesh mesh = _section.fenceMeshes.Active[i];
			if (mesh.name == "LOD 0")
			{
				ShowMesh("Fence", mesh, _fenceMaterial, true, false, 0);
			}
		}

		for (int i = 0; i < _section.fenceCollision.Active.Count; i++)
		{
			ShowMesh("Fence Collision", _section.fenceCollision.Active[i], null, false, true, 0);
		}

		SectionBlueprint blueprint = _section.Blueprint;
		if (blueprint != null && blueprint.raceTriggers != null && _section.paths != null)
		{
			for (int i = 0; i < blueprint.raceTriggers.Count; i++)
			{
				AddRaceTrigger(blueprint.raceTriggers[i]);
			}
		}
	}

	private void ShowMesh(string objectName, Mesh mesh, Material material, bool render, bool collide, int layer)
	{
		GameObject meshObject = _meshObjects.Take();
		meshObject.name = objectName;
		meshObject.layer = layer < 0 ? 0 : layer;
		meshObject.transform.SetParent(transform, false);
		meshObject.SetActive(true);

		meshObject.GetComponent<MeshLODSelector>().enabled = false;
		meshObject.GetComponent<MeshFilter>().sharedMesh = mesh;

		MeshRenderer meshRenderer = meshObject.GetComponent<MeshRenderer>();
		meshRenderer.material = material;
		meshRenderer.enabled = render;

		MeshCollider meshCollider = meshObject.GetComponent<MeshCollider>();
		meshCollider.sharedMesh = collide ? mesh : null;
		meshCollider.enabled = collide;
	}

	/// <summary>
	/// A trigger box standing on the road across its whole width (twice the road width, since the
	/// centre line need not be the middle of the road), facing along the centre line.
	/// </summary>
	private void AddRaceTrigger(SectionBlueprint.RaceTriggerPlacement placement)
	{
		SectionPath centerLine = _section.paths.centerLine;
		Vector2 point = centerLine.PointAtDistance(placement.distance);
		Vector2 forward = centerLine.ForwardAtDistance(placement.distance);

		float roadHeight = 0.0f;
		TrackGenerator generator = TrackGenerator.Instance;
		if (generator != null)
		{
			roadHeight = generator.RoadHeight - transform.position.y;
		}

		GameObject triggerObject = new GameObject(placement.type.ToString());
		triggerObject.transform.SetParent(transform, false);
		triggerObject.transform.localPosition = Handy.Vector2DToVector3D(point, roadHeight + _raceTriggerHeight * 0.5f);
		triggerObject.transform.localRotation = Quaternion.LookRotation(Handy.Vector2DToVector3D(forward, 0.0f));

		BoxCollider box = triggerObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(_section.paths.maxRoadWidth * 2.0f, _raceTriggerHeight, _raceTriggerDepth);

		RaceTrigger raceTrigger = triggerObject.AddComponent<RaceTrigger>();
		s_raceTriggerType.SetValue(raceTrigger, placement.type);

		_raceTriggers.Add(triggerObject);
	}

	private void DisableDisplay()
	{
		if (_meshObjects != null)
		{
			_meshObjects.Clear();
		}

		// Deactivated at once, since a pooled instance may be reused before the end of the frame.
		for (int i = 0; i < _raceTriggers.Count; i++)
		{
			_raceTriggers[i].SetActive(false);
			Destroy(_raceTriggers[i]);
		}
		_raceTriggers.Clear();

		_displayEnabled = false;
	}
}
