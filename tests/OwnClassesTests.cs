// Rules kept by the game's own classes: money and DNA, the config parsers of locations, cards and map cards,
// achievements, and the Android back key. Each test starts from cleared prefs in a save folder of its own and
// boots the managers in the loader's order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoRo;
using AlvoRo.DataUpdateScripts;
using SA.CrossPlatform.GameServices;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class OwnClassesTests : IDisposable
	{
		static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Resources", "config.txt");

		public OwnClassesTests()
		{
			// Each test gets a save folder of its own under the temp path. The static state of the
			// back-key manager and the achievement sync is reset here and again in Dispose, so no
			// test sees another's handlers or flags.
			EngineHost.SaveDir = Path.Combine(Path.GetTempPath(), "alvoro-own-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EngineHost.SaveDir);
			EngineHost.Reset();
			PlayerPrefs.DeleteAll();
			// Random is seeded with 7, so the card and location draws repeat from run to run.
			UnityEngine.Random.InitState(7);
			AndroidInputManager.Clear();
			AndroidInputManager.blockedManager = false;
			AchievManager.readyToSync = false;
		}

		public void Dispose()
		{
			AndroidInputManager.Clear();
			AndroidInputManager.blockedManager = false;
			AchievManager.readyToSync = false;
			EngineHost.Reset();
			try { Directory.Delete(EngineHost.SaveDir, true); } catch (IOException) { }
		}

		/// <summary>What Loader.Start does before the game scene: the managers' Init, the configs, then Load.</summary>
		internal static void BootManagers()
		{
			Credits.Instance.Init();
			DNAs.Instance.Init();
			Locations.Instance.Init();
			Monsters.Instance.Init();
			GlobalInventory.Instance.Init();
			Timers.Instance.Init();

			WeaponsNew.Instance.Init();
			ConfigLoaderNew.Instance.loadMercs();
			Mercenaries.Instance.Init(false);
			Mercenaries.Instance.ParseAll();

			// ConfigLoader.Clear comes before the parsers are added because tests that restart the
			// prefs call BootManagers a second time in one process. Load then reads the config for
			// all eleven parsers.
			ConfigLoader.Instance.Clear();
			foreach (IConfigParser parser in new IConfigParser[] { Locations.Instance, Spaceship.Instance, Monsters.Instance,
				Quests.Instance, Cards.Instance, Items.Instance, AmmoTerminalData.Instance, GlobalParamsManager.Instance,
				MapCards.Instance, Store.Instance, Offers.Instance })
			{
				ConfigLoader.Instance.AddParser(parser);
			}
			ConfigLoader.Instance.Load();

			// Saved progress is read only after every table has been parsed.
			Locations.Instance.Load();
			Monsters.Instance.Load();
			Mercenaries.Instance.Load();
			GlobalInventory.Instance.LoadPrevouslyEquippedWeapons();
			Spaceship.Instance.Load();
			Quests.Instance.Load();
		}

		/// <summary>Writes the prefs to the save folder and reads them back, as a restart of the game does.</summary>
		static void ReloadPrefs()
		{
			PlayerPrefs.Save();
			EngineHost.Reset();
		}

		/// <summary>The data rows of the shipped config's table whose header is exactly this line.</summary>
		internal static List<string[]> Rows(string header)
		{
			var rows = new List<string[]>();
			bool inTable = false, title = false;
			// A line starting with # opens a table only when it equals the header exactly, so
			// "#mapcards" does not pick up "#mapcards bosses". The first non-empty line after it
			// holds column titles and is skipped, rows are then split on tabs until the next #
			// line, and empty lines are skipped without closing the table.
			foreach (var line in File.ReadAllText(ConfigPath).Split('\n'))
			{
				if (line.Length == 0) continue;
				if (line[0] == '#')
				{
					inTable = line == header;
					title = inTable;
					continue;
				}
				if (title) { title = false; continue; }
				if (inTable) rows.Add(line.Split('\t'));
			}
			return rows;
		}

		static int Int(string s) => Convert.ToInt32(s);

		[Fact]
		public void CreditsSpendingIsRefusedWhenShortAndLogOnlyOnlyBooksIt()
		{
			BootManagers();
			var changes = new List<(int value, int delta)>();
			Action<int, int> onChanged = (v, d) => changes.Add((v, d));
			Credits.Instance.OnChanged += onChanged;
			try
			{
				// Setting Value fires OnChanged with the new value and the change, here (100, 100)
				// from 0.
				Credits.Instance.Value = 100;

				// A refused spend returns false, keeps 100 and fires nothing.
				Assert.False(Credits.Instance.SpendCredits(150, "Test"));
				Assert.Equal(100, Credits.Instance.Value);

				Assert.True(Credits.Instance.SpendCredits(40, "Test", false));
				Assert.Equal(60, Credits.Instance.Value);

				// Log only: the caller took the credits itself (the spaceship pump).
				Assert.True(Credits.Instance.SpendCredits(500, "UpgradeSpaceship", true));
				// The log-only spend returned true yet left 60 in place and fired nothing.
				Assert.Equal(60, Credits.Instance.Value);

				Assert.Equal(new[] { (100, 100), (60, -40) }, changes);
			}
			finally
			{
				Credits.Instance.OnChanged -= onChanged;
			}
		}

		[Fact]
		public void DnaSpendingIsRefusedWhenShort()
		{
			BootManagers();
			DNAs.Instance.Value = 3;

			Assert.False(DNAs.Instance.SpendDna(5, "Test"));
			Assert.Equal(3, DNAs.Instance.Value);

			Assert.True(DNAs.Instance.SpendDna(2, "Test"));
			Assert.Equal(1, DNAs.Instance.Value);
		}

		[Fact]
		public void DnaSetWithDelayIsStoredAtOnceAndAnnouncedLater()
		{
			BootManagers();
			DNAs.Instance.Value = 4;
			var changes = new List<(int value, int delta)>();
			Action<int, int> onChanged = (v, d) => changes.Add((v, d));
			DNAs.Instance.OnChanged += onChanged;
			try
			{
				// The value changes at once, while the announcement waits 0.5 seconds of game
				// time.
				DNAs.Instance.setValue(10, 0.5f);
				Assert.Equal(10, DNAs.Instance.Value);
				Assert.Empty(changes);

				// 20 frames of 1/30 s make about 0.67 s, which is past the delay. The single event
				// carries 10 and the change from 4, which is 6.
				for (int i = 0; i < 20; i++) EngineHost.Step(1f / 30f);
				Assert.Equal(new[] { (10, 6) }, changes);
			}
			finally
			{
				DNAs.Instance.OnChanged -= onChanged;
			}
		}

		[Fact]
		public void CreditsAndDnaSurviveAReloadOfThePrefs()
		{
			BootManagers();
			Credits.Instance.Value = 1234;
			DNAs.Instance.Value = 17;
			PlayerPrefs.Save();
			// Changes after the last save are lost with the restart.
			Credits.Instance.Value = 5;
			DNAs.Instance.Value = 2;

			EngineHost.Reset();
			var changes = new List<(int value, int delta)>();
			Action<int, int> onChanged = (v, d) => changes.Add((v, d));
			Credits.Instance.OnChanged += onChanged;
			try
			{
				// 1229 is 1234 less the unsaved 5 still held in memory, so Init announces the
				// change from the value it replaces. Only Credits is watched here.
				Credits.Instance.Init();
				DNAs.Instance.Init();
			}
			finally
			{
				Credits.Instance.OnChanged -= onChanged;
			}

			Assert.Equal(1234, Credits.Instance.Value);
			Assert.Equal(17, DNAs.Instance.Value);
			// Init tells the bars, which subscribed once.
			Assert.Equal(new[] { (1234, 1229) }, changes);
		}

		[Fact]
		public void LocationsAreParsedFromTheShippedConfig()
		{
			BootManagers();
			var rows = Rows("#locations");
			Assert.NotEmpty(rows);

			var locations = Locations.Instance.GetAll().ToList();
			// Rows and parsed locations must match in count, order and id.
			Assert.Equal(rows.Select(r => Int(r[0])), locations.Select(l => l.Id));
			foreach (var row in rows)
			{
				var loc = Locations.Instance.GetLocationById(Int(row[0]));
				Assert.Equal(Int(row[1]), loc.StarsCount);
				Assert.Equal(Int(row[2]), loc.MinRooms);
				Assert.Equal(Int(row[3]), loc.MaxRooms);
				Assert.Equal(Int(row[4]), loc.GoldboxChance);
				Assert.Equal(Int(row[5]), loc.AmmoTerminalChance);
				Assert.Equal(Int(row[6]), loc.HealTerminalChance);
				Assert.Equal(Int(row[7]), loc.UnknownMonsterChance);
				Assert.Equal(Int(row[8]), loc.MinMonstersInRoom);
				Assert.Equal(Int(row[9]), loc.MaxMonstersInRoom);
				// Columns 12 to 15 are space-separated name:weight pairs, rebuilt here from the
				// parsed pairs (Y the name, X the weight) and compared as text.
				Assert.Equal(row[12], string.Join(" ", loc.Content.Select(p => p.Y + ":" + p.X)));
				Assert.Equal(row[13], string.Join(" ", loc.ItemsOnMap.Select(p => p.Y + ":" + p.X)));
				Assert.Equal(row[14], string.Join(" ", loc.ItemsOnMonsters.Select(p => p.Y + ":" + p.X)));
				Assert.Equal(row[15], string.Join(" ", loc.EventsOnMap.Select(p => p.Y + ":" + p.X)));

				float monsters = loc.Content.Where(p => p.Y == "monsters").Sum(p => p.X);
				// This is the monsters' share in percent, checked to 3 decimals. Weights of 30 for
				// monsters out of a total of 120 would give 25.
				Assert.Equal(monsters * 100f / loc.Content.Sum(p => p.X), Locations.Instance.getProbabilityForLocationId(loc.Id, "monsters"), 3);
			}

			// Only the rows marked Unlocked are open on a new game, and only they are drawn.
			var openAtStart = rows.Where(r => r[11] == "1").Select(r => Int(r[0])).ToList();
			Assert.Contains(1, openAtStart);
			Assert.Equal(openAtStart.Count, Locations.Instance.GetAllUnlockedCount());
			// Every one of 100 weighted draws must land on a location that is open at the start.
			for (int i = 0; i < 100; i++)
				Assert.Contains(Locations.Instance.GetRandomUnlockedLocationIdConsideringWeightGen(), openAtStart);
		}

		[Fact]
		public void LocationUnlocksSurviveAReloadOfThePrefs()
		{
			BootManagers();
			int atStart = Locations.Instance.GetAllUnlockedCount();
			var locked = Rows("#locations").Where(r => r[11] != "1").Select(r => Int(r[0])).First();

			Locations.Instance.Unlock(locked);
			// Unlocking the same location twice counts once.
			Locations.Instance.Unlock(locked);
			Assert.Equal(atStart + 1, Locations.Instance.GetAllUnlockedCount());

			// After the restart, the boot reads the unlock back from the saved prefs.
			ReloadPrefs();
			BootManagers();
			Assert.Equal(atStart + 1, Locations.Instance.GetAllUnlockedCount());

			Locations.Instance.UnlockAll();
			Assert.Equal(Locations.Instance.GetAll().Count(), Locations.Instance.GetAllUnlockedCount());
		}

		[Fact]
		public void CardsAreParsedFromTheShippedConfigAndDrawnFromTheirPool()
		{
			BootManagers();
			var rows = Rows("#cards");
			int raid = PlayerProgressManager.Instance.CurrentRaidId;
			// A pool holds every row of that pool whose column 3 is at most the current raid id,
			// keyed as "kind id".
			HashSet<string> Pool(string pool) => new HashSet<string>(rows
				.Where(r => r[4] == pool && Int(r[3]) <= raid).Select(r => r[1] + " " + r[0]));
			var common = Pool("common");
			var premium = Pool("premium");
			Assert.NotEmpty(common);
			Assert.NotEmpty(premium);

			var drawnCommon = new HashSet<string>();
			var drawnPremium = new HashSet<string>();
			for (int i = 0; i < 500; i++)
			{
				// The second argument picks the pool, false for common and true for premium, as
				// the asserts below show.
				var card = Cards.Instance.GetRandomCard(false, false);
				drawnCommon.Add(card.Type + " " + card.Id);
				card = Cards.Instance.GetRandomCard(false, true);
				drawnPremium.Add(card.Type + " " + card.Id);
			}
			// Subset takes the expected set first, so 500 draws of each pool must turn up every
			// eligible card.
			Assert.Subset(common, drawnCommon);
			Assert.Subset(premium, drawnPremium);
			// Cards with a drop chance show up.
			Assert.Equal(rows.Where(r => r[4] == "common" && Int(r[3]) <= raid && Int(r[2]) > 0).Select(r => r[1] + " " + r[0]).ToHashSet(), drawnCommon);

			var mercRow = rows.First(r => r[1] == "mercenarie");
			var merc = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), mercRow[0]);
			// The card built for a mercenary type carries that row's kind, id and column 2 value.
			var mercCard = Cards.Instance.GetMercenarieCardInfoByType(merc);
			Assert.Equal("mercenarie", mercCard.Type);
			Assert.Equal(mercRow[0], mercCard.Id);
			Assert.Equal(Int(mercRow[2]), mercCard.DropChance);
		}

		[Fact]
		public void MapCardsAndBossesAreParsedFromTheShippedConfig()
		{
			BootManagers();
			var cards = Rows("#mapcards");
			var bosses = Rows("#mapcards bosses");
			Assert.NotEmpty(cards);

			foreach (var row in cards)
			{
				// Rows are keyed by raid (column 0) and card index (column 1).
				var card = MapCards.Instance.GetMapCard(Int(row[0]), Int(row[1]));
				Assert.NotNull(card);
				// The map card's Id holds column 2, the kind, and its Type holds column 3, the
				// name. That is the reverse of how #cards rows compare.
				Assert.Equal(row[2], card.Id.ToString());
				Assert.Equal(row[3], card.Type);
			}
			foreach (var raid in cards.GroupBy(r => Int(r[0])))
			{
				// A raid's card count is its highest index plus one, so indices 0, 1 and 2 give 3,
				// and asking for the next index gives null.
				Assert.Equal(raid.Max(r => Int(r[1])) + 1, MapCards.GetCardsCnt(raid.Key));
				Assert.True(MapCards.Instance.haveCardsOnLevel(raid.Key));
				Assert.Null(MapCards.Instance.GetMapCard(raid.Key, raid.Max(r => Int(r[1])) + 1));
			}
			// lastNod is the highest raid with cards, and the raid after it has none.
			Assert.Equal(cards.Max(r => Int(r[0])), MapCards.lastNod);
			Assert.Equal(0, MapCards.GetCardsCnt(MapCards.lastNod + 1));
			Assert.False(MapCards.Instance.haveCardsOnLevel(MapCards.lastNod + 1));

			foreach (var row in bosses)
			{
				var raidBosses = MapCards.GetBossesByLevel(Int(row[0]));
				// Column 1 of a boss row lists monster types separated by spaces, in the order
				// GetBossesByLevel returns them.
				Assert.Equal(row[1].Split(' '), raidBosses.Select(m => m.Type.ToString()));
			}
			// The first raid from 1 upward without a boss row gives null, not an empty list.
			int noBossRaid = Enumerable.Range(1, 1000).First(r => bosses.All(b => Int(b[0]) != r));
			Assert.Null(MapCards.GetBossesByLevel(noBossRaid));
		}

		[Fact]
		public void MapCardsOfEarlierRaidsAreGrantedThroughTheLoader()
		{
			BootManagers();
			var cards = Rows("#mapcards");
			int locationsAtStart = Locations.Instance.GetAllUnlockedCount();
			int creditsAtStart = Credits.Instance.Value;

			// Raids 1 and 4 (the range end is exclusive); unlocks only, no credits or ammo items.
			Loader.LoadMapCardsFull(1, 7);
			foreach (var row in cards.Where(r => Int(r[0]) < 7))
			{
				// Only weapon, monster and mercenarie rows are checked one by one here; location
				// rows are counted below.
				switch (row[2])
				{
					case "weapon":
						Assert.True(GlobalInventory.Instance.haveWeapon((Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), row[3])));
						break;
					case "monster":
						Assert.False(Monsters.Instance.IsMonsterLocked((Monster.MnType)Enum.Parse(typeof(Monster.MnType), row[3])));
						break;
					case "mercenarie":
						Assert.True(Mercenaries.Instance.IsUnlocked((Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), row[3])));
						break;
				}
			}
			int locationCards = cards.Count(r => Int(r[0]) < 7 && r[2] == "location");
			// Each location card adds one unlocked location to the count at start.
			Assert.Equal(locationsAtStart + locationCards, Locations.Instance.GetAllUnlockedCount());
			Assert.Equal(creditsAtStart, Credits.Instance.Value);
			// Mercenaries named by cards of raid 7 and later stay locked.
			foreach (var row in cards.Where(r => Int(r[0]) >= 7 && r[2] == "mercenarie"))
				Assert.False(Mercenaries.Instance.IsUnlocked((Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), row[3])));

			// Granting again changes no unlock; with allCards the credit cards pay out.
			Loader.LoadMapCardsFull(1, 7, true);
			Assert.Equal(locationsAtStart + locationCards, Locations.Instance.GetAllUnlockedCount());
			int credits = cards.Where(r => Int(r[0]) < 7 && r[2] == "credits").Sum(r => Int(r[3]));
			// The expected pay is the sum of column 3 over the credit rows of raids below 7.
			Assert.Equal(creditsAtStart + credits, Credits.Instance.Value);
		}

		[Fact]
		public void AchievementProgressFollowsTheFixRatesAndSurvivesAReload()
		{
			BootManagers();
			var achiev = AchievManager.Instance;
			// This registers one Zombies kill, one Ghouls kill with the flag set, one quest and
			// one raid. RealFighter then reads 8 for two kills, and Butcher 0.2.
			achiev.RegisterMonsterKill(Monster.MnFamily.Zombies, false);
			achiev.RegisterMonsterKill(Monster.MnFamily.Ghouls, true);
			achiev.RegisterQuestComplete();
			achiev.RegisterRaidComplete();

			Assert.Equal(100f, achiev.currentProgressForAch(AchievManager.Achiev.FirstBlood));
			Assert.Equal(8f, achiev.currentProgressForAch(AchievManager.Achiev.RealFighter));
			Assert.Equal(0.2f, achiev.currentProgressForAch(AchievManager.Achiev.Butcher), 4);
			Assert.Equal(1f, achiev.currentProgressForAch(AchievManager.Achiev.DawnOfTheDead));
			Assert.Equal(100f, achiev.currentProgressForAch(AchievManager.Achiev.FirstQuest));
			Assert.Equal(1f, achiev.currentProgressForAch(AchievManager.Achiev.PathToSuccess));
			Assert.Equal(100f, achiev.currentProgressForAch(AchievManager.Achiev.BaptismWithFire));
			Assert.Equal(2f, achiev.currentProgressForAch(AchievManager.Achiev.ForceMove));
			float weaponary = achiev.currentProgressForAch(AchievManager.Achiev.Weaponary);
			achiev.RegisterNewWeapon();
			// Each new weapon adds 10 to Weaponary.
			Assert.Equal(weaponary + 10f, achiev.currentProgressForAch(AchievManager.Achiev.Weaponary));

			// Progress stops at 100.
			for (int i = 0; i < 30; i++) achiev.RegisterMonsterKill(Monster.MnFamily.Spiders, false);
			// 30 more kills at 4 each would take RealFighter from 8 to 128, but progress stops at
			// 100.
			Assert.Equal(100f, achiev.currentProgressForAch(AchievManager.Achiev.RealFighter));

			// Every achievement is in the save, so the data fix can read it.
			var saved = PlayerPrefs.GetString("AchievManager.data1").Split(' ').Select(p => Int(p.Split('_')[0]));
			// The save is a space-separated list whose entries start with the achievement's number
			// before an underscore. Every achievement must be there, in enum order.
			Assert.Equal(Enum.GetValues(typeof(AchievManager.Achiev)).Cast<AchievManager.Achiev>().Select(a => (int)a), saved);
			// The data fix runs on that save, and the progress must read the same after the
			// restart.
			new _4AchievementsFix().Run();

			ReloadPrefs();
			Assert.Equal(100f, achiev.currentProgressForAch(AchievManager.Achiev.RealFighter));
			Assert.Equal(2f, achiev.currentProgressForAch(AchievManager.Achiev.ForceMove));
			Assert.Equal(1f, achiev.currentProgressForAch(AchievManager.Achiev.DawnOfTheDead));

			// Clear(false) sets progress back to 0.
			achiev.Clear(false);
			Assert.Equal(0f, achiev.currentProgressForAch(AchievManager.Achiev.FirstBlood));
		}

		[Fact]
		public void FinishedAchievementsReachTheGameServicesOnlyWhenReadyToSync()
		{
			BootManagers();
			var integration = new GameObject().AddComponent<Integration>();
			integration.StartIntegration(false);
			// 45 frames of 1/30 s, 1.5 s of game time, let the sign-in finish.
			for (int i = 0; i < 45; i++) EngineHost.Step(1f / 30f);
			Assert.True(Integration.IsConnected);

			string Reported()
			{
				// ShowUI writes the reported achievements to the console here. Console.Out is
				// swapped for a StringWriter and put back in finally, even if the call throws.
				var output = new StringWriter();
				var console = Console.Out;
				Console.SetOut(output);
				try { UM_GameService.AchievementsClient.ShowUI(); }
				finally { Console.SetOut(console); }
				return output.ToString();
			}

			try
			{
				// In a raid: finished, but kept back.
				AchievManager.readyToSync = false;
				AchievManager.Instance.RegisterMercUpgrade();
				AchievManager.Instance.checkSyncIsNeeded();
				// With readyToSync false, neither checking nor syncing reports the finished
				// UpgradeMerc.
				AchievManager.Instance.SyncAchievs();
				Assert.DoesNotContain("achievement UpgradeMerc unlocked", Reported());

				// At the hub.
				AchievManager.readyToSync = true;
				// Once readyToSync is true, checkSyncIsNeeded alone sends it.
				AchievManager.Instance.checkSyncIsNeeded();
				Assert.Contains("achievement UpgradeMerc unlocked", Reported());
				// Unfinished ones stay local.
				Assert.DoesNotContain("achievement ReadyToFight", Reported());
			}
			finally
			{
				// Signed out again, so later tests start offline.
				integration.Clear();
				UM_GameService.SignInClient.SingOut(null);
				EngineHost.Step(1f / 30f);
			}
		}

		[Fact]
		public void BackKeyRunsOnlyTheLastAddedHandler()
		{
			var ran = new List<string>();
			AndroidInputManager.EventHandler first = () => ran.Add("first");
			AndroidInputManager.EventHandler second = () => ran.Add("second");

			void Press()
			{
				// The Step after Update ends the frame, so the key-down set here is gone by the
				// next Update, as the check without a key shows.
				EngineHost.SetKeyDown(KeyCode.Escape);
				AndroidInputManager.Update();
				EngineHost.Step(1f / 30f);
			}

			AndroidInputManager.addEvent(first);
			AndroidInputManager.addEvent(second);
			// Handlers act as a stack, and only the last one added runs.
			Press();
			Assert.Equal(new[] { "second" }, ran);

			// No key, no handler.
			AndroidInputManager.Update();
			Assert.Equal(new[] { "second" }, ran);

			// Removing the top one uncovers the one below; removing an absent one does nothing.
			AndroidInputManager.removeEvent(second);
			AndroidInputManager.removeEvent(second);
			Press();
			Assert.Equal(new[] { "second", "first" }, ran);

			// Blocked: swallowed.
			AndroidInputManager.blockedManager = true;
			Press();
			Assert.Equal(new[] { "second", "first" }, ran);
			AndroidInputManager.blockedManager = false;

			// Clear drops every handler, so a press runs nothing.
			AndroidInputManager.Clear();
			Press();
			Assert.Equal(new[] { "second", "first" }, ran);
		}
	}
}
