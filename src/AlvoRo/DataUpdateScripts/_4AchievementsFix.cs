/*
 * Data update version 4, which recomputes achievement progress from saved stats. Run parses the
 * PlayerPrefs string of space-separated id_progress pairs into achievSavedProgress. FixAchievs
 * then raises the entries that lag behind what the stats imply, and Run writes the map back in the
 * same id_progress form. Nothing happens when the key is missing or empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace AlvoRo.DataUpdateScripts
{
	public class _4AchievementsFix: IDataUpdateScript
	{
		public int DataVersion {get{ return 4;}}
		
		public int Priority {get{return 1;}}

		/// <summary>
		/// Filled by Run, then read and updated by FixAchievs; its keys are the integer values of
		/// AchievManager.Achiev.
		/// </summary>
		private Dictionary<int, float> achievSavedProgress = new Dictionary<int, float>();

		public void Run()
		{
			//load progress using old format: old = id_progress 
			string loadedData = PlayerPrefs.GetString("AchievManager.data1", string.Empty);
			if (!string.IsNullOrEmpty(loadedData)) {
				string[] achievementsSplitted = loadedData.Split(' ');
				foreach (string str in achievementsSplitted) {
					// Each token must hold an id and a progress joined by '_', and each id may
					// appear only once, or parsing throws; numbers use the current culture here
					// and when written back.
					string[] strData = str.Split('_');
					achievSavedProgress.Add(Convert.ToInt32(strData[0]), Convert.ToSingle(strData[1]));
				}

				FixAchievs();

				//save data in new format: new = all progress in one line; not just id_progress
				const string separator = @" ";
				string progressAll = string.Empty;
				foreach (KeyValuePair<int, float> pair in achievSavedProgress) {
					// Only the first pair gets no leading space, so {0:100, 1:40} becomes 0_100
					// 1_40.
					progressAll += (string.IsNullOrEmpty(progressAll) ? string.Empty : separator) + pair.Key + "_" + pair.Value;
				}
				PlayerPrefs.SetString("AchievManager.data1", progressAll);
			}
		}

		private void FixAchievs() {
			int totalMonstersKilled = Singleton<StatManager>.Instance.TotalKills;
			int totalQuests = Singleton<StatManager>.Instance.TotalQuests;
			int credits = Singleton<Credits>.Instance.Value;
			// One less than CurrentRaidId, so BaptismWithFire needs a CurrentRaidId of at least 2.
			int levelCurrent = Singleton<PlayerProgressManager>.Instance.CurrentRaidId - 1;

			int totalWeaponCards = 0;
			foreach (KeyValuePair<Weapon.WpType, int> item in Singleton<GlobalInventory>.Instance.GetWeapons()) {
				totalWeaponCards += item.Value;
			}

			// Sums the perk levels of every mercenary returned by GetAll.
			int totalMercenariesExp = 0;
			foreach (Mercenarie mercenarie in Singleton<Mercenaries>.Instance.GetAll()) {
				foreach (KeyValuePair<Perks.PerkType, int> perkLevels in mercenarie.PerkLevels) {
					totalMercenariesExp += perkLevels.Value;
				}
			}

			foreach (AchievManager.Achiev index in System.Enum.GetValues(typeof(AchievManager.Achiev))) {
				// Every enum value must have a saved entry, or this lookup throws; entries already
				// at 100 or more stay as they are.
				float progress = achievSavedProgress[(int)index];
				if (progress >= 100f)
					continue;

				float newProgress = 0f;
				// Kill counts scale to percent: 30 kills give RealFighter 120 and Butcher 3. Enum
				// values with no case keep 0 and so never change.
				switch (index) {
				case AchievManager.Achiev.FirstBlood:
					newProgress = totalMonstersKilled > 0 ? 100 : 0;
					break;
				case AchievManager.Achiev.RealFighter:
					newProgress = totalMonstersKilled * 4;
					break;
				case AchievManager.Achiev.Butcher:
					newProgress = totalMonstersKilled * 0.1f;
					break;
				case AchievManager.Achiev.MasterOfKills:
					newProgress = totalMonstersKilled * 0.04f;
					break;
				case AchievManager.Achiev.DemonCrusher:
					newProgress = totalMonstersKilled * 0.02f;
					break;
				case AchievManager.Achiev.Undefeated:
					newProgress = totalMonstersKilled * 0.01f;
					break;
				case AchievManager.Achiev.HumanityChampion:
					newProgress = totalMonstersKilled * 0.005f;
					break;
				case AchievManager.Achiev.FirstQuest:
					newProgress = totalQuests > 0 ? 100 : 0;
					break;
				case AchievManager.Achiev.PathToSuccess:
					newProgress = totalQuests * 1;
					break;
				case AchievManager.Achiev.ToTheRest:
					newProgress = credits * 0.02f;
					break;
				case AchievManager.Achiev.SeriousMan:
					newProgress = credits * 0.002f;
					break;
				case AchievManager.Achiev.BaptismWithFire:
					newProgress = levelCurrent > 0 ? 100 : 0;
					break;
				case AchievManager.Achiev.ForceMove:
					newProgress = levelCurrent * 2;
					break;
				case AchievManager.Achiev.Weaponary:
					newProgress = totalWeaponCards * 10;
					break;
				case AchievManager.Achiev.UpgradeMerc:
					newProgress = totalMercenariesExp > 0 ? 100 : 0;
					break;
				case AchievManager.Achiev.ReadyToFight:
					newProgress = totalMercenariesExp * 5;
					break;
				case AchievManager.Achiev.GodOfWar:
					newProgress = Singleton<Mercenaries>.Instance.IsExistLockedMercenarie() ? 0 : 100;
					break;
				}

				// Capped at 100 and stored only when higher, so progress never goes down; in the
				// example, RealFighter becomes 100.
				newProgress = Mathf.Min(newProgress, 100f);
				if (newProgress > progress) {
					achievSavedProgress[(int)index] = newProgress;
				}
			}
		}
	}
}
