/*
 * Drives the game's store through a test harness that clicks named buttons, waits simulated time,
 * and reads labels, logs and manager state. Store rows are matched by product id, which the
 * helpers read from each row through reflection, so list order and buy taps don't depend on row
 * names. Purchases are declined unless the static `UnityPurchasing.ApprovePurchasesForTests`
 * switch is on. That switch is shared by every test, so the test that turns it on turns it off
 * again in a finally block.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Path of the first message box. When the test asserts that a label under it is null, that is
	/// read as no purchase message being shown.
	/// </summary>
	const string Box = "MessageBoxManager/Message Box (0)";

	/// <summary>
	/// Read on each use, so it always sees the player of whichever harness is running.
	/// </summary>
	static Player Player
	{
		get { return GameManager.Instance.player; }
	}

	static InAppProduct Product(IapListItem row)
	{
		// Reads the row's non-public `_product` field. If that field is renamed, `GetField`
		// returns null and this line throws a NullReferenceException.
		return (InAppProduct)typeof(IapListItem).GetField("_product", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
	}

	/// <summary>The products of the store's rows, in list order.</summary>
	static string[] Products()
	{
		// Only active, enabled rows count. Callers compare whole arrays, so both the count and the
		// order of rows matter.
		return UnityEngine.Object.FindObjectsOfType<IapListItem>().Where(i => i.isActiveAndEnabled).Select(i => Product(i).Id).ToArray();
	}

	/// <summary>Taps the buy button on the store row of this product.</summary>
	static void Buy(GameHarness game, string productId)
	{
		// `First` throws if no shown row carries the product. The tap is a pointer click sent to
		// the first `UIButton` under the row's buy controls.
		IapListItem row = UnityEngine.Object.FindObjectsOfType<IapListItem>().First(i => i.isActiveAndEnabled && Product(i).Id == productId);
		ExecuteEvents.Execute(row.buyControls.GetComponentInChildren<UIButton>().gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
		// Gives the purchase result 0.3 s to come back before callers read cash, tokens or logs.
		game.Wait(0.3f);
	}

	[Fact]
	public void Store_ListsItemsWithPrices_AndAnUnpaidPurchaseChangesNothing()
	{
		// The returning player starts with 2000 cash and 3 race tokens, the values checked after
		// the declined purchase.
		using (var game = GameHarness.ReturningPlayer())
		{
			game.Click("StoreButton");
			game.Wait(0.3f);
			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(new[] { "IAP_RACE_TOKENS_INFINITE", "IAP_RACE_TOKENS_PACK", "IAP_CASH_SMALL" }, Products());
			Assert.Equal(new[] { "€2.99", "€0.99", "€0.99" }, UnityEngine.Object.FindObjectsOfType<IapListItem>().Where(i => i.isActiveAndEnabled).Select(i => i.costLabel.Text).ToArray());
			Assert.Contains("WatchButton", game.ButtonNames());
			Assert.Contains("CollectButton", game.ButtonNames());
			Assert.Contains("PlayEndlessButton", game.ButtonNames());
			Assert.Contains("RestoreButton", game.ButtonNames());

			// With the approve switch off the purchase is declined. `ProcessPurchase` never runs,
			// so cash, tokens and ownership stay as they were and no message box opens.
			string log = GameHarness.CaptureLog(() => Buy(game, "IAP_RACE_TOKENS_INFINITE"));
			// The log names the store-side id, not the `IAP_...` id the rows use.
			Assert.Contains("OnPurchaseFailed: FAIL. Product: 'com.game.tokens_infinite', PurchaseFailureReason: PaymentDeclined", log);
			Assert.DoesNotContain("ProcessPurchase", log);
			Assert.Equal(2000, Player.Cash);
			Assert.Equal(3, Player.RaceTokens);
			Assert.False(InAppPurchaseManager.Instance.FindProduct("IAP_RACE_TOKENS_INFINITE").IsOwned);
			Assert.Null(game.Label(Box + "/Title"));

			log = GameHarness.CaptureLog(() => game.Click("RestoreButton"));
			Assert.Contains("RestorePurchases FAIL. Not supported on this platform.", log);

			game.Click("BackButton");
			game.Wait(0.3f);
			Assert.Equal("StartScreen", game.ScreenName);

			// A locked race opens the store on the races' items.
			game.Click("PlayButton");
			game.Wait(0.3f);
			// Race row 1 is locked for this player. Tapping it opens the store with a different
			// list of two products instead of starting the race.
			game.Click("Race Row (1)/RaceButton");
			game.Wait(0.3f);
			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(new[] { "IAP_RACE_TOKENS_INFINITE", "IAP_ALL_RACES" }, Products());
			Buy(game, "IAP_ALL_RACES");
			Assert.True(RaceManager.Instance.Races.Count(r => r.IsLocked) > 0);
			game.Click("BackButton");
			game.Wait(0.3f);
			// Going back returns to the race select screen that opened the store, not to the start
			// screen.
			Assert.Equal("RaceSelectScreen", game.ScreenName);
		}
	}

	[Fact]
	public void Store_ClosingATimedRewardRow_KeepsTheSelectedRowLaterInTheList()
	{
		using (var game = GameHarness.ReturningPlayer())
		{
			game.Click("StoreButton");
			game.Wait(0.3f);
			StoreList store = UnityEngine.Object.FindObjectOfType<StoreList>();
			ScrollList list = store.GetComponent<ScrollList>();
			RewardListItem reward = (RewardListItem)list.Items.First(i => i is RewardListItem);
			// Selects the row two places after the reward row. Closing the reward row then moves
			// that row up one place, and the assertion checks the selection follows the same
			// object.
			list.SetSelection(list.IndexOf(reward) + 2);
			ScrollListItem selected = list.Selected;

			store.CloseTimedRewardItem(reward);
			Assert.Same(selected, list.Selected);
		}
	}

	[Fact]
	public void Store_ApprovedPurchases_PayCashTokensInfiniteTokensAllRacesAndACar()
	{
		// Every purchase in this test is approved until the finally block turns the switch off.
		UnityPurchasing.ApprovePurchasesForTests = true;
		try
		{
			using (var game = GameHarness.ReturningPlayer())
			{
				game.Click("StoreButton");
				game.Wait(0.3f);
				Buy(game, "IAP_CASH_SMALL");
				// 2000 + 5000 = 7000. The box shows only the amount added.
				Assert.Equal(7000, Player.Cash);
				Assert.Equal("$5,000", game.Label(Box + "/Cash"));
				game.Click("YesButton");
				game.Wait(0.3f);
				Assert.Equal("StartScreen", game.ScreenName);

				game.Click("StoreButton");
				game.Wait(0.3f);
				Buy(game, "IAP_RACE_TOKENS_PACK");
				// 3 + 10 = 13 tokens.
				Assert.Equal(13, Player.RaceTokens);
				Assert.Equal("10 tokens", game.Label(Box + "/RaceTokens"));
				game.Click("YesButton");
				game.Wait(0.3f);

				game.Click("StoreButton");
				game.Wait(0.3f);
				Buy(game, "IAP_RACE_TOKENS_INFINITE");
				Assert.True(InAppPurchaseManager.Instance.FindProduct("IAP_RACE_TOKENS_INFINITE").IsOwned);
				// The infinite pack sets tokens to 100 rather than adding (13 becomes 100), sets
				// the transient flag, and shows no message box.
				Assert.Equal(100, Player.RaceTokens);
				Assert.True(Transient.GetBool("INFINITE_RACE_TOKENS"));
				Assert.Null(game.Label(Box + "/Title"));
				game.Click("BackButton");
				game.Wait(0.3f);

				game.Click("PlayButton");
				game.Wait(0.3f);
				game.Click("Race Row (1)/RaceButton");
				game.Wait(0.3f);
				Buy(game, "IAP_ALL_RACES");
				Assert.All(RaceManager.Instance.Races, r => Assert.False(r.IsLocked));
				game.Click("BackButton");
				game.Wait(0.3f);

				game.Click("GarageButton");
				game.Wait(0.3f);
				game.Click("LockedFilterButton");
				game.Click("BuyIAPButton");
				game.Wait(0.3f);
				Assert.True(VehicleManager.Instance.GetVehicleInfo("CAR_BEAST").IsPurchased);
				Assert.Equal("CAR_BEAST", GameManager.Instance.PlayerProxy.VehicleSetup.id);
				// The car is bought through the store, so cash stays at 7000 from the cash pack.
				Assert.Equal(7000, Player.Cash);
			}
		}
		finally
		{
			UnityPurchasing.ApprovePurchasesForTests = false;
		}
	}

	[Fact]
	public void Store_BeforeItInitialises_BuysNothing_AndTryHideOnlyClosesTheCurrentStore()
	{
		// A fresh harness starts a new player before the store has initialised. The loop below has
		// no frame cap.
		using (var game = new GameHarness())
		{
			while (InAppPurchaseManager.Instance == null)
			{
				game.Frames(1);
			}
			Assert.False(InAppPurchaseManager.Instance.IsInitialized);
			// Before initialisation `TryPurchase` refuses and returns false.
			Assert.False(InAppPurchaseManager.Instance.TryPurchase(InAppPurchaseManager.Instance.FindProduct("IAP_CASH_SMALL")));
			Assert.False(Transient.GetBool("STORE_AUTHENTICATED"));

			game.Wait(3f);
			Assert.True(Transient.GetBool("STORE_AUTHENTICATED"));
			Assert.Equal("HomeScreen", game.ScreenName);
			// `TryHide` while the store isn't the current screen leaves the home screen in place.
			StoreScreen.Instance.TryHide();
			Assert.Equal("HomeScreen", game.ScreenName);

			game.Click("StoreButton");
			game.Wait(0.3f);
			Assert.Contains("RestoreButton", game.ButtonNames());
			// Once authenticated, the store shows no offline message.
			Assert.Null(game.Label("StoreScreen/Offline/Message"));
			StoreScreen.Instance.TryHide();
			game.Wait(0.3f);
			Assert.Equal("HomeScreen", game.ScreenName);
		}
	}
}
