/*
 * Runs a mercenary selection screen. Init binds each icon to a mercenary by position and hooks its
 * press event. Pressing an unlocked icon shows a fade overlay holding a MercenarieCard that is
 * created only once, sets up the arsenal button and registers an Android back handler. Closing the
 * card, through its OnClose callback or a back press, destroys the card, hides the overlay and
 * refreshes each icon's alive state. A coroutine that restarts itself ticks the speed-up countdown
 * once a second. Every entry point that changes timer state calls StopAllCoroutines before
 * restarting that coroutine, so only one countdown loop runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace AlvoRo
{
    public class MercenariesListViewer : MonoBehaviour
    {
        [SerializeField] SpriteHolder unitSpriteHolder;
        [SerializeField] Button raidButton;
        [SerializeField] Button upgradeButton;
        [SerializeField] Image fade;
        [SerializeField] Image selectedMercIcon;
        [SerializeField] Button fadeButton;
        [SerializeField] SpeedUpButton speedUpButton;
        [SerializeField] MercActionsPanel mercActionsPanel;
        [SerializeField] GoldboxShaker goldboxShaker;
        [SerializeField] List<MercIcon> mercIcons;
        [SerializeField] UnityEngine.Object mercenarieCardPrefab;
        [SerializeField] Text speedUpTimerText;
        MercenarieCard mercenarieCard;
        [SerializeField] UnityEngine.Object capsulePrefab;
        /// <summary>
        /// Set only when an unlocked icon is pressed; the raid, upgrade and menu-closed handlers
        /// all look up the mercenary by this type, so before any press it holds the enum's default
        /// value.
        /// </summary>
        Mercenarie.MercType currentMercenarieType;
        IMenuManager menuManager;

        public void Init(IMenuManager manager)
        {
            menuManager = manager;
            // Icons are matched to mercenaries by index, so mercIcons must have at least as many
            // entries as GetAll returns, or indexing throws.
            int it = 0;
            foreach (var merc in Singleton<Mercenaries>.Instance.GetAll())
            {
                mercIcons[it].OnPressed += OnMercPressed;
                mercIcons[it++].Init(merc, merc.IsUnlocked);
            }
        }

        void Start()
        {
            fadeButton.onClick.AddListener(OnBackPressed);
            MenuManager.Instance.MenuClosed += OnMenuClosed;

            // Started by name, as are the restarts in OnSpeedUpButtonPressed and UpdateMercs.
            StartCoroutine("checkSpeedUpTimer");
        }

        public void OnSpeedUpButtonPressed()
        {
            Singleton<Timers>.Instance.setSpeedUpStartTime(DateTime.Now);

            // Stops the running countdown loop before starting a new one, so two loops never tick
            // at once; this also stops any other coroutine on this component.
            StopAllCoroutines();
            StartCoroutine("checkSpeedUpTimer");
        }

        /// <summary>
        /// Each run reads the remaining seconds once and updates the icons and button, then waits
        /// one second and starts a fresh copy of itself instead of looping. For example, with 3
        /// seconds left it shows 3 and reruns a second later with a new reading; at 0 it stops the
        /// button and ends the chain.
        /// </summary>
        IEnumerator checkSpeedUpTimer()
        {
            int secondsLeft = Singleton<Timers>.Instance.speedTimeLeft;

            Singleton<Timers>.Instance.cacheUpTimeNow();
            foreach (var item in mercIcons)
                item.setCapsuleExtra(!item.isAlive && secondsLeft > 0);

            if (secondsLeft <= 0)
            {
                speedUpButton.Stop();
                yield break;
            }

            speedUpButton.SetSeconds(secondsLeft);
            yield return new WaitForSeconds(1);
            StartCoroutine("checkSpeedUpTimer");

        }

        public void UpdateMercs()
        {
            foreach (var icon in mercIcons)
            {
                bool isAlive = Singleton<Timers>.Instance.isMercAlive(icon.MercenarieType);
                icon.isAlive = isAlive;
            }

            // Runs after each card close, refreshing alive flags and restarting the countdown so
            // the capsule extras match the new state.
            SharedPanel.Instance.setVisibleForMoneyBars(true, true);

            StopAllCoroutines();
            StartCoroutine("checkSpeedUpTimer");
        }

        void OnEnable()
        {
            Debug.Log("MercenariesListViewer On Enable");
            // Cancels tweens targeted at this object, including a pending delayed PreHeat call.
            DOTween.Kill(gameObject);
            if (mercenarieCard != null && mercenarieCard.gameObject.activeSelf)
            {
                // Removing before adding keeps the back handler registered only once; this
                // re-registration happens only while a card is open.
                AndroidInputManager.removeEvent(OnBackPressed);
                AndroidInputManager.addEvent(OnBackPressed);
            }
        }

        void addMercenarieCard(Mercenarie merc)
        {
            // At most one card exists at a time; later presses reuse it until a close destroys it.
            if (mercenarieCard != null)
            {
                return;
            }

            var cardInstance = Instantiate(mercenarieCardPrefab as GameObject);
            // Parented under the fade image, so hiding the fade also hides the card.
            cardInstance.transform.SetParent(fade.transform);
            cardInstance.transform.localScale = Vector3.one;
            cardInstance.transform.localPosition = Vector3.zero;

            mercenarieCard = cardInstance.GetComponent<MercenarieCard>();
        }

        void OnMercPressed(Mercenarie merc)
        {
            // Cancels a PreHeat call still pending from an earlier press before a new card setup
            // starts.
            DOTween.Kill(gameObject);

            // Swaps the pressed icon's mercenary for the current instance of the same type, so the
            // card and weapon use the up-to-date record.
            merc = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(merc.Type);

            // A locked mercenary only plays a failure sound; no state changes and no card opens.
            if (!Singleton<Mercenaries>.Instance.IsUnlocked(merc.Type))
            {
                SingletonMonoBehaviour<SoundManager>.Instance.EmptyAttack();
                return;
            }

            SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();

            SharedPanel.Instance.setVisibleForArsenalButton(true, true);

            currentMercenarieType = merc.Type;

            Weapon weapon = Singleton<GlobalInventory>.Instance.GetActualWeaponNew(merc);
            // Ensures the mercenary's current weapon is in the inventory before the arsenal button
            // is set up with it.
            if (!Singleton<GlobalInventory>.Instance.haveWeapon(weapon.Type))
            {
                Singleton<GlobalInventory>.Instance.AddWeapon(weapon.Type, false);
            }

            ArsenalButton.Instance.Init(weapon, Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == currentMercenarieType),
                menuManager, false);

            fade.gameObject.SetActive(true);
            addMercenarieCard(merc);
            AndroidInputManager.removeEvent(OnBackPressed);
            AndroidInputManager.addEvent(OnBackPressed);
            mercenarieCard.gameObject.transform.localScale = Vector3.one;
            mercenarieCard.reset();
            mercenarieCard.Init(merc, false);
            // PreHeat runs half a second later and checks for null, because the card may be
            // destroyed by then. Targeting gameObject lets the DOTween.Kill calls cancel it.
            DOVirtual.DelayedCall(0.5f, () => { if (mercenarieCard != null) mercenarieCard.PreHeat(); }).SetTarget(gameObject);
            mercenarieCard.gameObject.SetActive(true);
            // Reassigned on every press, so closing the card from inside always routes back to
            // OnMercClosed.
            mercenarieCard.OnClose = OnMercClosed;

            selectedMercIcon.gameObject.SetActive(false);
        }

        void OnMercClosed()
        {
            UpdateMercs();
            if (mercenarieCard != null)
                Destroy(mercenarieCard.gameObject);
            mercenarieCard = null;
            HideMercPanel();
            AndroidInputManager.removeEvent(OnBackPressed);
        }

        void OnRaidButtonClicked()
        {
            HideMercPanel();
            (menuManager.OpenMenu<RaidMenu>() as RaidMenu)
                .SetMercenarie(Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == currentMercenarieType));

            SharedPanel.Instance.setVisibleForArsenalButton(false, true);
        }

        void OnUpgradeClicked()
        {
            (menuManager.OpenMenu<MercenarieMenu>() as MercenarieMenu).SetMerc(currentMercenarieType);
        }

        void OnBackPressed()
        {
            // Back presses are ignored while the overlay is hidden, so a stray handler call does
            // nothing.
            if (!fade.gameObject.activeSelf)
            {
                return;
            }

            SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();
            HideMercPanel();
            UpdateMercs();
            if (mercenarieCard != null)
                Destroy(mercenarieCard.gameObject);
            mercenarieCard = null;
        }

        void OnMenuClosed(CommonMenu menu)
        {
            // Only closing the upgrade menu refreshes the actions panel label, since upgrades can
            // change the selected mercenary.
            if (menu is MercenarieMenu)
            {
				mercActionsPanel.UpdateLabel(Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == currentMercenarieType));
            }
        }

        void HideMercPanel()
        {
            fade.gameObject.SetActive(false);
            SharedPanel.Instance.setVisibleForArsenalButton(false, true);
        }

        void OnDisable()
        {
            DOTween.Kill(gameObject);
        }

        void OnDestroy()
        {
            if (menuManager != null)
            {
                menuManager.MenuClosed -= OnMenuClosed;
            }

            DOTween.Kill(gameObject);
        }

        public void MainMenuDestroyed()
        {
            // Detaches the card's callback so a later close no longer calls OnMercClosed on this
            // viewer.
            if (mercenarieCard != null)
            {
                mercenarieCard.OnClose = null;
            }
        }
    }
}
