/*
 * Keeps monster definitions parsed row by row from config, the unlocked monster types, the viewed
 * types and a map of double-shell pairs. Init or Clear must run first, since every collection
 * starts null. ParseLine then adds rows, Load appends saved unlocked and viewed types, and
 * CheckConsistency unlocks monsters by the player's current raid. The unlocked and viewed lists
 * are saved to PlayerPrefs as space-separated enum integers encrypted with B64X, and random picks
 * among unlocked types are weighted by drop chance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoRo;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AlvoRo
{
    public class Monsters : Singleton<Monsters>, IConfigParser
    {
        public string TableKey { get; set; }

        /// <summary>
        /// Replaces all four collections, dropping parsed definitions as well as unlocked and
        /// viewed state.
        /// </summary>
        public void Clear()
        {
            monsters = new List<Monster>();
            unlockedMonsters = new List<Monster.MnType>();
            viewedMonsters = new List<Monster.MnType>();
            doubleShellInfo = new Dictionary<Monster.MnType, Monster.MnType>();
        }

        public void Init()
        {
            InitTableKey("monsters");
            Clear();
        }

        public IEnumerable<Monster> GetAll()
        {
            return monsters;
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        public bool IsMonsterViewed(Monster.MnType monster)
        {
            return viewedMonsters.Contains(monster);
        }

        /// <summary>
        /// There is no duplicate check, so a repeated type is appended and saved again;
        /// IsMonsterViewed gives the same answer either way.
        /// </summary>
        public void MakeMonsterViewed(Monster.MnType monster)
        {
            viewedMonsters.Add(monster);
            SaveViewedMonsters();
        }
        /// <summary>
        /// Removes the listed types, and every parsed monster with Health above 200, from the
        /// unlocked list without saving. List.Remove drops one occurrence per call and ignores
        /// absent types.
        /// </summary>
        public void MidGameDebug() {
            List<Monster.MnType> defaults = new List<Monster.MnType>();
            defaults.Add(Monster.MnType.GhoulLifeStealer);
            defaults.Add(Monster.MnType.GhostJinkerAmbusher);
            defaults.Add(Monster.MnType.GolemLifeStealerDShell);
            defaults.Add(Monster.MnType.GolemArmoredJinkedAmbusher);
            defaults.Add(Monster.MnType.ScorderArmoredRessurecter);
            defaults.Add(Monster.MnType.ZombieJinkedDamager);
            defaults.Add(Monster.MnType.SpiderPoisonousAmbushJinker);
            defaults.Add(Monster.MnType.SpiderMinionSpawner);
            defaults.Add(Monster.MnType.ScorderArmoredHealer);
            defaults.Add(Monster.MnType.Cyborg);
            defaults.Add(Monster.MnType.CyborgArmoredDamageBuffer);
            defaults.Add(Monster.MnType.ZombieJinkedDamager);
            defaults.Add(Monster.MnType.ZombieDShellDamager);
            defaults.Add(Monster.MnType.GhostJinkerAmbusher);
            foreach (Monster.MnType d in defaults) {
                unlockedMonsters.Remove(d);
            }
            foreach (Monster m in monsters) {
                if (m.Health>200) {
                    unlockedMonsters.Remove(m.Type);
                } 
            }
        }

        /// <summary>
        /// None is never stored, and Save runs only when the type was not already unlocked.
        /// </summary>
        public void Unlock(Monster.MnType monster)
        {
            if (monster == Monster.MnType.None) { return; }
            if (!unlockedMonsters.Contains(monster))
            {
                unlockedMonsters.Add(monster);
                Save();
            }
        }

        /// <summary>
        /// Each newly unlocked monster triggers its own Save through Unlock.
        /// </summary>
        public void UnlockAll()
        {
            foreach (Monster monster in monsters)
            {
                if (IsMonsterLocked(monster.Type))
                    Unlock(monster.Type);
            }
        }

        public IEnumerable<Monster.MnType> GetAllUnlocked()
        { 
            
            return unlockedMonsters;
        }

        public int GetAllUnlockedCount()
        {
            return unlockedMonsters.Count;
        }

        /// <summary>
        /// Example: health 120 and damage 5 give 600. An unparsed type makes First throw.
        /// </summary>
        public int GetDifficultyByMonsterType(Monster.MnType mType)
        {
            Monster monster = Singleton<Monsters>.Instance.GetMonsterByType(mType);
            return monster.Health * monster.Damage;
        }

        public Monster GetMonsterByType(Monster.MnType mType)
        {
            return monsters.First(m => m.Type == mType);
        }
        public Monster GetMonsterByString(string mName) {
            Monster.MnType mType = (Monster.MnType)Enum.Parse(typeof(Monster.MnType), mName);
            return GetMonsterByType(mType);
        }

        public Monster.MnType GetRandomUnlockedMonsterTypeConsideringWeightGen(int minLevel = 1) {
            return GetRandomUnlockedMonsterTypeConsideringWeight(minLevel, null);


        }

        /// <summary>
        /// Builds running totals of ItemDropChance over unlocked types not in except whose MinLevel
        /// is from 0 to minLevel, then draws an integer in [0, total). Weights 10, 0 and 30 give
        /// limits 10, 10 and 40: draws 0 to 9 pick the first and 10 to 39 the third. If nothing
        /// qualifies or all weights are 0, the last unlocked type is returned, or the enum default
        /// when none is unlocked.
        /// </summary>
        public Monster.MnType GetRandomUnlockedMonsterTypeConsideringWeight(int minLevel = 1, List<Monster.MnType> except = null) {
            int sumFrequency = 0;
            SortedList<int, int> limits = new SortedList<int, int>();
            SortedList<int, Monster> limitToMonster = new SortedList<int, Monster>();
            int counter = 0;
            for (int i = 0; i < unlockedMonsters.Count; i++) {
                Monster.MnType monsterType = unlockedMonsters[i];
                if (except != null)
                {
                    if (except.Contains(monsterType))
                    {
                        continue;
                    }
                }
                Monster monster = GetMonsterByType(monsterType);
                // A negative MinLevel always excludes the monster; a MinLevel above minLevel
                // excludes it only for this call.
                if (monster.MinLevel > minLevel || monster.MinLevel < 0) {  continue; }
                sumFrequency += monster.ItemDropChance;
                limits.Add(counter, sumFrequency);
                limitToMonster.Add(counter, monster);
                counter++;
            }
            int randomSumFreq = UnityEngine.Random.Range(0, sumFrequency);
            for (int j = 0; j < limits.Count; j++) {
                // A draw below a limit picks that monster, so each one gets exactly its weight's
                // share of draws and a zero weight is never picked.
                if (limits[j] > randomSumFreq) {
                    return limitToMonster[j].Type;
                }
            }
            Debug.LogWarning("не найден случайный монстр. берем первого");
            return unlockedMonsters.LastOrDefault(); // если в случае чего не найдет
        }
        /// <summary>
        /// Uniform over all parsed monsters, locked or not.
        /// </summary>
        public Monster.MnType GetRandomMonster()
        {
            return monsters[UnityEngine.Random.Range(0, monsters.Count)].Type;
        }

        public bool IsMonsterLocked(Monster.MnType monster) { return !unlockedMonsters.Contains(monster); }

        /// <summary>
        /// Throws KeyNotFoundException for a type with no doubleshell row.
        /// </summary>
        public Monster.MnType GetDoubleShell(Monster.MnType monster)
        {
            return doubleShellInfo[monster];
        }

        public Monster.MnType GetRandomSlime()
        {

            List<Monster.MnType> slimes = new List<Monster.MnType>();
            slimes.Add(Monster.MnType.SlimeBlue);
            slimes.Add(Monster.MnType.SlimeGreen);
            slimes.Add(Monster.MnType.SlimeRed);
            return slimes[UnityEngine.Random.Range(0, slimes.Count)];
        }

        /// <summary>
        /// A header containing "doubleshell" marks rows of two type names, a monster and its
        /// double; other rows are monster definitions. Enum.Parse and Convert.ToInt32 throw on bad
        /// text, and a repeated doubleshell key makes Dictionary.Add throw.
        /// </summary>
        public void ParseLine(string[] parsed, string currentHeader)
        {
            if (currentHeader.Contains("doubleshell"))
            {
                Monster.MnType monster = (Monster.MnType)System.Enum.Parse(typeof(Monster.MnType), parsed[0]);
                Monster.MnType doubleMonster = (Monster.MnType)System.Enum.Parse(typeof(Monster.MnType), parsed[1]);
                doubleShellInfo.Add(monster, doubleMonster);
            }
            else
            {
                Monster.MnType type = (Monster.MnType)System.Enum.Parse(typeof(Monster.MnType), parsed[0]);
                int mHealth = System.Convert.ToInt32(parsed[1]);
                int mDamage = System.Convert.ToInt32(parsed[2]);
                int mAbilityChance = System.Convert.ToInt32(parsed[3]);
                int mDropChance = System.Convert.ToInt32(parsed[4]);
                List<Monster.AbilityType> mAbilities = new List<Monster.AbilityType>();
                // Column 5 holds space-separated ability names, or the word none for no abilities.
                if (!parsed[5].Equals("none"))
                {
                    foreach (string abilString in parsed[5].Split(' '))
                    {
                        mAbilities.Add((Monster.AbilityType)System.Enum.Parse(typeof(Monster.AbilityType), abilString));
                    }
                }
                int mMinLevel = System.Convert.ToInt32(parsed[6]);
                // Column 4, the drop chance, is also the weight used for random picks; column 6 is
                // the minimum level.
                monsters.Add(new Monster(type, mHealth, mDamage, mAbilityChance, mDropChance, mAbilities, mMinLevel));
            }
        }

        /// <summary>
        /// Writes unlocked types as their int values joined by spaces, matching the split in Load.
        /// </summary>
        private void Save()
        {
            PlayerPrefs.SetString(PATH_MONSTERS, B64X.Encrypt(string.Join(" ",
                unlockedMonsters.Select(l => ((int)l).ToString()).ToArray()), EncriptionPassword));
        }

        private void SaveViewedMonsters()
        {
            PlayerPrefs.SetString(PATH_VIEWED_MONSTERS, B64X.Encrypt(string.Join(" ",
                viewedMonsters.Select(l => ((int)l).ToString()).ToArray()), EncriptionPassword));
        }

        /// <summary>
        /// Maggot acts as the marker: once it is unlocked, all three unlocks are skipped.
        /// </summary>
        public void unlockMonsters1()
        {
            if (!IsMonsterLocked(Monster.MnType.Maggot))
                return;
            Unlock(Monster.MnType.Maggot);
            Unlock(Monster.MnType.Scorder);
            Unlock(Monster.MnType.Ghost);
        }

        /// <summary>
        /// Runs only while Spider is locked. Repeat calls leave SpiderPoisonous unchanged because
        /// Unlock ignores duplicates.
        /// </summary>
        public void unlockMonsters2()
        {
            if (!IsMonsterLocked(Monster.MnType.Spider))
                return;
            Unlock(Monster.MnType.SpiderPoisonous);
        }

        /// <summary>
        /// Appends to the current lists instead of replacing them, so it belongs right after Clear.
        /// With no saved unlocked list, it returns before the viewed list is read.
        /// </summary>
        public void Load()
        {
            string str = PlayerPrefs.GetString(PATH_MONSTERS, string.Empty);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            str = B64X.Decrypt(str, EncriptionPassword);
            unlockedMonsters.AddRange(str.Split(' ').Select(l => (Monster.MnType)System.Convert.ToInt32(l)).ToArray());
            LoadViewedMonsters();
        }

        private void LoadViewedMonsters()
        {
            string str = PlayerPrefs.GetString(PATH_VIEWED_MONSTERS, string.Empty);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            str = B64X.Decrypt(str, EncriptionPassword);
            viewedMonsters.AddRange(str.Split(' ').Select(l => (Monster.MnType)System.Convert.ToInt32(l)).ToArray());
        }

        /// <summary>
        /// Does nothing until definitions exist. Each monster with MinLevel above 0 and at most the
        /// current raid id is unlocked; raid 3 unlocks MinLevel 2 but not 5, and MinLevel 0 or
        /// below is never unlocked here.
        /// </summary>
        public void CheckConsistency()
        {
            if (monsters == null)
            {
                return;
            }
            Debug.Log("<color=yellow>Check monsters consistency</color>");
            if (unlockedMonsters == null)
            {
                Clear();
                Load();
            }
            foreach (Monster monster in monsters)
            {
                if (monster.MinLevel <= Singleton<PlayerProgressManager>.Instance.CurrentRaidId && monster.MinLevel > 0)
                {
                    Unlock(monster.Type);
                }
            }
        }

        private List<Monster> monsters;
        private List<Monster.MnType> unlockedMonsters;
        private List<Monster.MnType> viewedMonsters;
        private Dictionary<Monster.MnType, Monster.MnType> doubleShellInfo;
        /// <summary>
        /// PlayerPrefs keys for the unlocked and the viewed lists.
        /// </summary>
        private const string PATH_MONSTERS = "Monsters.data";
        private const string PATH_VIEWED_MONSTERS = "Monsters.data2";
        /// <summary>
        /// B64X key shared by the save and load methods of both lists.
        /// </summary>
        private const string EncriptionPassword = "ad!@qDS3DS$#f1@3";
    }
}
