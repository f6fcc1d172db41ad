/*
 * A purchase dialog in one of two modes: ammo of a given type paid with credits, or healing paid
 * with DNA. The caller picks the mode with InitAmmo or InitHeal, which fill the description, icon,
 * count and cost and mark the buy button as affordable or not. The result goes out through
 * OnTerminalClosed, true when the buy button is pressed and the player can pay and false on back;
 * nothing here deducts currency. An unaffordable purchase opens ShopMenu instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class TerminalMenu : CommonMenu
    {
        [SerializeField]
        Button backButton;
        [SerializeField]
        Button altBackButton;
        [SerializeField]
        Button buyButton;
        [SerializeField]
        Text desc;
        [SerializeField]
        Text buyCost;
        [SerializeField]
        Text availableCount;
        [SerializeField]
        Image contentIcon;
        [SerializeField]
        Image buyButtonBg;
        [SerializeField]
        SpriteHolder itemSpHolder;
        [SerializeField]
        Sprite activeButtonBg;
        [SerializeField]
        Sprite inactiveButtonBg;
        [SerializeField]
        Image buyIcon;
        [SerializeField]
        Sprite creditIcon;
        [SerializeField]
        Sprite dnaIcon;

        /// <summary>
        /// Starts as an empty handler so invoking it with no subscribers does not throw.
        /// </summary>
        public event Action<bool> OnTerminalClosed = (a) => { };

        TerminalMode currentMode;
        IngameItem.ItType currentAmmo;

        void Start()
        {
            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            buyButton.onClick.AddListener(OnBuyButtonClicked);
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);

        }

        public void InitAmmo(IngameItem.ItType ammoType)
        {
            currentMode = TerminalMode.Ammo;
            currentAmmo = ammoType;

            desc.text = Singleton<LocalizationManager>.Instance.Get("ui.terminal.buyammo");

            contentIcon.sprite = itemSpHolder.GetSprite("item_" + currentAmmo.ToString().ToLower());
            contentIcon.SetNativeSize();

            // Shows the ammo amount Items reports for this type.
            availableCount.text = Singleton<Items>.Instance.GetAmmoValue(currentAmmo).ToString();

            UpdateButtonState(GetCurrentCost());
        }

        public void InitHeal()
        {
            currentMode = TerminalMode.Health;

            desc.text = Singleton<LocalizationManager>.Instance.Get("ui.terminal.restorehealth");

            contentIcon.sprite = itemSpHolder.GetSprite("item_medkit");
            contentIcon.SetNativeSize();

            // Healing has no count, so the label is cleared.
            availableCount.text = String.Empty;

            UpdateButtonState(GetCurrentCost());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        void OnBackButtonClicked()
        {
            {
                OnTerminalClosed(false);
            }
        }

        void OnBuyButtonClicked()
        {
            int cost = GetCurrentCost();

            // The currency is chosen by mode: credits for ammo, DNA for healing.
            if ((currentMode == TerminalMode.Ammo && cost <= Singleton<Credits>.Instance.Value) ||
                (currentMode == TerminalMode.Health && cost <= Singleton<DNAs>.Instance.Value))
            {
                OnTerminalClosed(true);
            }
            else
            {
                SingletonMonoBehaviour<SoundManager>.Instance.MissAttack();
                // Passes 1 for ammo and 0.5 for health, with the source tag "TerminalAmmo" or
                // "TerminalHealth".
                var moneyBlink =(currentMode == TerminalMode.Ammo) ? 1f : 0.5f;
                ShopMenu.CreateFrom("Terminal"+currentMode.ToString(), null, moneyBlink).OnClose = () => {
                        SharedPanel.Instance.setVisibleForArsenalButton(true,true, 0f, 0.05f, true);
                    };
            }
        }

        /// <summary>
        /// Until an Init method runs, currentMode keeps its default of Ammo.
        /// </summary>
        int GetCurrentCost()
        {
            if (currentMode == TerminalMode.Ammo)
            {
                return Singleton<AmmoTerminalData>.Instance.AmmoCosts[currentAmmo];
            }

            return Singleton<GlobalParamsManager>.Instance.HealTerminalDnaCost;
        }

        void UpdateButtonState(int cost)
        {
            buyCost.text = cost.ToString();
            // Affordability is checked only when an Init method runs, not when currency changes
            // later.
            bool affordable = (currentMode == TerminalMode.Ammo)
                ? cost <= Singleton<Credits>.Instance.Value
                : cost <= Singleton<DNAs>.Instance.Value;
            buyButtonBg.sprite = affordable ? activeButtonBg : inactiveButtonBg;

            buyIcon.sprite = (currentMode == TerminalMode.Ammo) ? creditIcon : dnaIcon;
        }

        public enum TerminalMode
        {
            Ammo,
            Health
        }
    }
}
