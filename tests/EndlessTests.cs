using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EndlessTests
{
	static string NewFolder(string prefs = "")
	{
		string folder = Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "playerprefs.txt"), "TUTORIAL_COMPLETED\ti\t1\n" + prefs);
		return folder;
	}

	/// <summary>A player who has finished the tutorial, on the start screen.</summary>
	static GameHarness ReturningPlayer(string folder)
	{
		var game = new GameHarness(folder);
		game.Wait(1f);
		return game;
	}

	static Player Player
	{
		get { return GameManager.Instance.player; }
	}

	static ReviveScreen Revive
	{
		get { return (ReviveScreen)typeof(EndlessManager).GetField("_reviveScreen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(EndlessManager.Instance); }
	}

	/// <summary>Runs frames until the condition holds, failing after the given game time.</summary>
	static void WaitFor(GameHarness game, Func<bool> condition, float seconds, string what)
	{
		for (float t = 0f; !condition(); t += 0.1f)
		{
			Assert.True(t < seconds, "Still waiting for " + what + " on " + game.ScreenName);
			game.Wait(0.1f);
		}
	}

	static void WaitForScreen(GameHarness game, float seconds, string screen)
	{
		WaitFor(game, () => game.ScreenName == screen, seconds, screen);
	}

	/// <summary>Wrecks the car as a crash into a wall would.</summary>
	static void Crash(VehiclePhysics car, VehiclePhysics by = null)
	{
		car.VehicleDamage.TakeDamage(1000f, by);
	}

	/// <summary>Starts endless from the start screen and crashes out of lives during its intro.</summary>
	static void CrashOutInIntro(GameHarness game)
	{
		game.Click("EndlessButton");
		WaitForScreen(game, 3f, "EndlessIntroScreen");
		Crash(GameManager.Instance.PlayerPhysics);
		WaitForScreen(game, 4f, "ReviveScreen");
	}

	static bool Flashed(GameHarness game, string text)
	{
		return game.Labels().Any(l => l.Key.StartsWith("UI/ScoreAlerts/") && l.Value == text);
	}

	[Fact]
	public void Endless_IntroThenHud_RoadAndRacersAhead_ReviveForAnAd_ThenFinishWithBestsThatPersist()
	{
		string folder = NewFolder();
		using (GameHarness game = ReturningPlayer(folder))
		{
			game.Click("EndlessButton");
			WaitForScreen(game, 3f, "EndlessIntroScreen");
			Assert.Equal("Endless", game.Label("EndlessIntroScreen/Title"));
			WaitForScreen(game, 12f, "HUDScreen");

			Track track = Track.Instance;
			float firstSection = track.ArchivedTrackDistance;
			float roadEnd = track.ArchivedTrackDistance + track.SectionInstances.Sum(s => s.Distance);
			VehicleProxy racer = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Single(p => p.proxyName == "EndlessRacer");
			Assert.True(racer.Distance > Player.Distance + 50f);

			// A racer spawned just ahead is passed.
			EndlessManager.Instance.SpawnBotRacer(Player.Distance + 10f);
			WaitFor(game, () => Flashed(game, "Overtake!"), 3f, "the overtake label");

			Crash(GameManager.Instance.PlayerPhysics);
			WaitForScreen(game, 4f, "ReviveScreen");
			game.Wait(0.5f);
			Assert.Equal(0f, Time.timeScale);
			game.Click("WatchAdButton");
			WaitForScreen(game, 1f, "HUDScreen");
			game.Wait(0.5f);
			Assert.Equal(1, Player.lives);
			Assert.False(GameManager.Instance.PlayerPhysics.IsDamaged);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(track.ArchivedTrackDistance > firstSection, "sections behind are removed");
			Assert.True(track.ArchivedTrackDistance + track.SectionInstances.Sum(s => s.Distance) > roadEnd, "sections ahead are built");

			// The first racer, still ahead, is taken down.
			Assert.True(racer.Distance > Player.Distance);
			Crash(racer.VehiclePhysics, GameManager.Instance.PlayerPhysics);
			WaitFor(game, () => Flashed(game, "Takedown!"), 3f, "the takedown label");
			float t0 = Time.time;
			WaitFor(game, () => !GameManager.Instance.PlayerPhysics.VehicleDamage.IsInvincible, 8f, "the takedown's invincibility to end");
			Console.WriteLine("INVINCIBLE FOR " + (Time.time - t0));

			Crash(GameManager.Instance.PlayerPhysics);
			WaitFor(game, () => game.ScreenName != "HUDScreen", 4f, "the end of the run");
			Assert.Equal("EndlessFinishScreen", game.ScreenName);
			string time = game.Label("EndlessFinishScreen/Time");
			Assert.Equal("2", game.Label("EndlessFinishScreen/Score"));
			Assert.Equal("2", game.Label("EndlessFinishScreen/BestScore"));
			Assert.Equal(time, game.Label("EndlessFinishScreen/BestTime"));
			Assert.Equal("New best score!", game.Label("EndlessFinishScreen/NewBestScore"));
			Assert.Equal("New best time!", game.Label("EndlessFinishScreen/NewBestTime"));
		}
		using (GameHarness game = ReturningPlayer(folder))
		{
			game.Click("StatsButton");
			Assert.Equal(2f, StatsManager.ValueForStat("LIFETIME.STAT_LB_CITY_ENDLESS_SCORE"));
			Console.WriteLine(string.Join("\n", game.Labels().Select(l => l.Key + ": " + l.Value)));
		}
	}
}
