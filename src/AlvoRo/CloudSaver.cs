/*
 * Mirrors a fixed set of PlayerPrefs entries into one cloud saved game and back. Init builds three
 * key lists (string, int and float), which decide which prefs are uploaded and which PlayerPrefs
 * setter a loaded value goes through, then schedules fetchGames to look for the snapshot named
 * cloudName. Save flattens the stored keys into "key : value | " text, headed by a timestamp, the
 * raid id and a progress counter, and uploads it with that counter as the snapshot's progress
 * value. Load downloads the snapshot, and when its progress beats the local counter, parseLoad
 * checks the account and raid id before writing the values into PlayerPrefs. refreshEverything
 * then reinitialises the game singletons from them, while the static flags let other code poll how
 * the availability check went.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using SA.CrossPlatform.GameServices;
using SA.Foundation.Templates;
using SA.iOS.Foundation;

namespace AlvoRo
{
	/// <summary>
	/// Holds the key lists, separators and cached snapshot metadata that Save and Load share; the
	/// public static flags are global, so Clear resets them for the whole game.
	/// </summary>
	public class CloudSaver : Singleton<CloudSaver> 
	{
		/// <summary>
		/// Snapshot name; fetchGames matches fetched snapshots against it, Save uploads under it,
		/// and the iCloud key-value path reads the same key.
		/// </summary>
		private string cloudName = "AlvoRoCloudSave";
		/// <summary>
		/// When true, Init adds one extra string key per mercenary, built as "GlobalInventory."
		/// plus its lower-cased type name, so each mercenary's own data travels with the save.
		/// </summary>
		public static bool includeMercsPersonalData = true;

		/// <summary>
		/// Each constant is both the local PlayerPrefs key and the tag written into the cloud text,
		/// so renaming one stops existing cloud saves from restoring that value.
		/// </summary>
		public const string accountId = "AccoundId";
		public const string accountName = "AccountName";

		public const string weapons = "GlobalInventory.weapons";
		public const string levels = "GlobalInventory.levels";
		public const string credits = "Credits.data";
		public const string dna = "DNA.data";
		public const string inventory1 = "GlobalInventory.data1";
		public const string inventory2 = "GlobalInventory.data2";
		public const string mercUnlocks = "Mercenaries.data";
		public const string mercsData = "GlobalInventory.data4";
		public const string equipped = "GlobalInventory.equipped";
		public const string monsters1 = "Monsters.data";
		public const string monsters2 = "Monsters.data2";
		public const string quests1 = "Quests.data1";
		public const string quests2 = "Quests.data2";
		public const string quests3 = "Quests.data3";
		public const string deathTimes = "Timers.deathTimes";
		public const string doubleExpTime = "Timers.doubleExpTime";
		public const string speedUpTime = "Timers.speedUpTime";
		public const string speedUpCacheTime = "Timers.lastSpeedUpCacheTime";
		public const string mercUnlockTimes = "Timers.unlockTimes";

		public const string map1 = "WorldMapController.data1";
		public const string map2 = "WorldMapController.data2";
		public const string map3 = "WorldMapController.data3";
		public const string points = "WorldMapController.data4";
		public const string mapMenu = "WorldMapMenu.data";
		public const string spaceship1 = "Spaceship.data1";
		public const string spaceship2 = "Spaceship.data2";
		public const string spaceship3 = "Spaceship.data3";


		public const string locations = "Locations.data";


		public const string lastDailyRewardTime = "DailyRewards.data1";

		/// <summary>
		/// Tags Save writes at the head of each payload; parseLoad inserts nothing unless the
		/// timestamp tag is present, and the progress tag is also the local pref behind
		/// currentProgress.
		/// </summary>
		public const string cloudTimeStampTag = "CloudTimeStamp";
		public const string cloudProgressTag = "CloudProgress";
		public const string totalRoomsExplored = "StatManager.TotalRoomsExplored";
		public const string totalKills = "StatManager.TotalKills";
		public const string totalQuests = "StatManager.TotalQuests";
		public const string totalCasesOpened = "StatManager.TotalCasesOpened";
		public const string premuimGoldBoxes = "Game.PremuimGoldBoxes";
		public const string currentScullIdTag = "PlayerProgressManager.CurrentScullId";
		public const string currentRaidIdTag = "PlayerProgressManager.CurrentRaidId";

		public const string updateDnaRewarded = "UpdateDnaRewarded";
		public const string updateGoldRewarded = "UpdateGoldRewarded";
		public const string endlessEnergy = "EndlessEnergy";
		public const string adsLocked = "AdsLocked";
		public const string gameWasRated = "GameWasRated";
		public const string nextDailyRewardId = "DailyRewards.data2";
		public const string launchCount = "Game.LaunchCount";
		public const string upd10130 = "FirstLaunchAfrerUpdate1.1.30";
		public const string upd10140 = "FirstLaunchAfrerUpdate1.1.40";
		public const string upd10229 = "FirstLaunchAfrerUpdate1.2.29";
		public const string upd10250 = "FirstLaunchAfrerUpdate1.2.50";
		public const string achiev = "AchievManager.data1";

		public const string InitialVersionUser = "InitialVersionUser";
		public const string UnlockedAll = "UnlockedAll";
		public const string tutorialUltra = "TutorialUltra.passed";
		public const string tutorialSwapWeapon = "TutorialSwapWeapon.passed";
		public const string purchasesTotal = "PurchasesThisInstall";

		public const string musicVolume = "SoundManager.MusicVolume";
        public const string soundVolume = "SoundManager.SoundVolume";
		/// <summary>
		/// Membership here decides which prefs Save uploads and which setter insert uses; a loaded
		/// key found in neither intKeys nor floatKeys is stored as a string.
		/// </summary>
		private List<string> stringKeys;
		private List<string> intKeys;
		private List<string> floatKeys;

		private string lastCloudMessage = "";
		/// <summary>
		/// One counter shared by fetchGames and tryFetchKeyValueGames and never reset, so attempts
		/// on either path count toward the same limits.
		/// </summary>
		private int attemtsToFetchGames;

		public bool savingRightNow {get; set;}
		public bool loadingRightNow {get; private set;}
		public bool errorOnLastOperation {get; private set;}
		public static bool cloudSaveAvailableOnStart = false;
		public static bool checkedCloudSavesAvailability = false;
		public static bool firstCloudResultLoaded = false;
		public static bool cloudSnapshotSuccessfullyLoaded = false;
		/// <summary>
		/// Resets the static availability flags and the operation state so a fresh availability
		/// check can run.
		/// </summary>
		public void Clear()
		{
			checkedCloudSavesAvailability = 
				cloudSaveAvailableOnStart = false;
			firstCloudResultLoaded = cloudSnapshotSuccessfullyLoaded = false;
			savingRightNow = 
				errorOnLastOperation = 
				loadingRightNow = false;
		}

		/// <summary>
		/// Progress assumed when no local counter is stored; Save adds incrementor, so the first
		/// upload carries -1 + 2 = 1.
		/// </summary>
		private int defaultProgress = -1;
		private int incrementor = 2;
		/// <summary>
		/// Set by fetchGames when a snapshot named cloudName is found; Load and VerifyCloudIsSaved
		/// hand it to the saved-games client.
		/// </summary>
		private UM_iSavedGameMetadata currentMetaData;
		private UM_SaveInfo currentInfo;

		/// <summary>
		/// Payload shape is "key : value | key : value | "; a value that itself contains either
		/// separator would split into the wrong pairs on load.
		/// </summary>
		private string bigSeparator = " | ";
		private string smallSeparator = " : ";

		public void Init()
		{
			Debug.Log("Cloud Saver Init !!!!");
			// Order only affects where each key lands in the uploaded text; insert looks keys up
			// with Contains.
			stringKeys = new List<string>()
			{
				accountId,
				weapons,
				levels,
				credits,
				dna,
				mercUnlockTimes,
				inventory1,
				inventory2,
				mercUnlocks,
				mercsData,
				equipped,
				monsters1,
				monsters2,
				achiev,
				doubleExpTime,
				speedUpTime,
				speedUpCacheTime,
				quests1,
				quests2,
				quests3,
				deathTimes,
				map1,
				map2,
				map3,
				points,
				mapMenu,
				spaceship1,
				spaceship2,
				spaceship3,
				locations,
				lastDailyRewardTime
			};

            // Needs the Mercenaries singleton to be populated when Init runs, or no per-mercenary
            // keys are added.
            if (includeMercsPersonalData) {
                foreach (Mercenarie mercenarie in Singleton<Mercenaries>.Instance.GetAll()) {
                    stringKeys.Add("GlobalInventory." + mercenarie.Type.ToString().ToLower());
                }
            }

			intKeys = new List<string>()
			{
				totalRoomsExplored,
				totalKills,
				totalQuests,
				totalCasesOpened,
				premuimGoldBoxes,
				currentScullIdTag,
				currentRaidIdTag,
				updateDnaRewarded,
				updateGoldRewarded,
				endlessEnergy,
				adsLocked,
				gameWasRated,
				nextDailyRewardId,
				launchCount,
				upd10130,
				upd10140,
				upd10229,
				upd10250,
				InitialVersionUser,
				UnlockedAll,
				tutorialSwapWeapon,
				tutorialUltra,
				purchasesTotal
			};

			floatKeys = new List<string>()
			{
				musicVolume,
				soundVolume
			};
			// First fetch after 0.3 s; the 10 s call marks availability as checked in any case, so
			// code waiting on that flag is released even if the fetch callback never arrives.
			DOVirtual.DelayedCall(.3f, fetchGames);
			DOVirtual.DelayedCall(10, delegate {
				Debug.Log("automatical checkedCloudSavesAvailability = true;");
				checkedCloudSavesAvailability = true;
			});
		}

		/// <summary>
		/// Subscribes to external changes of the iCloud key-value store and runs Load once the
		/// cloudName key holds a non-empty string, then starts polling.
		/// </summary>
		private void fetchKeyValues() {
            ISN_NSUbiquitousKeyValueStore.StoreDidChangeExternallyNotification.AddListener((notification) => {
                Debug.Log("!!! ISN_NSUbiquitousKeyValueStore.StoreDidChangeExternallyNotification");

                ISN_NSKeyValueObject kvo =  ISN_NSUbiquitousKeyValueStore.KeyValueStoreObjectForKey(cloudName);
                if (kvo != null && kvo.StringValue != "") {
                    cloudSaveAvailableOnStart = true;
                    checkedCloudSavesAvailability = true;
                    Load();
                }
            });
			tryFetchKeyValueGames();
        }

		/// <summary>
		/// Synchronizes the store and polls for cloudName, retrying each second while the value is
		/// missing or empty; with a fresh counter, attempts 1 to 3 schedule retries and the fourth
		/// gives up and treats the player as new.
		/// </summary>
		private void tryFetchKeyValueGames() {
			ISN_NSUbiquitousKeyValueStore.Synchronize();
			ISN_NSKeyValueObject kvo =  ISN_NSUbiquitousKeyValueStore.KeyValueStoreObjectForKey(cloudName);
			if (kvo == null || (kvo != null && kvo.StringValue == "")) {
				Debug.Log("Empty Key Value ");
				attemtsToFetchGames++;
				if (attemtsToFetchGames <= 3) {
					DOVirtual.DelayedCall(1, tryFetchKeyValueGames);
				} else {
					DSPopup.CreateSystem(cloudName, "No Key Value after 3 attempts ", true);
					cloudSaveAvailableOnStart = false;
					checkedCloudSavesAvailability = true;
					firstCloudResultLoaded = true;
					// Marks the player as new so progress is claimed locally rather than taken
					// from the cloud.
					Integration.cloudIntegrationStatus = Integration.CloudIntegrationStatus.newPlayerClaimProgress;
				}
			} else {
				DSPopup.CreateSystem(cloudName, "there is icloud KeyValue key: " + kvo.Key + " value: " + kvo.StringValue, true);
				cloudSaveAvailableOnStart = true;
				checkedCloudSavesAvailability = true;
				firstCloudResultLoaded = true;
				// A value was found, so control passes to Integration.checkNames.
				SingletonMonoBehaviour<Integration>.Instance.checkNames();
			}
		}
		/// <summary>
		/// Asks the saved-games client for every snapshot; an empty list is refetched every 0.5 s
		/// while attemtsToFetchGames is below 5, so a fresh counter allows at most five fetches.
		/// </summary>
		private void fetchGames()
		{			
			attemtsToFetchGames++;
			UM_GameService.SavedGamesClient.FetchSavedGames(delegate(UM_SavedGamesMetadataResult result)
			{				
				if(result.IsSucceeded)
				{
					Debug.Log("Load Snapshots Succeeded, count: " + result.Snapshots.Count);
					if (result.Snapshots.Count == 0) {
						if (attemtsToFetchGames < 5) {
							Debug.Log("Incoming attempt " + attemtsToFetchGames);
							DOVirtual.DelayedCall(.5f, fetchGames);
							return;
						} else {
							DSPopup.CreateSystem(cloudName, "no cloud save available on start", false);
							cloudSaveAvailableOnStart = false;
							checkedCloudSavesAvailability = true;	
						}				
					} 
					else
					{
						checkedCloudSavesAvailability = true;
						// Every snapshot is logged, but only one named cloudName becomes
						// currentMetaData; if several match, the last one wins.
						foreach (var meta in result.Snapshots)
						{
							
							PrintMeta(meta);
							
							DSPopup.CreateSystem(meta.Name, "cloud meta DeviceName:\n" + meta.DeviceName, false);

							if (meta.Name.Equals(cloudName)) {
								cloudSaveAvailableOnStart = true;
								currentMetaData = meta;
								DSPopup.CreateSystem(cloudName, "there is cloud save " + cloudName + " available for this user " + Integration.CurrentDisplayName + "\nCloudSaver.cloudSaveAvailableOnStart=" + cloudSaveAvailableOnStart.ToString(), false);
							}
						}
					}

					// Runs after both the gave-up-empty and the found branches, but not when the
					// fetch failed.
					SingletonMonoBehaviour<Integration>.Instance.checkNames();
				}
				else
				{
					Debug.Log("Load Snapshots Failed: " + result.Error.FullMessage);
					cloudSaveAvailableOnStart = false;
					checkedCloudSavesAvailability = true;
					DSPopup.CreateSystem("Loading Snapshots Failed", result.Error.FullMessage, false);
				}
				// Reached on success and on failure, but not on the retry branch, which returns
				// earlier.
				DSPopup.CreateSystem("checkedCloudSavesAvailability", "CloudSaver.cloudSaveAvailableOnStart " + cloudSaveAvailableOnStart.ToString(), true);
			});
		}

		
		private void PrintMeta(UM_iSavedGameMetadata meta)
		{
			var text = "";
			text += "meta.Name: " + meta.Name + "\n";
			text += "meta.DeviceName: " + meta.DeviceName + "\n";
			text += "------------------------------------------------";
			Debug.Log(text);
		}
		
		/// <summary>
		/// Does nothing when offline, when cloud use is disabled or when not connected. Otherwise
		/// cloud data is applied only when the snapshot's progress value is strictly greater than
		/// the local counter: cloud 5 against local 3 is parsed, while 3 against 3 is left alone.
		/// </summary>
		public void Load(bool forced = false)
		{
			if (!InternetChecker.InternetIsON) {
				return;
			}
			if (!Integration.cloudEnabled) {
				return;
			}
			if (!Integration.IsConnected) {
				return;
			}
			Debug.Log("Cloud Saver load");

			loadingRightNow = true;

			errorOnLastOperation = false;	
			UM_GameService.SavedGamesClient.LoadGameWithMeta(currentMetaData, delegate(UM_SavedGameDataLoadResult result) {	
				// Set before the success check so waiting code learns that an answer arrived even
				// when it is a failure.
				firstCloudResultLoaded = true;
				loadingRightNow = false;
				if(result.IsSucceeded) {

					long cloudProgress = result.Meta.ProgressValue;
					cloudSnapshotSuccessfullyLoaded = true;
					Debug.Log("We have snapshot, reading data...");
					byte[] savedData = result.Data;
				
					Debug.Log("Snapshot progress: " + cloudProgress);
					if (cloudProgress > currentProgress) {
						var stringData = System.Text.Encoding.Default.GetString(savedData);
						DSPopup.CreateSystem("Loaded:  " + cloudSnapshotSuccessfullyLoaded.ToString(), "new progress " + cloudProgress + "\n parsing", true);
						parseLoad(stringData, cloudProgress);
					} else {
						DSPopup.CreateSystem("NO Cloud Action ", "cloud " + cloudProgress + " <= current " + currentProgress, true);
					}
				} else {
					cloudSnapshotSuccessfullyLoaded = false;
					errorOnLastOperation = true;
					Debug.Log("Open Snapshots Failed: " + result.Error.FullMessage);
					DSPopup.CreateSystem("Open Snapshots Failed", result.Error.FullMessage, true);				
				}
			});
		}

		/// <summary>
		/// Collects every pair before writing any, so a rejection partway through leaves
		/// PlayerPrefs untouched. It rejects a different account id, a raid id below the local one,
		/// or an embedded progress below the local counter, and writes only when the timestamp tag
		/// was seen.
		/// </summary>
		private void parseLoad(string message, long cloudProgress)
		{
			var parts = message.Split(new [] { bigSeparator }, StringSplitOptions.None);
			DSPopup.CreateSystem("parsing progress ", cloudProgress.ToString(), false);						
			List<KeyValuePair<string, string>> loadedValues = new List<KeyValuePair<string, string>>();
			bool shouldInsert = false;
			if (parts.Length > 0) {
				foreach(var curPart in parts) {
					var keyValue = curPart.Split(new [] { smallSeparator }, StringSplitOptions.None);
					if (keyValue.Length > 1) {
						// Steps by two, so a part such as "a : 1 : b : 2" yields two pairs and an
						// odd trailing element is dropped; the empty piece after the final " | "
						// has one element and is skipped.
						for( int i = 0; i < keyValue.Length - 1; i += 2)
						{
							string key = keyValue[i];
							string value = keyValue[i+1];
							loadedValues.Add(new KeyValuePair<string, string>(key,value));

							if (key == accountId) {
								if (!Integration.CurrentId.Equals(value)) {
									DSPopup.CreateSystem("Incompatible " + Integration.CurrentDisplayName, "PARSELOAD: This save belongs to different user.  Not accepting" + value, false);
									errorOnLastOperation = true;
									return;
								}
							}

							if (key == currentRaidIdTag) {
								Debug.Log("PARSELOAD: !currentRaidId! in loaded save file : " + value);
								int level = 1;
								// TryParse overwrites level with 0 when the text is not a number,
								// so an unreadable raid id is rejected whenever the local raid id
								// is above 0.
								int.TryParse(value, out level);
								if (level < Singleton<PlayerProgressManager>.Instance.CurrentRaidId) {
									errorOnLastOperation = true;
									DSPopup.CreateSystem("Incompatible " + level, "Loaded level is less than current " + Singleton<PlayerProgressManager>.Instance.CurrentRaidId, false);
									return;
								}
							}
							if (key == cloudProgressTag) {
								int cloudProgressValue = 1;
								// As above, an unparsable value becomes 0 and is compared as such.
								int.TryParse(value, out cloudProgressValue);
								if (cloudProgressValue < currentProgress) {
									DSPopup.CreateSystem("Incompatible " + cloudProgressValue, "Loaded progress is less or equal to current " + currentProgress, false);
									return;
								}
							}
							// Adopts the snapshot's metadata progress as the local counter once;
							// because Save writes the timestamp first, this happens before the
							// raid id and progress tags in the same payload are checked.
							if (key == cloudTimeStampTag && !shouldInsert) {
								shouldInsert = true;
								currentProgress = cloudProgress;
								DSPopup.CreateSystem("Cloud Loaded", "New progress " + currentProgress, false);
							}
						}
					}
	            }
			}
			
			// Without a timestamp tag the payload is not treated as a save, and nothing is
			// written.
			if (!shouldInsert) {
				return;
			}
			foreach (var keyValue in loadedValues) {
				insert(keyValue.Key, keyValue.Value);
			}
			
			// Pushes the freshly written prefs into the game singletons, then PlayerPrefs.Save
			// persists them to disk.
			refreshEverything();
			Debug.Log("CLOUDSAVER: Cloud Loaded. Credits " + Singleton<Credits>.Instance.Value + "\n raid id = " + Singleton<PlayerProgressManager>.Instance.CurrentRaidId);
			PlayerPrefs.Save();
		}
		/// <summary>
		/// Reinitialises each game singleton from PlayerPrefs in a fixed order; volumes default to
		/// 1 when missing and are applied only if a SoundManager exists.
		/// </summary>
		public void refreshEverything() {
			Singleton<Credits>.Instance.Init();
			Singleton<DNAs>.Instance.Init();
			Singleton<GlobalInventory>.Instance.Init();
			// Assigning the property to itself runs its setter with the just-loaded value.
			Singleton<GlobalInventory>.Instance.GoldBoxes = Singleton<GlobalInventory>.Instance.GoldBoxes;
			Singleton<Timers>.Instance.Init();
			Singleton<Mercenaries>.Instance.Load();
			Singleton<GlobalInventory>.Instance.LoadPrevouslyEquippedWeapons();
			Singleton<Spaceship>.Instance.Load();
			Singleton<Quests>.Instance.Load();
			Singleton<Monsters>.Instance.CheckConsistency();
			Loader.CheckConsistencyShort();
			if (SingletonMonoBehaviour<SoundManager>.Instance != null) {
				SingletonMonoBehaviour<SoundManager>.Instance.MusicVolume = PlayerPrefs.GetFloat(musicVolume, 1);
				SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume = PlayerPrefs.GetFloat(soundVolume, 1);
			}
		}

		/// <summary>
		/// Stored as DateTime.ToBinary text and read back through Timers.loadTimePref.
		/// </summary>
		public DateTime currentTimeStamp {
			get {
				return Timers.loadTimePref(cloudTimeStampTag);
			}
			set {
				PlayerPrefs.SetString(cloudTimeStampTag, value.ToBinary().ToString());
			}
		}

		/// <summary>
		/// Kept as a string because PlayerPrefs has no long setter; a missing key gives
		/// defaultProgress (-1), while a non-numeric stored string makes Convert.ToInt64 throw.
		/// </summary>
		public long currentProgress {
			get {
				return Convert.ToInt64(PlayerPrefs.GetString(cloudProgressTag, defaultProgress.ToString()));
			}
			set {
				PlayerPrefs.SetString(cloudProgressTag, value.ToString());
			}
		}
		
		/// <summary>
		/// Same guards as Load, plus an account check against PlayerProfile.accountId. The upload
		/// carries currentProgress + incrementor, and the local counter advances only in the
		/// success callback: local 7 uploads 9 and becomes 9 once the save succeeds.
		/// </summary>
		public void Save()
		{
			if (!InternetChecker.InternetIsON) {
				return;
			}
			if (!Integration.cloudEnabled) {
				return;
			}
			if (!Integration.IsConnected) {
				return;
			}

			Debug.Log("Saving Cloud ... Current progress is" + currentProgress);
			errorOnLastOperation = false;
			// Save can run before Init; building the key lists here also schedules the fetch that
			// Init starts.
			if (stringKeys == null) {
				Init();
			}

			if (!Integration.CurrentId.Equals(PlayerProfile.accountId)) {
				Debug.Log("This save belongs to different player");
				return;
			}

			long expectedProgress = currentProgress + incrementor;
			bool loadAfterClose = false;

			savingRightNow = true;
			// Stored locally before building the text, so the uploaded timestamp matches the local
			// pref.
			currentTimeStamp = DateTime.Now;
			
			string data = "";
			// Fixed header order: timestamp, raid id, progress; parseLoad needs the timestamp tag
			// to accept the payload.
			data += cloudTimeStampTag + separate(currentTimeStamp.ToBinary().ToString());
			data += currentRaidIdTag + separate(Singleton<PlayerProgressManager>.Instance.CurrentRaidId.ToString());
			data += cloudProgressTag + separate(expectedProgress.ToString());
			// Only keys present in PlayerPrefs are uploaded, so keys absent here are left as they
			// are on the receiving device rather than cleared.
			foreach (var floatKey in floatKeys) {
				if (PlayerPrefs.HasKey(floatKey)) {
					data += floatKey + separate(PlayerPrefs.GetFloat(floatKey).ToString());

				}
			}
			foreach (var key in stringKeys) {
				if (PlayerPrefs.HasKey(key)) {
					data += key + separate(PlayerPrefs.GetString(key));
				}
			}

			foreach (var intKey in intKeys) {
				if (PlayerPrefs.HasKey(intKey)) {
					data += intKey + separate(PlayerPrefs.GetInt(intKey).ToString());
				}
			}
			DSPopup.CreateSystem("To the Cloud", data, false);
			var dataBytes = data.ToBytes();

			Debug.Log("Snapshot expected progress: " + expectedProgress);

			if(expectedProgress > (currentProgress + incrementor) && currentProgress > defaultProgress && expectedProgress != defaultProgress) {
				Debug.Log("=== There's a confict. Your local data is probably outdated. Please update before you'll be able to save ===\n") ;
				DSPopup.CreateSystem("oops", "=== There's a confict. Your local data is probably outdated. Please update before you'll be able to save ===\n" +
				" expectedProgress = " + expectedProgress
				+ " currentProgress = " + currentProgress, true);
				errorOnLastOperation = true;
				loadAfterClose = true;
				Load();
			}

			// Abandons the upload once an error has been flagged, clearing savingRightNow so
			// callers stop waiting.
			if (errorOnLastOperation) {
				savingRightNow = false;
				return;
			}

			
			Debug.Log("just before cloud save: " + cloudName + " " + dataBytes.Count() + " ProgressValue " + expectedProgress);
			
			UM_iSavedGamesClient client = UM_GameService.SavedGamesClient;
			
			UM_SaveInfo info = new UM_SaveInfo();
			// The expected progress is also sent as the played-time value.
			info.SetProgressValue(expectedProgress);
			info.SetPlayedTimeMillis(expectedProgress);
			
			// savingRightNow is cleared whatever the outcome; because the counter advances only on
			// success, a failed upload is retried later with the same progress number.
			client.SaveGameWithMeta(cloudName, dataBytes, info, delegate(SA_Result result) {
				savingRightNow = false;											
				if(result.IsSucceeded) {
					Debug.Log("Snaphot to be resaved... reading data. new progress " + expectedProgress + " load after? " + loadAfterClose.ToString());	
					currentProgress = expectedProgress;
					if (loadAfterClose) {
						Load();
					}
				} else {
					Debug.Log("Open Snapshots Failed: " + result.Error.FullMessage);
					errorOnLastOperation = true;
				}
			});
		}

		/// <summary>
		/// Reads the snapshot back and accepts it only when its progress equals expectedProgress
		/// and its bytes match exactly; only then is expectedProgress adopted as the local counter.
		/// </summary>
		private void VerifyCloudIsSaved(long expectedProgress, byte[] dataToSave) {
			Debug.Log("VerifyCloudIsSaved....  expectedProgress " + expectedProgress);
			UM_GameService.SavedGamesClient.LoadGameWithMeta(currentMetaData, delegate(UM_SavedGameDataLoadResult verifyResult) {									
				if (verifyResult.IsSucceeded) {					
					long cloudProgress = verifyResult.Meta.ProgressValue;
					Debug.Log("Verify fresh save....  cloudProgress " + cloudProgress);
					if (cloudProgress == expectedProgress) {
						var loadedData = verifyResult.Data;
						if (equalBytes(loadedData, dataToSave)) {
							Debug.Log("Cloud definitely was saved. new Progress " + currentProgress);
							currentProgress = expectedProgress;
							errorOnLastOperation = false;
						} else {
							DSPopup.CreateSystem("Verification failed", 
								"expectedProgress " + expectedProgress + "is valid. But data is wrong", false);
							errorOnLastOperation = true;
						}
					} else {
						DSPopup.CreateSystem("Verification failed",
							"Cloud Saved Successed but Verification failed. Expected progress " + expectedProgress + " but received " + cloudProgress + " Aborting", false);
						errorOnLastOperation = true;
					}
				} else {
					Debug.Log("Verification failed: " + verifyResult.Error.FullMessage);
					errorOnLastOperation = true;
				}
			});
		}

		/// <summary>
		/// Compares lengths first, then byte by byte, and stops at the first difference.
		/// </summary>
		private bool equalBytes(byte[] data1, byte[] data2) {
			if (data1.Length != data2.Length) {
				return false;
			}
			for(int i = 0; i < data1.Length; i ++) {
				if (data1[i] != data2[i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the parsed value of the first pair whose key equals tag; an unparsable value and
		/// a missing tag both give 0, so they cannot be told apart from a stored "0".
		/// </summary>
		private int getTaggedValueFromData(string tag, byte[] data) {
			string message = System.Text.Encoding.Default.GetString(data);
			var parts = message.Split(new [] { bigSeparator }, StringSplitOptions.None);
			
			if (parts.Length > 0) {
				foreach(var curPart in parts) {
					var keyValue = curPart.Split(new [] { smallSeparator }, StringSplitOptions.None);
					if (keyValue.Length > 1) {
						for( int i = 0; i < keyValue.Length - 1; i += 2)
						{
							string key = keyValue[i];
							string value = keyValue[i+1];
							
							if (key == tag) {
								int taggedValue = 1;
								int.TryParse(value, out taggedValue);
								return taggedValue;
							}							
						}						
					}
	            }
			}
			return 0;
		}

		private int getLevelFromData(byte[] data) {
			return getTaggedValueFromData(currentRaidIdTag, data);
		}

		/// <summary>
		/// separate("5") gives " : 5 | ", so each call closes one key-value pair.
		/// </summary>
		private string separate(string value) {
			return smallSeparator + value + bigSeparator;
		}
		/// <summary>
		/// Writes one loaded pair with the setter matching the key's list, so a number that fails
		/// to parse is stored as 0; the key is returned unchanged.
		/// </summary>
		private string insert(string key, string value)
		{
			int intValue = 0;
			float floatValue = 0;
			
			if(intKeys.Contains(key))
			{
				int.TryParse(value, out intValue);
				PlayerPrefs.SetInt(key, intValue);
			}
			else if(floatKeys.Contains(key))
			{
				float.TryParse(value, out floatValue);
				PlayerPrefs.SetFloat(key, floatValue);
			}
			else
			{
				PlayerPrefs.SetString(key, value);
			}	
			return key;
		}
		
		
		
		/// <summary>
		/// Deletes every snapshot the client returns, not only cloudName, and logs each deletion's
		/// result separately.
		/// </summary>
		public void DeleteSnapshot()
		{
			UM_iSavedGamesClient client = UM_GameService.SavedGamesClient;
			client.FetchSavedGames (delegate(UM_SavedGamesMetadataResult result) {
				
				if(result.IsSucceeded) {
					
					if(result.Snapshots.Count == 0) {
						
						Debug.LogWarning("There are no spanpshot's. Can't test delete action");
						return;
					}
					
					foreach(UM_iSavedGameMetadata meta in result.Snapshots) {
						
						client.Delete(meta, delegate (SA_Result deleteResult) {
							
							if(deleteResult.IsSucceeded) {
								
								Debug.Log("Game Deleted");
							} else {
								Debug.Log("Failed to delete: " + deleteResult.Error.FullMessage);
							}
							
						});
					}
				}
			});
		}
		
		
		/// <summary>
		/// Clears both busy flags; passing true leaves errorOnLastOperation set for callers to see.
		/// </summary>
		public void Reset(bool error = false){
			loadingRightNow = savingRightNow = false;
			errorOnLastOperation = error;
		}
		
		/// <summary>
		/// Removes every tracked key locally, including mercenary keys only if Init added them; the
		/// key lists are created in Init, so it must have run first.
		/// </summary>
		public void DeleteAll() {
			foreach (var floatKey in floatKeys) {
				PlayerPrefs.DeleteKey(floatKey);
			}

			foreach (var strKey in stringKeys) {
				PlayerPrefs.DeleteKey(strKey);
			}

			foreach (var intKey in intKeys) {
				PlayerPrefs.DeleteKey(intKey);
			}
		}
	}
}
