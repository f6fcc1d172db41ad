/*
 * Builds a list of purchase offers from config rows and finds them by mercenary type or in-app id.
 * ParseLine reads each row by fixed column, splits the reward column into name and count pairs,
 * and sorts each reward into credits, experience, one ammo type and count, or a list of weapon
 * counts. Both lookups scan in parse order, return the first match, and return a default value
 * when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace AlvoRo {
    public class Offers : Singleton<Offers>, IConfigParser {
        public string TableKey { get; set; }
        /// <summary>
        /// Stays null until Clear runs, so Clear must come before ParseLine and the lookups.
        /// </summary>
        public List<OfferInfo> offerInfos;
        public void Clear() {
            offerInfos = new List<OfferInfo>();
        }
        public Offers() {
            InitTableKey("offers");
        }

        public void InitTableKey(string key) {
            TableKey = key;
        }

        public void ParseLine(string[] parsed, string currentHeader) {

            // Columns are read by position: 0 id, 1 mercenary type name, 2 in-app id, 4 USD price,
            // 5 rewards.
            var id = Convert.ToInt32(parsed[0]);
            var type = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), parsed[1]);
            var inapp = parsed[2]; isPresented(inapp);
            var usd = Convert.ToInt32(parsed[4]);
            var rewards = new List<Pair<int, string>>();
            var rewardTokens = parsed[5].Split(' ');
            // Reward tokens alternate name then count, so "Credits 500 Exp 20" gives two rewards.
            // In "Credits 500 Exp", the last token has no count and is dropped, because the loop
            // needs i+1 in range.
            for (int i = 0; i < rewardTokens.Length - 1; i+=2) {
                var reward = new Pair<int, string>(Convert.ToInt32(rewardTokens[i+1]), rewardTokens[i]);
                rewards.Add(reward);
            }

            var info = new OfferInfo();
            info.id = id;
            info.mercType = type;
            info.inapp = inapp;
            info.USD = usd;
            info.mercType = type;
            info.weaponsCounts = new List<Pair<Weapon.WpType, int>>();
            
            foreach (var reward in rewards)
            {
                if (reward.Y == "Credits") info.credits = reward.X;
                else if (reward.Y == "Exp") info.exp = reward.X;
                else
                {
                    // Ammo names match regardless of case, but the weapon check below is
                    // case-sensitive. A name that matches both sets both, and a later ammo reward
                    // overwrites an earlier one.
                    foreach (IngameItem.AmmoType ammo in Enum.GetValues(typeof(IngameItem.AmmoType)))
                    {
                        if (ammo.ToString().ToLower().Equals(reward.Y.ToLower()))
                        {
                            info.ammoType = ammo;
                            info.ammoCount = reward.X;
                        }
                    }

                    if (Enum.IsDefined(typeof(Weapon.WpType), reward.Y))
                    {
                        info.weaponsCounts.Add(new Pair<Weapon.WpType, int>((Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), reward.Y), reward.X));
                    }
                }
            }

            offerInfos.Add(info);
        }
        public OfferInfo GetOfferInfoByMercType(Mercenarie.MercType type)
        {
            foreach (var offer in offerInfos)
            {
                if (type == offer.mercType)
                {
                    return offer;
                }
            }
            // With no match, the result is a default OfferInfo: id 0, null inapp and null
            // weaponsCounts.
            return new OfferInfo();

        }
        /// <summary>
        /// True only for a non-empty, non-"n/a" string containing "talrinix"; a null argument would
        /// throw at Contains.
        /// </summary>
        public static bool isPresented(string data)
        {
            if (data == string.Empty) return false;
            if (data == "n/a") return false;
            if (!data.Contains("talrinix")) return false;
            return true;
        }
        public OfferInfo GetOfferByInapp(string inapp) {

            foreach (var offer in offerInfos)
            {
                if (inapp == offer.inapp)
                {
                    return offer;
                }
            }
            return new OfferInfo();
        }

        /// <summary>
        /// This is a struct, so lookups return copies, but weaponsCounts still points to the stored
        /// list.
        /// </summary>
        public struct OfferInfo {
            public int id;
            public Mercenarie.MercType mercType;
            public string inapp;
            public int credits;
            public IngameItem.AmmoType ammoType;
            public int ammoCount;
            public int exp;
            public List<Pair<Weapon.WpType, int>> weaponsCounts;
            public int USD;
        }
    }
}
