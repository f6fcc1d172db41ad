/*
 * Flies a pooled credits effect along the flight inherited from CommonFxFlying. It then pulses
 * from 2.5 scale back to 1 and marks itself free. Stop, also reached through OnDisable, kills its
 * tagged tweens and hides it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace AlvoRo
{
    public class FxFlyingCredits : CommonFxFlying
    {
        public void Init(Vector3 startPosition, Vector3 endPosition, int money)
        {
            Init(startPosition, endPosition);
            StartCoroutine(ProcessFlying());
        }

        public void Stop()
        {
            IsUsing = false;
            DOTween.Kill(gameObject);
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            Stop();
        }

        private IEnumerator ProcessFlying()
        {
            // Uses a shorter random range for the first flight value than the ammo icon does.
            yield return StartCoroutine(ProcessFlying(Random.Range(0.08f, 0.12f), Random.Range(0.05f, 0.07f)));

            transform.localScale = new Vector3(2.5f, 2.5f, 1);
            // OnComplete is what frees the object for reuse by clearing IsUsing.
            transform.DOScale(new Vector3(1, 1f, 1), 0.3f).SetTarget(gameObject).OnComplete(() =>
            {
                IsUsing = false;
                gameObject.SetActive(false);
            });
        }
    }
}
