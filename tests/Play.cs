// Drives the game as the host joins it: a fresh save folder, prefs set before the start, typed commands.
using System;
using System.IO;
using System.Linq;
using AlvoRo.Host;
using UnityEngine;

namespace AlvoRo.Tests
{
	static class Play
	{
		/// <summary>Starts the game on an empty save folder holding only the given prefs.</summary>
		public static string Start(bool offline = false, params (string key, object value)[] prefs)
		{
			var dir = Path.Combine(Path.GetTempPath(), "alvoro-test-" + Guid.NewGuid().ToString("N"));
			EngineHost.SaveDir = dir;
			EngineHost.Reset();
			// A new process holds no mercenary levels yet (Mercenaries keeps them across its Init).
			Mercenaries.Instance.Init(true);
			foreach (var (key, value) in prefs)
			{
				if (value is int i) PlayerPrefs.SetInt(key, i);
				else if (value is float f) PlayerPrefs.SetFloat(key, f);
				else PlayerPrefs.SetString(key, (string)value);
			}
			PlayerPrefs.Save();
			// Nor a language chosen before (LocalizationManager keeps it when the device language is English).
			typeof(LocalizationManager).GetField("currentLang", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(Singleton<LocalizationManager>.Instance, LocalizationManager.Lang.English);
			// Nor the mercenary of the last raid (the main menu offers a pack for it).
			AlvoRo.MainMenu.lastMercenarie = null;
			Game.Start(dir, offline);
			return dir;
		}

		public static string Run(string command) => Game.Run(command);

		/// <summary>Waits (in game time) until the condition holds; fails after the limit.</summary>
		public static void Until(Func<bool> condition, float seconds = 60f)
		{
			for (float t = 0; t < seconds && !condition(); t += 0.5f) Game.Wait(0.5f);
			if (!condition()) throw new TimeoutException("not reached within " + seconds + " s of game time:\n" + Game.Look());
		}

		public static bool Shows(string name) => Game.ClickableNames().Contains(name);

		/// <summary>From the start with consent given: through the loader and its intro (skipped with a tap).</summary>
		public static void Boot()
		{
			Until(() => Shows("introTransform"));
			Run("click introTransform");
			Until(() => MenuManager.Instance != null && MenuManager.Instance.IsAnyMenuOpened());
		}

		/// <summary>A returning player (past the first raid) on the main menu.</summary>
		public static string MainMenu(int raidId = 2, bool offline = false, params (string key, object value)[] prefs)
		{
			var dir = Start(offline, new[] { ("GDPR", (object)1), ("PlayerProgressManager.CurrentRaidId", raidId) }.Concat(prefs).ToArray());
			Boot();
			Until(() => MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Game.Wait(3f);
			return dir;
		}
	}
}
