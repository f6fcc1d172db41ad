/*
 * Runs one raid from the map to the result menu. The constructor creates the map controller and
 * listens for battle starts and the map finish. Start shows the map screen and generates the map.
 * A battle start opens a loading menu whose midpoint swaps the map screen for the battle screen. A
 * battle end either finishes the raid after a boss fight or loads back to the map and completes
 * the ambush room. Finishing and dying both add the raid's counters to the global stats before
 * opening their menus. End removes the subscriptions and deactivates both screens.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;

namespace AlvoRo
{
    public class RaidSession
    {
        private RaidData raidData;
        private ScreenManager screenManager;
        private MenuManager menuManager;
        private MapController mapController;
        private BattleController battleController;

        private MapViewer mapScreen;
        private BattleViewer battleScreen;

        /// <summary>
        /// Experience at raid start, subtracted later to get ExpGained.
        /// </summary>
        private int expOnEnter;

        public RaidSession(RaidData data, ScreenManager scrManager, MenuManager mnManager)
        {
            raidData = data;
            screenManager = scrManager;
            menuManager = mnManager;
            mapController = new MapController(data);
            mapController.OnBattleStarted += OnBattleStarted;
            mapController.OnMapFinished += OnMapFinished;

            expOnEnter = data.CurrentMerc.ExpCurrent;
        }

        public RaidData Data { get { return raidData; } }

        public void Start()
        {
            mapScreen = screenManager.ActivateScreen<MapViewer>() as MapViewer;
            mapController.Init(mapScreen);
            mapController.ShowMap();            
            
            // The last death time is set to now at the start. It is reset to MinValue on
            // completion and set to now again on death.
            Singleton<Timers>.Instance.setLastDeathTime(raidData.CurrentMerc.Type, DateTime.Now);

            AchievManager.readyToSync = false;
            PlayerProfile.readyToShowRateWindow = false;
        }
        public void End()
        {
            mapController.OnBattleStarted -= OnBattleStarted;
            mapController.OnMapFinished -= OnMapFinished;
            screenManager.DeactivateScreen<BattleViewer>();
            screenManager.DeactivateScreen<MapViewer>();
        }

        private void OnBattleStarted(int roomId, List<Monster.MnType> panels)
        {
            // A battle start that arrives while the loading menu is already open is ignored.
            if (menuManager.IsOpenedMenu<LoadingBattleMenu>())
                return;

            // A new BattleController is made for each battle. Its handlers are removed again in
            // OnMiddleMapLoaded.
            battleController = new BattleController(raidData, panels);
            battleController.OnBattleEnded += OnBattleEnded;
			battleController.PlayerDied += OnPlayerDied;

            var loading = menuManager.OpenMenu<LoadingBattleMenu>() as LoadingBattleMenu;
            loading.Init(false);
            loading.OnMiddleLoading += OnMiddleBattleLoaded;
            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);
            SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.15f, true);
        }
        private void OnBattleEnded()
        {
			// After a boss battle, winning ends the raid instead of going back to the map.
			if (raidData.bossRoomEntered) 
			{
				OnMapFinished();
				return;
			}

            var loading = menuManager.OpenMenu<LoadingBattleMenu>() as LoadingBattleMenu;
            loading.Init(true);
            loading.OnMiddleLoading += OnMiddleMapLoaded;
            DOVirtual.DelayedCall(0.55f, delegate 
            {
                SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
                SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0f, 0.2f, true);
            }).SetTarget(SharedPanel.Instance.gameObject); 
            // The ambush room is completed immediately, while the loading transition back to the
            // map is still running.
            mapController.CompleteLastAmbushRoom(); 
        }
        private void OnMapFinished()
        {
            Singleton<StatManager>.Instance.TotalKills += raidData.MonstersKilled;
            Singleton<StatManager>.Instance.TotalRoomsExplored += raidData.RoomsExplored;
            // Example: 40 gathered money gives a maximum of 120.
            raidData.MoneyMaxCanGather = raidData.MoneyGathered * 3;
            
            // The multiplier is 0 if neither total is reached, 1 if either all monsters are killed
            // or all rooms explored, and 2 if both. Example: 50 gathered with both totals reached
            // adds 100 credits and records 100 more gathered money.
            int multiplier = 0;
            if (raidData.MonstersKilled == raidData.MonstersCount ||
                raidData.RoomsExplored == raidData.RoomsCount)
                multiplier = 1;
            if (raidData.MonstersKilled == raidData.MonstersCount &&
                raidData.RoomsExplored == raidData.RoomsCount)
                multiplier = 2;
            
            int money = raidData.MoneyGathered * multiplier;

            raidData.ExpGained = raidData.CurrentMerc.ExpCurrent - expOnEnter;
            if (money > 0)
            {
                Singleton<Credits>.Instance.Value += money;
                raidData.IncreaseMoneyGathered(money);
            }

            (menuManager.OpenMenu<LevelCompleteMenu>() as LevelCompleteMenu).SetGoldboxChance(raidData.CurrentLocation.GoldboxChance);

            Singleton<Timers>.Instance.setLastDeathTime(raidData.CurrentMerc.Type, DateTime.MinValue);

            Singleton<AchievManager>.Instance.checkSyncIsNeeded();
        }
		private void OnPlayerDied()
		{
			Singleton<StatManager>.Instance.TotalKills += raidData.MonstersKilled;
			Singleton<StatManager>.Instance.TotalRoomsExplored += raidData.RoomsExplored;
			// The death path sets the same statistics but gives no money bonus.
			raidData.MoneyMaxCanGather = raidData.MoneyGathered * 3;
            raidData.ExpGained = raidData.CurrentMerc.ExpCurrent - expOnEnter;
            menuManager.OpenMenu<GameOverMenu>();

            Singleton<Timers>.Instance.setLastDeathTime(raidData.CurrentMerc.Type, DateTime.Now);
            
            Singleton<AchievManager>.Instance.checkSyncIsNeeded();
            Singleton<CloudSaver>.Instance.Save();
        }
        private void OnMiddleBattleLoaded()
        {
            (menuManager.GetOpenedMenu<LoadingBattleMenu>() as LoadingBattleMenu).OnMiddleLoading -= OnMiddleBattleLoaded;
            // Removing itself makes this handler run only once per loading menu.
            raidData.UnfreezeAllWeapons();
            raidData.UpdateWeapons();
            // The map screen is only hidden, so its state survives the battle.
            mapScreen.gameObject.SetActive(false);
            battleController.Init(screenManager.ActivateScreen<BattleViewer>() as BattleViewer);
        }
        private void OnMiddleMapLoaded()
        {
            (menuManager.GetOpenedMenu<LoadingBattleMenu>() as LoadingBattleMenu).OnMiddleLoading -= OnMiddleMapLoaded;
            screenManager.DeactivateScreen<BattleViewer>();
            mapScreen.gameObject.SetActive(true);
            battleController.OnBattleEnded -= OnBattleEnded;
            battleController.PlayerDied -= OnPlayerDied;
        }
    }
}
