/*
 * Builds the Main scene's manager objects and the prefabs they hold. MakeManagers runs from
 * BuildMain after the vehicle assets, worlds and cameras exist. MakeLateManagers runs at the end
 * of MakeScreens, after MakeGame. Each object made through Manager joins the wake order in the
 * order it is made. So this order, and the order of the two Make calls, decides which manager
 * wakes before which. Music, Sfx, AlertPrefab and MessageBoxPrefab build the presets and templates
 * that both methods pass in by field name.
 */
using UnityEngine;
using UnityEngine.Audio;

public static partial class Scenes
{
	/// <summary>
	/// Needs _worlds, _vehicleSetups, _worldRoot and _managers set first. Every object here joins
	/// the wake order ahead of GameManager, which MakeGame adds later. That is how StatsManager and
	/// SocialManager come to wake before it.
	/// </summary>
	static void MakeManagers()
	{
		Add<ApplicationManager>(Manager("ApplicationManager"));
		// Kept so MakeScreens can give the screen manager its interstitial screen.
		_screenManager = Add<UIScreenManager>(Manager("UIScreenManager"));
		Add<StatsManager>(Manager("StatsManager"), ("csvStats", Csv("stats")), ("csvUnits", Csv("units")));
		Add<SocialManager>(Manager("SocialManager"), ("achievementsCSVFile", Csv("achievements")), ("leaderboardsCSVFile", Csv("leaderboards")),
			("achievementIcon", new Texture2D(1, 1)), ("leaderboardIcon", new Texture2D(1, 1)));
		Add<LocalizationManager>(Manager("LocalizationManager"), ("csvFiles", ListOf(Csv("localization"))));
		// An id with no localization entry comes back unchanged, so a label given literal text,
		// such as the credits' "Made by the team", shows it as written.
		TypogenicText.Localize = id => LocalizationManager.HasKey(id) ? LocalizationManager.Localize(id) : id;
		// _worlds is filled by MakeWorlds, which BuildMain calls before this method.
		Add<WorldManager>(Manager("WorldManager"), ("_worlds", _worlds));
		Add<InAppPurchaseManager>(Manager("InAppPurchaseManager"), ("inAppPurchasesCSVFile", Csv("iap")));
		Add<AdManager>(Manager("AdManager"), ("cvsRewardedAds", Csv("rewardedads")), ("appId_iOS", "ios-app"), ("appId_Android", "android-app"));
		Add<RewardManager>(Manager("RewardManager"), ("_csvRewards", Csv("rewards")));
		Add<StoreManager>(Manager("StoreManager"), ("cvsStoreItems", Csv("storeitems")));

		// One object carries the UI and 2D game sources. Each is passed by reference rather than
		// looked up by type, so two AudioSources on the same object stay apart.
		GameObject sfx = Manager("SFXManager");
		AudioSource uiSource = Add<AudioSource>(sfx);
		AudioSource gameSource = Add<AudioSource>(sfx);
		// The 3D source sits on its own child, and is handed over as a prefab rather than as a
		// playing source.
		AudioSource prefab3D = Add<AudioSource>(Go("3D Game Audio", sfx.transform));
		Add<SFXManager>(sfx, ("_sfxMixer", new AudioMixer()), ("_uiAudioSource", uiSource), ("_2DGameAudioSource", gameSource), ("_3DGameAudioPrefab", prefab3D));
		GameObject music = Manager("MusicManager");
		Add<MusicManager>(music, ("_musicMixer", new AudioMixer()), ("_musicAudioSource", Add<AudioSource>(music)));

		Add<PauseManager>(Manager("PauseManager"));
		Add<InputManager>(Manager("InputManager"));
		Add<GestureManager>(Manager("GestureManager"));
		Add<QualityManager>(Manager("QualityManager"));
		Add<ScreenshotHelper>(Manager("ScreenshotHelper"));
		Add<GoogleAnalyticsV4>(Manager("GoogleAnalytics"), ("bundleVersion", "1.0"));
		Add<Analytics>(Manager("Analytics"));
		// The sky is made under the world root but still through Manager, so it joins the wake
		// order. _sky is kept for RaceManager's time of day in MakeLateManagers.
		_sky = Add<TOD_Sky>(Manager("Sky", _worldRoot));
		// Clouds are made with Part, not Manager, so they are not in the wake order. Their
		// threshold of 2 equals the level the options' high-quality button sets.
		Add<HighQualityOnly>(Part("Clouds", _sky.transform), ("_qualityThreshold", 2));
		Add<TODManager>(Manager("TODManager"));
		Add<NPCManager>(Manager("NPCManager"));
		Add<MissileManager>(Manager("MissileManager"), ("missilePrefab", MissilePrefab()));
		Add<ParticleEffectsManager>(Manager("ParticleEffectsManager"));
		Add<SessionRewardManager>(Manager("SessionRewardManager"));
		Add<SessionStats>(Manager("SessionStats"));
		// Receives the world root and the setups made by MakeVehicleAssets.
		Add<VehicleManager>(Manager("VehicleManager"), ("worldRoot", _worldRoot), ("vehicleDatabaseCSV", Csv("vehicles")),
			("proxySetups", ProxySetups()), ("_vehicleSetups", _vehicleSetups));
	}

	/// <summary>The managers that need GameManager awake first (their AlertManagers subscribe to it).</summary>
	static void MakeLateManagers(UIScreen tutorialScreen, UIScreen endlessIntro, UIScreen endlessFinish, ReviveScreen revive,
		UIScreen raceIntro, RaceWinScreen raceWin, UIScreen raceFinished, MissionDisplay missionDisplay)
	{
		// Takes screens made in MakeScreens and _sky from MakeManagers, so it can only be built
		// after both. It is also the first manager here to wake after GameManager.
		Add<RaceManager>(Manager("RaceManager"), ("_csvRaces", Csv("races")), ("_raceIntroScreen", raceIntro), ("_raceWinScreen", raceWin),
			("_raceFinishedScreen", raceFinished), ("_missionDisplay", missionDisplay), ("_timeOfDay", _sky), ("_numRacesToCompleteToUnlockNextWorld", 2),
			("_raceWinMusic", Music("RaceWin")), ("_raceSuperWinMusic", Music("RaceSuperWin")), ("_raceLoseMusic", Music("RaceLose")));

		// AlertManager goes on first, and MessageBoxManager on the same object. Its box template
		// is parented under this object.
		GameObject messageBoxes = Manager("MessageBoxManager", _ui);
		Add<AlertManager>(messageBoxes, ("_queueAlerts", true));
		Add<MessageBoxManager>(messageBoxes, ("_messageBoxPrefab", MessageBoxPrefab(messageBoxes.transform)));

		GameObject achievements = Manager("AchievementDisplayManager", _ui);
		Add<AlertManager>(achievements, ("_queueAlerts", true));
		Add<AchievementDisplayManager>(achievements, ("_achievementDisplayPrefab", AlertPrefab("Achievement Alert", achievements.transform)), ("_displayDuration", 3f));

		// One unqueued AlertManager serves both the speech and the instruction alerts, and both
		// templates share its object.
		GameObject tutorialAlerts = Manager("TutorialAlerts", _ui);
		AlertManager tutorialAlertManager = Add<AlertManager>(tutorialAlerts);
		GameObject tutorial = Manager("TutorialManager");
		Add<TutorialManager>(tutorial, ("csvTutorialSteps", Csv("tutorial")), ("_world", _worlds[0]), ("_tutorialScreen", tutorialScreen),
			("sectionBlueprints", _sections), ("speechAlertManager", tutorialAlertManager), ("speechAlertPrefab", AlertPrefab("Speech Alert", tutorialAlerts.transform).gameObject),
			("instructionAlertManager", tutorialAlertManager), ("instructionAlertPrefab", AlertPrefab("Instruction Alert", tutorialAlerts.transform).gameObject));

		// Score alerts are queued, so they do not replace each other as the combo alerts do.
		GameObject scoreAlerts = Manager("ScoreAlerts", _ui);
		AlertManager scoreAlertManager = Add<AlertManager>(scoreAlerts, ("_queueAlerts", true));
		Add<EndlessManager>(Manager("EndlessManager"), ("trackBlueprint", _endlessTrack), ("_endlessIntroScreen", endlessIntro), ("_endlessFinishScreen", endlessFinish),
			("_reviveScreen", revive), ("_scoreItemAlertManager", scoreAlertManager), ("_scoreItemPrefab", AlertPrefab("Score Alert", scoreAlerts.transform)));

		// A combo item's alert (a new one clears the last), the running total that stays while the combo
		// lasts, and the cash each item earns, shown over the player's car.
		GameObject comboAlerts = Manager("ComboAlerts", _ui);
		AlertManager comboAlertManager = Add<AlertManager>(comboAlerts);
		GameObject runningTotal = Manager("ComboRunningTotal", _ui);
		AlertManager runningTotalAlertManager = Add<AlertManager>(runningTotal);
		// Made with Part under the player, so MakePlayer must have run. It is not in the wake
		// order itself; the player object is, through MakeGame.
		GameObject comboCash = Part("Combo Cash", _player.transform);
		AlertManager cashAlertManager = Add<AlertManager>(comboCash);
		Add<ComboManager>(Manager("ComboManager"), ("csvComboItems", Csv("comboitems")), ("itemAlertManager", comboAlertManager),
			("itemAlertPrefab", AlertPrefab("Combo Alert", comboAlerts.transform).gameObject), ("runningScoreAlertManager", runningTotalAlertManager),
			("runningScoreAlertPrefab", AlertPrefab("Running Total Alert", runningTotal.transform).gameObject), ("cashAlertManager", cashAlertManager),
			("cashAlertPrefab", AlertPrefab("Cash Alert", comboCash.transform).gameObject),
			("comboIncreaseSFX", Sfx("ComboIncrease")), ("comboCompleteSFX", Sfx("ComboComplete")), ("comboLostSFX", Sfx("ComboLost")));

		// The voice manager gets its own AudioSource, apart from SFXManager's.
		GameObject voGuy = Manager("VOGuyManager");
		Add<VOGuyManager>(voGuy, ("_audioSource", Add<AudioSource>(voGuy)), ("_sfxCarPurchased", Sfx("VOCarPurchased")), ("_sfxMenus", Sfx("VOMenus")),
			("_sfxMoneyMenuPurchase", Sfx("VOMoney")), ("_sfxNitro", Sfx("VONitro")), ("_sfxRaceCrash", Sfx("VOCrash")), ("_sfxRaceGeneral", Sfx("VOGeneral")),
			("_sfxRaceFinishedLowPosition", Sfx("VOLow")), ("_sfxRaceFinishedHighPosition", Sfx("VOHigh")), ("_sfxRandomInsults", Sfx("VOInsults")),
			("_sfxRandomSelfLoathing", Sfx("VOSelfLoathing")), ("_sfxTakedown", Sfx("VOTakedown")), ("_sfxInnocentTakedown", Sfx("VOInnocent")));
	}

	/// <summary>
	/// A MusicPreset whose clip list holds just the clip of the same name.
	/// </summary>
	static MusicPreset Music(string name)
	{
		return So<MusicPreset>(name, ("_clips", ListOf(Clip(name))));
	}

	/// <summary>
	/// Sets both the single clip and a one-item clip list to the same named clip.
	/// </summary>
	static SFXPreset Sfx(string name)
	{
		return So<SFXPreset>(name, ("clip", Clip(name)), ("clips", ListOf(Clip(name))));
	}

	/// <summary>An alert template: title and message labels, shown and hidden by its Animator.</summary>
	static AlertPrefab AlertPrefab(string name, Transform parent)
	{
		// The two entries pair the Show flag's true and false states, each 0.25 s, with the
		// OnShowCompleted and OnHideCompleted callbacks.
		GameObject go = Prefab(name, parent);
		Animate(go, ("Show", true, 0.25f, new[] { "OnShowCompleted" }), ("Show", false, 0.25f, new[] { "OnHideCompleted" }));
		// Labels start empty, for the alert to fill. The background is a 300 by 80 rounded
		// rectangle, half-transparent black, with a 12 radius.
		return Add<AlertPrefab>(go, ("titleLabel", Label("Title", go.transform, "")), ("messageLabel", Label("Message", go.transform, "")),
			("backgroundShapes", ListOf<Scripts.Core.Tools.UIShapes.UIShape>(Shape<Scripts.Core.Tools.UIShapes.UIRoundRect>("Background", go.transform, new Vector2(300f, 80f), new Color(0f, 0f, 0f, 0.5f), ("groupRadius", 12f)))));
	}

	static MessageBox MessageBoxPrefab(Transform parent)
	{
		// Built on an alert template, so the box has its title, message and show and hide
		// animation.
		AlertPrefab alert = AlertPrefab("Message Box", parent);
		Transform t = alert.transform;
		MessageBox box = Add<MessageBox>(alert.gameObject);
		// The target and method are stored through ButtonAction, so each copy of this template
		// calls HideWithAction on its own box. Yes passes "ACTION_1" and No passes "ACTION_2".
		UIButton yes = Button("YesButton", t, box, "HideWithAction", "ACTION_1");
		UIButton no = Button("NoButton", t, box, "HideWithAction", "ACTION_2");
		// The labels are listed in the same order as the objects below, so index 0 is the yes
		// button in both lists.
		Set(box, "_actionLabels", ListOf(Label("Label", yes.transform, ""), Label("Label", no.transform, "")));
		Set(box, "_actionObjects", ListOf(yes.gameObject, no.gameObject));
		Set(box, "_cashLabel", Label("Cash", t, ""));
		Set(box, "_raceTokensLabel", Label("RaceTokens", t, ""));
		return box;
	}

	/// <summary>
	/// Made with Go, not Manager, so it stays out of the wake order. It carries a Rigidbody, a
	/// SphereCollider and the Missile component.
	/// </summary>
	static GameObject MissilePrefab()
	{
		GameObject go = Go("Missile", _managers);
		Add<Rigidbody>(go);
		Add<SphereCollider>(go);
		Add<Missile>(go);
		return go;
	}
}
