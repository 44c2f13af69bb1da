/*
 * Checks the store's timed rewards, the rewarded video ad and the end-of-race cash bonus. The
 * tests click through a GameHarness and read row labels, the log, the player and the saved prefs
 * file. OpenStore starts a game and opens the store. Rows and RewardRow read the active rows and
 * their labels at the moment of the call, so they see the state after the last wait. Two tests
 * edit playerprefs.txt between two harnesses on the same folder, where each line holds a key, a
 * type tag and a value separated by tabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RewardTests
{
	/// <summary>
	/// Path of the first message box, under which the reward and ad boxes show their Title and
	/// amount labels.
	/// </summary>
	const string Box = "MessageBoxManager/Message Box (0)";

	/// <summary>The active store rows of one kind, each with its labels by name.</summary>
	static List<(T row, Dictionary<string, string> labels)> Rows<T>() where T : Component
	{
		// Only rows active in the hierarchy are kept. Labels are keyed by object name, so two
		// labels with the same name in one row would make ToDictionary throw.
		return UnityEngine.Object.FindObjectsOfType<T>().Where(r => r.gameObject.activeInHierarchy)
			.Select(r => (r, r.GetComponentsInChildren<TypogenicText>().ToDictionary(l => l.name, l => l.Text))).ToList();
	}

	static (RewardListItem row, Dictionary<string, string> labels) RewardRow(string title)
	{
		// Single throws unless exactly one active reward row has this title.
		return Rows<RewardListItem>().Single(r => r.labels["Title"] == title);
	}

	static GameHarness OpenStore(string folder = null)
	{
		// Passing the folder of an earlier harness reopens that save. The waits let the home and
		// store screens settle before rows are read.
		var game = new GameHarness(folder);
		game.Wait(1f);
		game.Click("StoreButton");
		game.Wait(0.5f);
		return game;
	}

	[Fact]
	public void TimedRewards_StoreShowsCountdownAndCollect_CollectingPaysWithTheBoxAndMovesOn()
	{
		using (var game = OpenStore())
		{
			var tokens = RewardRow("Free tokens");
			var cash = RewardRow("Free cash");
			// The daily tokens are ready at once, so their row has no Time label and holds the
			// only Collect button. The hourly cash counts down from an hour, read as 1h 0m 0s or a
			// few seconds less.
			Assert.Equal("2 tokens", tokens.labels["RaceTokens"]);
			Assert.False(tokens.labels.ContainsKey("Time"));
			Assert.Matches("^(59m 5[0-9]s|1h 0m 0s)$", cash.labels["Time"]);
			Assert.Equal("$100", cash.labels["Cash"]);
			Assert.Single(game.ButtonNames(), "CollectButton");

			// CaptureLog returns what is logged while the click runs.
			string log = GameHarness.CaptureLog(() => game.Click("CollectButton"));
			game.Wait(0.5f);

			Assert.Contains("PLAYER REWARD COLLECTED REWARD_DAILY_TOKENS", log);
			// Collecting adds the reward's 2 tokens to the 3 held, giving 5.
			Assert.Equal(5, GameManager.Instance.player.RaceTokens);
			Assert.Equal("Reward!", game.Label(Box + "/Title"));
			Assert.Equal("2 tokens", game.Label(Box + "/RaceTokens"));
			// The daily tokens move on to the next day's reward, which counts down from 24 hours.
			var next = RewardRow("Free tokens");
			Assert.Matches("^(23h 59m 5[0-9]s|1d 0h 0m 0s)$", next.labels["Time"]);
			Assert.Equal("REWARD_DAILY_TOKENS_NEXT", RewardManager.Instance.GetRewardInstance("REWARD_DAILY_TOKENS_NEXT").Reward.Id);
			Assert.DoesNotContain("CollectButton", game.ButtonNames());
		}
	}

	[Fact]
	public void TimedReward_CollectBeforeItIsReady_DoesNothing()
	{
		using (var game = OpenStore())
		{
			var cash = RewardRow("Free cash");

			// CollectReward is called on the row directly, because the cash row shows no Collect
			// button while it counts down.
			string log = GameHarness.CaptureLog(() => cash.row.CollectReward());
			game.Wait(0.5f);

			// An unready reward logs its IsReady state and changes nothing: no cash is paid, no
			// box opens and the countdown stays.
			Assert.Contains("IsReady False", log);
			Assert.DoesNotContain("COLLECTED", log);
			Assert.Equal(2000, GameManager.Instance.player.Cash);
			Assert.Null(game.Label(Box + "/Title"));
			Assert.True(RewardRow("Free cash").labels.ContainsKey("Time"));
		}
	}

	[Fact]
	public void TimedRewards_SurviveARestart_AndOneWhoseTimeHasPassedIsReady()
	{
		string folder;
		using (var game = OpenStore())
		{
			folder = game.DataFolder;
			// Collecting the daily tokens before closing saves them and starts their next reward.
			game.Click("CollectButton");
		}

		// An hour and more passes before the next start: the hourly reward's saved start moves back.
		string prefsFile = Path.Combine(folder, "playerprefs.txt");
		List<string> lines = File.ReadAllLines(prefsFile).ToList();
		// The value of the ID line is the reward id, and its key has the form REWARD_<index>_ID,
		// so splitting on '_' yields the index, e.g. REWARD_1_ID gives 1.
		string cashIndex = lines.Select(l => l.Split('\t')).Single(l => l[2] == "REWARD_HOURLY_CASH")[0].Split('_')[1];
		int start = lines.FindIndex(l => l.StartsWith("REWARD_" + cashIndex + "_START\t"));
		// Only that reward's start line is replaced, with a time two hours back written in
		// DateTime's current-culture text.
		lines[start] = "REWARD_" + cashIndex + "_START\ts\t" + DateTime.Now.AddHours(-2).ToString();
		File.WriteAllLines(prefsFile, lines);

		using (var game = OpenStore(folder))
		{
			// The tokens collected before the restart are still held and their next reward is
			// still counting down. The back-dated hourly cash shows no Time, so it is ready.
			Assert.Equal(5, GameManager.Instance.player.RaceTokens);
			Assert.Matches("^(23h 5[0-9]m [0-9]+s|1d 0h 0m 0s)$", RewardRow("Free tokens").labels["Time"]);
			Assert.False(RewardRow("Free cash").labels.ContainsKey("Time"));

			game.Click("CollectButton");
			game.Wait(0.5f);

			// The single Collect button now pays the hourly cash: 2000 + 100 = 2100.
			Assert.Equal(2100, GameManager.Instance.player.Cash);
			// The hourly reward is its own next reward: it restarts now.
			Assert.Matches("^(59m 5[0-9]s|1h 0m 0s)$", RewardRow("Free cash").labels["Time"]);
		}
	}

	[Fact]
	public void TimedRewards_ASavedEntryThatDoesNotParseIsSkipped_AndStartupRewardsStayOff()
	{
		string folder;
		using (var game = OpenStore())
		{
			folder = game.DataFolder;
		}
		string prefsFile = Path.Combine(folder, "playerprefs.txt");
		string[] lines = File.ReadAllLines(prefsFile);
		// Same key lookup as above, this time for the daily tokens.
		string tokensIndex = lines.Select(l => l.Split('\t')).Single(l => l[2] == "REWARD_DAILY_TOKENS")[0].Split('_')[1];
		File.WriteAllLines(prefsFile, lines.Select(l => l.StartsWith("REWARD_" + tokensIndex + "_START\t") ? "REWARD_" + tokensIndex + "_START\ts\tnot a date" : l));

		using (var game = OpenStore(folder))
		{
			// The reward with the unreadable start gets no instance and no row, while the hourly
			// cash still loads.
			Assert.Null(RewardManager.Instance.GetRewardInstance("REWARD_DAILY_TOKENS"));
			Assert.Equal(new[] { "Free cash" }, Rows<RewardListItem>().Select(r => r.labels["Title"]));
		}
	}

	[Fact]
	public void TimedReward_WhoseNextRewardIsNotInTheTable_EndsItsChainWhenCollected()
	{
		using (var game = OpenStore())
		{
			Reward reward = RewardManager.Instance.GetReward("REWARD_DAILY_TOKENS");
			// The private _nextReward field is set by reflection to an id the reward table lacks.
			typeof(Reward).GetField("_nextReward", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reward, "REWARD_NO_SUCH_ID");

			string log = GameHarness.CaptureLog(() =>
			{
				game.Click("CollectButton");
				game.Wait(0.5f);
			});

			// Collecting must log no exception, still pays the tokens and drops the daily chain.
			// One saved reward remains, the hourly cash, stored at index 1.
			Assert.DoesNotContain("Exception", log);
			Assert.Equal(5, GameManager.Instance.player.RaceTokens);
			Assert.Equal(new[] { "Free cash" }, Rows<RewardListItem>().Select(r => r.labels["Title"]));
			Assert.Equal(1, PrefsManager.GetSecuredInt("REWARD_COUNT"));
			Assert.Equal("REWARD_HOURLY_CASH", PrefsManager.GetString("REWARD_1_ID"));
		}
	}

	[Fact]
	public void RewardedAd_WatchPlaysTheAdWhileTheGamePauses_ThenPaysItsAmount()
	{
		using (var game = OpenStore())
		{
			var ad = Rows<RewardedAdListItem>().Single();
			Assert.Equal("$250", ad.labels["Cash"]);

			ad.row.PlayRewardedAd();
			// The game is paused as soon as the ad starts, before any frame runs.
			Assert.True(PauseManager.IsSystemPaused);

			game.Wait(0.5f);

			// Once the ad is over, the pause is lifted, 250 is added to the starting 2000 and the
			// box shows the amount.
			Assert.False(PauseManager.IsSystemPaused);
			Assert.Equal(2250, GameManager.Instance.player.Cash);
			Assert.Equal("$250", game.Label(Box + "/Cash"));
		}
	}

	[Fact]
	public void RewardedAd_ClosedBeforeItsEnd_PaysNothing_AndTheGameRunsOn()
	{
		using (var game = OpenStore())
		{
			Rows<RewardedAdListItem>().Single().row.PlayRewardedAd();
			// Setting closedEarly on the video component makes the ad end before it has finished.
			UnityEngine.Object.FindObjectOfType<SupersonicRewardedVideo>().closedEarly = true;

			game.Wait(0.5f);

			Assert.False(PauseManager.IsSystemPaused);
			// The pause is lifted and the time scale is back at 1 even though nothing was paid.
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(2000, GameManager.Instance.player.Cash);
		}
	}

	[Fact]
	public void SessionBonus_IsPaidAtTheRaceEnd_AndTheBonusVideoPaysTheDouble()
	{
		using (var game = GameHarness.ReturningPlayer())
		{
			Player player = GameManager.Instance.player;
			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("StartRaceButton");
			game.WaitFor(() => game.ScreenName == "HUDScreen", 15f, "the race HUD");
			// What the session's combos earned (ComboManager keeps it here).
			Transient.SetInt("CASH_BONUS", 150);
			int cash = player.Cash;

			// The session ends at the finish line. The bonus is paid then, counted in the lifetime
			// cash-reward stat, and its double, 300, is offered.
			game.WaitFor(() => !GameManager.Instance.InSession, 30f, "the finish line");

			Assert.Equal(cash + 150, player.Cash);
			Assert.Equal(150f, StatsManager.ValueForStat("LIFETIME.STAT_CASH_REWARD"));
			Assert.Equal(300, Transient.GetInt("DOUBLE_CASH_REWARD"));
			game.WaitForRaceFinishedScreen();
			Assert.Equal("$150", game.Label("RaceFinishedScreen/CashBonus"));
			Assert.Equal("$300", game.Label("DoubleCashButton/DoubleCash"));
			cash = player.Cash;

			// The double-cash video pays the 300 offered on top, and the button is gone after use.
			game.Click("DoubleCashButton");
			game.Wait(0.5f);

			Assert.Equal(cash + 300, player.Cash);
			Assert.Equal("$300", game.Label(Box + "/Cash"));
			Assert.DoesNotContain("DoubleCashButton", game.ButtonNames());
		}
	}

	[Fact]
	public void RewardedAd_UnknownId_LogsAndPaysNothing()
	{
		using (var game = OpenStore())
		{
			string log = GameHarness.CaptureLog(() =>
			{
				// An id with no rewarded ad only logs a message; the player gets no box and no
				// cash.
				AdManager.Instance.PlayRewardedVideo("AD_UNKNOWN");
				game.Wait(0.5f);
			});

			Assert.Contains("No rewarded ad with id=AD_UNKNOWN", log);
			Assert.Equal(2000, GameManager.Instance.player.Cash);
			Assert.Null(game.Label(Box + "/Title"));
		}
	}
}
