/*
 * Shows one mercenary's upgrade screen: portrait, health, three perk icons and an upgrade button
 * with its credit cost. SetMerc must run before Start, since Start reads the chosen mercenary to
 * init the perk icons, the arsenal button, the name and the portrait. Selecting a perk fills the
 * name, description and value texts, moves the highlight border and refreshes the upgrade button.
 * Buying spends credits, raises the perk level, reports to quests and achievements, and replays
 * the selection so each text shows the new level. The back buttons and the Android back key close
 * the menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class MercenarieMenu : CommonMenu
    {
        [SerializeField]
        private Image mercIcon;
        [SerializeField]
        private Image buyButtonBg;
        [SerializeField]
        private SpriteHolder mercSpHolder;

        [SerializeField]
        private PerkIcon healthPerk;
        [SerializeField]
        private PerkIcon armorPerk;
        [SerializeField]
        private PerkIcon critPerk;

        [SerializeField]
        private GameObject upgradeButtonGroup;

        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button altBackButton;

        [SerializeField]
        private Button upgradeButton;

        [SerializeField]
        private Text mercenarieName;
        [SerializeField]
        private Text perkName;
        [SerializeField]
        private Text upgradeDesc;
        [SerializeField]
        private Text upgradeCost;
        [SerializeField]
        private Text upgradeValue;

        [SerializeField]
        private Text mercHealth;

        [SerializeField]
        private ParticleSystem upgradeParticleSystem;

        [SerializeField]
        private GameObject tutorialUpgrade;

        [SerializeField]
        private Sprite activeButtonBg;
        [SerializeField]
        private Sprite inactiveButtonBg;

        /// <summary>
        /// Set by SetMerc; null until then.
        /// </summary>
        private Mercenarie currentMercenarie;
        /// <summary>
        /// The perk currently shown; OnPerkClicked sets it and the upgrade code reads it.
        /// </summary>
        private Perks.PerkType currentPerk;

        public void SetMerc(Mercenarie.MercType merc)
        {
            // Takes the first mercenary of the given type; First throws if there is none.
            currentMercenarie = Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == merc);
        }

        private void Start()
        {
            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            upgradeButton.onClick.AddListener(OnUpgradeButtonClicked);

            SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0f, 0.05f, true);
            healthPerk.OnPerkPressed += OnPerkClicked;
            armorPerk.OnPerkPressed += OnPerkClicked;
            critPerk.OnPerkPressed += OnPerkClicked;

            // The upgrade tutorial shows only on the first visit. The flag is saved before showing
            // it, so the tutorial won't return even if the menu closes early.
            if (PlayerPrefs.GetInt("TutorialUpgrade.passed", 0) == 0)
            {
                PlayerPrefs.SetInt("TutorialUpgrade.passed", 1);
                tutorialUpgrade.SetActive(true);
            }

            // Icon fields map to perk types by position: armorPerk shows WeaponBonus and critPerk
            // shows SkillCooldown, matching the switches below.
            healthPerk.Init(Perks.PerkType.Health, currentMercenarie);
            armorPerk.Init(Perks.PerkType.WeaponBonus, currentMercenarie);
            critPerk.Init(Perks.PerkType.SkillCooldown, currentMercenarie);

            ArsenalButton.Instance.Init(Singleton<GlobalInventory>.Instance.GetActualWeaponNew(currentMercenarie),
                                              currentMercenarie, menuManager, false);
                                               
            mercenarieName.text = Singleton<LocalizationManager>.Instance.Get("class." + currentMercenarie.Type.ToString().ToLower());
            mercIcon.sprite = mercSpHolder.GetSprite("unit_" + currentMercenarie.Type.ToString().ToLower()+currentMercenarie.spriteIndex);
            mercIcon.SetNativeSize();
            
            UpdateHealth();
            // Starts with Health selected, which also sets up the upgrade button.
            OnPerkClicked(Perks.PerkType.Health);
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

        private void UpdateUpgradeButton()
        {
            // At the perk's maximum level the whole button group is hidden and no cost is looked
            // up. Otherwise the cost of the next step is Costs[perk][current level], so level 2
            // reads the third entry.
            if (currentMercenarie.PerkLevels[currentPerk] == Singleton<Perks>.Instance.GetPerkMaxLevel(currentPerk))
            {
                upgradeButtonGroup.gameObject.SetActive(false);
                return;
            }

            var perkCost = Singleton<Perks>.Instance.Costs[currentPerk][currentMercenarie.PerkLevels[currentPerk]];
            upgradeButtonGroup.gameObject.SetActive(true);
			// The background only changes the look; the button stays clickable, and
			// OnUpgradeButtonClicked checks credits again.
			UpdateButtonState(Singleton<Credits>.Instance.Value >= perkCost);
            upgradeCost.text = perkCost.ToString();
        }

        private void OnPerkClicked(Perks.PerkType perk)
        {
            if (perk == Perks.PerkType.Health)
            {
                perkName.text = Singleton<LocalizationManager>.Instance.Get("perk.health");
                upgradeDesc.text = Singleton<LocalizationManager>.Instance.Get("perk.health.desc");

                // Health and WeaponBonus show the value from Perks at the current level with a
                // points label. SkillCooldown shows the mercenary's SkillRepeatChance as a
                // percent, so 0.125 becomes 12.5%.
                upgradeValue.text = " +" + Singleton<Perks>.Instance.GetActualValue(perk, currentMercenarie.PerkLevels[perk]) +" " + Singleton<LocalizationManager>.Instance.Get("ui.upgrade.pt");
            }

            if (perk == Perks.PerkType.WeaponBonus)
            {
                // Weapon and skill perk texts are per mercenary type, with keys built from the
                // lower-case type name plus 1 or 2.
                perkName.text = Singleton<LocalizationManager>.Instance.Get("perk." + currentMercenarie.Type.ToString().ToLower() + "1");
                upgradeDesc.text = Singleton<LocalizationManager>.Instance.Get("perk." + currentMercenarie.Type.ToString().ToLower() + "1.desc");

                upgradeValue.text = " +" + Singleton<Perks>.Instance.GetActualValue(perk, currentMercenarie.PerkLevels[perk]) +" " + Singleton<LocalizationManager>.Instance.Get("ui.upgrade.pt");
            }

            if (perk == Perks.PerkType.SkillCooldown)
            {
                perkName.text = Singleton<LocalizationManager>.Instance.Get("perk." + currentMercenarie.Type.ToString().ToLower() + "2");
                upgradeDesc.text = Singleton<LocalizationManager>.Instance.Get("perk." + currentMercenarie.Type.ToString().ToLower() + "2.desc");

                upgradeValue.text = currentMercenarie.SkillRepeatChance.ToString("##0.##%");
            }

            // Stored after the texts but before UpdateUpgradeButton, which reads it.
            currentPerk = perk;

            // All borders are cleared, then only the selected icon's border is set.
            healthPerk.SetBorder(false);
            armorPerk.SetBorder(false);
            critPerk.SetBorder(false);

            switch (perk)
            {
                case Perks.PerkType.Health:
                    healthPerk.SetBorder(true);
                    break;
                case Perks.PerkType.SkillCooldown:
                    critPerk.SetBorder(true);
                    break;
                case Perks.PerkType.WeaponBonus:
                    armorPerk.SetBorder(true);
                    break;
                default:
                    break;
            }

            UpdateUpgradeButton();
        }

        private void OnBackButtonClicked()
        {
            menuManager.CloseMenu<MercenarieMenu>();
        }

        private void OnUpgradeButtonClicked()
        {
            // Repeats the max-level check from UpdateUpgradeButton, so no cost is read or spent at
            // max level.
            if (currentMercenarie.PerkLevels[currentPerk] == Singleton<Perks>.Instance.GetPerkMaxLevel(currentPerk))
                return;

            var perkCost = Singleton<Perks>.Instance.Costs[currentPerk][currentMercenarie.PerkLevels[currentPerk]];
            var icon = GetCurrentPerkIcon();

            // A blocked perk icon stops the upgrade without any sound, unlike a lack of credits.
            if (icon.IsBlocked)
                return;
                
            if (Singleton<Credits>.Instance.Value >= perkCost)
            {
                // The level is raised before credits are spent, and both use the cost read above
                // at the old level.
                Singleton<Mercenaries>.Instance.UpgradePerk(currentMercenarie.Type, currentPerk);
                Singleton<Credits>.Instance.SpendCredits(perkCost, "UpgradeMercenarie", false);
                // Reselecting the same perk redraws the texts and the button for the new level and
                // cost.
                OnPerkClicked(currentPerk);
                Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.UpgradeMercenarie, 1);
                Singleton<AchievManager>.Instance.RegisterMercUpgrade();

                healthPerk.Refresh();
                armorPerk.Refresh();
                critPerk.Refresh();
                SingletonMonoBehaviour<SoundManager>.Instance.Upgrade();

                UpdateHealth();

                // The particle burst is moved onto the upgraded icon and cleared before playing,
                // so a quick second upgrade starts fresh.
                icon.WhiteFeedback();
                upgradeParticleSystem.transform.position = icon.transform.position;
                upgradeParticleSystem.Clear();
                upgradeParticleSystem.Play();
            }
            else
            {
                // Not having enough credits only plays a miss sound.
                SingletonMonoBehaviour<SoundManager>.Instance.MissAttack();
            }
        }

        private PerkIcon GetCurrentPerkIcon()
        {
            switch (currentPerk)
            {
                case Perks.PerkType.Health:
                    return healthPerk;
                case Perks.PerkType.SkillCooldown:
                    return critPerk;
                case Perks.PerkType.WeaponBonus:
                    return armorPerk;
                default:
                    // Other perk types have no icon here and give null.
                    return null;
            }
        }

        private void UpdateHealth()
        {
            mercHealth.text = currentMercenarie.Health.ToString();
        }

		private void UpdateButtonState(bool active)
        {
			buyButtonBg.sprite = active ? activeButtonBg : inactiveButtonBg;
		}
    }
}
