// The splash and consent, the loader, and the start of the game, driven through the host.
using System;
using System.Linq;
using AlvoRo.Host;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	/// <summary>
	/// Nothing to dispose here: each test starts its own game through Play.Start or Play.MainMenu.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void NewPlayerIsAskedForConsentAndTheLoaderWaitsForIt()
		{
			// With no preset prefs the player has not consented, so the consent popup shows and
			// the loader must not go past it, even ten seconds later.
			Play.Start();
			Play.Run("wait 3");
			var screen = Game.Look();
			Assert.Contains("menus: DSPopup", screen);
			Assert.Contains("yesButton", screen);
			Play.Run("wait 10");
			Assert.False(Play.Shows("introTransform"));

			// Refusing stores 0 for GDPR, and the popup asks again two seconds on.
			Play.Run("click noButton");
			Assert.Equal(0, PlayerPrefs.GetInt("GDPR"));
			Play.Run("wait 2");
			Assert.Contains("yesButton", Game.Look());
		}

		[Fact]
		public void AcceptingLoadsTheDataAndOpensTheFirstRaid()
		{
			Play.Start();
			Play.Run("wait 3");
			Play.Run("click yesButton");
			Play.Boot();

			Assert.Equal(1, PlayerPrefs.GetInt("GDPR"));
			// A first accepted start counts one launch, unlocks one of ten locations and leads to
			// the map of location 1 with the Trooper.
			Assert.Equal(1, PlayerPrefs.GetInt("Game.LaunchCount"));
			Assert.Equal(10, Singleton<Locations>.Instance.GetAll().Count());
			Assert.Equal(1, Singleton<Locations>.Instance.GetAllUnlockedCount());
			Assert.Equal(3, Singleton<Quests>.Instance.ActualQuests.Count());
			Play.Until(() => UnityEngine.Object.FindObjectOfType<ScreenManager>().activeScreens.ContainsKey(typeof(MapViewer)));
			var raid = GameManager.Instance.GetRaidData();
			Assert.Equal(1, raid.CurrentLocation.Id);
			Assert.Equal(Mercenarie.MercType.Trooper, raid.CurrentMerc.Type);
		}

		[Fact]
		public void AFailedConnectionWhileLoadingStartsTheLoadOverInsteadOfGoingOn()
		{
			Play.Start(false, ("GDPR", 1), ("PlayerProgressManager.CurrentRaidId", 2), ShopTests.Rested);
			// The loader has just asked for sign-in and waits for it when the failure comes.
			for (int i = 0; i < 900 && Integration.Instance?.OnUnsuccessfulConnection == null; i++) Game.Wait(Game.FrameTime);
			Integration.Instance.OnUnsuccessfulConnection();
			// The aborted pass would be done by now; the new one is still loading.
			Game.Wait(5f);
			Assert.Equal(0, PlayerPrefs.GetInt("Game.LaunchCount"));
			Play.Boot();
			Play.Until(() => MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Assert.Equal(1, PlayerPrefs.GetInt("Game.LaunchCount"));
		}

		[Fact]
		public void ReturningPlayerGetsTheMainMenuWithTheMoneyBars()
		{
			Play.MainMenu(2, false, ("DailyRewards.data1", DateTime.Now.ToBinary().ToString()), ("Credits.data", ""));
			var screen = Game.Look();
			Assert.Contains("menus: MainMenu", screen);
			Assert.DoesNotContain("DailyRewardMenu", screen);
			// The failure message carries the whole screen dump to show what was missing.
			foreach (var button in new[] { "shopButton", "questsButton", "settingsButton", "spaceshipNormalButton", "Trooper" })
				Assert.True(Play.Shows(button), button + " missing:\n" + screen);
			Assert.False(Play.Shows("debugButton"));
			Assert.NotNull(SharedPanel.Instance.GetCreditsBar());
			Assert.NotNull(SharedPanel.Instance.GetDnaBar());
		}

		[Fact]
		public void TheHiddenArsenalButtonTakesNoTaps()
		{
			Play.MainMenu(2, false, ShopTests.Rested);
			// The arsenal button is hidden three ways: transparent, letting taps through and
			// inactive.
			var arsenal = SharedPanel.Instance.GetArsenalButton().GetComponent<CanvasGroup>();
			Assert.Equal(0f, arsenal.alpha);
			Assert.False(arsenal.blocksRaycasts);
			Assert.False(arsenal.gameObject.activeSelf);
		}

		[Fact]
		public void OpeningAMenuTellsItsListenersWhichOne()
		{
			Play.MainMenu(2, false, ShopTests.Rested);
			CommonMenu opened = null;
			// Subscribed after the main menu is open, so only the settings menu opening is caught,
			// and it must be the very instance the manager holds.
			MenuManager.Instance.MenuOpened += menu => opened = menu;
			Play.Run("click settingsButton");
			Assert.Same(MenuManager.Instance.GetOpenedMenu<SettingsMenu>(), opened);
		}
	}
}
