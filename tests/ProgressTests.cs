// The arsenal, the mercenaries, the spaceship, the gold box, the daily reward and
// the quests, driven through the host from the main menu of a returning player.
using System;
using System.Linq;
using System.Reflection;
using AlvoRo.Host;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	/// <summary>
	/// Each test starts a game at the main menu with prefs seeded by the helpers below and clicks
	/// objects through the host by name. It then checks both the live singletons and the encrypted
	/// prefs the game wrote, so a change to a save key or its format fails here.
	/// </summary>
	public class ProgressTests
	{
		/// <summary>The daily reward was taken at that time (so it is not offered again before 18 h).</summary>
		internal static (string, object) DailyTaken(DateTime time) => ("DailyRewards.data1", time.ToBinary().ToString());

		/// <summary>The spaceship is back from its last exploration (the game keeps its state across a load of an
		/// empty save, so a test says so).</summary>
		internal static (string, object) ShipDocked => ("Spaceship.data3", B64X.Encrypt("Normal 0 0", Password<Spaceship>()));

		/// <summary>A saved pref as the class that wrote it reads it.</summary>
		static string Decrypted<T>(string key) => B64X.Decrypt(PlayerPrefs.GetString(key), Password<T>());

		/// <summary>
		/// Reads the private static EncriptionPassword field of T by reflection, so the tests
		/// encrypt and decrypt prefs with the same key that class uses. If T has no such field,
		/// GetField returns null and GetValue throws.
		/// </summary>
		internal static string Password<T>() =>
			(string)typeof(T).GetField("EncriptionPassword", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		/// <summary>
		/// Asks the menu manager whether a menu of type T is open; the tests use it as their view
		/// of which screen the player is on.
		/// </summary>
		static bool MenuOpen<T>() where T : CommonMenu => MenuManager.Instance.IsOpenedMenu<T>();

		[Fact]
		public void WeaponIsEquippedAndUpgradedWithCreditsAndDuplicateCards()
		{
			// DailyTaken(now) keeps the daily reward menu from opening over the main menu, so the
			// first click reaches the Trooper.
			Play.MainMenu(2, false, DailyTaken(DateTime.Now));
			// These adds set up the owned cards. The "count: 3/3" check, and the later upgrade
			// that leaves Pistol1 with one card, both depend on them.
			GlobalInventory.Instance.AddWeapon(Weapon.WpType.Pistol1, true, 2);
			GlobalInventory.Instance.AddWeapon(Weapon.WpType.Rifle1);
			Play.Run("click Trooper");
			Play.Run("click arsenalButton");
			Assert.True(MenuOpen<ArsenalMenu>());
			Assert.Contains("count: 3/3", Game.Look());

			// Clicking the second card equips Rifle1 for the Trooper, and the choice is saved as
			// "MercType*WeaponType" in the encrypted GlobalInventory.equipped pref.
			Play.Run("click ArsenalCard(Clone) 2");
			Assert.Equal(Weapon.WpType.Rifle1, GlobalInventory.Instance.GetActualWeaponByMercType(Mercenarie.MercType.Trooper).Type);
			Assert.Equal("Trooper*Rifle1", Decrypted<GlobalInventory>("GlobalInventory.equipped"));

			// The first press shows the cost of 500; pressing again while the balance is short of
			// it opens the shop instead of upgrading.
			Play.Run("click infoClicked 1");
			Play.Run("click UpgradeButtonPressed");
			Assert.Contains("Text: 500", Game.Look());
			Play.Run("click UpgradeButtonPressed");
			Assert.True(MenuOpen<ShopMenu>());
			Play.Run("click backButton");

			// With 600 credits the upgrade goes through: 600 - 500 leaves 100, Pistol1 goes to
			// level 2, and one of its two cards is used up. Levels are saved as "Type*Level "
			// entries, hence the trailing space in the pref.
			Credits.Instance.Value = 600;
			Play.Run("click UpgradeButtonPressed");
			Assert.Equal(2, GlobalInventory.Instance.getCurrentLevelForWeaponType(Weapon.WpType.Pistol1));
			Assert.Equal(1, GlobalInventory.Instance.getCountByWeaponType(Weapon.WpType.Pistol1));
			Assert.Equal(100, Credits.Instance.Value);
			Assert.Equal("Pistol1*2 ", Decrypted<GlobalInventory>("GlobalInventory.levels"));
			Play.Run("click ArsenalCardBack(Clone)");
			Assert.Contains("count: 1/5", Game.Look());
			Play.Run("click backButton");
			// Closing the arsenal and then the fade must leave no mercenary card clone behind the
			// main menu.
			Play.Run("click fadeButton");
			Assert.False(Play.Shows("MercenarieCard(Clone)"));
		}

		[Fact]
		public void ArsenalCardShineHidesAtOnceToNoAlphaAndTheCardTurnsBackWhole()
		{
			Play.MainMenu(2, false, DailyTaken(DateTime.Now));
			Play.Run("click Trooper");
			Play.Run("click arsenalButton");
			// Finds, among all hosted objects, the arsenal card showing Pistol1; Single throws if
			// there is none or more than one.
			var pistol = EngineHost.Objects.SelectMany(g => g.GetComponents<ArsenalCard>()).Single(c => c.weapon.Type == Weapon.WpType.Pistol1);
			var shine = Placeholders.GetField<UnityEngine.UI.Image>(pistol, "borderShine");
			Assert.Equal(1, shine.color.a);
			// No wait runs between hiding and checking, so alpha must reach 0 within the call
			// itself, not through a fade over later frames.
			pistol.enableShine(false, false);
			Assert.Equal(0, shine.color.a);

			// Flipping to the info side and back must leave the card at a scale of exactly one,
			// with no partial flip scale left over.
			Play.Run("click infoClicked 1");
			Play.Run("click ArsenalCardBack(Clone)");
			Assert.Equal(Vector3.one, pistol.transform.localScale);
		}

		[Fact]
		public void DeadMercenaryIsSpedUpAndHealedThenGetsDoubleExpAndALevel()
		{
			// Timers.deathTimes holds "Type:binaryTime/" entries. A Trooper death 100 s ago still
			// counts as dead at start, so FightPressed is hidden.
			Play.MainMenu(2, false, DailyTaken(DateTime.Now), ("Timers.deathTimes", "Trooper:" + DateTime.Now.AddSeconds(-100).ToBinary() + "/"));
			// Five DNA pay for the heal below, which goes from 5 to 3. The 1000 experience is
			// given up front, before the level upgrade further down.
			DNAs.Instance.Value = 5;
			Mercenaries.Instance.IncreaseExpCurrentForMercType(Mercenarie.MercType.Trooper, 1000);
			Play.Run("click Trooper");
			Assert.False(Play.Shows("FightPressed"));

			// Speed-up goes through a rewarded ad: the loading-ad menu opens, and after 2 s the
			// boost timer has between 1 and boostUpSeconds left and its button is gone.
			Play.Run("click SpeedUpPressed");
			Assert.True(MenuOpen<LoadingAdMenu>());
			Play.Run("wait 2");
			Assert.InRange(Timers.Instance.speedTimeLeft, 1, Timers.boostUpSeconds);
			Assert.False(Play.Shows("SpeedUpPressed"));

			// Healing costs 2 DNA (5 to 3) and revives the Trooper at once, which brings the fight
			// button back.
			Play.Run("click HealPressed");
			Assert.Equal(3, DNAs.Instance.Value);
			Assert.True(Timers.Instance.isMercAlive(Mercenarie.MercType.Trooper));
			Assert.True(Play.Shows("FightPressed"));

			// Double experience takes the same ad path and also stores its start time in the
			// Timers.doubleExpTime pref.
			Play.Run("click DoubleExpPressed");
			Play.Run("wait 2");
			Assert.InRange(Timers.Instance.doubleExpTimeLeft, 1, Timers.boostUpSeconds);
			Assert.NotEmpty(PlayerPrefs.GetString("Timers.doubleExpTime"));

			// As with weapons, a second press without funds opens the shop. With 1000 credits the
			// upgrade costs 800 (1000 to 200) and takes the Trooper to level 2.
			Play.Run("click infoClicked");
			Play.Run("click UpgradeButtonPressed");
			Play.Run("click UpgradeButtonPressed");
			Assert.True(MenuOpen<ShopMenu>());
			Play.Run("click backButton");
			Credits.Instance.Value = 1000;
			Play.Run("click UpgradeButtonPressed");
			var trooper = Mercenaries.Instance.getCurrentMercenarieByType(Mercenarie.MercType.Trooper);
			Assert.Equal(2, trooper.Level);
			Assert.Equal(200, Credits.Instance.Value);
			Assert.Contains("currentRankText: " + LocalizationManager.Instance.Get("ui.card.rank2"), Game.Look());
			Play.Run("click MercenarieCardBack(Clone)");
			Play.Run("click fadeButton");
			Assert.False(Play.Shows("MercenarieCard(Clone)"));
		}

		[Fact]
		public void HealedMercenaryCardTurnsBackWholeAndHealsAgainAfterItsNextDeath()
		{
			Play.MainMenu(2, false, DailyTaken(DateTime.Now), ("Timers.deathTimes", "Trooper:" + DateTime.Now.AddSeconds(-100).ToBinary() + "/"));
			DNAs.Instance.Value = 5;
			Play.Run("click Trooper");
			// The Trooper is healed, killed again, then healed a second time. The heal button must
			// reappear and work again after the first heal.
			Play.Run("click HealPressed");
			Play.Run("click KillPressed");
			Assert.True(Play.Shows("HealPressed"));
			Play.Run("click HealPressed");
			Assert.True(Timers.Instance.isMercAlive(Mercenarie.MercType.Trooper));

			Play.Run("click infoClicked");
			Play.Run("click MercenarieCardBack(Clone)");
			// The flip back must end with the cover image at a z scale of 1, so the card stands
			// whole.
			var card = UnityEngine.Object.FindObjectOfType<MercenarieCard>();
			Assert.Equal(1, Placeholders.GetField<UnityEngine.UI.Image>(card, "cover").transform.localScale.z);
		}

		[Fact]
		public void SpaceshipIsPumpedUpSentExploringAndBringsItsRewardLater()
		{
			// ShipDocked starts the ship in the Normal state. dir is kept so the same save can be
			// restarted below.
			var dir = Play.MainMenu(2, false, DailyTaken(DateTime.Now), ShipDocked);
			// Holding upgrade for 3 s raises the ship one level for 1000 credits (1500 to 500),
			// and the new level is saved encrypted in Spaceship.data1.
			Credits.Instance.Value = 1500;
			Play.Run("click spaceshipNormalButton");
			Play.Run("hold upgradeButton 3");
			Assert.Equal(2, Spaceship.Instance.CurrentLevel);
			Assert.Equal(500, Credits.Instance.Value);
			Assert.Equal("2", Decrypted<Spaceship>("Spaceship.data1"));

			// Exploring closes the spaceship menu, and the main menu timer starts just under ten
			// minutes, so it reads 09:5x.
			Play.Run("click exploreButton");
			Assert.Equal(Spaceship.SpaceshipState.Exploring, Spaceship.Instance.State);
			Assert.False(MenuOpen<SpaceshipMenu>());
			Assert.Contains("timer: 09:5", Game.Look());

			// Ten minutes later the game starts again on the same save.
			Play.Run("quit");
			// Spaceship.data3 holds "State time time", with both times as DateTime.ToBinary
			// values. Moving each 601 s into the past means that, on restart, the ten-minute
			// exploration is already over.
			var saved = Decrypted<Spaceship>("Spaceship.data3").Split(' ');
			string Earlier(string binary) => DateTime.FromBinary(long.Parse(binary)).AddSeconds(-601).ToBinary().ToString();
			PlayerPrefs.SetString("Spaceship.data3", B64X.Encrypt(saved[0] + " " + Earlier(saved[1]) + " " + Earlier(saved[2]), Password<Spaceship>()));
			// The edited pref is written out before Game.Start loads the same directory; the boot
			// then runs until the take-reward button appears.
			PlayerPrefs.Save();
			Game.Start(dir);
			Play.Boot();
			Play.Until(() => Play.Shows("spaceshipTakeRewardButton"));

			Play.Run("click spaceshipTakeRewardButton");
			Assert.Equal(Spaceship.SpaceshipState.Normal, Spaceship.Instance.State);
			Assert.StartsWith("Normal ", Decrypted<Spaceship>("Spaceship.data3"));
			var menu = UnityEngine.Object.FindObjectOfType<SpaceshipMenu>();
			// GetComponentsInChildren with true also searches inactive children, so the hidden
			// third icon is found and its activeSelf can be checked.
			Assert.Equal(new[] { true, true, false }, new[] { "rewardIcon1", "rewardIcon2", "rewardIcon3" }
				.Select(n => menu.GetComponentsInChildren<UnityEngine.UI.Image>(true).First(i => i.name == n).gameObject.activeSelf));
			Play.Run("click takeRewardButton");
			Assert.True(Play.Shows("exploreButton"));
		}

		[Fact]
		public void GoldBoxIsDraggedOpenAndItsCardsAreGrantedPremiumFirst()
		{
			// Game.PremuimGoldBoxes = 1 makes the first of the two boxes premium, which is why the
			// loop expects the premium weapon set first.
			Play.MainMenu(2, false, DailyTaken(DateTime.Now), ("Game.PremuimGoldBoxes", 1));
			GlobalInventory.Instance.GoldBoxes = 2;
			Play.Run("click shopButton");
			Assert.True(MenuOpen<OpenGoldboxMenu>());

			var premium = new[] { Weapon.WpType.Rifle2, Weapon.WpType.Shotgun2, Weapon.WpType.Pistol3 };
			var common = new[] { Weapon.WpType.Pistol1, Weapon.WpType.Rifle1, Weapon.WpType.Shotgun1 };
			foreach (var weapons in new[] { premium, common })
			{
				// Balances are read before each box, so the checks see only what that box granted.
				int credits = Credits.Instance.Value, dna = DNAs.Instance.Value, boxes = GlobalInventory.Instance.GoldBoxes;
				// Dragging the box by (0, 300) opens it, using one box; the premium count is 0
				// from the first box on.
				Play.Run("drag dragGoldbox 0 300");
				Assert.Equal(boxes - 1, GlobalInventory.Instance.GoldBoxes);
				Assert.Equal(0, PlayerProfile.PremuimGoldBoxes);
				// Only cards on active objects are counted, and each box must deal exactly three
				// of them.
				var cards = EngineHost.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Card>()).ToList();
				Assert.Equal(3, cards.Count);
				foreach (var card in cards.Where(c => c.CardType == Card.CdType.Weapon))
					Assert.Contains(card.GetWeapon().Type, weapons);

				// Every reversed card is flipped, then each card is taken, and the wait lets the
				// grants land.
				for (int i = 0; i < 3; i++) Play.Run("click reversedCards" + i);
				for (int i = 1; i <= 3; i++) Play.Run("click card" + i);
				Play.Run("wait 2");
				// Non-weapon cards grant credits in whole steps: multiples of 1000 from a premium
				// box and of 100 from a common one, with DNA from a premium box in pairs. A
				// premium gain of 2000 passes; 1500 fails.
				Assert.Equal(0, (Credits.Instance.Value - credits) % (weapons == premium ? 1000 : 100));
				if (weapons == premium) Assert.Equal(0, (DNAs.Instance.Value - dna) % 2);
			}
			// Once both boxes are opened, GlobalInventory.data1 must read "0".
			Assert.Equal("0", Decrypted<GlobalInventory>("GlobalInventory.data1"));
			Play.Run("click backButton");
			Assert.True(MenuOpen<MainMenu>() && !MenuOpen<OpenGoldboxMenu>());
		}

		[Fact]
		public void GoldBoxMenuLeftForTheShopNoLongerTakesTheBackKey()
		{
			Play.MainMenu(2, false, DailyTaken(DateTime.Now));
			GlobalInventory.Instance.GoldBoxes = 1;
			Play.Run("click shopButton");
			// The gold box menu is left for the shop, and the shop is then closed back to the main
			// menu.
			Play.Run("click getGoldboxesButton");
			Play.Run("click backButton");
			Assert.True(MenuOpen<MainMenu>());
			// AndroidInputManager keeps its back-key handlers in a private static list. No handler
			// may still target the gold box menu, or a back press would reach a menu that is
			// closed.
			var handlers = (System.Collections.Generic.List<AndroidInputManager.EventHandler>)typeof(AndroidInputManager)
				.GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.DoesNotContain(handlers, h => h.Target is OpenGoldboxMenu);
		}

		[Fact]
		public void DailyRewardIsOfferedAfter18HoursAndGrantsTheDaysReward()
		{
			// The reward was last taken 19 h ago, past the 18 h gap, so the menu opens by itself;
			// DailyRewards.data2 starts at 4.
			Play.MainMenu(2, false, DailyTaken(DateTime.Now.AddHours(-19)), ("DailyRewards.data2", 4));
			Assert.True(MenuOpen<DailyRewardMenu>());

			// Taking the reward grants one gold box, moves data2 from 4 to 5, stamps the take time
			// within the last minute, and sets the main menu badge to 1.
			Play.Run("click takeRewardButton");
			Assert.False(MenuOpen<DailyRewardMenu>());
			Assert.Equal(1, GlobalInventory.Instance.GoldBoxes);
			Assert.Equal(5, PlayerPrefs.GetInt("DailyRewards.data2"));
			Assert.InRange((DateTime.Now - DailyRewards.Instance.lastTakeRewardTime).TotalMinutes, 0, 1);
			Assert.Contains("notificationValue: 1", Game.Look());
		}

		[Fact]
		public void CompletedQuestsPopUpAndTheirRewardsAreClaimedForNewQuests()
		{
			// The first quest was completed in a raid; the second completes with the spaceship's next level.
			Play.MainMenu(2, false, DailyTaken(DateTime.Now), ShipDocked, ("Quests.data1", "1 1 1 -1 0"), ("Quests.data2", "10 0 1 120 0"),
				("Quests.data3", "2 0 5 50 0"));
			// The 1000 credits pay for the spaceship level that completes the second quest. That
			// quest is captured now, because claiming it replaces it.
			Credits.Instance.Value = 1000;
			var upgradeQuest = Quests.Instance.ActualQuests[1];
			Play.Run("click spaceshipNormalButton");
			Play.Run("hold upgradeButton 3");
			Assert.Contains("questDesc: " + QuestPanel.GetQuestDescription(upgradeQuest), Game.Look());
			Assert.True(Placeholders.GetField<UnityEngine.UI.Image>(UnityEngine.Object.FindObjectOfType<QuestCompleteNotification>(), "shadow").gameObject.activeSelf);
			Play.Run("click backButton");
			Assert.True(MainMenuQuestLabel().activeSelf);

			// Panel 0 grants the gold box. Panel 1 grants credits, and since the upgrade spent all
			// 1000, the balance is exactly the 120 reward.
			Play.Run("click questsButton");
			Play.Run("click questPanels0");
			Assert.Equal(1, GlobalInventory.Instance.GoldBoxes);
			Play.Run("click questPanels1");
			Assert.Equal(120, Credits.Instance.Value);
			// Both claimed quests are replaced by new, incomplete quests of other types, and the
			// first is saved in its ToString(" ") form.
			Assert.All(Quests.Instance.ActualQuests, q => Assert.False(q.IsCompleted));
			Assert.NotEqual(Quest.QtType.PassSector, Quests.Instance.ActualQuests[0].Type);
			Assert.NotEqual(Quest.QtType.UpgradeSpaceship, Quests.Instance.ActualQuests[1].Type);
			Assert.Equal(Quests.Instance.ActualQuests[0].ToString(" "), PlayerPrefs.GetString("Quests.data1"));
			Play.Run("click buttonOk");
			Assert.False(MainMenuQuestLabel().activeSelf);
		}

		/// <summary>
		/// The main menu's quest notification label, looked up afresh on each call.
		/// </summary>
		static GameObject MainMenuQuestLabel() => UnityEngine.Object.FindObjectOfType<MainMenu>().questNotificationLabel.gameObject;
	}
}
