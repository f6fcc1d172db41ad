/*
 * Shows a monster's details: portrait, name, health and damage scaled for LevelNumber by
 * DifficultyManager, and one icon with a description for each ability. The caller must set monster
 * and LevelNumber before Start reads them. The back button or the Android back key closes the
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class MonsterInfoMenu : CommonMenu
    {
        [SerializeField]
        private Text monsterName;
        [SerializeField]
        private Text monsterHealth;
        [SerializeField]
        private Text monsterDamage;
        [SerializeField]
        private Image monsterIcon;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private SpriteHolder monsterSpHolder;
        [SerializeField]
        private SpriteHolder abilitySpHolder;

        [SerializeField]
        private Text[] abilityDescs;
        [SerializeField]
        private Image[] abilityIcons;

        [SerializeField]
        private Text monsterNoAbilities;

        [SerializeField]
        private GameObject abilitiesGroup;

        public Monster monster;

        /// <summary>
        /// The level passed to DifficultyManager to scale health and damage; it defaults to 0 if
        /// never set.
        /// </summary>
        public int LevelNumber { get; set; }

        private void Start()
        {
            backButton.onClick.AddListener(OnBackButtonClicked);

            monsterIcon.sprite = monsterSpHolder.GetSprite("unit_" + monster.Type.ToString().ToLower());
            monsterIcon.SetNativeSize();

            monsterName.text = Singleton<LocalizationManager>.Instance.Get("monster." + monster.Type.ToString().ToLower());
            monsterHealth.text = Singleton<DifficultyManager>.Instance.ModifiedHealth(monster.Health, LevelNumber).ToString();
            monsterDamage.text = Singleton<DifficultyManager>.Instance.ModifiedDamage(monster.Damage, LevelNumber).ToString();
            // All icons are hidden first, then one is shown per ability in order, so unused slots
            // stay hidden.
            foreach (var icon in abilityIcons)
            {
                icon.gameObject.SetActive(false);
            }
            int i = 0;
            foreach (var ability in monster.Abilities)
            {
                // Ability i fills slot i; i is advanced only after the sprite is set.
                abilityIcons[i].gameObject.SetActive(true);
                abilityDescs[i].text = Singleton<LocalizationManager>.Instance.Get("ability." + ability.ToString().ToLower());
                // The description key is "ability." and the sprite name is "icon_ability_", each
                // followed by the lower-case ability name.
                abilityIcons[i++].sprite = (abilitySpHolder.GetSprite("icon_ability_" + ability.ToString().ToLower()));
            }
            // With no abilities, the whole group is hidden and a no-abilities text is shown
            // instead.
            if (monster.Abilities.Count == 0)
            {
                monsterNoAbilities.gameObject.SetActive(true);
                abilitiesGroup.gameObject.SetActive(false);
            }
            else
            {
                monsterNoAbilities.gameObject.SetActive(false);
                abilitiesGroup.gameObject.SetActive(true);
            }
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

        private void OnBackButtonClicked()
        {
            menuManager.CloseMenu<MonsterInfoMenu>();
        }
    }
}
