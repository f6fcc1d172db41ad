/*
 * Runs one turn-based fight between the raid's current avatar and a set of monsters. Panel taps
 * become item pickups, corpse searches or attacks, and changes are reported through the events for
 * the view to show. Init must run before Start. Items and monsters draw ids from one shared
 * counter, so one id routes a tap to exactly one of them. A turn-spending action ends in GameTurn,
 * where alive monsters act and the resurrection, mutation and spawn requests they queue through
 * subscribed handlers are applied afterwards. The battle ends once no monster, corpse or item is
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;


namespace AlvoRo {
	public class Battle {

		public event Action OnBattleEnded = delegate { };

		public event Action<int, Monster.MnType> OnMonsterAdded = delegate { };
		public event Action<int> OnMonsterRemoved = delegate { };
		public event Action<int> OnCorpseRemoved = delegate { };
		public event Action<int, int, bool, bool> OnMonsterAttacked = delegate { };
		public event Action<int, int, int> OnMonsterHealthUpdated = delegate { };
		public event Action<int, int, int> OnMonsterWhiteBarUpdated = delegate { };
		public event Action<int> OnMonsterTurnedIntoCorpse = delegate { };

		public event Action<int, IngameItem.ItType> OnItemAdded = delegate { };
		public event Action<int, IngameItem.ItType> OnItemTurnToMoney = delegate { };
		public event Action<int, IngameItem.ItType> OnMonsterTurnToMoney = delegate { };
		public event Action<int, IngameItem.ItType> OnItemGainedAndRemoved = delegate { };

		public event Action<int, int, bool> OnPlayerHealthUpdated = delegate { };
		public event Action<int, int> OnPlayerWhiteBarUpdated = delegate { };
		public event Action<int, int> OnPlayerCritAttacked = delegate { };
		public event Action<int> OnPlayerMissed = delegate { };
		public event Action<Weapon.WpType> OnPlayerAttacked = delegate { };
		public event Action OnPlayerDied = delegate { };
		public event Action<int, int> OnPlayerPoisonLevelChanged = delegate { };

		public event Action<int> OnMonsterHealed = delegate { };
		public event Action<int> OnMonsterStoleLife = delegate { };
		public event Action<int> OnMonsterRessurected = delegate { };
		public event Action<int, Monster.AbilityType> OnMonsterUseAbility = delegate { };
		public event Action<int, Monster.MnType> OnMonsterMutatedToSecondShell = delegate { };
		public event Action OnPlayerEmptyAttacked = delegate { };

		public event Action OnSkillCooldownUpdated = delegate { };
		public event Action OnFreezePlayerWeapon = delegate { };
		public event Action<int> OnAllAbilitiesRemoved = delegate { };
		public event Action<int, bool> OnMonsterFreezed = delegate { };

		public event Action OnSkillRepeated = delegate { };

		/// <summary>
		/// Next id to hand out. Items and monsters share it, so ids never collide and ActionOnPanel
		/// can tell an item from a monster by id alone.
		/// </summary>
		private int entityIdCounter;
		/// <summary>
		/// Holds alive monsters and corpses. A killed monster without a corpse is removed, so Count
		/// minus monsterCorpses.Count is the number alive.
		/// </summary>
		private List<MonsterAvatar> monsters;
		private Dictionary<int, IngameItem.ItType> items;
		/// <summary>
		/// Ids of dead monsters still kept in monsters until searched or converted. They keep the
		/// battle going until removed.
		/// </summary>
		private List<int> monsterCorpses;
		/// <summary>
		/// Requests queued by monster handlers and applied by GameTurn after every alive monster
		/// has acted, so monsters isn't changed while it is iterated.
		/// </summary>
		private List<int> monstersToRessurect;
		private List<int> monstersToMutate;
		private List<Monster.MnType> monstersToSpawn;
		private RaidData raidData;
		/// <summary>
		/// True while the delayed bullets of a shot are still firing. It blocks further panel
		/// actions until the last bullet's callback clears it.
		/// </summary>
		private bool attackSequenceGoing;

		/// <summary>
		/// Resets all battle collections and subscribes to the avatar's poison changes, so they are
		/// forwarded as OnPlayerPoisonLevelChanged.
		/// </summary>
		public void Init(RaidData data) {
			raidData = data;
			monsters = new List<MonsterAvatar>();
			monsterCorpses = new List<int>();
			monstersToRessurect = new List<int>();
			monstersToMutate = new List<int>();
			monstersToSpawn = new List<Monster.MnType>();
			items = new Dictionary<int, IngameItem.ItType>();
			raidData.CurrentAvatar.OnPoisonLevelIncreased += OnPlayerPoisonLevelIncreased;
		}

		/// <summary>
		/// Spawns the starting monsters, then pushes the initial health, poison, white-bar and
		/// cooldown state so the view starts in sync.
		/// </summary>
		public void Start(List<Monster.MnType> startMonsters) {
			foreach (var m in startMonsters) {
				SpawnMonster(m);
			}

			OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth, false);
			OnPlayerPoisonLevelChanged(raidData.CurrentAvatar.ToxicLevel, raidData.CurrentAvatar.MaxHealth);
			UpdateWhiteBars();
			OnSkillCooldownUpdated();
		}

		/// <summary>
		/// Picks an item type from the location's drop table and registers it under a fresh id.
		/// </summary>
		public void SpawnRandomItem() {
			IngameItem.ItType type = DropManager<IngameItem.ItType>.GenerateDrop(raidData.CurrentLocation.ItemsOnMonsters);
			items.Add(entityIdCounter, type);
			OnItemAdded(entityIdCounter++, type);
		}

		/// <summary>
		/// Subscribes before raising OnMonsterAdded, so requests the monster raises reach this
		/// battle from the start.
		/// </summary>
		void SpawnMonster(Monster.MnType monster) {
			MonsterAvatar m = new MonsterAvatar(entityIdCounter, monster, raidData);
			m.Init(raidData.CurrentAvatar, monsters);
			monsters.Add(m);
			SubscribeFromMonster(m);
			OnMonsterAdded(entityIdCounter++, monster);
		}

		void OnPlayerPoisonLevelIncreased(int id, int poisonLevel, int maxHealth) {
			OnPlayerPoisonLevelChanged(poisonLevel, maxHealth);
		}

		/// <summary>
		/// Callers are expected to check CanUsePerk first; the Sniper branch indexes the alive list
		/// and needs at least one alive monster.
		/// </summary>
		public void TryUsedPerk() {
			// Float Random.Range includes both ends. A roll at or under SkillRepeatChance raises
			// OnSkillRepeated and skips the RestoreCooldown call.
			if (UnityEngine.Random.Range(0f, 1f) <= raidData.CurrentMerc.SkillRepeatChance) {
				OnSkillRepeated();
			}
			else {
				raidData.RestoreCooldown();
			}
			OnSkillCooldownUpdated();
			int value = Singleton<Mercenaries>.Instance.GetPerkValue(raidData.CurrentMerc.Type);
			Debug.Log(raidData.CurrentMerc.Type +" use perk value "+ value);
			switch (raidData.CurrentMerc.Type) {
				case Mercenarie.MercType.Medic:
					raidData.CurrentAvatar.IncreaseHealth(value);
					raidData.CurrentAvatar.RestoreToxicLevel();
					OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth, true);
					break;
				case Mercenarie.MercType.Scout:
					// Integer Random.Range excludes the max, so a value of 3 spawns 1 to 3 items.
					int itemsCount = UnityEngine.Random.Range(1, value + 1);
					for (int i = 1; i <= itemsCount; i++) {
						SpawnRandomItem();
					}
					break;
				case Mercenarie.MercType.DeltaScout:
					List<MonsterAvatar> aliveMonsters = GetAliveMonsters();
					List<MonsterAvatar> canLooseAbilities = new List<MonsterAvatar>();
					// Takes the first min(value, alive) alive monsters in list order and inserts
					// each at a random position, so only their order is shuffled. For example,
					// value 2 with alive A, B, C strips A and B.
					int abilitiesLostingMonstersCount = Mathf.Min(value, aliveMonsters.Count);
					for (int i = 0; i < abilitiesLostingMonstersCount; i++) {
						if (canLooseAbilities.Count == 0) {
							canLooseAbilities.Add(aliveMonsters[i]);
						}
						else {
							canLooseAbilities.Insert(UnityEngine.Random.Range(0, canLooseAbilities.Count + 1), aliveMonsters[i]);
						}
					}
					foreach (var m in canLooseAbilities) {
						m.RemoveAllAbilities();
					}
					break;
				case Mercenarie.MercType.Commandos:
					foreach (var m in monsters) {
						if (m.IsAlive) {
							m.Freeze(value);
						}
					}
					break;
				// Fixed perk damage, flagged as critical, hits every alive monster. A single
				// GameTurn then lets the survivors act; with no targets, no turn is spent.
				case Mercenarie.MercType.HellStriker:
					List<MonsterAvatar> aliveMonsters2 = GetAliveMonsters();
					foreach (var m in aliveMonsters2) {
						if (m.IsAlive) {
							AttackMonster(m.Id, value, true);
						}
					}
					if (aliveMonsters2.Count > 0) {
						GameTurn();
					}
					break;
				case Mercenarie.MercType.Deltasquad:
					foreach (var m in monsters) {
						if (m.IsAlive) {
							// Each alive monster is turned via Mutate into a random slime, and the
							// view gets its new type and health.
							m.Mutate(Singleton<Monsters>.Instance.GetRandomSlime());
							OnMonsterMutatedToSecondShell(m.Id, m.MonsterType);
							OnMonsterHealthUpdated(m.Id, m.CurrentHealth, m.MaxHealth);
						}
					}
					break;
				case Mercenarie.MercType.Sniper:
					List<MonsterAvatar> aliveMonsters3 = GetAliveMonsters();
					// Relies on CanUsePerk having ensured an alive monster; Range(0, Count) can
					// pick any index.
					var randomAlive = aliveMonsters3[UnityEngine.Random.Range(0, aliveMonsters3.Count)];
					AttackMonster(randomAlive.Id, value, true);
					GameTurn();
					break;
				case Mercenarie.MercType.Trooper:
					// New values are collected first and written after the loop, so the dictionary
					// is not changed while being enumerated.
					Dictionary<int, IngameItem.ItType> changedItem = new Dictionary<int, IngameItem.ItType>();
					IngameItem.ItType lootType = IngameItem.ItType.CreditsLargePack;
					foreach (var itm in items) {
						changedItem.Add(itm.Key, lootType);
						OnItemTurnToMoney(itm.Key, lootType);
					}
					foreach (var lootId in changedItem) {
						items[lootId.Key] = lootId.Value;
					}
					// Each corpse leaves monsters and becomes an item under its own id, which is
					// free because ids are never reused. The corpse list is then cleared in one
					// go.
					foreach (var corpse in monsterCorpses) {
						MonsterAvatar monster = monsters.First(m => m.Id == corpse);
						UnsubscribeFromMonster(monster);
						items.Add(corpse, lootType);
						OnMonsterTurnToMoney(corpse, lootType);
						monsters.Remove(monster);
					}
					monsterCorpses.Clear();
					break;
			}
			UpdateWhiteBars();
		}

		/// <summary>
		/// Returns false while on cooldown. Trooper needs a corpse or item to convert. The
		/// targeting perks need an alive monster, which holds when monsters has more entries than
		/// corpses; for example, 3 monsters with 3 corpses gives false.
		/// </summary>
		public bool CanUsePerk() {
			if (raidData.CurrentSkillCooldown > 0) return false;
			switch (raidData.CurrentMerc.Type) {
				case Mercenarie.MercType.Scout:
				case Mercenarie.MercType.Medic:
					return true;
				case Mercenarie.MercType.Trooper:
					return monsterCorpses.Count > 0 || items.Count > 0;
				case Mercenarie.MercType.Commandos:
				case Mercenarie.MercType.HellStriker:
				case Mercenarie.MercType.Deltasquad:
				case Mercenarie.MercType.DeltaScout:
				case Mercenarie.MercType.Sniper:
					return monsters.Count > 0 && monsterCorpses.Count != monsters.Count;
			}
			return true;
		}

		/// <summary>
		/// Routes a tap by id: an item is taken, a corpse is searched, and anything else is treated
		/// as an attack target. Taps are ignored while the player is dead or a shot is still
		/// firing.
		/// </summary>
		public void ActionOnPanel(int id) {
			if (!raidData.CurrentAvatar.IsAlive) {
				return;
			}
			if (attackSequenceGoing) {
				return;
			}
			if (items.ContainsKey(id)) {
				TakeItem(id);
			}
			else if (monsterCorpses.Contains(id)) {
				MonsterAvatar monster = monsters.First(m => m.Id == id);
				// Range(1, 101) yields 1 to 100, so an ItemDropChance of 30 drops an item on 30 of
				// the 100 values.
				int randomValue = UnityEngine.Random.Range(1, 101);
				Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.SearchCorpse, 1);
				Singleton<AchievManager>.Instance.RegisterCorpseSearch();
				// The corpse is removed before the drop is spawned, so a dropped item keeps the
				// battle from ending.
				RemoveCorpse(monster);
				if (randomValue <= monster.ItemDropChance) {
					SpawnRandomItem();
				}
				if (IsBattleEnded()) {
					OnBattleEnded();
				}
			}
			else {
				// An empty or frozen weapon raises OnPlayerEmptyAttacked without spending a turn.
				if (!raidData.CurrentAvatar.HasAmmoToAttack || raidData.IsFreezedCurrentWeapon()) {
					OnPlayerEmptyAttacked();
					return;
				}
				// The turn runs only after the last bullet, through the sequence callback, which
				// also clears attackSequenceGoing.
				AttackSequence(id, () => {
					attackSequenceGoing = false;
					GameTurn();
					});				
				return;
			}
			// Taking the last item or corpse has already reported the end of the battle.
			if (!IsBattleEnded()) GameTurn();
		}

		/// <summary>
		/// Schedules one DOTween delayed call per bullet, 0.1 s apart (0, 0.1 and 0.2 s for three
		/// bullets). Ammo is checked per bullet, so a shot stops hitting once the magazine runs
		/// dry, and white bars refresh after each bullet. Only the last bullet's tween gets the
		/// completion callback.
		/// </summary>
		void AttackSequence(int id, TweenCallback onSequenceComplete = null) {
			SingletonMonoBehaviour<SoundManager>.Instance.WeaponAttack(raidData.CurrentAvatar.CurrentWeapon.Type);
			attackSequenceGoing = true;
			var weapon = raidData.CurrentAvatar.CurrentWeapon;
			for (int i = 0; i < weapon.BulletsPerShot; i++) {
				var attackTween = DOVirtual.DelayedCall(0.1f * i, () => {
					if (raidData.CurrentAvatar.HasAmmoToAttack) {
						Attack(id);
					}
					UpdateWhiteBars();
				});
				if (i == weapon.BulletsPerShot - 1) {
					attackTween.OnComplete(onSequenceComplete);
				}
			}
		}

		/// <summary>
		/// Reloading costs a turn. It is refused for a dead player, an endless-ammo weapon, or no
		/// reserve ammo of the weapon's type in the global inventory.
		/// </summary>
		public bool ReloadWeapon() {
			if (!raidData.CurrentAvatar.IsAlive) {
				return false;
			}
			if (Singleton<GlobalInventory>.Instance.GetAmmo(raidData.CurrentAvatar.CurrentWeapon.AmmoType) == 0 || raidData.CurrentAvatar.CurrentWeapon.EndlessAmmo) {
				return false;
			}
			raidData.CurrentAvatar.ReloadCurrentWeapon(false);
			GameTurn();
			return true;
		}

		/// <summary>
		/// Skips the reserve-ammo check, passes true to ReloadCurrentWeapon and does not advance
		/// the turn.
		/// </summary>
		public bool AdsReloadWeapon() {
			if (!raidData.CurrentAvatar.IsAlive || raidData.CurrentAvatar.CurrentWeapon.EndlessAmmo) {
				return false;
			}
			raidData.CurrentAvatar.ReloadCurrentWeapon(true);
			return true;
		}

		/// <summary>
		/// Alive monsters act first. Resurrection, mutation and spawn requests raised meanwhile are
		/// queued by the handlers and applied afterwards, in that order.
		/// </summary>
		void GameTurn() {
			// Resurrect and spawn queues are cleared at the start, but the mutation queue is
			// cleared only after processing, so a mutation queued before this turn is applied too.
			monstersToRessurect.Clear();
			monstersToSpawn.Clear();
			foreach (var monster in monsters) {
				if (monster.IsAlive) {
					monster.Turn();
				}
			}
			foreach (var monsterId in monstersToRessurect) {
				var ressurectedMonster = monsters.FirstOrDefault(m => m.Id == monsterId);
				if (ressurectedMonster != null) {
					// A resurrected monster is dropped from the mutation queue, so it isn't also
					// given a second shell in the same turn.
					monstersToMutate.Remove(ressurectedMonster.Id);
					ressurectedMonster.Ressurect();
					monsterCorpses.Remove(ressurectedMonster.Id);
					// Both resurrection and mutation take back the kill counted at death.
					raidData.DecreaseMonsterKills();
					OnMonsterRessurected(ressurectedMonster.Id);
					OnMonsterHealthUpdated(ressurectedMonster.Id, ressurectedMonster.CurrentHealth, ressurectedMonster.MaxHealth);
				}
			}
			foreach (var monsterId in monstersToMutate) {
				var mutatedMonster = monsters.FirstOrDefault(m => m.Id == monsterId);
				if (mutatedMonster != null) {
					mutatedMonster.DoDoubleShell();
					monsterCorpses.Remove(mutatedMonster.Id);
					raidData.DecreaseMonsterKills();
					OnMonsterMutatedToSecondShell(mutatedMonster.Id, mutatedMonster.MonsterType);
					OnMonsterHealthUpdated(mutatedMonster.Id, mutatedMonster.CurrentHealth, mutatedMonster.MaxHealth);
				}
			}
			monstersToMutate.Clear();
			foreach (var spawnMonsterType in monstersToSpawn) {
				// Each queued minion raises the raid's monster count, then spawns with a fresh id.
				raidData.IncreaseMonsterCount(1);
				SpawnMonster(spawnMonsterType);
			}
			UpdateWhiteBars();
			raidData.DecreaseCoolDown();
			OnSkillCooldownUpdated();
			// Player death and battle end are checked separately, so both events can fire in the
			// same turn.
			if (!raidData.CurrentAvatar.IsAlive) {
				OnPlayerDied();
			}
			if (IsBattleEnded()) {
				OnBattleEnded();
			}
		}

		/// <summary>
		/// Heals by a fixed 120 and restores the toxic level, then refreshes the player's health
		/// bar.
		/// </summary>
		public void RestoreAfterSecondLife() {
			raidData.CurrentAvatar.IncreaseHealth(120);
			raidData.CurrentAvatar.RestoreToxicLevel();
			OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth, true);
		}

		public void PlayerDiedAfterSecondLife() {
			OnPlayerDied();
		}

		/// <summary>
		/// The player's white bar is the summed damage of alive monsters whose attacks are not
		/// poisonous, capped at current health; monsters hitting for 5 and 8 against 10 health show
		/// 10. Each alive monster's white bar comes from GetWhiteBarDamage for the player's damage
		/// and ammo type.
		/// </summary>
		public void UpdateWhiteBars() {
			int playerDamage = raidData.CurrentAvatar.Damage;
			int monstersDamage = 0;
			foreach (var m in monsters) {
				if (m.IsAlive) {
					if (!m.HasPoisonousAttacks) {
						monstersDamage += m.Damage;
					}
					OnMonsterHealthUpdated(m.Id, m.CurrentHealth, m.MaxHealth);
					OnMonsterWhiteBarUpdated(m.Id, m.GetWhiteBarDamage(playerDamage, raidData.CurrentAvatar.CurrentWeapon.AmmoType), m.MaxHealth);
				}
			}
			OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth, false);
			OnPlayerWhiteBarUpdated(Mathf.Min(monstersDamage, raidData.CurrentAvatar.CurrentHealth), raidData.CurrentAvatar.MaxHealth);
		}

		/// <summary>
		/// Removes the item before handing it to the avatar, using the first catalog entry of the
		/// same type. The battle ends if no monster, corpse or item is left.
		/// </summary>
		public void TakeItem(int id) {
			IngameItem.ItType itemType = items[id];
			IngameItem item = Singleton<Items>.Instance.GetAll().First(i => i.Type == itemType);
			IngameItem.ItKind itemKind = IngameItem.GetItemKind(itemType);
			items.Remove(id);
			raidData.CurrentAvatar.TakeItem(itemKind, item);
			OnItemGainedAndRemoved(id, itemType);
			if (IsBattleEnded()) {
				OnBattleEnded();
			}
		}

		/// <summary>
		/// Crit is rolled once per bullet and shared by all targets, and one ammo is spent per
		/// bullet however many monsters it hits.
		/// </summary>
		void Attack(int id) {
			bool isCrit = raidData.CurrentAvatar.IsCrit();
			raidData.CurrentAvatar.SpendAmmo();
			if (raidData.CurrentAvatar.CurrentWeapon.Cover == Weapon.CoverType.Single) {
				AttackMonster(id, isCrit);
			}
			else {
				List<MonsterAvatar> targetMonsters = GetAliveMonsters();
				int killedCount = 0;
				// Area hits every alive monster. ThreeTargets and other multi-target covers drop
				// random monsters until 3 or 2 remain; for example, 5 alive with ThreeTargets
				// removes two at random. The tapped id is not used here.
				if (raidData.CurrentAvatar.CurrentWeapon.Cover != Weapon.CoverType.Area) {
					int targetsCount = raidData.CurrentAvatar.CurrentWeapon.Cover == Weapon.CoverType.ThreeTargets ? 3 : 2;
					while (targetMonsters.Count > targetsCount) {
						targetMonsters.RemoveAt(UnityEngine.Random.Range(0, targetMonsters.Count));
					}
				}
				foreach (var m in targetMonsters) {
					if (AttackMonster(m.Id, isCrit)) {
						killedCount++;
					}
				}
				// Kills are counted across one bullet's targets; three or more with a shotgun
				// shows a popup and registers the achievement.
				if (killedCount >= 3 && Weapon.IsShotgun(raidData.CurrentAvatar.CurrentWeapon.Type)) {
					DSPopup.CreateSystem("Wow", "With shotgun\nOne Shot kills " + killedCount, false);
					Singleton<AchievManager>.Instance.RegisterShrapnelFighter();
				}
			}
		}

		/// <summary>
		/// Returns false for an id no longer present or a dead monster, as when earlier bullets of
		/// the same shot already killed it. A miss cancels the crit, and the reported damage is
		/// computed before Attacked applies it. Returns true only if this hit killed.
		/// </summary>
		bool AttackMonster(int id, bool isCrit) {
			MonsterAvatar monster = monsters.FirstOrDefault(m => m.Id == id);
			if (monster == null) {
				return false;
			}
			if (!monster.IsAlive) {
				return false;
			}
			bool missed = false;
			if (raidData.CurrentAvatar.IsMissed(monster.IsJinked())) {
				OnPlayerMissed(id);
				isCrit = false;
				missed = true;
			}
			OnMonsterAttacked(monster.Id, monster.GetActualDamage(raidData.CurrentAvatar, isCrit, missed), isCrit, missed);
			if (isCrit) {
				OnPlayerCritAttacked(id, raidData.CurrentAvatar.CritDamage);
			}
			monster.Attacked(raidData.CurrentAvatar, isCrit, missed);
			OnPlayerAttacked(raidData.CurrentAvatar.CurrentWeapon.Type);
			return CheckMonsterDeathAfterAttack(monster);
		}

		/// <summary>
		/// Perk variant: it deals fixed damage with no miss roll, and First requires the id to be
		/// present in monsters.
		/// </summary>
		bool AttackMonster(int id, int damage, bool isCrit) {
			MonsterAvatar monster = monsters.First(m => m.Id == id);
			if (!monster.IsAlive) {
				return false;
			}
			OnMonsterAttacked(monster.Id, damage, isCrit, false);
			if (isCrit) {
				OnPlayerCritAttacked(id, damage);
			}
			monster.Attacked(damage);
			OnPlayerAttacked(raidData.CurrentAvatar.CurrentWeapon.Type);
			return CheckMonsterDeathAfterAttack(monster);
		}

		/// <summary>
		/// A kill grants experience and registers quests, achievements and raid kills. A monster
		/// with a corpse stays in monsters and joins monsterCorpses; otherwise it is unsubscribed
		/// and removed. Both cases return true, so callers can count kills.
		/// </summary>
		bool CheckMonsterDeathAfterAttack(MonsterAvatar monster) {
			if (!monster.IsAlive) {
				GiveExpirienceForMonster(monster);
				Singleton<Quests>.Instance.RegisterMonsterKill(monster.MonsterType);
				Singleton<AchievManager>.Instance.RegisterMonsterKill(Monster.GetFamily(monster.MonsterType), Weapon.IsChaingun(raidData.CurrentAvatar.CurrentWeapon.Type));
				raidData.IncreaseMonsterKills();
				if (raidData.CurrentAvatar.IsHealthOnePercent()) {
					Singleton<AchievManager>.Instance.RegisterOnePercentKill();
				}
				if (monster.HasCorpse) {
					OnMonsterTurnedIntoCorpse(monster.Id);
					monsterCorpses.Add(monster.Id);
					return true;
				}
				RemoveMonster(monster);
				return true;
			}
			return false;
		}

		void MonsterStoleLife(int monsterId, int stolenLifeValue) {
			OnMonsterStoleLife(monsterId);
		}

		void MonsterUsedAbility(int monsterId, Monster.AbilityType ability) {
			OnMonsterUseAbility(monsterId, ability);
		}

		void MonsterHealed(int monsterId, int healValue) {
			OnMonsterHealed(monsterId);
		}

		void MonsterRessurectAllie(int monsterId) {
			// Duplicate requests for the same monster collapse to one resurrection.
			if (!monstersToRessurect.Contains(monsterId)) {
				monstersToRessurect.Add(monsterId);
			}
		}

		void MonsterNeedSpawnMinion(Monster.MnType minion) {
			monstersToSpawn.Add(minion);
		}

		void MonsterMutated(int monsterId) {
			monstersToMutate.Add(monsterId);
		}

		void MonsterFreezeWeapon() {
			OnFreezePlayerWeapon();
		}

		void MonsterLoseAbilities(int monsterId) {
			OnAllAbilitiesRemoved(monsterId);
		}

		void MonsterFreezed(int id, bool isFreezed) {
			OnMonsterFreezed(id, isFreezed);
		}

		/// <summary>
		/// Unsubscribes first, so a removed monster can no longer queue requests for this battle.
		/// </summary>
		void RemoveCorpse(MonsterAvatar monster) {
			UnsubscribeFromMonster(monster);
			monsterCorpses.Remove(monster.Id);
			monsters.Remove(monster);
			OnCorpseRemoved(monster.Id);
		}

		void RemoveMonster(MonsterAvatar monster) {
			UnsubscribeFromMonster(monster);
			monsters.Remove(monster);
			OnMonsterRemoved(monster.Id);
		}

		void GiveExpirienceForMonster(MonsterAvatar monster) {
			// Integer division truncates: 30 health and 5 damage give 75, while 7 and 3 give 10.
			int expGained = (monster.MaxHealth * monster.Damage) / 2;
			raidData.CurrentAvatar.mercenarie.ExpCurrent += expGained;
			Singleton<Mercenaries>.Instance.increaseExpForMercType(raidData.CurrentAvatar.mercenarie.Type, expGained);
		}

		/// <summary>
		/// monsters includes corpses, so the battle lasts until every corpse is searched or
		/// converted and every item is taken.
		/// </summary>
		bool IsBattleEnded() {
			return (monsters.Count == 0) && (items.Count == 0);
		}

		List<MonsterAvatar> GetAliveMonsters() {
			return monsters.Where(m => m.IsAlive).ToList();
		}

		/// <summary>
		/// Must stay in step with UnsubscribeFromMonster, which removes the same nine handlers.
		/// </summary>
		void SubscribeFromMonster(MonsterAvatar monster) {
			monster.OnLifeStolen += MonsterStoleLife;
			monster.OnNeedRessurect += MonsterRessurectAllie;
			monster.OnHealthIncreased += MonsterHealed;
			monster.OnAbilityUsed += MonsterUsedAbility;
			monster.OnNeedSpawnMinion += MonsterNeedSpawnMinion;
			monster.OnMutatedToSecondShell += MonsterMutated;
			monster.OnFreezePlayerWeapon += MonsterFreezeWeapon;
			monster.OnAllAbilitiesRemoved += MonsterLoseAbilities;
			monster.OnFreezed += MonsterFreezed;
		}

		void UnsubscribeFromMonster(MonsterAvatar monster) {
			monster.OnLifeStolen -= MonsterStoleLife;
			monster.OnNeedRessurect -= MonsterRessurectAllie;
			monster.OnHealthIncreased -= MonsterHealed;
			monster.OnAbilityUsed -= MonsterUsedAbility;
			monster.OnNeedSpawnMinion -= MonsterNeedSpawnMinion;
			monster.OnMutatedToSecondShell -= MonsterMutated;
			monster.OnFreezePlayerWeapon -= MonsterFreezeWeapon;
			monster.OnAllAbilitiesRemoved -= MonsterLoseAbilities;
			monster.OnFreezed -= MonsterFreezed;
		}
	}
}
