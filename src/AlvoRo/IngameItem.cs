/*
 * Describes a droppable item as its type plus two drop chances, one for exploration and one for
 * victory. Static mappings sort each item type into a broad kind and, for ammo types, into the
 * ammo it supplies. GetItemTypeByAmmoType inverts the second mapping by scanning the enum.
 */
using System;

namespace AlvoRo
{
    public class IngameItem
    {
        public IngameItem(IngameItem.ItType type, int expDropChance, int victoryDropChance)
        {
            Type = type;
            ExplorationDropChance = expDropChance;
            VictoryDropChance = victoryDropChance;
        }

        /// <summary>
        /// Order matters here: GetItemTypeByAmmoType scans these values in declaration order, and
        /// config rows name them by their exact text for Enum.Parse.
        /// </summary>
        public enum ItType
        {
            None,
            Stimulator,
            Medpack,
            ShellBox,
            FuelBalloon,
            RocketSingle,
            PlasmaBattery,
            BulletCage,
            SuperBulletPack,
            CreditsSmallPack,
            CreditsMediumPack,
            CreditsLargePack,
            Dna1,
            Dna2,
            Goldbox,
            Medkit,
        }

        public enum ItKind
        {
            None,
            Ammo,
            Credits,
            Dna,
            Medkit
        }

        public enum AmmoType
        {
            None,
            Melee,
            Fuel,
            PistolAmmo,
            Shrapnel,
            ChaingunAmmo,
            Rocket,
            Plasma
        }



        public ItType Type { get; private set; }

        public int ExplorationDropChance { get; private set; }

        public int VictoryDropChance { get; private set; }

        /// <summary>
        /// Types not listed, such as None and Goldbox, fall to ItKind.None. The six types mapped
        /// here as Ammo are the same six that GetAmmoTypeByItType maps to a real ammo type.
        /// </summary>
        public static ItKind GetItemKind(ItType type)
        {
            switch (type)
            {
                case ItType.ShellBox:
                case ItType.FuelBalloon:
                case ItType.RocketSingle:
                case ItType.PlasmaBattery:
                case ItType.BulletCage:
                case ItType.SuperBulletPack:
                    {
                        return ItKind.Ammo;
                    }
                case ItType.CreditsSmallPack:
                case ItType.CreditsMediumPack:
                case ItType.CreditsLargePack:
                    {
                        return ItKind.Credits;
                    }
                case ItType.Dna1:
                case ItType.Dna2:
                    {
                        return ItKind.Dna;
                    }
                case ItType.Stimulator:
                case ItType.Medpack:
                case ItType.Medkit:
                    {
                        return ItKind.Medkit;
                    }
                default:
                    {
                        return ItKind.None;
                    }
            }
        }

        public static AmmoType GetAmmoTypeByItType(ItType itType)
        {
            switch (itType)
            {
                case ItType.ShellBox:
                    return AmmoType.Shrapnel;
                case ItType.FuelBalloon:
                    return AmmoType.Fuel;
                case ItType.RocketSingle:
                    return AmmoType.Rocket;
                case ItType.PlasmaBattery:
                    return AmmoType.Plasma;
                case ItType.BulletCage:
                    return AmmoType.PistolAmmo;
                case ItType.SuperBulletPack:
                    return AmmoType.ChaingunAmmo;
                default:
                    return AmmoType.None;
            }
        }

        /// <summary>
        /// Instance shortcut; for non-ammo items such as Medpack it yields AmmoType.None.
        /// </summary>
        public AmmoType GetAmmoType()
        {
            return GetAmmoTypeByItType(Type);
        }

        /// <summary>
        /// Walks the ItType values in declaration order and returns the first whose ammo mapping
        /// matches, so Fuel gives FuelBalloon. None is declared first and maps to AmmoType.None, so
        /// asking for AmmoType.None returns ItType.None at once; Melee matches nothing and also
        /// ends at None.
        /// </summary>
        public static ItType GetItemTypeByAmmoType(AmmoType ammoType)
        {
            foreach (ItType it in Enum.GetValues(typeof(ItType)))
            {
                if (ammoType == GetAmmoTypeByItType(it))
                    return it;
            }

            return ItType.None;
        }
    }
}
