/*
 * Reads per-level health and damage percentages from the config table keyed "difficultycurve" and
 * scales raw values by a percentage. ParseLine appends rows to a list that only Clear creates, so
 * Clear must run before any line is parsed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class LevelDifficultyInfo
    {
        public int LevelNum { get; private set; }
        public int HealthModifier { get; private set; }
        public int DamageModifier { get; private set; }

        public LevelDifficultyInfo(int levelNum, int healthModifier, int damageModifier)
        {
            LevelNum = levelNum;
            HealthModifier = healthModifier;
            DamageModifier = damageModifier;
        }
    }

    public class DifficultyManager : Singleton<DifficultyManager>, IConfigParser
    {
        private List<LevelDifficultyInfo> levelDifficulty;
        #region Implementation of IConfigParser
        public string TableKey { get; set; }

        public void Clear()
        {
            levelDifficulty = new List<LevelDifficultyInfo>();
        }

        public void Init()
        {
            InitTableKey("difficultycurve");
        }

        public int ModifiedDamage(int orig, int levelNum)
        {
            // Multiplies by the percentage, divides by 100 in float and truncates: 37 at 100 stays
            // 37, and 37 at 150 would give 55.
            return (int)(orig * GetDamageModifier(levelNum) / 100f);
        }

        public int GetDamageModifier(int levelNum)
        {
            // Returns 100 for every level, so ModifiedDamage returns its input unchanged.
            return 100;
        }

        public int ModifiedHealth(int orig, int levelNum)
        {            
            return (int)(orig * GetHealthModifier(levelNum) / 100f);
        }

        public int GetHealthModifier(int levelNum)
        {
            // Also fixed at 100, so ModifiedHealth returns its input unchanged.
            return 100;
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        public void ParseLine(string[] parsed, string currentHeader)
        {
            // Each row needs three integer columns in this order: level, health percent, damage
            // percent. currentHeader is not read.
            int levelNum = Convert.ToInt32(parsed[0]);
            int healthMod = Convert.ToInt32(parsed[1]);
            int damageMod = Convert.ToInt32(parsed[2]);
            levelDifficulty.Add(new LevelDifficultyInfo(levelNum, healthMod, damageMod));
        }

        #endregion
    }
}
