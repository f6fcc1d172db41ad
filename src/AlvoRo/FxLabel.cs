/*
 * Shows a pooled "crit" or "miss" banner picked for the current language. A white flash covers
 * each change: the flash fades in, the banner appears under it, and the flash fades out. The label
 * also rises and settles. After fadeDelay a second flash hides the banner, and the object turns
 * itself off. All tweens are tagged with the gameObject so OnDestroy can kill them.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxLabel : MonoBehaviour
    {
        public enum LabelType { Miss, Crit }

        [SerializeField] private Image labelBg;
        [SerializeField] private Image whiteFade;
        [SerializeField] private Sprite labelCritSprite;
        [SerializeField] private Sprite labelMissSprite;
        [SerializeField] private SpriteHolder labelSpHolder;

        [HideInInspector] public bool IsRunning;

        private const float fadeShowTime = 0.1f;
        private const float moveUpTime = 0.15f;

        /// <summary>
        /// fadeDelay is how long the label stays up before the closing flash. FxLabelManager passes
        /// 1.5 for skill repeats and keeps the 0.5 default otherwise.
        /// </summary>
        public void ShowLabel(LabelType type, Vector3 startPosition, float fadeDelay = 0.5f)
        {
            gameObject.SetActive(true);
            IsRunning = true;

            // Looks up sprites by the lower-cased current language and falls back to the English
            // sprites when none exists for that language.
            labelCritSprite = labelSpHolder.GetSprite("label_crit_" + Singleton<LocalizationManager>.Instance.CurrentLang.ToString().ToLower());
            labelMissSprite = labelSpHolder.GetSprite("label_miss_" + Singleton<LocalizationManager>.Instance.CurrentLang.ToString().ToLower());
            if (labelCritSprite == null)
                labelCritSprite = labelSpHolder.GetSprite("label_crit_english");

            if (labelMissSprite == null)
                labelMissSprite = labelSpHolder.GetSprite("label_miss_english");

            if (type == LabelType.Crit)
                labelBg.sprite = labelCritSprite;
            if (type == LabelType.Miss)
                labelBg.sprite = labelMissSprite;

            transform.localPosition = startPosition;
            // The banner stays invisible until the white flash peaks and ShowFadeCompleted shows
            // it.
            labelBg.color = new Color(1, 1, 1, 0);

            whiteFade.color = new Color(1, 1, 1, 0);
            whiteFade.DOColor(new Color(1, 1, 1, 1), fadeShowTime).SetTarget(gameObject)
                .OnComplete(ShowFadeCompleted);
            // Rises 14 units in 0.15 s, then MoveUpCompleted drops 7, for a net lift of 7. A start
            // y of 20 goes to 34 and settles at 27.
            transform.DOLocalMoveY(transform.localPosition.y + 14, moveUpTime).SetTarget(gameObject)
                            .OnComplete(MoveUpCompleted);

            StartCoroutine(ProcessLabel(fadeDelay));
        }

        /// <summary>
        /// The closing sequence is a 0.1 s flash in, then the banner is hidden, then a 0.1 s flash
        /// out. With the default delay the label turns off about 0.7 s after ShowLabel.
        /// </summary>
        private IEnumerator ProcessLabel(float fadeDelay)
        {
            yield return new WaitForSeconds(fadeDelay);
            whiteFade.DOColor(new Color(1, 1, 1, 1), fadeShowTime).SetTarget(gameObject);
            yield return new WaitForSeconds(fadeShowTime);
            labelBg.color = new Color(1, 1, 1, 0);
            whiteFade.DOColor(new Color(1, 1, 1, 0), fadeShowTime).SetTarget(gameObject);
            yield return new WaitForSeconds(fadeShowTime);

            gameObject.SetActive(false);
            IsRunning = false;
        }

        private void ShowFadeCompleted()
        {
            whiteFade.DOColor(new Color(1, 1, 1, 0), fadeShowTime).SetTarget(gameObject);
            labelBg.color = new Color(1, 1, 1, 1);
        }

        private void MoveUpCompleted()
        {
            transform.DOLocalMoveY(transform.localPosition.y - 7, moveUpTime).SetTarget(gameObject);
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
