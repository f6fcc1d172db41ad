using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The player's DNA, saved B64X-encrypted in the "DNA.data" pref (CloudSaver.dna). Every change
	/// is saved at once and raised as OnChanged(newValue, delta); setValue can hold the event back
	/// until a flying DNA icon reaches the bar.
	/// </summary>
	public class DNAs : Singleton<DNAs>
	{
		public event Action<int, int> OnChanged = (newValue, delta) => { };

		private const string PATH_DNA = "DNA.data";
		private const string EncriptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		private int value;

		public int Value
		{
			get { return value; }
			set { setValue(value); }
		}

		/// <summary>
		/// Stores and saves the new value at once; the bars hear of it after delay seconds.
		/// </summary>
		public void setValue(int newValue, float delay = 0f)
		{
			int delta = newValue - value;
			value = newValue;
			Save();

			if (delay > 0f)
			{
				DOVirtual.DelayedCall(delay, () => OnChanged(newValue, delta));
			}
			else
			{
				OnChanged(newValue, delta);
			}
		}

		/// <summary>
		/// Reads the saved value again (at boot, and after a cloud load wrote the pref).
		/// </summary>
		public void Init()
		{
			int oldValue = value;
			value = Load();
			Debug.Log("DNAs Init " + value);
			OnChanged(value, value - oldValue);
		}

		/// <summary>
		/// Takes amount for reason; refused (false) when the player has less.
		/// </summary>
		public bool SpendDna(int amount, string reason)
		{
			if (amount <= 0)
			{
				return true;
			}
			if (value < amount)
			{
				Debug.Log("DNAs: not enough for " + reason + ": " + value + " < " + amount);
				return false;
			}
			Value -= amount;

			if (SharedPanel.Instance != null)
			{
				SharedPanel.Instance.SpendDnaEffect();
			}
			Debug.Log("DNA spent " + amount + " on " + reason);
			Singleton<Analytics.AnalyticsWrapper>.Instance.LogEvent("Dna_Spend", new Dictionary<string, object>
			{
				{ "reason", reason },
				{ "amount", amount },
				{ "level", Singleton<PlayerProgressManager>.Instance.CurrentRaidId }
			});
			return true;
		}

		private void Save()
		{
			PlayerPrefs.SetString(PATH_DNA, B64X.Encrypt(value.ToString(), EncriptionPassword));
		}

		private int Load()
		{
			string data = PlayerPrefs.GetString(PATH_DNA, string.Empty);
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
				Debug.LogWarning("DNAs: unreadable save, starting from 0");
				return 0;
			}
		}
	}
}
