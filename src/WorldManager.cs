using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the World assets and which one is active. The first world is active from Awake, since
/// NPCManager and Missile read ActiveWorld as they start.
/// </summary>
public class WorldManager : SingletonBehaviour<WorldManager>
{
	public static Action<World> sigWorldChanged;

	[SerializeField]
	private List<World> _worlds = new List<World>();

	private World _activeWorld;

	public World ActiveWorld { get { return _activeWorld; } }

	protected override void Awake()
	{
		base.Awake();

		if (_activeWorld == null && _worlds.Count > 0)
		{
			_activeWorld = _worlds[0];
		}
	}

	public World GetWorld(string id)
	{
		for (int i = 0; i < _worlds.Count; i++)
		{
			if (_worlds[i] != null && _worlds[i].Id == id)
			{
				return _worlds[i];
			}
		}

		return null;
	}

	public void SetActiveWorld(World world)
	{
		if (world == null)
		{
			Debug.LogError("WorldManager.SetActiveWorld - No world!");
			return;
		}

		_activeWorld = world;

		if (sigWorldChanged != null)
		{
			sigWorldChanged(world);
		}
	}
}
