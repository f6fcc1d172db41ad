/*
 * While enabled, pulses loadingImage from transparent to opaque and back each second without end
 * and hides the money bars; disabling shows them again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class LoadingAdMenu : CommonMenu
    {
        [SerializeField] private Image loadingImage;
        protected override void OnEnable()
        {
            base.OnEnable();
            loadingImage.color = new Color(loadingImage.color.r, loadingImage.color.g, loadingImage.color.b, 0f);
            loadingImage.DOFade(1f, 1).SetTarget(gameObject).SetLoops(-1, LoopType.Yoyo);
            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
        }
    }
}
