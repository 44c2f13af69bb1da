using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static SectionBlueprint Section(string name, float distance, float minTurn, float maxTurn, int minNPCs, int maxNPCs, FenceBlueprint fence,
		params (RaceTriggerType type, float distance)[] triggers)
	{
		// Three oncoming lanes, the centre strip, and three forward lanes (racers start in lanes 1 to 3): the road is as
		// wide on both sides of its centre, as OutOfBoundsMonitor's off-road check expects.
		var lanes = ListOf(new LaneBlueprint { type = LaneBlueprint.Type.Oncoming }, new LaneBlueprint { type = LaneBlueprint.Type.Oncoming }, new LaneBlueprint { type = LaneBlueprint.Type.Oncoming },
			new LaneBlueprint { type = LaneBlueprint.Type.Center, width = 1f }, new LaneBlueprint { type = LaneBlueprint.Type.Forward },
			new LaneBlueprint { type = LaneBlueprint.Type.Forward }, new LaneBlueprint { type = LaneBlueprint.Type.Forward });
		var placements = new List<SectionBlueprint.RaceTriggerPlacement>();
		foreach (var (type, at) in triggers)
		{
			placements.Add(new SectionBlueprint.RaceTriggerPlacement { type = type, distance = at });
		}
		return So<SectionBlueprint>(name, ("distance", distance), ("minExitRotation", minTurn), ("maxExitRotation", maxTurn), ("lanes", lanes),
			("fences", ListOf(fence)), ("minNPCs", minNPCs), ("maxNPCs", maxNPCs), ("raceTriggers", placements));
	}

	/// <summary>A box, one wide, the placeholder art of fence pieces; length runs along the road.</summary>
	static Mesh Box(string name, float height, float length)
	{
		var mesh = new Mesh { name = name };
		var v = new List<Vector3>();
		for (int i = 0; i < 8; i++)
		{
			v.Add(new Vector3((i & 1) - 0.5f, (i >> 1 & 1) * height, ((i >> 2 & 1) - 0.5f) * length));
		}
		mesh.SetVertices(v);
		mesh.SetTriangles(new List<int> { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }, 0);
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		return mesh;
	}

	static ParticleEffect Effect(string name)
	{
		GameObject prefab = Go(name, _managers);
		Add<ParticleSystem>(prefab);
		return So<ParticleEffect>(name, ("prefab", prefab), ("startPoolCount", 1));
	}

	static void MakeWorlds()
	{
		// Barriers higher than a wreck's explosion throws it (8 to 14 m/s up, VehiclePhysics), so no car
		// lands off the road, where a respawn would keep its offset. They collide through their mesh,
		// whose mirrored copies on the left still face the road (quads from the bounds would face away).
		var fencePiece = new FenceBlueprint.Section { meshLODGroup = So<MeshLODGroup>("Fence LOD", ("_meshes", ListOf(Box("Fence", 12f, 10f)))), collision = FenceBlueprint.Section.CollisionType.Mesh };
		FenceBlueprint fence = So<FenceBlueprint>("FENCE_BARRIER", ("sections", ListOf(fencePiece)), ("offset", 1f));

		// The player is placed 50 m in and reaches the race intro (after the interstitial and a quip) at about 165 m.
		SectionBlueprint start = Section("SECTION_START", 300f, 0f, 0f, 0, 0, fence, (RaceTriggerType.Begin, 60f), (RaceTriggerType.StartLine, 250f));
		SectionBlueprint straight = Section("SECTION_STRAIGHT", 200f, 0f, 0f, 0, 2, fence);
		SectionBlueprint turn = Section("SECTION_TURN", 200f, 10f, 30f, 0, 2, fence);
		SectionBlueprint finish = Section("SECTION_FINISH", 200f, 0f, 0f, 0, 0, fence, (RaceTriggerType.FinishLine, 100f));
		_sections = ListOf(start, straight, turn, finish);
		_endlessTrack = So<TrackBlueprint>("TRACK_ENDLESS", ("startSections", ListOf(start)), ("sections", ListOf(straight, turn)), ("finishSections", new List<SectionBlueprint>()));

		_worlds = new List<World>();
		foreach (var (id, baseId, sky) in new[] { ("WORLD_CITY", "CITY", new Color(0.4f, 0.6f, 1f)), ("WORLD_DESERT", "DESERT", new Color(1f, 0.8f, 0.5f)) })
		{
			TrackBlueprint track = So<TrackBlueprint>("TRACK_" + baseId, ("startSections", ListOf(start)), ("sections", ListOf(straight, turn)), ("finishSections", ListOf(finish)));
			_worlds.Add(So<World>(id, ("_id", id), ("_baseId", baseId), ("_trackBlueprint", track), ("_musicPreset", Music("Music " + baseId)),
				("_npcVehicles", ListOf(_vehicleSetups[0], _vehicleSetups[1])), ("_terrainTexture", new Texture2D(1, 1)), ("_horizonTexture", new Texture2D(1, 1)),
				("_dioramaMesh", new Mesh { name = "Diorama " + baseId }), ("_uiColor", sky), ("_daySkyColor", sky),
				("_missileTrail", Effect("Missile Trail " + baseId)), ("_missileExplosion", Effect("Missile Explosion " + baseId))));
		}
	}

	static void MakeTrack()
	{
		GameObject sectionPrefab = Go("Section", _worldRoot);
		Add<SectionInstance>(sectionPrefab, ("_groundMaterial", new Material(Shader.Find("Ground"))), ("_fenceMaterial", new Material(Shader.Find("Fence"))));
		GameObject track = Manager("Track", _worldRoot);
		_track = Add<Track>(track, ("sectionPrefab", sectionPrefab));
		Add<TrackGenerator>(Manager("TrackGenerator"));
	}
}
