/*
 * Drives the running game through a GameHarness to check message boxes and pooled alerts, the
 * credits scroll view and screenshot capture. Each test builds its own harness in a using block,
 * moves game time on with Wait or Frames, clicks buttons by name, and then reads back labels,
 * button names, the screen name and manager state. The alert tests count entries in an
 * AlertManager's ActiveAlerts list, found through the manager component on the same object. The
 * screenshot tests set the static sigScreenshotTaken callback to record the file it reports, and
 * set it back to null before the harness is disposed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MessageTests
{
	/// <summary>
	/// Finds the first live object of type T and returns the AlertManager on its GameObject; the
	/// tests call it with MessageBoxManager and AchievementDisplayManager.
	/// </summary>
	static AlertManager Alerts<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<T>().GetComponent<AlertManager>();
	}

	/// <summary>The text of a label on the message box showing now, e.g. "YesButton/Label".</summary>
	static string BoxLabel(GameHarness game, string name)
	{
		// Only labels whose path runs through the MessageBoxManager's box and ends in the given
		// name match; FirstOrDefault gives null when no box shows one, which the tests use to
		// check that a box has hidden.
		return game.Labels().Where(l => l.Key.Contains("/MessageBoxManager/Message Box") && l.Key.EndsWith("/" + name)).Select(l => l.Value).FirstOrDefault();
	}

	[Fact]
	public void MessageBox_FromRewardAndReset_ShowsLabels_CallsBackAndHides_ThenTheNextShows()
	{
		using (var game = new GameHarness())
		{
			// Three seconds give the game time to start before the first button is clicked.
			game.Wait(3f);
			game.Click("StoreButton");
			game.Wait(0.5f);
			game.Click("WatchButton");
			game.Wait(0.5f);

			// The reward box carries its own button text and a Cash label with the amount, and it
			// offers only one button, so NoButton must be absent.
			Assert.Equal("Reward!", BoxLabel(game, "Title"));
			Assert.Equal("You got a reward!", BoxLabel(game, "Message"));
			Assert.Equal("Sweet!", BoxLabel(game, "YesButton/Label"));
			Assert.Equal("$250", BoxLabel(game, "Cash"));
			Assert.DoesNotContain("NoButton", game.ButtonNames());

			// Confirming the reward hides the box and leaves the home screen showing, so the Title
			// lookup comes back null.
			game.Click("YesButton");
			game.Wait(0.5f);
			Assert.Equal("HomeScreen", game.ScreenName);
			Assert.Null(BoxLabel(game, "Title"));

			game.Click("OptionsButton");
			game.Wait(0.5f);
			game.Click("ResetButton");
			game.Wait(0.5f);
			// The reset question is a two-button box, with Yes and No both labelled.
			Assert.Equal("Reset progress?", BoxLabel(game, "Title"));
			Assert.Equal("Yes", BoxLabel(game, "YesButton/Label"));
			Assert.Equal("No", BoxLabel(game, "NoButton/Label"));

			game.Click("YesButton");
			game.Wait(0.5f);
			// Yes resets progress to the starting 2000 cash, and a second box follows at once to
			// report the reset with a single OK button.
			Assert.Equal(2000, GameManager.Instance.player.Cash);
			Assert.Equal("Reset", BoxLabel(game, "Title"));
			Assert.Equal("Your progress has been reset.", BoxLabel(game, "Message"));
			Assert.Equal("OK", BoxLabel(game, "YesButton/Label"));

			// Once the last box is dismissed, no alert is active in the message box manager and no
			// YesButton is left on screen.
			game.Click("YesButton");
			game.Wait(0.5f);
			Assert.Equal(0, Alerts<MessageBoxManager>().ActiveAlertCount);
			Assert.DoesNotContain("YesButton", game.ButtonNames());
		}
	}

	[Fact]
	public void MessageBox_No_LeavesProgress_AndTheReusedBoxDropsThePreviousAmount()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			game.Click("StoreButton");
			game.Wait(0.5f);
			game.Click("WatchButton");
			game.Wait(0.5f);
			game.Click("YesButton");
			game.Wait(0.5f);
			// The starting 2000 plus the 250 reward gives 2250.
			Assert.Equal(2250, GameManager.Instance.player.Cash);

			// The pooled box that showed the reward comes back for the reset question, without the cash.
			game.Click("OptionsButton");
			game.Wait(0.5f);
			game.Click("ResetButton");
			game.Wait(0.5f);
			Assert.Equal("Reset progress?", BoxLabel(game, "Title"));
			// A null Cash label shows the reused box has dropped the reward amount.
			Assert.Null(BoxLabel(game, "Cash"));
			game.Click("NoButton");
			game.Wait(0.5f);

			// No leaves the cash at 2250, returns to the options screen and leaves no alert
			// active.
			Assert.Equal(2250, GameManager.Instance.player.Cash);
			Assert.Equal("OptionsScreen", game.ScreenName);
			Assert.Equal(0, Alerts<MessageBoxManager>().ActiveAlertCount);
		}
	}

	[Fact]
	public void SpeechAlert_AtRaceStart_HidesAfterItsDuration_AndGoesBackToThePool()
	{
		using (var game = GameHarness.ReturningPlayer(wait: 0f))
		{
			game.Wait(2f);
			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("StartRaceButton");
			game.Wait(1f);

			// The speech AlertManager is found under the player object rather than under a UI
			// manager.
			AlertManager speech = GameManager.Instance.player.GetComponentInChildren<AlertManager>();
			Assert.Equal(1, speech.ActiveAlertCount);
			Assert.False(string.IsNullOrEmpty(game.Label("Speech/Speech Alert (0)/Message")));
			// The alert's GameObject is kept so that, after the alert ends, the test can read
			// activeSelf on it, which shows it was deactivated for reuse rather than destroyed.
			GameObject alert = speech.ActiveAlerts[0].PrefabInstance.gameObject;

			// Three more seconds outlast the speech alert's display time; the intro screen is
			// still showing afterwards.
			game.Wait(3f);

			Assert.Equal(0, speech.ActiveAlertCount);
			Assert.False(alert.activeSelf);
			Assert.Null(game.Label("Speech/Speech Alert (0)/Message"));
			Assert.Equal("RaceIntroScreen", game.ScreenName);
		}
	}

	[Fact]
	public void AchievementAlerts_QueueOneAtATime_HideAfterTheirDuration_AndReuseThePooledAlert()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			AlertManager alerts = Alerts<AchievementDisplayManager>();

			// Two achievements earned together give two active alerts, but only one is visible
			// while the other waits hidden in the queue.
			SocialManager.Instance.SetAchievementEarned("ACH_BUY_ALL_CARS");
			SocialManager.Instance.SetAchievementEarned("ACH_MAXIMISE_ALL_CARS");
			game.Wait(0.5f);
			Assert.Equal(2, alerts.ActiveAlertCount);
			Assert.Equal(1, alerts.ActiveAlerts.Count(a => !a.IsHidden));
			GameObject first = alerts.ActiveAlerts.First(a => !a.IsHidden).PrefabInstance.gameObject;
			GameObject second = alerts.ActiveAlerts.First(a => a.IsHidden).PrefabInstance.gameObject;

			// After three seconds the first alert has ended and been deactivated, and the queued
			// one is now the single alert, shown.
			game.Wait(3f);
			Assert.Equal(1, alerts.ActiveAlertCount);
			Assert.False(alerts.ActiveAlerts[0].IsHidden);
			Assert.False(first.activeSelf);

			// Another 3.5 seconds ends the second alert too, leaving the queue empty.
			game.Wait(3.5f);
			Assert.Equal(0, alerts.ActiveAlertCount);

			SocialManager.Instance.SetAchievementEarned("ACH_FIRST_WIN");
			game.Wait(0.5f);
			// The next achievement takes one of the two pooled GameObjects instead of a new one
			// and reactivates it.
			GameObject reused = alerts.ActiveAlerts[0].PrefabInstance.gameObject;
			Assert.True(reused == first || reused == second);
			Assert.True(reused.activeSelf);
		}
	}

	[Fact]
	public void Alerts_HideWhenThePlayerQuitsToTheMenu()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			game.Click("TutorialButton");
			// Five seconds into the tutorial at least one AlertManager has a visible alert, which
			// the quit must later hide.
			game.Wait(5f);
			AlertManager[] managers = UnityEngine.Object.FindObjectsOfType<AlertManager>();
			Assert.Contains(managers, m => m.ActiveAlerts.Any(a => !a.IsHidden));
			// One achievement shows and the other waits in the queue.
			SocialManager.Instance.SetAchievementEarned("ACH_BUY_ALL_CARS");
			SocialManager.Instance.SetAchievementEarned("ACH_MAXIMISE_ALL_CARS");
			// Only one frame passes, so the achievement alerts are still active when the quit
			// begins.
			game.Frames(1);

			game.Click("PauseButton");
			game.Wait(0.5f);
			game.Click("QuitButton");
			game.Wait(0.5f);
			game.Click("YesButton");
			game.Wait(1f);

			Assert.Equal("HomeScreen", game.ScreenName);
			// Quitting to the home screen hides every visible alert in each manager found earlier
			// and empties the achievement queue.
			Assert.DoesNotContain(managers, m => m.ActiveAlerts.Any(a => !a.IsHidden));
			Assert.Equal(0, Alerts<AchievementDisplayManager>().ActiveAlertCount);
		}
	}

	[Fact]
	public void Alert_WithoutAnAnimator_ShowsAndHidesAfterItsDuration()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			AlertManager alerts = Alerts<AchievementDisplayManager>();
			// A bare prefab with only a RectTransform and an AlertPrefab, and no Animator, checks
			// that showing and hiding still follow the duration.
			var prefab = new GameObject("Plain Alert");
			prefab.AddComponent<RectTransform>();
			prefab.AddComponent<AlertPrefab>();

			// With a one-second duration the alert is still shown at 0.5 s and has been removed by
			// 1.5 s.
			AlertInstance alert = alerts.CreateAlertInstance(prefab, "message", "title", null, 1f);
			game.Wait(0.5f);
			Assert.False(alert.IsHidden);
			game.Wait(1f);
			Assert.Equal(0, alerts.ActiveAlertCount);
		}
	}

	[Fact]
	public void AlertManager_WithNoPrefabOrInactive_GivesNoAlert()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			AlertManager alerts = Alerts<AchievementDisplayManager>();

			AlertInstance instance = null;
			// CaptureLog returns what was logged during the call; a null prefab yields no instance
			// and an error line, matched as the manager writes it.
			string log = GameHarness.CaptureLog(() => instance = alerts.CreateAlertInstance(null, "message", "title", null, 1f));
			Assert.Null(instance);
			Assert.Contains("AlertManager.Add - Inavlid alert prefab", log);

			// With the manager disabled, even an existing child object used as the prefab yields
			// null and adds no alert.
			alerts.enabled = false;
			Assert.Null(alerts.CreateAlertInstance(alerts.transform.GetChild(0).gameObject, "message", "title", null, 1f));
			Assert.Equal(0, alerts.ActiveAlertCount);
		}
	}

	[Fact]
	public void Credits_OpenAtTheTop_AfterBeingScrolled()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			game.Click("CreditsButton");
			game.Wait(0.5f);
			Assert.Equal("CreditsScreen", game.ScreenName);
			ScrollView credits = UnityEngine.Object.FindObjectOfType<CreditsScreen>().GetComponentInChildren<ScrollView>();
			// A ScrollValue of (0, 1) is the top of the list, and the fling must move y below 1.
			Assert.Equal(new Vector2(0f, 1f), credits.ScrollValue);

			Fling(game, credits);
			float flung = credits.ScrollValue.y;
			Assert.True(flung < 1f);

			game.Click("BackButton");
			game.Wait(0.5f);
			game.Click("CreditsButton");
			// One frame after reopening, the credits are already back at the top.
			game.Frames(1);
			Assert.Equal(new Vector2(0f, 1f), credits.ScrollValue);

			// With the game's time stopped (as the revive screen stops it) the fling slows just the same.
			GameManager.Instance.timeScale = 0f;
			Fling(game, credits);
			Assert.Equal(0f, Time.timeScale);
			// The second fling ends at the same y as the first, to three decimal places, while
			// Time.timeScale stays 0, so the scroll keeps slowing down with game time stopped.
			Assert.Equal(flung, credits.ScrollValue.y, 3);
		}
	}

	/// <summary>
	/// Presses at (100, 100), drags up 2 pixels over one frame and releases, sending pointer down
	/// and up events straight to the list; the three-second wait lets the fling run out before the
	/// value is read.
	/// </summary>
	static void Fling(GameHarness game, ScrollView list)
	{
		Input.SetMouse(new Vector3(100f, 100f, 0f), true);
		ExecuteEvents.Execute(list.gameObject, new PointerEventData(null), ExecuteEvents.pointerDownHandler);
		game.Frames(1);
		Input.SetMouse(new Vector3(100f, 102f, 0f), true);
		game.Frames(1);
		Input.SetMouse(new Vector3(100f, 102f, 0f), false);
		ExecuteEvents.Execute(list.gameObject, new PointerEventData(null), ExecuteEvents.pointerUpHandler);
		game.Wait(3f);
	}

	[Fact]
	public void Screenshot_FromTheGarage_WritesAPngOfTheRequestedSize_AndSignals()
	{
		using (var game = GameHarness.ReturningPlayer(wait: 0f))
		{
			game.Wait(2f);
			game.Click("GarageButton");
			game.Wait(0.5f);
			string taken = null;
			// The callback records the file name it is given, so a null afterwards means no signal
			// came.
			ScreenshotHelper.sigScreenshotTaken = file => taken = file;
			Transient.SetBool("DEVELOPMENT_BUILD", true);
			game.Frames(1);

			// The grid screenshot for the garage car is written as CAR_ROOKIE.png in the data
			// folder and signalled with that path.
			game.Click("GridScreenshotsButton");
			game.Frames(3);

			string expected = Path.Combine(game.DataFolder, "CAR_ROOKIE.png");
			Assert.Equal(expected, taken);
			// LoadImage replaces the 2x2 placeholder with the PNG's own size, so the width and
			// height read back come from the file.
			var image = new Texture2D(2, 2);
			Assert.True(image.LoadImage(File.ReadAllBytes(expected)));
			Assert.Equal(256, image.width);
			Assert.Equal(256, image.height);
			ScreenshotHelper.sigScreenshotTaken = null;
		}
	}

	[Fact]
	public void Screenshot_WithoutASize_KeepsTheScreenSizeAndDoesNotSignal_AndAMissingFileIsReported()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			string taken = null;
			ScreenshotHelper.sigScreenshotTaken = file => taken = file;
			string file = Path.Combine(game.DataFolder, "shot.png");
			// The text already in the file must be overwritten by a valid PNG.
			File.WriteAllText(file, "old");
			// The camera's current target texture is kept to check the shot gives the same one
			// back.
			RenderTexture target = Camera.main.targetTexture;

			ScreenshotHelper.TakeScreenShot(file, Camera.main);
			game.Frames(3);

			var image = new Texture2D(2, 2);
			Assert.True(image.LoadImage(File.ReadAllBytes(file)));
			Assert.Equal(Screen.width, image.width);
			Assert.Equal(Screen.height, image.height);
			// With no size given the image keeps the screen size and the callback is not called.
			Assert.Null(taken);
			Assert.Same(target, Camera.main.targetTexture);

			string missing = Path.Combine(game.DataFolder, "missing.png");
			// Resizing a file that does not exist logs its path and creates no file.
			string log = GameHarness.CaptureLog(() => ScreenshotHelper.ResizeImageFile(missing, 10, 10));
			Assert.Contains("ResizeImageFile - " + missing + " does not exist", log);
			Assert.False(File.Exists(missing));
			ScreenshotHelper.sigScreenshotTaken = null;
		}
	}

	[Fact]
	public void Screenshot_FromACamera_TwiceInOneFrameOrIntoAMissingFolder_GivesTheCameraItsTargetBack()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			Camera camera = new GameObject("Shot Camera").AddComponent<Camera>();
			string first = Path.Combine(game.DataFolder, "first.png");
			string second = Path.Combine(game.DataFolder, "second.png");

			// Two shots from one camera in the same frame are both written, and the camera's
			// target texture is null again afterwards.
			ScreenshotHelper.TakeScreenShot(first, camera);
			ScreenshotHelper.TakeScreenShot(second, camera);
			game.Frames(3);
			Assert.True(File.Exists(first) && File.Exists(second));
			Assert.Null(camera.targetTexture);

			string log = GameHarness.CaptureLog(() =>
			{
				// A path inside a folder that does not exist makes the write log
				// DirectoryNotFoundException, and the camera still gets its null target back.
				ScreenshotHelper.TakeScreenShot(Path.Combine(game.DataFolder, "missing", "shot.png"), camera);
				game.Frames(2);
			});
			Assert.Contains("DirectoryNotFoundException", log);
			Assert.Null(camera.targetTexture);
		}
	}

	[Fact]
	public void Screenshot_WithoutACamera_CapturesTheScreen_AndWithASizeResizesItAndSignals()
	{
		using (var game = new GameHarness())
		{
			game.Wait(3f);
			string taken = null;
			ScreenshotHelper.sigScreenshotTaken = file => taken = file;
			string screen = Path.Combine(game.DataFolder, "screen.png");
			string small = Path.Combine(game.DataFolder, "small.png");

			// Without a camera the screen itself is captured; only the call that asks for 64 by 32
			// is resized and signals, so taken ends as the small file.
			ScreenshotHelper.TakeScreenShot(screen, null);
			ScreenshotHelper.TakeScreenShot(small, null, 64, 32);
			game.Frames(3);

			var image = new Texture2D(2, 2);
			Assert.True(image.LoadImage(File.ReadAllBytes(screen)));
			Assert.Equal(new Vector2(Screen.width, Screen.height), new Vector2(image.width, image.height));
			Assert.True(image.LoadImage(File.ReadAllBytes(small)));
			Assert.Equal(new Vector2(64f, 32f), new Vector2(image.width, image.height));
			Assert.Equal(small, taken);
			ScreenshotHelper.sigScreenshotTaken = null;
		}
	}
}
