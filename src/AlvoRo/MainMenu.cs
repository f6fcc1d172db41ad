/*
 * Drives the main hub screen. On Start it wires each button to its handler, keeps the shop
 * button's gold box count in step with the inventory event, fades in from white, and closes
 * screens and menus used for a raid. After the fade it may ask for a rating and lets achievement
 * sync run. It then either opens the daily reward menu or, two seconds later, runs AfterStart,
 * which can show a one-time mercenary offer and request notification permission.
 */
using DG.Tweening;
using alvoro;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlvoRo
{
   public class MainMenu : CommonMenu
   {
      public Image questNotificationLabel;
      [SerializeField]
      private Button debugButton;
      [SerializeField]
      private Button shopButton;
      [SerializeField]
      private Button questsButton;
      [SerializeField]
      private Button settingsButton;
      [SerializeField]
      private Button achievsButton;
      [SerializeField]
      private Button rssButton;
      [SerializeField]
      private Button basketButton;
      [SerializeField]
      private Image startFade;
      [SerializeField]
      private SpaceshipIcon spaceshipIcon;
      [SerializeField]
      private MercenariesListViewer mercenariesList;
      [SerializeField]
      private NotificationLabel shopButtonNotifLabel;
      private AdsManager adsManager;
      /// <summary>
      /// Static, so the value outlives this menu; AfterStart uses it to pick which mercenary offer
      /// to show.
      /// </summary>
      public static Mercenarie lastMercenarie;

      private void Start()
      {
         Debug.Log("Main Menu Start");
         SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, true);
         SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.05f, true);
         ArsenalButton.Instance.touchable = true;
         this.adsManager = this.blackboard.GetObject<AdsManager>();
         this.debugButton.onClick.AddListener(this.OnDebugButtonClicked);
         this.questsButton.onClick.AddListener(this.OnQuestButtonClicked);
         this.shopButton.onClick.AddListener(this.OnShopButtonClicked);
         this.settingsButton.onClick.AddListener(this.OnButtonSettingsClicked);
         this.achievsButton.onClick.AddListener(this.OnButtonAchievsClicked);
         this.rssButton.onClick.AddListener(this.OnButtonRssClicked);
         this.basketButton.onClick.AddListener(this.OnButtonBasketClicked);
         // Calling the handler once before subscribing shows the current count right away rather
         // than waiting for a change.
         this.OnGoldBoxesChanged(Singleton<GlobalInventory>.Instance.GoldBoxes);
         Singleton<GlobalInventory>.Instance.OnGoldBoxesChanged += this.OnGoldBoxesChanged;

            this.startFade.gameObject.SetActive(true);
         this.startFade.color = new Color(1f, 1f, 1f, 1f);
         this.startFade.DOFade(0f, 0.5f).OnComplete(delegate
         {
            Debug.Log("проверка показа RATE ME " + PlayerProfile.readyToShowRateWindow.ToString() + " rated? " + PlayerProfile.GameWasRated.ToString());
            // The rate prompt needs all four conditions: raid id 10 or more, the profile flag
            // ready, no rating yet, and no prompt already this session. The static session flag is
            // set right after, so a second Start in the same run skips the prompt.
            if (Singleton<PlayerProgressManager>.Instance.CurrentRaidId >= 10 && PlayerProfile.readyToShowRateWindow && !PlayerProfile.GameWasRated && !RateGameMenu.rateViewedThisSession)
            {
               Debug.Log("Rate me");
               this.menuManager.OpenMenu<RateGameMenu>();
                RateGameMenu.rateViewedThisSession = true;
            }
            this.startFade.gameObject.SetActive(false);
            AchievManager.readyToSync = true;
            Singleton<AchievManager>.Instance.checkSyncIsNeeded();
         }).SetTarget(this.startFade.gameObject);
         this.spaceshipIcon.Init(this.menuManager);
         this.mercenariesList.Init(this.menuManager);
         this.debugButton.gameObject.SetActive(!BuildConfiguration.Release);
         this.rssButton.gameObject.SetActive(false);
         this.mercenariesList.UpdateMercs();
         this.questNotificationLabel.gameObject.SetActive(false);
         // The quest badge starts hidden and is shown as soon as any actual quest is completed;
         // the loop stops at the first one.
         foreach (Quest actualQuest in Singleton<Quests>.Instance.ActualQuests)
         {
            if (actualQuest.IsCompleted)
            {
               this.questNotificationLabel.gameObject.SetActive(true);
               break;
            }
         }
         // AfterStart runs only when there is no daily reward to take. With a reward, the daily
         // reward menu opens instead and the offer check is skipped for this Start.
         if (Singleton<DailyRewards>.Instance.CanTakeReward())
         {
            this.menuManager.OpenMenu<DailyRewardMenu>();
         }
         else
         {
            DOVirtual.DelayedCall(2f, this.AfterStart);
         }
         UpdateScreen.Show();
         ScreenManager screenManager = this.blackboard.GetObject<ScreenManager>();
         // Closes the world map screen and any loading or map event menu still open, the menus
         // that LoadingMapMenu opens for a raid.
         screenManager.DeactivateScreen<WorldMapScreen>();
         if (this.menuManager.IsOpenedMenu<LoadingMapMenu>())
         {
            this.menuManager.CloseMenu<LoadingMapMenu>();
         }
         if (this.menuManager.IsOpenedMenu<MapEventMenu>())
         {
            this.menuManager.CloseMenu<MapEventMenu>();
         }
      }

      private void AfterStart()
      {
         // Nothing in AfterStart runs offline, including the notification request and the
         // achievement check.
         if (!InternetChecker.InternetIsON)
         {
            return;
         }
         Debug.Log("Trying to show offer for " + MainMenu.lastMercenarie);
         // An offer is shown only while wasOfferViewed is false for the type. ViewOffer is called
         // before the offer is shown, and DeltaScout never gets one.
         if (MainMenu.lastMercenarie != null)
         {
            if (MainMenu.lastMercenarie.Type == Mercenarie.MercType.DeltaScout)
            {
               // No offer is made for the DeltaScout.
            }
            else if (!Singleton<Mercenaries>.Instance.wasOfferViewed(MainMenu.lastMercenarie.Type))
            {
               Debug.Log("<color=yellow>showing</color>");
               Singleton<Mercenaries>.Instance.ViewOffer(MainMenu.lastMercenarie.Type);
               ShopOffer.showOffer(MainMenu.lastMercenarie.Type.ToString());
                    ShopMenu.shoppingFrom = "SpecialOffer";
                }
                else
            {
               Debug.Log("Offer was viewed for " + MainMenu.lastMercenarie);
            }
         }
         // Notification permission is requested only from raid 3 onward.
         if (Singleton<PlayerProgressManager>.Instance.CurrentRaidId >= 3)
         {
            NotificationManager.RequestAuth();
         }
         Debug.Log("just before CheckAchievements()");
         // Achievements are checked two seconds after AfterStart, which itself runs two seconds
         // after Start.
         DOVirtual.DelayedCall(2f, Singleton<AchievManager>.Instance.CheckAchievements);
      }

      protected override void OnEnable()
      {
         base.OnEnable();
         // Kills tweens targeted at this object, such as a pending mercenary list refresh from an
         // earlier enable, before scheduling a new one.
         DOTween.Kill(this.gameObject, false);
         Debug.Log("MainMenu On Enable");
         // The list refresh waits 0.05 seconds; the delay is tied to this object so the kill above
         // can cancel it.
         DOVirtual.DelayedCall(0.05f, delegate ()
         {
            this.mercenariesList.UpdateMercs();
         }).SetTarget(this.gameObject);
         AndroidInputManager.addEvent(this.exit);
      }

      void exit()
      {
      }

      protected override void OnDisable()
      {
         base.OnDisable();
          
         AndroidInputManager.removeEvent(this.exit);
      }

      private void Update()
      {
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         this.mercenariesList.MainMenuDestroyed();
         // Unsubscribes from the inventory singleton so it no longer calls into this destroyed
         // menu.
         Singleton<GlobalInventory>.Instance.OnGoldBoxesChanged -= this.OnGoldBoxesChanged;
         AndroidInputManager.removeEvent(this.exit);
      }

      private void OnGoldBoxesChanged(int actualCount)
      {
         this.shopButtonNotifLabel.SetValue(actualCount);
      }

      private void OnDebugButtonClicked()
      {
           menuManager.OpenMenu<DebugMenu>();
      }

      private void OnQuestButtonClicked()
      {
         this.menuManager.OpenMenu<QuestMenu>();
      }

      private void OnShopButtonClicked()
      {
            // A visible gold box badge or a premium build opens the gold box menu. Otherwise the
            // shop opens from the main menu and restores the money bars when it closes.
            if (shopButtonNotifLabel.gameObject.activeSelf || BuildConfiguration.Premium)
            {
				menuManager.OpenMenu<OpenGoldboxMenu>();
			}
            else
            {
				ShopMenu shop = ShopMenu.CreateFrom("MainMenu", null, 0);
				shop.OnClose = delegate ()
				{
					SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, true);
				};
			}
	   }

      private void OnButtonAchievsClicked()
      {
          #region GooglePlayAchievements
          Integration.Instance.ShowAchievementsUI();
        #endregion
      }

      private void OnButtonSettingsClicked()
      {
         this.menuManager.OpenMenu<SettingsMenu>();
      }

      private void OnButtonRssClicked()
      {
      }

      private void OnButtonBasketClicked()
      {
         ShopMenu.CreateFrom("MainMenu", null, 0f);
      }

      private void OnArticlesInit()
      {
      }
   }
}
