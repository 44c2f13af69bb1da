using System.Collections.Generic;

/// <summary>
/// One use of a SectionBlueprint on a track: the world it is built in, its own random stream and
/// its traffic counts (which endless mode overrides after Init).
/// </summary>
public class SectionBlueprintInstance
{
	private World _world;
	private SectionBlueprint _blueprint;
	private System.Random _random = new System.Random();

	public int minNPCs;
	public int maxNPCs;

	public World World { get { return _world; } }
	public SectionBlueprint Blueprint { get { return _blueprint; } }
	public System.Random Random { get { return _random; } }
	public List<FenceBlueprint> FenceBlueprints { get { return _blueprint != null ? _blueprint.fences : null; } }

	/// <summary>
	/// Runs on the main thread, so the fence pieces' meshes are read here before the worker
	/// threads use them.
	/// </summary>
	public void Init(World world, SectionBlueprint blueprint)
	{
		_world = world;
		_blueprint = blueprint;
		_random = new System.Random();
		minNPCs = 0;
		maxNPCs = 0;

		if (blueprint == null)
		{
			return;
		}

		minNPCs = blueprint.minNPCs;
		maxNPCs = blueprint.maxNPCs;

		if (blueprint.fences != null)
		{
			for (int i = 0; i < blueprint.fences.Count; i++)
			{
				if (blueprint.fences[i] != null)
				{
					blueprint.fences[i].Prepare();
				}
			}
		}
	}

	public void SetRandomSeed(int seed)
	{
		_random = new System.Random(seed);
	}

	public void Clear()
	{
		_world = null;
		_blueprint = null;
		minNPCs = 0;
		maxNPCs = 0;
	}
}
