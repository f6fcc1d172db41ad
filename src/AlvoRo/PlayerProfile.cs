using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// Per-install player flags and counters, kept in PlayerPrefs under the keys the cloud save
	/// copies (CloudSaver's constants). Bools are stored as 0/1 ints. The last few fields live
	/// only for this session.
	/// </summary>
	public static class PlayerProfile
	{
		public static bool readyToShowRateWindow;

		/// <summary>
		/// Set by Loader.checkVersions on the first launch after each update; session only.
		/// </summary>
		public static bool firstLaunchAfterUpdate10140;
		public static bool firstLaunchAfterUpdate10229;
		public static bool firstLaunchAfterUpdate10250;

		public static bool AdsLocked
		{
			get { return PlayerPrefs.GetInt(CloudSaver.adsLocked, 0) == 1; }
			set { PlayerPrefs.SetInt(CloudSaver.adsLocked, value ? 1 : 0); }
		}

		public static bool GameWasRated
		{
			get { return PlayerPrefs.GetInt(CloudSaver.gameWasRated, 0) == 1; }
			set { PlayerPrefs.SetInt(CloudSaver.gameWasRated, value ? 1 : 0); }
		}

		public static bool EndlessEnergy
		{
			get { return PlayerPrefs.GetInt(CloudSaver.endlessEnergy, 0) == 1; }
			set { PlayerPrefs.SetInt(CloudSaver.endlessEnergy, value ? 1 : 0); }
		}

		public static int LaunchCount
		{
			get { return PlayerPrefs.GetInt(CloudSaver.launchCount, 0); }
			set { PlayerPrefs.SetInt(CloudSaver.launchCount, value); }
		}

		/// <summary>
		/// Bought gold boxes not yet opened; while above zero, gold box cards come from the
		/// premium pool.
		/// </summary>
		public static int PremuimGoldBoxes
		{
			get { return PlayerPrefs.GetInt(CloudSaver.premuimGoldBoxes, 0); }
			set { PlayerPrefs.SetInt(CloudSaver.premuimGoldBoxes, value); }
		}

		/// <summary>
		/// The game-services player the local progress belongs to; empty until one is claimed.
		/// </summary>
		public static string accountId
		{
			get { return PlayerPrefs.GetString(CloudSaver.accountId, string.Empty); }
		}

		public static string accountName
		{
			get { return PlayerPrefs.GetString(CloudSaver.accountName, string.Empty); }
		}

		/// <summary>
		/// Gives the local progress to the signed-in player.
		/// </summary>
		public static void SetCurrentPlayer()
		{
			Debug.Log("PlayerProfile: progress now belongs to " + Integration.CurrentDisplayName + " (" + Integration.CurrentId + ")");
			PlayerPrefs.SetString(CloudSaver.accountId, Integration.CurrentId);
			PlayerPrefs.SetString(CloudSaver.accountName, Integration.CurrentDisplayName);
			PlayerPrefs.Save();
		}
	}
}
