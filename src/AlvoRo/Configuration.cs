/*
 * Collects generation settings through chained setters: usage limits and rates per preset type, a
 * min/max volume pair, and whether ammo and heal terminals are required. IsCorrectlyConfiguried
 * recomputes validity on each read, so the setters can run in any order before it is checked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class Configuration
    {
        public readonly Dictionary<Preset.Type, int> presetUsageLimitations;
        public readonly Dictionary<Preset.Type, int> presetUsageRates;
        public Pair<int, int> volumeLimit;
        public bool NeedAmmoTerminal { get; private set; }
        public bool NeedHealTerminal { get; private set; }

        public bool IsCorrectlyConfiguried
        {
            get { return CheckIsConfigurationCorrect(); }
        }

        public Configuration()
        {
            presetUsageLimitations = new Dictionary<Preset.Type, int>();
            presetUsageRates = new Dictionary<Preset.Type, int>();
            volumeLimit = new Pair<int, int>(0, 0);
        }

        /// <summary>
        /// Inserts or overwrites, then returns this so calls can be chained, e.g. new
        /// Configuration().SetUsageLimitation(t, 1).SetUsageRate(t, 2).
        /// </summary>
        public Configuration SetUsageLimitation(Preset.Type type, int limit)
        {
            if (presetUsageLimitations.ContainsKey(type))
            {
                presetUsageLimitations[type] = limit;
            }
            else
            {
                presetUsageLimitations.Add(type, limit);
            }

            return this;
        }

        public Configuration SetUsageRate(Preset.Type type, int rate)
        {
            if (presetUsageRates.ContainsKey(type))
            {
                presetUsageRates[type] = rate;
            }
            else
            {
                presetUsageRates.Add(type, rate);
            }

            return this;
        }

        public Configuration SetVolumeLimit(int min, int max)
        {
            volumeLimit.X = min;
            volumeLimit.Y = max;
            return this;
        }

        /// <summary>
        /// Returns void, so in a chain it has to come last.
        /// </summary>
        public void SetTerminals(bool needAmmoTerminal, bool needHealTerminal)
        {
            NeedAmmoTerminal = needAmmoTerminal;
            NeedHealTerminal = needHealTerminal;
        }

        private bool CheckIsConfigurationCorrect()
        {
            // Each dictionary needs exactly three distinct keys. Setting the same type twice
            // overwrites it, so that type still counts once.
            bool correctPresetLimits = presetUsageLimitations.Count == 3;
            bool correctPresetRates = presetUsageRates.Count == 3;
            // Both bounds must be positive, so a pair left at the constructor's (0, 0) fails the
            // check.
            bool correctVolumeLimit = volumeLimit.X > 0 && volumeLimit.Y > 0;
            return correctPresetLimits && correctPresetRates && correctVolumeLimit;
        }
    }
}
