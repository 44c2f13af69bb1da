/*
 * Drives the running game through a GameHarness to check four areas: race and world selection, a
 * full race from the start button to the prize, race-token spending with the store that opens when
 * a race can't start, and the payout table of the race win screen. Every test starts a returning
 * player, clicks named buttons and waits in game seconds. It then reads labels, Transient values,
 * the player and the race and vehicle managers. The static helpers search the scene at the moment
 * they are called, so they see only what is active after the preceding waits. Two tests reopen the
 * game on the same data folder to check what was saved.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Reads the player through the game manager on every access, so each harness yields its own
	/// game's player rather than one held from an earlier game.
	/// </summary>
	static Player Player
	{
		get { return GameManager.Instance.player; }
	}

	static VehicleProxy[] Bots()
	{
		// Bots are picked out by the proxyName BotRacer among all VehicleProxy objects in the
		// scene. The array is rebuilt on every call, so it is empty once the race has removed
		// them, as the finish check expects.
		return UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Where(p => p.proxyName == "BotRacer").ToArray();
	}

	static Race Race(string id)
	{
		return RaceManager.Instance.GetRace(id);
	}

	/// <summary>Taps the select button of the row whose label (e.g. "Title") reads this text.</summary>
	static void SelectRow(GameHarness game, string label, string text)
	{
		// First throws if no active label has this name and text, so the row must be on screen
		// when this runs. The button is then looked up among the children of the label's parent,
		// which is the row.
		TypogenicText row = UnityEngine.Object.FindObjectsOfType<TypogenicText>().First(l => l.isActiveAndEnabled && l.name == label && l.Text == text);
		// The click goes straight to the button's handler with an event that has no EventSystem,
		// bypassing input raycasts. The one-second wait lets the screen redraw before the caller
		// reads labels.
		ExecuteEvents.Execute(row.transform.parent.GetComponentsInChildren<UIButton>().First(b => b.name == "SelectButton").gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
		game.Wait(1f);
	}

	static string[] StoreProducts()
	{
		// The product is held only in the private _product field, so it is read by reflection. The
		// ids are sorted so the assertions don't depend on the order in which the scene returns
		// the items.
		FieldInfo product = typeof(IapListItem).GetField("_product", BindingFlags.Instance | BindingFlags.NonPublic);
		return UnityEngine.Object.FindObjectsOfType<IapListItem>().Where(i => i.isActiveAndEnabled).Select(i => ((InAppProduct)product.GetValue(i)).Id).OrderBy(id => id).ToArray();
	}

	[Fact]
	public void RaceSelect_ListsWorldsAndRaces_AndSelectingARowOrWorldChangesTheRace()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			game.Click("PlayButton");
			game.Wait(1f);

			Assert.Equal("RaceSelectScreen", game.ScreenName);
			// The screen header quotes the race name, while the row shows it bare.
			Assert.Equal("\"Downtown Dash\"", game.Label("RaceSelectScreen/RaceName"));
			Assert.Equal("Race 1", game.Label("RaceSelectScreen/RaceNumber"));
			Assert.Equal("City", game.Label("RaceSelectScreen/World"));
			Assert.Equal("Downtown Dash", game.Label("Race Row (0)/Name"));
			Assert.Equal("1 / 2", game.Label("Race Row (0)/Number"));
			// A race that has never been finished has no best time and shows Not set.
			Assert.Equal("Not set", game.Label("Race Row (0)/BestTime"));
			Assert.Equal("SELECTED", game.Label("Race Row (0)/Selected"));
			Assert.Null(game.Label("Race Row (0)/Locked"));
			Assert.Equal("Night Lights", game.Label("Race Row (1)/Name"));
			Assert.Equal("LOCKED", game.Label("Race Row (1)/Locked"));
			// World rows are instantiated copies, so they are matched by the parent name World
			// Row(Clone) and their active Title labels. They are compared in the order the scene
			// search returns them.
			string[] worlds = UnityEngine.Object.FindObjectsOfType<TypogenicText>().Where(l => l.isActiveAndEnabled && l.name == "Title" && l.transform.parent.name == "World Row(Clone)").Select(l => l.Text).ToArray();
			Assert.Equal(new[] { "City", "Desert" }, worlds);
			Assert.Equal("Finish 2 races in City", game.Label("World Row(Clone)/UnlockCriteria"));

			game.Click("Race Row (1)/SelectButton");
			game.Wait(1f);

			Assert.Equal("\"Night Lights\"", game.Label("RaceSelectScreen/RaceName"));
			Assert.Equal("Race 2", game.Label("RaceSelectScreen/RaceNumber"));
			Assert.Equal("SELECTED", game.Label("Race Row (1)/Selected"));
			Assert.Null(game.Label("Race Row (0)/Selected"));
			Assert.Equal("RACE_CITY_2", RaceManager.Instance.Race.Id);
			// Choosing a locked race still makes it the manager's current race, and the Transient
			// flag RACE_LOCKED records the lock. The locked-race test below checks that starting
			// such a race opens the store instead.
			Assert.True(Transient.GetBool("RACE_LOCKED"));

			// A tap on a row itself (pointer down and up where it went down) selects it too.
			GameObject row = UnityEngine.Object.FindObjectsOfType<RaceListItem>().First(r => r.isActiveAndEnabled && r.name == "Race Row (0)").gameObject;
			// The same event object carries both the down and the up, so the row sees the up as
			// ending the press it started. No click event is sent, so this exercises the row's own
			// tap handling.
			var tap = new PointerEventData(null);
			ExecuteEvents.Execute(row, tap, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(row, tap, ExecuteEvents.pointerUpHandler);
			game.Wait(1f);
			Assert.Equal("RACE_CITY_1", RaceManager.Instance.Race.Id);

			// Picking the Desert world replaces the race rows with that world's races and selects
			// its first one, Dune Run, which is locked. Both the world label and the race header
			// change.
			SelectRow(game, "Title", "Desert");

			Assert.Equal("Desert", game.Label("RaceSelectScreen/World"));
			Assert.Equal("Dune Run", game.Label("Race Row (0)/Name"));
			Assert.Equal("\"Dune Run\"", game.Label("RaceSelectScreen/RaceName"));
			Assert.Equal("LOCKED", game.Label("Race Row (0)/Locked"));
			// The world choice is kept in Transient as WORLD_SELECT, with its own WORLD_LOCKED
			// flag separate from the race's flag.
			Assert.Equal("WORLD_DESERT", Transient.GetString("WORLD_SELECT"));
			Assert.True(Transient.GetBool("WORLD_LOCKED"));

			// A race set from outside the list, in another world, brings its own locked flag.
			RaceManager.Instance.SetRace("RACE_CITY_1");
			// After a redraw wait, SetRace alone moves the screen back to City and clears
			// RACE_LOCKED, because Downtown Dash is open.
			game.Wait(1f);
			Assert.Equal("City", game.Label("RaceSelectScreen/World"));
			Assert.False(Transient.GetBool("RACE_LOCKED"));
			// With an open race selected, the start button begins a race session at once, with no
			// wait needed before the check.
			game.Click("StartRaceButton");
			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
		}
	}

	[Fact]
	public void Race_FromStartButtonToPrize_PaysThePlaceAndUnlocksTheNextRaceForGood()
	{
		// The data folder is kept so the second harness can reopen the same save and show that the
		// unlock and the best time were stored.
		string folder;
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			folder = game.DataFolder;
			game.Click("PlayButton");
			game.Wait(1f);

			game.Click("StartRaceButton");

			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			// The returning player holds three tokens before a start, as the locked-race test
			// shows, so starting this race spent one.
			Assert.Equal(2, Player.RaceTokens);
			// Bots appear some frames after the session starts, so their count is polled for up to
			// five seconds. The first race has two bots.
			game.WaitFor(() => Bots().Length == 2, 5f, "the bots");
			// Each bot starts between 100 and 300 distance units ahead of the player's proxy.
			Assert.All(Bots(), bot => Assert.InRange(bot.Distance - GameManager.Instance.PlayerProxy.Distance, 100f, 300f));
			// A bot near the player drives with physics; once it pulls away it runs on as a proxy.
			game.WaitFor(() => Bots().Any(bot => bot.Mode == VehicleProxy.ProxyMode.Physics), 1f, "a bot with physics");
			game.WaitFor(() => Bots().All(bot => bot.Mode == VehicleProxy.ProxyMode.ProxyOnly), 10f, "the bots as proxies");
			// Once every bot has become a proxy, the player's physics must be the only entry left
			// in the active physics list.
			Assert.Equal(new[] { GameManager.Instance.PlayerPhysics }, VehicleManager.Instance.ActivePhysics);
			game.WaitForScreen(8f, "RaceIntroScreen");
			Assert.Equal("\"Downtown Dash\"", game.Label("RaceIntroScreen/RaceName"));
			// The intro keeps the auto-accelerate speed limiter on. The HUD check below finds it
			// off once the race proper starts.
			Assert.True(Player.AutoAccelerate.SpeedLimiter);

			// The car drives itself off the line; a steer to the left is the player's.
			float heading = Player.transform.eulerAngles.y;
			// Holding A for 0.3 s must turn the car more than one degree to the left. DeltaAngle
			// returns the signed shortest difference, which is negative for that turn.
			Input.SetKey(KeyCode.A, true);
			game.Wait(0.3f);
			Input.SetKey(KeyCode.A, false);
			Assert.True(Mathf.DeltaAngle(heading, Player.transform.eulerAngles.y) < -1f);
			game.WaitForScreen(10f, "HUDScreen");

			Assert.False(Player.AutoAccelerate.SpeedLimiter);
			// With two bots the player can only be #1 to #3.
			Assert.Matches("^#[1-3]$", game.Label("HUDScreen/Position"));
			// Either result screen may come, depending on where the player finished. The lines
			// below then require the win screen.
			game.WaitForScreen(30f, "RaceWinScreen", "RaceFinishedScreen");

			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.Equal("RaceWinScreen", game.ScreenName);
			// RACE_POSITION is zero-based: 0 is first place and shows as #1.
			int place = Transient.GetInt("RACE_POSITION");
			Assert.Equal("#" + (place + 1), game.Label("RaceWinScreen/Position"));
			Assert.Matches("^00:[0-9]{2}\\.[0-9]{2}$", game.Label("RaceWinScreen/Time"));
			Assert.Empty(Bots());
			// The mission (finish first) doubles a first place's prize.
			int prize = place == 0 ? 2000 : 1000 >> place;
			// RACE_PRIZE is polled for up to three seconds until it equals the expected prize. N0
			// formatting then adds group separators, e.g. $2,000.
			game.WaitFor(() => Transient.GetInt("RACE_PRIZE") == prize, 3f, "the prize " + prize);
			Assert.Equal("$" + prize.ToString("N0"), game.Label("RaceWinScreen/Prize"));
			// Cash is still the starting 2000 while the win screen shows the prize; the prize is
			// added only after the screen moves on.
			Assert.Equal(2000, Player.Cash);

			// The win screen may already have moved on by itself during the prize wait, so
			// Continue is clicked only if it is still showing.
			if (game.ScreenName == "RaceWinScreen")
			{
				game.Click("ContinueButton");
			}
			game.WaitForScreen(3f, "RaceFinishedScreen");

			// Final cash is the start plus the prize plus the session's CASH_BONUS, e.g. 2000 +
			// 500 + bonus for second place.
			Assert.Equal(2000 + prize + Transient.GetInt("CASH_BONUS"), Player.Cash);
			// The zero-based place is stored as the race's best, and finishing the first race
			// unlocks the second.
			Assert.Equal(place, Race("RACE_CITY_1").BestPosition);
			Assert.False(Race("RACE_CITY_2").IsLocked);
		}

		// A fresh harness over the same folder sees only what was saved.
		using (GameHarness game = GameHarness.ReturningPlayer(folder, wait: 2f))
		{
			game.Click("PlayButton");
			game.Wait(1f);

			// After the restart race 2 has no lock label, race 1 shows a saved best time, and the
			// token count is still the two left after the race.
			Assert.Null(game.Label("Race Row (1)/Locked"));
			Assert.Matches("^00:[0-9]{2}\\.[0-9]{2}$", game.Label("Race Row (0)/BestTime"));
			Assert.Equal(2, Player.RaceTokens);
		}
	}

	[Fact]
	public void Start_WithASavedLastRaceNoLongerInTheData_SelectsTheFirstRace()
	{
		// The prefs line is tab separated: the key, the type tag s, then the value. It names a
		// race the race data lacks, so the manager falls back to the first race while cash still
		// loads as usual.
		using (GameHarness game = GameHarness.ReturningPlayer(extraPrefs: "LAST_RACE_STARTED\ts\tRACE_GONE\n", wait: 2f))
		{
			Assert.Equal("RACE_CITY_1", RaceManager.Instance.Race.Id);
			Assert.Equal("2,000", game.Label("StartScreen/Cash"));
		}
	}

	[Fact]
	public void RaceWinScreen_PaysByPlace_LessWhatAnEarlierPlacePaid_AndAddsTheMission()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			// The manager's private win screen is fetched by reflection so Show can be called
			// directly, without driving a race.
			RaceWinScreen screen = (RaceWinScreen)typeof(RaceManager).GetField("_raceWinScreen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(RaceManager.Instance);
			Race race = Race("RACE_CITY_1");
			// best place before, place now, mission done, prize (1000 for first, 500 mission)
			var cases = new (int best, int place, bool mission, int prize)[]
			{
				(-1, 0, false, 1000),
				(-1, 1, false, 500),
				(-1, 2, false, 250),
				(2, 0, false, 750),
				(0, 0, false, 250),
				(1, 2, false, 62),
				(-1, 0, true, 2000),
				(-1, 1, true, 1000),
				(-1, 3, true, 500),
			};
			// Each case sets the best earlier place first, since the prize depends on it. For
			// example, (2, 0) pays 1000 less the 250 that a third place paid before, which is 750.
			foreach (var c in cases)
			{
				// A best position of -1 stands for no earlier place, and the prize for the place
				// is paid in full.
				race.SetBestPosition(c.best);
				int cash = Player.Cash;

				screen.Show(race, c.place, c.mission);
				// The last step, the mission's or else the medal's, hides the screen itself.
				game.WaitForScreen(4f, "RaceFinishedScreen");

				// RACE_PRIZE holds the amount paid, and cash grows by exactly that amount.
				Assert.Equal(c.prize, Transient.GetInt("RACE_PRIZE"));
				Assert.Equal(cash + c.prize, Player.Cash);
			}
		}
	}

	[Fact]
	public void StartRace_SpendsAToken_AndWithNoneLeftOpensTheStoreWithRaceTokenItems()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			game.Click("PlayButton");
			game.Wait(1f);
			// Spending the three tokens the returning player holds leaves none; SpendRaceTokens
			// returns true when the spend goes through.
			Assert.True(Player.SpendRaceTokens(3));

			game.Click("StartRaceButton");
			game.Wait(1f);

			// With no tokens, the start button opens the store instead of a session, and the store
			// lists only the two token products.
			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.Equal(new[] { "IAP_RACE_TOKENS_INFINITE", "IAP_RACE_TOKENS_PACK" }, StoreProducts());

			Player.SetInfiniteRaceTokens(true);
			// The count is read before the start so the test can show that an infinite-token start
			// leaves it unchanged.
			int tokens = Player.RaceTokens;
			game.Click("BackButton");
			game.Wait(1f);
			game.Click("StartRaceButton");

			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			Assert.Equal(tokens, Player.RaceTokens);
		}
	}

	[Fact]
	public void LockedRace_OpensTheStore_WithTheLockedRacesItemsFromStartAndTheRacesItemsFromItsRow()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			game.Click("PlayButton");
			game.Wait(1f);
			// Race 2 is locked for a returning player, as the first test shows.
			game.Click("Race Row (1)/SelectButton");
			game.Wait(1f);

			game.Click("StartRaceButton");
			game.Wait(1f);

			Assert.Equal("StoreScreen", game.ScreenName);
			// From the start button only the all-races product is offered, and no token is spent
			// on the refused start.
			Assert.Equal(new[] { "IAP_ALL_RACES" }, StoreProducts());
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
			Assert.Equal(3, Player.RaceTokens);

			game.Click("BackButton");
			game.Wait(1f);
			// The row's own race button adds the infinite-tokens product to what the start button
			// listed.
			game.Click("Race Row (1)/RaceButton");
			game.Wait(1f);

			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(new[] { "IAP_ALL_RACES", "IAP_RACE_TOKENS_INFINITE" }, StoreProducts());
			Assert.Equal(3, Player.RaceTokens);
		}
	}

	[Fact]
	public void Race_FinishedBehindTheBots_ShowsTheFinishedScreen_UnlocksTheNextWorld_AndIgnoresEarlyOrForeignTriggers()
	{
		using (GameHarness game = GameHarness.ReturningPlayer(wait: 2f))
		{
			// Unlocking race 2 in the data lets its row's race button start it directly.
			Race("RACE_CITY_2").SetLocked(false);
			game.Click("PlayButton");
			game.Wait(1f);
			game.Click("Race Row (1)/RaceButton");

			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			game.WaitForScreen(8f, "RaceIntroScreen");
			VehicleProxy player = GameManager.Instance.PlayerProxy;
			VehicleProxy[] bots = Bots();
			// The second race has three bots.
			Assert.Equal(3, bots.Length);

			// A finish-line trigger from the player during the intro and a start-line trigger from
			// a bot must both leave the session running with the limiter still on.
			RaceManager.Instance.ActivateRaceTrigger(player, RaceTriggerType.FinishLine);
			RaceManager.Instance.ActivateRaceTrigger(bots[0], RaceTriggerType.StartLine);
			game.Wait(0.1f);

			Assert.Equal(SessionType.Race, GameManager.Instance.Session);
			Assert.True(Player.AutoAccelerate.SpeedLimiter);

			game.WaitForScreen(10f, "HUDScreen");
			foreach (VehicleProxy bot in bots)
			{
				// Moving every bot 5000 units past the player puts all three ahead, so the player
				// finishes fourth.
				bot.Distance = player.Distance + 5000f;
			}
			game.WaitForScreen(30f, "RaceWinScreen", "RaceFinishedScreen");

			Assert.Equal("RaceFinishedScreen", game.ScreenName);
			Assert.Equal("#4", game.Label("RaceFinishedScreen/Position"));
			// Best position 3 is the zero-based fourth place, shown as #4. Cash gains only the
			// bonus and no prize.
			Assert.Equal(3, Race("RACE_CITY_2").BestPosition);
			Assert.Equal(2000 + Transient.GetInt("CASH_BONUS"), Player.Cash);
			// Finishing this race unlocks the first Desert race.
			Assert.False(Race("RACE_DESERT_1").IsLocked);

			// With every token spent, Next Race opens the store rather than a session.
			Assert.True(Player.SpendRaceTokens(Player.RaceTokens));
			game.Click("NextRaceButton");
			game.Wait(1f);

			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(SessionType.None, GameManager.Instance.Session);
		}
	}
}
