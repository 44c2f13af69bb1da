using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DriveTests
{
	/// <summary>A player who has finished the tutorial, racing the first race, past the start line.</summary>
	static GameHarness Racing(Action<GameHarness> onStartScreen = null)
	{
		GameHarness game = GameHarness.ReturningPlayer(wait: 2f);
		if (onStartScreen != null)
		{
			onStartScreen(game);
		}
		game.Click("PlayButton");
		game.Wait(0.5f);
		game.Click("StartRaceButton");
		game.WaitFor(() => game.ScreenName == "HUDScreen", 15f, "the HUD");
		return game;
	}

	static Player Player
	{
		get { return GameManager.Instance.player; }
	}

	static VehiclePhysics PlayerCar
	{
		get { return GameManager.Instance.PlayerPhysics; }
	}

	/// <summary>The nearest bot racer that drives with physics (they do within 150 m of the player).</summary>
	static VehiclePhysics NearestBot(GameHarness game)
	{
		VehicleProxy bot = null;
		game.WaitFor(() => (bot = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Where(p => p.proxyName == "BotRacer" && p.Mode == VehicleProxy.ProxyMode.Physics)
			.OrderBy(p => p.Distance).FirstOrDefault()) != null, 20f, "a bot near the player");
		return bot.VehiclePhysics;
	}

	/// <summary>Puts the player's car behind the car (and to its side), closing in at the given speed.</summary>
	static void DriveUpBehind(VehiclePhysics car, float behind, float side, float closingSpeed)
	{
		PlayerCar.SetPosition(car.transform.position - car.transform.forward * behind + car.transform.right * side);
		PlayerCar.SetForward(car.transform.forward);
		PlayerCar.Rigidbody.velocity = car.Rigidbody.velocity + car.transform.forward * closingSpeed;
	}

	static void PressKey(GameHarness game, KeyCode key)
	{
		Input.SetKey(key, true);
		game.Frames(1);
		Input.SetKey(key, false);
	}

	static CameraSetupInstance ActiveCamera
	{
		get { return UnityEngine.Object.FindObjectOfType<CameraFollow>().GetActiveTransition().setup; }
	}

	/// <summary>How far the player's car is across the road from its centre line.</summary>
	static float Across
	{
		get
		{
			var position = new TrackPosition();
			Track.Instance.WorldToTrackPosition(ref position, PlayerCar.transform.position);
			return position.offset;
		}
	}

	/// <summary>The way the player's car faces, in degrees clockwise from the world's forward.</summary>
	static float Heading
	{
		get { return Mathf.Atan2(PlayerCar.transform.forward.x, PlayerCar.transform.forward.z) * Mathf.Rad2Deg; }
	}

	[Fact]
	public void Race_SteerBoostFireAndUpgrade_WithKeysAndTouches_MovesTheCarAndChangesTheHud()
	{
		using (GameHarness game = Racing())
		{
			Assert.Equal("$100", game.Label("UpgradeBoostButton/Cost"));
			Assert.Equal("$100", game.Label("UpgradeMissilesButton/Cost"));
			// The launcher loads over the first two seconds of the race.
			Assert.Equal("0.0", game.Label("HUDScreen/MissilesBar/Missiles"));

			// Boost is collected while driving, and W spends it.
			game.Wait(1f);
			Assert.True(Transient.GetFloat("PLAYER_BOOST_AMOUNT") > 0f);
			PressKey(game, KeyCode.W);
			Assert.True(PlayerCar.BoostActive);
			game.WaitFor(() => !PlayerCar.BoostActive, 1f, "the boost to run out");
			Assert.Equal("0.0", game.Label("HUDScreen/BoostBar/Boost"));
			// The upgrade fills the bar, for its cash, and holds ten times as much.
			game.Click("UpgradeBoostButton");
			Assert.Equal(1900, Player.Cash);
			Assert.Equal("1.0", game.Label("HUDScreen/BoostBar/Boost"));
			PressKey(game, KeyCode.W);
			game.Wait(1f);
			Assert.Equal("0.9", game.Label("HUDScreen/BoostBar/Boost"));

			// A held steering key turns the car across the lanes, and the other key turns it back.
			float across = Across;
			float heading = Heading;
			Input.SetKey(KeyCode.D, true);
			game.Wait(0.5f);
			Input.SetKey(KeyCode.D, false);
			Assert.True(Across > across + 1f, "right " + across + " -> " + Across);
			Assert.True(Heading > heading + 10f, "right " + heading + " -> " + Heading);
			heading = Heading;
			Input.SetKey(KeyCode.A, true);
			game.Wait(0.5f);
			Input.SetKey(KeyCode.A, false);
			Assert.True(Heading < heading - 10f, "left " + heading + " -> " + Heading);
			// On a phone the left half of the screen is the left key.
			heading = Heading;
			Input.SetMouse(new Vector3(200f, 500f, 0f), true);
			game.Wait(0.5f);
			Input.SetMouse(new Vector3(200f, 500f, 0f), false);
			game.Frames(1);
			Assert.True(Heading < heading - 10f, "touch left " + heading + " -> " + Heading);

			// S fires the missiles; the launcher is ready again two seconds later.
			Assert.Equal("1.0", game.Label("HUDScreen/MissilesBar/Missiles"));
			PressKey(game, KeyCode.S);
			Assert.Equal("0.0", game.Label("HUDScreen/MissilesBar/Missiles"));
			game.Wait(1f);
			Assert.Equal("0.5", game.Label("HUDScreen/MissilesBar/Missiles"));
			game.Wait(1f);
			Assert.Equal("1.0", game.Label("HUDScreen/MissilesBar/Missiles"));

			// The same on a phone: a swipe down fires.
			Input.SetMouse(new Vector3(960f, 700f, 0f), true);
			game.Frames(1);
			Input.SetMouse(new Vector3(960f, 300f, 0f), true);
			game.Frames(1);
			Input.SetMouse(new Vector3(960f, 300f, 0f), false);
			game.Frames(1);
			Assert.Equal("0.0", game.Label("HUDScreen/MissilesBar/Missiles"));

			// Traffic drives the road in its lanes.
			VehicleProxy npc = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().FirstOrDefault(p => p.proxyName == "NPC");
			Assert.NotNull(npc);
			float distance = npc.Distance;
			game.Wait(0.5f);
			Assert.NotEqual(0, npc.Lane);
			Assert.True(npc.Lane < 0 ? npc.Distance < distance : npc.Distance > distance);

			// A swipe to the left on the right half is a left swipe, and its fast move lets go of the steering.
			GestureSwipe swipe = UnityEngine.Object.FindObjectOfType<GestureSwipe>();
			var swipes = new List<string>();
			swipe.sigSwipeLeft.AddListener(() => swipes.Add("left"));
			swipe.sigSwipeRight.AddListener(() => swipes.Add("right"));
			var steering = new List<bool>();
			InputManager.Instance.sigDigitalRight += (pressed, position) => steering.Add(pressed);
			Input.SetMouse(new Vector3(1500f, 500f, 0f), true);
			game.Frames(1);
			Input.SetMouse(new Vector3(1100f, 500f, 0f), true);
			game.Frames(1);
			Assert.Equal(new[] { true, false }, steering);
			Assert.Equal(new[] { "left" }, swipes);
			Input.SetMouse(new Vector3(1100f, 500f, 0f), false);
			game.Frames(1);
		}
	}

	[Fact]
	public void Upgrades_CostTheirCashAndFillTheirBars_AndWithoutTheCashDoNothing()
	{
		using (GameHarness game = Racing())
		{
			game.Wait(2f);
			PressKey(game, KeyCode.S);
			Assert.Equal("0.0", game.Label("HUDScreen/MissilesBar/Missiles"));

			game.Click("UpgradeMissilesButton");

			Assert.Equal(1900, Player.Cash);
			Assert.Equal("1.0", game.Label("HUDScreen/MissilesBar/Missiles"));
			Assert.Equal(5, Player.VehicleInfo.MissileLevel);
			Assert.Equal(6, Player.GetComponent<MissileLauncher>().missileCount);
			// At the maximum level the upgrade is gone: no second tap can charge for it.
			Assert.DoesNotContain("UpgradeMissilesButton", game.ButtonNames());
			Assert.Null(game.Label("HUDScreen/UpgradeMissilesCost"));

			// Too dear: the player sees the cost, with no button to tap.
			Assert.True(Player.SpendCash(1850));
			game.Frames(1);
			Assert.DoesNotContain("UpgradeBoostButton", game.ButtonNames());
			Assert.Equal("$100", game.Label("HUDScreen/UpgradeBoostCost"));
			Assert.Equal(50, Player.Cash);
			Assert.Equal(1f, StatsManager.ValueForStat("SESSION.STAT_MISSILE_UPGRADES"));
			Assert.Equal(0f, StatsManager.ValueForStat("SESSION.STAT_BOOST_UPGRADES"));
		}
	}

	/// <summary>
	/// The nearest bot drops back to the player's car, and the player's car, boosting, rams it from
	/// behind (again when it gets away) until it is wrecked.
	/// </summary>
	internal static VehiclePhysics RamABot(GameHarness game, out string log)
	{
		game.Click("UpgradeBoostButton");
		PressKey(game, KeyCode.W);
		VehiclePhysics bot = NearestBot(game);
		bot.SetPosition(PlayerCar.transform.position + PlayerCar.transform.forward * 10f);
		bot.SetForward(PlayerCar.transform.forward);
		bot.Rigidbody.velocity = PlayerCar.Rigidbody.velocity;
		log = GameHarness.CaptureLog(() =>
		{
			for (float t = 0f; !bot.IsDamaged; t += 0.1f)
			{
				Assert.True(t < 8f, "Still ramming on " + game.ScreenName);
				if ((bot.transform.position - PlayerCar.transform.position).magnitude > 4.5f)
				{
					DriveUpBehind(bot, 6f, 0f, 20f);
				}
				game.Wait(0.1f);
			}
		});
		return bot;
	}

	static VehicleInfo Info(VehiclePhysics car)
	{
		return VehicleManager.Instance.GetVehicleInfo(car.SetupInstance.Setup.id);
	}

	[Fact]
	public void Takedown_WithTakedownCameras_ShowsTheWreckInSlowMotion_ThenRestoresTimeAndCamera()
	{
		using (GameHarness game = Racing())
		{
			GameManager manager = GameManager.Instance;
			VehiclePhysics bot = RamABot(game, out string log);

			Assert.Contains("OnTakedownBegin", log);
			Assert.Equal(1, Info(bot).Takedowns);
			Assert.Equal(1, Info(bot).TakedownsThisRace);
			Assert.Same(manager.crashCamera, ActiveCamera);
			Assert.Same(bot.transform, manager.crashCamera.target);
			Assert.True(Player.GetComponent<VehicleDamage>().IsInvincible);
			game.WaitFor(() => Time.timeScale == manager.takedownTimeScale, 2f, "the slow motion");
			Assert.Equal("1 takedowns", game.Label("TakedownScreen/Takedowns"));

			log = GameHarness.CaptureLog(() => game.WaitFor(() => Time.timeScale == 1f, 8f, "full speed"));

			Assert.Contains("OnTakedownEnd", log);
			Assert.Contains("OnTakedownHideComplete", log);
			// Back behind the player's car (boosting still).
			Assert.Same(manager.boostCamera, ActiveCamera);
			Assert.Null(manager.crashCamera.target);
			Assert.Null(game.Label("TakedownScreen/Takedowns"));
		}
	}

	[Fact]
	public void Takedown_WithoutTakedownCameras_IsCountedAtFullSpeed_BehindThePlayersCar()
	{
		using (GameHarness game = Racing(start =>
		{
			start.Click("OptionsButton");
			start.Click("TakedownCamerasButton");
			start.Click("BackButton");
		}))
		{
			GameManager manager = GameManager.Instance;
			VehiclePhysics bot = RamABot(game, out string log);

			Assert.Contains("OnTakedownBegin" + Environment.NewLine + "OnTakedownEnd", log);
			Assert.Equal(1, Info(bot).Takedowns);
			for (int i = 0; i < 30; i++)
			{
				Assert.Equal(1f, Time.timeScale);
				Assert.Same(manager.boostCamera, ActiveCamera);
				game.Frames(2);
			}
		}
	}

	[Fact]
	public void Crash_ShowsThePlayerCrashCamera_ThenRespawnsThePlayerOnTheRoad()
	{
		using (GameHarness game = Racing())
		{
			GameManager manager = GameManager.Instance;
			// Straight down the middle lane, so the wreck comes down on the road.
			Player.Teleport(manager.PlayerProxy.Distance, 2);
			game.Frames(1);

			string log = GameHarness.CaptureLog(() =>
			{
				PlayerCar.VehicleDamage.TakeDamage(1000f);
				game.Frames(1);
			});

			Assert.Contains("PLAYER CRASHED", log);
			Assert.True(PlayerCar.IsDamaged);
			Assert.Same(manager.playerCrashCamera, ActiveCamera);
			Assert.Null(game.Label("HUDScreen/BoostBar/Boost"));
			float distance = manager.PlayerProxy.Distance;

			game.WaitFor(() => !PlayerCar.IsDamaged, 4f, "the respawn");

			Assert.Equal(PlayerCar.VehicleDamage.maxHealth, PlayerCar.VehicleDamage.Health);
			Assert.Same(manager.gameCamera, ActiveCamera);
			Assert.InRange(Across, -8.5f, 12.5f);
			Assert.True(Physics.Raycast(PlayerCar.transform.position + Vector3.up, Vector3.down, out RaycastHit ground, 3f, 1 << LayerMask.NameToLayer("Ground")));
			game.Wait(1f);
			Assert.True(manager.PlayerProxy.Distance > distance, "drives on from " + distance + " at " + manager.PlayerProxy.Distance);
		}
	}

	/// <summary>Which of these texts a label shows, frame by frame, within the time.</summary>
	static List<string> Seen(GameHarness game, float seconds, params string[] texts)
	{
		var seen = new List<string>();
		for (float t = 0f; t < seconds && seen.Count < texts.Length; t += GameHarness.FrameTime)
		{
			game.Frames(1);
			seen.AddRange(texts.Where(text => !seen.Contains(text) && Showing(game, text)));
		}
		return seen;
	}

	static bool Showing(GameHarness game, string text)
	{
		return game.Labels().ContainsValue(text);
	}

	[Fact]
	public void NearMissAndDrift_BuildACombo_WithItsAlerts_AndTheBonusIsPaidAtTheRaceEnd()
	{
		using (GameHarness game = Racing())
		{
			VehiclePhysics bot = NearestBot(game);

			// Past a bot close by its side (the side nearer the middle of the road), steering away from
			// it, without touching it.
			bool left = bot.GetComponentInChildren<VehicleProxy>().TrackPosition.offset > 4.5f;
			DriveUpBehind(bot, 4.5f, left ? -2.8f : 2.8f, 12f);
			KeyCode away = left ? KeyCode.A : KeyCode.D;
			Input.SetKey(away, true);
			List<string> seen = Seen(game, 0.2f, "Near miss!", "Overtake!");
			Input.SetKey(away, false);
			seen.AddRange(Seen(game, 2f, "Near miss!", "Overtake!").Where(text => !seen.Contains(text)));

			Assert.Equal(new[] { "Near miss!", "Overtake!" }, seen.OrderBy(text => text));
			Assert.Equal(bot.VehicleDamage.maxHealth, bot.VehicleDamage.Health);
			// 50 for the first, and 50 twice over for the second.
			Assert.Equal(150, Transient.GetInt("CASH_BONUS"));
			Assert.Equal(2, Transient.GetInt("COMBO_MULTIPLIER"));
			Assert.True(Showing(game, "RUNNING TOTAL"));

			// A double tap drifts: the third item of the combo, at three times its points.
			Input.SetKey(KeyCode.D, true);
			game.Frames(1);
			Input.SetKey(KeyCode.D, false);
			game.Frames(1);
			Input.SetKey(KeyCode.D, true);
			game.Frames(1);
			Assert.True(PlayerCar.IsDrifting);
			Assert.True(Showing(game, "Drift!"));
			Assert.True(Showing(game, "$75"));
			Assert.Equal(3, Transient.GetInt("COMBO_MULTIPLIER"));
			Assert.Equal(225, Transient.GetInt("CASH_BONUS"));
			game.Wait(0.3f);
			Input.SetKey(KeyCode.D, false);

			game.WaitFor(() => GameManager.Instance.Session == SessionType.None, 20f, "the finish");

			int bonus = Transient.GetInt("CASH_BONUS");
			Assert.True(bonus >= 225);
			Assert.Equal(2000 + bonus, Player.Cash);
			Assert.Equal(bonus, StatsManager.ValueForStat("SESSION.STAT_CASH_REWARD"));
		}
	}

	[Fact]
	public void Drifts_EachStartANewComboOnceTheLastTimedOut_AndOneEndedByACrashCountsItsStyle()
	{
		using (GameHarness game = Racing())
		{
			void Drift()
			{
				PressKey(game, KeyCode.D);
				game.Frames(1);
				Input.SetKey(KeyCode.D, true);
				game.Frames(1);
				Assert.True(PlayerCar.IsDrifting);
			}

			// A drift alone is a combo of one item at one times its points.
			Drift();
			game.Wait(0.3f);
			Input.SetKey(KeyCode.D, false);
			Assert.Equal(25, Transient.GetInt("CASH_BONUS"));
			game.Wait(2f);

			// That combo has timed out, so the next drift starts a new one, again at one times.
			Drift();
			Assert.Equal(1, Transient.GetInt("COMBO_MULTIPLIER"));
			Assert.Equal(50, Transient.GetInt("CASH_BONUS"));

			// A crash ends the drift and the combo; the drift's style counts all the same.
			PlayerCar.VehicleDamage.TakeDamage(1000f);
			Input.SetKey(KeyCode.D, false);
			Assert.Equal(50f, StatsManager.ValueForStat("LIFETIME.STAT_STYLE_TOTAL"));
		}
	}

	[Fact]
	public void DoubleTap_AlongTheKerb_DriftsUntilTheCarLinesUp_AndTheRaceFinishes()
	{
		using (GameHarness game = Racing())
		{
			// Left alone the car drifts over to the left kerb; the double tap comes along it.
			game.WaitFor(() => Across < -11.5f, 10f, "the car at the kerb");
			PressKey(game, KeyCode.A);
			game.Frames(1);
			Input.SetKey(KeyCode.A, true);
			game.Frames(1);
			Assert.True(PlayerCar.IsDrifting);
			game.Wait(0.3f);
			Input.SetKey(KeyCode.A, false);

			game.WaitFor(() => !PlayerCar.IsDrifting, 5f, "the drift to end");
			game.WaitFor(() => GameManager.Instance.Session == SessionType.None, 20f, "the finish");
		}
	}

	[Fact]
	public void Stuck_OnItsRoof_TheCarComesToRest_AndIsPutBackOnTheRoad()
	{
		using (GameHarness game = Racing())
		{
			int respawns = 0;
			GameManager.Instance.sigPlayerRespawned += () => respawns++;
			PlayerCar.transform.rotation = Quaternion.AngleAxis(180f, PlayerCar.transform.forward) * PlayerCar.transform.rotation;
			// Invincible, as after a revive or a takedown, so landing on its roof does not wreck it; just
			// above the road, still rolling a little.
			Player.SetIsInvincible(true);
			PlayerCar.SetPosition(PlayerCar.transform.position + Vector3.up * 1.25f);
			PlayerCar.Rigidbody.velocity = Vector3.zero;
			PlayerCar.Rigidbody.angularVelocity = PlayerCar.transform.forward * 0.5f;

			game.WaitFor(() => respawns > 0, 5f, "the stuck check");
			Assert.True(PlayerCar.transform.up.y > 0.9f);
		}
	}

	[Fact]
	public void Wreck_ThrownAtTheBarrier_LandsBackOnTheRoad()
	{
		using (GameHarness game = Racing())
		{
			VehicleProxy proxy = GameManager.Instance.PlayerProxy;
			PlayerCar.VehicleDamage.TakeDamage(1000f);
			// The explosion's strongest throw, at top speed almost straight at the (left, mirrored) barrier.
			PlayerCar.Rigidbody.velocity = PlayerCar.transform.forward * 20f - PlayerCar.transform.right * 35f + Vector3.up * 14f;

			game.WaitFor(() => !PlayerCar.IsDamaged, 6f, "the respawn");
			float halfWidth = Track.Instance.GetSectionInstanceForDistance(proxy.Distance).Section.paths.maxRoadWidth * 0.5f;
			Assert.InRange(proxy.TrackPosition.offset, -halfWidth, halfWidth);
		}
	}

	[Fact]
	public void Respawn_AfterTheWreckIsDestroyed_BringsBackTheBoostAndMissileBars()
	{
		using (GameHarness game = Racing())
		{
			PlayerCar.VehicleDamage.TakeDamage(1000f);
			game.Frames(1);
			Assert.Null(game.Label("HUDScreen/BoostBar/Boost"));

			game.WaitFor(() => !PlayerCar.IsDamaged, 4f, "the respawn");
			game.Wait(0.5f);

			Assert.NotNull(game.Label("HUDScreen/BoostBar/Boost"));
			Assert.NotNull(game.Label("HUDScreen/MissilesBar/Missiles"));
		}
	}

	[Fact]
	public void SteeringIntoTheFence_RunsTheCarAlongIt_OnTheRoad()
	{
		using (GameHarness game = Racing())
		{
			int respawns = 0;
			GameManager.Instance.sigPlayerRespawned += () => respawns++;
			VehicleProxy proxy = GameManager.Instance.PlayerProxy;
			float distance = proxy.Distance;

			Input.SetKey(KeyCode.D, true);
			game.Wait(2.5f);
			Input.SetKey(KeyCode.D, false);

			float halfWidth = Track.Instance.GetSectionInstanceForDistance(proxy.Distance).Section.paths.maxRoadWidth * 0.5f;
			Assert.InRange(proxy.TrackPosition.offset, halfWidth - 3f, halfWidth);
			Assert.True(PlayerCar.transform.position.y > -2f);
			Assert.True(proxy.Distance > distance + 25f);
			Assert.Equal(0, respawns);
		}
	}
}
