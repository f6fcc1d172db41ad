/*
 * Keeps two progress counters in PlayerPrefs that can only grow: each setter ignores a value not
 * above the stored one. With no stored key, the raid id reads as 1 and the scull id as -1. Only a
 * raid id write saves the prefs and starts a cloud save.
 */
using UnityEngine;

namespace AlvoRo
{
    public class PlayerProgressManager : Singleton<PlayerProgressManager>
    {
        private const string CurrentRaidIdKey = "PlayerProgressManager.CurrentRaidId";
        private const string CurrentScullIdKey = "PlayerProgressManager.CurrentScullId"; 

        public int CurrentRaidId
        {
            get
            {
                return PlayerPrefs.GetInt(CurrentRaidIdKey, 1);
            }
            set
            {
                // Example: with 3 stored, setting 2 or 3 does nothing, while setting 5 stores 5.
                if (value > CurrentRaidId)
                {
                    PlayerPrefs.SetInt(CurrentRaidIdKey, value);
                    PlayerPrefs.Save();
                    Singleton<CloudSaver>.Instance.Save();
                }
            }
        }
        public int CurrentScullId
        {
            get
            {
                return PlayerPrefs.GetInt(CurrentScullIdKey, -1);
            }
            set
            {
                if (value > CurrentScullId)
                {
                    PlayerPrefs.SetInt(CurrentScullIdKey, value);
                }
            }
        }
    }
}
