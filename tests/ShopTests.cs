// The shop, its tiles and the mercenary offers, driven through the host. Billing answers unpaid;
// where a grant is checked, the test's own call makes the next purchase succeed, and the receipt validator's
// refusal leaves ads unlocked.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AlvoRo.Host;
using SA.CrossPlatform.InApp;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class ShopTests : IDisposable
	{
		readonly StringWriter errors = new StringWriter();
		readonly TextWriter stderr = Console.Error;

		/// <summary>Errors are read from the start of this test's game on: the last test's world goes first.</summary>
		public ShopTests()
		{
			EngineHost.Reset();
			Console.SetError(errors);
		}

		public void Dispose()
		{
			Console.SetError(stderr);
			MainMenu.lastMercenarie = null;
			AndroidInputManager.blockedManager = false;
		}

		/// <summary>The daily reward was taken just now, so the main menu opens without it.</summary>
		internal static (string, object) Rested => ("DailyRewards.data1", DateTime.Now.ToBinary().ToString());

		/// <summary>What the action printed, the game's log included.</summary>
		internal static string Printed(Action action)
		{
			var output = new StringWriter();
			var stdout = Console.Out;
			Console.SetOut(output);
			EngineHost.LogEnabled = true;
			try { action(); }
			finally
			{
				EngineHost.LogEnabled = false;
				Console.SetOut(stdout);
			}
			return output.ToString();
		}

		static int Tiles => Game.Clickables().Count(g => g.name == "ShopItem(Clone)");

		static bool ShopOpen => MenuManager.Instance.IsOpenedMenu<ShopMenu>();

		[Fact]
		public void ShopOpensFromTheBasketTheCreditsBarAndAShortage()
		{
			Play.MainMenu(2, false, Rested);
			Play.Run("click basketButton");
			Assert.True(ShopOpen);
			Assert.Equal("MainMenu", ShopMenu.shoppingFrom);
			Assert.Equal(10, Tiles);

			Play.Run("click moneyBardTouchZone");
			Assert.Equal("AlvoRo.MainMenu", ShopMenu.shoppingFrom);
			Play.Run("click backButton");
			Assert.False(ShopOpen);

			// Healing a dead mercenary without DNA.
			Play.Run("click Trooper");
			Play.Run("click KillPressed");
			Play.Run("click HealPressed");
			Play.Run("wait 1");
			Assert.True(ShopOpen);
			Assert.Equal("MercenarieCardUpgrade", ShopMenu.shoppingFrom);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void ShopOpenedBeforeItsPricesIsBuiltAgainWhenTheyComeAndStillClosesOnce()
		{
			// A new process has no prices yet (ShopHandler keeps them across starts).
			typeof(ShopHandler).GetField("productsReceived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			Play.MainMenu(2, true, Rested);
			var log = Printed(() =>
			{
				Play.Run("click basketButton");
				Assert.Equal(2, Tiles);
				Play.Run("online");
				Play.Until(() => Tiles == 10);
				Play.Run("click backButton");
			});
			Assert.False(ShopOpen);
			Assert.Equal(1, log.Split("Amplitude event Shop_Visit").Length - 1);
			Assert.DoesNotContain("Cannot close menu", log);
			Assert.Equal("", errors.ToString());
		}

		[Theory]
		[InlineData("$1,000.00", "1000")]
		[InlineData("10,05 €", "1005")]
		[InlineData("$5.00", "5")]
		public void StorePriceDropsOnlyZeroDecimals(string price, string digits) =>
			Assert.Equal(digits, string.Concat(Regex.Replace(ShopItem.formatPrice(price), "<[^>]*>", "").Where(char.IsDigit)));

		[Fact]
		public void UnpaidTileTakesTheFailurePathAndDnaTileSpendsDna()
		{
			Play.MainMenu(2, false, Rested);
			Play.Run("click basketButton");
			Play.Run("click ShopItem(Clone) 1");
			Play.Run("wait 1");
			Assert.Equal(0, Credits.Instance.Value);
			// The failure path gave the tile back: the next tap reaches the billing again.
			UM_InAppService.SucceedNextPurchase();
			Play.Run("click ShopItem(Clone) 1");
			Play.Run("wait 1");
			Assert.Equal(1000, Credits.Instance.Value);

			// 300 credits for 2 DNA: refused while short, then paid.
			Play.Run("click ShopItem(Clone) 9");
			Assert.Equal(1000, Credits.Instance.Value);
			DNAs.Instance.Value = 5;
			Play.Run("click ShopItem(Clone) 9");
			Assert.Equal(3, DNAs.Instance.Value);
			Assert.Equal(1300, Credits.Instance.Value);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void PaidTilesGrantDnaAndGoldboxesAndTheValidatorRefusesThem()
		{
			Play.MainMenu(2, false, Rested);
			Play.Run("click basketButton");
			var log = Printed(() =>
			{
				UM_InAppService.SucceedNextPurchase();
				Play.Run("click ShopItem(Clone) 5");
				UM_InAppService.SucceedNextPurchase();
				Play.Run("click ShopItem(Clone) 8");
				Play.Run("wait 1");
			});

			Assert.Equal(35, DNAs.Instance.Value);
			Assert.Equal(3, GlobalInventory.Instance.GoldBoxes);
			Assert.Equal(3, PlayerProfile.PremuimGoldBoxes);
			// Both receipts were refused after the grant, so the ads stay.
			Assert.Equal(2, log.Split("VALUDATION RESULT : REJECTED").Length - 1);
			Assert.False(PlayerProfile.AdsLocked);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void OfferAfterARaidShowsOnTheMainMenuAndAnUnpaidBuyLetsGo()
		{
			Play.Start(false, ("GDPR", 1), ("PlayerProgressManager.CurrentRaidId", 2), Rested);
			Play.Boot();
			// What the end of a raid leaves for the main menu.
			MainMenu.lastMercenarie = Mercenaries.Instance.GetAll().First(m => m.Type == Mercenarie.MercType.Trooper);
			Play.Until(() => Play.Shows("buyButton"));
			Assert.Contains("title: " + LocalizationManager.Instance.Get("shop.offer_trooper"), Game.Look());

			// The back key waits for the billing's answer.
			Game.Click("buyButton");
			Assert.True(AndroidInputManager.blockedManager);
			Play.Run("wait 1");
			Assert.False(AndroidInputManager.blockedManager);
			Assert.Equal(0, Credits.Instance.Value);
			Play.Run("click backgroundFade");
			Assert.False(Play.Shows("buyButton"));

			// Seen once: the shop still offers it.
			Play.Run("click basketButton");
			Assert.True(Play.Shows("ShopOffer(Clone)"));
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void PaidOfferGrantsItsContentsAndEnds()
		{
			Play.MainMenu(2, false, Rested);
			Play.Run("click basketButton");
			Play.Run("click ShopOffer(Clone)");
			var trooper = Mercenarie.MercType.Trooper;
			var inventory = GlobalInventory.Instance;
			int exp = Mercenaries.Instance.GetExpCurrentForMercType(trooper), ammo = inventory.GetAmmo(IngameItem.AmmoType.PistolAmmo),
				rifles = inventory.getCountByWeaponType(Weapon.WpType.Rifle2);
			UM_InAppService.SucceedNextPurchase();
			Play.Run("click buyButton");
			Play.Run("wait 1");

			Assert.Equal(2000, Credits.Instance.Value);
			Assert.Equal(exp + 5000, Mercenaries.Instance.GetExpCurrentForMercType(trooper));
			Assert.Equal(ammo + 200, inventory.GetAmmo(IngameItem.AmmoType.PistolAmmo));
			Assert.Equal(rifles + 1, inventory.getCountByWeaponType(Weapon.WpType.Rifle2));
			Assert.False(Timers.Instance.timeLeftFresh(trooper).TotalSeconds > 0);
			Assert.False(Play.Shows("buyButton"));
			Assert.False(PlayerProfile.AdsLocked);
			Assert.Equal("", errors.ToString());
		}

		static float ListY => Placeholders.GetField<RectTransform>(UnityEngine.Object.FindObjectOfType<ShopMenu>(), "movingPart").anchoredPosition.y;

		[Fact]
		public void ListDraggedPastTheEndAndStoppedThereSpringsBack()
		{
			Play.MainMenu(2, false, Rested);
			Play.Run("click basketButton");
			Game.Drag("ShopMenu(Clone)", 0, 1500);
			// A tap stops the list where it is.
			Game.Click("ShopMenu(Clone)");
			float stopped = ListY;
			Play.Run("wait 3");
			Assert.True(ListY < stopped - 100);
		}

		[Fact]
		public void ListScrollsToALastRowOfOneTile()
		{
			Play.MainMenu(2, false, Rested);
			Store.Instance.GetProducts().RemoveAt(0);
			Play.Run("click basketButton");
			Assert.Equal(9, Tiles);
			Game.Drag("ShopMenu(Clone)", 0, 1500);
			Play.Run("wait 10");
			// Five rows, two on screen, below the trooper offer.
			var storeItems = Placeholders.GetField<RectTransform>(UnityEngine.Object.FindObjectOfType<ShopMenu>(), "storeItems");
			var grid = storeItems.GetComponent<UnityEngine.UI.GridLayoutGroup>();
			float row = grid.cellSize.y + grid.spacing.y;
			Assert.Equal(3 * row - 20 - storeItems.anchoredPosition.y, ListY, 1);
		}

		[Fact]
		public void EndlessEnergyIsKeptByTheStoreAccount()
		{
			var dir = Play.MainMenu(2, false, Rested);
			// Only the debug menu, hidden in release, sells it.
			UM_InAppService.SucceedNextPurchase();
			ShopHandler.Instance.PurchaseEndlessEnergy();
			Play.Run("wait 1");
			Assert.True(PlayerProfile.EndlessEnergy);
			Assert.True(PlayerProfile.AdsLocked);

			// A new install on the same store account gets it back when billing connects.
			var next = Play.Start(false, ("GDPR", 1), ("PlayerProgressManager.CurrentRaidId", 2), Rested);
			File.Copy(Path.Combine(dir, "billing.txt"), Path.Combine(next, "billing.txt"));
			Play.Boot();
			Assert.True(PlayerProfile.EndlessEnergy);
			Assert.Equal("", errors.ToString());
		}
	}
}
