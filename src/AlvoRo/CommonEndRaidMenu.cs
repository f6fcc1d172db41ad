/*
 * Helpers for end-of-raid menus that show the continue button and fade a full-screen image in or
 * out, returning DOTween yield instructions so a coroutine can wait on each fade.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class CommonEndRaidMenu : CommonMenu
    {
        #region serialized fields

        [SerializeField] private CanvasGroup continueButtonGroup;
        [SerializeField] private Image nextLevelFade;

        #endregion

        protected bool IsAnimationActive { get; set; }

        /// <summary>
        /// Activates the group and starts a 0.1 s fade to opaque without waiting for it; the
        /// coroutine ends at once.
        /// </summary>
        protected IEnumerator ProcessShowContinueButton()
        {
            continueButtonGroup.gameObject.SetActive(true);
            continueButtonGroup.DOFade(1, 0.1f).SetTarget(this.gameObject);
            yield break;
        }

        protected void HideContinueButton()
        {
            continueButtonGroup.gameObject.SetActive(false);
        }

        protected YieldInstruction ProcessShowFade(Sprite fade)
        {
            nextLevelFade.sprite = fade;
            nextLevelFade.gameObject.SetActive(true);
            nextLevelFade.color = new Color(1, 1, 1, 0);
            return nextLevelFade.DOFade(1, 0.35f).SetTarget(this.gameObject).WaitForCompletion();
        }

        /// <summary>
        /// Fades out over 0.35 s; on completion the image is deactivated and left fully
        /// transparent, matching the start state that ProcessShowFade sets.
        /// </summary>
        protected YieldInstruction ProcessHideFade()
        {
            return nextLevelFade.DOFade(0, 0.35f).OnComplete(() =>
            {
                nextLevelFade.gameObject.SetActive(false);
                nextLevelFade.color = new Color(1, 1, 1, 0);
            }).SetTarget(this.gameObject).WaitForCompletion();
        }
    }
}
