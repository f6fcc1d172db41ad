// The card battle's rules, on the game's own Battle, avatars and raid data in a booted game: damage, miss and
// crit, resistances and the monsters' abilities, ammo and reloads, the perk, death and the second life. Values come from
// the shipped data: Pistol1 deals 12 (10% miss, 10% crit x2) and holds 12, the Trooper has 120 health.
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoRo.Host;
using Xunit;
using MnType = AlvoRo.Monster.MnType;

namespace AlvoRo.Tests
{
	public class BattleRulesTests
	{
		/// <summary>
		/// Each test boots a fresh main menu with a DailyRewards.data1 pref set to DateTime.Now in
		/// binary form. Random is seeded with 3 after the boot, so the misses, crits and ability
		/// rolls below come out the same on every run, whatever the boot itself drew.
		/// </summary>
		public BattleRulesTests()
		{
			Play.MainMenu(2, false, ("DailyRewards.data1", DateTime.Now.ToBinary().ToString()));
			UnityEngine.Random.InitState(3);
		}

		/// <summary>
		/// This looks up the monster's entry in the loaded Monsters table. First throws if no entry
		/// has that type, which fails the test at once.
		/// </summary>
		static Monster Data(MnType type) => Monsters.Instance.GetAll().First(m => m.Type == type);

		/// <summary>A raid of the Trooper (Pistol1 in hand, 200 pistol rounds) at location 1.</summary>
		static RaidData NewRaid() => new RaidData(Locations.Instance.GetLocationById(1), Mercenaries.Instance.GetMerc(Mercenarie.MercType.Trooper),
			new List<Pair<float, Monster>> { new Pair<float, Monster>(100f, Data(MnType.Maggot)) });

		/// <summary>A battle against the monsters (panel ids 0, 1, ...) that records what it reports.</summary>
		static Battle Fight(RaidData raid, List<string> events, params MnType[] monsters)
		{
			// Handlers are attached before Start, so anything reported while the battle starts is
			// recorded too. Each event is stored as a string such as "1 RessurectAllies" (panel
			// id, then ability or type), and that is what the tests look for with Contains and
			// Last.
			var battle = new Battle();
			battle.Init(raid);
			battle.OnPlayerDied += () => events.Add("died");
			battle.OnPlayerEmptyAttacked += () => events.Add("empty");
			battle.OnBattleEnded += () => events.Add("ended");
			battle.OnMonsterUseAbility += (id, ability) => events.Add(id + " " + ability);
			battle.OnMonsterRessurected += id => events.Add(id + " ressurected");
			battle.OnMonsterMutatedToSecondShell += (id, type) => events.Add(id + " " + type);
			battle.OnMonsterTurnedIntoCorpse += id => events.Add(id + " corpse");
			battle.Start(monsters.ToList());
			return battle;
		}

		static MonsterAvatar Monster(RaidData raid, MnType type, List<MonsterAvatar> allies)
		{
			// The id is the list's count before the add, so monsters made in turn get 0, 1, 2 and
			// so on.
			var monster = new MonsterAvatar(allies.Count, type, raid);
			monster.Init(raid.CurrentAvatar, allies);
			allies.Add(monster);
			return monster;
		}

		[Fact]
		public void DamageComesFromTheWeaponAndIsHalvedByAResistanceAndByAMiss()
		{
			var raid = NewRaid();
			var player = raid.CurrentAvatar;
			var allies = new List<MonsterAvatar>();
			var maggot = Monster(raid, MnType.Maggot, allies);
			var armored = Monster(raid, MnType.GhostArmored, allies);

			Assert.Equal(Weapon.WpType.Pistol1, player.CurrentWeapon.Type);
			Assert.Equal(12, player.Damage);
			Assert.Equal(24, player.CritDamage);
			// These values show the flag order of GetActualDamage as crit then miss. The Maggot
			// takes 12 plain, 6 on a miss (second flag) and 24 on a crit (first flag).
			Assert.Equal(new[] { 12, 6, 24 }, new[] { maggot.GetActualDamage(player, false, false), maggot.GetActualDamage(player, false, true), maggot.GetActualDamage(player, true, false) });
			// The armoured ghost halves every case again: 12 to 6, 6 to 3, 24 to 12.
			// RemoveAllAbilities below restores 12, so the halving comes from an ability and not
			// from the monster's stats.
			Assert.Equal(new[] { 6, 3, 12 }, new[] { armored.GetActualDamage(player, false, false), armored.GetActualDamage(player, false, true), armored.GetActualDamage(player, true, false) });
			armored.Attacked(player, false, false);
			Assert.Equal(Data(MnType.GhostArmored).Health - 6, armored.CurrentHealth);
			armored.RemoveAllAbilities();
			Assert.Equal(12, armored.GetActualDamage(player, false, false));

			// The axe deals its own damage plus the mercenary's axe bonus (6 + 2); the Trooper's favourite Rifle1
			// adds his weapon bonus and splits it over its two bullets: (16 + 3) / 2.
			player.ChangeWeapon(WeaponsNew.Instance.getWeaponCheckingLevel(Weapon.WpType.TrooperAxe));
			Assert.Equal(8, player.Damage);
			player.ChangeWeapon(WeaponsNew.Instance.getWeaponCheckingLevel(Weapon.WpType.Rifle1));
			Assert.Equal(9, player.Damage);
		}

		[Fact]
		public void MissesAndCritsFollowTheWeaponsChancesAndAJinkingMonsterIsMissedTwiceAsOften()
		{
			var player = NewRaid().CurrentAvatar;
			const int rolls = 20000;
			// Rate is the share of 20000 calls that return true. A 10% chance must come out
			// between 8.5% and 11.5%.
			double Rate(Func<bool> roll) => Enumerable.Range(0, rolls).Count(i => roll()) / (double)rolls;
			Assert.InRange(Rate(() => player.IsMissed(false)), 0.085, 0.115);
			// With true, the jinking case, the miss chance roughly doubles from 10% to about 20%.
			Assert.InRange(Rate(() => player.IsMissed(true)), 0.185, 0.22);
			Assert.InRange(Rate(() => player.IsCrit()), 0.085, 0.115);
			Assert.True(new MonsterAvatar(0, MnType.GhostJinkerAmbusher, NewRaid()).IsJinked());
		}

		[Fact]
		public void MonstersPoisonBuffStrikeFirstStealLifeRessurectShedTheirShellAndFreezeTheGun()
		{
			var raid = NewRaid();
			var player = raid.CurrentAvatar;
			var allies = new List<MonsterAvatar>();
			var spider = Monster(raid, MnType.SpiderPoisonous, allies);
			// The poisonous spider's turn leaves health at 120 and raises the toxic level to 3
			// instead.
			spider.Turn();
			Assert.Equal(120, player.CurrentHealth);
			Assert.Equal(3, player.ToxicLevel);

			var ambusher = Monster(raid, MnType.GhoulAmbusher, allies);
			var buffer = Monster(raid, MnType.GhoulDamageBuffer, allies);
			// Before its first turn the ambusher deals its base 4 tripled plus the buffer's 3, so
			// 4 * 3 + 3 = 15. After it strikes once the tripling is gone (4 + 3 = 7), and a hit of
			// 100 on the buffer leaves the +3 in place.
			Assert.Equal(4 * 3 + 3, ambusher.Damage);
			ambusher.Turn();
			Assert.Equal(120 - 15, player.CurrentHealth);
			Assert.Equal(4 + 3, ambusher.Damage);
			buffer.Attacked(100);
			Assert.Equal(4 + 3, ambusher.Damage);

			var stealer = Monster(raid, MnType.GhoulLifeStealer, allies);
			stealer.Attacked(10);
			stealer.Turn();
			// The stealer, hit for 10, takes 7 back from the player on its turn. Its health ends 3
			// below full and the player's at 120 - 15 - 7 = 98.
			Assert.Equal(Data(MnType.GhoulLifeStealer).Health - 10 + 7, stealer.CurrentHealth);
			Assert.Equal(120 - 15 - 7, player.CurrentHealth);
			// Raising the toxic level until it equals current health, here by 98 - 3 = 95, is
			// enough to make the player not alive.
			player.IncreaseToxicLevel(player.CurrentHealth - player.ToxicLevel);
			Assert.False(player.IsAlive);

			// A ressurecter brings a corpse back (30 turns in 100); a double shell comes back as its second shell.
			var events = new List<string>();
			// Panels 0, 1 and 2 are the Maggot, the ressurecter and the double shell. Every loop
			// has a cap, so a broken rule ends in a failed assert instead of a hang.
			var battle = Fight(NewRaid(), events, MnType.Maggot, MnType.ScorderRessurecter, MnType.SpiderDShell);
			for (int shot = 0; shot < 10 && !events.Contains("0 corpse"); shot++)
			{
				battle.ActionOnPanel(0);
				// Game.Wait lets 0.2 seconds of game time pass, so the shot's timed steps finish
				// before the next action.
				Game.Wait(0.2f);
			}
			// A reload serves as a turn that deals no damage: the monsters act after it, which
			// gives the ressurecter its rolls.
			for (int turn = 0; turn < 10 && !events.Contains("0 ressurected"); turn++) battle.ReloadWeapon();
			Assert.Contains("1 RessurectAllies", events);
			Assert.Contains("0 ressurected", events);
			for (int shot = 0; shot < 10 && !events.Contains("2 Spider"); shot++)
			{
				battle.ActionOnPanel(2);
				Game.Wait(0.2f);
			}
			// The double shell's change is reported as "2 Spider", its panel id and the type of
			// its second shell.
			Assert.Contains("2 Spider", events);

			// A freezer locks the gun in hand (30 turns in 100): shooting it is an empty attack until the freezer is hit.
			var raid2 = NewRaid();
			// The event list is reused, so the checks below look only at its last entry.
			battle = Fight(raid2, events, MnType.GhoulFrozen);
			for (int turn = 0; turn < 20 && !raid2.IsFreezedCurrentWeapon(); turn++) battle.ReloadWeapon();
			Assert.Equal("0 FreezeWeapon", events.Last());
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal("empty", events.Last());
			// The axe needs no ammo, so it can still hit the freezer, and that hit empties
			// FrozenWeapon.
			raid2.CurrentAvatar.ChangeWeapon(WeaponsNew.Instance.getWeaponCheckingLevel(Weapon.WpType.TrooperAxe));
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Empty(raid2.FrozenWeapon);
		}

		[Fact]
		public void AMonsterThatCanHealAndRessurectHealsWhileNoAllyIsDead()
		{
			// This adds RessurectAllies to the healer's entry in the Monsters table, so the battle
			// below meets a monster with both abilities.
			Data(MnType.ScorderHealer).Abilities.Add(AlvoRo.Monster.AbilityType.RessurectAllies);
			var events = new List<string>();
			var battle = Fight(NewRaid(), events, MnType.Maggot, MnType.ScorderHealer);
			for (int turn = 0; turn < 10 && !events.Contains("1 HealAllies"); turn++) battle.ReloadWeapon();
			Assert.Contains("1 HealAllies", events);
			Assert.DoesNotContain("1 RessurectAllies", events);
		}

		[Fact]
		public void SearchingTheLastCorpseOrTakingTheLastItemEndsTheBattleOnce()
		{
			var events = new List<string>();
			var battle = Fight(NewRaid(), events, MnType.Maggot);
			for (int shot = 0; shot < 10 && !events.Contains("0 corpse"); shot++)
			{
				battle.ActionOnPanel(0);
				Game.Wait(0.2f);
			}
			// With the Maggot dead, acting on its panel again searches the corpse.
			battle.ActionOnPanel(0);
			// The corpse may drop an item (id 1), the last thing on the board then.
			if (!events.Contains("ended")) battle.ActionOnPanel(1);
			// Single demands exactly one "ended", so taking the item after the search must not end
			// the battle a second time.
			Assert.Single(events, "ended");
		}

		[Fact]
		public void ShotsSpendTheLoadedRoundsAndReloadsRefillThemFromTheStock()
		{
			var raid = NewRaid();
			var player = raid.CurrentAvatar;
			var events = new List<string>();
			var battle = Fight(raid, events, MnType.Golem);
			// A fresh raid loads 12 rounds into the Pistol1 and keeps 200 pistol rounds in the
			// inventory.
			Assert.Equal(12, player.AmmoNow);
			Assert.Equal(200, GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.PistolAmmo));

			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			// One shot takes a round from both the magazine and the inventory (12 to 11 and 200 to
			// 199), and the Golem's reply costs 5 health.
			Assert.Equal(11, player.AmmoNow);
			Assert.Equal(199, GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.PistolAmmo));
			Assert.Equal(120 - 5, player.CurrentHealth);

			// Reloading refills the magazine to 12 without touching the inventory again. It costs
			// a turn, so the Golem hits for another 5.
			Assert.True(battle.ReloadWeapon());
			Assert.Equal(12, player.AmmoNow);
			Assert.Equal(199, GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.PistolAmmo));
			Assert.Equal(120 - 10, player.CurrentHealth);

			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			// The second shot brings health to 105. The ad reload refills the magazine but gives
			// the Golem no turn, so health stays at 105.
			Assert.True(battle.AdsReloadWeapon());
			Assert.Equal(12, player.AmmoNow);
			Assert.Equal(199, GlobalInventory.Instance.GetAmmo(IngameItem.AmmoType.PistolAmmo));
			Assert.Equal(120 - 15, player.CurrentHealth);

			GlobalInventory.Instance.DecAmmo(IngameItem.AmmoType.PistolAmmo, 199);
			// With the stock and the raid's CurrentAmmo for Pistol1 both at 0, a reload is
			// refused. A shot then becomes an empty attack that gives the Golem no turn.
			raid.CurrentAmmo[Weapon.WpType.Pistol1] = 0;
			Assert.False(battle.ReloadWeapon());
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal("empty", events.Last());
			Assert.Equal(120 - 15, player.CurrentHealth);

			// The axe cannot be reloaded either way, but its attack still costs a turn: 105 - 5 =
			// 100.
			player.ChangeWeapon(WeaponsNew.Instance.getWeaponCheckingLevel(Weapon.WpType.TrooperAxe));
			Assert.False(battle.ReloadWeapon());
			Assert.False(battle.AdsReloadWeapon());
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal(120 - 20, player.CurrentHealth);
		}

		[Fact]
		public void TheTroopersPerkTurnsCorpsesIntoCreditsOnceItsCooldownIsOver()
		{
			var raid = NewRaid();
			var events = new List<string>();
			var battle = Fight(raid, events, MnType.Maggot, MnType.Golem);
			// The Trooper's perk starts on a cooldown of 6. The while loop below relies on each
			// reload lowering it, and CanUsePerk stays false until it reaches 0.
			Assert.Equal(6, raid.CurrentSkillCooldown);
			for (int shot = 0; shot < 10 && !events.Contains("0 corpse"); shot++)
			{
				battle.ActionOnPanel(0);
				Game.Wait(0.2f);
			}
			while (raid.CurrentSkillCooldown > 0)
			{
				Assert.False(battle.CanUsePerk());
				battle.ReloadWeapon();
			}
			Assert.True(battle.CanUsePerk());

			int credits = Credits.Instance.Value;
			// Using the perk resets the cooldown to 6. The next action on the Maggot's corpse then
			// pays the value of a CreditsLargePack.
			battle.TryUsedPerk();
			Assert.Equal(6, raid.CurrentSkillCooldown);
			battle.ActionOnPanel(0);
			Assert.Equal(credits + Items.Instance.GetMoneyValue(IngameItem.ItType.CreditsLargePack), Credits.Instance.Value);
			Assert.False(battle.CanUsePerk());
		}

		[Fact]
		public void ThePlayerDiesWhenHealthRunsOutAndASecondLifeGives120AndCuresThePoison()
		{
			var raid = NewRaid();
			var player = raid.CurrentAvatar;
			var events = new List<string>();
			var battle = Fight(raid, events, MnType.Golem);
			// 120 - 116 leaves 4 health, so the Golem's hit of 5 after the shot takes the player
			// to 0, not below.
			player.DecreaseHealth(116);
			player.IncreaseToxicLevel(1);

			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal(0, player.CurrentHealth);
			Assert.False(player.IsAlive);
			// Death is reported once, and "ended" is not raised with it.
			Assert.Equal(new[] { "died" }, events);
			int loaded = player.AmmoNow;
			// While the player is dead, acting on a panel fires no shot, so the magazine keeps its
			// count.
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal(loaded, player.AmmoNow);

			// The second life sets health back to 120 and clears the toxic level of 1. The next
			// shot spends a round and the Golem hits again, leaving 120 - 5.
			battle.RestoreAfterSecondLife();
			Assert.Equal(120, player.CurrentHealth);
			Assert.Equal(0, player.ToxicLevel);
			battle.ActionOnPanel(0);
			Game.Wait(0.2f);
			Assert.Equal(loaded - 1, player.AmmoNow);
			Assert.Equal(120 - 5, player.CurrentHealth);
		}
	}
}
