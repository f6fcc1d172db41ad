/*
 * Shows one perk of a mercenary as a button. Init picks the icon from the mercenary type and perk
 * kind, Refresh shows the perk level badge, and a click raises OnPerkPressed with the perk type.
 * WhiteFeedback flashes a white overlay and keeps IsBlocked set until the flash ends, for callers
 * that read it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using AlvoRo;


namespace AlvoRo
{
    public class PerkIcon : MonoBehaviour
    {
        #region Public Fields

        public event System.Action<Perks.PerkType> OnPerkPressed = (r) => { };

        #endregion

        #region Public Properties
        public bool IsBlocked { get; private set; }

        #endregion

        #region Public Methods
        #endregion

        #region MonoBehaviour Methods

        private void Start()
        {
            button.onClick.AddListener(OnButtonClick);
        }
        #endregion

        #region Private Methods

        public void Init(Perks.PerkType perkType, Mercenarie mercenarie)
        {
            perk = perkType;
            merc = mercenarie;
            // WeaponBonus uses sprite 1 and SkillCooldown sprite 2 of perk_ plus the lower-cased
            // mercenary type; other perk types keep the current sprite.
            if (perk == Perks.PerkType.WeaponBonus)
            {
                icon.sprite = spHolder.GetSprite("perk_" + mercenarie.Type.ToString().ToLower() + "1");
            }
            if (perk == Perks.PerkType.SkillCooldown)
            {
                icon.sprite = spHolder.GetSprite("perk_" + mercenarie.Type.ToString().ToLower() + "2");
            }

            Refresh();
        }

        public void Refresh()
        {
            // Needs Init first, since it reads the stored mercenary's PerkLevels entry for the
            // stored perk; the badge appears only for levels above 0.
            label.gameObject.SetActive(merc.PerkLevels[perk] > 0);
            labelText.text = merc.PerkLevels[perk].ToString();
        }

        public void SetBorder(bool show)
        {
            activeBorder.gameObject.SetActive(show);
        }

        public void WhiteFeedback()
        {
            IsBlocked = true;
            // Two yoyo loops of 0.15 s fade the overlay to opaque and back, so IsBlocked stays set
            // for about 0.3 s.
            whitefade.DOFade(1, 0.15f).SetLoops(2, LoopType.Yoyo).OnComplete(() => { IsBlocked = false; }).SetTarget(gameObject);
        }

        private void OnButtonClick()
        {
            OnPerkPressed.Invoke(perk);
        }

        #endregion

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
        #region Serialized Fields

        [SerializeField]
        private Button button;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Image whitefade = null;

        [SerializeField]
        private Image activeBorder = null;

        [SerializeField]
        private SpriteHolder spHolder;

        [SerializeField]
        private GameObject label;

        [SerializeField]
        private Text labelText;

        private Perks.PerkType perk;
        Mercenarie merc;
        #endregion

        #region SerializedField Methods

        #endregion
    }
}
