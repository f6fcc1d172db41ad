/*
 * Sets up AppsFlyer, Facebook and Amplitude in Awake and turns level start and level end into
 * analytics events. Both level methods build their parameters with defaultOptions and pass them to
 * AnalyticsWrapper.LogEvent, which sends them on. An attempt counter kept in PlayerPrefs through
 * AnalyticsWrapper.last_level_attempts links the calls: LevelStartEvent raises it and a completed
 * level resets it to zero, so num_attempts counts the starts since the last completion.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlvoRo.Analytics
{
	
	public class AnalyticsManager : SingletonMonoBehaviour<AnalyticsManager>
	{

        protected void Awake()
        {
            // Keeps this object alive when scenes change.
            DontDestroyOnLoad(gameObject);

            // Set appsFlyer appID and devkey  
            var AF_DEV_KEY = @"YOUR_APPSFLYER_DEV_KEY";
            AppsFlyer.setAppID(Application.identifier);
            AppsFlyer.init(AF_DEV_KEY, "AppsFlyerTrackerCallbacks");
            AppsFlyer.setIsSandbox(false);
            AppsFlyer.setIsDebug(true);

            //Init fb && amplitude echo.
            if (!Facebook.Unity.FB.IsInitialized)
                Facebook.Unity.FB.Init(InitCallback, OnHideUnity, null);
            else
                Facebook.Unity.FB.ActivateApp();

            var amplitude = Amplitude.Instance;
            amplitude.trackSessionEvents(true);

            string API_KEY = @"YOUR_AMPLITUDE_API_KEY";
            amplitude.init(API_KEY);
        }

        /// <summary>
        /// Callback for FB.Init: it activates the app when the SDK came up, and otherwise only logs
        /// the failure.
        /// </summary>
        void InitCallback()
        {
            if (Facebook.Unity.FB.IsInitialized)
            {
                // Signal an app activation App Event
                Facebook.Unity.FB.ActivateApp();
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }


        /// <summary>
        /// Passed to FB.Init as the hide-Unity callback; it does nothing.
        /// </summary>
        void OnHideUnity(bool isGameShown)
        {
        }

		public void LevelStartEvent (RaidData raidData)
		{
            // Raised before defaultOptions reads it, so a first try reports num_attempts 1, and
            // start, fail, start reports 2.
            AnalyticsWrapper.last_level_attempts++;
			Dictionary<string, object> eventDict = defaultOptions(raidData);
			//logging
			Singleton<AnalyticsWrapper>.Instance.LogEvent("Level_Start", eventDict);
		}

		public void LevelEndEvent(bool isComplete, RaidData raidData)
		{

			Dictionary<string, object> eventDict = defaultOptions(raidData);
			eventDict.Add("monsters_killed", raidData.MonstersKilled);
			eventDict.Add("rooms_opened", raidData.RoomsExplored);
			//логгитуем
			if (isComplete)
			{
				// Logged before the counter is reset on the next line, so Level_Complete still
				// carries the number of attempts the level took.
				Singleton<AnalyticsWrapper>.Instance.LogEvent("Level_Complete", eventDict);
                AnalyticsWrapper.last_level_attempts = 0;

                //Appsflyer logging
                if (Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 2 ||
                    Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 7 ||
                    Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 11 ||
                    Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 20 ||
                    Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 30)
                {
                    Debug.Log("логируем Level Complete");
                    // For example, raid 7 gives level_complete_7, which is sent to AppsFlyer with
                    // no values.
                    var eventName = "level_complete_" + Singleton<PlayerProgressManager>.Instance.CurrentRaidId;
                    var eventValues = new Dictionary<string, string>();
                    AppsFlyer.trackRichEvent(eventName, eventValues);
                }
            }
			else
			{
				Singleton<AnalyticsWrapper>.Instance.LogEvent("Level_Failed", eventDict);
			}

		}

		/// <summary>
		/// Needs CurrentLocation and CurrentMerc to be set and at least three entries in Monsters,
		/// or the lookups throw; it returns a new dictionary on each call, so callers may add keys
		/// to it.
		/// </summary>
		private Dictionary<string, object> defaultOptions(RaidData raidData)
		{
			var eventDict = new Dictionary<string,object>();
			eventDict.Add("level", raidData.LevelNumber);
			eventDict.Add("location_id", raidData.CurrentLocation.Id);
			eventDict.Add("difficulty", raidData.Difficulty);
			eventDict.Add("mercenarie_name", raidData.CurrentMerc.Type);
			eventDict.Add("mercenarie_level", raidData.CurrentMerc.Level);
			eventDict.Add("num_attempts", AnalyticsWrapper.last_level_attempts);
			eventDict.Add("monster_type_1", raidData.Monsters[0].Y.Type);
			eventDict.Add("monster_type_2", raidData.Monsters[1].Y.Type);
			eventDict.Add("monster_type_3", raidData.Monsters[2].Y.Type);
			eventDict.Add("overall_monsters", raidData.MonstersCount);
			eventDict.Add("overall_rooms", raidData.RoomsCount);

			return eventDict;
		}

	}

}
