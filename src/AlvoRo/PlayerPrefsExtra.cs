/*
 * Adds bool and DateTime storage on top of PlayerPrefs. Bools are saved as 1 or 0, and only 1
 * reads as true. Dates are saved with ToString and parsed with Convert.ToDateTime, both under the
 * current culture, and a missing or empty key returns the default.
 */
using UnityEngine;
using System;

namespace AlvoRo
{
	public class PlayerPrefsExtra
	{
		public static bool GetBool(string key, bool defaultValue = false)
		{
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
		}
		
		public static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}
		
		public static void SetDateTime(string key, DateTime time)
		{
			PlayerPrefs.SetString(key, time.ToString());
		}
		
		public static DateTime GetDateTime(string key, DateTime defaultValue = new DateTime())
		{
			var time = PlayerPrefs.GetString(key, string.Empty);
			if (!string.IsNullOrEmpty(time)) {
				return Convert.ToDateTime(time);
			} else
				return defaultValue;
		}
	}
}
