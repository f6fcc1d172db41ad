/*
 * Lets the player put credits into the spaceship's level progress by holding an upgrade button,
 * send the ship exploring, and collect exploration rewards. Start wires the buttons and subscribes
 * to the Spaceship's level events and the GameManager update tick. While upgradingSpaceship is
 * set, OnUpdate moves credits into the ship in timed steps whose rate depends on input pressure.
 * When Spaceship raises BeforeNextLevel, the finished level's credit range goes to
 * Credits.SpendCredits, and OnSpaceshipLevelGained then refreshes the sprite, label, progress bar
 * and button layout. TakeRewardMode rolls one random item per ship level, shows the items in
 * reward slots and grants ammo and credit items at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;

namespace AlvoRo
{

    public class SpaceshipMenu : CommonMenu
    {
        [SerializeField]
        Button backButton;
        [SerializeField]
        Button altBackButton;
        [SerializeField]
        Button takeRewardButton;
        [SerializeField]
        UpdateSpaceshipButton upgradeButton;
        [SerializeField]
        Button exploreButton;
        
        [SerializeField]
        GameObject tutorialShip;
        [SerializeField]
        Text level;
        [SerializeField]
        Text upgradeProgress;
        [SerializeField]
        Image spaceship;
        [SerializeField]
        Image spaceshipFade;
        [SerializeField]
        Image upgradeBarProgress;
        [SerializeField]
        RectTransform creditIconRect;
        [SerializeField]
        SpriteHolder spaceshipSpHolder;
        [SerializeField]
        GameObject upgrade;
        [SerializeField]
        GameObject explore;
        

        [SerializeField]
        GameObject normalState;
        [SerializeField]
        GameObject takeRewardState;
        [SerializeField]
        Image[] rewardBgs;
        [SerializeField]
        Image[] rewardIcons;
        [SerializeField]
        SpriteHolder itemSpHoder;
        [SerializeField]
        Sprite normalRewardBg;
        [SerializeField]
        Sprite emptyRewardBg;

        AdsManager adsManager;
        /// <summary>
        /// Time of the last transfer step; OnUpdate compares it with the current interval to pace
        /// steps.
        /// </summary>
        DateTime lastUpgradeTime;

        /// <summary>
        /// Credits moved per step are this times the current level, so at level 3 each step moves
        /// 150.
        /// </summary>
        const int UpgradeStepCost = 50;
        /// <summary>
        /// Seconds between transfer steps; a shorter interval is picked as input pressure rises.
        /// </summary>
        const double UpgradeNormalInterval = 0.1;
        const double UpgradeFastInterval = 0.05;
        const double UpgradeFastestInterval = 0.03;
        /// <summary>
        /// Compared with InputExtra.PressureCoef: 0.3 or more selects the fast interval, 0.6 or
        /// more the fastest.
        /// </summary>
        const float UpgradeFastPressure = 0.3f;
        const float UpgradeFastestPressure = 0.6f;

        /// <summary>
        /// True while the upgrade button is held; cleared on release and on level gain, so one hold
        /// never carries past a level-up.
        /// </summary>
        bool upgradingSpaceship;
        /// <summary>
        /// Cleared when rewards are shown and set when the player returns from the reward screen to
        /// normal mode.
        /// </summary>
        bool needAds;

        public void NormalMode()
        {
            normalState.gameObject.SetActive(true);
            takeRewardState.gameObject.SetActive(false);
        }

        public void TakeRewardMode()
        {
            needAds = false;

            normalState.gameObject.SetActive(false);
            takeRewardState.gameObject.SetActive(true);

            List<IngameItem> rewards = new List<IngameItem>();

            // One reward per ship level, so level 3 rolls three items; rewardBgs and rewardIcons
            // need at least that many entries.
            for (int i = 0; i < Singleton<Spaceship>.Instance.CurrentLevel; i++)
            {
                rewards.Add(Singleton<Items>.Instance.GetRandomItem(true));
            }

            // Every slot is reset to empty first, so slots filled by an earlier, larger roll do
            // not stay visible.
            for (int i = 0; i < rewardIcons.Length; i++)
            {
                rewardBgs[i].sprite = emptyRewardBg;
                rewardIcons[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < rewards.Count; i++)
            {
                rewardBgs[i].sprite = normalRewardBg;

                rewardIcons[i].gameObject.SetActive(true);
                // Sprite key is "item_" plus the lowercased item type name.
                rewardIcons[i].sprite = itemSpHoder.GetSprite("item_" + rewards[i].Type.ToString().ToLower());
                rewardIcons[i].SetNativeSize();

                // Only ammo and credit items are granted here; items of other kinds are just
                // displayed.
                IngameItem.ItKind kind = IngameItem.GetItemKind(rewards[i].Type);
                if (kind == IngameItem.ItKind.Ammo)
                {
                    Singleton<GlobalInventory>.Instance.AddAmmo(rewards[i].GetAmmoType(), Singleton<Items>.Instance.GetAmmoValue(rewards[i].Type));
                }

                if(kind == IngameItem.ItKind.Credits)
                {
                    Singleton<Credits>.Instance.Value += Singleton<Items>.Instance.GetMoneyValue(rewards[i].Type);
                }
            }

            // The Spaceship is told the reward was taken only after every item has been granted.
            Singleton<Spaceship>.Instance.RewardTaken();
        }

        void Start()
        {
            adsManager = blackboard.GetObject<AdsManager>();

            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);

            exploreButton.onClick.AddListener(OnExploreButtonClicked);

            upgradeButton.OnPressed += OnUpgradeButtonDown;
            upgradeButton.OnReleased += OnUpgradeButtonUp;

            takeRewardButton.onClick.AddListener(OnTakeRewardClicked);

            // These subscriptions and the GameManager.Updated one are removed in OnDestroy.
            Singleton<Spaceship>.Instance.OnNextLevelGained += OnSpaceshipLevelGained;
            Singleton<Spaceship>.Instance.BeforeNextLevel += BeforeNextLevel;

            // Sprite key is "spaceship_level_" followed by the level number.
            spaceship.sprite = spaceshipSpHolder.GetSprite("spaceship_level_" + Singleton<Spaceship>.Instance.CurrentLevel);
            level.text = Singleton<LocalizationManager>.Instance.Get("ui.spaceship.level") + " " + Singleton<Spaceship>.Instance.CurrentLevel;
            UpdateCredits();

            GameManager.Updated += OnUpdate;

            // The tutorial overlay shows only on the first Start; the flag is saved at once, so
            // closing early does not bring it back.
            bool isTutorialPassed = PlayerPrefs.GetInt("TutorialShip.passed", 0) != 0;
            if (!isTutorialPassed)
            {
                PlayerPrefs.SetInt("TutorialShip.passed", 1);
            }
            tutorialShip.SetActive(!isTutorialPassed);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The Android back handler is registered only while the menu is enabled, and button
            // layout is refreshed on every show.
            AndroidInputManager.addEvent(OnBackButtonClicked);
            UpdateButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        void OnTakeRewardClicked()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();

            // With an exploration-end count of zero the menu stays open in normal mode; otherwise
            // it closes.
            if(Singleton<Spaceship>.Instance.OnExplorationEndCounts == 0)
            {
                NormalMode();
                needAds = true;
            } else
            {
                menuManager.CloseMenu<SpaceshipMenu>();
            }
        }

        void UpdateButtons()
        {
            // Upgrade hides at the last level and explore hides at level 0.
            upgrade.gameObject.SetActive(!Singleton<Spaceship>.Instance.IsLastLevelReached);
            explore.gameObject.SetActive(Singleton<Spaceship>.Instance.CurrentLevel > 0);

            // A lone visible button is centred; when both show they sit 26 units either side of
            // centre.
            if (!upgrade.activeSelf)
            {
                explore.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (!explore.activeSelf)
            {
                upgrade.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (upgrade.activeSelf && explore.activeSelf)
            {
                upgrade.transform.localPosition = new Vector3(26, 0);
                explore.transform.localPosition = new Vector3(-26, 0);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Singleton<Spaceship>.Instance.OnNextLevelGained -= OnSpaceshipLevelGained;
            Singleton<Spaceship>.Instance.BeforeNextLevel -= BeforeNextLevel;
            GameManager.Updated -= OnUpdate;

            // Kills tweens targeted at this gameObject, which includes the fade started with
            // SetTarget on level gain.
            DOTween.Kill(gameObject);
        }

        void OnBackButtonClicked()
        {
            menuManager.CloseMenu<SpaceshipMenu>();
        }

        void OnExploreButtonClicked()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.SearchSpaceship();

            Singleton<Spaceship>.Instance.StartExploration();
            menuManager.CloseMenu<SpaceshipMenu>();

            // Level and raid id are read after StartExploration and after the menu is closed.
            Singleton<Analytics.AnalyticsWrapper>.Instance.LogEvent("Spaceship_Send", new Dictionary<string, object>
            {
                {"spaceship_level", Singleton<Spaceship>.Instance.CurrentLevel },
                { "level", Singleton<PlayerProgressManager>.Instance.CurrentRaidId }
            }, true, true);
        }

        void OnUpdate()
        {
            if (upgradingSpaceship)
            {
                double actualInterval = UpgradeNormalInterval;
                float pressure = InputExtra.PressureCoef;
                // Thresholds are checked highest first; a pressure of 0.4 gives a 0.05 s interval,
                // though at most one step happens per update call.
                if (pressure >= UpgradeFastestPressure)
                {
                    actualInterval = UpgradeFastestInterval;
                }
                else if (pressure >= UpgradeFastPressure)
                {
                    actualInterval = UpgradeFastInterval;
                }

                if ((DateTime.Now - lastUpgradeTime).TotalSeconds >= actualInterval)
                {
                    lastUpgradeTime = DateTime.Now;

                    // The sound plays on every step, even when no credits end up moving.
                    SingletonMonoBehaviour<SoundManager>.Instance.MoneyGain();

                    if (Singleton<Credits>.Instance.Value > 0)
                    {
                        int step = Singleton<Spaceship>.Instance.CurrentLevel;
                        // Only a full step is moved; with fewer credits than the step cost the
                        // display is only refreshed.
                        if(Singleton<Credits>.Instance.Value >= UpgradeStepCost * step)
                        {
                            Singleton<Credits>.Instance.Value -= UpgradeStepCost * step;
                            Singleton<Spaceship>.Instance.AddCredits(UpgradeStepCost * step);
                            UpdateCredits();
                        } else
                        {
                            UpdateCredits();
                        }
                    }
                }
            }
        }

        void OnUpgradeButtonDown()
        {
            // Pressing at the last level does nothing, so no transfer starts.
            if (Singleton<Spaceship>.Instance.IsLastLevelReached)
            {
                return;
            }

            upgradingSpaceship = true;
            // Backdated by one normal interval so the first step fires on the next update rather
            // than after a wait.
            lastUpgradeTime = DateTime.Now.AddSeconds(-UpgradeNormalInterval);
        }

        void OnUpgradeButtonUp()
        {
            upgradingSpaceship = false;
        }

        void OnSpaceshipLevelGained()
        {
            spaceship.sprite = spaceshipSpHolder.GetSprite("spaceship_level_" + Singleton<Spaceship>.Instance.CurrentLevel);
            level.text = Singleton<LocalizationManager>.Instance.Get("ui.spaceship.level") + " " + Singleton<Spaceship>.Instance.CurrentLevel;
            SingletonMonoBehaviour<SoundManager>.Instance.UpgradeSpaceship();

            // Stops the held transfer at a level-up; the player must press again to continue.
            upgradingSpaceship = false;

            // Fades the overlay to full alpha over 0.25 s and back, 0.5 s in all.
            spaceshipFade.DOFade(1, 0.25f).SetLoops(2, LoopType.Yoyo).SetTarget(gameObject);

            UpdateCredits();
            UpdateButtons();
        }

        void BeforeNextLevel()
        {
            // Runs before the level changes, so both values still describe the level being
            // finished: base 100 and next 250 pass 150 to SpendCredits.
            int spendCredits = Singleton<Spaceship>.Instance.NextLevelCredits - Singleton<Spaceship>.Instance.BaseCredits;
            Debug.Log("Spaceship upgrade for " + spendCredits);

            Singleton<Credits>.Instance.SpendCredits(spendCredits, "UpgradeSpaceship", true);
        }

        void UpdateCredits()
        {
            if (Singleton<Spaceship>.Instance.IsLastLevelReached)
            {
                // At the last level the text reads base over base and the bar is full.
                upgradeProgress.text = Singleton<Spaceship>.Instance.BaseCredits + "/" + Singleton<Spaceship>.Instance.BaseCredits;
                upgradeBarProgress.fillAmount = 1;
                return;
            }

            float baseCredits = Singleton<Spaceship>.Instance.BaseCredits;
            // The bar shows progress within the current level while the text shows absolute
            // totals: base 100, next 250 and current 175 give text 175/250 and fill 75/150 = 0.5.
            float levelRange = Singleton<Spaceship>.Instance.NextLevelCredits - baseCredits;
            float current = Singleton<Spaceship>.Instance.CurrentCredits - baseCredits;
            upgradeProgress.text = Singleton<Spaceship>.Instance.CurrentCredits + "/" + Singleton<Spaceship>.Instance.NextLevelCredits;
            upgradeBarProgress.fillAmount = current / levelRange;

            // Places the credit icon 3 units past half the text's preferred width, beside the
            // text's right edge when it is centred on its pivot.
            float shift = upgradeProgress.preferredWidth / 2;
            creditIconRect.anchoredPosition = new Vector2(shift + 3, creditIconRect.anchoredPosition.y);
        }

    }
}
