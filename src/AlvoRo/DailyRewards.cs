/*
 * Runs a repeating cycle of daily rewards, storing two values in PlayerPrefs: the index of the
 * next reward and the time of the last claim. TakeReward checks that at least 18 hours lie between
 * now and the last claim. It then grants the reward at the current index, stamps the time,
 * advances the index with wrap-around, calls the cloud save and fires OnDailyRewardTaken.
 * GainReward routes each reward to the inventory, credits, DNA and sound singletons according to
 * its type. The constructor builds the reward list, and the index setter reads its length, so the
 * list must exist before the index is assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace AlvoRo
{
    public class DailyRewards : Singleton<DailyRewards>
    {
        public enum RewardType
        {
            Item,
            Weapon,
            Goldbox,
            Dna
        }

        /// <summary>
        /// GainReward casts each entry's int to an item type or a weapon type; for gold boxes the
        /// int is not read.
        /// </summary>
        public List<Pair<RewardType, int>> rewards;
        /// <summary>
        /// Starts as an empty lambda, so TakeReward can invoke it without a null check.
        /// </summary>
        public Action OnDailyRewardTaken = () => { return; };
        public int nextRewardId
        {
            get { return PlayerPrefs.GetInt("DailyRewards.data2", 0); }
            set
            {
                // Wraps to the start: with 16 entries, setting 16 stores 0.
                if (value == rewards.Count)
                {
                    value = 0;
                }
                PlayerPrefs.SetInt("DailyRewards.data2", value);
            }
        }
        public DateTime lastTakeRewardTime
        {
            get
            {
                // Stored as the text of DateTime.ToBinary. With nothing stored the getter returns
                // DateTime.MinValue, which CanTakeReward treats as far in the past.
                string lastTakeRewardString = PlayerPrefs.GetString("DailyRewards.data1", string.Empty);
                if (!string.IsNullOrEmpty(lastTakeRewardString))
                {
                    long binaryDate = Convert.ToInt64(lastTakeRewardString);
                    return DateTime.FromBinary(binaryDate);
                }
                else
                    return DateTime.MinValue;
            }
            set { PlayerPrefs.SetString("DailyRewards.data1", value.ToBinary().ToString()); }
        }
  

        public DailyRewards()
        {
            InitRewards();
        }

        public void TakeReward()
        {
            Debug.Log("Can take reward " + CanTakeReward());
            if (CanTakeReward())
            {
                Pair<RewardType, int> reward = rewards[nextRewardId];
                GainReward(reward.X, reward.Y);
                // The time and the advanced index are written to PlayerPrefs before CloudSaver's
                // Save runs, and the event fires only after both.
                this.lastTakeRewardTime = DateTime.Now;
                nextRewardId++;
                Singleton<CloudSaver>.Instance.Save();
                OnDailyRewardTaken();
            }            
        }

        private void GainReward(RewardType rwType, int value)
        {
            switch (rwType)
            {
                case RewardType.Goldbox:
                    Singleton<GlobalInventory>.Instance.GoldBoxes++;
                    SoundManager.Instance.GoldcardTouched();
                    break;
                case RewardType.Item:
                    // The stored int is cast to an item type; First throws
                    // InvalidOperationException if no item has that type.
                    IngameItem.ItType type = (IngameItem.ItType)value;
                    IngameItem it = Singleton<Items>.Instance.GetAll().First(i => i.Type == type);
                    IngameItem.ItKind kind = IngameItem.GetItemKind(type);
                    // Only the Ammo, Credits and Dna kinds grant anything here.
                    if (kind == IngameItem.ItKind.Ammo)
                    {
                        Singleton<GlobalInventory>.Instance.AddAmmo(it.GetAmmoType(), Singleton<Items>.Instance.GetAmmoValue(it.Type));
                        SoundManager.Instance.ReloadWeapon();
                    }
                    if (kind == IngameItem.ItKind.Credits)
                    {
                        Singleton<Credits>.Instance.Value += Singleton<Items>.Instance.GetMoneyValue(it.Type);
                        SoundManager.Instance.MoneyGain();
                    }
                    if (kind == IngameItem.ItKind.Dna)
                    {
                        int dnaValue = Singleton<Items>.Instance.GetDnaValue(type);
                        Debug.Log("DNA " + dnaValue);
                        Singleton<DNAs>.Instance.setValue(Singleton<DNAs>.Instance.Value + dnaValue, 0.35f);
                        SoundManager.Instance.MoneyGain();
                    }
                    break;
                case RewardType.Weapon:
                    Weapon.WpType weaponType = (Weapon.WpType)value;
                    Weapon wp = Singleton<WeaponsNew>.Instance.GetAll().First(w => w.Type == weaponType);
                    // Adds one copy of the weapon and saves it; a weapon that uses ammo also
                    // brings one full load of AmmoCapacity.
                    Singleton<GlobalInventory>.Instance.AddWeapon(weaponType, true, 1);
                    SoundManager.Instance.WeaponAttack(weaponType);
                    if (!wp.EndlessAmmo)
                    {
                        Singleton<GlobalInventory>.Instance.AddAmmo(wp.AmmoType, wp.AmmoCapacity);
                    }
                    break;
            }
        }

        private void InitRewards()
        {
            rewards = new List<Pair<RewardType, int>>();
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 11));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 12));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 3));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 7));
            rewards.Add(new Pair<RewardType, int>(RewardType.Goldbox, 14));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 4));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 8));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 11));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 13));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 6));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 3));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 8));
            rewards.Add(new Pair<RewardType, int>(RewardType.Goldbox, 14));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 13));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 3));
            rewards.Add(new Pair<RewardType, int>(RewardType.Item, 8));
        }

        public void setDayPassed()
        {
            // MinValue puts the last claim far in the past, so the next CanTakeReward returns
            // true.
            lastTakeRewardTime = DateTime.MinValue;
        }

        public bool CanTakeReward()
        {
            // Measures absolute hours in either direction. A claim at 08:00 followed by a check at
            // 02:00 the next day gives exactly 18, which allows the next claim.
            double hours = Math.Abs(DateTime.Now.Subtract(lastTakeRewardTime).TotalHours);
            return hours >= 18;
        }

    }
}
