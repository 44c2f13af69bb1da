/*
 * Starts the game as a new player. One test checks the splash screen and the home screen with the
 * starting cash, tokens and car; the other removes the analytics tracker and checks that startup
 * and the session events still run without an exception.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void Start_ShowsSplashThenHomeScreen_ForAFreshPlayer()
	{
		using (var game = new GameHarness())
		{
			Assert.Equal("LOADING", game.Label("Splash/LoadingScreen/Title"));

			game.Wait(3f);

			Assert.Equal("HomeScreen", game.ScreenName);
			Assert.Contains("TutorialButton", game.ButtonNames());
			Assert.Equal(2000, GameManager.Instance.player.Cash);
			Assert.Equal(3, GameManager.Instance.player.RaceTokens);
			Assert.Equal("CAR_ROOKIE", GameManager.Instance.PlayerProxy.VehicleSetup.id);
			Assert.Equal("2,000", game.Label("HomeScreen/Cash"));
		}
	}

	[Fact]
	public void Start_WithoutAnAnalyticsTracker_DropsTheEventsAndSessionsRunOn()
	{
		using (var game = new GameHarness())
		{
			// Up to 600 frames are run until the analytics singleton exists, so the tracker
			// component is in the scene when it is destroyed.
			for (int i = 0; i < 600 && Analytics.Instance == null; i++)
			{
				game.Frames(1);
			}
			UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<GoogleAnalyticsV4>());

			string log = GameHarness.CaptureLog(() =>
			{
				game.Wait(3f);
				StatsManager.OnSessionStart();
				StatsManager.OnSessionFinish();
			});

			Assert.DoesNotContain("Exception", log);
			Assert.Equal("HomeScreen", game.ScreenName);
		}
	}
}
