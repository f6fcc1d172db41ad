/*
 * Loads a tab-separated localization table from Resources into one string dictionary per language,
 * picks the active language and answers key lookups against it. Init must run first. It guesses a
 * language from the device setting, builds the table, then restores any saved choice through
 * ChangeLang. ChangeLang sets the active dictionary, raises OnLangChanged and stores the choice in
 * PlayerPrefs. Get reads only that active dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
	public class LocalizationManager : Singleton<LocalizationManager>
	{
		public enum Lang : byte
		{
			English,
			Russian,
			German,
			French,
			Italian,
			Spanish,
			Portuguese,
            Japanese,
            Korean
		}
		
		private Dictionary<Lang, Dictionary<string, string>> db;
		private Lang currentLang;
		/// <summary>
		/// Holds db[currentLang], which Get reads directly, so it stays null until the final
		/// ChangeLang call inside Init.
		/// </summary>
		private Dictionary<string, string> currentDict;
	
		public Lang CurrentLang {
			get { return currentLang; }
		}

		public event Action OnLangChanged = ()=>{};
		
		public void Init() {
			
			// currentLang starts at English (enum value 0), so any system language not matched
			// below stays English. This is only a fallback, because a choice saved earlier wins in
			// LoadCurrentLang.
			if(Application.systemLanguage == SystemLanguage.Russian) {
				currentLang = Lang.Russian;
			}
			if(Application.systemLanguage == SystemLanguage.German) {
				currentLang = Lang.German;
			}
			if(Application.systemLanguage == SystemLanguage.French) {
				currentLang = Lang.French;
			}
			if(Application.systemLanguage == SystemLanguage.Italian) {
				currentLang = Lang.Italian;
			}
			if(Application.systemLanguage == SystemLanguage.Spanish) {
				currentLang = Lang.Spanish;
			}
			if(Application.systemLanguage == SystemLanguage.Portuguese) {
				currentLang = Lang.Portuguese;
			}
			if(Application.systemLanguage == SystemLanguage.Japanese) {
				currentLang = Lang.Japanese;
			}
			if(Application.systemLanguage == SystemLanguage.Korean) {
				currentLang = Lang.Korean;
			}

			db = new Dictionary<Lang, Dictionary<string, string>>();
			LoadDB();
			LoadCurrentLang();
		}
	
		public void ChangeLang(Lang newLang) {
			currentLang = newLang;
			// The event is raised after the swap, so listeners that call Get receive text in the
			// new language.
			currentDict = db[currentLang];
			OnLangChanged();
			Save();
		}
	
		public string Get(string key) {
			string value;
			if(currentDict.TryGetValue(key, out value)) {
				return value;
			}
			Debug.LogWarning(string.Format("LocalizationManager error: key '{0}' not found.", key));
			// A missing key comes back unchanged, e.g. Get("menu.play") returns "menu.play", so
			// the key text is shown instead of null.
			return key;
		}
	
		private void Save() {
			PlayerPrefs.SetInt("LocalizationManager.currentLang", (int)currentLang);
		}
	
		private void LoadCurrentLang() {
			// The detected language is only the default, used when nothing has been saved yet.
			Lang loadedLang = (Lang)PlayerPrefs.GetInt("LocalizationManager.currentLang", (int)currentLang);
			ChangeLang(loadedLang);
		}

		private void LoadDB() {
			db.Clear();
			TextAsset txt = Resources.Load("localization") as TextAsset;
			if (txt == null) {
				Debug.LogError("LocalizationManager error: Cannot open localization file.");
				return;
			}
			string[] allLines = txt.text.Split('\n');
			db.Add(Lang.English,new Dictionary<string, string>());
			db.Add(Lang.Russian,new Dictionary<string, string>());
			db.Add(Lang.German,new Dictionary<string, string>());
			db.Add(Lang.French,new Dictionary<string, string>());
			db.Add(Lang.Italian,new Dictionary<string, string>());
			db.Add(Lang.Spanish,new Dictionary<string, string>());
			db.Add(Lang.Portuguese,new Dictionary<string, string>());
            db.Add(Lang.Japanese, new Dictionary<string, string>());
            db.Add(Lang.Korean, new Dictionary<string, string>());


            foreach(string line in allLines) {
				// Each non-empty line needs at least ten tab-separated fields: the key, then
				// English, Russian, German, French, Italian, Spanish, Portuguese, Japanese and
				// Korean in that order. A line with fewer fields throws, and a repeated key throws
				// from Dictionary.Add.
				if( !string.IsNullOrEmpty(line) && !line.Equals("") && line != null) {
                    string[] parts = line.Split('\t');
					db[Lang.English].Add(parts[0], parts[1]);
					db[Lang.Russian].Add(parts[0], parts[2]);
					db[Lang.German].Add(parts[0], parts[3]);
					db[Lang.French].Add(parts[0], parts[4]);
					db[Lang.Italian].Add(parts[0], parts[5]);
					db[Lang.Spanish].Add(parts[0], parts[6]);
					db[Lang.Portuguese].Add(parts[0], parts[7]);
                    db[Lang.Japanese].Add(parts[0], parts[8]);
                    db[Lang.Korean].Add(parts[0], parts[9]);
                }
            }
		}
	}
}
