/*
 * Checks stats, achievements, leaderboards and tasks through a GameHarness and direct calls to
 * StatsManager. Stats carry a LIFETIME or SESSION prefix for their two scopes, and one UpdateStat
 * call feeds both. Achievements and leaderboards are read back through PrefsManager and
 * SocialManager, and some tests restart on the saved data folder. StatRows opens the stats screen
 * and then presses Back, and NewTask builds a task from a field dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StatsTests
{
	/// <summary>The stats screen's rows: title and value.</summary>
	static Dictionary<string, string> StatRows(GameHarness game)
	{
		// The screen is opened and then left with Back. Rows are keyed by their Title label, so
		// two rows with the same title would make ToDictionary throw.
		game.Click("StatsButton");
		game.Wait(0.5f);
		var rows = UnityEngine.Object.FindObjectsOfType<StatsListItem>().Where(r => r.gameObject.activeInHierarchy)
			.Select(r => r.GetComponentsInChildren<TypogenicText>().ToDictionary(l => l.name, l => l.Text)).ToDictionary(l => l["Title"], l => l["Value"]);
		game.Click("BackButton");
		game.Wait(0.5f);
		return rows;
	}

	static StatInstance Stat(string id)
	{
		return StatsManager.Instance.GetStatInstanceById(id);
	}

	[Fact]
	public void StatsScreen_ListsTheUserFacingLifetimeStats_AndABuyChangesItsValue()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			Dictionary<string, string> rows = StatRows(game);

			Assert.Equal(new[] { "Race Firsts", "Cars Purchased", "Cars Maximised", "Boost Upgrades", "Missile Upgrades", "Cash Reward", "Takedowns Total",
				"Lb City Endless Time", "Lb City Endless Score", "Lb Desert Endless Time", "Lb Desert Endless Score" }.OrderBy(t => t), rows.Keys.OrderBy(t => t));
			// A new save shows formatted zeros: a unit word for counts, a dollar sign for cash and
			// a clock for times.
			Assert.Equal("0 races", rows["Race Firsts"]);
			Assert.Equal("$0", rows["Cash Reward"]);
			Assert.Equal("00:00.00", rows["Lb City Endless Time"]);
			Assert.Equal("0", rows["Cars Purchased"]);

			game.Click("GarageButton");
			game.Wait(0.5f);
			game.Click("UnlockedFilterButton");
			game.Click("BuyButton");
			game.Click("BackButton");
			game.Wait(0.5f);

			// Buying an unlocked car in the garage raises Cars Purchased to 1.
			Assert.Equal("1", StatRows(game)["Cars Purchased"]);
		}
	}

	[Fact]
	public void Race_HudShowsTheMissionAndItsCompletion_ThenTheResultKeepsTheMissionBestTimeAndStats()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			RaceManager.Instance.GetRace("RACE_CITY_2").SetLocked(false);
			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("Race Row (1)/SelectButton");
			game.Wait(0.5f);
			game.Click("StartRaceButton");
			game.WaitFor(() => game.ScreenName == "HUDScreen", 15f, "the race HUD");

			// Race 2's mission shows in the HUD, with no completion label yet.
			Assert.Equal("Upgrade your boost", game.Label("HUDScreen/Task"));
			Assert.Null(game.Label("HUDScreen/TaskCompleted"));

			// Upgrades the boost, then wrecks a bot racer with it.
			DriveTests.RamABot(game, out _);

			Assert.Equal("Mission complete!", game.Label("HUDScreen/TaskCompleted"));
			Assert.Equal(1f, StatsManager.ValueForStat("SESSION.STAT_TAKEDOWNS_TOTAL"));

			// Upgrading missiles then completes the achievement that also needs the boost upgrade.
			string log = GameHarness.CaptureLog(() => game.Click("UpgradeMissilesButton"));
			Assert.Contains("Achievement unlocked! ACH_UPGRADE_BOOST", log);
			game.WaitFor(() => GameManager.Instance.Session == SessionType.None, 30f, "the finish line");

			Race race = RaceManager.Instance.GetRace("RACE_CITY_2");
			Assert.NotEqual(Race.MissionState.NotCompleted, race.MissionStatus);
			// RACE_TIME is the finish time in seconds and is kept as the race's best. The
			// leaderboard holds it in hundredths as an int, e.g. 65.43 s becomes 6543.
			float time = Transient.GetFloat("RACE_TIME");
			Assert.True(time > 1f);
			Assert.Equal(time, race.BestTime);
			Assert.Equal((int)(time * 100), SocialManager.Instance.GetLeaderboard("LB_RACE_CITY_2").Value);
			Assert.Equal(1f, StatsManager.ValueForStat("LIFETIME.STAT_RACE_TAKEDOWNS_MIN"));

			game.WaitForRaceFinishedScreen();
			game.Click("ContinueButton");
			game.Wait(1f);
			// Back in the race list, the row shows the mission as done.
			Assert.Equal("Mission complete!", game.Label("Race Row (1)/MissionYes"));
			Assert.Null(game.Label("Race Row (1)/MissionNo"));
			game.Click("BackButton");
			game.Wait(1f);
			Dictionary<string, string> rows = StatRows(game);
			Assert.Equal("1", rows["Boost Upgrades"]);
			Assert.Equal("1", rows["Missile Upgrades"]);
			Assert.Equal("1 takedown", rows["Takedowns Total"]);
		}
	}

	[Fact]
	public void Achievement_BuyingTheLastCar_LogsItAndShowsItsAlert_AndItStaysEarnedAfterARestart()
	{
		string folder;
		// Purchases are approved for this test only, and the finally block turns the approval off
		// again even when an assertion fails.
		UnityPurchasing.ApprovePurchasesForTests = true;
		try
		{
			using (GameHarness game = GameHarness.ReturningPlayer())
			{
				folder = game.DataFolder;
				game.Click("GarageButton");
				game.Wait(0.5f);
				game.Click("UnlockedFilterButton");
				game.Click("BuyButton");
				// Buying one car is not enough for the all-cars achievement.
				Assert.False(PrefsManager.GetSecuredBool("Achievement.ACH_BUY_ALL_CARS"));

				game.Click("LockedFilterButton");
				string log = GameHarness.CaptureLog(() =>
				{
					// Buying the locked car with the approved purchase completes the set. The log
					// line joins the id, the title and the message.
					game.Click("BuyIAPButton");
					game.Wait(0.2f);
				});

				Assert.Contains("Achievement unlocked! ACH_BUY_ALL_CARS Buy All Cars: Done: Buy All Cars", log);
				Assert.Equal("Buy All Cars", game.Label("AchievementDisplayManager/Achievement Alert (0)/Title"));
				Assert.Equal("Done: Buy All Cars", game.Label("AchievementDisplayManager/Achievement Alert (0)/Message"));
				// The alert is gone four seconds later.
				game.Wait(4f);
				Assert.Null(game.Label("AchievementDisplayManager/Achievement Alert (0)/Title"));
			}
		}
		finally
		{
			UnityPurchasing.ApprovePurchasesForTests = false;
		}

		using (GameHarness game = GameHarness.ReturningPlayer(folder))
		{
			Assert.True(PrefsManager.GetSecuredBool("Achievement.ACH_BUY_ALL_CARS"));
		}
	}

	[Fact]
	public void Achievement_FromStats_WaitsForEveryStatToReachItsTarget_AndIsKeptForTheNetwork()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			// The achievement needs both the boost stat and the missile stat, so the boost alone
			// doesn't earn it.
			StatsManager.UpdateStat("STAT_BOOST_UPGRADES", 1);
			Assert.False(PrefsManager.GetSecuredBool("Achievement.ACH_UPGRADE_BOOST"));

			string log = GameHarness.CaptureLog(() => StatsManager.UpdateStat("STAT_MISSILE_UPGRADES", 1));

			Assert.Contains("Achievement unlocked! ACH_UPGRADE_BOOST", log);
			// The achievement is saved and flagged NetworkDirty for later sending, with nothing
			// reported at once, and an unrelated achievement stays unearned.
			Assert.DoesNotContain("Reporting achievement", log);
			Assert.True(PrefsManager.GetSecuredBool("Achievement.ACH_UPGRADE_BOOST"));
			Assert.True(PrefsManager.GetSecuredBool("Achievement.ACH_UPGRADE_BOOST.NetworkDirty"));
			Assert.False(PrefsManager.GetSecuredBool("Achievement.ACH_FIRST_WIN"));
		}
	}

	[Fact]
	public void AchievementsAndLeaderboardsButtons_TryToSignIn_AndLogTheFailure()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			// With no sign-in, both buttons log the failure, show no UI and leave the start screen
			// in place.
			string achievements = GameHarness.CaptureLog(() => game.Click("AchievementsButton"));
			string leaderboards = GameHarness.CaptureLog(() => game.Click("LeaderboardsButton"));

			Assert.Contains("Failed to authenticate", achievements);
			Assert.DoesNotContain("Showing achievements UI", achievements);
			Assert.Contains("Failed to authenticate", leaderboards);
			Assert.DoesNotContain("Showing leaderboard UI", leaderboards);
			Assert.Equal("StartScreen", game.ScreenName);
		}
	}

	[Fact]
	public void Leaderboard_KeepsTheBestTime_MarkedForTheNetwork_AndItSurvivesARestart()
	{
		string folder;
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			folder = game.DataFolder;
			LeaderboardProxy board = SocialManager.Instance.GetLeaderboard("LB_RACE_CITY_1");
			Assert.False(board.HasBeenSet);

			StatsManager.UpdateStat("STAT_LB_RACE_CITY_1", 65.43f);
			// The race leaderboard stores hundredths as an int and keeps the lowest time: 70 does
			// not replace 6543, but 60 does.
			Assert.Equal(6543, board.Value);
			Assert.True(board.IsNetworkDirty);

			StatsManager.UpdateStat("STAT_LB_RACE_CITY_1", 70f);
			Assert.Equal(6543, board.Value);

			StatsManager.UpdateStat("STAT_LB_RACE_CITY_1", 60f);
			Assert.Equal(6000, board.Value);

			LeaderboardProxy endless = SocialManager.Instance.GetLeaderboard("LB_CITY_ENDLESS_SCORE");
			StatsManager.UpdateStat("STAT_LB_CITY_ENDLESS_SCORE", 120f);
			StatsManager.UpdateStat("STAT_LB_CITY_ENDLESS_SCORE", 80f);
			// The endless score board keeps the highest score: 80 does not replace 120.
			Assert.Equal(120, endless.Value);
		}

		using (GameHarness game = GameHarness.ReturningPlayer(folder))
		{
			// Both the board and the race's best time load from the save as 60 seconds.
			Assert.Equal(6000, SocialManager.Instance.GetLeaderboard("LB_RACE_CITY_1").Value);
			Assert.Equal(60f, RaceManager.Instance.GetRace("RACE_CITY_1").BestTime);
		}
	}

	[Fact]
	public void StatRules_MinMaxIncrementalAndValue_KeepTheirValueAndSayWhenItChanged()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			// stat (of its type), updates in turn, then the value and whether each update changed it
			var cases = new (string stat, float[] updates, float value, bool[] changed)[]
			{
				("STAT_BOOST_UPGRADES", new[] { 1f, 2f, 0f }, 3f, new[] { true, true, false }),
				("STAT_LB_RACE_CITY_1", new[] { 50f, 60f, 40f }, 40f, new[] { true, false, true }),
				("STAT_RACE_TAKEDOWNS_MIN", new[] { 3f, 1f, 5f }, 5f, new[] { true, false, true }),
				("STAT_RACE_POSITION", new[] { 2f, 2f, 1f }, 1f, new[] { true, false, true }),
			};
			// Worked: the increments sum to 1 + 2 + 0 = 3, and the 0 changes nothing. The race
			// leaderboard stat keeps the lowest value and STAT_RACE_TAKEDOWNS_MIN the highest, 5.
			// The position stat takes each new value and reports a change only when the value
			// differs.
			foreach (var c in cases)
			{
				// Each case uses a fresh instance, unset at 0, which is destroyed after the case.
				StatInstance stat = StatsManager.Instance.CreateStatInstance(c.stat);
				Assert.False(stat.HasBeenSet);
				Assert.Equal(0f, stat.Value);

				// Update returns whether the value changed.
				Assert.Equal(c.changed, c.updates.Select(u => stat.Update(u)).ToArray());
				Assert.Equal(c.value, stat.Value);

				stat.Reset();
				Assert.False(stat.HasBeenSet);
				Assert.Equal(0f, stat.Value);
				StatsManager.Instance.DestroyStatInstance(stat);
			}
		}
	}

	[Fact]
	public void LifetimeStats_SaveAtOnceInTheMenu_OnlyAtTheEndOfASession_AndASessionStartResetsTheSessionStats()
	{
		string folder;
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			folder = game.DataFolder;
			StatsManager.UpdateStat("STAT_RACE_FIRSTS", 1);
			// In the menu an update is written to prefs at once.
			Assert.Equal(1f, PrefsManager.GetFloat("LIFETIME.STAT_RACE_FIRSTS"));

			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("StartRaceButton");
			// Starting a race resets the session stats: the count is 0 and the session time is
			// unset.
			Assert.Equal(0f, StatsManager.ValueForStat("SESSION.STAT_RACE_FIRSTS"));
			Assert.False(Stat("SESSION.STAT_SESSION_TIME").HasBeenSet);

			StatsManager.UpdateStat("STAT_RACE_FIRSTS", 1);
			Assert.Equal(2f, StatsManager.ValueForStat("LIFETIME.STAT_RACE_FIRSTS"));
			Assert.Equal(1f, StatsManager.ValueForStat("SESSION.STAT_RACE_FIRSTS"));
			// During the session the prefs still hold 1 while the live lifetime value is 2.
			Assert.Equal(1f, PrefsManager.GetFloat("LIFETIME.STAT_RACE_FIRSTS"));

			// Quitting asks for confirmation. Yes ends the session, and only then is the 2 written
			// to prefs.
			GameManager.Instance.OnQuitSession();
			game.Wait(0.5f);
			game.Click("YesButton");
			game.Wait(0.5f);

			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.Equal(2f, PrefsManager.GetFloat("LIFETIME.STAT_RACE_FIRSTS"));
		}

		using (GameHarness game = GameHarness.ReturningPlayer(folder))
		{
			// After the restart the stats screen shows the saved value as 2 races.
			Assert.Equal("2 races", StatRows(game)["Race Firsts"]);
		}
	}

	[Fact]
	public void TaskCriteria_CompareTheStatWithTheTarget_AndCompletionHoldsUntilReset()
	{
		using (GameHarness game = GameHarness.ReturningPlayer())
		{
			// criteria, the stat's value, met
			var cases = new (string criteria, float value, bool met)[]
			{
				("LessThan", 1f, true), ("LessThan", 2f, false),
				("LessThanOrEquals", 2f, true), ("LessThanOrEquals", 3f, false),
				("Equals", 2f, true), ("Equals", 2.5f, false),
				("GreaterThan", 3f, true), ("GreaterThan", 2f, false),
				("GreaterThanOrEquals", 2f, true), ("GreaterThanOrEquals", 1f, false),
			};
			foreach (var c in cases)
			{
				// Min and max of 2 with difficulty 0 give a target of 2, so each case compares its
				// value with 2.
				TaskInstance task = NewTask("STAT_RACE_POSITION", c.criteria, 2f, 2f, 0f);
				task.Reset();

				StatsManager.UpdateStat("STAT_RACE_POSITION", c.value);

				// The message names the failing criteria and value.
				Assert.True(c.met == task.IsTaskComplete, c.criteria + " " + c.value);
				task.Clear();
			}

			// The target lies between min and max by difficulty, whole for an integer unit: 1 + (4 - 1) * 0.5 = 2.5 -> 2.
			TaskInstance upgrades = NewTask("STAT_BOOST_UPGRADES", "GreaterThanOrEquals", 1f, 4f, 0.5f);
			Assert.Equal(2f, upgrades.GetTargetValue(0));
			StatsManager.UpdateStat("STAT_BOOST_UPGRADES", 1);
			Assert.False(upgrades.IsTaskComplete);
			StatsManager.UpdateStat("STAT_BOOST_UPGRADES", 1);
			Assert.True(upgrades.IsTaskComplete);

			// Once met it stays met, until a reset.
			TaskInstance first = NewTask("STAT_RACE_POSITION", "LessThanOrEquals", 0f, 0f, 0f);
			// A first place, 0, meets LessThanOrEquals 0, and a later 2 doesn't undo it.
			first.Reset();
			StatsManager.UpdateStat("STAT_RACE_POSITION", 0f);
			StatsManager.UpdateStat("STAT_RACE_POSITION", 2f);
			Assert.True(first.IsTaskComplete);
			first.Reset();
			Assert.False(first.IsTaskComplete);

			// An unknown task id returns null and logs the id.
			string log = GameHarness.CaptureLog(() => Assert.Null(GameManager.Instance.TaskManager.CreateTaskInstance("TASK_UNKNOWN", 0f, false)));
			Assert.Contains("No task found for id=TASK_UNKNOWN", log);
		}
	}

	/// <summary>
	/// Builds a task with one parameter from the dictionary fields, and InitFromDictionary must
	/// succeed. Min and max are written with ToString in the current culture.
	/// </summary>
	static TaskInstance NewTask(string stat, string criteria, float min, float max, float difficulty)
	{
		var task = new Task();
		Assert.True(task.InitFromDictionary(new Dictionary<string, string>
		{
			{ "Id", "TASK_TEST" }, { "Param1Stat", stat }, { "Param1Min", min.ToString() }, { "Param1Max", max.ToString() }, { "Param1Criteria", criteria },
		}));
		var instance = new TaskInstance();
		instance.SetTask(task, difficulty);
		return instance;
	}
}
