/*
 * Exercises UI and world widgets in a running game. `Build` creates a bare shape object,
 * configures it, and runs one engine frame so the shape fills its mesh. Tests then count vertices
 * and triangles against the settings. `InUI` and `InWorld` search inactive children too and
 * require exactly one match, so hidden screens and world parts can be reached by name. Several
 * checks run no frame after changing a stat or flag, which shows those widgets react to the change
 * signal itself. Others destroy widgets and inspect signal invocation lists to check that
 * listeners are removed.
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Core.Tools.UIShapes;
using UnityEngine;
using Xunit;

public class WidgetTests
{
	static GameHarness StartAtHome()
	{
		var game = new GameHarness();
		// Three seconds brings a new game to the home screen. The caller owns and disposes the
		// harness.
		game.Wait(3f);
		return game;
	}

	/// <summary>A part of the UI by name, shown or not.</summary>
	static T InUI<T>(string name) where T : Component
	{
		// Searches the hud screen's parent, so every screen under the same UI root is reachable.
		// `Single` throws on zero or several matches.
		return GameManager.Instance.hudScreen.transform.parent.GetComponentsInChildren<T>(true).Single(c => c.name == name);
	}

	/// <summary>A part of the world by name, shown or not.</summary>
	static T InWorld<T>(string name) where T : Component
	{
		return GameManager.Instance.world.GetComponentsInChildren<T>(true).Single(c => c.name == name);
	}

	[Fact]
	public void Race_CountsDown321GoOnTheIntro_ThenShowsRacePositions()
	{
		using (var game = StartAtHome())
		{
			GameManager.Instance.OnStartRace();
			// Polls for the intro screen for at most 600 frames.
			for (int i = 0; i < 600 && game.ScreenName != "RaceIntroScreen"; i++)
			{
				game.Frames(1);
			}
			Assert.Equal("RaceIntroScreen", game.ScreenName);

			var countdown = new List<string>();
			for (int i = 0; i < 300 && game.Label("RaceIntroScreen/Countdown") != null; i++)
			{
				string text = game.Label("RaceIntroScreen/Countdown");
				// Records only non-empty texts that differ from the last one recorded, so a number
				// held for many frames appears once. The loop ends when the label is gone or after
				// 300 frames.
				if (text != "" && (countdown.Count == 0 || countdown[countdown.Count - 1] != text))
				{
					countdown.Add(text);
				}
				game.Frames(1);
			}
			Assert.Equal(new[] { "3", "2", "1", "GO!" }, countdown);
			Assert.True(RaceManager.Instance.IsRaceActive);

			for (int i = 0; i < 900 && game.ScreenName != "HUDScreen"; i++)
			{
				game.Frames(1);
			}
			game.Frames(2);
			// The position reads `#1` to `#4`, and the vehicle's own HUD shows the same text.
			Assert.Matches("^#[1-4]$", game.Label("HUDScreen/Position"));
			Assert.Equal(game.Label("HUDScreen/Position"), game.Label("Player/Vehicle HUD/Position"));
		}
	}

	static Mesh Build<T>(Vector2 size, System.Action<T> configure) where T : UIShape
	{
		var go = new GameObject(typeof(T).Name);
		// The rect size becomes the shape's size.
		go.AddComponent<RectTransform>().sizeDelta = size;
		// Configured before the frame runs, so the first mesh already reflects the settings.
		configure(go.AddComponent<T>());
		Engine.Frame(GameHarness.FrameTime);
		// Returns the shared mesh itself. Later frames rewrite it in place, which the radius test
		// relies on when it reads the same mesh again.
		return go.GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void Shapes_FillTheirMeshes_WithTheVerticesAndTrianglesTheirSettingsAskFor()
	{
		using (var game = StartAtHome())
		{
			Mesh circle = Build<UICircle>(new Vector2(50f, 50f), s => s.Sides = 12);
			// 12 sides give 14 vertices and 12 triangles, one triangle per side.
			Assert.Equal(14, circle.vertexCount);
			Assert.Equal(12, circle.triangles.Length / 3);

			Mesh ring = Build<UICircleBorder>(new Vector2(50f, 50f), s => s.Sides = 12);
			// The ring has 26 vertices, 2 × (12 + 1), and two triangles per side, 24.
			Assert.Equal(26, ring.vertexCount);
			Assert.Equal(24, ring.triangles.Length / 3);

			Mesh quad = Build<UIQuad>(new Vector2(100f, 20f), s => { });
			Assert.Equal(4, quad.vertexCount);
			Assert.Equal(2, quad.triangles.Length / 3);

			Mesh roundRect = Build<UIRoundRect>(new Vector2(100f, 40f), s => s.steps = 6);
			// 6 steps give 7 points per corner: 4 × 7 + 2 = 30 vertices and 28 triangles.
			Assert.Equal(4 * 7 + 2, roundRect.vertexCount);
			Assert.Equal(4 * 7, roundRect.triangles.Length / 3);

			Mesh line = Build<UILine>(new Vector2(100f, 10f), s => s.Positions = new List<Vector2> { Vector2.zero, new Vector2(50f, 0f), new Vector2(100f, 20f) });
			// Three points make 6 vertices, two per point, and 4 triangles, two per segment.
			Assert.Equal(6, line.vertexCount);
			Assert.Equal(4, line.triangles.Length / 3);

			Mesh editable = Build<UIEditableLine>(new Vector2(100f, 10f), s => { });
			Assert.Equal(4, editable.vertexCount);
			Assert.Equal(2, editable.triangles.Length / 3);

			Mesh border = Build<UIRoundRectBorder>(new Vector2(100f, 40f), s => { s.steps = 3; s.BorderColor = Color.white; });
			// With 3 steps each corner has 4 points. The border strip has 2 × 16 + 2 = 34 vertices
			// and 32 triangles, and the fill 1 + 16 + 1 = 18 vertices and 16 triangles, for totals
			// of 52 and 48.
			Assert.Equal(2 * (4 * 4) + 2 + (1 + 4 * 4 + 1), border.vertexCount);
			Assert.Equal((2 * (4 * 4) + 2 - 2) + (4 * 4), border.triangles.Length / 3);

			// With a clear border only the fill is drawn.
			Mesh fillOnly = Build<UIRoundRectBorder>(new Vector2(100f, 40f), s => s.steps = 3);
			// Without a border colour set, only the 18 fill vertices remain.
			Assert.Equal(1 + 4 * 4 + 1, fillOnly.vertexCount);
		}
	}

	[Fact]
	public void Shapes_ClampRadiiAndSteps_AndLinesNeedTwoPoints()
	{
		using (var game = StartAtHome())
		{
			// Radii are capped at half the shorter side: a 100x40 rect draws corners of radius 20.
			Mesh capped = Build<UIRoundRect>(new Vector2(100f, 40f), s => s.groupRadius = 50f);
			Assert.All(capped.vertices, v => Assert.True(Mathf.Abs(v.x) <= 50.001f && Mathf.Abs(v.y) <= 20.001f));
			Assert.Equal(new Vector3(50f, 0f, 0f), capped.vertices[1]);
			// The shorter side is 40, so the radius is capped at 20. The top-right arc then meets
			// the top edge at x = 50 − 20 = 30, y = 20.
			Assert.Equal(new Vector3(30f, 20f, 0f), capped.vertices[11]);

			// Negative radii are clamped to zero (a square corner), steps below one to one.
			UIRoundRect square = null;
			Mesh squared = Build<UIRoundRect>(new Vector2(100f, 40f), s => { square = s; s.groupRadius = -5f; s.radiusUpLeft = -5f; s.steps = 0; });
			Assert.Equal(0f, square.groupRadius);
			Assert.Equal(0f, square.radiusUpLeft);
			Assert.Equal(1, square.steps);
			// Steps clamped to 1 give 2 points per corner: 4 × 2 + 2 = 10 vertices.
			Assert.Equal(4 * 2 + 2, squared.vertexCount);
			Assert.Contains(new Vector3(-50f, 20f, 0f), squared.vertices);

			// A changed group radius sets every corner; otherwise a corner keeps its own radius.
			UIRoundRect shape = null;
			Mesh own = Build<UIRoundRect>(new Vector2(100f, 40f), s => shape = s);
			// A corner's default radius is 10.
			Assert.Equal(10f, shape.radiusUpLeft);
			shape.radiusUpLeft = 0f;
			shape.color = Color.red;
			game.Frames(1);
			// Setting one corner's radius to 0 puts a sharp corner at (−50, 20) in the same mesh.
			Assert.Contains(new Vector3(-50f, 20f, 0f), own.vertices);
			shape.groupRadius = 5f;
			shape.color = Color.blue;
			game.Frames(1);
			// Setting the group radius overwrites the corner's own 0.
			Assert.Equal(5f, shape.radiusUpLeft);
			Assert.DoesNotContain(new Vector3(-50f, 20f, 0f), own.vertices);

			Mesh single = Build<UIEditableLine>(new Vector2(100f, 10f), s => s.Positions = new List<Vector2> { Vector2.zero });
			// One point gives no triangles, and no points give no vertices either.
			Assert.Empty(single.triangles);
			Mesh none = Build<UIEditableLine>(new Vector2(100f, 10f), s => s.Positions = new List<Vector2>());
			Assert.Equal(0, none.vertexCount);
			Assert.Empty(none.triangles);
		}
	}

	[Fact]
	public void DamageBars_ShowOnDamage_AndFadeOut()
	{
		using (var game = StartAtHome())
		{
			VehicleHUD hud = GameManager.Instance.player.GetComponent<VehicleHUD>();
			List<UIShape> bars = hud.damageSlider.GetComponentsInChildren<UIShape>().ToList();
			Assert.Equal(2, bars.Count);
			// Both damage bars start fully transparent.
			Assert.All(bars, b => Assert.Equal(0f, b.Alpha));

			GameManager.Instance.player.GetComponent<VehicleDamage>().TakeDamage(1f);
			game.Frames(1);
			Assert.All(bars, b => Assert.True(b.Alpha > 0.95f));
			Mesh background = bars[0].GetComponent<MeshFilter>().sharedMesh;
			// The background's own alpha is 0.5, so at full fade its mesh colour alpha falls
			// between 0.45 and 0.5.
			Assert.InRange(background.colors[0].a, 0.45f, 0.5f);

			// The background's own alpha (0.5) is scaled by the fade.
			game.Wait(1f);
			float alpha = bars[0].Alpha;
			Assert.InRange(alpha, 0.05f, 0.95f);
			// Compared to 2 decimal places.
			Assert.Equal(0.5f * alpha, background.colors[0].a, 2);
			// Five seconds after the hit, both bars are back at 0.
			game.Wait(4f);
			Assert.All(bars, b => Assert.Equal(0f, b.Alpha));

			// A fade in of no duration ends at once.
			UIQuad quad = null;
			Build<UIQuad>(new Vector2(10f, 10f), s => { quad = s; s.Alpha = 0f; s.FadeIn(0f); });
			// Checked after the single frame `Build` runs.
			Assert.Equal(1f, quad.Alpha);
		}
	}

	[Fact]
	public void Labels_FormatCashAndTips_AndTheTakedownScreenShowsItsCounts()
	{
		using (var game = StartAtHome())
		{
			Assert.Equal("2,000", game.Label("HomeScreen/Cash"));
			GameManager.Instance.player.IncrementCash(1234567);
			// 2000 + 1,234,567 = 1,236,567, with thousands separators.
			Assert.Equal("1,236,567", game.Label("HomeScreen/Cash"));

			// Outside the tutorial the interstitial shows one of the numbered tips.
			string[] tips = { LocalizationManager.Localize("TIP_1"), LocalizationManager.Localize("TIP_2"), LocalizationManager.Localize("TIP_3") };
			UIScreenManager.Instance.ShowInterstitialScreen(null, null);
			game.Frames(1);
			Assert.Contains(game.Label("InterstitialScreen/Tip"), tips);

			int needed = VehicleManager.Instance.GetVehicleInfo("CAR_BEAST").TakedownsToUnlock;
			VehicleManager.sigVehicleTakedown("CAR_BEAST", needed - 1);
			game.Frames(1);
			// With one takedown short of the goal, the count shows `needed − 1` and the unlock
			// line asks for exactly 1 more.
			Assert.Equal(string.Format(LocalizationManager.Localize("TAKEDOWN_COUNT_LABEL"), StatsManager.Instance.FormatUnitValue("UNIT_INSTANCE", needed - 1)),
				game.Label("TakedownScreen/Takedowns"));
			Assert.Equal(LocalizationManager.LocalizeFormat("TAKEDOWN_UNLOCK_CRITERIA_LABEL", StatsManager.Instance.FormatUnitValue("UNIT_TAKEDOWN", 1)),
				game.Label("TakedownScreen/Unlock"));

			// Once enough takedowns are made, the unlock line hides.
			VehicleManager.sigVehicleTakedown("CAR_BEAST", needed);
			game.Frames(1);
			Assert.Null(game.Label("TakedownScreen/Unlock"));
			Assert.NotNull(game.Label("TakedownScreen/Takedowns"));
		}
	}

	[Fact]
	public void VisibilityWidgets_FollowDemoBuildQualityAndStats()
	{
		using (var game = StartAtHome())
		{
			Assert.Null(game.Label("HomeScreen/DemoBanner"));
			// No demo banner, and the store button is present.
			Assert.Contains("StoreButton", game.ButtonNames());

			GameObject stars = InWorld<HighQualityOnly>("Stars").gameObject;
			Assert.True(stars.activeSelf);
			game.Click("OptionsButton");
			game.Click("QualityLowButton");
			// Low quality hides the stars and high quality shows them again, without a frame in
			// between.
			Assert.False(stars.activeSelf);
			game.Click("QualityHighButton");
			Assert.True(stars.activeSelf);

			UIScreen finished = InUI<UIScreen>("RaceFinishedScreen");
			StatsManager.UpdateStat("STAT_RACE_POSITION", 2);
			UIScreenManager.Instance.SetScreen(finished);
			game.Frames(1);
			Assert.Null(game.Label("RaceFinishedScreen/Winner"));
			StatsManager.UpdateStat("STAT_RACE_POSITION", 0);
			// No frame runs after the stat update, so the label follows the stat's change signal
			// directly.
			Assert.Equal("Winner!", game.Label("RaceFinishedScreen/Winner"));

			// An unknown stat is reported and changes nothing; a destroyed widget leaves its stat.
			StatVisibility winner = InUI<StatVisibility>("Winner");
			string log = GameHarness.CaptureLog(() =>
			{
				winner.stat = "SESSION.NO_SUCH_STAT";
				game.Frames(2);
			});
			// An unknown stat is logged by id and label name, throws nothing, and leaves the label
			// as it was.
			Assert.Contains("No stat SESSION.NO_SUCH_STAT for label Winner", log);
			Assert.DoesNotContain("Exception", log);
			Assert.Equal("Winner!", game.Label("RaceFinishedScreen/Winner"));
			winner.stat = "SESSION.STAT_RACE_POSITION";
			game.Frames(1);
			Object.Destroy(winner.gameObject);
			game.Frames(1);
			StatInstance position = StatsManager.Instance.GetStatInstanceById("SESSION.STAT_RACE_POSITION");
			// A destroyed widget's handler is no longer on the stat's change signal.
			Assert.DoesNotContain(position.sigOnChanged.GetInvocationList(), h => h.Target is StatVisibility);

			Assert.Null(game.Label("RaceFinishedScreen/NewBestTime"));
			Transient.SetBool("NEW_BEST_TIME_RACE", true);
			// The best-time line follows the transient flag without a frame.
			Assert.NotNull(game.Label("RaceFinishedScreen/NewBestTime"));
		}
	}

	[Fact]
	public void LogoPalette_TakesEveryCellFromItsProvider_TheFirstToo()
	{
		using (var game = StartAtHome())
		{
			PaletteTexture palette = InUI<PaletteTexture>("Logo");
			((FixedPalette)palette.provider).colors[0] = Color.red;
			// Disabling and re-enabling makes the palette rebuild its texture from the provider.
			palette.enabled = false;
			palette.enabled = true;
			Assert.Equal(Color.red, palette.texture.GetPixel(0, 0));
			// Cells the change didn't touch keep their colour.
			Assert.Equal(Color.white, palette.texture.GetPixel(3, 1));
		}
	}

	[Fact]
	public void WorldParts_OnceDestroyed_NoLongerListenToTheWorldAndQualitySignals()
	{
		using (var game = StartAtHome())
		{
			Horizon horizon = InWorld<Horizon>("Horizon");
			HighQualityOnly stars = InWorld<HighQualityOnly>("Stars");
			Object.Destroy(horizon.gameObject);
			Object.Destroy(stars.gameObject);
			// Unity destroys objects at the end of the frame, so one frame runs before the signals
			// are inspected.
			game.Frames(1);

			Assert.DoesNotContain(WorldManager.sigWorldChanged.GetInvocationList(), d => d.Target == (object)horizon);
			Assert.DoesNotContain(QualityManager.sigQualityChanged.GetInvocationList(), d => d.Target == (object)stars);
		}
	}

	[Fact]
	public void DeveloperPanels_ShowOnlyInDevelopmentBuilds_AndUnlockEveryCar()
	{
		using (var game = StartAtHome())
		{
			Player player = GameManager.Instance.player;
			UIScreenManager.Instance.SetScreen(InUI<GarageScreen>("GarageScreen"));
			game.Frames(1);
			// The developer panel's buttons are absent until the development flag is set.
			Assert.DoesNotContain("BuyAllCarsButton", game.ButtonNames());

			Transient.SetBool("DEVELOPMENT_BUILD", true);
			// No frame runs between setting the flag and the click, so the buttons appear at once.
			game.Click("BuyAllCarsButton");
			game.Click("MaxAllCarsButton");
			Assert.All(VehicleManager.Instance.VehicleInfos, v => Assert.True(v.IsPurchased && v.IsMaximised));

			// Next car cycles through the cars and tops cash up to a million once.
			string[] order = VehicleManager.Instance.VehicleSetups.Select(s => s.id).ToArray();
			player.DevOnly_NextCar();
			Assert.Equal(order[1], GameManager.Instance.PlayerProxy.VehicleSetup.id);
			// The first step tops cash up by one million: 2000 + 1,000,000.
			Assert.Equal(1002000, player.Cash);
			player.DevOnly_NextCar();
			player.DevOnly_NextCar();
			// Two more steps from `order[1]` land back on `order[0]`, and cash is not topped up
			// again.
			Assert.Equal(order[0], GameManager.Instance.PlayerProxy.VehicleSetup.id);
			Assert.Equal(1002000, player.Cash);
		}
	}

	[Fact]
	public void Timers_FireOnceAfterTheirDuration_AndSchedulersReportProgress()
	{
		using (var game = StartAtHome())
		{
			var go = new GameObject("Timers");
			Timer timer = go.AddComponent<Timer>();
			timer.duration = 0.5f;
			int completed = 0;
			timer.sigOnCompleted.AddListener(() => completed++);
			game.Wait(1f);
			// A timer that was never started does not fire.
			Assert.Equal(0, completed);
			timer.StartTimer();
			game.Wait(0.4f);
			Assert.Equal(0, completed);
			game.Wait(0.5f);
			// It fires once, 0.9 s after `StartTimer`, having been silent at 0.4 s.
			Assert.Equal(1, completed);

			TimedEventScheduler scheduler = go.AddComponent<TimedEventScheduler>();
			var progress = new List<float>();
			var instant = new List<float>();
			var fade = new TimedEvent { time = 0.2f, duration = 0.4f, sigEvent = new UnityEngine.Events.FloatEvent() };
			fade.sigEvent.AddListener(progress.Add);
			// A zero-duration event reports a single 1 at its time.
			var flash = new TimedEvent { time = 0.1f, duration = 0f, sigEvent = new UnityEngine.Events.FloatEvent() };
			flash.sigEvent.AddListener(instant.Add);
			scheduler.events = new List<TimedEvent> { fade, flash };
			scheduler.Play();
			game.Wait(1f);
			Assert.Equal(new[] { 1f }, instant);
			// The 0.4 s fade reports roughly one value per frame, in rising order from near 0 and
			// ending at exactly 1.
			Assert.InRange(progress.Count, 23, 26);
			Assert.Equal(progress.OrderBy(p => p), progress);
			Assert.InRange(progress[0], 0f, 0.1f);
			Assert.Equal(1f, progress[progress.Count - 1]);
		}
	}
}
