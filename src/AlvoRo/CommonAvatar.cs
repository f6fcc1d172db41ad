/*
 * Models the fighters as health and toxin counters that raise an event on every change.
 * CommonAvatar holds the shared counters. MonsterAvatar takes its stats from a Monsters entry
 * scaled by DifficultyManager for the raid level and acts through Turn. Resurrection, spawning and
 * mutation are asked of listeners through events instead of being done here. PlayerAvatar derives
 * health, damage and weapon from its mercenary, the current map event and the raid's ammo counts.
 * A monster needs Init with the player and the shared monster list before Turn, since attacks and
 * ally abilities read those references.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo
{
	public class CommonAvatar
	{
		public int Id{get;protected set;}

		/// <summary>
		/// Events start as empty delegates, so raising them needs no null check.
		/// </summary>
		public event Action<int,int> OnHealthIncreased=delegate {};
		public event Action<int,int> OnHealthDecreased=delegate {};
		public event Action<int,int,int> OnPoisonLevelIncreased=delegate {};

		public virtual int CurrentHealth{get;protected set;}
		public virtual int MaxHealth{get;private set;}
		public virtual int Damage{get;private set;}
		public virtual int ToxicLevel{get;private set;}

		/// <summary>
		/// Toxin counts against health: with 50 health and toxic level 50 the avatar is already
		/// dead.
		/// </summary>
		public virtual bool IsAlive=>ToxicLevel<CurrentHealth&&CurrentHealth>0;

		public virtual int GetWhiteBarDamage(int damage, IngameItem.AmmoType ammoType)
		{
			return 0;
		}

		public void IncreaseToxicLevel(int value)
		{
			ToxicLevel+=value;
			OnPoisonLevelIncreased(Id,ToxicLevel,MaxHealth);
		}

		public void RestoreToxicLevel()
		{
			ToxicLevel=0;
			OnPoisonLevelIncreased(Id,ToxicLevel,MaxHealth);
		}

		public bool IsHealthOnePercent()
		{
			// Compares against a float, so with MaxHealth 250 the limit is 2.5 and health 2
			// counts.
			return CurrentHealth<=MaxHealth/100f;
		}

		public void IncreaseHealth(int value)
		{
			// Healing is capped at MaxHealth, but the event reports the requested amount, not the
			// amount actually gained.
			CurrentHealth=Mathf.Min(MaxHealth,CurrentHealth+value);
			OnHealthIncreased(Id,value);
		}

		public void DecreaseHealth(int value)
		{
			CurrentHealth-=value;
			// Health is floored at 0, and the event still carries the full hit value.
			if(CurrentHealth<0)
			{
				CurrentHealth=0;
			}
			OnHealthDecreased(Id,value);
		}
	}

	public class MonsterAvatar:CommonAvatar
	{
		public event Action<int,int> OnLifeStolen=delegate {};
		public event Action<int> OnNeedRessurect=delegate{};
		public event Action<int,Monster.AbilityType> OnAbilityUsed=delegate{};
		public event Action<int> OnMutatedToSecondShell=delegate{};
		public event Action<Monster.MnType> OnNeedSpawnMinion=delegate{};
		public event Action<int> OnAllAbilitiesRemoved=delegate{};
		public event Action OnFreezePlayerWeapon=delegate{};
		public event Action<int,bool> OnFreezed=delegate{};

		RaidData raidData;
		Monster data;
		CommonAvatar player;
		int freezedTurns;

		bool freezedPlayerWeapon;
		Weapon.WpType freezedPlayerWeaponType;
		bool wasFirstAttack;
		bool removedPerks;

		List<MonsterAvatar> allies;

		public Monster.MnType MonsterType=>data.Type;
		public bool HasCorpse=>data.HasCorpse();
		public bool HasPoisonousAttacks=>data.HasPoisonousAttacks;

		/// <summary>
		/// Both values are recomputed from the current monster entry on each read, so they follow
		/// DoDoubleShell and Mutate.
		/// </summary>
		public override int MaxHealth=>Singleton<DifficultyManager>.Instance.ModifiedHealth(data.Health,raidData.LevelNumber);
		public override int Damage=>GetActualDamage();
		public int ItemDropChance=>data.ItemDropChance;

		public MonsterAvatar(int id,Monster.MnType type,RaidData raid)
		{
			Id							= id;
			raidData					= raid;
			// First throws if Monsters has no entry of this type.
			data						= Singleton<Monsters>.Instance.GetAll().First(m=>m.Type==type);
			CurrentHealth				= Singleton<DifficultyManager>.Instance.ModifiedHealth(data.Health,raidData.LevelNumber);
		}

		public void RemoveAllAbilities()
		{
			removedPerks=true;
			OnAllAbilitiesRemoved(Id);
		}
		public void Freeze(int turnCount)
		{
			freezedTurns=turnCount;
			OnFreezed(Id,true);
		}

		public void DoDoubleShell()
		{
			// Swaps to the entry that GetDoubleShell names for the current type and refills health
			// to that entry's scaled value.
			data=Singleton<Monsters>.Instance.GetAll().First(m=>m.Type==Singleton<Monsters>.Instance.GetDoubleShell(data.Type));
			CurrentHealth=Singleton<DifficultyManager>.Instance.ModifiedHealth(data.Health,raidData.LevelNumber);
		}

		public void Mutate(Monster.MnType type)
		{
			data=Singleton<Monsters>.Instance.GetAll().First(m=>m.Type==type);
			CurrentHealth=Singleton<DifficultyManager>.Instance.ModifiedHealth(data.Health,raidData.LevelNumber);
		}

		public void Init(CommonAvatar player,List<MonsterAvatar> monsters)
		{
			this.player=player;
			allies=monsters;
		}

		/// <summary>
		/// Starts from the crit or normal hit, halves it for a resisted ammo type unless abilities
		/// were removed, then halves again on a miss. Integer division applies: 45 resisted and
		/// missed gives 22, then 11.
		/// </summary>
		public int GetActualDamage(PlayerAvatar attacker, bool isCritAttack, bool isMissAttack)
		{
			int damage = isCritAttack ? attacker.CritDamage : attacker.Damage;

			if(!removedPerks&&data.HasResist(attacker.CurrentWeapon.AmmoType))
				damage/=2;

			if(isMissAttack)
				damage/=2;

			return damage;
		}

		public void Attacked(PlayerAvatar attacker, bool isCritAttack, bool isMissAttack)
		{
			Attacked(GetActualDamage(attacker,isCritAttack,isMissAttack));
		}
		public void Attacked(int damage)
		{
			DecreaseHealth(damage);
			
			// Any hit on a monster that froze a player weapon unfreezes it.
			if(freezedPlayerWeapon)
			{
				raidData.UnfreezeWeapon(freezedPlayerWeaponType);
				OnFreezePlayerWeapon();
				freezedPlayerWeapon=false;
			}

			// A dead monster is reported as not frozen, whatever turns remained.
			if(!IsAlive)
				OnFreezed(Id,false);

			if(!IsAlive&&data.CanFreezeWeapon&&freezedPlayerWeapon)
			{
				raidData.UnfreezeWeapon(freezedPlayerWeaponType);
				OnFreezePlayerWeapon();
			}

			// A double-shell death only raises OnMutatedToSecondShell. Listeners decide what
			// replaces the monster.
			if(!removedPerks&&!IsAlive&&data.IsDoubleShell)
			{
				MutateToDoubleShell();
			}
		}

		public void Ressurect()
		{
			// Comes back with half of the current MaxHealth and no freeze.
			CurrentHealth=MaxHealth/2;
			freezedTurns=0;
			OnFreezed(Id,false);
		}

		public void Turn()
		{
			if(!IsAlive)
				return;
			
			// Freeze(2) makes the next two turns pass idle, and OnFreezed(false) is raised on the
			// second.
			if(freezedTurns>0)
			{
				freezedTurns--;
				if(freezedTurns==0)
				{
					OnFreezed(Id,false);
				}
				return;
			}

			// D100 returns 1 to 100 inclusive, so an AbilityUseChance of 30 picks the special
			// attack on 30 of 100 rolls when one is possible.
			if(!removedPerks&&CanSpecialAttack()&&D100()<=data.AbilityUseChance)
				SpecialAttack();
			else
				MeleeAttack();
		}

		/// <summary>
		/// Predicts the bar shown for a hit: resistance halves it, and the result never exceeds
		/// remaining health. 40 resisted against 15 health gives 15.
		/// </summary>
		public override int GetWhiteBarDamage(int damage, IngameItem.AmmoType ammoType)
		{
			if(!removedPerks&&data.HasResist(ammoType))
				damage/=2;

			return Mathf.Min(damage,CurrentHealth);
		}

		public bool IsJinked()
		{
			return !removedPerks&&data.IsJinking;
		}

		public int GetActualDamageBuff()
		{
			// A monster whose abilities were removed stops buffing its allies.
			if(removedPerks||!data.Abilities.Contains(Monster.AbilityType.AllyDamageBuffer))
				return 0;			
			return data.DamageBuff;
		}
		#region Private
		bool CanSpecialAttack()
		{
			if(data.CanRessurectAllies&&GetCorpses().Count>0)
				return true;
			if(data.CanHealAllies&&GetAliveAllies().Count>0)
				return true;
			// Freezing is only an option while this monster is not already holding a frozen weapon
			// and a weapon exists that can be frozen.
			if(data.CanFreezeWeapon&&!freezedPlayerWeapon&&GetWeaponToFreeze().Count>0)
				return true;
			if(data.CanSpawnMinions)
				return true;
			return false;
		}
		int D100()
		{
			return UnityEngine.Random.Range(1,101);
		}
		void MeleeAttack()
		{
			// Damage is read once, before wasFirstAttack is set, so a stronger first hit applies
			// only to this attack and the life steal matches it.
			int d=Damage;
			// Poisonous attacks raise the target's toxic level instead of lowering health.
			if(!removedPerks&&data.HasPoisonousAttacks)
				player.IncreaseToxicLevel(d);
			else
				player.DecreaseHealth(d);

			wasFirstAttack=true;

			if(!removedPerks&&data.IsLifeStealer)
			{
				IncreaseHealth(d);
				OnLifeStolen(Id,d);
				OnAbilityUsed(Id,Monster.AbilityType.HeroLifeStealer);
			}
		}
		/// <summary>
		/// The order sets priority: resurrect, heal, spawn, freeze. An ability with no target (no
		/// corpse to raise, no living ally to heal) is passed over for the next one.
		/// </summary>
		void SpecialAttack()
		{
			if(data.CanRessurectAllies&&GetCorpses().Count>0)
			{
				RessurectAllies();
				return;
			}
			if(data.CanHealAllies&&GetAliveAllies().Count>0)
			{
				HealAllies();
				return;
			}
			if(data.CanSpawnMinions)
			{
				SpawnMinion();
				return;
			}
			if(data.CanFreezeWeapon)
			{
				FreezeWeapon();
				return;
			}
		}

		void RessurectAllies()
		{
			List<MonsterAvatar> targets = GetCorpses();
			// Picks one dead ally at random. Range with an int maximum excludes it, so every index
			// is valid.
			MonsterAvatar target=targets[UnityEngine.Random.Range(0,targets.Count)];
			OnNeedRessurect(target.Id);
			OnAbilityUsed(Id,Monster.AbilityType.RessurectAllies);
		}
		void HealAllies()
		{
			foreach(MonsterAvatar ally in GetAliveAllies())
			{
				ally.IncreaseHealth(data.HealValue);
			}
			OnAbilityUsed(Id,Monster.AbilityType.HealAllies);
		}
		void SpawnMinion()
		{
			OnNeedSpawnMinion(Singleton<Monsters>.Instance.GetDoubleShell(data.Type));
			OnAbilityUsed(Id,Monster.AbilityType.SpawnMinions);
		}

		void MutateToDoubleShell()
		{
			OnMutatedToSecondShell(Id);
		}

		void FreezeWeapon()
		{
			// An endless-ammo weapon is never frozen. In that case a random frozen-able weapon
			// from the loadout is chosen instead.
			if(raidData.CurrentAvatar.CurrentWeapon.EndlessAmmo)
			{
				List<Weapon.WpType> weps=GetWeaponToFreeze();
				freezedPlayerWeaponType=weps[UnityEngine.Random.Range(0,weps.Count)];
			}
			else
			{
				freezedPlayerWeaponType=raidData.CurrentAvatar.CurrentWeapon.Type;
			}
			freezedPlayerWeapon=true;
			raidData.FreezeWeapon(freezedPlayerWeaponType);
			OnFreezePlayerWeapon();
			OnAbilityUsed(Id,Monster.AbilityType.FreezeWeapon);
		}
		int GetActualDamage()
		{
			int damage = Singleton<DifficultyManager>.Instance.ModifiedDamage(data.Damage,raidData.LevelNumber);
			if(!removedPerks&&data.IsFirstHitStronger&&!wasFirstAttack)
			{
				// Before the first melee attack: base 10 becomes 30, then ally buffs are added,
				// e.g. 30 + 5 = 35.
				damage*=3;
			}
			damage+=GetAlliesDamageBuff();
			return damage;
		}
		int GetAlliesDamageBuff()
		{
			int moreDamage=0;
			foreach(MonsterAvatar ma in allies)
			{
				// Sums the buffs of every other monster in the shared list, leaving out this one.
				if(ma!=this)
				{
					moreDamage+=ma.GetActualDamageBuff();
				}
			}
			return moreDamage;
		}
		List<Weapon.WpType> GetWeaponToFreeze()
		{
			List<Weapon.WpType> weapons = new List<Weapon.WpType>();
			foreach(Weapon wp in raidData.CurrentWeapons)
			{
				// Leaves out weapons already frozen and weapons with endless ammo.
				if(!raidData.FrozenWeapon.Contains(wp.Type)&&!wp.EndlessAmmo)
				{
					weapons.Add(wp.Type);
				}
			}
			return weapons;
		}

		List<MonsterAvatar> GetCorpses()
		{
			List<MonsterAvatar> corpses=new List<MonsterAvatar>();
			foreach(MonsterAvatar m in this.allies)
			{
				if(!m.IsAlive)
				{
					corpses.Add(m);
				}
			}
			return corpses;
		}

		List<MonsterAvatar> GetAliveAllies()
		{
			List<MonsterAvatar> aliveAllies=new List<MonsterAvatar>();
			foreach(MonsterAvatar m in this.allies)
			{
				// Excludes this monster, so healing never targets itself.
				if(m.IsAlive&&m!=this)
				{
					aliveAllies.Add(m);
				}
			}
			return aliveAllies;
		}

		#endregion
	}

	public class PlayerAvatar:CommonAvatar
	{
		RaidData raidData;
		public Mercenarie mercenarie;
		Weapon currentWeapon;

		public event Action OnAmmoSpend=delegate {};

		/// <summary>
		/// The SuperArmor map event adds 100 to the mercenary's health.
		/// </summary>
		public override int MaxHealth=>mercenarie.Health+(raidData.CurrentMapEvent==MapEvent.SuperArmor?100:0);
		public override int Damage
		{
			get
			{
				// The mercenary bonus applies with a favourite weapon or during SuperArmor. Axes
				// use the mercenary's axe damage. Other weapons split damage over their bullets,
				// e.g. (90 + 10) / 4 = 25 per bullet.
				int bonus=Mercenarie.IsFavoriteWeapon(CurrentWeapon.Type,mercenarie.Type)||raidData.CurrentMapEvent==MapEvent.SuperArmor?mercenarie.BonusDamage:0;
				if(Weapon.IsAxe(CurrentWeapon.Type))
				{
					return mercenarie.AxeDamage+bonus;
				}
				else
				{
					return (CurrentWeapon.Damage + bonus)/CurrentWeapon.BulletsPerShot;
				}
			}
		}
		/// <summary>
		/// The cast truncates: 25 × 1.5 gives 37.
		/// </summary>
		public int CritDamage=>(int)(Damage*CurrentWeapon.CritModifier);
		public Weapon CurrentWeapon
		{ 
			get
			{
				// During SuperArmor the cyborg weapon replaces the chosen one. AmmoNow and the
				// ammo counts are still keyed by the stored weapon's type.
				if(raidData.CurrentMapEvent == MapEvent.SuperArmor)
				{
					return Singleton<WeaponsNew>.Instance.GetCyborgWeapon();
				}
				return currentWeapon;
			}
			set
			{
				currentWeapon = value;
			}
		}
		public int AmmoNow =>raidData.CurrentAmmo[currentWeapon.Type];
		public bool HasAmmoToAttack => CurrentWeapon.EndlessAmmo || AmmoNow>0;

		public PlayerAvatar(int id,Mercenarie mercenarie,RaidData data)
		{
			// raidData is set first because MaxHealth, read on the next lines, depends on it.
			raidData				 = data;
			Id						 = id;
			this.mercenarie			 = mercenarie;
			CurrentHealth			 = MaxHealth;
			if(data.CurrentMapEvent == MapEvent.ToxicGas){
				addToxin();
			}
		}

		public void addToxin()
		{
			if(raidData.CurrentMapEvent == MapEvent.ToxicGas){
				// Range(2,4) with ints returns 2 or 3, so with 120 max health the toxic level
				// rises by 60 or 40.
				IncreaseToxicLevel(MaxHealth/UnityEngine.Random.Range(2,4));
			}
		}

		public void ChangeWeapon(Weapon wp)
		{ 
			currentWeapon=wp;
		}

		public void SpendAmmo()
		{
			if(CurrentWeapon.EndlessAmmo)
				return;
			
			// A shot lowers both the magazine count and the global stock, so the stock counts the
			// rounds in the magazine as well.
			raidData.CurrentAmmo[currentWeapon.Type]--;
			Singleton<GlobalInventory>.Instance.DecAmmo(CurrentWeapon.AmmoType,1);
			OnAmmoSpend();
		}

		public bool IsMissingAmmo()
		{
			if(CurrentWeapon.EndlessAmmo)
				return false;
			
			// Missing ammo means both the magazine and the stock are empty.
			return raidData.CurrentAmmo[currentWeapon.Type] == 0
				&& Singleton<GlobalInventory>.Instance.GetAmmo(CurrentWeapon.AmmoType) == 0;
		}

		public bool HasAmmoForReloadWeapon()
		{
			if(CurrentWeapon.EndlessAmmo)
				return false;
			
			return Singleton<GlobalInventory>.Instance.GetAmmo(CurrentWeapon.AmmoType) > 0;
		}

		public void ReloadCurrentWeapon(bool freeReload=false)
		{
			if(freeReload)
			{
				// A free reload adds the missing rounds to the stock before filling the magazine,
				// which keeps the stock covering the magazine. With capacity 30 and 10 loaded, 20
				// are added.
				int ammoNeed=CurrentWeapon.AmmoCapacity-raidData.CurrentAmmo[currentWeapon.Type];
				Singleton<GlobalInventory>.Instance.AddAmmo(CurrentWeapon.AmmoType,ammoNeed);
				raidData.CurrentAmmo[currentWeapon.Type] = CurrentWeapon.AmmoCapacity;
			}
			else
			{
				int ammoInStock=Singleton<GlobalInventory>.Instance.GetAmmo(CurrentWeapon.AmmoType);
				// A paid reload only fills the magazine up to the stock total. The stock is
				// lowered per shot in SpendAmmo, not here.
				raidData.CurrentAmmo[currentWeapon.Type]=ammoInStock>=CurrentWeapon.AmmoCapacity?CurrentWeapon.AmmoCapacity:ammoInStock;
			}
			OnAmmoSpend();
		}

		public bool IsMissed(bool isTargetJinked)
		{
			// A jinking target doubles the miss chance.
			int chance = isTargetJinked ? CurrentWeapon.MissChance*2: CurrentWeapon.MissChance;
			return (UnityEngine.Random.Range(1,100)<=chance);
		}
		public bool IsCrit()
		{
			return (UnityEngine.Random.Range(1,100)<=CurrentWeapon.CritChance);
		}
		public void TakeItem( IngameItem.ItKind itemKind, IngameItem item)
		{
			if(itemKind==IngameItem.ItKind.Medkit)
			{
				// Medkits heal the raid's current avatar and clear its toxin.
				raidData.CurrentAvatar.IncreaseHealth(Singleton<Items>.Instance.GetHealValue(item.Type));
				raidData.CurrentAvatar.RestoreToxicLevel();
			}
			if(itemKind==IngameItem.ItKind.Dna)
			{
				int newDna=Singleton<Items>.Instance.GetDnaValue(item.Type);
				Singleton<DNAs>.Instance.setValue(Singleton<DNAs>.Instance.Value+newDna,0.35f);
				// DNA returns early and skips the later item checks.
				return;
			}
			if(itemKind==IngameItem.ItKind.Credits)
			{
				int moneyForRaid=Singleton<Items>.Instance.GetMoneyValue(item.Type);
				// Credits count toward the raid total and the global balance.
				raidData.IncreaseMoneyGathered(moneyForRaid);
				Singleton<Credits>.Instance.Value+=moneyForRaid;
			}
			if(itemKind==IngameItem.ItKind.Ammo)
			{
				Singleton<GlobalInventory>.Instance.AddAmmo(item.GetAmmoType(),Singleton<Items>.Instance.GetAmmoValue(item.Type));
			}
		}


	}

}
