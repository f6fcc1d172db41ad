/*
 * Defines quest drop settings and a quest whose progress counts toward a maximum and is saved as a
 * delimited line. ToString(separator) writes the type as its enum number, and the string-array
 * constructor reads it back through Enum.Parse, which accepts that number, so the order of QtType
 * must stay fixed.
 */
using System;
using UnityEngine;

namespace AlvoRo
{
    public class QuestInfo
    {
        public int DropChance { get; private set; }
        public int MinProgress { get; private set; }
        public int MaxProgress { get; private set; }
        public int RewardPerProgressPt { get; private set; }
        public int GoldboxRewardChance { get; private set; }

        public QuestInfo(int dropChance, int minProgress, int maxProgress, int reward, int goldboxChance)
        {
            DropChance = dropChance;
            MinProgress = minProgress;
            MaxProgress = maxProgress;
            RewardPerProgressPt = reward;
            GoldboxRewardChance = goldboxChance;
        }
    }

    public class Quest
    {
        public enum QtType
        {
            KillMonster, //Do not reorder other lines to match .csv configs!
                         //If new to add - add at the end of the list 
            PassSector,
            SearchCorpse,
            DestroyBox,
            UpgradeMercenarie,
            SendSpaceship,
            UseSpecialPerk,
            GatherCredits,
            SellWeapons,
            GatherAmmo,
            UpgradeSpaceship
        }

        public QtType Type { get; private set; }
        public int CurrentProgress { get; private set; }
        public int MaxProgress { get; private set; }
        public int TargetType { get; private set; }
        public int Reward { get; private set; }
        /// <summary>
        /// A quest with MaxProgress of 0 or less counts as complete from the start.
        /// </summary>
        public bool IsCompleted { get { return CurrentProgress >= MaxProgress; } }

        public Quest(QtType type, int maxProgress, int reward, int targetType = 0)
        {
            Type = type;
            CurrentProgress = 0;
            MaxProgress = maxProgress;
            Reward = reward;
            TargetType = targetType;
        }
        
        public void changeTargetType(int newTargetType)
        {
            TargetType = newTargetType;
        }

        /// <summary>
        /// Expects at least five fields in the order written by ToString(separator): type, current
        /// progress, max progress, reward and target type. Current progress is taken as read,
        /// without clamping to the maximum.
        /// </summary>
        public Quest(string[] parsed)
        {
            Type = (QtType)Enum.Parse(typeof(QtType), parsed[0]);
            CurrentProgress = Convert.ToInt32(parsed[1]);
            MaxProgress = Convert.ToInt32(parsed[2]);
            Reward = Convert.ToInt32(parsed[3]);
            TargetType = Convert.ToInt32(parsed[4]);
        }

        public string ToString(string separator)
        {
            return ((int)Type) + separator + CurrentProgress + separator + MaxProgress + separator + Reward + separator + TargetType;
        }

        /// <summary>
        /// Clamps only at the top: with a maximum of 5 and current progress of 4, adding 3 gives 5.
        /// A negative value lowers progress with no floor.
        /// </summary>
        public void IncreaseProgress(int value = 1)
        {
            CurrentProgress += value;
            if (CurrentProgress > MaxProgress)
                CurrentProgress = MaxProgress;
        }

        public override string ToString()
        {
            return "[Q:" + Type.ToString() + "] " + TargetType;
        }

        public bool IsComplAnimAdded = false;
    }
}
