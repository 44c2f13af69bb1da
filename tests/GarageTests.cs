/*
 * Tests the garage screen through GameHarness: which cars each filter (purchased, unlocked,
 * locked) lists, buying with cash, maximising, equipping, and opening the store when cash runs
 * short. The helpers read the selected car from Transient's "VEHICLE_SELECT" and the equipped car
 * from the player proxy. They find list rows by their Title labels under the Rows path. From the
 * cash checks, a returning player starts with 2000: 1500 are left after the $500 maximise, and
 * 1000 after spending 1000. The first test restarts on the same folder to check that the bought
 * and equipped cars were saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GarageTests
{
	/// <summary>
	/// Path prefix of the garage list rows; each row's labels sit under a child named by the car's
	/// id.
	/// </summary>
	const string Rows = "GarageScreen/Vehicles/Viewport/Content/";

	static VehicleInfo Car(string id)
	{
		return VehicleManager.Instance.GetVehicleInfo(id);
	}

	static string PlayerCar
	{
		get { return GameManager.Instance.PlayerProxy.VehicleSetup.id; }
	}

	static string Selected
	{
		get { return Transient.GetString("VEHICLE_SELECT"); }
	}

	/// <summary>The cars whose rows the garage list shows.</summary>
	static string[] Listed(GameHarness game)
	{
		// For a key such as "UI/GarageScreen/Vehicles/Viewport/Content/CAR_ROOKIE/Title", part 5
		// is the car id.
		return game.Labels().Keys.Where(k => k.Contains(Rows) && k.EndsWith("/Title")).Select(k => k.Split('/')[5]).ToArray();
	}

	[Fact]
	public void Garage_ShowsCarsBuysEquipsAndMaximises_AndTheCarStaysAfterARestart()
	{
		string folder;
		using (var game = GameHarness.ReturningPlayer())
		{
			folder = game.DataFolder;
			Assert.Equal("StartScreen", game.ScreenName);
			game.Click("GarageButton");
			game.Wait(0.5f);

			Assert.Equal("GarageScreen", game.ScreenName);
			Assert.Equal("CAR_ROOKIE", Selected);
			Assert.Equal(new[] { "CAR_ROOKIE" }, Listed(game));
			// The rookie's top speed is 4 of a possible 6 before maximising.
			Assert.Equal("4", game.Label("GarageScreen/Speed"));
			Assert.Equal("6", game.Label("GarageScreen/SpeedMax"));
			Assert.Equal("$500", game.Label("MaximiseButton/Cost"));
			Assert.Contains("EquippedButton", game.ButtonNames());

			game.Click("MaximiseButton");
			Assert.Equal(1500, GameManager.Instance.player.Cash);
			Assert.True(Car("CAR_ROOKIE").IsMaximised);
			Assert.Equal("True", game.Label("GarageScreen/Maximised"));
			// Compared to 3 decimal places, since the value is a float.
			Assert.Equal(0.6f, GameManager.Instance.PlayerProxy.StatsInstance.topSpeedXP, 3);
			Assert.DoesNotContain("MaximiseButton", game.ButtonNames());

			game.Click("UnlockedFilterButton");
			// Switching the filter selects the first car of the new list.
			Assert.Equal("CAR_RACER", Selected);
			Assert.Equal("$1,500", game.Label(Rows + "CAR_RACER/Cost"));
			Assert.Equal("$1,500", game.Label("BuyButton/Cost"));
			Assert.Equal("€0.99", game.Label("BuyIAPButton/Price"));

			game.Click("BuyButton");
			// 1500 cash minus the $1,500 price leaves 0.
			Assert.Equal(0, GameManager.Instance.player.Cash);
			Assert.True(Car("CAR_RACER").IsPurchased);
			Assert.Equal("CAR_RACER", PlayerCar);
			// Buying moves the filter to the purchased list and equips the new car.
			Assert.Equal((int)VehicleFilter.Purchased, Transient.GetInt("VEHICLE_FILTER"));
			Assert.Equal(new[] { "CAR_ROOKIE", "CAR_RACER" }, Listed(game));
			Assert.Equal("CAR_RACER", Selected);
			Assert.Contains("EquippedButton", game.ButtonNames());
			Assert.DoesNotContain("BuyButton", game.ButtonNames());

			// Maximising the racer costs more than the cash left: the store opens on cash and cars.
			game.Click("MaximiseButton");
			game.Wait(0.5f);
			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.False(Car("CAR_RACER").IsMaximised);
			game.Click("BackButton");
			game.Wait(0.5f);
			Assert.Equal("GarageScreen", game.ScreenName);

			game.Click("LockedFilterButton");
			Assert.Equal("CAR_BEAST", Selected);
			// The beast unlocks through takedowns, so while it is locked there is no cash Buy
			// button, only the in-app purchase.
			Assert.Equal("1 takedown to unlock", game.Label(Rows + "CAR_BEAST/UnlockCriteria"));
			Assert.DoesNotContain("BuyButton", game.ButtonNames());
			game.Click("BuyIAPButton");
			game.Wait(0.2f);
			// The tap does not complete a purchase within 0.2 s, so the car stays unbought and the
			// racer stays equipped.
			Assert.False(Car("CAR_BEAST").IsPurchased);
			Assert.Equal("CAR_RACER", PlayerCar);

			game.Click("BackButton");
			game.Wait(0.5f);
			Assert.Equal("StartScreen", game.ScreenName);
		}

		using (var game = GameHarness.ReturningPlayer(folder))
		{
			// The racer bought and equipped before the restart is still equipped.
			Assert.Equal("CAR_RACER", PlayerCar);
			game.Click("PlayButton");
			game.Wait(0.5f);
			game.Click("GarageButton");
			game.Wait(0.5f);
			Assert.Equal("CAR_RACER", Selected);

			// Back to the purchased list from another filter: the list starts at its first car.
			game.Click("LockedFilterButton");
			game.Click("PurchasedFilterButton");
			Assert.Equal("CAR_ROOKIE", Selected);
			game.Click("EquipButton");
			Assert.Equal("CAR_ROOKIE", PlayerCar);
			// Equipping is also written to the PLAYER_VEHICLE pref, which keeps the choice across
			// restarts.
			Assert.Equal("CAR_ROOKIE", PrefsManager.GetString("PLAYER_VEHICLE", null));
			Assert.Contains("EquippedButton", game.ButtonNames());

			game.Click("BackButton");
			game.Wait(0.5f);
			// Back returns to the screen the garage was opened from, here the race select screen
			// reached by PlayButton.
			Assert.Equal("RaceSelectScreen", game.ScreenName);
		}
	}

	[Fact]
	public void Garage_WithoutEnoughCash_BuyOpensTheStoreOnCashAndCars_AndTakesNothing()
	{
		using (var game = GameHarness.ReturningPlayer())
		{
			// This leaves 1000, less than the racer's $1,500 price.
			GameManager.Instance.player.SpendCash(1000);
			game.Click("GarageButton");
			game.Wait(0.5f);
			game.Click("UnlockedFilterButton");
			game.Click("BuyButton");
			game.Wait(0.5f);

			Assert.Equal("StoreScreen", game.ScreenName);
			Assert.Equal(1000, GameManager.Instance.player.Cash);
			Assert.False(Car("CAR_RACER").IsPurchased);
			string[] products = UnityEngine.Object.FindObjectsOfType<IapListItem>().Where(i => i.isActiveAndEnabled).Select(i => i.titleLabel.Text).ToArray();
			Assert.Contains("Cash pack", products);
			Assert.Contains("Racer", products);
			Assert.Contains("Beast", products);
		}
	}

	[Fact]
	public void Garage_Filters_ListPurchasedUnlockedAndLockedCars_AndEquipIgnoresAnUnboughtCar()
	{
		using (var game = GameHarness.ReturningPlayer())
		{
			game.Click("GarageButton");
			game.Wait(0.5f);
			GarageScreen garage = UnityEngine.Object.FindObjectOfType<GarageScreen>();

			Assert.Equal(new[] { "CAR_ROOKIE" }, Listed(game));
			game.Click("UnlockedFilterButton");
			Assert.Equal(new[] { "CAR_RACER" }, Listed(game));
			game.Click("LockedFilterButton");
			Assert.Equal(new[] { "CAR_BEAST" }, Listed(game));
			Assert.DoesNotContain("EquipButton", game.ButtonNames());

			// Called directly, since no Equip button is shown for a locked car; nothing is
			// equipped or bought.
			garage.EquipSelected();
			Assert.Equal("CAR_ROOKIE", PlayerCar);
			Assert.False(Car("CAR_BEAST").IsPurchased);

			// Takedowns that reach the count unlock the car, also when the saved count (restored here)
			// skips past it: it leaves the locked list.
			PrefsManager.SetSecuredInt("CAR_BEAST_TAKEDOWNS", 2);
			// One frame lets the garage react to the changed count and rebuild its list.
			game.Frames(1);
			Assert.Empty(Listed(game));
			Assert.DoesNotContain("BuyIAPButton", game.ButtonNames());
			game.Click("UnlockedFilterButton");
			Assert.Equal(new[] { "CAR_RACER", "CAR_BEAST" }, Listed(game));
			Assert.Contains("BuyButton", game.ButtonNames());

			// An empty filter selects no car, so there is nothing to buy.
			game.Click("LockedFilterButton");
			Assert.Empty(Listed(game));
			Assert.DoesNotContain("BuyButton", game.ButtonNames());

			// A filter group that is gone no longer marks the buttons.
			UIButton locked = game.Buttons().Single(b => b.name == "LockedFilterButton");
			// Destroy only takes effect at the end of the frame, hence the frame before the filter
			// change.
			UnityEngine.Object.Destroy(locked.transform.parent.GetComponent<RadioButtonGroup>());
			game.Frames(1);
			Transient.SetInt("VEHICLE_FILTER", 0);
			Assert.False(locked.IsDisabled);
		}
	}
}
