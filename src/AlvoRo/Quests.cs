/*
 * Keeps up to three active quests, moves their progress forward on game events, pays rewards, and
 * saves them to PlayerPrefs under numbered keys. Config rows fill a table of settings per quest
 * type. GenerateQuest draws a type from that table, rejects types that are already active, and
 * rolls the target, goal and reward. Load rebuilds the active list from saved strings: it replaces
 * missing or disallowed quests and retargets monster quests whose monster is no longer unlocked.
 * Clear must run before ParseLine, and questInfo must be filled before anything generates a quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo {
    public class Quests : Singleton<Quests>, IConfigParser {
        public string TableKey {
            get;
            set;
        }
        public List<Quest> ActualQuests {
            get;
            private set;
        }
        public const int MaxActiveQuests = 3;
        /// <summary>
        /// Filled by ParseLine, one entry per quest type; GenerateQuest reads drop chance, progress
        /// range and reward rates from it.
        /// </summary>
        private Dictionary<Quest.QtType, QuestInfo> questInfo;
        public void Clear() {
            ActualQuests = new List<Quest>();
            questInfo = new Dictionary<Quest.QtType, QuestInfo>();
        }
        public event Action<Quest> OnQuestCompleted = a => { };
        public Quests() {
            InitTableKey("quests");
        }
        public void InitTableKey(string key) {
            TableKey = key;
        }

        #region Gather
        public void RegisterGatherAmmo(int ammoCount, IngameItem.AmmoType ammoType) {
            foreach (var quest in ActualQuests) {
                // TargetType holds the ammo enum as an int, set that way by GenerateQuest. The
                // !IsCompleted check makes the completion effects fire only once, on the update
                // that finishes the quest.
                if (quest.Type == Quest.QtType.GatherAmmo && !quest.IsCompleted && (int)ammoType == quest.TargetType) {
                    quest.IncreaseProgress(ammoCount);

                    if (quest.IsCompleted)
                    {
                        Singleton<StatManager>.Instance.TotalQuests++;
                        Singleton<AchievManager>.Instance.RegisterQuestComplete();
                        OnQuestCompleted(quest);
                    }

                    // Every slot is saved after each matching quest changes, so stored progress
                    // never falls behind memory.
                    Save();
                }
            }
        }

        #endregion

        public bool IsQuestMonster(Monster.MnType monsterType)
        {
            foreach (var quest in ActualQuests)
            {
                // True if any unfinished kill quest targets this monster; completed quests are
                // ignored.
                if ((quest.Type==Quest.QtType.KillMonster) && (quest.TargetType == (int)monsterType) && !quest.IsCompleted) return true;
            }
            return false;
        }

        public void RegisterMonsterKill(Monster.MnType monsterType) {
            foreach (var quest in ActualQuests) {
                if (quest.Type == Quest.QtType.KillMonster && !quest.IsCompleted && quest.TargetType == (int)monsterType)
                {
                    quest.IncreaseProgress(1);
                    if (quest.IsCompleted)
                    {
                        Singleton<StatManager>.Instance.TotalQuests++;
                        Singleton<AchievManager>.Instance.RegisterQuestComplete();
                        OnQuestCompleted(quest);
                    }

                    Save();
                }
            }
        }

        /// <summary>
        /// Matches on quest type alone, not on TargetType. value is added as progress, 1 by
        /// default.
        /// </summary>
        public void RegisterEvent(Quest.QtType questType, int value=1) {
            foreach (var quest in ActualQuests) {
                if (quest.Type == questType && !quest.IsCompleted) {
                    quest.IncreaseProgress(value);
                    if (quest.IsCompleted)
                    {
                        Singleton<StatManager>.Instance.TotalQuests++;
                        Singleton<AchievManager>.Instance.RegisterQuestComplete();
                        OnQuestCompleted(quest);
                    }
                    Save();
                }
            }
        }

        public void GainRewardForQuest(Quest quest) {
            if (quest.IsCompleted) {
                // A Reward of -1 stands for a gold box instead of credits; GenerateQuest picks it
                // by chance.
                if (quest.Reward == -1)
                {
                    Singleton<GlobalInventory>.Instance.GoldBoxes++;
                    SingletonMonoBehaviour<SoundManager>.Instance.GoldcardTouched();
                }
                else Singleton<Credits>.Instance.Value += quest.Reward;
                // The paid quest's slot gets a new quest at the same index, so slot numbers stay
                // tied to their save keys.
                resetQuestAtPosition(quest);
            }
        }

        public void resetQuestAtPosition(Quest quest) {
            if (ActualQuests.Contains(quest)) {
                // Replaces the first slot that List.IndexOf matches; a quest that is not in the
                // list is ignored.
                ActualQuests[ActualQuests.IndexOf(quest)] = GenerateQuest();
                Save();
            }
        }

        private void Save() {
            for (int i = 0; i < ActualQuests.Count; ++i)
                Save(i + 1);
        }

        private void Save(int questId) {
            // questId starts at 1, so slot 1 is list index 0 and is saved under "Quests.data1".
            // The space-joined text is what Load splits back on ' '.
            var quest = ActualQuests[questId - 1];
            PlayerPrefs.SetString("Quests.data" + questId, quest.ToString(" "));
        }


        public void Load() {
            string word = "";
            ActualQuests = new List<Quest>();
            // Slots are loaded in order 1 to 3 and appended, so list index always equals questId -
            // 1, which Save(int) relies on.
            for (int i = 1; i <= MaxActiveQuests; ++i) {
                var quest = Load(i);
                word += quest.ToString(" ")+"\n";
            }
            // Flushes the slot strings that each Load(int) wrote.
            PlayerPrefs.Save();         
        }
        private Quest Load(int questId) {
            string questString = PlayerPrefs.GetString("Quests.data" + questId, string.Empty);
            Quest quest;

            if (!string.IsNullOrEmpty(questString)) {
                quest = new Quest(questString.Split(' '));
                // GenerateQuest here sees the slots loaded so far, so a new quest avoids types
                // already in earlier slots.
                if (!isQuestAllowed(quest))  quest = GenerateQuest();
            }
            else
            {
                quest = GenerateQuest();
            }

            // Runs on both loaded and new quests, which keeps every kill target unlocked.
            quest = checkMonsterQuest(quest);

            ActualQuests.Add(quest);
            Save(questId);
            return quest;
        }

        private bool isQuestAllowed(Quest quest) {
            if (quest == null) return false;
            // SellWeapons is never allowed, and UpgradeSpaceship is not allowed once the ship is
            // at its last level.
            if (quest.Type == Quest.QtType.SellWeapons) return false;
            if (quest.Type == Quest.QtType.UpgradeSpaceship && Singleton<Spaceship>.Instance.IsLastLevelReached) return false; 

            return true;
        }

        private Quest checkMonsterQuest(Quest quest)
        {
            // The replacement is a weighted random unlocked monster for the current raid; it
            // excludes monsters other quests already target and older unlocked ones.
            if (quest.Type == Quest.QtType.KillMonster && !quest.IsCompleted && !Singleton<Monsters>.Instance.GetAllUnlocked().Contains((Monster.MnType)quest.TargetType))
            {
                var newMonster = Singleton<Monsters>.Instance.GetRandomUnlockedMonsterTypeConsideringWeight(Singleton<PlayerProgressManager>.Instance.CurrentRaidId, GetExceptMonsters(true));
                Debug.LogWarning("Change Monster Quest from " + quest.TargetType + " " + newMonster);

                quest.changeTargetType((int)newMonster);
            }
            
            return quest;
        }

        public void ParseLine(string[] parsed, string currentHeader) {
            // Columns: type, drop chance, min progress, max progress, reward per progress point,
            // gold-box chance. Dictionary.Add throws if a type appears twice.
            var qtType = (Quest.QtType)Enum.Parse(typeof(Quest.QtType), parsed[0]);
            var dropChance = Convert.ToInt32(parsed[1]);
            var minProgress = Convert.ToInt32(parsed[2]);
            var maxProgress = Convert.ToInt32(parsed[3]);
            var rewardPerProgressPt = Convert.ToInt32(parsed[4]);
            var goldBoxRewardChance = Convert.ToInt32(parsed[5]);
            questInfo.Add(qtType, new QuestInfo(dropChance, minProgress, maxProgress, rewardPerProgressPt, goldBoxRewardChance));
        }
 
        public Quest GenerateQuest() {
            var dropInfos = new List<Pair<float, Quest.QtType>>();
            int currentMonsterTarget = -1;
            bool isMonsterQuest = false;
            foreach (var pair in questInfo) {
                // The flag makes the active list be scanned for the first kill-quest target only
                // once, not once per table entry.
                if (!isMonsterQuest) {
                    foreach (var quest in ActualQuests) {
                        if (quest.Type == Quest.QtType.KillMonster) {
                            currentMonsterTarget = quest.TargetType;

                            isMonsterQuest = true;
                            break;
                        }
                    }
                }
                // Once the ship is at its last level, UpgradeSpaceship is kept out of the drop
                // pool.
                if (pair.Key == Quest.QtType.UpgradeSpaceship && Singleton<Spaceship>.Instance.IsLastLevelReached) { }
                else  dropInfos.Add(new Pair<float, Quest.QtType>(pair.Value.DropChance, pair.Key));
            }
            var questType = DropManager<Quest.QtType>.GenerateDrop(dropInfos);
      
            foreach (var quest in ActualQuests) {
                if (quest.Type == questType) {
                    // A drawn type that is already active makes generation start over, so the
                    // result is always a type not yet active.
                    return GenerateQuest();
                }
            }

            var data = questInfo[questType];
            var targetValue = 0;
            // Unity's integer Range excludes the upper bound, so the +1 makes MaxProgress
            // reachable: min 5 and max 10 give 5 to 10.
            var progress = UnityEngine.Random.Range(data.MinProgress, data.MaxProgress + 1);
            // Range(0, 100) yields 0..99, so a gold-box chance of 10 matches 10 values; credits
            // are counted before the GatherCredits scaling below.
            var reward = UnityEngine.Random.Range(0, 100) < data.GoldboxRewardChance ? -1 : progress * data.RewardPerProgressPt;

            // With progress 7 and 20 per point, the reward is 140 credits and the goal becomes 700
            // credits to gather.
            if (questType == Quest.QtType.GatherCredits) progress *= 100;

            if (questType == Quest.QtType.KillMonster)
            {
                targetValue = (int)Singleton<Monsters>.Instance.GetRandomUnlockedMonsterTypeConsideringWeight(Singleton<PlayerProgressManager>.Instance.CurrentRaidId, GetExceptMonsters(true));
                // Starts over if the new monster is the one another kill quest already targets.
                if (targetValue == currentMonsterTarget) return GenerateQuest();
            }

            if (questType == Quest.QtType.GatherAmmo) {
                targetValue = (int)Singleton<Items>.Instance.GetRandomAmmo().GetAmmoType();
            }
            if (questType == Quest.QtType.UpgradeSpaceship && Singleton<Spaceship>.Instance.IsLastLevelReached) {
                return GenerateQuest();
            }

            // targetValue stays 0 for types that have no target.
            return new Quest(questType, progress, reward, targetValue);
        }
        
        private List<Monster.MnType> GetExceptMonsters(bool includingOlderMonsters = false)
        {
            List<Monster.MnType> result = new List<Monster.MnType>();
            foreach (var quest in ActualQuests)
            {
                if ((quest.Type== Quest.QtType.KillMonster)) result.Add((Monster.MnType)quest.TargetType);
            }
            if (includingOlderMonsters)
            {
                var allMonsters = Singleton<Monsters>.Instance.GetAllUnlocked();
                // Takes every unlocked monster except the last ten in the order GetAllUnlocked
                // gives. With 14 unlocked, the first 4 are excluded; with 8, Math.Max keeps the
                // count at 0.
                var oldMonsters = allMonsters.Take(Math.Max(0, allMonsters.Count() - 10)).ToList();
                result.AddRange(oldMonsters);
            }
            return result;
        }

    }

}
