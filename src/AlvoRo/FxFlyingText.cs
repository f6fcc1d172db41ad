/*
 * Shows a floating damage number. Init sets its colour and value and picks a random arc: a landing
 * point near the start and a raised midpoint. ProcessFlying starts the scale and fade tweens first
 * and then runs the curved flight from CommonFxFlying, so both play together. The shrink tween's
 * completion clears IsUsing and hides the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxFlyingText : CommonFxFlying
    {
        private bool isCritValue;
        private int textValue;
        private Vector3 middle;

        [SerializeField] private Text fxText;
        [SerializeField] private CanvasGroup canvasGroup;

        public void Init(Vector2 startPosition, Vector2 endPosition, int val, bool isCrit, bool isMiss)
        {
            textValue = val;
            isCritValue = isCrit;
            canvasGroup.alpha = 1f;
            // Critical hits get a reddish colour and normal hits a yellow one. A miss overrides
            // either with white.
            fxText.color = isCrit
                ? new Color(0.8f, 0.28235295f, 0.22745098f, 1f)
                : new Color(0.8627451f, 0.8235294f, 0.33333334f, 1);
            if (isMiss)
                fxText.color = new Color(1,1,1,1);
            
            fxText.text = textValue.ToString();
            // Lands between 15 units left and 35 units right of the start, and 12 to 18 units
            // below it. For a start of (100, 50), x falls in 85..135 and y in 32..38.
            destination = new Vector2(Random.Range(startPosition.x - 15, startPosition.x + 35),
                Random.Range(startPosition.y - 12, startPosition.y - 18));
            // The midpoint sits halfway across in x and 30 to 38 units above the start. It is
            // passed to the base flight overload together with the timing values.
            middle = new Vector3(startPosition.x + (destination.x - startPosition.x) / 2,
                Random.Range(startPosition.y + 30, startPosition.y + 38), 0);
            Init(startPosition, destination);
            StartCoroutine(ProcessFlying());
        }

        private IEnumerator ProcessFlying()
        {
            // Grows to 2.5 for a crit or 1.5 otherwise over 0.25 s. It then shrinks to zero while
            // fading out, over 0.7 s for a crit or 0.5 s otherwise. All of these tweens run on the
            // fixed update.
            transform.DOScale(new Vector3(isCritValue ? 2.5f : 1.5f, isCritValue ? 2.5f : 1.5f, 1), 0.25f).
                OnComplete(() =>
                {
                    transform.DOScale(new Vector3(0, 0, 1), isCritValue ? 0.7f : 0.5f).SetUpdate(UpdateType.Fixed).OnComplete(() =>
                    {
                        IsUsing = false;
                        gameObject.SetActive(false);
                    });
                    canvasGroup.DOFade(0, isCritValue ? 0.7f : 0.5f).SetUpdate(UpdateType.Fixed);
                }).SetUpdate(UpdateType.Fixed);

            yield return StartCoroutine(ProcessFlying(0.05f, middle, 0.02f));
        }
    }
}
