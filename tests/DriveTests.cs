using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DriveTests
{
	/// <summary>A player who has finished the tutorial, racing the first race, past the start line.</summary>
	static GameHarness Racing(Action onStartScreen = null)
	{
		string folder = Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "playerprefs.txt"), "TUTORIAL_COMPLETED\ti\t1\n");
		var game = new GameHarness(folder);
		game.Wait(2f);
		if (onStartScreen != null)
		{
			onStartScreen();
		}
		game.Click("PlayButton");
		game.Wait(0.5f);
		game.Click("StartRaceButton");
		WaitFor(game, () => game.ScreenName == "HUDScreen", 15f, "the HUD");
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

	static void WaitFor(GameHarness game, Func<bool> condition, float seconds, string what)
	{
		for (float t = 0f; !condition(); t += 0.1f)
		{
			Assert.True(t < seconds, "Still waiting for " + what + " on " + game.ScreenName);
			game.Wait(0.1f);
		}
	}

	static string CaptureLog(Action action)
	{
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>The nearest bot racer that drives with physics (they do within 150 m of the player).</summary>
	static VehiclePhysics NearestBot(GameHarness game)
	{
		VehicleProxy bot = null;
		WaitFor(game, () => (bot = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Where(p => p.proxyName == "BotRacer" && p.Mode == VehicleProxy.ProxyMode.Physics)
			.OrderBy(p => p.Distance).FirstOrDefault()) != null, 20f, "a bot near the player");
		return bot.VehiclePhysics;
	}

	/// <summary>Puts the player's car behind the car (and to its side), closing in at the given speed.</summary>
	static void DriveUpBehind(VehiclePhysics car, float side, float closingSpeed)
	{
		PlayerCar.SetPosition(car.transform.position - car.transform.forward * 7f + car.transform.right * side);
		PlayerCar.SetForward(car.transform.forward);
		PlayerCar.Rigidbody.velocity = car.Rigidbody.velocity + car.transform.forward * closingSpeed;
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

			// A held steering key turns the car across the lanes, and the other key turns it back.
			float across = Across;
			float heading = Heading;
			Input.SetKey(KeyCode.A, true);
			for (int i = 0; i < 10; i++) { game.Wait(0.1f); Console.WriteLine("H " + Heading + " across " + Across + " vel " + PlayerCar.Rigidbody.velocity + " fwd " + PlayerCar.transform.forward + " mode " + PlayerCar.SteeringMode); }
			Input.SetKey(KeyCode.A, false);
			Assert.True(Across < across - 1f, "left " + across + " -> " + Across);
			Assert.True(Heading < heading - 10f, "left " + heading + " -> " + Heading);
			heading = Heading;
			Input.SetKey(KeyCode.D, true);
			game.Wait(0.5f);
			Input.SetKey(KeyCode.D, false);
			Assert.True(Heading > heading + 10f, "right " + heading + " -> " + Heading);
			// On a phone the left half of the screen is the left key.
			heading = Heading;
			Input.SetMouse(new Vector3(200f, 500f, 0f), true);
			game.Wait(0.5f);
			Input.SetMouse(new Vector3(200f, 500f, 0f), false);
			game.Frames(1);
			Assert.True(Heading < heading - 10f, "touch left " + heading + " -> " + Heading);

			// The upgrade fills the boost bar for its cash; W spends it; it refills while driving.
			game.Click("UpgradeBoostButton");
			Assert.Equal(1900, Player.Cash);
			Assert.Equal("1.0", game.Label("HUDScreen/BoostBar/Boost"));
			Input.SetKey(KeyCode.W, true);
			game.Frames(1);
			Input.SetKey(KeyCode.W, false);
			Assert.True(PlayerCar.BoostActive);
			game.Wait(2f);
			Assert.Equal("0.8", game.Label("HUDScreen/BoostBar/Boost"));

			// S fires the missiles; the launcher is ready again two seconds later.
			Assert.Equal("1.0", game.Label("HUDScreen/MissilesBar/Missiles"));
			Input.SetKey(KeyCode.S, true);
			game.Frames(1);
			Input.SetKey(KeyCode.S, false);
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
		}
	}

	[Fact]
	public void Upgrades_CostTheirCashAndFillTheirBars_AndWithoutTheCashDoNothing()
	{
		using (GameHarness game = Racing())
		{
			game.Wait(2f);
			Input.SetKey(KeyCode.S, true);
			game.Frames(1);
			Input.SetKey(KeyCode.S, false);
			Assert.Equal("0.0", game.Label("HUDScreen/MissilesBar/Missiles"));

			game.Click("UpgradeMissilesButton");

			Assert.Equal(1900, Player.Cash);
			Assert.Equal("1.0", game.Label("HUDScreen/MissilesBar/Missiles"));
			Assert.Equal(5, Player.VehicleInfo.MissileLevel);
			Assert.Equal(6, Player.GetComponent<MissileLauncher>().missileCount);

			Assert.True(Player.SpendCash(1850));
			Assert.True(Transient.GetBool("UPGRADE_BOOST_UNAFFORDABLE"));
			string boost = game.Label("HUDScreen/BoostBar/Boost");

			game.Click("UpgradeBoostButton");

			Assert.Equal(50, Player.Cash);
			Assert.Equal(0, Player.VehicleInfo.BoostLevel);
			Assert.Equal(boost, game.Label("HUDScreen/BoostBar/Boost"));
			Assert.Equal(1f, StatsManager.ValueForStat("SESSION.STAT_MISSILE_UPGRADES"));
			Assert.Equal(0f, StatsManager.ValueForStat("SESSION.STAT_BOOST_UPGRADES"));
		}
	}
}
