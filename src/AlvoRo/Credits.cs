using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The player's credits, saved B64X-encrypted in the "Credits.data" pref (CloudSaver.credits).
	/// Every change is saved at once and raised as OnChanged(newValue, delta); a gain also counts
	/// toward a GatherCredits quest.
	/// </summary>
	public class Credits : Singleton<Credits>
	{
		public event Action<int, int> OnChanged = (newValue, delta) => { };

		private const string PATH_CREDITS = "Credits.data";
		private const string EncriptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		private int value;

		public int Value
		{
			get { return value; }
			set
			{
				int delta = value - this.value;
				this.value = value;
				Save();
				OnChanged(this.value, delta);

				// Quests exist only once loaded; gains before that count for nothing.
				if (delta > 0 && Singleton<Quests>.Instance.ActualQuests != null)
				{
					Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.GatherCredits, delta);
				}
			}
		}

		/// <summary>
		/// Reads the saved value again (at boot, and after a cloud load wrote the pref); the bars,
		/// subscribed once, hear of it through OnChanged.
		/// </summary>
		public void Init()
		{
			int oldValue = value;
			value = Load();
			Debug.Log("Credits Init " + value);
			OnChanged(value, value - oldValue);
		}

		/// <summary>
		/// Takes amount for reason, refusing (false) when the player has less. With logOnly the
		/// credits were already taken by the caller, and the spend is only booked for analytics.
		/// </summary>
		public bool SpendCredits(int amount, string reason, bool logOnly = false)
		{
			if (amount <= 0)
			{
				return true;
			}
			if (!logOnly)
			{
				if (value < amount)
				{
					Debug.Log("Credits: not enough for " + reason + ": " + value + " < " + amount);
					return false;
				}
				Value -= amount;
			}
			Debug.Log("Credits spent " + amount + " on " + reason + (logOnly ? " (booked)" : ""));
			Singleton<Analytics.AnalyticsWrapper>.Instance.LogEvent("Credits_Spend", new Dictionary<string, object>
			{
				{ "reason", reason },
				{ "amount", amount },
				{ "level", Singleton<PlayerProgressManager>.Instance.CurrentRaidId }
			});
			return true;
		}

		private void Save()
		{
			PlayerPrefs.SetString(PATH_CREDITS, B64X.Encrypt(value.ToString(), EncriptionPassword));
		}

		private int Load()
		{
			string data = PlayerPrefs.GetString(PATH_CREDITS, string.Empty);
			if (string.IsNullOrEmpty(data))
			{
				return 0;
			}
			try
			{
				return Convert.ToInt32(B64X.Decrypt(data, EncriptionPassword));
			}
			catch (FormatException)
			{
				Debug.LogWarning("Credits: unreadable save, starting from 0");
				return 0;
			}
		}
	}
}
