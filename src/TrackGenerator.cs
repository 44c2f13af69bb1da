using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the road ahead of the player and removes it behind. Section blueprints come from the
/// queue (a race's list) or, when it runs dry, from blueprintSupplier (endless, tutorial). Each
/// goes through the generators in turn, each on its own worker thread:
/// blueprint -> nodes -> paths (Track.AddSection) -> ground mesh -> fences -> traffic
/// (Track.DisplaySection, then the NPCs are spawned).
/// </summary>
public class TrackGenerator : SingletonBehaviour<TrackGenerator>
{
	[SerializeField]
	private SectionGenerator _sectionGenerator;
	[SerializeField]
	private PathsGenerator _pathsGenerator;
	[SerializeField]
	private GroundGenerator _groundGenerator;
	[SerializeField]
	private FenceGenerator _fenceGenerator;
	[SerializeField]
	private NPCGenerator _npcGenerator;

	/// <summary>Sections kept built (or being built) ahead of the player.</summary>
	[SerializeField]
	private int _sectionsAhead = 4;
	/// <summary>A section is removed once its end is this far behind the player.</summary>
	[SerializeField]
	private float _removeBehindDistance = 100.0f;
	/// <summary>No traffic is spawned this close after the start of a rebuilt track.</summary>
	[SerializeField]
	private float _npcClearDistance = 150.0f;

	/// <summary>Terrain width beside the road; read on the paths generator's worker thread.</summary>
	public float worldWidth = 100.0f;

	public ISectionBlueprintSupplier blueprintSupplier;

	private List<SectionBlueprintInstance> _queue = new List<SectionBlueprintInstance>();
	private Pool<SectionBlueprintInstance> _suppliedBlueprints;
	private Pool<Section> _sectionPool;
	private IThingProcessor[] _processors;
	private int _pendingSections;
	private bool _discardNPCs;
	private float _npcClearUntilDistance;

	/// <summary>World height of the road surface.</summary>
	public float RoadHeight
	{
		get
		{
			float trackHeight = Track.Instance != null ? Track.Instance.transform.position.y : 0.0f;
			return trackHeight + _groundGenerator.roadHeight;
		}
	}

	void Start()
	{
		EnsureStarted();
	}

	void OnDestroy()
	{
		if (_processors != null)
		{
			for (int i = 0; i < _processors.Length; i++)
			{
				_processors[i].Stop();
			}
		}
	}

	private void EnsureStarted()
	{
		if (_processors != null)
		{
			return;
		}

		_suppliedBlueprints = new Pool<SectionBlueprintInstance>(true);
		_suppliedBlueprints.ClearFunc = instance => instance.Clear();
		_sectionPool = new Pool<Section>(true);
		_sectionPool.ClearFunc = section => section.Clear();

		_sectionGenerator.sigThingProcessed += OnNodesComplete;
		_pathsGenerator.sigThingProcessed += OnPathsComplete;
		_groundGenerator.sigThingProcessed += OnMeshComplete;
		_fenceGenerator.sigThingProcessed += OnFencesComplete;
		_npcGenerator.sigThingProcessed += OnNPCsComplete;

		// Pipeline order: flushing them in this order drains everything in one pass.
		_processors = new IThingProcessor[] { _sectionGenerator, _pathsGenerator, _groundGenerator, _fenceGenerator, _npcGenerator };
		for (int i = 0; i < _processors.Length; i++)
		{
			_processors[i].Start();
		}

		Track.Instance.sigSectionRemoved += OnSectionRemoved;
	}

	void Update()
	{
		if (_processors == null)
		{
			return;
		}

		for (int i = 0; i < _processors.Length; i++)
		{
			_processors[i].Update();
		}

		float playerDistance = GetPlayerDistance();
		RemoveSectionsBehind(playerDistance, _removeBehindDistance);
		RequestSectionsAhead(playerDistance);
	}

	public void ClearQueue()
	{
		_queue.Clear();
	}

	public void EnqueueSectionBlueprints(List<SectionBlueprintInstance> blueprints)
	{
		_queue.AddRange(blueprints);
	}

	/// <summary>
	/// Finishes whatever is being built, removes every section, then builds the first
	/// sectionsToBuildNow sections before returning, so the player can be placed at the start
	/// straight after.
	/// </summary>
	public void TearDownAndRebuild(int sectionsToBuildNow)
	{
		EnsureStarted();

		_discardNPCs = true;
		Flush();
		_discardNPCs = false;

		Track track = Track.Instance;
		while (track.SectionInstances.Count > 0)
		{
			track.RemoveSectionInstance(track.SectionInstances[0]);
		}

		for (int i = 0; i < _processors.Length; i++)
		{
			_processors[i].Reset();
		}

		_npcClearUntilDistance = track.ArchivedTrackDistance + _npcClearDistance;

		for (int i = 0; i < sectionsToBuildNow; i++)
		{
			if (!RequestSection())
			{
				break;
			}
		}

		Flush();
	}

	private void Flush()
	{
		for (int i = 0; i < _processors.Length; i++)
		{
			_processors[i].Flush();
		}
	}

	private float GetPlayerDistance()
	{
		GameManager gameManager = GameManager.Instance;
		if (gameManager == null || gameManager.PlayerProxy == null)
		{
			return Track.Instance.ArchivedTrackDistance;
		}

		return gameManager.PlayerProxy.Distance;
	}

	/// <summary>
	/// Only displayed sections are removed; they are displayed in track order, so the front one
	/// is always finished before any later one.
	/// </summary>
	private void RemoveSectionsBehind(float playerDistance, float behindDistance)
	{
		Track track = Track.Instance;

		while (track.SectionInstances.Count > 1)
		{
			SectionInstance first = track.SectionInstances[0];
			float end = track.ArchivedTrackDistance + first.Distance;

			if (!first.DisplayEnabled || end > playerDistance - behindDistance)
			{
				break;
			}

			track.RemoveSectionInstance(first);
		}
	}

	private void RequestSectionsAhead(float playerDistance)
	{
		Track track = Track.Instance;
		int ahead = _pendingSections;
		float end = track.ArchivedTrackDistance;

		for (int i = 0; i < track.SectionInstances.Count; i++)
		{
			end += track.SectionInstances[i].Distance;
			if (end > playerDistance)
			{
				ahead++;
			}
		}

		while (ahead < _sectionsAhead && RequestSection())
		{
			ahead++;
		}
	}

	/// <summary>
	/// Starts one section from the queue, or from the supplier when the queue is empty. False when
	/// neither has one.
	/// </summary>
	private bool RequestSection()
	{
		SectionBlueprintInstance blueprintInstance = null;

		if (_queue.Count > 0)
		{
			blueprintInstance = _queue[0];
			_queue.RemoveAt(0);
		}
		else if (blueprintSupplier != null)
		{
			blueprintInstance = _suppliedBlueprints.Take();
			blueprintSupplier.NextSectionBlueprint(blueprintInstance);
		}

		if (blueprintInstance == null)
		{
			return false;
		}

		if (blueprintInstance.Blueprint == null)
		{
			ReturnBlueprintInstance(blueprintInstance);
			return false;
		}

		_pendingSections++;
		_sectionGenerator.AddInputThing(blueprintInstance, _sectionPool.Take());
		return true;
	}

	private void ReturnBlueprintInstance(SectionBlueprintInstance blueprintInstance)
	{
		if (_suppliedBlueprints.Active.Contains(blueprintInstance))
		{
			_suppliedBlueprints.Return(blueprintInstance);
		}
	}

	private void OnNodesComplete(SectionBlueprintInstance blueprintInstance, Section section)
	{
		_pathsGenerator.AddInputThing(section, section.PathsBuffer);
	}

	// The track hands its sections out by distance (even past its end), so one joins only with its paths.
	private void OnPathsComplete(Section section, SectionPaths paths)
	{
		_pendingSections--;
		Track.Instance.AddSection(section);
		_groundGenerator.AddInputThing(section, section.MeshBuffer);
	}

	private void OnMeshComplete(Section section, SectionMesh mesh)
	{
		_fenceGenerator.AddInputThing(section, section.fenceMeshes);
	}

	private void OnFencesComplete(Section section, MeshPool fenceMeshes)
	{
		_npcGenerator.AddInputThing(section, section.npcs);
	}

	private void OnNPCsComplete(Section section, Pool<NPCSetup> npcs)
	{
		Track track = Track.Instance;
		SectionInstance instance = FindInstance(section);

		if (instance == null)
		{
			return;
		}

		// A track that curls back onto itself is cleared of the old sections the player has
		// already passed before the new one appears.
		if (track.CheckForSectionOverlap(instance))
		{
			RemoveSectionsBehind(GetPlayerDistance(), 0.0f);
		}

		track.DisplaySection(section);
		section.State = Section.BuildState.Complete;

		SpawnNPCs(instance, npcs);
	}

	private SectionInstance FindInstance(Section section)
	{
		List<SectionInstance> instances = Track.Instance.SectionInstances;
		for (int i = 0; i < instances.Count; i++)
		{
			if (instances[i].Section == section)
			{
				return instances[i];
			}
		}

		return null;
	}

	private void SpawnNPCs(SectionInstance instance, Pool<NPCSetup> npcs)
	{
		NPCManager npcManager = NPCManager.Instance;
		if (_discardNPCs || npcManager == null)
		{
			return;
		}

		SectionPaths paths = instance.Section.paths;
		float startDistance = Track.Instance.GetStartDistanceForSection(instance);

		for (int i = 0; i < npcs.Active.Count; i++)
		{
			NPCSetup npc = npcs.Active[i];
			float distance = startDistance + npc.distance;

			// A section without lanes of the chosen direction gives a lane that does not exist.
			bool laneExists = npc.lane > 0 ? npc.lane <= paths.ForwardLanes.Count : -npc.lane <= paths.OncomingLanes.Count;
			if (!laneExists || distance < _npcClearUntilDistance)
			{
				continue;
			}

			VehicleProxy proxy = npcManager.SpawnNPC();
			if (proxy == null)
			{
				continue;
			}

			proxy.Distance = distance;
			proxy.Lane = npc.lane;
			proxy.StatsInstance.topSpeedXP = npc.speed;
		}
	}

	private void OnSectionRemoved(Section section)
	{
		ReturnBlueprintInstance(section.BlueprintInstance);
		_sectionPool.Return(section);
	}
}
