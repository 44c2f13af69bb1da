/*
 * Checks the options screen: the sound, voice, camera, quality and cloud-save toggles and that
 * they survive a restart, the hidden expo mode switch, progress reset, and language switching with
 * its fallbacks. Most tests begin at the options screen through StartAtOptions and then read
 * engine state directly, using reflection for private mixer and achievement fields. Handing one
 * harness's DataFolder to a new harness stands for a restart with the same saved data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class OptionsTests
{
	/// <summary>
	/// A dataFolder from an earlier harness reuses its saved data, while null starts fresh; the
	/// options screen is asserted before the harness is handed back for the caller to dispose.
	/// </summary>
	static GameHarness StartAtOptions(string dataFolder = null)
	{
		var game = new GameHarness(dataFolder);
		game.Wait(2f);
		game.Click("OptionsButton");
		game.Wait(0.5f);
		Assert.Equal("OptionsScreen", game.ScreenName);
		return game;
	}

	static float Mixer(Component manager, string field, string parameter)
	{
		// Reads a private AudioMixer field by name through reflection and returns the named
		// exposed parameter; GetFloat returning false fails the test at once.
		AudioMixer mixer = (AudioMixer)manager.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
		float value;
		Assert.True(mixer.GetFloat(parameter, out value));
		return value;
	}

	static GameObject Clouds()
	{
		// Returns the first child of the TOD_Sky object, whose active state the toggle test
		// follows.
		return Object.FindObjectOfType<TOD_Sky>().transform.GetChild(0).gameObject;
	}

	/// <summary>A label of the message box on show, whichever pooled copy shows it.</summary>
	static string Box(GameHarness game, string label)
	{
		// Matches any pooled copy of the box, and SingleOrDefault fails the test if two boxes show
		// the same label at once.
		return game.Labels().Where(l => l.Key.Contains("/Message Box") && l.Key.EndsWith("/" + label)).Select(l => l.Value).SingleOrDefault();
	}

	static VOGuyManager VoGuy()
	{
		return Object.FindObjectOfType<VOGuyManager>();
	}

	/// <summary>
	/// Three taps show no question; the fourth asks "Expo mode?", and Yes turns expo mode on,
	/// leaving the box that follows open for the caller.
	/// </summary>
	static void EnableExpoMode(GameHarness game)
	{
		for (int tap = 0; tap < 3; tap++)
		{
			game.Click("ExpoModeButton");
		}
		Assert.DoesNotContain("YesButton", game.ButtonNames());
		game.Click("ExpoModeButton");
		game.Wait(0.5f);
		Assert.Equal("Expo mode?", Box(game, "Title"));
		game.Click("YesButton");
		game.Wait(0.5f);
	}

	[Fact]
	public void Toggles_ChangeEachSetting_WhichSurvivesARestart()
	{
		string dataFolder;
		using (var game = StartAtOptions())
		{
			dataFolder = game.DataFolder;
			// 0 is the full mixer level, and each Off button must bring its mixer down to -80.
			Assert.Equal(0f, Mixer(SFXManager.Instance, "_sfxMixer", "SFXVolume"));
			Assert.True(Clouds().activeSelf);

			// TakedownCamerasButton and CloudSaveButton flip their setting, so clicking them again
			// in the second run turns them back on.
			foreach (string button in new[] { "SfxOffButton", "MusicOffButton", "VoiceOffButton", "TakedownCamerasButton", "QualityLowButton", "CloudSaveButton" })
			{
				game.Click(button);
			}

			Assert.False(SFXManager.Instance.SFXEnabled);
			Assert.Equal(-80f, Mixer(SFXManager.Instance, "_sfxMixer", "SFXVolume"));
			Assert.False(MusicManager.Instance.MusicEnabled);
			Assert.Equal(-80f, Mixer(MusicManager.Instance, "_musicMixer", "MusicVolume"));
			Assert.False(VoGuy().IsEnabled);
			Assert.False(PrefsManager.GetBool("UseTakedownCameras", true));
			Assert.Equal(0, QualityManager.Instance.Quality);
			// The quality label shows the quality level as a number.
			Assert.Equal("0", game.Label("OptionsScreen/Quality"));
			Assert.False(Clouds().activeSelf);
			Assert.False(CloudManager.Enabled);
		}

		// A new harness on the same data folder acts as a restart, and every setting must still be
		// off.
		using (var game = StartAtOptions(dataFolder))
		{
			Assert.False(SFXManager.Instance.SFXEnabled);
			Assert.Equal(-80f, Mixer(SFXManager.Instance, "_sfxMixer", "SFXVolume"));
			Assert.False(MusicManager.Instance.MusicEnabled);
			Assert.Equal(-80f, Mixer(MusicManager.Instance, "_musicMixer", "MusicVolume"));
			Assert.False(VoGuy().IsEnabled);
			Assert.False(PrefsManager.GetBool("UseTakedownCameras", true));
			Assert.Equal(0, QualityManager.Instance.Quality);
			Assert.False(Clouds().activeSelf);
			Assert.False(CloudManager.Enabled);

			foreach (string button in new[] { "SfxOnButton", "MusicOnButton", "VoiceOnButton", "TakedownCamerasButton", "QualityHighButton", "CloudSaveButton" })
			{
				game.Click(button);
			}

			Assert.Equal(0f, Mixer(SFXManager.Instance, "_sfxMixer", "SFXVolume"));
			Assert.Equal(0f, Mixer(MusicManager.Instance, "_musicMixer", "MusicVolume"));
			Assert.True(VoGuy().IsEnabled);
			Assert.True(PrefsManager.GetBool("UseTakedownCameras", false));
			Assert.True(Clouds().activeSelf);
			Assert.True(CloudManager.Enabled);
		}
	}

	[Fact]
	public void ExpoMode_AsksOnTheFourthTap_AndOnYesMakesHomeTheFirstScreen()
	{
		string dataFolder;
		using (var game = new GameHarness())
		{
			dataFolder = game.DataFolder;
			game.Wait(1f);
			// The tutorial is marked done in a first run, and the second run opens on the start
			// screen.
			TutorialManager.Instance.SetIsCompleted(true);
		}

		using (var game = new GameHarness(dataFolder))
		{
			game.Wait(2f);
			Assert.Equal("StartScreen", game.ScreenName);
			game.Click("OptionsButton");
			game.Wait(0.5f);

			EnableExpoMode(game);

			Assert.True(GameManager.Instance.ExpoModeEnabled);
			Assert.Equal("Expo mode on", Box(game, "Title"));
			Assert.Equal("Expo mode is on.", Box(game, "Message"));
			// Expo mode gives infinite race tokens, marks every vehicle purchased and unlocks
			// every race.
			Assert.True(PrefsManager.GetSecuredBool("INFINITE_RACE_TOKENS", false));
			Assert.All(VehicleManager.Instance.VehicleInfos, v => Assert.True(v.IsPurchased));
			Assert.All(RaceManager.Instance.Races, r => Assert.False(r.IsLocked));
			game.Click("YesButton");
			game.Wait(0.5f);

			// With expo mode on, Back from the screen after Play leads to the home screen.
			game.Click("BackButton");
			game.Wait(0.5f);
			Assert.Equal("StartScreen", game.ScreenName);
			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("BackButton");
			game.Wait(0.5f);
			Assert.Equal("HomeScreen", game.ScreenName);
		}
	}

	[Fact]
	public void ExpoMode_StaysOffWhenTheAnswerIsNo_AndAsksAgainOnTheNextTap()
	{
		using (var game = StartAtOptions())
		{
			// Four taps in a row open the question; No leaves expo mode off and not every vehicle
			// bought, and a single later tap asks again.
			for (int tap = 0; tap < 4; tap++)
			{
				game.Click("ExpoModeButton");
			}
			game.Wait(0.5f);
			game.Click("NoButton");
			game.Wait(0.5f);

			Assert.False(GameManager.Instance.ExpoModeEnabled);
			Assert.DoesNotContain("YesButton", game.ButtonNames());
			Assert.False(VehicleManager.Instance.VehicleInfos.All(v => v.IsPurchased));

			game.Click("ExpoModeButton");
			game.Wait(0.5f);
			Assert.Equal("Expo mode?", Box(game, "Title"));
		}
	}

	[Fact]
	public void Reset_AsksFirst_AndOnYesGivesBackANewPlayersProgress()
	{
		using (var game = StartAtOptions())
		{
			// EnableExpoMode leaves its confirmation box open, so Yes dismisses it here.
			EnableExpoMode(game);
			game.Click("YesButton");
			game.Wait(0.5f);
			// The starting 2000 plus 3000 gives the 5000 checked after No.
			GameManager.Instance.player.IncrementCash(3000);
			// The private achievement list is read by reflection; at least one achievement is
			// earned by this point.
			List<AchievementProxy> achievements = (List<AchievementProxy>)typeof(SocialManager).GetField("_achievements", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SocialManager.Instance);
			Assert.Contains(achievements, a => a.IsEarned);

			game.Click("ResetButton");
			game.Wait(0.5f);
			Assert.Equal("Reset progress?", Box(game, "Title"));
			game.Click("NoButton");
			game.Wait(0.5f);

			Assert.Equal(5000, GameManager.Instance.player.Cash);
			Assert.All(RaceManager.Instance.Races, r => Assert.False(r.IsLocked));

			game.Click("ResetButton");
			game.Wait(0.5f);
			game.Click("YesButton");
			game.Wait(0.5f);

			Assert.Equal("Reset", Box(game, "Title"));
			Assert.Equal("Your progress has been reset.", Box(game, "Message"));
			// Reset gives a new player's state: 2000 cash, only CAR_ROOKIE owned, only the first
			// of three races unlocked, the cars-purchased stat at zero and no achievement earned.
			Assert.Equal(2000, GameManager.Instance.player.Cash);
			Assert.False(PrefsManager.GetSecuredBool("INFINITE_RACE_TOKENS", false));
			Assert.Equal(new[] { "CAR_ROOKIE" }, VehicleManager.Instance.VehicleInfos.Where(v => v.IsPurchased).Select(v => v.Id));
			Assert.Equal(new[] { false, true, true }, RaceManager.Instance.Races.Select(r => r.IsLocked));
			Assert.Equal(0f, StatsManager.ValueForStat("LIFETIME.STAT_CARS_PURCHASED"));
			Assert.DoesNotContain(achievements, a => a.IsEarned);
		}
	}

	[Fact]
	public void LanguageButton_SwitchesEveryLabelToTheOtherLanguageAndBack()
	{
		using (var game = StartAtOptions())
		{
			// Empty labels are left out so both languages are compared over the same set of keys.
			Dictionary<string, string> english = game.Labels().Where(l => l.Value != "").ToDictionary(l => l.Key, l => l.Value);
			Assert.Equal("Sound effects", english["UI/OptionsScreen/SfxLabel"]);
			Assert.Equal("Language: English", english["UI/OptionsScreen/LanguageLabel"]);

			game.Click("LanguageButton");
			game.Wait(0.1f);
			Dictionary<string, string> french = game.Labels().Where(l => l.Value != "").ToDictionary(l => l.Key, l => l.Value);
			Assert.Equal("fr", LocalizationManager.Instance.Language);
			Assert.Equal(english.Keys.OrderBy(k => k), french.Keys.OrderBy(k => k));
			// Every label except Quality must differ in French.
			Assert.All(english.Where(l => l.Key != "UI/OptionsScreen/Quality"), l => Assert.NotEqual(l.Value, french[l.Key]));
			Assert.Equal("Effets sonores", french["UI/OptionsScreen/SfxLabel"]);
			Assert.Equal("Langue : Français", french["UI/OptionsScreen/LanguageLabel"]);

			game.Click("LanguageButton");
			game.Wait(0.1f);
			Assert.Equal("en-US", LocalizationManager.Instance.Language);
			// Switching back restores exactly the English labels.
			Assert.Equal(english, game.Labels().Where(l => l.Value != "").ToDictionary(l => l.Key, l => l.Value));
		}
	}

	[Fact]
	public void Labels_ShowTheIdsTheGameWrites_Localised_AndLookupsFallBackForMissingIdsAndColumns()
	{
		using (var game = new GameHarness())
		{
			game.Wait(2f);
			game.Click("StoreButton");
			game.Wait(0.5f);

			List<string> texts = Object.FindObjectsOfType<TypogenicText>().Where(t => t.isActiveAndEnabled).Select(t => t.Text).ToList();
			Assert.Contains("Infinite tokens", texts);
			// The store shows the localised text, never the id.
			Assert.DoesNotContain("IAP_RACE_TOKENS_INFINITE", texts);
			// Cash is shown with a thousands separator.
			Assert.Equal("2,000", game.Label("StoreScreen/Cash"));

			// An unknown id comes back unchanged, and in German, which has no text for this id,
			// the English text is used.
			Assert.Equal("NO_SUCH_ID", LocalizationManager.Localize("NO_SUCH_ID"));
			LocalizationManager.Instance.SetLanguage("de");
			Assert.Equal("Infinite tokens", LocalizationManager.Localize("IAP_RACE_TOKENS_INFINITE"));
		}
	}

	[Fact]
	public void Language_OnAPolishDevice_IsPolish_AndLabelsFallBackToTheFirstLanguage()
	{
		using (var game = new GameHarness())
		{
			// The system language is set before startup so the game picks Polish, while the token
			// label still shows the first language's text.
			Application.systemLanguage = SystemLanguage.Polish;
			game.Wait(3f);

			Assert.Equal("pl", LocalizationManager.Instance.Language);
			Assert.Equal("3 tokens", game.Label("HomeScreen/RaceTokens"));
		}
	}
}
