/*
 * Describes a monster kind: its type, base health, damage, ability use and item drop chances,
 * minimum level and the list of abilities it carries. Most flag properties and HealValue are
 * answered by searching that ability list, so the list passed to the constructor is the only
 * source of abilities and must not be null. HasResist maps an ammo type to the matching resist
 * ability, HasCorpse singles out the ghost types, and the static GetFamily puts every type into
 * one of six families.
 */
using AlvoRo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class Monster
    {
        /// <summary>
        /// None is the last entry and has no family case, so GetFamily returns Ghouls for it
        /// through the default branch.
        /// </summary>
        public enum MnType
        {
            Ghoul,
            GhoulArmored,
            GhoulFrozen,
            GhoulAmbusher,
            GhoulDamageBuffer,
            GhoulMinionSpawner,
            GhoulLifeStealer,

            Ghost,
            GhostArmored,
            GhostLifeStealer,
            GhostJinkerAmbusher,
            
            Spider,
            SpiderDShell,
            SpiderPoisonous,
            SpiderPoisonousJinker,
            SpiderPoisonousAmbushJinker,
            SpiderMinionSpawner,
            SpiderFrozen,

            Scorder,
            ScorderHealer,
            ScorderRessurecter,
            ScorderArmoredHealer,
            ScorderArmoredRessurecter,

            Golem,
            GolemDShell,
            GolemArmoredDamageBuffer,
            GolemLifeStealerDShell,
            GolemArmoredJinkedAmbusher,

            Zombie,
            ZombieArmored,
            ZombieJinkedDamager,
            ZombieArmoredJinked,
            ZombieDShellDamager,
            ZombieArmoredDamager,

            Cyborg,
            CyborgArmoredDamageBuffer,

            Maggot,

            SlimeBlue,
            SlimeGreen,
            SlimeRed,

            None
        }

        /// <summary>
        /// The last five entries are resistances read by HasResist; the rest back the flag
        /// properties and HealValue.
        /// </summary>
        public enum AbilityType
        {
            AllyDamageBuffer,
            FirstHitStronger,
            Jinking,
            DoubleShell,
            FreezeWeapon,
            HealAllies,
            HeroLifeStealer,
            RessurectAllies,
            SpawnMinions,
            PoisonAttacks,
            MeleeResist,
            PistolResist,
            ShotgunResist,
            ExplosionResist,
            PlasmaResist
        }

        public enum MnFamily { Ghouls, Ghosts, Spiders, Golems, Cyborgs, Zombies };


        public MnType Type { get; private set; }

        public int Health { get; private set; } //original maxHealth
        public int Damage { get; private set; }
        /// <summary>
        /// Fixed at 3 for every monster, whatever its abilities.
        /// </summary>
        public int DamageBuff { get { return 3; } }
        public int AbilityUseChance { get; private set; }
        public int ItemDropChance { get; private set; }
        public int MinLevel { get; private set; }

        /// <summary>
        /// Holds the same list instance the constructor receives, so later changes to that list
        /// also change this monster's abilities.
        /// </summary>
        public List<AbilityType> Abilities { get; private set; }

        public bool IsLifeStealer { get { return Abilities.Contains(AbilityType.HeroLifeStealer); } }
        public bool IsAllyDamageBuffer { get { return Abilities.Contains(AbilityType.AllyDamageBuffer); } }
        public bool IsFirstHitStronger { get { return Abilities.Contains(AbilityType.FirstHitStronger); } }
        public bool IsDoubleShell { get { return Abilities.Contains(AbilityType.DoubleShell); } }
        public bool IsJinking { get { return Abilities.Contains(AbilityType.Jinking); } }
        public bool HasPoisonousAttacks { get { return Abilities.Contains(AbilityType.PoisonAttacks); } }
        public bool CanSpawnMinions { get { return Abilities.Contains(AbilityType.SpawnMinions); } }
        public bool CanRessurectAllies { get { return Abilities.Contains(AbilityType.RessurectAllies); } }
        public bool CanHealAllies { get { return Abilities.Contains(AbilityType.HealAllies); } }
        public bool CanFreezeWeapon { get { return Abilities.Contains(AbilityType.FreezeWeapon); } }

        /// <summary>
        /// Returns 5 for healers and 0 otherwise, so callers can add it without checking
        /// CanHealAllies first.
        /// </summary>
        public int HealValue { get { return Abilities.Contains(AbilityType.HealAllies) ? 5 : 0; } }

        /// <summary>
        /// Nothing is checked here; if abilities is null, every ability property throws.
        /// </summary>
        public Monster(MnType type, int health, int damage, int abilityUseChance, int itemDropChance, List<AbilityType> abilities, int minLevel = 1)
        {
            Type = type;
            Health = health;
            Damage = damage;
            AbilityUseChance = abilityUseChance;
            ItemDropChance = itemDropChance;
            Abilities = abilities;
            MinLevel = minLevel;
        }

        /// <summary>
        /// Only the four Ghost types return false; every other type, including None and the slimes,
        /// has a corpse.
        /// </summary>
        public bool HasCorpse()
        {
            switch (Type)
            {
                case MnType.Ghost:
                case MnType.GhostArmored:
                case MnType.GhostLifeStealer:
                case MnType.GhostJinkerAmbusher : return false;
                default                         : return true;
            }
        }

        /// <summary>
        /// Melee and Fuel both check MeleeResist. Any ammo type not listed returns false.
        /// </summary>
        public bool HasResist(IngameItem.AmmoType ammoType)
        {
            switch(ammoType)
            {
                case IngameItem.AmmoType.Melee: case IngameItem.AmmoType.Fuel: return Abilities.Contains(AbilityType.MeleeResist);
                case IngameItem.AmmoType.PistolAmmo : return Abilities.Contains(AbilityType.PistolResist);
                case IngameItem.AmmoType.Shrapnel   : return Abilities.Contains(AbilityType.ShotgunResist);
                case IngameItem.AmmoType.Rocket     : return Abilities.Contains(AbilityType.ExplosionResist);
                case IngameItem.AmmoType.Plasma     : return Abilities.Contains(AbilityType.PlasmaResist);
            }
            return false;
        }

        /// <summary>
        /// Scorders and Maggot count as Spiders, and the three slimes count as Ghosts. Types
        /// without a case, such as None, fall back to Ghouls, so a new MnType left out of this
        /// switch silently becomes a Ghoul.
        /// </summary>
        public static MnFamily GetFamily(MnType type)
        {
            switch (type)
            {
                case MnType.Ghoul:
                case MnType.GhoulArmored:
                case MnType.GhoulFrozen:
                case MnType.GhoulAmbusher:
                case MnType.GhoulDamageBuffer:
                case MnType.GhoulMinionSpawner:
                case MnType.GhoulLifeStealer:
                    return MnFamily.Ghouls;

                case MnType.Ghost:
                case MnType.GhostArmored :
                case MnType.GhostLifeStealer:
                case MnType.GhostJinkerAmbusher:
                    return MnFamily.Ghosts;

                case MnType.SlimeBlue:
                case MnType.SlimeGreen:
                case MnType.SlimeRed:
                    return MnFamily.Ghosts;

                case MnType.Spider:
                case MnType.SpiderDShell:
                case MnType.SpiderPoisonous:
                case MnType.SpiderPoisonousJinker:
                case MnType.SpiderPoisonousAmbushJinker:
                case MnType.SpiderMinionSpawner:
                case MnType.SpiderFrozen:
                case MnType.Scorder:
                case MnType.ScorderHealer:
                case MnType.ScorderRessurecter:
                case MnType.ScorderArmoredHealer:
                case MnType.ScorderArmoredRessurecter:
                case MnType.Maggot:
                    return MnFamily.Spiders;

                case MnType.Golem:
                case MnType.GolemDShell:
                case MnType.GolemArmoredDamageBuffer:
                case MnType.GolemLifeStealerDShell:
                case MnType.GolemArmoredJinkedAmbusher:
                    return MnFamily.Golems;

                case MnType.Zombie:
                case MnType.ZombieArmored:
                case MnType.ZombieJinkedDamager:
                case MnType.ZombieArmoredJinked:
                case MnType.ZombieDShellDamager:
                case MnType.ZombieArmoredDamager:
                    return MnFamily.Zombies;

                case MnType.Cyborg:
                case MnType.CyborgArmoredDamageBuffer:
                    return MnFamily.Cyborgs;

                default:
                    return MnFamily.Ghouls;
            }
        }
    }
}
