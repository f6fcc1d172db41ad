// The rules the progress jobs rest on: weapon and mercenary upgrades, respawn and boost timers, the spaceship's
// levels and exploration, the gold box draw, the daily reward cycle and the quests. Each test boots the game
// through the host to the main menu, so every manager is loaded from a fresh save as in play.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoRo.Host;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class ProgressRulesTests
	{
		/// <summary>
		/// The daily-reward pref stamped with the current time goes first, because Play.Start sets
		/// prefs in order: a caller's pref with the same key is set later and wins.
		/// </summary>
		static void Boot(params (string, object)[] prefs) =>
			Play.MainMenu(2, false, new[] { ProgressTests.DailyTaken(DateTime.Now) }.Concat(prefs).ToArray());

		/// <summary>
		/// Returns the data rows of one section of config.txt, which is read from the Resources
		/// folder beside the test binaries. If the header is missing, the result is empty.
		/// </summary>
		static string[] Rows(string header)
		{
			var lines = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "config.txt")).Split('\n');
			// Skips to the header line, then drops it and the line after it. Rows are taken up to
			// the first empty line or the next line starting with '#'. For "#spaceship" the rows
			// are the tab-separated lines below its second line.
			return lines.SkipWhile(l => l != header).Skip(2).TakeWhile(l => l.Length > 0 && l[0] != '#').ToArray();
		}

		[Fact]
		public void WeaponUpgradeNeedsEnoughCardsAndItsLevelSurvivesARestart()
		{
			Boot();
			GlobalInventory.Instance.AddWeapon(Weapon.WpType.Rifle1);
			Play.Run("click Trooper");
			Play.Run("click arsenalButton");
			// With only one Rifle1 card added, its info panel must name the rifle and offer no
			// upgrade button.
			Play.Run("click infoClicked 2");
			Assert.Contains("caption: " + LocalizationManager.Instance.Get("item.rifle1"), Game.Look());
			Assert.False(Play.Shows("UpgradeButtonPressed"));
			Play.Run("click backButton");
			Play.Run("click fadeButton");

			// Level-2 stats are read from the config before the level changes, to compare with the
			// restored weapon later.
			var level2 = ConfigLoaderNew.Instance.GetWeaponByTypeAndLevel(Weapon.WpType.Rifle1, 2);
			GlobalInventory.Instance.setLevelForWeaponType(Weapon.WpType.Rifle1, 2);
			// Removing the only card shows that the saved level is kept apart from owning the
			// weapon.
			GlobalInventory.Instance.RemoveWeapon(Weapon.WpType.Rifle1, 1);
			Assert.False(GlobalInventory.Instance.haveWeapon(Weapon.WpType.Rifle1));
			// The prefs are saved before the host reset, so GlobalInventory.Init reloads the level
			// from the save rather than from memory.
			PlayerPrefs.Save();
			EngineHost.Reset();
			GlobalInventory.Instance.Init();
			Assert.Equal(2, GlobalInventory.Instance.getCurrentLevelForWeaponType(Weapon.WpType.Rifle1));
			var weapon = WeaponsNew.Instance.getWeaponCheckingLevel(Weapon.WpType.Rifle1);
			// getWeaponCheckingLevel must rebuild the weapon from the config row of the stored
			// level, so its level, damage and price all match level 2.
			Assert.Equal((2, level2.Damage, level2.UpgradePrice), (weapon.Level, weapon.Damage, weapon.UpgradePrice));
		}

		[Fact]
		public void MercenaryWithNoWeaponOwnedGetsItsAxe()
		{
			Boot();
			// ToList takes a snapshot, so removing weapons does not change the collection being
			// walked.
			foreach (var weapon in GlobalInventory.Instance.GetWeapons().ToList())
				GlobalInventory.Instance.RemoveWeapon(weapon.Key, weapon.Value);
			var scout = Mercenarie.MercType.Scout;
			Assert.Equal(Mercenaries.Instance.getAxeForMercenarieType(scout), GlobalInventory.Instance.GetActualWeaponByMercType(scout).Type);
		}

		[Fact]
		public void MercenaryUpgradeNeedsExperienceCarriesTheRestAndKeepsAPendingRespawn()
		{
			var died = DateTime.Now.AddSeconds(-100);
			// The pref holds "Trooper:" plus the death time as DateTime.ToBinary, then a '/', so
			// the Trooper starts in the middle of a respawn.
			Boot(("Timers.deathTimes", "Trooper:" + died.ToBinary() + "/"));
			Credits.Instance.Value = 5000;
			Play.Run("click Trooper");
			Play.Run("click infoClicked");
			// Without experience, the card offers no upgrade even with 5000 credits.
			Assert.False(Play.Shows("UpgradeButtonPressed"));
			Play.Run("click MercenarieCardBack(Clone)");
			Play.Run("click fadeButton");

			Mercenaries.Instance.IncreaseExpCurrentForMercType(Mercenarie.MercType.Trooper, 1300);
			Play.Run("click Trooper");
			Play.Run("click infoClicked");
			Play.Run("click UpgradeButtonPressed");
			// After two presses the Trooper ends on level 2 with one upgrade cost paid, as the
			// asserts below require.
			Play.Run("click UpgradeButtonPressed");
			var level1 = Mercenaries.Instance.GetMercenarieByTypeAndLevel(Mercenarie.MercType.Trooper, 1);
			var level2 = Mercenaries.Instance.GetMercenarieByTypeAndLevel(Mercenarie.MercType.Trooper, 2);
			Assert.Equal(2, Mercenaries.Instance.GetLevelForMercType(Mercenarie.MercType.Trooper));
			// Experience beyond the upgrade's need carries over. For example, 1300 with
			// ExpToUpgrade 1000 leaves 300.
			Assert.Equal(1300 - level1.ExpToUpgrade, Mercenaries.Instance.GetExpCurrentForMercType(Mercenarie.MercType.Trooper));
			Assert.Equal(5000 - level1.UpgradeCost, Credits.Instance.Value);
			// The death time moves by the drop in respawn time, so the pending respawn runs on as before.
			var shift = Timers.Instance.getLastDeathTime(Mercenarie.MercType.Trooper) - died;
			// Worked case: the respawn drops from 600 to 500 for a death 100 s ago. The death time
			// moves 100 s later, so 500 - (100 - 100) = 500 seconds remain, the same as 600 - 100
			// before the upgrade.
			Assert.Equal(level1.RespawnTime - level2.RespawnTime, shift.TotalSeconds);
			// The five-second window allows for time passing since the death time was taken.
			Assert.InRange(Timers.Instance.secondsTillRespawn(Mercenarie.MercType.Trooper), level1.RespawnTime - 105, level1.RespawnTime - 100);
			Play.Run("click MercenarieCardBack(Clone)");
			Play.Run("click fadeButton");
		}

		[Fact]
		public void MercenaryMenuShowsEachPerksCostAndItsUpgradeButtonBuysTheLevel()
		{
			Boot();
			// A negative max level means no Health perk rows were loaded. Three rows are then fed
			// through ParseLine so the perk has levels to buy.
			if (Perks.Instance.GetPerkMaxLevel(Perks.PerkType.Health) < 0)
				foreach (var row in new[] { "0 0 100 0 100 0 100", "1 10 200 5 200 1 200", "2 25 0 10 0 2 0" })
					Perks.Instance.ParseLine(row.Split(' '), "perks");
			Credits.Instance.Value = 150;
			(MenuManager.Instance.OpenMenu<MercenarieMenu>() as MercenarieMenu).SetMerc(Mercenarie.MercType.Trooper);
			Play.Run("wait 0");
			Assert.Contains("upgradeCost: 100", Game.Look());

			Play.Run("click upgradeButton");
			Assert.Equal(1, Mercenaries.Instance.GetMerc(Mercenarie.MercType.Trooper).PerkLevels[Perks.PerkType.Health]);
			// The purchase takes the shown cost from the balance, 150 - 100 = 50, and the next
			// level's cost is shown at once.
			Assert.Equal(50, Credits.Instance.Value);
			Assert.Contains("upgradeCost: 200", Game.Look());
		}

		[Fact]
		public void RespawnRunsFasterDuringTheSpeedUpAndBoostsEndAfterFourHours()
		{
			Boot();
			var trooper = Mercenarie.MercType.Trooper;
			int respawn = Mercenaries.Instance.getCurrentMercenarieByType(trooper).RespawnTime;
			Assert.True(Timers.Instance.isMercAlive(trooper));
			Timers.Instance.setLastDeathTime(trooper, DateTime.Now.AddSeconds(-100));
			// The one-second window covers time elapsed and rounding of the remaining seconds.
			Assert.InRange(Timers.Instance.secondsTillRespawn(trooper), respawn - 101, respawn - 100);
			Assert.False(Timers.Instance.isMercAlive(trooper));

			// Without a running speed-up, caching the time changes nothing.
			Timers.Instance.cacheUpTimeNow();
			Assert.InRange(Timers.Instance.secondsTillRespawn(trooper), respawn - 101, respawn - 100);
			// A speed-up started a minute ago has taken another minute off.
			Timers.Instance.setSpeedUpStartTime(DateTime.Now.AddSeconds(-60));
			Timers.Instance.cacheUpTimeNow();
			// The speed-up adds its own minute on top of the 100 s since death, leaving about
			// respawn - 160. The window is wider because two time stamps are involved.
			Assert.InRange(Timers.Instance.secondsTillRespawn(trooper), respawn - 162, respawn - 159);
			Assert.InRange(Timers.Instance.speedTimeLeft, Timers.boostUpSeconds - 61, Timers.boostUpSeconds - 59);

			// A death one second longer ago than the respawn time must count as alive.
			Timers.Instance.setLastDeathTime(trooper, DateTime.Now.AddSeconds(-respawn - 1));
			Assert.True(Timers.Instance.isMercAlive(trooper));
			// A double-exp boost started exactly boostUpSeconds ago must have no time left.
			Timers.Instance.setDoubleExpStartTime(DateTime.Now.AddSeconds(-Timers.boostUpSeconds));
			Assert.True(Timers.Instance.doubleExpTimeLeft <= 0);

			PlayerPrefs.Save();
			EngineHost.Reset();
			Timers.Instance.Init();
			// After reload the Trooper stays alive and its death time is still stored, and the
			// speed-up keeps counting from its saved start.
			Assert.True(Timers.Instance.isMercAlive(trooper));
			Assert.NotNull(Timers.Instance.lastDeathTime(trooper));
			Assert.InRange(Timers.Instance.speedTimeLeft, Timers.boostUpSeconds - 61, Timers.boostUpSeconds - 59);
		}

		[Theory]
		[InlineData(45, ":", false, "00:45")]
		[InlineData(754, " ", false, "12 34")]
		[InlineData(90000, ":", false, "25:00")]
		[InlineData(3725, " ", true, "01:02 05")]
		public void RespawnTimeIsShownInMinutesOrHours(int seconds, string separator, bool full, string shown) =>
			Assert.Equal(shown, MercenarieCard.getTimeStringBySeconds(seconds, separator, full));

		[Fact]
		public void SpaceshipLevelsAtItsCostsAndExploresForItsLevelsTime()
		{
			Boot(ProgressTests.ShipDocked);
			var ship = Spaceship.Instance;
			// The first #spaceship row is read as ints. Indexed by level, it gives the total
			// credits for that level, and from index 7 the exploration time per level.
			var costs = Rows("#spaceship")[0].Split('\t').Select(int.Parse).ToArray();
			// A new ship starts at level 1, holding exactly the credits of level 1.
			Assert.Equal((1, costs[1]), (ship.CurrentLevel, ship.CurrentCredits));
			int levels = 0;
			Action gained = () => levels++;
			ship.OnNextLevelGained += gained;
			try
			{
				// One credit short of level 2's total must not level up. The next single credit
				// must.
				ship.AddCredits(costs[2] - costs[1] - 1);
				Assert.Equal(1, ship.CurrentLevel);
				ship.AddCredits(1);
				Assert.Equal(2, ship.CurrentLevel);
				// Each step adds exactly the missing credits for the next level, up to level 6.
				for (int level = 3; level <= 6; level++) ship.AddCredits(costs[level] - ship.CurrentCredits);
				ship.AddCredits(100000);
				// The extra 100000 stays at level 6. Five level-ups, 1 to 6, fire the event five
				// times.
				Assert.Equal((6, 5), (ship.CurrentLevel, levels));
				Assert.True(ship.IsLastLevelReached);
			}
			finally
			{
				// Unsubscribing in finally keeps the counter off the shared ship if an assert
				// throws.
				ship.OnNextLevelGained -= gained;
			}

			ship.RewardTaken();
			Assert.Equal(Spaceship.SpaceshipState.Normal, ship.State);
			ship.StartExploration();
			var (start, finish) = (ship.StartExplorationTime, ship.FinishExplorationTime);
			// A level-6 exploration lasts the time in column 7 + 6 of the row.
			Assert.Equal(costs[7 + 6], (finish - start).TotalSeconds);
			ship.StartExploration();
			// Starting again while exploring keeps the original start time.
			Assert.Equal(start, ship.StartExplorationTime);

			// Saved as exploring since before its time ran out: the next frame makes the reward ready.
			var password = ProgressTests.Password<Spaceship>();
			// The saved state is written as the plain text "Exploring <start> <finish>" with both
			// times an hour earlier, so the finish is already past. It is encrypted with the same
			// password the decrypt below uses.
			PlayerPrefs.SetString("Spaceship.data3", B64X.Encrypt("Exploring " + start.AddHours(-1).ToBinary() + " " + finish.AddHours(-1).ToBinary(), password));
			ship.Load();
			// data3 holds only the state, so loading it leaves the level alone.
			Assert.Equal(6, ship.CurrentLevel);
			Play.Run("wait 1");
			Assert.Equal(Spaceship.SpaceshipState.NeedTakeReward, ship.State);
			ship.RewardTaken();
			Assert.Equal(Spaceship.SpaceshipState.Normal, ship.State);
			Assert.StartsWith("Normal ", B64X.Decrypt(PlayerPrefs.GetString("Spaceship.data3"), password));
		}

		[Fact]
		public void EachGoldBoxCardGrantsItsKindAndSortsWithoutFailing()
		{
			Boot();
			// Four placeholder cards stand in for the gold box's card slots. Draw fills one slot
			// from a CardInfo of id, amount 1 and kind.
			var cards = Enumerable.Range(0, 4).Select(i => Placeholders.Make<Card>(null, "card" + i)).ToList();
			Card Draw(int slot, string type, string id) =>
				OpenGoldboxMenu.GetCardByCardInfo(cards[slot], new CardInfo(id, 1, type));

			var commandos = Mercenarie.MercType.Commandos;
			Assert.True(Mercenaries.Instance.IsMercenarieLocked(commandos));
			Draw(0, "mercenarie", "Commandos");
			Assert.False(Mercenaries.Instance.IsMercenarieLocked(commandos));
			// A second draw of a mercenary that is already unlocked is asserted to leave it with
			// 10000 experience.
			Draw(0, "mercenarie", "Commandos");
			Assert.Equal(10000, Mercenaries.Instance.GetExpCurrentForMercType(commandos));

			int locations = Locations.Instance.GetAllUnlockedCount();
			Draw(0, "location", "2");
			Assert.Equal(locations + 1, Locations.Instance.GetAllUnlockedCount());
			Draw(0, "monster", "Golem");
			Assert.Contains(Monster.MnType.Golem, Monsters.Instance.GetAllUnlocked());

			Assert.Equal(Card.CdType.Weapon, Draw(0, "weapon", "Rifle2").CardType);
			Assert.Equal(Weapon.WpType.Rifle2, cards[0].GetWeapon().Type);
			Assert.Equal(1, GlobalInventory.Instance.getCountByWeaponType(Weapon.WpType.Rifle2));
			Draw(1, "weapon", "Pistol1");
			// The fresh save's Pistol1 count plus this draw come to 2.
			Assert.Equal(2, GlobalInventory.Instance.getCountByWeaponType(Weapon.WpType.Pistol1));
			// A "credits" card whose id is Dna2 becomes a DNA card, while a numeric id becomes a
			// credits card.
			Assert.Equal(Card.CdType.Dna, Draw(2, "credits", "Dna2").CardType);
			Assert.Equal(Card.CdType.Credits, Draw(3, "credits", "1000").CardType);
			Assert.Contains("value: 1000", Game.Look());

			// The sort must finish on a mix of weapon, DNA and credits cards. The Rifle2 card must
			// keep its rarity through it.
			cards.Sort(Card.comparison);
			Assert.Equal(Card.Rarity.Rare, cards.Single(c => c.CardType == Card.CdType.Weapon && c.GetWeapon().Type == Weapon.WpType.Rifle2).CardRarity);
			cards.ForEach(c => UnityEngine.Object.Destroy(c.gameObject));
			// Destroy takes effect at the end of the frame, so one frame is run before the test
			// ends.
			Play.Run("wait 0");
		}

		[Fact]
		public void CardOrderIsTheSameBothWaysNewCardsFirstThenByType()
		{
			Boot();
			var cards = Enumerable.Range(0, 4).Select(i => Placeholders.Make<Card>(null, "card" + i)).ToList();
			OpenGoldboxMenu.GetCardByCardInfo(cards[0], new CardInfo("Rifle2", 1, "weapon"));
			OpenGoldboxMenu.GetCardByCardInfo(cards[1], new CardInfo("Shotgun2", 1, "weapon"));
			OpenGoldboxMenu.GetCardByCardInfo(cards[2], new CardInfo("1000", 1, "credits"));
			OpenGoldboxMenu.GetCardByCardInfo(cards[3], new CardInfo("Dna2", 1, "credits"));

			Assert.Equal(0, Card.comparison(cards[0], cards[0]));
			// Swapping the two weapon cards must flip the sign of the comparison.
			Assert.Equal(-Math.Sign(Card.comparison(cards[1], cards[0])), Math.Sign(Card.comparison(cards[0], cards[1])));
			// Credits sort after a weapon, and DNA before credits, in both orders.
			Assert.True(Card.comparison(cards[2], cards[0]) > 0);
			Assert.True(Card.comparison(cards[3], cards[2]) < 0);
			Assert.True(Card.comparison(cards[2], cards[3]) > 0);
			cards.ForEach(c => UnityEngine.Object.Destroy(c.gameObject));
			Play.Run("wait 0");
		}

		[Fact]
		public void AGoldBoxCardShownAgainCollectsOnOneTap()
		{
			Boot();
			// A clone, as the gold box's pool makes its cards.
			var made = Placeholders.Make<Card>(null, "card");
			// The card is instantiated from the placeholder, as the pool does.
			var card = UnityEngine.Object.Instantiate(made.gameObject).GetComponent<Card>();
			OpenGoldboxMenu.GetCardByCardInfo(card, new CardInfo("1000", 1, "credits"));
			card.gameObject.SetActive(false);
			// Deactivating and reactivating mimics the card being shown again from the pool.
			card.gameObject.SetActive(true);
			int credits = Credits.Instance.Value;
			// The button's onClick is invoked directly, as one tap.
			Placeholders.GetField<UnityEngine.UI.Button>(card, "button").onClick.Invoke();
			Game.Wait(0.5f);
			// After half a second the card is still active, and the 1000 credits were paid once.
			Assert.True(card.gameObject.activeSelf);
			Assert.Equal(credits + 1000, Credits.Instance.Value);
			UnityEngine.Object.Destroy(card.gameObject);
			UnityEngine.Object.Destroy(made.gameObject);
			Play.Run("wait 0");
		}

		[Fact]
		public void DropsFollowTheirWeights()
		{
			// A fixed seed makes the 4000 draws repeatable.
			UnityEngine.Random.InitState(3);
			var items = new List<Pair<float, string>> { new Pair<float, string>(1, "rare"), new Pair<float, string>(3, "common"), new Pair<float, string>(0, "never") };
			var drawn = Enumerable.Range(0, 4000).Select(_ => DropManager<string>.GenerateDrop(items)).ToList();
			Assert.DoesNotContain("never", drawn);
			// With weights 1 and 3, "common" should come up about 3/4 of 4000, or 3000. A zero
			// weight must never be drawn.
			Assert.InRange(drawn.Count(d => d == "common"), 2800, 3200);
		}

		[Fact]
		public void DailyRewardsWait18HoursAndCycleThroughSixteenDays()
		{
			Boot();
			var daily = DailyRewards.Instance;
			daily.lastTakeRewardTime = DateTime.Now.AddHours(-17.9);
			// At 17.9 h the reward is not yet due. TakeReward then changes nothing, so
			// nextRewardId stays 0.
			Assert.False(daily.CanTakeReward());
			daily.TakeReward();
			Assert.Equal(0, daily.nextRewardId);
			// A last-take time in the future also allows taking.
			daily.lastTakeRewardTime = DateTime.Now.AddHours(19);
			Assert.True(daily.CanTakeReward());

			int credits = Credits.Instance.Value, dna = DNAs.Instance.Value, shells = GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.Shrapnel);
			for (int day = 1; day <= 16; day++)
			{
				// Each day's take is stamped 18 h back, exactly at the limit.
				daily.lastTakeRewardTime = DateTime.Now.AddHours(-18);
				daily.TakeReward();
				// The id wraps after sixteen takes: day 16 gives 16 % 16 = 0.
				Assert.Equal(day % 16, daily.nextRewardId);
			}
			// The last take stamped the present, so no reward is due.
			Assert.False(daily.CanTakeReward());
			// The totals over one full cycle are the sums of all sixteen rewards.
			Assert.Equal(2, GlobalInventory.Instance.GoldBoxes);
			Assert.Equal(2 * Items.Instance.GetMoneyValue(IngameItem.ItType.CreditsLargePack), Credits.Instance.Value - credits);
			Assert.Equal(1 + 2 * 2, DNAs.Instance.Value - dna);
			Assert.Equal(3 * Items.Instance.GetAmmoValue(IngameItem.ItType.ShellBox), GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.Shrapnel) - shells);
		}

		[Fact]
		public void NewQuestsTakeATypeNotInTheListWithTheConfiguredReward()
		{
			Boot();
			// Each #quests row maps a quest type to its ints: drop chance, minimum and maximum
			// progress, then reward per unit of progress.
			var info = Rows("#quests").Select(r => r.Split('\t')).ToDictionary(r => Enum.Parse<Quest.QtType>(r[0]), r => r.Skip(1).Select(int.Parse).ToArray());
			// Seed 5 makes the 300 draws repeatable. GenerateQuest does not add its quest to
			// ActualQuests.
			UnityEngine.Random.InitState(5);
			for (int i = 0; i < 300; i++)
			{
				var quest = Quests.Instance.GenerateQuest();
				Assert.DoesNotContain(Quests.Instance.ActualQuests, q => q.Type == quest.Type);
				var row = info[quest.Type];
				Assert.True(row[0] > 0, quest.Type + " has no drop chance");
				// GatherCredits targets are stored times 100, so they are divided by 100 before
				// the range check. For example, 3000 becomes 30.
				int progress = quest.MaxProgress / (quest.Type == Quest.QtType.GatherCredits ? 100 : 1);
				Assert.InRange(progress, row[1], row[2]);
				// A reward of -1 is not a credit amount, so its check is skipped.
				if (quest.Reward != -1) Assert.Equal(progress * row[3], quest.Reward);
			}

			// At the spaceship's last level its quest is neither drawn nor kept from a save.
			while (!Spaceship.Instance.IsLastLevelReached) Spaceship.Instance.AddCredits(100000);
			// Saved quests read as type, current progress, maximum progress, reward and target.
			PlayerPrefs.SetString("Quests.data1", "10 0 1 300 0");
			PlayerPrefs.SetString("Quests.data2", "8 0 1 40 0");
			Quests.Instance.Load();
			Assert.DoesNotContain(Quests.Instance.ActualQuests, q => q.Type == Quest.QtType.UpgradeSpaceship || q.Type == Quest.QtType.SellWeapons);
			for (int i = 0; i < 100; i++) Assert.NotEqual(Quest.QtType.UpgradeSpaceship, Quests.Instance.GenerateQuest().Type);
		}

		[Fact]
		public void QuestProgressCountsOnlyItsTargetAndItsRewardIsPaidOnceCompleted()
		{
			// The three quests are: kill two Ghouls for 100, gather 50 Shrapnel with reward -1,
			// and one quest of type 3 with maximum 1 for 40.
			Boot(("Quests.data1", "0 0 2 100 " + (int)Monster.MnType.Ghoul), ("Quests.data2", "9 0 50 -1 " + (int)IngameItem.AmmoType.Shrapnel),
				("Quests.data3", "3 0 1 40 0"));
			var quests = Quests.Instance.ActualQuests;
			var completed = new List<Quest>();
			Action<Quest> onCompleted = completed.Add;
			Quests.Instance.OnQuestCompleted += onCompleted;
			try
			{
				// A Golem kill does not count for the Ghoul quest. The Ghoul kill brings it to 1
				// of 2.
				Quests.Instance.RegisterMonsterKill(Monster.MnType.Golem);
				Quests.Instance.RegisterMonsterKill(Monster.MnType.Ghoul);
				Assert.Equal(1, quests[0].CurrentProgress);
				// Claiming the reward of an unfinished quest leaves it in its place.
				Quests.Instance.GainRewardForQuest(quests[0]);
				Assert.Equal(Quest.QtType.KillMonster, quests[0].Type);

				GlobalInventory.Instance.AddAmmo(IngameItem.AmmoType.PistolAmmo, 60);
				// Pistol ammo does not count. 60 Shrapnel stops at the maximum of 50.
				GlobalInventory.Instance.AddAmmo(IngameItem.AmmoType.Shrapnel, 60);
				Assert.Equal(50, quests[1].CurrentProgress);
				Quests.Instance.RegisterEvent(Quest.QtType.DestroyBox, 3);
				// Two events, the first with 3, leave the one-step quest at 1 and complete it
				// once. Only its progress field changes in the save.
				Quests.Instance.RegisterEvent(Quest.QtType.DestroyBox);
				Assert.Equal(new[] { Quest.QtType.GatherAmmo, Quest.QtType.DestroyBox }, completed.Select(q => q.Type));
				Assert.Equal("3 1 1 40 0", PlayerPrefs.GetString("Quests.data3"));

				var boxQuest = quests[2];
				Quests.Instance.GainRewardForQuest(quests[1]);
				Quests.Instance.GainRewardForQuest(boxQuest);
				// Paying the -1 quest and the 40-credit quest leaves one gold box and 40 credits.
				// The paid box quest is taken out of the live list.
				Assert.Equal((1, 40), (GlobalInventory.Instance.GoldBoxes, Credits.Instance.Value));
				Assert.DoesNotContain(boxQuest, quests);
			}
			finally
			{
				Quests.Instance.OnQuestCompleted -= onCompleted;
			}
		}
	}
}
