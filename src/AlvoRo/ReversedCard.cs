/*
 * A face-down card that flips on tap. Enabling it resets the scale and hooks up the button. The
 * first click unhooks and disables the button so it acts once, plays a rarity-dependent sound,
 * hides the money bars and arsenal button, and shrinks this card's width to zero before revealing
 * goToUnscale.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class ReversedCard : MonoBehaviour
    {
        [SerializeField] GameObject scalablePart;
        [SerializeField] Button button;

        public Card goToUnscale;

        public Card.Rarity cardRarity;

        public bool nado;

        void OnEnable()
        {
            scalablePart.transform.localScale = new Vector3(1, 1, 1);
            button.onClick.AddListener(OnButtonClicked);
            button.interactable = true;
        }

        void OnButtonClicked()
        {
            button.onClick.RemoveListener(OnButtonClicked);
            button.interactable = false;
            if (cardRarity == Card.Rarity.Rare)
                SoundManager.Instance.GoldcardTouched();
            else
                SoundManager.Instance.CardTouched();
            SharedPanel.Instance.setVisibleForMoneyBars(false, false, 0f, false);

            SharedPanel.Instance.setVisibleForArsenalButton(false, false, 0, 0.05f, true);

            scalablePart.transform.DOScaleX(0, 0.15f)
                .OnComplete(() =>
                {
                    goToUnscale.transform.DOScaleX(1, 0.2f);
                    // The grow tween targets goToUnscale's transform, so the DOTween.Kill that
                    // OnDisable runs on deactivation leaves it running.
                    gameObject.SetActive(false);
                    goToUnscale.refreshArsenalButton();
                })
                .SetTarget(gameObject);
        }

        void OnDisable()
        {
            DOTween.Kill(gameObject);
            // Also removed here, so re-enabling does not add a second listener.
            button.onClick.RemoveListener(OnButtonClicked);
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }

    }
}
