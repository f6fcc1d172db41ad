/*
 * Describes a playable mercenary: its type, level, experience, perk levels and combat stats, plus
 * static rules that match each mercenary type to its favourite weapon family. The constructor
 * copies the stats it is given and reads its axe damage from the WeaponsNew and Mercenaries
 * singletons, so both must be ready before any mercenary is built. Both the Level setter and
 * LevelUp cap the level at MaxLevel, and the sprite index is derived from the level.
 * ToString(separator) turns the saved fields into one delimited line, while the parameterless
 * ToString lists the stats for reading.
 */
using AlvoRo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class Mercenarie
    {
        public enum MercType
        {
            Commandos,
            Trooper,
            HellStriker,
            Deltasquad,
            DeltaScout,
            Scout,
            Medic,
            Sniper
        }


        //--[ Static ]--------------------------------------------------------------------------------------------------

        public static int MaxLevel = 15;


        /// <summary>
        /// Scans WpType values in ascending order and returns the first favourite, so the lowest
        /// tier wins: Medic gives Chainsaw1, and HellStriker gives Chaingun1 rather than
        /// CyborgChaingun. Returns null when no weapon type matches.
        /// </summary>
        public static Weapon.WpType? FavouriteWeapon(MercType mercType)
        {
            Weapon.WpType? favouriteWeapon = null;
            foreach (Weapon.WpType weaponType in Enum.GetValues(typeof(Weapon.WpType)))
            {
                if (IsFavoriteWeapon(weaponType, mercType))
                {
                    favouriteWeapon = weaponType;
                    break;
                }
            }
            return favouriteWeapon;
        }

        /// <summary>
        /// Only the listed weapon types can be favourites. Every other axe, the rocket launchers,
        /// the BFGs and any newly added type fall to default and return false for every mercenary
        /// type.
        /// </summary>
        public static bool IsFavoriteWeapon(Weapon.WpType weaponType, MercType mercType)
        {
            switch (weaponType)
            {
                case Weapon.WpType.DeltaScoutAxe:       return mercType == MercType.DeltaScout;
                case Weapon.WpType.Chainsaw1:           return mercType == MercType.Medic;
                case Weapon.WpType.Chainsaw2:           return mercType == MercType.Medic;
                case Weapon.WpType.Chainsaw3:           return mercType == MercType.Medic;
                case Weapon.WpType.Chainsaw4:           return mercType == MercType.Medic;
                case Weapon.WpType.Pistol1:             return mercType == MercType.Scout;
                case Weapon.WpType.Pistol2:             return mercType == MercType.Scout;
                case Weapon.WpType.Pistol3:             return mercType == MercType.Scout;
                case Weapon.WpType.Pistol4:             return mercType == MercType.Scout;
                case Weapon.WpType.Shotgun1:            return mercType == MercType.Commandos;
                case Weapon.WpType.Shotgun2:            return mercType == MercType.Commandos;
                case Weapon.WpType.Shotgun3:            return mercType == MercType.Commandos;
                case Weapon.WpType.Shotgun4:            return mercType == MercType.Commandos;
                case Weapon.WpType.Rifle1:              return mercType == MercType.Trooper;
                case Weapon.WpType.Rifle2:              return mercType == MercType.Trooper;
                case Weapon.WpType.Rifle3:              return mercType == MercType.Trooper;
                case Weapon.WpType.Rifle4:              return mercType == MercType.Trooper;
                case Weapon.WpType.Plasmagun1:          return mercType == MercType.Deltasquad;
                case Weapon.WpType.Plasmagun2:          return mercType == MercType.Deltasquad;
                case Weapon.WpType.Plasmagun3:          return mercType == MercType.Deltasquad;
                case Weapon.WpType.Plasmagun4:          return mercType == MercType.Deltasquad;
                case Weapon.WpType.Chaingun1:           return mercType == MercType.HellStriker;
                case Weapon.WpType.Chaingun2:           return mercType == MercType.HellStriker;
                case Weapon.WpType.Chaingun3:           return mercType == MercType.HellStriker;
                case Weapon.WpType.Chaingun4:           return mercType == MercType.HellStriker;
                case Weapon.WpType.CyborgChaingun:      return mercType == MercType.HellStriker;
                case Weapon.WpType.SniperRifle1:        return mercType == MercType.Sniper;
                case Weapon.WpType.SniperRifle2:        return mercType == MercType.Sniper;
                case Weapon.WpType.SniperRifle3:        return mercType == MercType.Sniper;
                case Weapon.WpType.SniperRifle4:        return mercType == MercType.Sniper;
                default:                                return false;
            }
        }


        //--[ Exposed ]------------------------------------------------------------------------------------------------

        private int exp;
        private int perkValue;
        private int weaponBonus;
        private int skillCooldown;
        private int expToUpgrade;
        private int upgradeCost;
        private int respawnTime;
        private int axeDamage;

        public Dictionary<Perks.PerkType, int> PerkLevels { get; set;}
        public MercType Type { get; private set; }
        public bool IsUnlocked { get; set; }
        /// <summary>
        /// Starts at 1, so a mercenary built with a level above MaxLevel keeps level 1.
        /// </summary>
        private int _level = 1;
        public int Level
        {
            get 
            { 
                return _level;
            }
            // Values above MaxLevel are dropped silently and the old level stays; there is no
            // lower bound, so zero or negative values are stored. For example, setting 16 when the
            // level is 7 leaves it at 7.
            set 
            { 
                if (value <= MaxLevel)
                    _level = value;
            }
        }
        public int BaseHealth { get; private set; } //original maxHealth
        /// <summary>
        /// Returns the base health unchanged; perk levels are not added here.
        /// </summary>
        public int Health { get { return BaseHealth; } }
        public int PerkValue { get { return perkValue; } }
        public int SkillCooldown { get { return skillCooldown; } }
        public float SkillRepeatChance { get { return 0.0f; } }
        public int BonusDamage { get { return weaponBonus; } }
        public int AxeDamage { get { return axeDamage; } }
        public int ExpCurrent { get { return exp; } set { exp = value; } }
        public int ExpToUpgrade { get { return expToUpgrade; } }
        public int UpgradeCost { get { return upgradeCost; } }
        public int RespawnTime { get { return respawnTime; } }

        /// <summary>
        /// BaseHealth and Type are set before Level; if level exceeds MaxLevel the setter ignores
        /// it and the mercenary stays at 1. The three perk entries start at 0 so
        /// ToString(separator) can index them without a missing key. Axe damage is the
        /// level-checked damage of this type's axe plus axeBonus.
        /// </summary>
        public Mercenarie(MercType type, int level, int perkValue, int health, int weaponBonus = 0, int axeBonus = 0, int skillCooldown = 0, int expToUpgrade = 0, int upgradeCost = 0, int respawnTime = 0)
        {
            Type = type;
            BaseHealth = health;
            Level = level;
            this.perkValue = perkValue;
            this.weaponBonus = weaponBonus;
            this.skillCooldown = skillCooldown;
            this.expToUpgrade = expToUpgrade;
            this.upgradeCost = upgradeCost;
            this.respawnTime = respawnTime;
            PerkLevels = new Dictionary<Perks.PerkType, int>();
            PerkLevels.Add(Perks.PerkType.Health, 0);
            PerkLevels.Add(Perks.PerkType.WeaponBonus, 0);
            PerkLevels.Add(Perks.PerkType.SkillCooldown, 0);
            axeDamage = Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(Singleton<Mercenaries>.Instance.getAxeForMercenarieType(Type)).Damage;
            axeDamage += axeBonus;
        }
        /// <summary>
        /// Writes, in order: the type as its enum number, unlocked as 0 or 1, the health perk
        /// level, a fixed 0, the weapon bonus perk level, the cooldown perk level, the level and
        /// the current experience. With ";" as separator, an unlocked Trooper at level 3 with 40
        /// exp and no perks gives "1;1;0;0;0;0;3;40".
        /// </summary>
        public string ToString(string separator)
        {
            return ((int)Type).ToString() + separator + Convert.ToInt32(IsUnlocked) + separator
            + PerkLevels[Perks.PerkType.Health] + separator
            + 0 + separator
            + PerkLevels[Perks.PerkType.WeaponBonus] + separator
            + PerkLevels[Perks.PerkType.SkillCooldown] + separator
            + Level + separator + ExpCurrent;
        }

        public override string ToString()
        {
            string space = " ";
            return Type + space + Level + space + ExpCurrent + "exp/" + expToUpgrade + space + perkValue + space + Health + space
            + weaponBonus + space + axeDamage + space + skillCooldown + space + upgradeCost + space + respawnTime;
        }

        /// <summary>
        /// Sets the in-memory flag first, then checks the save file and logs only when that save
        /// does not yet show this type as unlocked.
        /// </summary>
        public void Unlock()
        {
            IsUnlocked = true;
            if (!Mercenaries.IsMercUnlockedInSaveFile(Type))
            {
                Debug.Log("Unlocking mercinarie " + Type + " for the 1st time on this device");
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("mercenarie_type", Type);
            }
        }

        /// <summary>
        /// Increments only below MaxLevel, so calling it at level 15 does nothing.
        /// </summary>
        public void LevelUp()
        {
            if (Level < MaxLevel)
                Level++;
        }
        /// <summary>
        /// Floors half the level, caps it at 4 and raises it to at least 1: levels 1 to 3 give 1, 4
        /// and 5 give 2, 6 and 7 give 3, and 8 to 15 give 4.
        /// </summary>
        public int spriteIndex
        {
            get
            {
                int val = Mathf.FloorToInt(Level / 2.0f);
                if (val > 4)
                    val = 4;
                return Math.Max(1, val);
            }
        }
    }
}
