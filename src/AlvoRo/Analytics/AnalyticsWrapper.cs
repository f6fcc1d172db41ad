/*
 * Sends game events and purchases to Amplitude, Facebook and AppsFlyer. LogEvent and LogPurchase
 * both first call EnsureUserProperties, which copies the current credits, progress, mercenaries,
 * weapons, ammo and cloud save state into Amplitude user properties. Two static counters live in
 * PlayerPrefs so they survive restarts, and cohort_day is fixed once per run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace AlvoRo.Analytics
{
	
	public class AnalyticsWrapper : Singleton<AnalyticsWrapper>
	{

		/// <summary>
		/// Filled with the current local date on first use and sent with setOnceUserProperty, so
		/// Amplitude keeps the value from the first run that set it.
		/// </summary>
		public static string cohort_day = null;
		//Для оторажения при первом уровне
		public static int last_level_attempts {
			get {
				return PlayerPrefs.GetInt("LastLevelAttempts", 0);
			}
			set {
				PlayerPrefs.SetInt("LastLevelAttempts", value);
			}
		}
		/// <summary>
		/// Read into the count_purchases user property; nothing in this class changes it.
		/// </summary>
		public static int count_purchases {
			get {
				return PlayerPrefs.GetInt("PurchasesThisInstall", 0);
			}
			set {
				PlayerPrefs.SetInt("PurchasesThisInstall", value);
			}
		}

		public void EnsureUserProperties()
		{
			if (cohort_day == null) {
				cohort_day = System.DateTime.Now.ToString("yyyyMMdd");
			}
			Amplitude.Instance.setOnceUserProperty("cohort_day", cohort_day);
			Amplitude.Instance.setUserProperty("count_purchases", count_purchases);
			Amplitude.Instance.setUserProperty("credits_balance", Singleton<Credits>.Instance.Value);
			Amplitude.Instance.setUserProperty("dna_balance", Singleton<DNAs>.Instance.Value);
			Amplitude.Instance.setUserProperty("level", Singleton<PlayerProgressManager>.Instance.CurrentRaidId);
			Amplitude.Instance.setUserProperty("spaceship_level", Singleton<Spaceship>.Instance.CurrentLevel);

			foreach (Mercenarie merc in Singleton<Mercenaries>.Instance.GetAllUnlocked())
			{
					Amplitude.Instance.setUserProperty(merc.Type + "_level", merc.Level);

					Amplitude.Instance.setUserProperty(merc.Type + "_exp", merc.ExpCurrent);

				// A negative time left is reported as 0.
				int timer = Math.Max(0, Singleton<Timers>.Instance.secondsTillRespawn(merc.Type));
				Amplitude.Instance.setUserProperty(merc.Type + "_timer", timer);
			}
				
			var weaponCards = Singleton<GlobalInventory>.Instance.GetWeapons();
			foreach (KeyValuePair<Weapon.WpType, int> item in weaponCards){
				var weaponType = item.Key;
				// The level comes from GlobalInventory for each weapon type, while the card count
				// is the dictionary value itself.
				var level = Singleton<GlobalInventory>.Instance.getCurrentLevelForWeaponType(weaponType);
					Amplitude.Instance.setUserProperty(weaponType + "_level", level);

				//number of cards of eaach type in balance
					Amplitude.Instance.setUserProperty(weaponType + "_cards", item.Value);
			}

			foreach (var item in Enum.GetValues(typeof(IngameItem.AmmoType)))
			{
				// A value equal to exactly one of None or Melee is skipped. All other ammo
				// types are reported.
				if (!((IngameItem.AmmoType)item == IngameItem.AmmoType.None ^ (IngameItem.AmmoType)item == IngameItem.AmmoType.Melee))
				{
					Amplitude.Instance.setUserProperty("round_" + item,
						Singleton<GlobalInventory>.Instance.GetAmmo((IngameItem.AmmoType)item));
				}
			}

			// The cloud save date is reported as yyyyMMdd, so the time of day is dropped.
			long saveProgress = Singleton<CloudSaver>.Instance.currentProgress;
			DateTime saveTimeStamp = Singleton<CloudSaver>.Instance.currentTimeStamp;

			Amplitude.Instance.setUserProperty("currentCloudTimestamp", saveTimeStamp.ToString("yyyyMMdd"));
			Amplitude.Instance.setUserProperty("currentCloudProgress",		 saveProgress);

			// CUR CLOUD SAVE DATE, CUR CLOUD SAVE PROGRESS
		}

		/// <summary>
		/// Options are changed in place: a timestamp key is added, so a dictionary that already has
		/// one makes Add throw, and every value must be non-null for the ToString copy. The string
		/// copy used for the popup is only filled when amplitude is true.
		/// </summary>
		public void LogEvent(string eventName, Dictionary<string, object> options = null, bool amplitude = true, bool fb = true)
		{
			//ПРоверяем свойства
			EnsureUserProperties();

			if (options != null) {
				options.Add("timestamp", System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
			}
			Dictionary<string, string> entries = new Dictionary<string, string>();
			if (amplitude)
			{
				if (options == null)
					Amplitude.Instance.logEvent(eventName);
				else
				{
					Amplitude.Instance.logEvent(eventName, options);
					foreach (KeyValuePair<string, object> pair in options)
					{
						entries.Add(pair.Key, pair.Value.ToString());
					}
				}
			}
			if (fb)
			{
				// Without an initialized Facebook SDK the method returns here, after any Amplitude
				// logging has been done.
				if (!Facebook.Unity.FB.IsInitialized)
					return;
				Facebook.Unity.FB.LogAppEvent(eventName, parameters: options);
                string metrics = "";
                foreach (string key in entries.Keys)
                {
                    // Builds one key:value line per parameter, for example level:3 and then
                    // difficulty:1, for the popup text.
                    metrics += key + ":" + entries[key] + "\n";
                }
                DSPopup.CreateSystem("FB LOG EVENT - " + eventName, metrics, false);
			}
		}

		public void LogPurchase(string productId, int quantity, double relativeUSD, double price, string currency, string signature)
		{

            DSPopup.CreateSystem("Log purchase " + productId, price.ToString() + " " + currency+ "\nrelativeUSD =" + relativeUSD + "\nreal price = " +currency, false);
            //ПРоверяем свойства
            EnsureUserProperties();
			// Amplitude revenue is logged only on iPhone and Android, always with quantity 1; the
			// Android call also passes shop_from.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				Amplitude.Instance.logRevenue(productId, 1, relativeUSD, signature);
			else if (Application.platform == RuntimePlatform.Android)
				Amplitude.Instance.logRevenue(productId, 1, relativeUSD, "receipt", signature, "inapp", new Dictionary<string, object>{{"shop_from", ShopMenu.shoppingFrom}});

			//фб эвент 
			float priceFloat = Convert.ToSingle(price);

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["shop_from"] = ShopMenu.shoppingFrom; 
			parameters["SKU"] = productId; 	//product id 

			Facebook.Unity.FB.LogPurchase(priceFloat, currency, parameters);


			// AppsFlyer gets the price as a float and the real quantity under its af_ keys.
			Dictionary<string, string> log_items = new Dictionary<string, string>();
			log_items.Add("af_revenue", priceFloat.ToString());
			log_items.Add("af_currency", currency);
			log_items.Add("af_content_id", productId);
			log_items.Add("af_quantity", quantity.ToString());
			log_items.Add("af_receipt_id", signature);
			// Detailed logging:
			AppsFlyer.trackRichEvent ("af_purchase", log_items);

		}

	}

}
