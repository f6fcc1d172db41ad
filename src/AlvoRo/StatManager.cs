/*
 * Keeps four lifetime counters for kills, quests, rooms explored and cases opened, each read from
 * PlayerPrefs with a default of 0 when the instance is built. Every setter writes the new value
 * straight back under the same key, so an increment such as TotalKills++ persists at once. The
 * getters only read the cached field.
 */
using UnityEngine;

namespace AlvoRo
{
    public class StatManager : Singleton<StatManager>
    {
        int totalKills;
        int totalQuests;
        int totalRoomsExplored;
        int totalCasesOpened;

        public StatManager()
        {
            totalKills = PlayerPrefs.GetInt("StatManager.TotalKills", 0);
            totalQuests = PlayerPrefs.GetInt("StatManager.TotalQuests", 0);
            totalRoomsExplored = PlayerPrefs.GetInt("StatManager.TotalRoomsExplored", 0);
            totalCasesOpened = PlayerPrefs.GetInt("StatManager.TotalCasesOpened", 0);
        }


        /// <summary>
        /// The key here must match the one read in the constructor, or the count resets to 0 on the
        /// next load.
        /// </summary>
        public int TotalKills
        {
            get { return totalKills; }
            set
            {
                totalKills = value;
                PlayerPrefs.SetInt("StatManager.TotalKills", totalKills);
            }
        }


        public int TotalQuests
        {
            get { return totalQuests; }
            set
            {
                totalQuests = value;
                PlayerPrefs.SetInt("StatManager.TotalQuests", totalQuests);
            }
        }


        public int TotalRoomsExplored
        {
            get { return totalRoomsExplored; }
            set
            {
                totalRoomsExplored = value;
                PlayerPrefs.SetInt("StatManager.TotalRoomsExplored", totalRoomsExplored);
            }
        }


        public int TotalCasesOpened
        {
            get { return totalCasesOpened; }
            set
            {
                totalCasesOpened = value;
                PlayerPrefs.SetInt("StatManager.TotalCasesOpened", totalCasesOpened);
            }
        }
    }
}
