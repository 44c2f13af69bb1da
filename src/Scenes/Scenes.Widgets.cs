/*
 * Adds visual and interface parts on top of objects the other Scenes parts have already built. It
 * finds them by name path through Child and reaches private fields through Get and Set, so it can
 * only run once the UI screens, the managers, _player, _mainCamera and _sky exist. MakeWidgets
 * calls five builders. The car, world and camera builders hang parts on scene objects, while the
 * screen and developer builders wire visibility components, timers and button callbacks. The demo
 * scene is built apart, under its own root with its own camera.
 */
using System.Collections.Generic;
using Scripts.Core.Tools.UIShapes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VoxelBusters.NativePlugins.Demo;

/// <summary>
/// What the screens and the world are dressed with, on the objects the other areas made: the cars'
/// floating bars, paint, trails and shadows; the world's horizon, disco road, time-of-day lights and
/// props; the cameras' effects; the screens' shapes, visibility widgets and timers; the developer
/// panels. And the native plugins' demo scene.
/// </summary>
public static partial class Scenes
{
	public const string NativePluginsDemo = "NativePluginsDemo";

	static void MakeWidgets()
	{
		MakeVehicleVisuals();
		MakeWorldVisuals();
		MakeCameraEffects();
		MakeScreenWidgets();
		MakeDeveloperPanels();
	}

	/// <summary>
	/// The shape's size comes from the sizeDelta of the RectTransform set here. The extra fields go
	/// through Add, and the colour is set last on the returned component.
	/// </summary>
	static T Shape<T>(string name, Transform parent, Vector2 size, Color color, params (string field, object value)[] fields) where T : UIShape
	{
		GameObject go = Part(name, parent);
		go.AddComponent<RectTransform>().sizeDelta = size;
		T shape = Add<T>(go, fields);
		shape.color = color;
		return shape;
	}

	/// <summary>The child at this path of names, as the editor's hierarchy shows it.</summary>
	static Transform Child(Transform parent, string path)
	{
		// Each path segment is matched against direct children only, by exact name, and the first
		// match is taken. For "TakedownScreen/Unlock", TakedownScreen is found under the parent
		// and Unlock under TakedownScreen. If the last segment has no match, the result is null;
		// if an earlier one has none, the next pass reads childCount on null and throws.
		foreach (string name in path.Split('/'))
		{
			Transform found = null;
			for (int i = 0; i < parent.childCount && found == null; i++)
			{
				if (parent.GetChild(i).name == name)
				{
					found = parent.GetChild(i);
				}
			}
			parent = found;
		}
		return parent;
	}

	static Gradient Gradient(Color from, Color to)
	{
		var gradient = new Gradient();
		gradient.colorKeys = new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) };
		return gradient;
	}

	// ---- Cars ----

	static void MakeVehicleVisuals()
	{
		// The player is dressed directly. The other cars are reached through the physics prefabs
		// in VehicleManager's private proxySetups list.
		DressCar(_player.GetComponent<VehiclePhysics>());
		VehicleManager vehicles = Child(_managers, "VehicleManager").GetComponent<VehicleManager>();
		foreach (VehicleProxySetup setup in (List<VehicleProxySetup>)Get(vehicles, "proxySetups"))
		{
			VehiclePhysics car = setup.physicsPrefab;
			// Racers show their damage and race position over the car; traffic shows nothing.
			if (setup.name != "NPC" && car.GetComponent<VehicleHUD>() == null)
			{
				// A HUD is added only when the prefab has none yet, so a car never gets a second
				// one; "NPC" is the traffic kind named in ProxySetups.
				GameObject hud = Part("Vehicle HUD", car.transform);
				Add<VehicleHUD>(car.gameObject, ("damageSlider", Add<Slider>(Part("Damage", hud.transform))), ("racePositionLabel", Label("Position", hud.transform, "")));
			}
			DressCar(car);
		}
	}

	/// <summary>Paint and LOD on the body, brake trails, a blob shadow, and the floating bars facing the camera.</summary>
	static void DressCar(VehiclePhysics car)
	{
		// Needs the VehicleSetupInstance that Car adds, because the body is found as the object
		// holding its meshFilter and the new brake trails are stored back into it.
		VehicleSetupInstance setupInstance = car.GetComponent<VehicleSetupInstance>();
		GameObject body = setupInstance.meshFilter.gameObject;
		Add<VehicleRenderer>(body, ("_meshLODGroup", setupInstance.Setup.meshLODGroup), ("invincibleColors", ListOf(Color.cyan, Color.magenta, Color.yellow)));
		Add<VehicleOutlineRenderer>(body, ("_defaultColor", Color.black), ("_oncomingColor1", Color.red), ("_oncomingColor2", Color.yellow), ("_boostingColor", Color.cyan));
		setupInstance.leftBrakeLightTrail = Add<TrailRenderer>(Part("Left Brake Trail", car.transform));
		setupInstance.rightBrakeLightTrail = Add<TrailRenderer>(Part("Right Brake Trail", car.transform));

		GameObject shadow = Part("Blob Shadow", car.transform);
		Add<MeshFilter>(shadow).sharedMesh = new Mesh { name = "Blob Shadow" };
		Add<MeshRenderer>(shadow);
		// Only the Ground layer is in the shadow's mask; 1 << layer turns the layer index into its
		// mask bit.
		Add<BlobShadow>(shadow, ("occluder", car.GetComponent<BoxCollider>()), ("layerMask", (LayerMask)(1 << LayerMask.NameToLayer("Ground"))));

		VehicleHUD hud = car.GetComponent<VehicleHUD>();
		if (hud != null)
		{
			// The Billboard goes on the HUD object above the damage slider, so the whole group of
			// bars turns to the camera. The background is 120 by 16 and the fill 112 by 10, which
			// leaves a margin of 4 left and right and 3 top and bottom. The fill runs from red on
			// the left to green on the right.
			Add<Billboard>(hud.damageSlider.transform.parent.gameObject);
			Shape<UIRoundRect>("Background", hud.damageSlider.transform, new Vector2(120f, 16f), new Color(0f, 0f, 0f, 0.5f), ("groupRadius", 8f), ("steps", 4));
			Shape<UIQuad>("Fill", hud.damageSlider.transform, new Vector2(112f, 10f), Color.white, ("_fillMode", TFillMode.HorizontalGradient),
				("_colorTopLeft", Color.red), ("_colorTopRight", Color.green));
		}
	}

	// ---- The world ----

	static void MakeWorldVisuals()
	{
		Transform t = Manager("World Visuals", _worldRoot).transform;

		GameObject horizon = Part("Horizon", t);
		Add<MeshFilter>(horizon);
		Add<MeshRenderer>(horizon);
		Add<Horizon>(horizon, ("radius", 500f), ("height", 60f), ("steps", 32));

		Add<DiscoRoad>(Part("Disco Road", t), ("_material", new Material(Shader.Find("DiscoRoad"))), ("_colorGradient", Gradient(Color.magenta, Color.cyan)),
			("_oncomingGradient", Gradient(Color.red, Color.yellow)));

		// What changes with the time of day: lights, ambience, particles and signs.
		Add<TOD_LoadSkyFromFile>(_sky.gameObject, ("sky", _sky), ("textAsset", new TextAsset("<Parameters><Cycle><Hour>12</Hour></Cycle></Parameters>")));
		// Each group comes in three forms, at day, at night and by time, across lights, audio,
		// particles and renderers. The street lights are the only light given an intensity, 2.
		Add<TOD_LightAtDay>(Add<Light>(Part("Sunlight", t)).gameObject);
		Add<TOD_LightAtNight>(Add<Light>(Part("Street Lights", t), ("intensity", 2f)).gameObject);
		Add<TOD_LightAtTime>(Add<Light>(Part("Ambient Light", t)).gameObject);
		Add<TOD_AudioAtDay>(Add<AudioSource>(Part("Birdsong", t)).gameObject);
		Add<TOD_AudioAtNight>(Add<AudioSource>(Part("Crickets", t)).gameObject);
		Add<TOD_AudioAtTime>(Add<AudioSource>(Part("Traffic Hum", t)).gameObject);
		Add<TOD_ParticleAtDay>(Add<ParticleSystem>(Part("Dust", t)).gameObject);
		GameObject stars = Part("Stars", t);
		Add<ParticleSystem>(stars);
		Add<TOD_ParticleAtNight>(stars);
		// Stars also carry HighQualityOnly with threshold 1, the one time-of-day object tied to
		// the quality level.
		Add<HighQualityOnly>(stars, ("_qualityThreshold", 1));
		Add<TOD_ParticleAtTime>(Add<ParticleSystem>(Part("Fireflies", t)).gameObject);
		Add<TOD_RenderAtDay>(Add<MeshRenderer>(Part("Billboard Ads", t)).gameObject);
		Add<TOD_RenderAtNight>(Add<MeshRenderer>(Part("Neon Signs", t)).gameObject);

		ParticleEffect blast = Blast();
		// One blast effect is preloaded into ParticleEffectsManager's private list and shared by
		// both barrels.
		Set(Child(_managers, "ParticleEffectsManager").GetComponent<ParticleEffectsManager>(), "_preloadEffects", ListOf(blast));
		foreach (float side in new[] { -12f, 12f })
		{
			GameObject barrel = Part("Explosive Barrel", t);
			// The barrels stand 12 to either side of the centre line, 0.5 up and 150 along. Their
			// bodies have gravity off, and each explodes with force 2000 over radius 8.
			barrel.transform.localPosition = new Vector3(side, 0.5f, 150f);
			Add<MeshFilter>(barrel).sharedMesh = new Mesh { name = "Barrel" };
			Add<MeshRenderer>(barrel);
			Add<BoxCollider>(barrel);
			Add<Rigidbody>(barrel).useGravity = false;
			Add<ExplosiveObject>(barrel, ("_particleEffect", blast), ("_explosionForce", 2000f), ("_explosionRadius", 8f));
		}
	}

	/// <summary>A pooled explosion: a squib that fires its flash, fire and smoke in turn.</summary>
	static ParticleEffect Blast()
	{
		GameObject prefab = Go("Barrel Explosion", _managers);
		var items = new List<ParticleSquibItem>();
		// The three child systems fire after delays of 0, 0.05 and 0.2, in that order. The pool
		// starts with two copies, against one for Effect's missile effects.
		foreach (var (name, delay) in new[] { ("Flash", 0f), ("Fire", 0.05f), ("Smoke", 0.2f) })
		{
			items.Add(new ParticleSquibItem { particleSystem = Add<ParticleSystem>(Part(name, prefab.transform)), delay = delay });
		}
		Add<ParticleSquib>(prefab, ("items", items), ("_sfx", Sfx("Explosion")));
		return So<ParticleEffect>("Barrel Explosion", ("prefab", prefab), ("startPoolCount", 2));
	}

	static void MakeCameraEffects()
	{
		Add<CameraShake>(_mainCamera.gameObject);
		SimpleUberPostProcess uber = Add<SimpleUberPostProcess>(_mainCamera.gameObject, ("_uberShader", Shader.Find("Hidden/SimpleUber")));
		Set(Child(_managers, "QualityManager").GetComponent<QualityManager>(), "_uberPostProcess", uber);

		// The takedown overlay is drawn by a camera that follows the main one.
		GameObject takedownCamera = Part("Takedown Camera", _mainCamera.transform.parent);
		// The takedown camera draws only the UI - Takedown layer. It is parented to the rig from
		// MakeCameras, beside the main camera rather than under it.
		Add<Camera>(takedownCamera).cullingMask = 1 << LayerMask.NameToLayer("UI - Takedown");
		Add<CameraReplica>(takedownCamera, ("cameraToReplicate", _mainCamera));
	}

	// ---- Screens ----

	static void MakeScreenWidgets()
	{
		Transform home = Child(_ui, "HomeScreen");
		// The banner and the store button use opposite values of DemoVisibility's flag: the banner
		// shows on true, the store button on false.
		Add<DemoVisibility>(Label("DemoBanner", home, "DEMO").gameObject, ("_showWhenValueIs", true));
		Add<DemoVisibility>(Child(home, "StoreButton").gameObject, ("_showWhenValueIs", false));
		GameObject logo = Part("Logo", home);
		// Eight colours fill the 4 by 2 palette texture exactly. The letters R, A, C and E are
		// child sprites of Logo, which is how AssignPaletteTextureToChildSprites reaches them.
		FixedPalette colors = So<FixedPalette>("Logo Palette", ("colors", new[] { Color.clear, Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta, Color.white }));
		PaletteTexture palette = Add<PaletteTexture>(logo, ("provider", colors), ("paletteWidth", 4), ("paletteHeight", 2));
		Add<AssignPaletteTextureToChildSprites>(logo, ("paletteTexture", palette), ("material", new Material(Shader.Find("Sprites/Palette"))));
		foreach (string letter in new[] { "R", "A", "C", "E" })
		{
			Add<SpriteRenderer>(Part(letter, logo.transform));
		}

		Transform options = Child(_ui, "OptionsScreen");
		Add<FPSLabel>(Add<Text>(Part("FPS", options)).gameObject, ("prefix", "FPS "));
		Add<MinFPSLabel>(Add<Text>(Part("MinFPS", options)).gameObject, ("prefix", "Min FPS "));

		Transform hud = Child(_ui, "HUDScreen");
		Add<SessionOnly>(Child(hud, "Position").gameObject, ("showDuringSessions", ListOf(SessionType.Race)));
		GameObject backdrop = Part("Backdrop", Child(hud, "PauseButton"));
		backdrop.AddComponent<RectTransform>().sizeDelta = new Vector2(64f, 64f);
		Add<ScaleWithRectTransform>(backdrop, ("_modX", 0.01f), ("_modY", 0.01f));

		Transform raceIntro = Child(_ui, "RaceIntroScreen");
		Add<TrackFollowAnim>(raceIntro.gameObject, ("target", raceIntro), ("useUnscaledTime", true), ("duration", 1f));

		RaceWinScreen raceWin = Child(_ui, "RaceWinScreen").GetComponent<RaceWinScreen>();
		TransientLabel prize = (TransientLabel)Get(raceWin, "_cashPrizeLabel");
		// When the win screen shows, a one-second timer restarts and, on completing, replays the
		// animation of the private cash prize label. At the same time the scheduler plays growIn
		// from time 0 for 0.5.
		Timer recount = Add<Timer>(raceWin.gameObject, ("duration", 1f), ("useUnscaledTime", true));
		recount.sigOnCompleted.AddListener(prize.RestartAnimation);
		Transform position = Child(raceWin.transform, "Position");
		var growIn = new TimedEvent { time = 0f, duration = 0.5f, sigEvent = new FloatEvent() };
		// Each value the event passes scales Position evenly on all axes; 0.5 gives half size.
		growIn.sigEvent.AddListener(p => position.localScale = Vector3.one * p);
		TimedEventScheduler scheduler = Add<TimedEventScheduler>(raceWin.gameObject, ("events", ListOf(growIn)));
		raceWin.sigShow += s => { recount.StartTimer(); scheduler.Play(); };

		Transform finished = Child(_ui, "RaceFinishedScreen");
		GameObject medal = Part("Medal", finished);
		Add<MeshFilter>(medal);
		Add<MeshRenderer>(medal);
		// The medal takes one mesh per race position, gold, silver and bronze, plus a separate
		// maximum mesh.
		Add<RacePositionMesh>(medal, ("_maximumRaceMesh", new Mesh { name = "Maximum" }),
			("_racePositionMeshes", ListOf(new Mesh { name = "Gold" }, new Mesh { name = "Silver" }, new Mesh { name = "Bronze" })));
		// Winner! shows only when the SESSION.STAT_RACE_POSITION stat equals 0. The best-score and
		// best-time labels show while their transient flags are true, and the endless screen gets
		// both.
		Add<StatVisibility>(Label("Winner", finished, "Winner!").gameObject, ("stat", "SESSION.STAT_RACE_POSITION"), ("target", 0f), ("criteria", StatVisibility.Criteria.ShowWhenEq));
		Add<TransientBoolVisibility>(Label("NewBestTime", finished, "New best time!").gameObject, ("id", "NEW_BEST_TIME_RACE"), ("showWhenValueIs", true));
		Add<TransientBoolVisibility>(Label("NewBestScore", Child(_ui, "EndlessFinishScreen"), "New best score!").gameObject, ("id", "NEW_BEST_SCORE_ENDLESS"), ("showWhenValueIs", true));
		Add<TransientBoolVisibility>(Label("NewBestTime", Child(_ui, "EndlessFinishScreen"), "New best time!").gameObject, ("id", "NEW_BEST_TIME_ENDLESS"), ("showWhenValueIs", true));

		// The unlock line shows only while takedowns are still needed.
		Add<TransientVisibility>(Child(_ui, "TakedownScreen/Unlock").gameObject, ("id", "TAKEDOWNS_TO_UNLOCK_REMAINING"), ("_transientType", TransientType.Int),
			("target", 0f), ("criteria", TransientVisibility.Criteria.ShowWhenGT));

		// The tutorial's guides: rings round the thumb zones, dots on boost and missiles, arrows to drift, lines under "hold".
		Mansplainer guides = Child(_ui, "Overlays/Guides").GetComponent<Mansplainer>();
		foreach (string ring in new[] { "_leftButton", "_rightButton" })
		{
			// Get returns the Mansplainer's private GameObject fields. Each thumb ring is an 80 by
			// 80 circle border with 24 sides and width 6.
			Shape<UICircleBorder>("Ring", ((GameObject)Get(guides, ring)).transform, new Vector2(80f, 80f), Color.white, ("Sides", 24), ("Width", 6f));
		}
		foreach (string dot in new[] { "_boostGuide", "_missileGuide" })
		{
			Shape<UICircle>("Dot", ((GameObject)Get(guides, dot)).transform, new Vector2(40f, 40f), Color.yellow, ("Sides", 16));
		}
		foreach (var (arrow, x) in new[] { ("_leftDriftButton", -40f), ("_rightDriftButton", 40f) })
		{
			// Each arrow is a three-point line. The right one goes from (0,0) to (40,0) and back
			// to (30,10), a shaft with one barb; the left one mirrors it with x at -40.
			Shape<UILine>("Arrow", ((GameObject)Get(guides, arrow)).transform, new Vector2(80f, 20f), Color.white, ("Positions", ListOf(Vector2.zero, new Vector2(x, 0f), new Vector2(x * 0.75f, 10f))));
		}
		foreach (string hold in new[] { "_leftHoldLabel", "_rightHoldLabel" })
		{
			Transform holdLabel = ((GameObject)Get(guides, hold)).transform;
			Label("Text", holdLabel, "HOLD");
			// Each hold label gets a HOLD text and a 60 by 4 line, both as children of the label
			// object.
			Shape<UIEditableLine>("Underline", holdLabel, new Vector2(60f, 4f), Color.white, ("Width", 4f));
		}

		// The message box is framed by a border that fits round its buttons.
		Transform messageBox = Child(_ui, "MessageBoxManager/Message Box");
		var buttons = new List<RectTransform> { Child(messageBox, "YesButton").GetComponent<RectTransform>(), Child(messageBox, "NoButton").GetComponent<RectTransform>() };
		// The border starts at 320 by 120. BestFitter then sizes it round the Yes and No buttons
		// with a padding of 8 and no smaller than 200 by 80, and the alert prefab lists it among
		// its background shapes.
		UIRoundRectBorder border = Shape<UIRoundRectBorder>("Border", messageBox, new Vector2(320f, 120f), new Color(0f, 0f, 0f, 0.5f), ("width", 4f), ("_borderColor", Color.white));
		Add<BestFitter>(border.gameObject, ("_transforms", buttons), ("_padding", new Vector2(8f, 8f)), ("_minSize", new Vector2(200f, 80f)));
		messageBox.GetComponent<AlertPrefab>().backgroundShapes.Add(border);

		GarageScreen garage = Child(_ui, "GarageScreen").GetComponent<GarageScreen>();
		GameObject gridCamera = Part("Grid Screenshot Camera", garage.transform);
		Camera camera = Add<Camera>(gridCamera);
		// The grid screenshot camera starts disabled, so it draws nothing on its own. It is stored
		// in GarageScreen's private _gridScreenshotCamera field.
		camera.enabled = false;
		Add<RenderOffscreen>(gridCamera);
		Set(garage, "_gridScreenshotCamera", camera);
	}

	/// <summary>Developer buttons, shown only in development builds (QualityManager says whether this is one).</summary>
	static void MakeDeveloperPanels()
	{
		Transform hud = DeveloperPanel(Child(_ui, "HUDScreen"));
		// The lambdas call _playerRef() at click time, so the buttons act on whatever player it
		// returns then, not on one captured while building.
		Button("NextCarButton", hud, () => _playerRef().DevOnly_NextCar());
		Button("TeleportToEndButton", hud, () => _playerRef().TeleportToTrackEnd());
		Button("FillMissilesButton", hud, () => _playerRef().FillMissileBar());

		GarageScreen garage = Child(_ui, "GarageScreen").GetComponent<GarageScreen>();
		Transform panel = DeveloperPanel(garage.transform);
		Button("BuyAllCarsButton", panel, () => garage.BuyAllCars());
		Button("MaxAllCarsButton", panel, () => garage.MaxAllCars());
		Button("UnlockButton", panel, () => garage.UnlockSelected());
		Button("GridScreenshotsButton", panel, () => garage.GenerateGridScreenshots());
	}

	static Transform DeveloperPanel(Transform screen)
	{
		// Each developer panel is a Developer child of its screen, shown only while the transient
		// DEVELOPMENT_BUILD flag is true.
		GameObject panel = Part("Developer", screen);
		Add<TransientBoolVisibility>(panel, ("id", "DEVELOPMENT_BUILD"), ("showWhenValueIs", true));
		return panel.transform;
	}

	// ---- The native plugins' demo scene ----

	/// <summary>The plugin's demo screens, each on its own object; their features are switched off in this build.</summary>
	static void BuildNativePluginsDemo()
	{
		// The root has no parent and carries its own MainCamera-tagged camera. It is switched on
		// only after all seven demo components are attached.
		GameObject root = Go("Native Plugins Demo", null);
		GameObject cameraGo = Part("Camera", root.transform);
		cameraGo.tag = "MainCamera";
		cameraGo.AddComponent<Camera>();
		Add<AddressBookDemo>(Part("AddressBook", root.transform));
		Add<BillingDemo>(Part("Billing", root.transform));
		Add<CloudServicesDemo>(Part("CloudServices", root.transform));
		Add<GameServicesDemo>(Part("GameServices", root.transform));
		Add<NetworkConnectivityDemo>(Part("NetworkConnectivity", root.transform));
		Add<NotificationDemo>(Part("Notification", root.transform));
		Add<RemoteNotificationTest>(Part("RemoteNotification", root.transform));
		root.SetActive(true);
	}
}
