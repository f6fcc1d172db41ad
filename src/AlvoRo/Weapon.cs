/*
 * Describes one weapon's combat stats, ammo type, target cover and upgrade data, and gives static
 * checks that group weapon types into axes, chainguns and shotguns. Weapon types are ordered with
 * the axes first, then four tiers, with the cyborg chaingun last.
 */
using System;
using UnityEngine;

namespace AlvoRo
{
    public class Weapon
    {
        /// <summary>
        /// Starts at 1, so the values run from 1 for Single to 4 for Area.
        /// </summary>
        public enum CoverType
        {
            Single = 1,
            TwoTargets,
            ThreeTargets,
            Area
        }

        
        /// <summary>
        /// IsAxe relies on every axe sitting between ScoutAxe and DeltasquadAxe, so a new axe must
        /// go inside that range and any other new type outside it.
        /// </summary>
        public enum WpType
        {
            // Axes
            ScoutAxe, DeltaScoutAxe,
    
            TrooperAxe, CommandosAxe,

            HellStrikerAxe, MedicAxe,

            SniperAxe,

            DeltasquadAxe,

            Chainsaw1,

            Pistol1,
            Rifle1,
            Shotgun1,
            Chaingun1,
            RocketLauncher1,
            SniperRifle1,
            Plasmagun1,
            Bfg1,
            
            Chainsaw2,
            
            Pistol2,
            Rifle2,
            Shotgun2,
            Chaingun2,
            RocketLauncher2,
            SniperRifle2,
            Plasmagun2,
            Bfg2,
            
            Chainsaw3,

            
            Pistol3,
            Rifle3,
            Shotgun3,
            Chaingun3,
            RocketLauncher3,
            SniperRifle3,
            Plasmagun3,
            Bfg3,

            Chainsaw4,

            Pistol4,
            Rifle4,
            Shotgun4,
            Chaingun4,
            RocketLauncher4,
            SniperRifle4,
            Plasmagun4,
            Bfg4,

            CyborgChaingun
        }


        public static bool IsAxe(WpType type)
        {
           // Compares the underlying enum values, so it covers the eight entries from ScoutAxe to
           // DeltasquadAxe.
           return type >= WpType.ScoutAxe && type <= WpType.DeltasquadAxe;
        }

        public static bool IsChaingun(WpType type)
        {
            switch (type)
            {
                // CyborgChaingun counts as a chaingun along with the four tiers.
                case Weapon.WpType.Chaingun1: case Weapon.WpType.Chaingun2: case Weapon.WpType.Chaingun3: case Weapon.WpType.Chaingun4: case Weapon.WpType.CyborgChaingun: return true;
                default: return false;
            }
        }

        public static bool IsShotgun(WpType type)
        {
            switch (type)
            {
                case WpType.Shotgun1: case WpType.Shotgun2: case WpType.Shotgun3: case WpType.Shotgun4: return true;
                default: return false;
            }
        }

        /// <summary>
        /// BulletsPerShot is raised to at least 1, then set to 4 for CyborgChaingun whatever was
        /// passed. A negative ammo value makes the weapon endless through EndlessAmmo.
        /// </summary>
        public Weapon(WpType type, IngameItem.AmmoType ammoType, CoverType coverType, int dmg, int ammo, int miss, int crit, float modifier, int level = 1, int bulletsPerShot = 1, int upgradeCardsQuantity = 10, int upgradePrice = 1000)
        {
            Type = type;
            AmmoType = ammoType;
            Damage = dmg;
            AmmoCapacity = ammo;
            MissChance = miss;
            CritChance = crit;
            CritModifier = modifier;
            Cover = coverType;
            Level = level;
            BulletsPerShot = Math.Max(1, bulletsPerShot);
            if(type == WpType.CyborgChaingun)
            {
                BulletsPerShot = 4;
            }
            UpgradeCardsQuantity = upgradeCardsQuantity;
            UpgradePrice = upgradePrice;
        }

        public override string ToString()
        {
            return Type + " " + AmmoType + " " + Damage + " " + AmmoCapacity + " " + MissChance + " " + CritChance + " " + CritModifier + " " + Cover + " " + Level + " "
                + BulletsPerShot + " " + UpgradeCardsQuantity + " " + UpgradePrice;
        }
        
        public WpType Type { get; private set; }
        public IngameItem.AmmoType AmmoType { get; private set; }
        public CoverType Cover { get; private set; }
        public int Damage { get; private set; }
        public int AmmoCapacity { get; private set; }
        /// <summary>
        /// Only a negative capacity means endless ammo; a capacity of 0 is not endless.
        /// </summary>
        public bool EndlessAmmo { get { return AmmoCapacity < 0; } }
        public int MissChance { get; private set; }
        public int CritChance { get; private set; }
        public float CritModifier { get; private set; }
        public int Level { get; set; }
        public int BulletsPerShot { get; private set; }
        public int UpgradeCardsQuantity { get; private set; }
        public int UpgradePrice { get; private set; }
    }

}
