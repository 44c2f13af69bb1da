/*
 * Drives endless mode through GameHarness as a player would: it starts from the start screen,
 * passes and wrecks bot racers, crashes out, revives or gives up, and reads the finish and stats
 * screens. The static helpers read the singletons each harness builds (GameManager,
 * EndlessManager, Track), so they only work inside a harness's using block. Crashes are forced by
 * dealing damage rather than by driving. Two tests start a second harness on the first one's
 * DataFolder, to check that the bests were written to disk.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EndlessTests
{
	static Player Player
	{
		get { return GameManager.Instance.player; }
	}

	static ReviveScreen Revive
	{
		// Reads the private _reviveScreen field by reflection, so renaming that field breaks this
		// helper only at run time.
		get { return (ReviveScreen)typeof(EndlessManager).GetField("_reviveScreen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(EndlessManager.Instance); }
	}

	/// <summary>Wrecks the car as a crash into a wall would.</summary>
	static void Crash(VehiclePhysics car, VehiclePhysics by = null)
	{
		// Passing the player's car as the cause credits it with the wreck, which the takedown
		// checks rely on.
		car.VehicleDamage.TakeDamage(1000f, by);
	}

	/// <summary>Wrecks the player's car once a takedown's invincibility has worn off.</summary>
	static void CrashPlayer(GameHarness game)
	{
		VehiclePhysics car = GameManager.Instance.PlayerPhysics;
		// A hit while invincible would not wreck the car, so this waits up to 6 s of game time
		// until the damage can land.
		game.WaitFor(() => !car.VehicleDamage.IsInvincible, 6f, "the player to be vulnerable");
		Crash(car);
	}

	/// <summary>Starts endless from the start screen and crashes out of lives during its intro.</summary>
	static void CrashOutInIntro(GameHarness game)
	{
		game.Click("EndlessButton");
		game.WaitForScreen(3f, "EndlessIntroScreen");
		CrashPlayer(game);
		game.WaitForScreen(4f, "ReviveScreen");
	}

	/// <summary>The value on the stats screen's row with this title.</summary>
	static string StatRow(string title)
	{
		// Single throws unless exactly one active label matches, so a title shown twice fails
		// here. The value label is found among the title's siblings under the same parent.
		TypogenicText label = UnityEngine.Object.FindObjectsOfType<TypogenicText>().Single(l => l.isActiveAndEnabled && l.name == "Title" && l.Text == title);
		return label.transform.parent.GetComponentsInChildren<TypogenicText>().Single(l => l.name == "Value").Text;
	}

	static bool Flashed(GameHarness game, string text)
	{
		// Matches any active label under UI/ScoreAlerts by its exact text, e.g. "Overtake!" or
		// "Takedown!".
		return game.Labels().Any(l => l.Key.StartsWith("UI/ScoreAlerts/") && l.Value == text);
	}

	[Fact]
	public void Endless_IntroThenHud_RoadAndRacersAhead_ReviveForAnAd_ThenFinishWithBestsThatPersist()
	{
		string folder, score, time;
		// The score and time are kept outside the first harness so the second one, on the same
		// folder, can compare them with the saved stats.
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			folder = game.DataFolder;
			game.Click("EndlessButton");
			game.WaitForScreen(3f, "EndlessIntroScreen");
			Assert.Equal("Endless", game.Label("EndlessIntroScreen/Title"));
			game.WaitForScreen(12f, "HUDScreen");

			Track track = Track.Instance;
			// ArchivedTrackDistance grows as sections behind are removed. Adding the lengths of
			// the built sections gives where the road ends, which is compared later to prove that
			// sections ahead were built.
			float firstSection = track.ArchivedTrackDistance;
			float roadEnd = track.ArchivedTrackDistance + track.SectionInstances.Sum(s => s.Distance);
			VehicleProxy racer = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Single(p => p.proxyName == "EndlessRacer");
			Assert.True(racer.Distance > Player.Distance + 50f, "a racer ahead");

			// A racer spawned just ahead is passed.
			EndlessManager.Instance.SpawnBotRacer(Player.Distance + 10f);
			game.WaitFor(() => Flashed(game, "Overtake!"), 3f, "the overtake label");

			CrashPlayer(game);
			game.WaitForScreen(4f, "ReviveScreen");
			game.Wait(0.5f);
			// The revive screen stops game time while it waits for a choice.
			Assert.Equal(0f, Time.timeScale);
			game.Click("WatchAdButton");
			game.WaitForScreen(1f, "HUDScreen");
			game.Wait(1f);
			// Sampled a second after the revive, so the car is already moving; 5 m in the next 0.5
			// s means faster than 10 m/s.
			float revivedAt = Player.Distance;
			game.Wait(0.5f);
			Assert.True(Player.Distance > revivedAt + 5f, "back on the road");
			Assert.Equal(1, Player.lives);
			Assert.False(GameManager.Instance.PlayerPhysics.IsDamaged);
			Assert.Equal(1f, Time.timeScale);

			game.WaitFor(() => track.ArchivedTrackDistance > firstSection, 5f, "the sections behind to be removed");
			Assert.True(track.ArchivedTrackDistance + track.SectionInstances.Sum(s => s.Distance) > roadEnd, "sections ahead are built");

			// Crashing out again, the player takes a racer down with them; there is one revive a run.
			CrashPlayer(game);
			// The player is already wrecked here, yet the racer's wreck is credited to the
			// player's car. With the one revive spent, the run then ends without a revive screen.
			VehicleProxy victim = EndlessManager.Instance.SpawnBotRacer(Player.Distance + 30f);
			game.Wait(0.1f);
			Crash(victim.VehiclePhysics, GameManager.Instance.PlayerPhysics);
			game.WaitFor(() => Flashed(game, "Takedown!"), 3f, "the takedown label");
			game.WaitFor(() => game.ScreenName != "HUDScreen", 8f, "the end of the run");
			Assert.Equal("EndlessFinishScreen", game.ScreenName);
			// The overtake and the takedown score, and maybe more the car did on its own.
			score = game.Label("EndlessFinishScreen/Score");
			time = game.Label("EndlessFinishScreen/Time");
			Assert.True(int.Parse(score) >= 2, score);
			Assert.NotEqual("00:00.00", time);
			// A fresh folder holds no bests, so this run's score and time become the bests and
			// both "New best" labels show.
			Assert.Equal(score, game.Label("EndlessFinishScreen/BestScore"));
			Assert.Equal(time, game.Label("EndlessFinishScreen/BestTime"));
			Assert.Equal("New best score!", game.Label("EndlessFinishScreen/NewBestScore"));
			Assert.Equal("New best time!", game.Label("EndlessFinishScreen/NewBestTime"));
		}
		using (GameHarness game = GameHarness.ReturningPlayer(folder))
		{
			game.Click("StatsButton");
			// Read after the restart, so these values come from the saved prefs, not from the
			// first run's memory.
			Assert.Equal(score, StatRow("Lb City Endless Score"));
			Assert.Equal(time, StatRow("Lb City Endless Time"));
		}
	}

	[Fact]
	public void Start_FromTheStartScreen_EverySectionOnTheTrackHasItsPaths()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			// The out-of-bounds check reads the paths of whichever section a car is in, from its first frame.
			Track track = Track.Instance;
			int withoutPaths = 0;
			// Runs at every path change and counts the sections whose paths are still null; a
			// single one fails the test.
			track.sigTrackPathChanged += () => withoutPaths += track.SectionInstances.Count(s => s.Section.paths == null);
			game.Click("EndlessButton");
			game.Wait(1f);
			Assert.True(track.SectionInstances.Count > 0, "a road");
			Assert.Equal(0, withoutPaths);
		}
	}

	[Fact]
	public void Revive_IsRefusedOnceItsCountdownHasRunOut_WhichFinishesTheRun()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			CrashOutInIntro(game);

			game.WaitForScreen(4f, "EndlessFinishScreen");
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			game.Wait(0.5f);
			Assert.Equal(1f, Time.timeScale);

			// Called directly, because the revive screen is no longer shown and its button can't
			// be tapped.
			Revive.WatchAdForRevive();
			// The system pause stays off, which shows that no ad started.
			Assert.False(PauseManager.IsSystemPaused, "no ad plays");
			game.Wait(0.5f);
			Assert.Equal("EndlessFinishScreen", game.ScreenName);
			Assert.Equal(0, Player.lives);
		}
	}

	[Fact]
	public void GivingUp_OnTheReviveScreen_FinishesTheRunAndLetsTimeRunAgain()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			CrashOutInIntro(game);
			game.Wait(0.5f);
			// The revive screen holds game time at zero until the player chooses.
			Assert.Equal(0f, Time.timeScale);

			game.Click("GiveUpButton");
			Assert.Equal("EndlessFinishScreen", game.ScreenName);
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			game.Wait(0.5f);
			Assert.Equal(1f, Time.timeScale);

			game.Click("RetryButton");
			game.WaitForScreen(3f, "EndlessIntroScreen");
			float start = Player.Distance;
			game.Wait(0.5f);
			// The retried run must move, which shows that giving up did not leave time stopped.
			Assert.True(Player.Distance > start, "the next run drives");
		}
	}

	[Fact]
	public void Bests_AreOnlyReplacedWhenBeaten()
	{
		string folder;
		// Each pref line is a name, a type tag and a value, separated by tabs. The stored best
		// time is 999 and the stored best score is 0.
		using (GameHarness game = GameHarness.ReturningPlayer(extraPrefs: "LIFETIME.STAT_LB_CITY_ENDLESS_TIME\tf\t999\nLIFETIME.STAT_LB_CITY_ENDLESS_SCORE\tf\t0\n"))
		{
			folder = game.DataFolder;
			game.Click("EndlessButton");
			game.WaitForScreen(3f, "EndlessIntroScreen");
			VehicleProxy racer = EndlessManager.Instance.SpawnBotRacer(Player.Distance + 30f);
			game.Wait(0.1f);
			Crash(racer.VehiclePhysics, GameManager.Instance.PlayerPhysics);
			game.WaitFor(() => Flashed(game, "Takedown!"), 3f, "the takedown label");

			// Ends the run while the intro is still showing, so the run time is 00:00.00 and
			// cannot beat the stored 999.
			GameManager.Instance.OnFinshEndless();
			Assert.Equal("EndlessFinishScreen", game.ScreenName);
			Assert.Equal("1", game.Label("EndlessFinishScreen/Score"));
			Assert.Equal("1", game.Label("EndlessFinishScreen/BestScore"));
			Assert.Equal("New best score!", game.Label("EndlessFinishScreen/NewBestScore"));
			Assert.Equal("00:00.00", game.Label("EndlessFinishScreen/Time"));
			// 999 seconds shows as 16:39.00 (16 × 60 + 39 = 999).
			Assert.Equal("16:39.00", game.Label("EndlessFinishScreen/BestTime"));
			// Label returns null when no active label matches, so the new-best-time label is
			// hidden.
			Assert.Null(game.Label("EndlessFinishScreen/NewBestTime"));
		}
		using (GameHarness game = GameHarness.ReturningPlayer(folder))
		{
			// A time of 0 did not replace 999, while a score of 1 replaced 0: a longer time and a
			// higher score count as better.
			Assert.Equal(999f, StatsManager.ValueForStat("LIFETIME.STAT_LB_CITY_ENDLESS_TIME"));
			Assert.Equal(1f, StatsManager.ValueForStat("LIFETIME.STAT_LB_CITY_ENDLESS_SCORE"));
		}
	}

	[Fact]
	public void StuckCar_IsPutBackOnTheRoad20mBehind_AtSpeed()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			game.Click("EndlessButton");
			game.WaitForScreen(20f, "HUDScreen");
			int respawns = 0;
			GameManager.Instance.sigPlayerRespawned += () => respawns++;
			VehiclePhysics car = GameManager.Instance.PlayerPhysics;
			float distance = Player.Distance;

			// Zeroing the velocity every frame for up to 90 frames (1.5 s at 60 fps) keeps the car
			// stuck until the game respawns it. The loop stops at the first respawn.
			for (int i = 0; i < 90 && respawns == 0; i++)
			{
				car.Rigidbody.velocity = Vector3.zero;
				game.Frames(1);
			}

			Assert.Equal(1, respawns);
			// 20 m behind the stuck point, allowing 5 m either way.
			Assert.InRange(Player.Distance, distance - 25f, distance - 15f);
			Assert.True(car.Rigidbody.velocity.magnitude > 20f);
		}
	}
}
