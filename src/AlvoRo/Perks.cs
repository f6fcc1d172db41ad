/*
 * Loads per-level perk values and costs from the config table keyed "perks" and answers questions
 * about them. Each parsed line appends one level to all three perks, so the order of the lines
 * sets the order of the levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class Perks : Singleton<Perks>, IConfigParser
    {
        public enum PerkType
        {
            Health,
            WeaponBonus,
            SkillCooldown
        }


        /// <summary>
        /// For each perk, the values are cumulative totals by level, and Costs holds the matching
        /// prices at the same index.
        /// </summary>
        public readonly Dictionary<PerkType, List<float>> Values;
        public readonly Dictionary<PerkType, List<int>>   Costs;

		public string TableKey { get; set; }

		public void InitTableKey(String key)
		{
			TableKey = key;
		}

		public void Clear()
		{

		}

        public Perks()
        {
            Values = new Dictionary<PerkType, List<float>>();
            Costs = new Dictionary<PerkType, List<int>>();
            foreach (PerkType type in Enum.GetValues(typeof(PerkType)))
            {
                Values.Add(type, new List<float>());
                Costs.Add(type, new List<int>());
            }
			InitTableKey("perks");
		}

        /// <summary>
        /// Returns what one level adds over the level before it: with Health values 10, 25 and 45,
        /// level 2 gives 20 and level 0 gives 10. currentLevel must be within the loaded list or
        /// indexing throws.
        /// </summary>
        public float GetActualValue(PerkType perk, int currentLevel)
        {
            float valueForNewLevel = Values[perk][currentLevel];
            float previousValue = currentLevel == 0 ? 0.0f : Values[perk][currentLevel - 1];
            return valueForNewLevel - previousValue;
        }

        /// <summary>
        /// Reads columns 1 and 2 as Health value and cost, 3 and 4 for WeaponBonus, and 5 and 6 for
        /// SkillCooldown.
        /// </summary>
        public void ParseLine(string[] parsed, string currentHeader)
        {
            Dictionary<PerkType, KeyValuePair<int, int>> columnsOnParsed = new Dictionary<PerkType, KeyValuePair<int, int>>();
            columnsOnParsed.Add(PerkType.Health, new KeyValuePair<int, int>(1, 2));
            columnsOnParsed.Add(PerkType.WeaponBonus, new KeyValuePair<int, int>(3, 4));
            columnsOnParsed.Add(PerkType.SkillCooldown, new KeyValuePair<int, int>(5, 6));
            foreach (KeyValuePair<PerkType, KeyValuePair<int, int>> pair in columnsOnParsed)
            {
                Values[pair.Key].Add(Convert.ToSingle(parsed[pair.Value.Key]));
                Costs[pair.Key].Add(Convert.ToInt32(parsed[pair.Value.Value]));
            }
        }

        /// <summary>
        /// Levels start at 0, so three loaded lines give 2; with nothing loaded it returns -1.
        /// </summary>
        public int GetPerkMaxLevel(PerkType perkType)
        {
            return Values[perkType].Count - 1;
        }
    }
}
