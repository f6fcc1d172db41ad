/*
 * Tracks death and unlock times for each mercenary, plus global start times for speed-up and
 * double experience, and stores them in PlayerPrefs as DateTime.ToBinary values. Init must run
 * first: it creates the dictionaries and loads death times, unlock times and the three global
 * times. Time left to respawn is RespawnTime minus seconds since the last death. A running
 * speed-up shortens it when cacheUpTimeNow moves every recorded death earlier by the time passed
 * since the last cache, capped at the boost time that remains. An unlock counts as fresh for
 * specialOfferHours.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo {
    public class Timers : Singleton<Timers> {
        private Dictionary<Mercenarie.MercType, DateTime> lastDeathTimes;
        private Dictionary<Mercenarie.MercType, DateTime> unlockTimes;
        private Dictionary<Mercenarie.MercType, DateTime> speedUpTimes;
        public DateTime speedUpTimeGlobal;
        public DateTime doubleExpTimeGlobal;
        public DateTime lastSpeedUpCacheTimeGlobal;

        public static int specialOfferHours = 24;
        /// <summary>
        /// 3600 * 4 = 14400 seconds, the length of both the speed-up and double-experience boosts.
        /// </summary>
        public static int boostUpSeconds = 3600 * 4;

        public void Init()
        {
            lastDeathTimes = new Dictionary<Mercenarie.MercType, DateTime>();
            unlockTimes = new Dictionary<Mercenarie.MercType, DateTime>();
            speedUpTimes = new Dictionary<Mercenarie.MercType, DateTime>();
        
       
            LoadLives();
            LoadUnlocks();
            LoadSpeedUpTime();
            LoadLastSpeedUpCacheTime();
            LoadDoubleExpTime();
        }

        /// <summary>
        /// Returns null when no death is recorded, while getLastDeathTime returns DateTime.MinValue
        /// for the same case.
        /// </summary>
        public DateTime? lastDeathTime(Mercenarie.MercType type)
        {
            if (lastDeathTimes.ContainsKey(type))
            {
                return lastDeathTimes[type];
            }
            else
            {
                return null;
            }
        }


        public void setLastDeathTime(Mercenarie.MercType type, DateTime time) {
            lastDeathTimes[type] = time;
            // Each call rewrites the whole saved dictionary, not just this entry.
            this.SaveLives();
        }

        public DateTime getLastDeathTime(Mercenarie.MercType type)
        {
            if (lastDeathTimes.ContainsKey(type))
            {
                return lastDeathTimes[type];
            }
            return DateTime.MinValue;
        }

        public DateTime? unlockTime(Mercenarie.MercType type) {
            if (unlockTimes.ContainsKey(type)) {
                return unlockTimes[type];
            } else {
                return null;
            }
        }

        public void setUnlockTime(Mercenarie.MercType type, DateTime time) {
            Debug.Log(type + " setUnlockTime " + time);
            unlockTimes[type] = time;
            this.SaveUnlocks();
        }

        public void LoadLives() {
            LoadTemplate("Timers.deathTimes", lastDeathTimes);
        }
        public void SaveLives() {
            SaveTemplate("Timers.deathTimes", lastDeathTimes);
        }
        public void LoadUnlocks() {
            LoadTemplate("Timers.unlockTimes", unlockTimes);
        }
        public void SaveUnlocks() {
            SaveTemplate("Timers.unlockTimes", unlockTimes);
        }

        /// <summary>
        /// These load and save speedUpTimes under the speed-up key.
        /// </summary>
        public void LoadSpeedUpTimes() {
            LoadTemplate("Timers.speedUpTimes", speedUpTimes);
        }
        public void SaveSpeedUpTimes() {
            SaveTemplate("Timers.speedUpTimes", speedUpTimes);
        }

        public void setDoubleExpStartTime(DateTime time)
        {
            doubleExpTimeGlobal = time;
            PlayerPrefs.SetString("Timers.doubleExpTime", time.ToBinary().ToString());


        }

        void LoadDoubleExpTime()
        {
            doubleExpTimeGlobal = loadTimePref("Timers.doubleExpTime");
        }

 
        public int doubleExpTimeLeft
        {
            get
            {
                var timeSpent = DateTime.Now - doubleExpTimeGlobal;

                // A boost that started one hour ago leaves 14400 - 3600 = 10800; the value goes
                // negative once the boost ends.
                return boostUpSeconds - (int)timeSpent.TotalSeconds;
            }

          
        }
        public void setSpeedUpStartTime(DateTime time) {
            speedUpTimeGlobal = time;
            PlayerPrefs.SetString("Timers.speedUpTime", time.ToBinary().ToString());
            // Also resets the cache time, so cacheUpTimeNow counts from the start of the boost.
            setLastSpeedUpCacheTime(time);
        }

        public void setLastSpeedUpCacheTime(DateTime time)
        {
            lastSpeedUpCacheTimeGlobal = time;
            PlayerPrefs.SetString("Timers.lastSpeedUpCacheTime", time.ToBinary().ToString());
        }
        void LoadSpeedUpTime() {
            speedUpTimeGlobal = loadTimePref("Timers.speedUpTime");
        }

        void LoadLastSpeedUpCacheTime()
        {
            lastSpeedUpCacheTimeGlobal = loadTimePref("Timers.lastSpeedUpCacheTime");

            Debug.Log("Timers.lastSpeedUpCacheTime = "+ lastSpeedUpCacheTimeGlobal);
        }
        public static DateTime loadTimePref(string key) {
            var loadString = PlayerPrefs.GetString(key, string.Empty);
            // A missing key gives DateTime.MinValue.
            if (loadString.Equals(string.Empty)) {
                return DateTime.MinValue;
            }

            var converted = dateFromString(loadString);
            Debug.Log(key + " " + converted);
            return converted;
        }

        public static DateTime dateFromString(string dateString) {
            return DateTime.FromBinary(Convert.ToInt64(dateString));
        }

  
        public int speedTimeLeft{
            get {
                var timeSpent = DateTime.Now - speedUpTimeGlobal;

                return boostUpSeconds - (int)timeSpent.TotalSeconds;
            }

          
        }

        public void cacheUpTimeNow()
        {
           
            var timeSpent = DateTime.Now - lastSpeedUpCacheTimeGlobal;

            var seconds = timeSpent.TotalSeconds;
              
            var possibleSeconds = speedTimeLeft;
            // Capping at the time left stops a long absence from taking more off than the boost
            // allowed. A result of 0 or less means no boost is left or no time has passed.
            if (seconds > possibleSeconds) seconds = possibleSeconds;
            if (seconds <= 0) return;


            if (seconds>10) Debug.Log("<color=white>cacheUpTimeNow "+ seconds+"</color>  lastDeathTimes.Keys  "+ lastDeathTimes.Keys.Count);

            // ToArray takes a snapshot, because setLastDeathTime writes to the dictionary and a
            // Dictionary enumerator throws after any write. With 600 seconds cached, each recorded
            // death moves 600 seconds earlier and MinValue entries are skipped.
            foreach (var entry in lastDeathTimes.ToArray())
            {
                var type = entry.Key;
                var date = lastDeathTimes[type];
                if (date != DateTime.MinValue)
                {
                    date = Timers.DateWithTimeSpan(date, TimeSpan.FromSeconds(-seconds));

                    setLastDeathTime(type, date);
                }
            }
            // Moving the cache time to now stops the same span from being applied again.
            setLastSpeedUpCacheTime(DateTime.Now);
            this.SaveLives();
        }

        public bool isMercAlive(Mercenarie.MercType type) {
            return secondsTillRespawn(type) <= 0;
        }

        public int secondsTillRespawn(Mercenarie.MercType type) {
            var time = lastDeathTime(type);
            if (!time.HasValue) {
                // With no death recorded it returns -1, so isMercAlive reports the mercenary as
                // alive.
                return -1;
            }

            Mercenarie merc = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(type);

            var timeSpent = DateTime.Now - time.Value;

            // With RespawnTime 300 and a death 120 seconds ago, this gives 180, so the mercenary
            // is not alive yet.
            return merc.RespawnTime - (int)timeSpent.TotalSeconds;



        }

        public bool IsFreshlyUnlocked(Mercenarie.MercType type) {
            var time = unlockTime(type);
            if (!time.HasValue) {
                return false;
            }

            // Math.Abs makes unlock times up to 24 hours in the future count as fresh as well.
            if (Math.Abs((DateTime.Now - time.Value).TotalHours) < specialOfferHours) {
                return true;
            }


            return false;
        }

        public TimeSpan timeElapsedSinceUnlock(Mercenarie.MercType type) {
            var time = unlockTime(type);
            if (time.HasValue) {
                return DateTime.Now - time.Value;
            }
            // Returns -1 tick when there is no unlock, so timeLeftFresh then gives 24 hours plus
            // one tick.
            return new TimeSpan(-1);
        }

        public TimeSpan timeLeftFresh(Mercenarie.MercType type) {
            return TimeSpan.FromHours(specialOfferHours) - timeElapsedSinceUnlock(type);
        }

        public void LoadTemplate(String prefsKey, Dictionary<Mercenarie.MercType, DateTime> dic) {
            string saved = PlayerPrefs.GetString(prefsKey, string.Empty);

            if (saved.Equals(string.Empty)) {

                return;
            }

            // Saved text looks like "Type:binary/Type:binary/". RemoveEmptyEntries drops the empty
            // piece after the last "/". Loaded entries overwrite existing keys, and an unknown
            // type name makes Enum.Parse throw.
            foreach (var saveTokens in saved.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)) {
                var partTokens = saveTokens.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                var type = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), partTokens[0]);
                var time = DateTime.FromBinary(Convert.ToInt64(partTokens[1]));
                Debug.Log(type + " " + time);
                dic[type] = time;
            }
        }

        public void SaveTemplate(String prefsKey, Dictionary<Mercenarie.MercType, DateTime> dic) {
            string save = "";
            foreach (var key in dic.Keys) {
                save += key + ":" + dic[key].ToBinary() + "/";
            }

            PlayerPrefs.SetString(prefsKey, save);
        }

        public static DateTime DateWithTimeSpan(DateTime source, TimeSpan value)
        {
            // Clamps to MinValue or MaxValue instead of letting DateTime arithmetic throw. For
            // example, MinValue plus 5 seconds shifted by -10 seconds returns MinValue. A zero
            // span goes through the else branch and returns source unchanged.
            if (value.Ticks > 0)
            {
                var dateOverflowSpace = DateTime.MaxValue - source;
                if (value.Ticks > dateOverflowSpace.Ticks)
                {
                    return DateTime.MaxValue;
                }
            }
            else
            {
                var dateUnderflowSpace = source - DateTime.MinValue;
                // Negating TimeSpan.MinValue would overflow, so MaxValue stands in for its size.
                var minusValue = value == TimeSpan.MinValue ? TimeSpan.MaxValue : -value;
                if (minusValue.Ticks > dateUnderflowSpace.Ticks)
                {
                    return DateTime.MinValue;
                }
            }
            return source + value;
        }

        public void StartCloningSpeedUp()
        {
            Singleton<Timers>.Instance.setSpeedUpStartTime(System.DateTime.Now);
            // All coroutines on the panel are stopped first, so only one checkSpeedUpTimer runs
            // there.
            SharedPanel.Instance.StopAllCoroutines();
            SharedPanel.Instance.StartCoroutine("checkSpeedUpTimer");
        }
    }
}
