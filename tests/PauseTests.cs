/*
 * Checks pausing during races: the pause screen, time scale and car movement, quitting from pause,
 * pausing during the race intro, system pauses from Engine.ApplicationPause and repeated taps.
 * Each test starts as a returning player, reaches a race with StartRace or StartRaceToHud, and
 * reads PauseManager, RaceManager and GameManager state.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PauseTests
{
	/// <summary>Starts the first race from the start screen and waits for its intro countdown.</summary>
	static void StartRace(GameHarness game)
	{
		game.Click("PlayButton");
		game.Wait(1f);
		game.Click("StartRaceButton");
		game.WaitForScreen(8f, "RaceIntroScreen");
	}

	/// <summary>
	/// Goes on from the intro until the HUD screen shows, then waits half a second more.
	/// </summary>
	static void StartRaceToHud(GameHarness game)
	{
		StartRace(game);
		game.WaitForScreen(10f, "HUDScreen");
		game.Wait(0.5f);
	}

	/// <summary>
	/// Distance the player's car has covered, used to tell whether it moves while paused.
	/// </summary>
	static float CarDistance
	{
		get { return GameManager.Instance.PlayerProxy.Distance; }
	}

	[Fact]
	public void Pause_InARace_ShowsThePauseScreenAndStopsTheCar_ResumeBringsBackTheHudAndTheCarMovesOn()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			StartRaceToHud(game);
			Assert.True(GameManager.Instance.playerControls.activeSelf);

			game.Click("PauseButton");
			game.Wait(0.5f);

			Assert.Equal("PauseScreen", game.ScreenName);
			Assert.Equal(new[] { "QuitButton", "ResumeButton" }, game.ButtonNames().OrderBy(n => n).ToArray());
			Assert.True(PauseManager.IsGamePaused);
			Assert.Equal(0f, Time.timeScale);
			Assert.False(GameManager.Instance.playerControls.activeSelf);
			// Two seconds with time stopped leave the distance unchanged.
			float distance = CarDistance;
			game.Wait(2f);
			Assert.Equal(distance, CarDistance);

			game.Click("ResumeButton");
			game.Wait(0.5f);

			Assert.Equal("HUDScreen", game.ScreenName);
			Assert.Contains("PauseButton", game.ButtonNames());
			Assert.DoesNotContain("ResumeButton", game.ButtonNames());
			Assert.False(PauseManager.IsPaused);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(GameManager.Instance.playerControls.activeSelf);
			// After resuming the car goes on by more than 5 units.
			Assert.True(CarDistance > distance + 5f);
		}
	}

	[Fact]
	public void Quit_FromThePauseScreen_NoLeavesTheRunPaused_YesFinishesItCancelledOnRaceSelect()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			StartRaceToHud(game);
			game.Click("PauseButton");
			// Quit is clicked straight after Pause, with no wait between.
			game.Click("QuitButton");
			game.Wait(0.5f);
			// The quit question appears in the first pooled box, Message Box (0).
			Assert.Equal("Quit?", game.Label("Message Box (0)/Title"));

			game.Click("NoButton");
			game.Wait(0.5f);

			Assert.Equal("PauseScreen", game.ScreenName);
			Assert.True(PauseManager.IsGamePaused);
			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			Assert.Null(game.Label("Message Box (0)/Title"));

			game.Click("QuitButton");
			game.Wait(0.5f);
			// Yes ends the session as Cancelled with no error logged, returns to race select with
			// time running and removes the bot racers.
			string log = GameHarness.CaptureLog(() =>
			{
				game.Click("YesButton");
				game.Wait(1f);
			});

			Assert.Contains("Session Finished - Race result=Cancelled", log);
			Assert.DoesNotContain("Error", log);
			Assert.Equal("RaceSelectScreen", game.ScreenName);
			Assert.False(PauseManager.IsPaused);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.False(RaceManager.Instance.IsRaceActive);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<VehicleProxy>(), p => p.proxyName == "BotRacer");
		}
	}

	[Fact]
	public void PauseDuringTheIntro_ResumeStillStartsTheRace_AndQuittingLeavesNoRaceRunning()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			StartRace(game);
			game.Click("PauseButton");
			game.Wait(1f);

			// The pause screen hid the intro, which must not start the race.
			Assert.Equal("PauseScreen", game.ScreenName);
			Assert.False(RaceManager.Instance.IsRaceActive);
			Assert.False(GameManager.Instance.playerControls.activeSelf);

			// Resuming from the intro pause still starts the race and gives back the controls.
			string log = GameHarness.CaptureLog(() =>
			{
				game.Click("ResumeButton");
				game.WaitForScreen(10f, "HUDScreen");
				game.Wait(0.5f);
			});

			Assert.DoesNotContain("Error", log);
			Assert.True(RaceManager.Instance.IsRaceActive);
			Assert.True(GameManager.Instance.playerControls.activeSelf);
		}

		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			StartRace(game);
			game.Click("PauseButton");
			game.Click("QuitButton");
			game.Wait(0.5f);
			// Quitting during the intro cancels the session without logging race competitor output
			// or exceptions.
			string log = GameHarness.CaptureLog(() =>
			{
				game.Click("YesButton");
				game.Wait(2f);
			});

			Assert.Contains("Session Finished - Race result=Cancelled", log);
			Assert.DoesNotContain("Race Competitor", log);
			Assert.DoesNotContain("Exception", log);
			Assert.Equal("RaceSelectScreen", game.ScreenName);
			Assert.False(RaceManager.Instance.IsRaceActive);
			Assert.Null(game.Label("RaceIntroScreen/RaceName"));
		}
	}

	[Fact]
	public void SystemPause_OutsideARunOnlyStopsTime_InARunOpensThePauseScreenThatStaysOnResume()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			// Outside a run a system pause stops time but opens no pause screen, and ending it
			// starts time again.
			Engine.ApplicationPause(true);
			game.Frames(1);

			Assert.Equal("StartScreen", game.ScreenName);
			Assert.True(PauseManager.IsSystemPaused);
			Assert.False(PauseManager.IsGamePaused);
			Assert.Equal(0f, Time.timeScale);

			Engine.ApplicationPause(false);
			game.Frames(1);

			Assert.Equal("StartScreen", game.ScreenName);
			Assert.False(PauseManager.IsPaused);
			Assert.Equal(1f, Time.timeScale);

			StartRaceToHud(game);
			// In a race the system pause opens the game pause screen, and ending the system pause
			// leaves the game paused with the car still.
			Engine.ApplicationPause(true);
			game.Wait(0.5f);

			Assert.Equal("PauseScreen", game.ScreenName);
			Assert.True(PauseManager.IsGamePaused);
			float distance = CarDistance;

			Engine.ApplicationPause(false);
			game.Wait(1f);

			Assert.Equal("PauseScreen", game.ScreenName);
			Assert.True(PauseManager.IsGamePaused);
			Assert.False(PauseManager.IsSystemPaused);
			Assert.Equal(distance, CarDistance);
		}
	}

	[Fact]
	public void DoubleTaps_OnPauseAndResume_OnlyWarn_AndOneResumeEndsThePause()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			StartRaceToHud(game);

			// The HUD is still fading out when the second tap lands.
			string log = GameHarness.CaptureLog(() =>
			{
				game.Click("PauseButton");
				game.Click("PauseButton");
			});
			// Each second tap only logs a warning, and one Resume ends the pause.
			Assert.Contains("Warning: PauseManager.Pause called when already paused", log);
			game.Wait(0.5f);
			Assert.Equal("PauseScreen", game.ScreenName);

			log = GameHarness.CaptureLog(() =>
			{
				game.Click("ResumeButton");
				game.Click("ResumeButton");
			});
			Assert.Contains("Warning: PauseManager.Resume called when already resumed", log);
			game.Wait(0.5f);

			Assert.Equal("HUDScreen", game.ScreenName);
			Assert.False(PauseManager.IsPaused);
			Assert.Equal(1f, Time.timeScale);
		}
	}
}
