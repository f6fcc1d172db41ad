/*
 * Holds the state of one raid: the location, the chosen mercenary and avatar, the monster and boss
 * lists, weapons with their starting ammo, frozen weapons, the skill cooldown and running
 * counters. The constructor must keep its order: the location is needed to roll the map event, the
 * event decides which weapons UpdateWeapons loads, and the avatar must exist before UpdateWeapons
 * hands it a weapon. During play, the action methods update counters, freezing and cooldown, and
 * CountMonsterDifficultyForRoom adds each room's weighted difficulty and sets a flag when the
 * total passes ExpectedDifficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class RaidData
    {
        public Location CurrentLocation { get; private set; }
        public List<Pair<float, Monster>> Monsters { get; private set; }
        public Mercenarie CurrentMerc { get; private set; }
        public PlayerAvatar CurrentAvatar { get; private set; }
        public List<Weapon> CurrentWeapons { get; private set; }
        public SortedDictionary<Weapon.WpType, int> CurrentAmmo { get; private set; }
        public List<Weapon.WpType> FrozenWeapon { get; private set; }
        /// <summary>
        /// True only once the cooldown has counted down to 0.
        /// </summary>
        public bool CanUsePerk {get {return CurrentSkillCooldown == 0; } }
        public int CurrentSkillCooldown { get; private set; }
        public int MaxSkillCooldown { get { return CurrentMerc.SkillCooldown; } }

        public int MonstersKilled   { get; private set; }
        public int MonstersCount { get; private set; }
        public int RoomsCount       { get; private set; }
        public int RoomsExplored    { get; private set; }
        public int MoneyGathered    { get; private set; }
        public int ExpGained { get; set; }
        public int MoneyMaxCanGather { get; set; }
        public MapEvent CurrentMapEvent { get; private set; }
        
        public bool UsedVideoAdsReload { get; private set; }
        public bool usedSecondChance { get; private set; }

        public int LevelNumber { get { return Singleton<PlayerProgressManager>.Instance.CurrentRaidId; } }

        public int ExpectedDifficulty { get; set; }
        public int Difficulty { get; set; }

        /// <summary>
        /// The cooldown starts full, so the perk cannot be used at the start of a raid unless the
        /// mercenary's SkillCooldown is 0. ExpectedDifficulty is not set here and stays 0 until a
        /// caller sets it.
        /// </summary>
        public RaidData(Location location, Mercenarie merc, List<Pair<float, Monster>> monsters, List<Monster> bosses = null)
        {
            CurrentLocation = location;
            Difficulty = 0;
            GenerateEvent();
            CurrentMerc = merc;
            CurrentAvatar = new PlayerAvatar(-1, CurrentMerc, this);
            this.CurrentAmmo = new SortedDictionary<Weapon.WpType, int>();
            FrozenWeapon = new List<Weapon.WpType>();
            this.Monsters = monsters;
            Bosses = bosses;

            CurrentSkillCooldown = MaxSkillCooldown;
            MonstersKilled = 0;
            MonstersCount = 0;
            RoomsCount = 0;
            RoomsExplored = 0;
            MoneyGathered = 0;
            MoneyMaxCanGather = 0;
            ExpGained = 0;

            UpdateWeapons();
        }

        public List<Monster> Bosses;
        /// <summary>
        /// False when the boss list is null or empty.
        /// </summary>
        public bool isBossPresented { get { return this.Bosses != null && Bosses.Count > 0; } }

        public bool bossRoomEntered;

        /// <summary>
        /// Builds a new list on every read and throws if Bosses is null, so check isBossPresented
        /// first.
        /// </summary>
        public List<Monster.MnType> bossesTypes
        {
            get
            {
                List<Monster.MnType> bosses = new List<Monster.MnType>();
                foreach (Monster monster in this.Bosses)
                {
                    bosses.Add(monster.Type);
                }
                return bosses;
            }
        }

        public MapEvent mapEvent { get { return this.CurrentMapEvent; } set { this.CurrentMapEvent = value; } }

        /// <summary>
        /// Sums each monster's difficulty and scales the sum by (1 + count) / 2, so larger groups
        /// weigh more: two monsters worth 3 and 5 give 8 × 1.5 = 12, and a single monster keeps its
        /// own value. The fraction is truncated before it is added to the running total.
        /// </summary>
        public void CountMonsterDifficultyForRoom(List<Monster.MnType> monsters)
        {
            float difficulty = 0f;
            foreach (Monster.MnType mntype in monsters)
                difficulty += Singleton<Monsters>.Instance.GetDifficultyByMonsterType(mntype);

            difficulty *= (1.0f + monsters.Count) / 2.0f;

            this.Difficulty += (int)difficulty;

            if (Difficulty > ExpectedDifficulty)
                exceededTargetDifficulty = true;
        }

        /// <summary>
        /// Once CountMonsterDifficultyForRoom sets it, nothing in this class clears it.
        /// </summary>
        public bool exceededTargetDifficulty;

        /// <summary>
        /// Rebuilds the weapon list and ammo map from the global inventory on each call, and the
        /// mercenary's axe always gets 999 ammo. Under the SuperArmor event only the cyborg gun is
        /// loaded, with 0 ammo, and the method returns before the avatar's weapon is changed.
        /// Otherwise each owned weapon starts with the smaller of its capacity and the global ammo
        /// for its ammo type, so weapons that share an ammo type each see the whole global pool.
        /// </summary>
        public void UpdateWeapons()
        {
            Weapon chosenActual = GlobalInventory.Instance.GetActualWeaponNew(CurrentMerc);

            this.CurrentWeapons = new List<Weapon>();
            this.CurrentAmmo = new SortedDictionary<Weapon.WpType, int>();
            Weapon.WpType axeType = Mercenaries.Instance.getAxeForMercenarieType(CurrentMerc.Type);
            CurrentAmmo[axeType] = 999;
            
            if(CurrentMapEvent == MapEvent.SuperArmor)
            {
                Weapon cyborgGun = WeaponsNew.Instance.GetCyborgWeapon();

                this.CurrentWeapons.Add(cyborgGun);
                this.CurrentAmmo[cyborgGun.Type] = 0;
                return;
            }

            foreach (KeyValuePair<Weapon.WpType, int> weapon in GlobalInventory.Instance.GetWeapons())
            {
                Weapon wpnData = WeaponsNew.Instance.getWeaponCheckingLevel(weapon.Key);
                int ammo = GlobalInventory.Instance.GetAmmo(wpnData.AmmoType);

                this.CurrentWeapons.Add(wpnData);
                this.CurrentAmmo[wpnData.Type] = ammo < wpnData.AmmoCapacity ? ammo : wpnData.AmmoCapacity;
            }

            if (CurrentWeapons.IndexOf(chosenActual) == -1 || (chosenActual != null && !chosenActual.EndlessAmmo && GlobalInventory.Instance.GetAmmo(chosenActual.AmmoType) <= 0))
            {
                Weapon newToUse = GlobalInventory.Instance.GetActualWeaponNew(CurrentMerc);
                int chosen = Mathf.Max(0, CurrentWeapons.IndexOf(newToUse));
            }
            CurrentAvatar.ChangeWeapon(chosenActual);
        }

        //--[ Actions ]-------------------------------------------------------------------------------------------------

        public void UseVideoAdsForReload()
        {
            UsedVideoAdsReload = true;
        }

        public void UseSecondChance()
        {
            usedSecondChance = true;
        }

        public void IncreaseMonsterKills()
        {
            MonstersKilled++;
        }

        public void DecreaseMonsterKills()
        {
            MonstersKilled--;
        }

        public void IncreaseMoneyGathered(int value)
        {
            MoneyGathered += value;
        }

        public void IncreaseMonsterCount(int value)
        {
            MonstersCount += value;
        }

        public void IncreaseRoomsExplored()
        {
            RoomsExplored++;
        }

        public void IncreaseRoomCount(int value)
        {
            RoomsCount += value;
        }

        /// <summary>
        /// Duplicates are allowed, and UnfreezeWeapon removes only one entry, so a weapon frozen
        /// twice needs two unfreezes.
        /// </summary>
        public void FreezeWeapon(Weapon.WpType id)
        {
            this.FrozenWeapon.Add(id);
        }

        public void UnfreezeAllWeapons()
        {
            FrozenWeapon.Clear();
        }

        public void UnfreezeWeapon(Weapon.WpType id)
        {
            FrozenWeapon.Remove(id);
        }

        public bool IsFreezedCurrentWeapon()
        {
            // Needs the avatar to have a current weapon, since its type is read directly.
            return FrozenWeapon.Contains(CurrentAvatar.CurrentWeapon.Type);
        }

        public void RestoreCooldown()
        {
            CurrentSkillCooldown = MaxSkillCooldown;
        }

        public void DecreaseCoolDown()
        {
            // Never goes below 0, so further calls after the perk is ready do nothing.
            CurrentSkillCooldown = Mathf.Max(0, CurrentSkillCooldown - 1);;
        }

        //--[ Private ]-------------------------------------------------------------------------------------------------

        private void GenerateEvent()
        {
            // Reads CurrentLocation, so the location must be set before this runs.
            CurrentMapEvent = DropManager<MapEvent>.GenerateDrop(CurrentLocation.EventsOnMap);
        }
    }
}
