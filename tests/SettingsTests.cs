// Settings and stats, the credits screen, the rate prompt and the update gifts, driven through the host.
using System;
using System.IO;
using System.Linq;
using AlvoRo.Host;
using SA.CrossPlatform.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AlvoRo.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test and calls Dispose after it, so the session statics
	/// reset there never carry into the next test.
	/// </summary>
	public class SettingsTests : IDisposable
	{
		/// <summary>
		/// Time of the last daily reward, read once when the class is first used, so every test
		/// here passes the same stamp; ShopTests.Rested reads the clock on each access instead.
		/// </summary>
		static readonly (string, object) NoDailyReward = ("DailyRewards.data1", DateTime.Now.ToBinary().ToString());

		/// <summary>Mercenaries.data of a save from before the update: the Trooper with health perk 1 and weapon perk 1.</summary>
		static readonly (string, object) OldPerks = ("Mercenaries.data", B64X.Encrypt("1&1&1&0&1&0&1&0", "as!@qDS3DS$df1@3"));

		[Fact]
		public void SettingsKeepVolumeLanguageNotificationsResolutionAndSignOut()
		{
			Play.MainMenu(2, false, NoDailyReward);
			Play.Run("click settingsButton");
			// The slider stops at its ends: 15 is expected to give full volume, 4 gives 0.4 stored
			// and 40% shown, and -3 is held at 0.
			Play.Run("slide musicVolumeSlider 15");
			Assert.Contains("musicVolumePercentText: 100%", Game.Look());
			Play.Run("slide musicVolumeSlider 4");
			Play.Run("slide soundVolumeSlider -3");
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("SoundManager.MusicVolume"));
			Assert.Equal(0f, PlayerPrefs.GetFloat("SoundManager.SoundVolume"));
			Assert.Contains("musicVolumePercentText: 40%", Game.Look());

			// The language button moves to Russian, so the toggle labels below are matched as that
			// language writes them.
			Play.Run("click buttonLang");
			Assert.Equal((int)LocalizationManager.Lang.Russian, PlayerPrefs.GetInt("LocalizationManager.currentLang"));
			Assert.Contains("resolutionsToggle: Вкл", Game.Look());

			Play.Run("click notificationsToggle");
			Assert.Contains("notificationsToggle: Выкл", Game.Look());
			Play.Run("pause");
			Assert.Empty(UM_NotificationCenter.Scheduled);
			Play.Run("resume");

			// The first tap halves the width from 1080 to 540 and stores 0 for full resolution;
			// the second tap gives the full width back.
			Play.Run("click resolutionsToggle");
			Assert.Equal(540, Screen.width);
			Assert.Equal(0, PlayerPrefs.GetInt("Settings.FullResolution"));
			Play.Run("click resolutionsToggle");
			Assert.Equal(1080, Screen.width);

			Assert.True(Integration.IsConnected);
			Play.Run("click buttonLogout");
			Assert.False(Integration.IsConnected);
		}

		[Fact]
		public void MusicPlayedAgainAfterAStopGoesOnAsOneLoop()
		{
			Play.MainMenu(2, false, NoDailyReward);
			var music = Placeholders.GetField<AudioSource>(SoundManager.Instance, "musicSource");
			SoundManager.Instance.StopMusic();
			Play.Run("wait 1");
			SoundManager.Instance.PlayMusic();
			// The clip playing right after the restart must be swapped within two seconds, so the
			// music goes on to the next track.
			var clip = music.clip;
			Play.Run("wait 2");
			Assert.NotSame(clip, music.clip);
		}

		[Fact]
		public void MutedMusicStaysSilentOnTheNextTrack()
		{
			Play.MainMenu(2, false, NoDailyReward);
			var music = Placeholders.GetField<AudioSource>(SoundManager.Instance, "musicSource");
			// The level is saved before muting so RestoreMusicSoundVolume can put it back at the
			// end; the wait runs the track out so the next one starts while muted.
			SoundManager.Instance.SaveMusicSoundVolume();
			SoundManager.Instance.SetMusicSoundVolumeTo0();
			// Past the end of the track that plays.
			Play.Run("wait 2");
			Assert.Equal(0f, music.volume);
			SoundManager.Instance.RestoreMusicSoundVolume();
		}

		[Fact]
		public void StatsScreenShowsEveryTotal()
		{
			// Starting at raid 4 means three raids done, as the RaidsCompleted line expects.
			Play.MainMenu(4, false, NoDailyReward);
			Play.Run("click settingsButton");
			Play.Run("click buttonStats");
			var screen = Game.Look();
			Assert.Contains("TotalProgressMenu", screen);
			Assert.Contains("Kills: " + Singleton<StatManager>.Instance.TotalKills, screen);
			Assert.Contains("RaidsCompleted: 3", screen);
			Assert.Contains("Locations: 1/10", screen);
			Assert.Contains("Mercenaries: 1/8", screen);
			Play.Run("back");
			Assert.True(MenuManager.Instance.IsOpenedMenu<SettingsMenu>());
			Assert.False(MenuManager.Instance.IsOpenedMenu<TotalProgressMenu>());
		}

		[Fact]
		public void CreditsOpenTheirLinksAndTenTapsClearTheCloudSave()
		{
			// MainMenu returns the game's data folder; the cloud copy is written under its cloud
			// subfolder, and the wait lets the save finish.
			var dir = Play.MainMenu(2, false, NoDailyReward);
			Singleton<CloudSaver>.Instance.Save();
			Play.Run("wait 2");
			var cloud = Path.Combine(dir, "cloud");
			Assert.NotEmpty(Directory.GetFiles(cloud));
			Play.Run("click settingsButton");
			Play.Run("click buttonCredits");
			Assert.Contains("open URL https://calderel.bandcamp.com/album/alvoro-soundtrack", Printed("click buttonMusic"));
			Assert.Contains("open URL market://", Printed("click TalrinixClicked"));
			Assert.Contains("open URL mailto:support@", Printed("click SupportClicked"));

			// Nine taps on the programmer credit show no popup; the tenth opens the confirmation,
			// and yes empties the cloud folder.
			for (int i = 0; i < 9; i++) Play.Run("click buttonProgrammer");
			Assert.DoesNotContain("DSPopup", Game.Look());
			Play.Run("click buttonProgrammer");
			Assert.Contains("Local Player", Game.Look());
			Play.Run("click yesButton");
			Assert.Empty(Directory.GetFiles(cloud));
		}

		[Fact]
		public void AButtonHeldPastItsDelayStillCallsTheListenersAddedLater()
		{
			Play.MainMenu(2, false, NoDailyReward);
			Play.Run("click settingsButton");
			Play.Run("click buttonCredits");
			var button = Placeholders.GetField<Button>(UnityEngine.Object.FindObjectOfType<CreditsMenu>(), "buttonProgrammer");
			// The listener is added after a half-second hold, and the next click must still reach
			// it exactly once.
			Play.Run("hold buttonProgrammer 0.5");
			int clicks = 0;
			button.onClick.AddListener(() => clicks++);
			Play.Run("click buttonProgrammer");
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void RatePromptFromRaidTenStoresTheRatingAndOpensTheStore()
		{
			// Both flags are session statics that Dispose clears, so each rate test sets them
			// itself.
			PlayerProfile.readyToShowRateWindow = true;
			RateGameMenu.rateViewedThisSession = false;
			Play.MainMenu(10, false, NoDailyReward);
			Assert.True(MenuManager.Instance.IsOpenedMenu<RateGameMenu>());
			// The green button must open the store, record the rating in GameWasRated and close
			// the prompt.
			Assert.Contains("open URL https://play.google.com/store/apps/", Printed("click rateGreenButton"));
			Assert.Equal(1, PlayerPrefs.GetInt("GameWasRated"));
			Assert.False(MenuManager.Instance.IsOpenedMenu<RateGameMenu>());
		}

		/// <summary>
		/// Raid 9 with no rating is too early, and raid 10 with GameWasRated already 1 is rated;
		/// neither may open the prompt.
		/// </summary>
		[Theory]
		[InlineData(9, 0)]
		[InlineData(10, 1)]
		public void RatePromptNeedsRaidTenAndNoRatingYet(int raidId, int rated)
		{
			PlayerProfile.readyToShowRateWindow = true;
			RateGameMenu.rateViewedThisSession = false;
			Play.MainMenu(raidId, false, NoDailyReward, ("GameWasRated", rated));
			Assert.False(MenuManager.Instance.IsOpenedMenu<RateGameMenu>());
		}

		[Fact]
		public void UpdateGiftsArePagedAndGrantedOnce()
		{
			// The perks in OldPerks make the main menu open the update screen.
			var dir = Play.MainMenu(2, false, NoDailyReward, OldPerks);
			Assert.Contains("Welcome back", Game.Look());
			var credits = Singleton<Credits>.Instance.Value;
			// Two Next taps reach the gift page showing 600; the third grants it a second later
			// and the fourth closes the screen, setting UpdateGoldRewarded.
			Play.Run("click Next");
			Play.Run("click Next");
			Assert.Contains("RewardText: 600", Game.Look());
			Play.Run("click Next");
			Play.Run("wait 1");
			Assert.Equal(credits + 600, Singleton<Credits>.Instance.Value);
			Assert.DoesNotContain("RewardText", Game.Look());
			Play.Run("click Next");
			Assert.False(MenuManager.Instance.IsOpenedMenu<UpdateScreen>());
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateGoldRewarded"));

			// Restarting in the same folder keeps the prefs, so the screen stays shut and the 600
			// credits are not granted again.
			Play.Run("quit");
			Game.Start(dir);
			Play.Boot();
			Play.Until(() => MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Play.Run("wait 3");
			Assert.False(MenuManager.Instance.IsOpenedMenu<UpdateScreen>());
			Assert.Equal(credits + 600, Singleton<Credits>.Instance.Value);
		}

		/// <summary>Forgets the session statics a new process would start without.</summary>
		public void Dispose()
		{
			// Chained assignments reset both flags to false and both perk counters to 0.
			PlayerProfile.readyToShowRateWindow = RateGameMenu.rateViewedThisSession = false;
			Mercenaries.fullPerkLevelsCount = Mercenaries.fullUpgradeGoldReward = 0;
		}

		/// <summary>Runs a command and returns what the game printed meanwhile.</summary>
		static string Printed(string command)
		{
			// Console output goes to a buffer and is given back in finally, so a failing command
			// does not leave later tests writing into it.
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try { Play.Run(command); }
			finally { Console.SetOut(console); }
			return output.ToString();
		}
	}
}
