/*
 * Plays the tutorial through the harness and checks, step by step, the alert texts, HUD labels,
 * helper vehicles and session state. `WaitForAlert` advances one frame at a time and keeps every
 * distinct alert text it meets. That lets a test wait for a step and later check which texts
 * appeared along the way. The first test runs a second harness on the same data folder to check
 * that completion was saved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	static int FodderCount()
	{
		// Counts active proxies named `EndlessRacer`. The first test expects one after the welcome
		// and none by the boost step.
		return VehicleManager.Instance.ActiveProxies.Count(p => p.proxyName == "EndlessRacer");
	}

	static List<string> AlertTexts(GameHarness game)
	{
		// Keeps only message labels under the tutorial alert manager, in the order `Labels()`
		// yields them.
		return game.Labels().Where(l => l.Key.StartsWith("UI/TutorialAlerts/") && l.Key.EndsWith("/Message")).Select(l => l.Value).ToList();
	}

	/// <summary>Runs frames until the tutorial alert shows this text; every text seen on the way is collected.</summary>
	static void WaitForAlert(GameHarness game, string text, List<string> seen, float seconds = 3f)
	{
		// Runs about `seconds / FrameTime` frames. Texts are collected before the check, so an
		// alert shown for a single frame still counts.
		for (float t = 0f; t < seconds; t += GameHarness.FrameTime)
		{
			foreach (string shown in AlertTexts(game))
			{
				if (!seen.Contains(shown))
				{
					seen.Add(shown);
				}
			}
			// Checks `seen` rather than the current alerts, so a step already passed satisfies the
			// wait.
			if (seen.Contains(text))
			{
				return;
			}
			game.Frames(1);
		}
		Assert.Fail("Alert never showed: " + text + " (seen: " + string.Join(" | ", seen) + ")");
	}

	[Fact]
	public void Tutorial_FromFirstScreen_RunsEveryStepThenStartsFirstRaceWithoutToken()
	{
		string folder;
		using (var game = new GameHarness())
		{
			// Kept so the second harness below reopens the same saved data.
			folder = game.DataFolder;
			game.Wait(2f);
			Assert.Equal("HomeScreen", game.ScreenName);
			var seen = new List<string>();

			game.Click("TutorialButton");
			Assert.Equal(SessionType.Tutorial, GameManager.Instance.Session);
			WaitForAlert(game, "Welcome, driver!", seen);
			Assert.Equal(1, FodderCount());

			WaitForAlert(game, "Tap left or right to steer.", seen);
			Assert.Equal("TutorialScreen", game.ScreenName);
			Assert.Null(game.Label("BoostBar/Boost"));
			Assert.Null(game.Label("MissilesBar/Missiles"));
			// Holds A for 0.2 s and then releases it as the steering input.
			UnityEngine.Input.SetKey(KeyCode.A, true);
			game.Wait(0.2f);
			UnityEngine.Input.SetKey(KeyCode.A, false);

			WaitForAlert(game, "Missiles ready: swipe down to fire.", seen);
			Assert.Equal("1", game.Label("MissilesBar/Missiles"));
			Assert.Equal("Swipe down to fire missiles", game.Label("missileGuide/Hint"));

			WaitForAlert(game, "Tap the boost upgrade to fill your nitro.", seen);
			// At the boost step, the missile bar, the missile hint and the helper vehicle are all
			// gone.
			Assert.Null(game.Label("MissilesBar/Missiles"));
			Assert.Null(game.Label("missileGuide/Hint"));
			Assert.Equal(0, FodderCount());
			Assert.NotNull(game.Label("BoostBar/Boost"));
			Assert.Equal("Swipe up to boost", game.Label("boostGuide/Hint"));

			game.Click("UpgradeBoostButton");
			WaitForAlert(game, "You're ready to race!", seen);
			Assert.Null(game.Label("BoostBar/Boost"));
			Assert.Null(game.Label("boostGuide/Hint"));
			Assert.DoesNotContain("Skipped step", seen);

			game.Wait(1f);
			Assert.True(TutorialManager.Instance.IsCompleted);
			Assert.False(TutorialManager.Instance.IsActive);
			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			Assert.Equal(RaceManager.Instance.Races[0].Id, RaceManager.Instance.RaceId);
			// The race starts on the first race, and the count is still the 3 tokens from the
			// start, so no token was spent.
			Assert.Equal(3, GameManager.Instance.player.RaceTokens);
		}

		using (var game = new GameHarness(folder))
		{
			game.Wait(2f);
			// A saved completion makes the next launch open on the start screen instead of the
			// home screen.
			Assert.Equal("StartScreen", game.ScreenName);
		}
	}

	[Fact]
	public void Tutorial_TaskStep_WaitsForItsTaskNotForTime()
	{
		using (var game = new GameHarness())
		{
			game.Wait(2f);
			game.Click("TutorialButton");
			WaitForAlert(game, "Tap the boost upgrade to fill your nitro.", new List<string>());

			// A further second without the task leaves the task alert alone on screen and the
			// tutorial active.
			game.Wait(1f);
			Assert.Equal(new[] { "Tap the boost upgrade to fill your nitro." }, AlertTexts(game));
			Assert.True(TutorialManager.Instance.IsActive);

			game.Click("UpgradeBoostButton");
			// No frame runs between the click and this check, so the next alert is already up
			// within the click.
			Assert.Equal(new[] { "You're ready to race!" }, AlertTexts(game));
			// The task's alert, hidden at once, goes back to the pool.
			Assert.Equal(1, UnityEngine.Object.FindObjectsOfType<AlertManager>().Single(m => m.name == "TutorialAlerts").ActiveAlertCount);
		}
	}

	[Fact]
	public void Tutorial_QuitMidway_GoesHomeWithoutCompleting()
	{
		using (var game = new GameHarness())
		{
			game.Wait(2f);
			game.Click("TutorialButton");
			game.Wait(1f);
			Assert.Equal("TutorialScreen", game.ScreenName);

			game.Click("PauseButton");
			game.Click("QuitButton");
			game.Wait(0.5f);
			// Quitting takes a confirmation before it leaves the tutorial.
			game.Click("YesButton");
			game.Wait(1f);

			Assert.Equal("HomeScreen", game.ScreenName);
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.False(TutorialManager.Instance.IsActive);
			Assert.False(TutorialManager.Instance.IsCompleted);
			// The completion pref stays false, so a quit run is not saved as done.
			Assert.False(PrefsManager.GetBool("TUTORIAL_COMPLETED", false));
		}
	}
}
