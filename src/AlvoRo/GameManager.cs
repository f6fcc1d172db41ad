/*
 * Runs the scene-wide game flow. It chooses between opening the main menu and building a scripted
 * first raid, holds the current RaidSession, and reacts to app pause and rewarded-ad events. Awake
 * sets the static instance and startType, and Start acts on them. InitSession must run before
 * GetRaidData, StartSession or EndSession, because raidSession is null until then. Pausing kills
 * this object's tweens, saves PlayerPrefs and schedules reminder notifications; resuming cancels
 * notifications and may reload the cloud save. The Updated event passes Unity's per-frame Update
 * on to static listeners.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System;
using System.Linq;

namespace AlvoRo
{
    public class GameManager : MonoBehaviour
    {
        [SerializeField]
        MenuManager menuManager;

        [SerializeField]
        AdsManager adsManager;

        [SerializeField]
        ScreenManager screenManager;

        [SerializeField]
        GameObject fpsDebugLabel;

        RaidSession raidSession;

        /// <summary>
        /// Static, so it outlives this instance; Awake sets it from the player's current raid, and
        /// Start and OnScreenDeactivated branch on it.
        /// </summary>
        public static GameStartType startType;

        /// <summary>
        /// Set in Awake, so Instance returns the most recently awakened GameManager and is null
        /// before any Awake has run.
        /// </summary>
        static GameManager instance;
        public static GameManager Instance { get { return instance; } }

        public bool IsRewardVideoShowWaiting { get; private set; }

        /// <summary>
        /// Each event starts with an empty handler, so Update can invoke Updated without a null
        /// check when no listener is attached.
        /// </summary>
        public static event System.Action Updated = () => { };
        public static event System.Action<bool> Paused = a => { };

        public void OnApplicationPause(bool pause)
        {
            Debug.Log($"Application pause {pause} on {Time.time} seconds");

            if (menuManager == null) return;
            // While the shop menu is open, pause and resume are ignored entirely: no notifications
            // are cancelled or scheduled and nothing is saved.
            if (menuManager.IsOpenedMenu<ShopMenu>()) return;

            // Cleared on both pause and resume, so a pause schedules reminders from scratch and a
            // resume leaves none pending.
            NotificationManager.CancelAllNotifications();

            if (pause == true)
            {
                // Called directly to kill this object's tweens, which also drops a cloud load that
                // a resume scheduled less than 2.5 s earlier.
                OnDisable();

                PlayerPrefs.Save();

                SendNotifications();
            }
            else
            {
                // Targeting the tween at this gameObject lets DOTween.Kill(gameObject) cancel it;
                // when the delay ends, the load runs only if the main menu is open and CloudSaver
                // is not in the middle of a save.
                DOVirtual.DelayedCall(2.5f, () =>
                {
                    if (MenuManager.Instance.IsOpenedMenu<MainMenu>() && !Singleton<CloudSaver>.Instance.savingRightNow)
                        Singleton<CloudSaver>.Instance.Load(false);
                }
                ).SetTarget(gameObject);
            }
        }



        private void Awake()
        {
            // Removing the handlers before adding them keeps each one attached at most once.
            adsManager.OnRewardedVideoStart -= OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded -= OnRewardedVideoEnded;

            adsManager.OnRewardedVideoStart += OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded += OnRewardedVideoEnded;

            PlayerPrefs.SetString("Game.version", BuildConfiguration.CurrentVersion);

            instance = this;

            // Raid id 1 marks a player still on the first raid, so the scripted first raid is
            // chosen.
            if (Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 1)
            {
                startType = GameStartType.FirstRaid;
            }
            else
            {
                startType = GameStartType.NormalStart;
            }

            if(BuildConfiguration.Release)
            {
                fpsDebugLabel.SetActive(false);
            }

            SingletonMonoBehaviour<SoundManager>.Instance.PlayMusic();
        }

        private void Start()
        {
            // The first raid starts only when startType is FirstRaid and the raid id is still at
            // most 1; every other case opens the main menu.
            if(startType == GameStartType.NormalStart || Singleton<PlayerProgressManager>.Instance.CurrentRaidId > 1)
            {
                NormalStart();
            }
            else
            {
                StartFirstRaid();
            }
        }

        void Update()
        {
            Updated();
        }

        public RaidData GetRaidData()
        {
            return raidSession.Data;
        }

        /// <summary>
        /// Replaces any earlier session and passes in the screen and menu managers.
        /// </summary>
        public void InitSession(RaidData data)
        {
            raidSession = new RaidSession(data, screenManager, menuManager);
        }

        public void StartSession()
        {
            raidSession.Start();
        }

        public void EndSession()
        {
            raidSession.End();
        }

        private void OnDestroy()
        {
            adsManager.OnRewardedVideoStart -= OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded -= OnRewardedVideoEnded;
        }

        public void NormalStart()
        {
            menuManager.OpenMenu<MainMenu>();
        }

        public void StartFirstRaid()
        {
            // First throws if there is no location with id 1 or no Trooper mercenary.
            var loc      = Singleton<Locations>.Instance.GetAll().First(l => l.Id == 1);
            var merc     = Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == Mercenarie.MercType.Trooper);
            var monsters = new List<Pair<float, Monster>>();

            // Игрок должен иметь хотя бы 3 монстра для этого рейда
            Singleton<Monsters>.Instance.unlockMonsters1();

            Singleton<Mercenaries>.Instance.EquipStartWeapon(merc.Type, true);

            // Three independent weighted draws from the unlocked monsters for raid 1, so the same
            // type can repeat; the draws rely on unlockMonsters1 having run above.
            for (var i = 0; i < 3; i++)
            {
                var monsterType = Singleton<Monsters>.Instance.GetRandomUnlockedMonsterTypeConsideringWeight(1, null);
                monsters.Add(new Pair<float, Monster>(100f, Singleton<Monsters>.Instance.GetAll().First(m => m.Type == monsterType)));
            }

            InitSession(new RaidData(loc, merc, monsters, null));
            // Works on the session's own data, so it must follow InitSession, which creates
            // raidSession.
            raidSession.Data.UseVideoAdsForReload();

            // The tutorial flag is stored before the loading map menu opens.
            PlayerPrefs.SetInt("Tutorial1.passed", 1);
            menuManager.OpenMenu<LoadingMapMenu>();
        }

        private void OnScreenDeactivated(CommonScreen screen)
        {
            // Only the intro screen ending triggers the music and the start choice; any other
            // screen returns at once.
            if(screen is IntroScreen==false) return;

            SingletonMonoBehaviour<SoundManager>.Instance.PlayMusic();

            if (startType == GameStartType.NormalStart)
            {
                NormalStart();
            }
            else
            {
                StartFirstRaid();
            }
        }

        private void OnApplicationQuit()
        {
            Debug.Log($"Application ending on {Time.time} seconds");
        }

        private void SendNotifications()
        {
            Debug.Log("<color=cyan> Send Notifications </color>");
            if (!NotificationManager.IsEnabled) return;                // если друг запретил то не надо

            // Reminders are set for 1, 3, 7 and 14 days; the longer spans are built by multiplying
            // the tick count of one day.
            var span_1_day = TimeSpan.FromDays(1);
            NotificationManager.SendNotification(
                "notification.launchreminder_1day",
                span_1_day
            );
            NotificationManager.SendNotification(
                "notification.launchreminder_3day",
                TimeSpan.FromTicks(span_1_day.Ticks * 3)
            );
            NotificationManager.SendNotification(
                "notification.launchreminder_7day",
                TimeSpan.FromTicks(span_1_day.Ticks * 7)
            );
            NotificationManager.SendNotification(
                "notification.launchreminder_14day",
                TimeSpan.FromTicks(span_1_day.Ticks * 14)
            );

            // explored ?
            if (Singleton<Spaceship>.Instance.State == Spaceship.SpaceshipState.Exploring)
            {
                // Time left until exploration finishes, measured from the local time now.
                var exploreTimeLeft = Singleton<Spaceship>.Instance.FinishExplorationTime - DateTime.Now;

                NotificationManager.SendNotification(
                    "notification.explorationended",
                    exploreTimeLeft
                    );
            }

            // cloning
            var longest = 0;
            // Finds the longest respawn wait among unlocked mercenaries; if none is waiting,
            // longest stays 0 and both cloning notifications are skipped.
            foreach (var merc in Singleton<Mercenaries>.Instance.GetAllUnlocked())
            {
                int timeLeft = Singleton<Timers>.Instance.secondsTillRespawn(merc.Type);
                if (timeLeft > longest)
                {
                    longest = timeLeft;
                }
            }

            if (longest > 0)
            {
                int speedTimeLeft = Singleton<Timers>.Instance.speedTimeLeft;

                // With a speed boost, the arithmetic treats each boosted second as covering two
                // seconds of respawn. Longest 100 with boost 80: 100 < 160, so the wait becomes 50
                // (integer halving, so 5 becomes 2). Longest 300 with boost 80: 300 ≥ 160, so the
                // wait becomes 300 − 80 = 220.
                if (speedTimeLeft > 0)
                {
                    // немного странноватый но внимательно все проверил и должно работать правильно
                    if (longest < speedTimeLeft * 2) longest /= 2;
                    else longest -= speedTimeLeft;
                    // A separate notice fires when the boost itself runs out.
                    NotificationManager.SendNotification(
                        "notification.cloning_boost",
                        TimeSpan.FromSeconds(speedTimeLeft)
                    );
                }
                NotificationManager.SendNotification(
                    "notification.energyrestored",
                    TimeSpan.FromSeconds(longest)
                );
            }
            Debug.Log("<color=cyan> Time before mercs respawn </color> " + longest + "\nspan = " + span_1_day.TotalMinutes);

        }

        /// <summary>
        /// The ad loading menu opens while other menus stay open; the flag stays true until the
        /// ended callback runs.
        /// </summary>
        private void OnRewardedVideoStart()
        {
            IsRewardVideoShowWaiting = true;
            menuManager.OpenMenuSavingOthers<LoadingAdMenu>();
        }

        /// <summary>
        /// Closes the loading menu and clears the flag whether or not the video succeeded.
        /// </summary>
        private void OnRewardedVideoEnded(bool isSuccess)
        {
            menuManager.CloseMenu<LoadingAdMenu>();
            IsRewardVideoShowWaiting = false;
        }

        private void OnDisable()
        {
            // Passing false kills this object's tweens without completing them, so delayed calls
            // targeted here never fire.
            DOTween.Kill(gameObject, false);
        }
    }
}
