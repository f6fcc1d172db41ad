// The raid loop as a player types it through the host: the first guided raid, choosing a raid, the
// map, the card battle, the second life, game over and level complete. Raids are drawn at random: a test that
// needs a given raid keeps a stored roll of the raid menu and seeds the draw as the raid starts.
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoRo.Host;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	/// <summary>
	/// Most tests go through ChooseRaid, which fixes the raid menu's roll through prefs and seeds
	/// Unity's random generator just before the start click, so the same map is drawn on every run.
	/// Step and PlayUntil then play the map and battles by reading the host's text look, not game
	/// objects.
	/// </summary>
	public class RaidTests
	{
		/// <summary>
		/// Evaluated once, when the class is first used; stamping the daily reward as taken keeps
		/// its menu from covering the main menu.
		/// </summary>
		static readonly (string, object) NoDailyReward = ("DailyRewards.data1", DateTime.Now.ToBinary().ToString());
		/// <summary>
		/// An image whose name is in this list is a room's shape; any other image on that room is
		/// its content.
		/// </summary>
		static readonly string[] Shapes = Enum.GetNames(typeof(ExplorableType)).Select(n => n.ToLower()).ToArray();

		static RaidData Raid => GameManager.Instance.GetRaidData();
		static bool Open<T>() where T : CommonMenu => MenuManager.Instance.IsOpenedMenu<T>();
		/// <summary>
		/// A screen counts as shown while ScreenManager's activeScreens holds its type as a key.
		/// </summary>
		static bool Shown<T>() where T : CommonScreen => UnityEngine.Object.FindObjectOfType<ScreenManager>().activeScreens.ContainsKey(typeof(T));
		/// <summary>
		/// Returns the rest of the first look line that begins with start. First throws when no
		/// line matches, failing the test at that point.
		/// </summary>
		static string Line(string start) => Game.Look().Split('\n').First(l => l.StartsWith(start)).Substring(start.Length);

		/// <summary>The rooms look shows that can be entered (not the corridors and junctions between them), each with
		/// what it holds ("" when empty), e.g. room7: box2.</summary>
		static Dictionary<string, string> Rooms()
		{
			// Splits the images line into "name: image" pairs and drops entries that do not split
			// into exactly two parts.
			var images = Line("images: ").Split(", ").Select(i => i.Split(": ")).Where(i => i.Length == 2).ToList();
			// A button counts as a room only if its name starts with "room" and it has a shape
			// image that is neither a junction nor a wide piece.
			var rooms = Line("buttons: ").Split(", ").Where(b => b.StartsWith("room") && images.Any(i => i[0] == b
				&& Shapes.Contains(i[1]) && !i[1].StartsWith("junction") && !i[1].StartsWith("wide")));
			// A room's content is its first non-shape image, or "" when it has none. For example,
			// room7 with a shape image and a box2 image maps to box2; with the shape alone it maps
			// to "".
			return rooms.ToDictionary(r => r, r => images.Where(i => i[0] == r && !Shapes.Contains(i[1])).Select(i => i[1]).FirstOrDefault() ?? "");
		}

		/// <summary>From the main menu with a stored roll of the raid menu: the Trooper's card, fight, start; the raid's
		/// event and map are drawn from the seed.</summary>
		static void ChooseRaid(int raidId, int seed, int location = 1, string monsters = "Maggot Scorder Ghost", params (string, object)[] prefs)
		{
			// RaidMenu.data1 holds the location and RaidMenu.monsters the roll, so the raid menu
			// starts from them; the caller's extra prefs are appended after.
			Play.MainMenu(raidId, false, new[] { NoDailyReward, ("RaidMenu.data1", (object)location), ("RaidMenu.monsters", monsters) }.Concat(prefs).ToArray());
			Play.Run("click Trooper");
			Play.Run("click FightPressed");
			// Seeding right before the start click makes the event and map draws that follow start
			// from the seed. Any draw made between seeding and the click would shift what the map
			// gets.
			UnityEngine.Random.InitState(seed);
			Play.Run("click startRaidButton");
			Play.Until(() => Rooms().Count > 0);
		}

		/// <summary>One step of play: fights the battle on screen (tapping the first panel; an empty gun is reloaded,
		/// or swapped when no ammo is left), else taps the room tapped least so far, never the finish.</summary>
		static void Step(Dictionary<string, int> taps)
		{
			// When no panel is clickable yet it waits a second. Otherwise it shoots if the gun has
			// ammo, else reloads, else swaps weapon.
			if (Shown<BattleViewer>())
			{
				var panel = Game.ClickableNames().FirstOrDefault(n => n.StartsWith("panel"));
				if (panel == null) Play.Run("wait 1");
				else if (Raid.CurrentAvatar.HasAmmoToAttack) Play.Run("click " + panel);
				else Play.Run(Play.Shows("reloadButton") ? "click reloadButton" : "click weaponButton");
				return;
			}
			// Picks, among rooms that are not the finish, the one tapped fewest times; OrderBy is
			// stable, so ties go to the first in look order. With taps {room1: 2, room3: 1} and
			// room5 untapped, room5 is chosen. First throws when only the finish is left.
			var room = Rooms().Where(r => !IsFinish(r)).Select(r => r.Key)
				.OrderBy(r => taps.TryGetValue(r, out var n) ? n : 0).First();
			taps[room] = taps.TryGetValue(room, out var t) ? t + 1 : 1;
			Play.Run("click " + room);
		}

		/// <summary>Plays until done, fighting battles and opening rooms (terminals are left unused).</summary>
		static void PlayUntil(Func<bool> done, int steps = 500)
		{
			// The tap counts last for the whole call, so Step spreads its taps over the map
			// instead of repeating one room.
			var taps = new Dictionary<string, int>();
			// Runs at most steps iterations, 500 by default, checking done before each one.
			for (int i = 0; i < steps && !done(); i++)
			{
				// A terminal that opened is closed unused, and a loading battle menu is simply
				// waited out.
				if (Open<TerminalMenu>()) Play.Run("click backButton");
				else if (Open<LoadingBattleMenu>()) Play.Run("wait 1");
				else Step(taps);
			}
			// If the cap is reached first, the assertion fails with the current look as its
			// message.
			Assert.True(done(), Game.Look());
		}

		/// <summary>The finish room holds the exit, or the boss (which, unlike an ambush, shows no monster count).</summary>
		static bool IsFinish(KeyValuePair<string, string> room) =>
			room.Value == "finish" || room.Value.StartsWith("unit_") && !Game.Look().Contains("\n" + room.Key + ": ");

		/// <summary>Plays until the finish room shows, then enters it; returns what it held.</summary>
		static string EnterFinish()
		{
			// Stops only outside battle, so the click below reaches the map; Single throws if two
			// rooms qualify as the finish.
			PlayUntil(() => !Shown<BattleViewer>() && Rooms().Any(IsFinish));
			var finish = Rooms().Single(IsFinish);
			Play.Run("click " + finish.Key);
			return finish.Value;
		}

		[Fact]
		public void FirstRaidGoesStraightToTheMapOfLocationOneWithTheTrooper()
		{
			// A fresh install with only consent given boots straight into the guided raid, with no
			// main menu or raid menu in between.
			Play.Start(false, ("GDPR", 1));
			Play.Boot();
			Play.Until(() => Rooms().Count > 0);

			Assert.Contains("screens: MapViewer", Game.Look());
			var start = Rooms().Single();
			Assert.Equal("start", start.Value);
			Assert.False(Open<RaidMenu>());
			Assert.Equal(1, PlayerPrefs.GetInt("Tutorial1.passed"));
			Assert.Equal(1, Raid.CurrentLocation.Id);
			Assert.Equal(Mercenarie.MercType.Trooper, Raid.CurrentMerc.Type);
			Assert.Equal(3, Raid.Monsters.Count);
			Assert.All(Raid.Monsters, m => Assert.Contains(m.Y.Type, new[] { Monster.MnType.Maggot, Monster.MnType.Scorder, Monster.MnType.Ghost }));
			Assert.Null(Raid.Bosses);
			Assert.True(Raid.UsedVideoAdsReload);

			// Entering the start room empties it and reveals its neighbours, each holding
			// something, and RoomsExplored becomes 1.
			Play.Run("click " + start.Key);
			var rooms = Rooms();
			Assert.Equal("", rooms[start.Key]);
			Assert.True(rooms.Count > 1);
			Assert.DoesNotContain("", rooms.Where(r => r.Key != start.Key).Select(r => r.Value));
			Assert.Equal(1, Raid.RoomsExplored);
		}

		[Fact]
		public void ChoosingARaidRollsItChargesForARespinAndStartsTheMap()
		{
			Play.MainMenu(2, false, NoDailyReward);
			// With 100 credits the first respin, priced at 10, is affordable.
			Credits.Instance.Value = 100;
			Play.Run("click Trooper");
			Play.Run("click FightPressed");
			Assert.True(Open<RaidMenu>());
			Play.Until(() => Play.Shows("spinButton"));
			Assert.Contains("spinCost: 10", Game.Look());

			// A spin takes 10 credits (100 to 90) and raises the next price to 20. RaidMenu.data3
			// reads 1 after it and is reset to 0 once the raid starts.
			Play.Run("click spinButton");
			Assert.Equal(90, Credits.Instance.Value);
			Play.Until(() => Play.Shows("spinButton"));
			Assert.Contains("spinCost: 20", Game.Look());
			Assert.Equal(1, PlayerPrefs.GetInt("RaidMenu.data3"));
			// The rolled monsters are read back from the pref, so the raid can be checked to use
			// them in the same order.
			var rolled = PlayerPrefs.GetString("RaidMenu.monsters").Split(' ');

			Play.Run("click slots0");
			Assert.True(Open<MonsterInfoMenu>());
			Assert.Contains("monsterName: " + LocalizationManager.Instance.Get("monster." + rolled[0].ToLower()), Game.Look());
			Play.Run("click backButton");

			Play.Run("click startRaidButton");
			Assert.True(Shown<WorldMapScreen>());
			Assert.False(Open<MainMenu>());
			Play.Until(() => Rooms().Count > 0);
			Assert.Equal(rolled, Raid.Monsters.Select(m => m.Y.Type.ToString()));
			Assert.Equal(Mercenarie.MercType.Trooper, Raid.CurrentMerc.Type);
			Assert.Equal(0, PlayerPrefs.GetInt("RaidMenu.data3"));
			// Starting the raid also starts the Trooper's respawn timer.
			Assert.True(Timers.Instance.secondsTillRespawn(Mercenarie.MercType.Trooper) > 0);
		}

		[Fact]
		public void ExploringTheMapResolvesEachKindOfRoom()
		{
			// The checks below expect the map drawn from raid 2 with seed 2 to hold every kind of
			// room; the 1000 credits pay for the ammo terminal.
			ChooseRaid(2, 2);
			Credits.Instance.Value = 1000;
			// Each check is keyed by a content prefix and removed once run, so every kind is
			// tested on the first room found holding it.
			var checks = new Dictionary<string, Action<string>> {
				["box2"] = room => {
					// A box takes three taps: box2 becomes box1, then box0, and the third tap
					// reveals an item.
					foreach (var hit in new[] { "box1", "box0" })
					{
						Play.Run("click " + room);
						Assert.Equal(hit, Rooms()[room]);
					}
					Play.Run("click " + room);
					Assert.StartsWith("item_", Rooms()[room]);
				},
				["corpse"] = room => {
					Play.Run("click " + room);
					Assert.StartsWith("item_", Rooms()[room]);
				},
				["item_"] = room => {
					// Picking up an item empties the room and adds one explored room.
					int explored = Raid.RoomsExplored;
					Play.Run("click " + room);
					Assert.Equal("", Rooms()[room]);
					Assert.Equal(explored + 1, Raid.RoomsExplored);
				},
				["unit_"] = room => {
					Play.Run("click " + room);
					Assert.True(Shown<BattleViewer>());
					PlayUntil(() => !Shown<BattleViewer>());
					Assert.Equal("", Rooms()[room]);
				},
				["ammoterminal"] = room => {
					// The terminal covers the map, so no room buttons show. Substring(18) drops
					// "contentIcon: item_" (13 + 5 characters), leaving the sold item's name.
					Play.Run("click " + room);
					Assert.DoesNotContain(Line("buttons: ").Split(", "), b => b.StartsWith("room"));
					var sold = Line("images: ").Split(", ").Single(i => i.StartsWith("contentIcon: item_")).Substring(18);
					var item = Items.Instance.GetAll().Single(t => t.Type.ToString().ToLower() == sold);
					int cost = AmmoTerminalData.Instance.AmmoCosts[item.Type], count = AmmoTerminalData.Instance.AmmoValues[item.Type];
					Assert.Contains("buyCost: " + cost, Game.Look());
					int credits = Credits.Instance.Value, ammo = GlobalInventory.Instance.GetAmmo(item.GetAmmoType());
					Play.Run("click buyButton");
					Assert.False(Open<TerminalMenu>());
					Assert.Equal(credits - cost, Credits.Instance.Value);
					Assert.Equal(ammo + count, GlobalInventory.Instance.GetAmmo(item.GetAmmoType()));
					Assert.Equal("", Rooms()[room]);
				},
				["healterminal"] = room => {
					// Without DNA, buying opens the shop. With 1 DNA after losing 50 health,
					// buying spends it and restores full health.
					Play.Run("click " + room);
					Assert.Contains("desc: " + LocalizationManager.Instance.Get("ui.terminal.restorehealth"), Game.Look());
					Play.Run("click buyButton");
					Assert.True(Open<ShopMenu>());
					Play.Run("click backButton");
					DNAs.Instance.Value = 1;
					Raid.CurrentAvatar.DecreaseHealth(50);
					Play.Run("click buyButton");
					Assert.False(Open<TerminalMenu>());
					Assert.Equal(0, DNAs.Instance.Value);
					Assert.Equal(Raid.CurrentAvatar.MaxHealth, Raid.CurrentAvatar.CurrentHealth);
					Assert.Equal("", Rooms()[room]);
				},
			};
			var taps = new Dictionary<string, int>();
			// Runs at most 300 iterations, stepping through rooms that need no check.
			for (int i = 0; i < 300 && checks.Count > 0; i++)
			{
				// In battle no check is chosen, so Step fights it.
				// FirstOrDefault(r.Value.StartsWith) yields null for rooms matching no remaining
				// key.
				var next = Shown<BattleViewer>() ? default : Rooms().Select(r => (check: checks.Keys.FirstOrDefault(r.Value.StartsWith), room: r.Key))
					.FirstOrDefault(c => c.check != null);
				if (next.check == null)
				{
					Step(taps);
					continue;
				}
				checks[next.check](next.room);
				checks.Remove(next.check);
			}
			Assert.Empty(checks.Keys);

			EnterFinish();
			Assert.True(Open<LevelCompleteMenu>());
		}

		[Fact]
		public void BattleTapsShootReloadAndSwapWeaponsAndShowTheMonsters()
		{
			// Thirteen pistol rounds are stored in the inventory's encrypted "Type*count" format,
			// which gives the 12/13 seen at the first battle.
			var ammo = B64X.Encrypt("PistolAmmo*13", "ENCRYPTION_PASSWORD_PLACEHOLDER");
			ChooseRaid(2, 2, 1, "GhostArmored ScorderHealer Maggot", ("GlobalInventory.data2", ammo));
			// Plays until a monster panel is clickable, which marks the first battle.
			PlayUntil(() => Game.ClickableNames().Any(n => n.StartsWith("panel")));
			var look = Game.Look();
			Assert.Contains("ammoCount: 12/13", look);
			Assert.Contains("weaponIcon: pistol1", look);
			Assert.False(Play.Shows("reloadButton"));
			var panel = Line("buttons: ").Split(", ").First(b => b.StartsWith("panel"));
			// The panel's look line holds its caption, compared later with the monster info name.
			var caption = Line(panel + ": ");

			// A thawed monster's card shows its picture again; a card back from the pool still flashes.
			var card = EngineHost.Objects.SelectMany(g => g.GetComponents<BattlePanel>()).First(p => "panel" + p.Id == panel);
			// After freezing and thawing, the card must show its unit image again. After a
			// deactivate and reactivate, the long-press flash must raise whitefade's alpha within
			// 0.05 s.
			card.SetFreeze(true);
			card.SetFreeze(false);
			Assert.Contains("panel" + card.Id + ": unit_", Game.Look());
			card.gameObject.SetActive(false);
			card.gameObject.SetActive(true);
			card.LongPressFeedback();
			Game.Wait(0.05f);
			Assert.True(Placeholders.GetField<UnityEngine.UI.Image>(card, "whitefade").color.a > 0);

			// 12/13, then a shot gives 11/12, reload gives 12/12 and another shot 11/11. The
			// second figure falls by one per shot, and once both figures are equal the reload
			// button is hidden.
			Play.Run("click " + panel);
			Assert.Contains("ammoCount: 11/12", Game.Look());
			Play.Run("click reloadButton");
			Assert.Contains("ammoCount: 12/12", Game.Look());
			Play.Run("click " + panel);
			Assert.Contains("ammoCount: 11/11", Game.Look());
			Assert.False(Play.Shows("reloadButton"));
			// The video reload brings the gun back to 12/12 and then hides its button.
			Play.Run("click videoReloadButton");
			Play.Run("wait 2");
			Assert.Contains("ammoCount: 12/12", Game.Look());
			Assert.True(Raid.UsedVideoAdsReload);
			Assert.False(Play.Shows("videoReloadButton"));

			// Swaps at most once per weapon until one with endless ammo is current; every swap
			// must change the weapon and its icon.
			for (int i = 0; i < Raid.CurrentWeapons.Count && !Raid.CurrentAvatar.CurrentWeapon.EndlessAmmo; i++)
			{
				var weapon = Raid.CurrentAvatar.CurrentWeapon;
				Play.Run("click weaponButton");
				Assert.NotEqual(weapon, Raid.CurrentAvatar.CurrentWeapon);
				Assert.Contains("weaponIcon: " + Raid.CurrentAvatar.CurrentWeapon.Type.ToString().ToLower(), Game.Look());
			}
			// The endless weapon shows 999 rounds and is the TrooperAxe.
			Assert.Contains("ammoCount: 999", Game.Look());
			Assert.Equal(Weapon.WpType.TrooperAxe, GlobalInventory.Instance.GetActualWeaponNew(Raid.CurrentMerc).Type);

			Play.Run("click contentButton");
			Assert.True(Open<MonsterInfoMenu>());
			Assert.Contains("monsterName: " + caption, Game.Look());
			Play.Run("click backButton");
		}

		[Fact]
		public void TheBossEndsTheRaidAndItsRewardsCanBeRerolledByAnAdThenForDna()
		{
			// Raid 5 lists a golem as its only boss, and EnterFinish returns that boss's unit
			// image.
			ChooseRaid(5, 2);
			Assert.Equal(new[] { Monster.MnType.Golem }, Raid.bossesTypes);
			Assert.Equal("unit_golem", EnterFinish());
			Assert.True(Raid.bossRoomEntered);
			Play.Until(() => Game.ClickableNames().Any(n => n.StartsWith("panel")));
			Assert.Contains(": " + LocalizationManager.Instance.Get("monster.golem"), Game.Look());
			// The boss is fought to the end, and LevelCompleteMenu opens while the battle viewer
			// is still shown.
			PlayUntil(() => Open<LevelCompleteMenu>());
			Assert.True(Shown<BattleViewer>());

			// Past the first raids a reward can be rerolled, once by an ad, then for 2 DNA, which grants the last slot.
			Play.Until(() => Play.Shows("continueButton"));
			Play.Run("click continueButton");
			Play.Run("wait 5");
			Play.Run("click rewardSlots0");
			Play.Until(() => Play.Shows("rerollButton"));
			// The first reroll plays an ad through the loading-ad menu.
			Play.Run("click rerollButton");
			Assert.True(Open<LoadingAdMenu>());
			Play.Run("wait 5");
			Play.Run("click rewardSlots1");
			Play.Until(() => Play.Shows("rerollButton"));
			// Two DNA are added so the second reroll can be paid whatever the balance was. It
			// costs exactly 2, after which the button is gone.
			DNAs.Instance.Value += 2;
			int dna = DNAs.Instance.Value;
			Play.Run("click rerollButton");
			Play.Run("wait 3");
			Assert.Equal(dna - 2, DNAs.Instance.Value);
			Assert.False(Play.Shows("rerollButton"));
			Play.Run("click continueButton");
			Play.Until(() => Open<MainMenu>());
			// Winning raid 5 moves the current raid id to 6.
			Assert.Equal(6, PlayerPrefs.GetInt("PlayerProgressManager.CurrentRaidId"));
		}

		/// <summary>A raid far too hard for a new Trooper: its first battle kills him.</summary>
		static void LoseABattle()
		{
			// Raid 30 at location 10, with seed 1 and this roll, draws no map event and a first
			// battle the new Trooper loses.
			ChooseRaid(30, 1, 10, "ZombieJinkedDamager GolemArmoredJinkedAmbusher CyborgArmoredDamageBuffer");
			Assert.Equal(MapEvent.NONE, Raid.CurrentMapEvent);
			PlayUntil(() => Open<SecondLifeMenu>());
			Assert.Contains("nymericHeroHealth: 0", Game.Look());
			Assert.Contains("digitImg: digit", Game.Look());
		}

		[Fact]
		public void DyingOffersOneSecondLifeForOneDna()
		{
			// One DNA buys the second life: the menu closes and health is back at its maximum.
			LoseABattle();
			DNAs.Instance.Value = 1;
			Play.Run("click OnHealButtonClicked");
			Assert.False(Open<SecondLifeMenu>());
			Assert.Equal(0, DNAs.Instance.Value);
			Assert.Equal(Raid.CurrentAvatar.MaxHealth, Raid.CurrentAvatar.CurrentHealth);
			Assert.Contains("nymericHeroHealth: " + Raid.CurrentAvatar.MaxHealth, Game.Look());

			// A second death leads straight to game over, without another second-life offer.
			PlayUntil(() => Open<GameOverMenu>());
			Assert.False(Open<SecondLifeMenu>());
		}

		[Fact]
		public void WithoutDnaTheSecondLifeOpensTheShopThenTheRaidIsLost()
		{
			LoseABattle();
			// With no DNA the heal opens the shop. Back at the second-life menu, the countdown
			// reaches digit0 and game over follows, each wait capped at 15.
			Play.Run("click OnHealButtonClicked");
			Assert.True(Open<ShopMenu>());
			Play.Run("click backButton");
			Assert.True(Open<SecondLifeMenu>());
			Play.Until(() => Game.Look().Contains("digitImg: digit0"), 15);
			Play.Until(() => Open<GameOverMenu>(), 15);

			Play.Until(() => Play.Shows("continueButton"));
			Assert.Contains("title: gameover_english", Game.Look());
			// Back, pressed while the continue button's fade runs, leaves the raid no second time.
			Game.Click("continueButton");
			Play.Run("back");
			Play.Until(() => Open<MainMenu>());
			// The ads manager counted one raid, the raid id stays at 30, and the Trooper stays
			// dead.
			Assert.Equal(1, Placeholders.GetField<int>(AdsManager.Instance, "currentRaidCount"));
			Assert.Equal(30, PlayerPrefs.GetInt("PlayerProgressManager.CurrentRaidId"));
			Assert.True(Timers.Instance.secondsTillRespawn(Mercenarie.MercType.Trooper) > 0);
		}

		[Fact]
		public void WinningTheFirstRaidGivesAGoldboxAndTheMilestoneCardsThenTheMainMenu()
		{
			// Winning the guided raid moves the raid id to 2, and no reward slot shows before
			// continue is pressed.
			Play.Start(false, ("GDPR", 1), NoDailyReward);
			Play.Boot();
			Play.Until(() => Rooms().Count > 0);
			EnterFinish();
			Assert.True(Open<LevelCompleteMenu>());
			Assert.Equal(2, PlayerPrefs.GetInt("PlayerProgressManager.CurrentRaidId"));
			Play.Until(() => Play.Shows("continueButton"));
			Assert.False(Play.Shows("rewardSlots0"));

			Play.Run("click continueButton");
			Play.Run("wait 5");
			// This raid's reward is a gold box, and no reroll is offered for it.
			Assert.Contains("item_goldbox", Game.Look());
			Play.Run("click rewardSlots0");
			Play.Until(() => Play.Shows("continueButton"));
			Assert.False(Play.Shows("rerollButton"));
			Play.Run("click continueButton");

			// Four milestone cards are flipped, one of them naming the ghoul, and each card clone
			// is clicked away, with at most 8 clicks.
			Play.Until(() => Play.Shows("reversedCards3"));
			Assert.True(Shown<WorldMapScreen>());
			for (int i = 0; i < 4; i++) Play.Run("click reversedCards" + i);
			Assert.Contains("caption: " + LocalizationManager.Instance.Get("monster.ghoul"), Game.Look());
			for (int i = 0; i < 8 && Play.Shows("Card(Clone)"); i++) Play.Run("click Card(Clone)");
			Play.Until(() => Open<MainMenu>());

			// The rewards are granted: one gold box, Rifle1, and the ghoul unlocked. The Trooper
			// is alive again and shown in the main menu.
			Assert.Equal(1, GlobalInventory.Instance.GoldBoxes);
			Assert.True(GlobalInventory.Instance.haveWeapon(Weapon.WpType.Rifle1));
			Assert.Contains(Monster.MnType.Ghoul, Monsters.Instance.GetAllUnlocked());
			Assert.Equal(4, PlayerProgressManager.Instance.CurrentScullId);
			Assert.True(Timers.Instance.secondsTillRespawn(Mercenarie.MercType.Trooper) <= 0);
			Assert.True(Play.Shows("Trooper"));
		}
	}
}
