/*
 * Shows one panel per daily reward and lets the player take the current one. Both buttons and the
 * platform back handler take the reward and close the menu. Panels are built once in Start and
 * refreshed from DailyRewards after each take.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class DailyRewardMenu : CommonMenu
    {
        #region serialized fields

        [SerializeField]
        private Button takeRewardButton;

        [SerializeField]
        private Button altBackButton;

        [SerializeField]
        private DailyRewardPanel dailyRewardPrefab;

        [SerializeField]
        private Transform rewardsParent;

        #endregion

        #region non serialized fields

        private AdsManager adsManager;
        private List<DailyRewardPanel> rewardPanels;
        #endregion

        private void Start()
        {
            adsManager = blackboard.GetObject<AdsManager>();
            takeRewardButton.onClick.AddListener(OnTakeRewardButtonClicked);
            altBackButton.onClick.AddListener(OnTakeRewardButtonClicked);
            InitRewards();            
        }

        #region native methods

        protected override void OnEnable()
        {
            base.OnEnable();
            AndroidInputManager.addEvent(OnTakeRewardButtonClicked);            
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            AndroidInputManager.removeEvent(OnTakeRewardButtonClicked);            
        }

        private void OnTakeRewardButtonClicked()
        {
            Singleton<DailyRewards>.Instance.TakeReward();
            UpdateRewards();
            // Unregistered before closing, so the handler is gone even before OnDisable runs.
            AndroidInputManager.removeEvent(OnTakeRewardButtonClicked);
            menuManager.CloseMenu<DailyRewardMenu>();
        }

        private void InitRewards()
        {
            // Panels already exist, so only their states are refreshed.
            if (rewardPanels != null)
            {
                UpdateRewards();
                return;
            }

            rewardPanels = new List<DailyRewardPanel>();
            foreach (var r in Singleton<DailyRewards>.Instance.rewards)
            {
                var newView = Instantiate(dailyRewardPrefab);
                // worldPositionStays false keeps the prefab's local layout under the new parent.
                newView.transform.SetParent(rewardsParent, false);
                newView.Init(r.X, r.Y);
                rewardPanels.Add(newView);
            }
            UpdateRewards();
        }

        private void UpdateRewards()
        {
            var canTakeReward = Singleton<DailyRewards>.Instance.CanTakeReward();
            var nextReward = Singleton<DailyRewards>.Instance.nextRewardId;

            int i = 0;
            foreach (var reward in rewardPanels)
            {                
                // The first flag is set for panels before nextRewardId. The second is set only for
                // the panel at nextRewardId, and only when a reward can be taken. With
                // nextRewardId 2, panels 0 and 1 get the first flag and panel 2 is the available
                // one.
                reward.UpdateState(i < nextReward, i == nextReward && canTakeReward);
                i++;
            }
        }

        #endregion
    }
}
