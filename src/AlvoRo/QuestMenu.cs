/*
 * Shows the current quests, one panel for each entry of Quests.ActualQuests by index, and
 * re-initializes every panel after a reward is claimed. The OK button, the alternate back button
 * and the Android back key all close the menu. A tutorial object appears only on the first visit,
 * which is recorded in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class QuestMenu : CommonMenu
    {
		[SerializeField]
		private Button buttonOk;
		[SerializeField]
		private Button altBackButton;

		[SerializeField]
		private QuestPanel[] questPanels;

		[SerializeField]
		private GameObject tutorialQuest;

        private void Start()
        {
			buttonOk.onClick.AddListener(OnButtonOkClicked);
			altBackButton.onClick.AddListener(OnButtonOkClicked);
			foreach (var questPanel in questPanels)
			{
				questPanel.OnRewardGained += OnRewardGained;
			}

			// The flag is written before the tutorial is shown, so the tutorial appears only once
			// across sessions.
			if(PlayerPrefs.GetInt("TutorialQuest.passed",0) == 0)
			{
				PlayerPrefs.SetInt("TutorialQuest.passed", 1);
				tutorialQuest.SetActive(true);
			}
			
			// Panels map to ActualQuests by index, so the list needs at least as many entries as
			// there are panels.
			for (var i = 0; i < questPanels.Length; i++)
			{
				var questPanel = questPanels[i];
				var quest = Singleton<Quests>.Instance.ActualQuests[i];
				questPanel.Init(quest);
			}
        }

		protected override void OnEnable()
		{
			base.OnEnable();
            AndroidInputManager.addEvent(OnButtonOkClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
            AndroidInputManager.removeEvent(OnButtonOkClicked);
		}

		private void OnButtonOkClicked()
		{
			menuManager.CloseMenu<QuestMenu>();
		}

		/// <summary>
		/// After the reward is granted, all panels are re-read from ActualQuests so they show the
		/// list as it stands afterward.
		/// </summary>
		private void OnRewardGained(Quest quest)
		{
			Debug.Log(quest + " quest OnRewardGained");
			Singleton<Quests>.Instance.GainRewardForQuest(quest);
			for (var i = 0; i < questPanels.Length; i++)
			{
				var questPanel = questPanels[i];
				var actualQuest = Singleton<Quests>.Instance.ActualQuests[i];
				questPanel.Init(actualQuest);
			}
		}
    }
}
