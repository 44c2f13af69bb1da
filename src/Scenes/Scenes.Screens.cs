/*
 * Builds every UI screen of the Main scene under _ui and wires its labels, values and buttons.
 * Most buttons run lambdas that look up GameManager, PauseManager and other singletons when
 * clicked, not at build time. MakeScreens declares all screens first, then calls MakeGame so
 * GameManager and the player join the wake order. It then fills each screen and ends with
 * MakeLateManagers, so those managers wake after GameManager. The store screen is added to the
 * wake order and kept in _storeScreen, for BuildMain to hide once everything has woken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public static partial class Scenes
{
	/// <summary>
	/// Read on every use, so a button's lambda finds the screen manager when clicked.
	/// </summary>
	static UIScreenManager Screens { get { return UIScreenManager.Instance; } }

	/// <summary>
	/// MakeGame uses _player, _mainCamera, _uiCamera and _track, so MakePlayer, MakeCameras and
	/// MakeTrack must have run first.
	/// </summary>
	static void MakeScreens()
	{
		Transform ui = _ui;

		// The interstitial screen is made first and handed to the screen manager kept by
		// MakeManagers.
		UIScreen interstitial = Screen<UIScreen>("InterstitialScreen", ui);
		Value("Tip", interstitial.transform, "INTERSTITIAL_TIP", TransientType.String);
		Add<InterstitialTips>(interstitial.gameObject);
		Set(_screenManager, "_interstitialScreen", interstitial);

		// Screens the buttons lead to, made first so every button can name them.
		UIScreen home = Screen<UIScreen>("HomeScreen", ui);
		UIScreen start = Screen<UIScreen>("StartScreen", ui);
		UIScreen raceSelect = Screen<UIScreen>("RaceSelectScreen", ui);
		GarageScreen garage = Screen<GarageScreen>("GarageScreen", ui);
		UIScreen store = Screen<UIScreen>("StoreScreen", ui);
		UIScreen stats = Screen<UIScreen>("StatsScreen", ui);
		UIScreen options = Screen<UIScreen>("OptionsScreen", ui);
		UIScreen credits = Screen<UIScreen>("CreditsScreen", ui);
		UIScreen pause = Screen<UIScreen>("PauseScreen", ui);
		UIScreen hud = Screen<UIScreen>("HUDScreen", ui);
		CountdownScreen raceIntro = Screen<CountdownScreen>("RaceIntroScreen", ui);
		RaceWinScreen raceWin = Screen<RaceWinScreen>("RaceWinScreen", ui);
		UIScreen raceFinished = Screen<UIScreen>("RaceFinishedScreen", ui);
		UIScreen endlessIntro = Screen<UIScreen>("EndlessIntroScreen", ui);
		UIScreen endlessFinish = Screen<UIScreen>("EndlessFinishScreen", ui);
		ReviveScreen revive = Screen<ReviveScreen>("ReviveScreen", ui);
		UIScreen tutorial = Screen<UIScreen>("TutorialScreen", ui);
		UIScreen takedown = Screen<UIScreen>("TakedownScreen", ui);

		// Must follow the screen declarations, which it takes, and precede MakeLateManagers, so
		// GameManager and the player are in the wake order ahead of the late managers.
		MakeGame(home, start, raceSelect, hud, pause, options);
		// Looks up GameManager.Instance on each click, not now.
		Func<GameManager> game = () => GameManager.Instance;

		Wallet(home.transform);
		// Home and Start both lead to the tutorial, the store, the options and the credits.
		Button("TutorialButton", home.transform, () => game().OnStartTutorial());
		Button("StoreButton", home.transform, () => StoreScreen.Instance.ShowWithDefaultFlags());
		Button("OptionsButton", home.transform, () => Screens.SetScreen(options));
		Button("CreditsButton", home.transform, () => Screens.SetScreen(credits));

		Wallet(start.transform);
		Button("PlayButton", start.transform, () => game().OpenRaceSelectScreen());
		Button("EndlessButton", start.transform, () => game().OnStartEndless());
		Button("GarageButton", start.transform, () => Screens.SetScreen(garage));
		Button("StoreButton", start.transform, () => StoreScreen.Instance.ShowWithDefaultFlags());
		Button("StatsButton", start.transform, () => Screens.SetScreen(stats));
		Button("OptionsButton", start.transform, () => Screens.SetScreen(options));
		// Leaderboards and achievements are shown through SocialManager, not through a screen made
		// here.
		Button("LeaderboardsButton", start.transform, () => SocialManager.Instance.ShowLeaderboardUI());
		Button("AchievementsButton", start.transform, () => SocialManager.Instance.ShowAchievementsUI());
		Button("TutorialButton", start.transform, () => game().OnStartTutorial());
		Button("CreditsButton", start.transform, () => Screens.SetScreen(credits));

		MakeRaceSelect(raceSelect, garage);
		MakeGarage(garage);
		MakeStore(store);

		// The row template lives under the stats screen. Its value label carries the StatLabel
		// that StatsListItem is given.
		StatsList statsList = Add<StatsList>(List<ScrollList>("Stats", stats.transform, false).gameObject);
		GameObject statRow = Prefab("Stat Row", stats.transform);
		TypogenicText statValue = Label("Value", statRow.transform, "");
		Set(statsList, "itemPrefab", Add<StatsListItem>(statRow, ("titleLabel", Label("Title", statRow.transform, "")), ("statLabel", Add<StatLabel>(statValue.gameObject))));
		Button("BackButton", stats.transform, () => Screens.BackToPrevScreen());

		Label("Title", options.transform, "OPTIONS_TITLE");
		Label("SfxLabel", options.transform, "SFX_LABEL");
		Label("MusicLabel", options.transform, "MUSIC_LABEL");
		Label("VoiceLabel", options.transform, "VO_GUY_LABEL");
		Label("TakedownCamerasLabel", options.transform, "TAKEDOWN_CAMERAS_LABEL");
		Label("QualityLabel", options.transform, "QUALITY_LABEL");
		Label("LanguageLabel", options.transform, "LANGUAGE_LABEL");
		Label("CloudSaveLabel", options.transform, "CLOUD_SAVE_LABEL");
		Label("ResetLabel", options.transform, "RESET_LABEL");
		Label("ExpoModeLabel", options.transform, "EXPO_MODE_LABEL");
		// Each setting has a separate on and off button rather than one toggle.
		Button("SfxOnButton", options.transform, () => SFXManager.Instance.SFXEnabled = true);
		Button("SfxOffButton", options.transform, () => SFXManager.Instance.SFXEnabled = false);
		Button("MusicOnButton", options.transform, () => MusicManager.Instance.MusicEnabled = true);
		Button("MusicOffButton", options.transform, () => MusicManager.Instance.MusicEnabled = false);
		// VOGuyManager is found by search at each click rather than through an Instance property.
		Button("VoiceOnButton", options.transform, () => UnityEngine.Object.FindObjectOfType<VOGuyManager>().IsEnabled = true);
		Button("VoiceOffButton", options.transform, () => UnityEngine.Object.FindObjectOfType<VOGuyManager>().IsEnabled = false);
		// Flips the stored value, reading true when it is unset. On a fresh install the first
		// click stores false.
		Button("TakedownCamerasButton", options.transform, () => PrefsManager.SetBool("UseTakedownCameras", !PrefsManager.GetBool("UseTakedownCameras", true)));
		// Only levels 0 and 2 have buttons. The Quality value shows whatever GRAPHICS_QUALITY
		// holds.
		Button("QualityLowButton", options.transform, () => QualityManager.Instance.SetQuality(0));
		Button("QualityHighButton", options.transform, () => QualityManager.Instance.SetQuality(2));
		Button("LanguageButton", options.transform, () => LocalizationManager.Instance.NextLanguage());
		Button("CloudSaveButton", options.transform, () => GameManager.Instance.ToggleCloudSave());
		Button("ResetButton", options.transform, () => game().OnOptionsReset());
		Button("ExpoModeButton", options.transform, () => game().OnOptionsExpoMode());
		Button("BackButton", options.transform, () => Screens.BackToPrevScreen());
		Value("Quality", options.transform, "GRAPHICS_QUALITY", TransientType.Int);

		ScrollView creditsView = List<ScrollList>("Credits", credits.transform, false).GetComponent<ScrollView>();
		// The credits run longer than the view, so they can scroll.
		creditsView.Content.sizeDelta = new Vector2(100f, 400f);
		// The text goes under the first child of the view's first child.
		Label("Text", creditsView.transform.GetChild(0).GetChild(0), "Made by the team");
		Add<CreditsScreen>(credits.gameObject, ("_creditsScrollView", creditsView));
		Button("BackButton", credits.transform, () => Screens.BackToPrevScreen());

		Button("ResumeButton", pause.transform, () => PauseManager.Instance.ResumeGame());
		Button("QuitButton", pause.transform, () => game().OnQuitSession());

		// Shows the same SESSION.STAT_RACE_POSITION stat that PlayerCombos watches for overtakes.
		Add<StatLabel>(Label("Position", hud.transform, "").gameObject, ("stat", "SESSION.STAT_RACE_POSITION"));
		Value("Progress", hud.transform, "RACE_PROGRESS", TransientType.Float);
		Value("Task", hud.transform, "RACE_TASK_STATE", TransientType.String);
		// Shown only while RACE_TASK_COMPLETED is true.
		Add<TransientBoolVisibility>(Label("TaskCompleted", hud.transform, "MISSION_COMPLETE_LABEL").gameObject, ("id", "RACE_TASK_COMPLETED"), ("showWhenValueIs", true));
		Wallet(hud.transform);
		Button("PauseButton", hud.transform, () => PauseManager.Instance.PauseGame());
		// _playerRef is a static field initializer, so it is set before MakeScreens runs. It reads
		// GameManager.Instance.player at click time.
		UpgradeButton(hud.transform, "UpgradeBoost", "BOOST", () => _playerRef().UpgradeBoost());
		UpgradeButton(hud.transform, "UpgradeMissiles", "MISSILE", () => _playerRef().UpgradeMissiles());
		Button("QuitButton", hud.transform, () => game().OnQuitSession());
		// The HUD bars use the "UNIT_FILL" unit; the tutorial's bars use "UNIT_NULL".
		BoostAndMissileBars(hud.transform, "UNIT_FILL");

		// "coundownLabel" is the field name as CountdownScreen spells it. The countdown lasts 4
		// seconds.
		Set(raceIntro, "coundownLabel", Label("Countdown", raceIntro.transform, ""));
		raceIntro.duration = 4f;
		Value("RaceName", raceIntro.transform, "RACE_NAME", TransientType.String);
		Value("RaceNumber", raceIntro.transform, "RACE_NUMBER_TEXT", TransientType.String);
		Button("PauseButton", raceIntro.transform, () => PauseManager.Instance.PauseGame());

		// Value returns the label it makes, so the same label serves as the screen's cash prize
		// label.
		Set(raceWin, "_cashPrizeLabel", Value("Prize", raceWin.transform, "RACE_PRIZE", TransientType.Int, "UNIT_CASH"));
		Set(raceWin, "_sfxYeeeaaaaah", Sfx("Yeah"));
		Set(raceWin, "_sfxMedalImpact", Sfx("MedalImpact"));
		Set(raceWin, "_sfxMissionShow", Sfx("MissionShow"));
		Set(raceWin, "_sfxMissionComplete", Sfx("MissionComplete"));
		// The medal and mission states each show over 0.5 s, calling their sound and prize
		// handlers, and hide over 0.25 s with no handler.
		Animate(raceWin.gameObject, ("ShowMedal", true, 0.5f, new[] { "PlaySfxYeeeaaah", "PlaySfxMedalImpact", "OnMedalPrizeStart" }), ("ShowMedal", false, 0.25f, new string[0]),
			("ShowMissionComplete", true, 0.5f, new[] { "PlaySfxMissionShow", "PlaySfxMissionComplete", "OnMissionPrizeStart" }), ("ShowMissionComplete", false, 0.25f, new string[0]));
		Value("Position", raceWin.transform, "RACE_POSITION", TransientType.Int, "UNIT_RACE_POSITION_HASH");
		Value("Time", raceWin.transform, "RACE_TIME", TransientType.Float, "UNIT_RACE_TIME");
		Button("ContinueButton", raceWin.transform, () => raceWin.Hide());

		Value("Position", raceFinished.transform, "RACE_POSITION", TransientType.Int, "UNIT_RACE_POSITION_HASH");
		Value("Time", raceFinished.transform, "RACE_TIME", TransientType.Float, "UNIT_RACE_TIME");
		Value("CashBonus", raceFinished.transform, "CASH_BONUS", TransientType.Int, "UNIT_CASH");
		Wallet(raceFinished.transform);
		Button("NextRaceButton", raceFinished.transform, () => game().OnStartNextRace());
		Button("RetryButton", raceFinished.transform, () => game().OnStartRace());
		// The button shows only while BONUS_VIDEO_AVAILABLE is true. Its child value shows the
		// reward amount.
		UIButton doubleCash = Button("DoubleCashButton", raceFinished.transform, () => SessionRewardManager.Instance.PlayBonusVideo());
		Value("DoubleCash", doubleCash.transform, "DOUBLE_CASH_REWARD", TransientType.Int, "UNIT_CASH");
		Add<TransientBoolVisibility>(doubleCash.gameObject, ("id", "BONUS_VIDEO_AVAILABLE"), ("showWhenValueIs", true));
		// Race Finished offers next race, retry and exit; Endless Finish offers only retry and
		// exit.
		Button("ContinueButton", raceFinished.transform, () => game().ExitRaceMode());

		Label("Title", endlessIntro.transform, "ENDLESS");
		Button("PauseButton", endlessIntro.transform, () => PauseManager.Instance.PauseGame());
		Add<StatLabel>(Label("Score", endlessFinish.transform, "").gameObject, ("stat", "SESSION.STAT_ENDLESS_SCORE"));
		Add<StatLabel>(Label("Time", endlessFinish.transform, "").gameObject, ("stat", "SESSION.STAT_SESSION_TIME"));
		Value("BestScore", endlessFinish.transform, "BEST_SCORE_ENDLESS", TransientType.Int);
		Value("BestTime", endlessFinish.transform, "BEST_TIME_ENDLESS", TransientType.Float, "UNIT_RACE_TIME");
		Button("RetryButton", endlessFinish.transform, () => game().OnStartEndless());
		Button("ContinueButton", endlessFinish.transform, () => game().ExitRaceMode());
		Button("WatchAdButton", revive.transform, () => revive.WatchAdForRevive());
		// The revive screen stopped the game's time, and only its revive and time out restart it.
		Button("GiveUpButton", revive.transform, () => { game().timeScale = 1; game().OnFinshEndless(); });

		Button("PauseButton", tutorial.transform, () => PauseManager.Instance.PauseGame());
		UpgradeButton(tutorial.transform, "UpgradeBoost", "BOOST", () => _playerRef().UpgradeBoost());
		BoostAndMissileBars(tutorial.transform, "UNIT_NULL");
		// The takedown screen only shows values; TakedownDisplay below is what is handed this
		// screen.
		Value("Takedowns", takedown.transform, "TAKEDOWN_COUNT_LABEL", TransientType.String);
		Value("Unlock", takedown.transform, "TAKEDOWN_UNLOCK_COUNT_LABEL", TransientType.String);

		// Made through Manager, so the overlays wake in order, under _ui.
		GameObject overlays = Manager("Overlays", ui);
		Add<TakedownDisplay>(overlays, ("_takedownScreen", takedown));
		// The mission overlay has Show and Completed states, and MissionDisplay is passed on to
		// RaceManager.
		GameObject missionGo = Part("Mission", overlays.transform);
		Label("Task", missionGo.transform, "");
		Animate(missionGo, ("Show", true, 0.25f, new string[0]), ("Show", false, 0.25f, new string[0]), ("Completed", true, 0.25f, new string[0]), ("Completed", false, 0.1f, new string[0]));
		MissionDisplay mission = Add<MissionDisplay>(missionGo);
		GameObject guides = Part("Guides", overlays.transform);
		var guideFields = new List<(string, object)>();
		// Each child is named after its field without the leading underscore, so "_leftButton"
		// makes "leftButton". Both drift guides share one hint.
		foreach (var (guide, hint) in new[] { ("_leftButton", "Tap here to steer left"), ("_rightButton", "Tap here to steer right"), ("_missileGuide", "Swipe down to fire missiles"),
			("_boostGuide", "Swipe up to boost"), ("_leftDriftButton", "Tap here to drift"), ("_rightDriftButton", "Tap here to drift"), ("_leftHoldLabel", "Hold"), ("_rightHoldLabel", "Hold") })
		{
			GameObject guideGo = Part(guide.TrimStart('_'), guides.transform);
			Label("Hint", guideGo.transform, hint);
			guideFields.Add((guide, guideGo));
		}
		// The pairs give Mansplainer each field's object.
		Add<Mansplainer>(guides, guideFields.ToArray());

		// Last, so these managers join the wake order after GameManager and the player, and get
		// the screens made above.
		MakeLateManagers(tutorial, endlessIntro, endlessFinish, revive, raceIntro, raceWin, raceFinished, mission);
	}

	/// <summary>
	/// Defers the lookup of the player to each call.
	/// </summary>
	static Func<Player> _playerRef = () => GameManager.Instance.player;

	/// <summary>How full the boost and the missile launcher are (1 is full), while the player has them.</summary>
	static void BoostAndMissileBars(Transform screen, string unitId)
	{
		// For "Boost", this makes "BoostBar", showing PLAYER_BOOST_AMOUNT, and visible while
		// PLAYER_BOOST_VISIBLE is true. "Missiles" works the same way.
		foreach (var (bar, amountId, visibleId) in new[] { ("Boost", "PLAYER_BOOST_AMOUNT", "PLAYER_BOOST_VISIBLE"), ("Missiles", "PLAYER_MISSILE_AMOUNT", "PLAYER_MISSILE_VISIBLE") })
		{
			GameObject barGo = Part(bar + "Bar", screen);
			Value(bar, barGo.transform, amountId, TransientType.Float, unitId);
			Add<TransientBoolVisibility>(barGo, ("id", visibleId), ("showWhenValueIs", true));
		}
	}

	/// <summary>
	/// An upgrade's button with its cost, while the player can buy it (Player publishes the item's
	/// values); while it is too dear, the cost alone; at the maximum level, neither.
	/// </summary>
	static void UpgradeButton(Transform screen, string name, string item, Action onClick)
	{
		// For item "BOOST", the button shows while UPGRADE_BOOST_AVAILABLE is true, with
		// UPGRADE_BOOST_COST on it.
		UIButton button = Button(name + "Button", screen, onClick);
		Value("Cost", button.transform, "UPGRADE_" + item + "_COST", TransientType.Int, "UNIT_CASH");
		Add<TransientBoolVisibility>(button.gameObject, ("id", "UPGRADE_" + item + "_AVAILABLE"), ("showWhenValueIs", true));
		// This cost label is a sibling of the button, not its child, so it can show while
		// UPGRADE_BOOST_UNAFFORDABLE hides the button.
		TransientLabel cost = Value(name + "Cost", screen, "UPGRADE_" + item + "_COST", TransientType.Int, "UNIT_CASH");
		Add<TransientBoolVisibility>(cost.gameObject, ("id", "UPGRADE_" + item + "_UNAFFORDABLE"), ("showWhenValueIs", true));
	}

	/// <summary>The player's cash and race tokens.</summary>
	static void Wallet(Transform parent)
	{
		// Cash shows through CashLabel, race tokens through the PLAYER_RACE_TOKENS value.
		Add<CashLabel>(Label("Cash", parent, "").gameObject);
		Value("RaceTokens", parent, "PLAYER_RACE_TOKENS", TransientType.Int, "UNIT_RACE_TOKENS");
	}

	/// <summary>
	/// Builds GameManager with the cameras, player, track, controls and screens it is given.
	/// </summary>
	static void MakeGame(UIScreen home, UIScreen start, UIScreen raceSelect, UIScreen hud, UIScreen pause, UIScreen options)
	{
		GameObject go = Manager("GameManager");
		// The player's speech AlertManager wakes after GameManager.
		_wakeOrder.Add(_player.gameObject);
		Transform target = _player.transform;
		// The rig is the main camera's parent, and its CameraFollow is both handed to GameManager
		// and set up below.
		Transform rig = _mainCamera.transform.parent;
		_playerControls = Go("PlayerControls", _ui);
		MakeControls(_playerControls.transform);
		// All four camera setups share the rig and follow the player's transform.
		_game = Add<GameManager>(go, ("mainCamera", _mainCamera), ("uiCamera", _uiCamera), ("player", _player), ("world", _worldRoot),
			("track", _track), ("_camera", _mainCamera), ("_cameraFollow", rig.GetComponent<CameraFollow>()),
			("gameCamera", CameraSetup("Game Camera", rig, target)), ("boostCamera", CameraSetup("Boost Camera", rig, target)), ("crashCamera", CameraSetup("Crash Camera", rig, target)),
			("playerCrashCamera", CameraSetup("Player Crash Camera", rig, target)), ("playerControls", _playerControls), ("firstScreen", home), ("startScreen", start),
			("_raceSelectScreen", raceSelect), ("hudScreen", hud), ("pauseScreen", pause), ("optionsScreen", options));
		// The follow starts with the game camera setup that GameManager holds.
		Set(rig.GetComponent<CameraFollow>(), "_setup", _game.gameCamera);
		// Reaches the task manager held in GameManager's _taskManager field and gives it the tasks
		// table.
		Set(Get(_game, "_taskManager"), "csvTasks", Csv("tasks"));
	}

	/// <summary>Thumb zones (left and right halves of the screen) and swipes, as on a phone.</summary>
	static void MakeControls(Transform parent)
	{
		// The left zone spans x 0 to 0.5 and the right 0.5 to 1, both at full height.
		foreach (var (name, direction, min, max) in new[] { ("SteerLeft", InputDirection.Left, 0f, 0.5f), ("SteerRight", InputDirection.Right, 0.5f, 1f) })
		{
			GameObject zone = Part(name, parent);
			RectTransform rect = zone.AddComponent<RectTransform>();
			rect.anchorMin = new Vector2(min, 0f);
			rect.anchorMax = new Vector2(max, 1f);
			Add<GestureButton>(zone, ("_direction", direction));
		}
		// The swipe area covers the whole screen, over both zones.
		GameObject swipeGo = Part("Swipe", parent);
		RectTransform swipeRect = swipeGo.AddComponent<RectTransform>();
		swipeRect.anchorMin = Vector2.zero;
		swipeRect.anchorMax = Vector2.one;
		GestureSwipe swipe = Add<GestureSwipe>(swipeGo);
		swipe.sigSwipeUp.AddListener(() => InputManager.Instance.DoBoost());
		swipe.sigSwipeDown.AddListener(() => InputManager.Instance.DoFireMissiles());
		// Swiping left and swiping right both drift.
		swipe.sigSwipeLeft.AddListener(() => InputManager.Instance.DoDrift());
		swipe.sigSwipeRight.AddListener(() => InputManager.Instance.DoDrift());
	}

	static void MakeRaceSelect(UIScreen screen, GarageScreen garage)
	{
		Transform t = screen.transform;
		WorldList worlds = Add<WorldList>(List<ScrollList>("Worlds", t, true).gameObject);
		GameObject worldRow = Prefab("World Row", t);
		GameObject diorama = Part("Diorama", worldRow.transform);
		Add<MeshRenderer>(diorama);
		WorldListItem world = Add<WorldListItem>(worldRow, ("_title", Label("Title", worldRow.transform, "")), ("_unlockCriteria", Label("UnlockCriteria", worldRow.transform, "")),
			("_meshFilter", Add<MeshFilter>(diorama)));
		// If OnSelect takes a BaseEventData, ButtonAction passes an empty one; otherwise it passes
		// the stored argument.
		Button("SelectButton", worldRow.transform, world, "OnSelect");
		Set(worlds, "itemPrefab", world);

		RaceList races = Add<RaceList>(List<ScrollList>("Races", t, true).gameObject);
		GameObject raceRow = Prefab("Race Row", t);
		Transform r = raceRow.transform;
		RaceListItem item = Add<RaceListItem>(raceRow);
		GameObject medal = Part("Medal", r);
		Add<MeshRenderer>(medal);
		// Medal meshes are listed gold, silver, bronze.
		var medals = ListOf(new Mesh { name = "Gold" }, new Mesh { name = "Silver" }, new Mesh { name = "Bronze" });
		// Each pair gives a field a label named by the second item, so "_bestTime" gets
		// "BestTime".
		foreach (var (field, name) in new[] { ("_name", "Name"), ("_raceNumber", "Number"), ("_bestTime", "BestTime"), ("_friendUserName", "FriendName"), ("_friendTime", "FriendTime"),
			("_notPlaced", "NotPlaced"), ("_bestPosition", "BestPosition") })
		{
			Set(item, field, Label(name, r, ""));
		}
		Set(item, "_missionCompleteYes", Label("MissionYes", r, "MISSION_COMPLETE_LABEL"));
		Set(item, "_missionCompleteNo", Label("MissionNo", r, "MISSION_NOT_COMPLETE_LABEL"));
		Set(item, "_bestPositionMeshFilter", Add<MeshFilter>(medal));
		Set(item, "_bestPositionMeshes", medals);
		Set(item, "_maximumRaceMesh", new Mesh { name = "Maximum" });
		Set(item, "_lockedObject", Label("Locked", r, "LOCKED").gameObject);
		Set(item, "_unlockedObject", Part("Unlocked", r));
		Set(item, "_selectedObject", Label("Selected", r, "SELECTED").gameObject);
		// The list of colourable graphics starts empty.
		Set(item, "_colorableGraphics", new List<UnityEngine.UI.Graphic>());
		Button("SelectButton", r, item, "OnSelect");
		// A race row has two buttons: select it, or start it at once.
		Button("RaceButton", r, item, "StartRace");
		Set(races, "itemPrefab", item);

		Value("RaceName", t, "RACE_NAME", TransientType.String);
		Value("RaceNumber", t, "RACE_NUMBER_TEXT", TransientType.String);
		Value("World", t, "RACE_WORLD_NAME", TransientType.String);
		Wallet(t);
		Button("StartRaceButton", t, () => GameManager.Instance.OnStartRace());
		Button("GarageButton", t, () => Screens.SetScreen(garage));
		Button("StoreButton", t, () => StoreScreen.Instance.ShowWithDefaultFlags());
		Button("BackButton", t, () => GameManager.Instance.OpenHomeScreen());
	}

	static void MakeGarage(GarageScreen garage)
	{
		Transform t = garage.transform;
		// The list component is made directly by List<VehicleUIList>, not added onto a ScrollList.
		VehicleUIList list = List<VehicleUIList>("Vehicles", t, true);
		// The rows make the content wider than the view, so the scroll position keeps the selected car.
		list.GetComponent<ScrollView>().Content.sizeDelta = new Vector2(300f, 100f);
		GameObject row = Prefab("Vehicle Row", t);
		Transform r = row.transform;
		GameObject model = Part("Model", r);
		Add<MeshRenderer>(model);
		VehicleUIItem item = Add<VehicleUIItem>(row, ("meshFilter", Add<MeshFilter>(model)), ("titleLabel", Label("Title", r, "")), ("descLabel", Label("Desc", r, "")),
			("costLabel", Label("Cost", r, "")), ("_vehicleNumber", Label("Number", r, "")), ("_unlockCriteria", Label("UnlockCriteria", r, "")),
			("_lockedObject", Part("Locked", r)), ("_selectedObject", Part("Selected", r)), ("_notPurchasedObject", Part("NotPurchased", r)), ("maximisedWidget", Part("Maximised", r)));
		Set(list, "itemPrefab", item);

		Set(garage, "vehicleList", list);
		// GarageScreen never toggles the buy button: it shows through the value the screen writes for
		// it, and only while the filter lists a car (the screen keeps that value with no selection).
		GameObject buyValid = Part("Buy", t);
		Add<TransientBoolVisibility>(buyValid, ("id", "VEHICLE_VALID"), ("showWhenValueIs", true));
		// The button sits under "Buy", so it shows only while both VEHICLE_VALID and
		// GARAGE_VEHICLE_IS_NOT_LOCKED_AND_NOT_PURCHASED are true.
		UIButton buy = Button("BuyButton", buyValid.transform, () => garage.BuySelected());
		Add<TransientBoolVisibility>(buy.gameObject, ("id", "GARAGE_VEHICLE_IS_NOT_LOCKED_AND_NOT_PURCHASED"), ("showWhenValueIs", true));
		Value("Cost", buy.transform, "GARAGE_VEHICLE_COST", TransientType.Int, "UNIT_CASH");
		Set(garage, "buyButton", buy.gameObject);
		UIButton buyIAP = Button("BuyIAPButton", t, () => garage.BuyWithIAP());
		Value("Price", buyIAP.transform, "GARAGE_VEHICLE_IAP_PRICE", TransientType.String);
		Set(garage, "buyIAPButton", buyIAP.gameObject);
		Set(garage, "equipButton", Button("EquipButton", t, () => garage.EquipSelected()).gameObject);
		// The equipped button does nothing when clicked.
		Set(garage, "equippedButton", Button("EquippedButton", t, () => { }).gameObject);
		UIButton maximise = Button("MaximiseButton", t, () => garage.MaximiseSelected());
		Value("Cost", maximise.transform, "MAXIMISE_VEHICLE_COST", TransientType.Int, "UNIT_CASH");
		Set(garage, "maximiseButton", maximise.gameObject);
		Button("BackButton", t, () => GameManager.Instance.CloseGarageScreen());

		GameObject filters = Part("Filters", t);
		var buttons = new List<UIButton>();
		// One button per VehicleFilter value, named like the value plus "FilterButton". Their
		// clicks do nothing themselves; the group ties them to VEHICLE_FILTER.
		foreach (VehicleFilter filter in Enum.GetValues(typeof(VehicleFilter)))
		{
			buttons.Add(Button(filter + "FilterButton", filters.transform, () => { }));
		}
		Add<RadioButtonGroup>(filters, ("_transientId", "VEHICLE_FILTER"), ("_buttons", buttons));

		Value("Vehicle", t, "VEHICLE_SELECT", TransientType.String);
		// "Speed" shows VEHICLE_SPEED and VEHICLE_SPEED_MAX; the other stats follow the same
		// pattern.
		foreach (string stat in new[] { "Speed", "Acceleration", "Handling", "Strength" })
		{
			Value(stat, t, "VEHICLE_" + stat.ToUpperInvariant(), TransientType.Float);
			Value(stat + "Max", t, "VEHICLE_" + stat.ToUpperInvariant() + "_MAX", TransientType.Float);
		}
		Value("Maximised", t, "VEHICLE_MAXED", TransientType.Bool);
		Wallet(t);
	}

	static void MakeStore(UIScreen screen)
	{
		Transform t = screen.transform;
		StoreList list = Add<StoreList>(List<ScrollList>("Items", t, false).gameObject);

		GameObject iapRow = Prefab("IAP Row", t);
		IapListItem iap = Add<IapListItem>(iapRow, ("titleLabel", Label("Title", iapRow.transform, "")), ("descLabel", Label("Desc", iapRow.transform, "")),
			("_virtualCashLabel", Label("Cash", iapRow.transform, "")), ("_raceTokensLabel", Label("RaceTokens", iapRow.transform, "")), ("costLabel", Label("Cost", iapRow.transform, "")),
			("buyControls", Part("BuyControls", iapRow.transform)), ("ownedControls", Part("OwnedControls", iapRow.transform)));
		// The buy button sits under buyControls, the object IapListItem is given for that state.
		Button("BuyButton", iap.buyControls.transform, iap, "TryPurchase");

		GameObject adRow = Prefab("Ad Row", t);
		RewardedAdListItem ad = Add<RewardedAdListItem>(adRow, ("titleLabel", Label("Title", adRow.transform, "")), ("descLabel", Label("Desc", adRow.transform, "")),
			("_virtualCashLabel", Label("Cash", adRow.transform, "")), ("_raceTokensLabel", Label("RaceTokens", adRow.transform, "")));
		Button("WatchButton", adRow.transform, ad, "PlayRewardedAd");

		GameObject rewardRow = Prefab("Reward Row", t);
		GameObject timer = Part("Timer", rewardRow.transform);
		GameObject collect = Part("Collect", rewardRow.transform);
		RewardListItem reward = Add<RewardListItem>(rewardRow, ("_titleLabel", Label("Title", rewardRow.transform, "")), ("_descLabel", Label("Desc", rewardRow.transform, "")),
			("_timerLabel", Label("Time", timer.transform, "")), ("_virtualCashLabel", Label("Cash", rewardRow.transform, "")), ("_raceTokensLabel", Label("RaceTokens", rewardRow.transform, "")),
			("_countdownSlider", Add<Slider>(Part("Countdown", timer.transform))), ("_timerObject", timer), ("_collectObject", collect));
		// The collect button sits under the collect object, apart from the timer.
		Button("CollectButton", collect.transform, reward, "CollectReward");

		GameObject modeRow = Prefab("Game Mode Row", t);
		GameModeListItem mode = Add<GameModeListItem>(modeRow);
		Label("Title", modeRow.transform, "ENDLESS");
		Button("PlayEndlessButton", modeRow.transform, mode, "StartEndlessMode");

		// One template per kind of store entry.
		Set(list, "iapPrefab", iap);
		Set(list, "rewardedAdPrefab", ad);
		Set(list, "timedRewardPrefab", reward);
		Set(list, "gameModePrefab", mode);

		GameObject online = Part("Online", t);
		GameObject offline = Part("Offline", t);
		Label("Message", offline.transform, "Store unavailable");
		// The default view lists race tokens and cash, and the cash tab lists cash alone.
		Add<StoreScreen>(screen.gameObject, ("_defaultFlags", ListOf("RaceTokens", "Cash")), ("_cashStoreFlags", ListOf("Cash")), ("onlineControls", online),
			("offlineControls", offline), ("_storeList", list));
		Button("BackButton", t, () => StoreScreen.Instance.TryHide());
		Button("AllTabButton", t, () => StoreScreen.Instance.ShowWithDefaultFlags());
		Button("CashTabButton", t, () => StoreScreen.Instance.ShowWithCashStore());
		Button("RestoreButton", online.transform, () => InAppPurchaseManager.Instance.RestorePurchases());
		Wallet(t);

		// The store is a singleton that other screens open while it is hidden: it wakes with the
		// scene, then hides until shown.
		_wakeOrder.Add(screen.gameObject);
		// BuildMain deactivates this object after every woken object is active.
		_storeScreen = screen.gameObject;
	}

	static GameObject _storeScreen;
}
