/*
 * Shows a pop-up each time a quest completes and keeps the main menu's red label on whenever any
 * current quest is completed. A completion event refreshes the label and then either starts the
 * show coroutine or, if one is already running, queues the quest. The coroutine fades in a shadow,
 * slides the panel to panelFinalY, waits, slides it back while fading out, and then passes the
 * next queued quest to the same handler, so pop-ups play one at a time in completion order.
 * Opening the main menu or closing the quest menu also refreshes the label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class QuestCompleteNotification : MonoBehaviour
    {
        [SerializeField] MenuManager menuManager = null;
        [SerializeField] Image shadow = null;
        [SerializeField] GameObject notificationPanel = null;
        [SerializeField] Text questDesc = null;

        [SerializeField] float shadowAppearTimeInSeconds;
        [SerializeField] float showTimeInSeconds;
        [SerializeField] float panelLifeTimeInSeconds;
        [SerializeField] float hideTimeInSeconds;

        [SerializeField] float panelDefaultY;
        [SerializeField] float panelFinalY;

        List<Quest> questsToShow;
        Image redLabel;

        bool isShowing = false;

        //метод проверяет, есть ли выполненные квесты
        public void UpdateLabelState()
        {
            //меню может быть не инициализированным
            MainMenu mainMenu = menuManager.GetOpenedMenu<MainMenu>() as MainMenu;
            // When no MainMenu is open, the label is left as it was.
            if (mainMenu == null)
            {
                return;
            }
            else
            {
                redLabel = mainMenu.questNotificationLabel;
                if (redLabel == null)
                {
                    return;
                }
            }

            // The first completed quest turns the label on and stops the loop; the label is hidden
            // only when no quest is completed, including when the list is empty.
            foreach (Quest q in Singleton<Quests>.Instance.ActualQuests)
            {
                if (q.IsCompleted)
                {
                    redLabel.gameObject.SetActive(true);
                    return;
                }
            }
            redLabel.gameObject.SetActive(false);
        }
            
        /// <summary>
        /// Subscribes three handlers that OnDestroy removes, so each panel instance is hooked to
        /// the quest and menu events exactly once.
        /// </summary>
        private void Awake()
        {
            questsToShow = new List<Quest>();

            Singleton<Quests>.Instance.OnQuestCompleted += OnQuestCompleted;
            menuManager.MenuOpened += OnMenuOpened;
            menuManager.MenuClosed += OnMenuClosed;
        }

        void OnQuestCompleted(Quest quest)
        {
            UpdateLabelState();

            if (isShowing)
            {
                // Queued quests get their description later, when the coroutine hands them back to
                // this method.
                questsToShow.Add(quest);
                return;
            }

            // The text is set here because the coroutine never touches it.
            questDesc.text = QuestPanel.GetQuestDescription(quest);

            StartCoroutine(ProcessShowNotification());
        }

        void OnMenuOpened(CommonMenu menu)
        {
            if(menu is MainMenu)
            {
                UpdateLabelState();
            }
        }

        void OnMenuClosed(CommonMenu menu)
        {
            if(menu is QuestMenu)
                UpdateLabelState();
        }

        IEnumerator ProcessShowNotification()
        {
            isShowing = true;

            // Clears tweens left from an earlier run, such as a fade cut short when the object was
            // disabled, because they share this target.
            DOTween.Kill(gameObject);

            shadow.gameObject.SetActive(true);
            shadow.DOFade(1, shadowAppearTimeInSeconds).SetTarget(gameObject);

            SingletonMonoBehaviour<SoundManager>.Instance.QuestComplete();

            Tweener move = notificationPanel.transform.DOLocalMoveY(panelFinalY, showTimeInSeconds).SetTarget(gameObject);

            yield return move.WaitForCompletion();

            // The panel stays fully shown for panelLifeTimeInSeconds after its slide-in ends.
            yield return new WaitForSeconds(panelLifeTimeInSeconds);

            move = notificationPanel.transform.DOLocalMoveY(panelDefaultY, hideTimeInSeconds).SetTarget(gameObject);
            // The fade-out uses the appear duration, while the wait below follows only the
            // slide-out, so the shadow is switched off as soon as the move ends.
            shadow.DOFade(0, shadowAppearTimeInSeconds).SetTarget(gameObject);

            yield return move.WaitForCompletion();

            shadow.gameObject.SetActive(false);

            // The flag is cleared before the next quest is taken, so the handler starts a new run
            // instead of queueing it again.
            isShowing = false;

            if (questsToShow.Count > 0)
            {
                Quest q = questsToShow[0];
                // Taking index 0 keeps the queue first-in, first-out.
                questsToShow.RemoveAt(0);

                OnQuestCompleted(q);
            }
        }

        private void OnDisable()
        {
            // The pop-up's coroutine stops with the object, so the next completed quest shows.
            isShowing = false;
            DOTween.Kill(this.gameObject);
        }

        void OnDestroy()
        {
            Singleton<Quests>.Instance.OnQuestCompleted -= OnQuestCompleted;
            menuManager.MenuOpened -= OnMenuOpened;
            menuManager.MenuClosed -= OnMenuClosed;

            DOTween.Kill(this.gameObject);
        }
    }
}
