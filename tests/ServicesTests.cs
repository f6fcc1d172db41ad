// Achievements, cloud saves, rewarded video, pause and resume, and the connection, driven through
// the host with the stand-ins of the outside services.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlvoRo.Host;
using SA.CrossPlatform.Notifications;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class ServicesTests : IDisposable
	{
		readonly StringWriter errors = new StringWriter();
		readonly TextWriter stderr = Console.Error;

		/// <summary>Errors are read from the start of this test's game on: the last test's world goes first.</summary>
		public ServicesTests()
		{
			EngineHost.Reset();
			Console.SetError(errors);
		}

		public void Dispose() => Console.SetError(stderr);

		/// <summary>The cloud of one install seen by another signed in to the same account.</summary>
		static void ShareCloud(string from, string to)
		{
			Directory.CreateDirectory(Path.Combine(to, "cloud"));
			foreach (var file in Directory.GetFiles(Path.Combine(from, "cloud")))
				File.Copy(file, Path.Combine(to, "cloud", Path.GetFileName(file)), true);
		}

		static string CloudProgress => PlayerPrefs.GetString("CloudProgress");

		[Fact]
		public void AchievementsButtonSignsInFirstThenShowsThem()
		{
			// Sign-in was refused at an earlier start; the first achievement is finished.
			Play.MainMenu(2, false, ShopTests.Rested, ("ConnectionRefused", 1), ("AchievManager.data1", "0_100"));
			Assert.False(Integration.IsConnected);

			var shown = ShopTests.Printed(() => Play.Run("click achievsButton"));
			Assert.True(Integration.IsConnected);
			Assert.Equal(0, PlayerPrefs.GetInt("ConnectionRefused"));
			Assert.Contains("achievement FirstBlood unlocked", shown);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void SignInThatKeepsFailingEndsInOfflinePlay()
		{
			Play.Start(false, ("GDPR", 1), ("PlayerProgressManager.CurrentRaidId", 2), ShopTests.Rested);
			SA.CrossPlatform.GameServices.UM_GameService.FailNextSignIns(8, 100);
			Play.Boot();
			Play.Until(() => MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Assert.False(Integration.IsConnected);
			Assert.Equal(1, PlayerPrefs.GetInt("ConnectionRefused"));
		}

		[Fact]
		public void ProgressGoesToTheCloudAndANewInstallLoadsIt()
		{
			var first = Play.MainMenu(2);
			Play.Run("click takeRewardButton");
			int credits = Credits.Instance.Value;
			Assert.NotEqual(0, credits);
			Assert.Equal("1", CloudProgress);

			// Only consent given: the first raid, were it not for the cloud.
			var second = Play.Start(false, ("GDPR", 1));
			ShareCloud(first, second);
			Play.Boot();
			Assert.True(MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Assert.Equal(2, PlayerProgressManager.Instance.CurrentRaidId);
			Assert.Equal(credits, Credits.Instance.Value);
			Assert.Equal("local-player", PlayerProfile.accountId);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void CloudSaveOfALowerRaidIsNotLoaded()
		{
			var first = Play.MainMenu(2);
			Play.Run("click takeRewardButton");

			var second = Play.Start(false, ("GDPR", 1), ("PlayerProgressManager.CurrentRaidId", 3), ShopTests.Rested);
			ShareCloud(first, second);
			Play.Boot();
			Assert.Equal(3, PlayerProgressManager.Instance.CurrentRaidId);
			Assert.Equal(0, Credits.Instance.Value);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void RewardedVideoCoversTheScreenAndRewardsWhenItEnds()
		{
			Play.MainMenu(2, false, ShopTests.Rested);
			Play.Run("click Trooper");
			Play.Run("click DoubleExpPressed");
			Assert.True(MenuManager.Instance.IsOpenedMenu<LoadingAdMenu>());
			Assert.Equal(0f, Time.timeScale);
			Assert.False(PlayerPrefs.HasKey("Timers.doubleExpTime"));
			// The ad mutes the sound effects too.
			SoundManager.Instance.ButtonClick();
			Assert.All(Placeholders.GetField<AudioSource[]>(SoundManager.Instance, "soundSources").Where(s => s.isPlaying), s => Assert.Equal(0f, s.volume));

			Play.Run("wait 1");
			Assert.False(MenuManager.Instance.IsOpenedMenu<LoadingAdMenu>());
			Assert.Equal(1f, Time.timeScale);
			Assert.True(PlayerPrefs.HasKey("Timers.doubleExpTime"));
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void PauseSchedulesTheRemindersAndResumeReloadsTheCloud()
		{
			// One install takes the reward, sends the spaceship, and its mercenary is dead and boosted; it saves
			// each time it is back online.
			var first = Play.MainMenu(2);
			Play.Run("click takeRewardButton");
			Play.Run("click spaceshipNormalButton");
			Play.Run("click exploreButton");
			Play.Run("click Trooper");
			Play.Run("click KillPressed");
			Play.Run("click SpeedUpPressed");
			Play.Run("wait 1");
			Play.Run("click fadeButton");
			var earlier = Path.Combine(first, "earlier");
			string saved = null;
			for (int i = 0; i < 2; i++)
			{
				ShareCloud(first, earlier);
				saved = CloudProgress;
				Play.Run("offline");
				Play.Run("wait 2");
				Play.Run("online");
				Play.Run("wait 2");
			}
			string later = CloudProgress;
			Assert.True(long.Parse(later) > long.Parse(saved));

			// Another install got the earlier save.
			var second = Play.Start(false, ("GDPR", 1));
			ShareCloud(earlier, second);
			Play.Boot();
			Play.Until(() => MenuManager.Instance.IsOpenedMenu<MainMenu>());
			Assert.Equal(saved, CloudProgress);

			UM_NotificationCenter.Scheduled.Clear();
			Play.Run("pause");
			var seconds = UM_NotificationCenter.Scheduled.Select(r => ((UM_TimeIntervalNotificationTrigger)r.Trigger).Seconds).ToList();
			Assert.Equal(new long[] { 86400, 259200, 604800, 1209600 }, seconds.Take(4));
			Assert.Equal(3, seconds.Skip(4).Count(s => s > 0));
			Assert.All(UM_NotificationCenter.Scheduled, r => Assert.NotEmpty(r.Content.Body));

			// The first install's later save reaches the cloud meanwhile.
			ShareCloud(first, second);
			Play.Run("resume");
			Play.Run("wait 2");
			Assert.Equal(later, CloudProgress);
			Assert.Empty(UM_NotificationCenter.Scheduled);
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public async Task OfflineStartPlaysWithoutServicesUntilOnline()
		{
			// A fresh process: the host program itself, as a player starts it.
			var dir = Path.Combine(Path.GetTempPath(), "alvoro-test-" + Guid.NewGuid().ToString("N"));
			EngineHost.SaveDir = dir;
			EngineHost.Reset();
			PlayerPrefs.SetInt("GDPR", 1);
			PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", 2);
			PlayerPrefs.SetString(ShopTests.Rested.Item1, (string)ShopTests.Rested.Item2);
			PlayerPrefs.Save();
			var start = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
			};
			foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--save", dir, "--offline", "--log" })
				start.ArgumentList.Add(arg);
			using var host = Process.Start(start);
			var stderr = host.StandardError.ReadToEndAsync();
			host.StandardInput.Write("wait 20\nclick introTransform\nwait 5\nclick basketButton\nwait 2\nlook\nclick backButton\n"
				+ "online\nwait 5\nclick basketButton\nwait 2\nlook\nquit\n");
			host.StandardInput.Close();
			var output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();

			// Before the first look, the offline shop (only what DNA pays for), then online, the second look.
			var parts = output.Split("menus: ");
			Assert.Equal(3, parts.Length);
			Assert.DoesNotContain("SignIn Succeeded", parts[0]);
			Assert.DoesNotContain("OnBillingConnected", parts[0]);
			Assert.Equal(2, parts[1].Split("titleText: ").Length - 1);
			Assert.Contains("SignIn Succeeded", parts[1]);
			Assert.Contains("OnBillingConnected", parts[1]);
			Assert.Equal(10, parts[2].Split("titleText: ").Length - 1);
			Assert.Contains("price: $0.99", parts[2]);
			Assert.Equal("", await stderr);
		}
	}
}
