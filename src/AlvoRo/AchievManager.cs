using System;
using System.Collections.Generic;
using SA.CrossPlatform.GameServices;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// Achievement progress, 0 to 100 each, kept in the "AchievManager.data1" pref as
	/// space-separated id_progress pairs ("0_100 1_12.5"), id being the Achiev value; every value is
	/// always written, as _4AchievementsFix expects. Each change reads the pref first, so a cloud
	/// load or a data update script that rewrote it is never overwritten with stale values.
	/// Progress never goes down and stops at 100. The rates are those of _4AchievementsFix.
	/// Finished achievements are reported to the game services only while readyToSync is set (at
	/// the hub, not in a raid) and only after progress has changed.
	/// </summary>
	public class AchievManager : Singleton<AchievManager>
	{
		/// <summary>
		/// Saved by value: new achievements go at the end.
		/// </summary>
		public enum Achiev
		{
			FirstBlood,
			RealFighter,
			Butcher,
			MasterOfKills,
			DemonCrusher,
			Undefeated,
			HumanityChampion,
			FirstQuest,
			PathToSuccess,
			ToTheRest,
			SeriousMan,
			BaptismWithFire,
			ForceMove,
			Weaponary,
			UpgradeMerc,
			ReadyToFight,
			GodOfWar,
			DawnOfTheDead,
			AtAnyCost
		}

		public static bool readyToSync = false;

		private const string PATH_ACHIEV = "AchievManager.data1";
		private const float Complete = 100f;

		private Dictionary<Achiev, float> progress = new Dictionary<Achiev, float>();
		// Unlocked at the services in this session, so each is reported once.
		private HashSet<Achiev> reported = new HashSet<Achiev>();
		private bool changedSinceSync;

		/// <summary>
		/// Runs after sign-in: everything finished so far is reported once more at the next sync.
		/// </summary>
		public void Init()
		{
			Load();
			reported.Clear();
			changedSinceSync = true;
			Debug.Log("AchievManager Init: " + PlayerPrefs.GetString(PATH_ACHIEV, string.Empty));
			checkSyncIsNeeded();
		}

		/// <summary>
		/// Wipes the local progress (a new player takes over the device); with keepCompleted the
		/// finished ones, already unlocked at the services, stay finished.
		/// </summary>
		public void Clear(bool keepCompleted)
		{
			Load();
			foreach (Achiev achiev in AllAchievs())
			{
				if (!(keepCompleted && progress[achiev] >= Complete))
				{
					progress[achiev] = 0f;
				}
			}
			Save();
			reported.Clear();
			changedSinceSync = false;
			Debug.Log("AchievManager Clear, keepCompleted " + keepCompleted);
		}

		public float currentProgressForAch(Achiev achiev)
		{
			Load();
			return progress[achiev];
		}

		#region Register

		public void RegisterMonsterKill(Monster.MnFamily family, bool isChaingun)
		{
			Load();
			Set(Achiev.FirstBlood, Complete);
			Add(Achiev.RealFighter, 4f);
			Add(Achiev.Butcher, 0.1f);
			Add(Achiev.MasterOfKills, 0.04f);
			Add(Achiev.DemonCrusher, 0.02f);
			Add(Achiev.Undefeated, 0.01f);
			Add(Achiev.HumanityChampion, 0.005f);
			// 100 zombies fill it.
			if (family == Monster.MnFamily.Zombies)
			{
				Add(Achiev.DawnOfTheDead, 1f);
			}
			// No achievement of this build counts chaingun kills apart from the others.
			Save();
		}

		public void RegisterCorpseSearch()
		{
			Load();
			// 100 searched corpses fill it.
			Add(Achiev.AtAnyCost, 1f);
			Save();
		}

		public void RegisterQuestComplete()
		{
			Load();
			Set(Achiev.FirstQuest, Complete);
			Add(Achiev.PathToSuccess, 1f);
			Save();
		}

		public void RegisterRaidComplete()
		{
			Load();
			Set(Achiev.BaptismWithFire, Complete);
			Add(Achiev.ForceMove, 2f);
			Save();
		}

		public void RegisterNewWeapon()
		{
			Load();
			Add(Achiev.Weaponary, 10f);
			Save();
		}

		public void RegisterMercUpgrade()
		{
			Load();
			Set(Achiev.UpgradeMerc, Complete);
			Add(Achiev.ReadyToFight, 5f);
			Save();
		}

		public void RegisterAllMercsOpened()
		{
			Load();
			Set(Achiev.GodOfWar, Complete);
			Save();
		}

		// The three feats below have no achievement of their own in this build; they are only
		// logged.
		public void RegisterOnePercentKill()
		{
			Debug.Log("AchievManager: kill at one percent health");
		}

		public void RegisterShrapnelFighter()
		{
			Debug.Log("AchievManager: three or more kills with one shotgun shot");
		}

		public void RegisterBoxDestroy()
		{
			Debug.Log("AchievManager: box destroyed");
		}

		#endregion

		/// <summary>
		/// Raises what only the current balances tell (credits held, every mercenary opened), then
		/// syncs if allowed. Runs 2 s after the hub shows.
		/// </summary>
		public void CheckAchievements()
		{
			Load();
			int credits = Singleton<Credits>.Instance.Value;
			Raise(Achiev.ToTheRest, credits * 0.02f);
			Raise(Achiev.SeriousMan, credits * 0.002f);
			if (!Singleton<Mercenaries>.Instance.IsExistLockedMercenarie())
			{
				Raise(Achiev.GodOfWar, Complete);
			}
			Save();
			checkSyncIsNeeded();
		}

		public void checkSyncIsNeeded()
		{
			if (readyToSync && changedSinceSync)
			{
				SyncAchievs();
			}
		}

		/// <summary>
		/// Unlocks at the game services every finished achievement not yet reported this session.
		/// Does nothing in a raid or while signed out; the change stays pending until then.
		/// </summary>
		public void SyncAchievs()
		{
			if (!readyToSync)
			{
				Debug.Log("AchievManager: sync postponed, not at the hub");
				return;
			}
			if (!Integration.IsConnected)
			{
				Debug.Log("AchievManager: sync postponed, not signed in");
				return;
			}
			Load();
			foreach (Achiev achiev in AllAchievs())
			{
				if (progress[achiev] >= Complete && !reported.Contains(achiev))
				{
					reported.Add(achiev);
					Debug.Log("AchievManager: unlock " + achiev);
					UM_GameService.AchievementsClient.Unlock(achiev.ToString(), result =>
					{
						if (!result.IsSucceeded)
						{
							Debug.Log("AchievManager: unlock " + achiev + " failed " + result.Error.FullMessage);
							reported.Remove(achiev);
							changedSinceSync = true;
						}
					});
				}
			}
			changedSinceSync = false;
		}

		private void Add(Achiev achiev, float value)
		{
			Set(achiev, progress[achiev] + value);
		}

		private void Raise(Achiev achiev, float value)
		{
			if (value > progress[achiev])
			{
				Set(achiev, value);
			}
		}

		private void Set(Achiev achiev, float value)
		{
			value = Mathf.Min(value, Complete);
			if (value != progress[achiev])
			{
				progress[achiev] = value;
				changedSinceSync = true;
			}
		}

		private static IEnumerable<Achiev> AllAchievs()
		{
			return (Achiev[])Enum.GetValues(typeof(Achiev));
		}

		/// <summary>
		/// Unknown ids in the pref are dropped; missing ones start at 0.
		/// </summary>
		private void Load()
		{
			progress = new Dictionary<Achiev, float>();
			foreach (Achiev achiev in AllAchievs())
			{
				progress[achiev] = 0f;
			}

			string data = PlayerPrefs.GetString(PATH_ACHIEV, string.Empty);
			if (string.IsNullOrEmpty(data))
			{
				return;
			}
			foreach (string pair in data.Split(' '))
			{
				string[] idValue = pair.Split('_');
				if (idValue.Length != 2)
				{
					continue;
				}
				Achiev achiev = (Achiev)Convert.ToInt32(idValue[0]);
				if (progress.ContainsKey(achiev))
				{
					progress[achiev] = Convert.ToSingle(idValue[1]);
				}
			}
		}

		private void Save()
		{
			string data = string.Empty;
			foreach (Achiev achiev in AllAchievs())
			{
				data += (string.IsNullOrEmpty(data) ? string.Empty : " ") + (int)achiev + "_" + progress[achiev];
			}
			PlayerPrefs.SetString(PATH_ACHIEV, data);
		}
	}
}
