/*
 * Debug menu that wires buttons to cheat actions on game singletons and exposes public handlers
 * for more of them: unlocking mercenaries, monsters and locations, adding credits, DNA, ammo, gold
 * boxes and weapons, moving the current raid id, setting the avatar's health, toggling the ad
 * lock, ads, cloud save, notifications and achievements. Start hooks up the listeners, opens page
 * 1 and fills the labels. OnEnable and OnDisable add and remove the Android back handler, which
 * closes the menu. Reset progress wipes PlayerPrefs and logout revokes Google sign-in, and both
 * end by quitting the app.
 */
using System;
using AlvoRo.Analytics;
using DG.Tweening;
using SA.Android.GMS.Auth;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class DebugMenu : CommonMenu {
	
		/// <summary>
		/// Static, so the flag is shared by every DebugMenu and keeps its value when this menu is
		/// closed and reopened; ToggleDebugInfo flips it.
		/// </summary>
		public static bool debugInfoVisible = true;
		/// <summary>
		/// Cached by ToggleDebugInfo; keeping the reference matters because FindObjectOfType skips
		/// inactive objects, so a DebugInfo that was hidden could not be found again to show it.
		/// </summary>
		static DebugInfo debugInfo = null;

		[SerializeField]
		private Button page1Button;
		[SerializeField]
		private Button page2Button;
		[SerializeField]
		private RectTransform page1Panel;
		[SerializeField]
		private RectTransform page2Panel;
		[SerializeField]
		private Text currentPlayerName;
		[SerializeField]
		private Button backButton;
		[SerializeField]
		private Button unlockUnitsButton;
		[SerializeField]
		private Button unlockMonstersButton;
		[SerializeField]
		private Button getCreditsButton;
		[SerializeField]
		private Button getEnergyButton;
		[SerializeField]
		private Button getGoldboxButton;
		[SerializeField]
		private Button resetProgressButton;
		[SerializeField]
		private Button sendNotificationButton;

		[SerializeField]
		private Button setHealthButton;
		[SerializeField]
		private Button increaseLevelButton;
		[SerializeField]
		private Button resetMercsButton;
		[SerializeField]
		private Button midGameButton;
		[SerializeField]
		private Button increaseMercsLevelsButton;
		[SerializeField]
		private Button increaseDna;

		[SerializeField]
		private Text setHealthInput;

        [SerializeField]
        private InputField addRemoveWeapon;

        [SerializeField]
        private Button freePremiumButton;
        [SerializeField]
        private Image accountImage;

        private void Start() {
			backButton.onClick.AddListener(OnBackButtonClicked);
			unlockUnitsButton.onClick.AddListener(OnUnlockUnitsButtonClicked);
			getCreditsButton.onClick.AddListener(OnGetCreditsButtonClicked);
			getEnergyButton.onClick.AddListener(OnGetEnergyButtonClicked);
			getGoldboxButton.onClick.AddListener(OnGetGoldboxButtonClicked);
			resetProgressButton.onClick.AddListener(OnResetProgressButtonClicked);
			unlockMonstersButton.onClick.AddListener(OnUnlockMonstersButtonClicked);
			sendNotificationButton.onClick.AddListener(OnSendNotificationButtonClicked);
			setHealthButton.onClick.AddListener(OnSetHealthButtonClicked);
			increaseDna.onClick.AddListener(OnIncreaseDnaButtonClicked);
			increaseLevelButton.onClick.AddListener(OnIncreaseLevelButtonClicked);
			resetMercsButton.onClick.AddListener(OnResetMercsButtonPressed);
			midGameButton.onClick.AddListener(OnMidGameButtonPressed);
			increaseMercsLevelsButton.onClick.AddListener(OnIncreaseMercsLevelsButtonPressed);
			page1Button.onClick.AddListener(OnPage1Clicked);
			page2Button.onClick.AddListener(OnPage2Clicked);
			OnPage1Clicked();
			// Appends "!" to the page 1 label when PlayerProfile.EndlessEnergy is set and "-"
			// otherwise; the text is added to, not replaced.
			page1Button.GetComponentInChildren<Text>().text += PlayerProfile.EndlessEnergy?"!":"-";
			refreshFreePremiumButton();
			// The label reads display name, then the id inside an orange rich-text color tag, then
			// " *".
			currentPlayerName.text = Integration.CurrentDisplayName + " : <color=orange>"+ Integration.CurrentId + "</color> *";

			refreshLevel();
		}

		private void OnPage1Clicked()
		{
			page1Panel.gameObject.SetActive(true);
			page2Panel.gameObject.SetActive(false);
		}
		/// <summary>
		/// Page 2 also spawns an animation for each unlocked monster, parented to the reset
		/// progress button's transform.
		/// </summary>
		private void OnPage2Clicked()
		{
			page1Panel.gameObject.SetActive(false);
			page2Panel.gameObject.SetActive(true);
			Singleton<Monsters>.Instance.GetAllUnlocked();
			int i = 0;
			foreach (Monster.MnType type in Singleton<Monsters>.Instance.GetAllUnlocked()) {
				// The Vector2 argument works out to (16*i - 64, 0): the first monster gets x -64,
				// the fifth x 0, and each next one sits 16 further right.
				MonsterAnimation monsterAnimation = MonsterAnimation.Create(type.ToString().ToLower(),resetProgressButton.transform, i*16*Vector2.right+Vector2.left*64,null, true);
				monsterAnimation.Play(2, null);
				i++;
			}
		}
		private void OnResetMercsButtonPressed() {
			Singleton<Mercenaries>.Instance.ResetAllDebug();
			
		}

		/// <summary>
		/// Mid-game preset: unlocks all locations and adds ammo on every press, but only while
		/// Sniper is still locked does it unlock four mercenaries and jump the raid id.
		/// </summary>
		private void OnMidGameButtonPressed() {
			Singleton<Locations>.Instance.UnlockAll();
			
			if(! Singleton<Mercenaries>.Instance.IsUnlocked(Mercenarie.MercType.Sniper)) {
				Singleton<Mercenaries>.Instance.Unlock(Mercenarie.MercType.Medic, true);
				Singleton<Mercenaries>.Instance.Unlock(Mercenarie.MercType.DeltaScout, true);
				Singleton<Mercenaries>.Instance.Unlock(Mercenarie.MercType.Scout, true);
				Singleton<Mercenaries>.Instance.Unlock(Mercenarie.MercType.Sniper, true);

				// Because this is inside the Sniper check, later presses keep whatever raid id has
				// been reached.
				Singleton<PlayerProgressManager>.Instance.CurrentRaidId = 72;
			}
			

			Singleton<GlobalInventory>.Instance.AddAmmo(IngameItem.AmmoType.PistolAmmo, 77);
			Singleton<GlobalInventory>.Instance.AddAmmo(IngameItem.AmmoType.Shrapnel, 77);
			Singleton<GlobalInventory>.Instance.AddAmmo(IngameItem.AmmoType.ChaingunAmmo, 77);
			Singleton<GlobalInventory>.Instance.AddAmmo(IngameItem.AmmoType.Rocket, 20);
			
		}

		private void OnIncreaseMercsLevelsButtonPressed() {

			Singleton<Mercenaries>.Instance.IncreaseOneRandomLevelDebug();
		}
		
		/// <summary>
		/// The back handler is added here and the same delegate is removed in OnDisable, so it
		/// stays registered only while the menu is enabled.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();

			AndroidInputManager.addEvent(OnBackButtonClicked);
		}

		protected override void OnDisable() {
			base.OnDisable();

			AndroidInputManager.removeEvent(OnBackButtonClicked);
		}

		private void OnBackButtonClicked() {
			menuManager.CloseMenu<DebugMenu>();
		}

		private void OnUnlockUnitsButtonClicked() {
			Singleton<Mercenaries>.Instance.UnlockAll();
		}

		private void OnGetCreditsButtonClicked() {
			Singleton<Credits>.Instance.Value += 5000;
		}

		private void OnGetEnergyButtonClicked() {
		}

		private void OnGetGoldboxButtonClicked() {
			Singleton<GlobalInventory>.Instance.GoldBoxes += 1;
		}
		/// <summary>
		/// Deletes every PlayerPrefs key and clears the Android back handlers, then quits after 0.1
		/// s through a DOTween delayed call rather than at once.
		/// </summary>
		private void OnResetProgressButtonClicked() {
			float musicVolume = SingletonMonoBehaviour<SoundManager>.Instance.MusicVolume;
			PlayerPrefs.DeleteAll();
			AndroidInputManager.Clear();
			DOVirtual.DelayedCall(0.1f, delegate() {
				Application.Quit();
			});
		}
		private void OnUnlockMonstersButtonClicked() {
			Singleton<Monsters>.Instance.UnlockAll();
			Singleton<Monsters>.Instance.MidGameDebug();
		}
		/// <summary>
		/// Cancels pending notifications, requests permission and schedules two notifications 5 and
		/// 10 seconds from now with the keys gdpr_title and gdpr_body, then shows a system popup.
		/// </summary>
		private void OnSendNotificationButtonClicked() {
			NotificationManager.CancelAllNotifications();
			NotificationManager.RequestAuth();
			NotificationManager.SendNotification("gdpr_title", TimeSpan.FromSeconds(5));
			NotificationManager.SendNotification("gdpr_body", TimeSpan.FromSeconds(10));
				DSPopup.CreateSystem("Hello", "Пожалуйста свертине приложение на 10 секунд. После этого должно появиться 2 тестовые нотификации. Быстрое тестирование двух и более нотификаций.", true);
			
		}
		private void OnIncreaseDnaButtonClicked() {
			Singleton<DNAs>.Instance.Value += 3;
		}
		private void OnIncreaseLevelButtonClicked() {
			Singleton<PlayerProgressManager>.Instance.CurrentRaidId += 1;
			refreshLevel();
		}
		/// <summary>
		/// The label is the raid id followed by "  Increase Level", e.g. "73  Increase Level";
		/// passing true lets GetComponentInChildren find the Text even when it is inactive.
		/// </summary>
		private void refreshLevel() {
			increaseLevelButton.GetComponentInChildren<Text>(true).text =	Singleton<PlayerProgressManager>.Instance.CurrentRaidId+"  Increase Level" ;
		}
		/// <summary>
		/// Adds 2 here and 1 more through OnIncreaseLevelButtonClicked, which also refreshes the
		/// label, so raid 10 becomes 13.
		/// </summary>
		public void IncreaseLevelPlus3() {
			Singleton<PlayerProgressManager>.Instance.CurrentRaidId += 2;
			OnIncreaseLevelButtonClicked();
		}
		/// <summary>
		/// Moves health to the typed value by the difference: with current health 40, input 100
		/// calls IncreaseHealth(60) and input 25 calls DecreaseHealth(15). Text that is not an
		/// integer does nothing.
		/// </summary>
		private void OnSetHealthButtonClicked() {
			RaidData raidData = GameManager.Instance.GetRaidData();
			int health;
			if(int.TryParse(setHealthInput.text, out health)) {

				if(health >= raidData.CurrentAvatar.CurrentHealth) {
					raidData.CurrentAvatar.IncreaseHealth(health - raidData.CurrentAvatar.CurrentHealth);
				}
				else {
					raidData.CurrentAvatar.DecreaseHealth(raidData.CurrentAvatar.CurrentHealth - health);
				}
			}
			
		}

        /// <summary>
        /// Enum.Parse needs the exact, case-sensitive name of a Weapon.WpType member and throws
        /// ArgumentException for anything else, empty text included; removeWeapon parses the same
        /// way.
        /// </summary>
        public void addWeapon()
        {

            Weapon.WpType weaponType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), addRemoveWeapon.text);
			Singleton<GlobalInventory>.Instance.AddWeapon(weaponType, true, 1);

        }

        public void removeWeapon()
        {

            Weapon.WpType weaponType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), addRemoveWeapon.text);

            Singleton<GlobalInventory>.Instance.RemoveWeapon(weaponType, 1);

        }

        public void ShowInterstitial()
        {		
			AdsManager.Instance.ShowAds(0);
		}

		public void ShowRewarded()
		{
			AdsManager.Instance.ShowVideoAds(UnityAdsController.Placements.double_experience_rv);
		}

        public void CloudSave()
        {
            Singleton<CloudSaver>.Instance.Save();
        }
        
        public void CloudLoad()
        {
            Singleton<CloudSaver>.Instance.Load(false);
        }

        /// <summary>
        /// Both endless energy calls do nothing unless InternetChecker reports a connection.
        /// </summary>
        public void EndlessEnergy() {
            if (InternetChecker.InternetIsON) Singleton<ShopHandler>.Instance.PurchaseEndlessEnergy();
        }
        public void EndlessEnergyConsume()
        {
            if (InternetChecker.InternetIsON) Singleton<ShopHandler>.Instance.ConsumeEndlessEnergy();
        }
        public void ResetAchievements()
        {
            DSPopup.CreateSystem("oops", "Сейчас эта функция не работает.", true);
        }

        public void FreePremiumButtonPressed() {
            PlayerProfile.AdsLocked = !PlayerProfile.AdsLocked;
            refreshFreePremiumButton();
        }
        /// <summary>
        /// The tint is Color.black plus white when ads are locked, or plus a fifth of white
        /// otherwise, giving RGB (1,1,1) or (0.2,0.2,0.2).
        /// </summary>
        private void refreshFreePremiumButton() {
            Debug.Log("PlayerProfile.AdsLocked? "+ PlayerProfile.AdsLocked);
            freePremiumButton.image.color = Color.black + (PlayerProfile.AdsLocked? Color.white : (Color.white/5));
        }

        public void ToggleDebugInfo() {
            debugInfoVisible = !debugInfoVisible;
            if (debugInfo == null) debugInfo = FindObjectOfType<DebugInfo>();
            // If no DebugInfo exists, only the static flag changes.
            if (debugInfo != null) debugInfo.gameObject.SetActive(debugInfoVisible);
        }

        public void NextDailyReward() {
            Singleton<DailyRewards>.Instance.setDayPassed();
            menuManager.OpenMenu<DailyRewardMenu>();
            
        }

        /// <summary>
        /// Builds a Google Sign-In client with the default games options and revokes access. Only
        /// in the revoke callback does it collapse the startup borders, save and then mute music
        /// and sound, and quit one second later.
        /// </summary>
        public void Logout() {
			AN_GoogleSignInClient mGoogleSignInClient = AN_GoogleSignIn.GetClient(
			new AN_GoogleSignInOptions.Builder(AN_GoogleSignInOptions.DEFAULT_GAMES_SIGN_IN)
			.Build());
			DSPopup.CreateSystem("Disconnecting", "Please Wait", true);
			mGoogleSignInClient.RevokeAccess(() => {
				StartupBorders.Instance.animateHeightTo(0, false);
				SingletonMonoBehaviour<SoundManager>.Instance.SaveMusicSoundVolume();
				SingletonMonoBehaviour<SoundManager>.Instance.SetMusicSoundVolumeTo0(false);
				DOVirtual.DelayedCall(1, delegate ()
				{
					Application.Quit();
				});
			});
        }

        /// <summary>
        /// Indexes 1 to 5 each play a sound and register one achievement event. Any other index
        /// registers nothing, but every call still sets readyToSync and asks AchievManager whether
        /// a sync is needed.
        /// </summary>
        public void registerAchievement(int index) {
            switch (index) {
                case 1:
                    SingletonMonoBehaviour<SoundManager>.Instance.GoldcardTouched();
                    Singleton<AchievManager>.Instance.RegisterShrapnelFighter();
                    break;
                case 2:
                    SingletonMonoBehaviour<SoundManager>.Instance.BoxAttack();
                    Singleton<AchievManager>.Instance.RegisterBoxDestroy();
                    break;
                case 3:
                    SingletonMonoBehaviour<SoundManager>.Instance.MissAttack();
                    Singleton<AchievManager>.Instance.RegisterRaidComplete();
                    break;
                case 4:
                    SingletonMonoBehaviour<SoundManager>.Instance.QuestComplete();
                    Singleton<AchievManager>.Instance.RegisterOnePercentKill();
                    break;
                case 5:
                    SingletonMonoBehaviour<SoundManager>.Instance.SearchItem();
                    Singleton<AchievManager>.Instance.RegisterCorpseSearch();
                    break;
            }
            AchievManager.readyToSync = true;
            Singleton<AchievManager>.Instance.checkSyncIsNeeded();
        }
    }

}
