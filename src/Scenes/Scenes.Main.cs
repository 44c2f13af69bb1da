using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Main scene: made in areas (managers, vehicles, track and worlds, screens), then woken in the
/// order the managers need (StatsManager and SocialManager before GameManager and RaceManager,
/// GameManager before every AlertManager, the screens left for UIScreenManager to show).
/// </summary>
public static partial class Scenes
{
	// What the areas share while Main is built.
	static Transform _managers;
	static Transform _ui;
	static Transform _worldRoot;
	static GameManager _game;
	static Player _player;
	static Camera _mainCamera;
	static Camera _uiCamera;
	static List<VehicleSetup> _vehicleSetups;
	static List<World> _worlds;
	static List<SectionBlueprint> _sections;
	static TrackBlueprint _endlessTrack;
	static AlertPrefab _alertPrefab;
	static GameObject _playerControls;
	static Track _track;
	static UIScreenManager _screenManager;
	static TOD_Sky _sky;
	static readonly List<GameObject> _wakeOrder = new List<GameObject>();

	static void BuildMain()
	{
		_wakeOrder.Clear();
		_managers = Part("Managers", null).transform;
		_ui = Part("UI", null).transform;
		_worldRoot = Part("World", null).transform;

		MakeVehicleAssets();
		MakeWorlds();
		MakeCameras();
		MakeManagers();
		MakePlayer();
		MakeTrack();
		MakeScreens();
		MakeWidgets();

		foreach (GameObject go in _wakeOrder)
		{
			go.SetActive(true);
		}
		_storeScreen.SetActive(false);
	}

	/// <summary>A manager's object, woken in the order it was made.</summary>
	static GameObject Manager(string name, Transform parent = null)
	{
		GameObject go = Go(name, parent ?? _managers);
		_wakeOrder.Add(go);
		return go;
	}
}
