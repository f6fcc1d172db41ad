/*
 * Makes the bar image fade in and out continuously for as long as the object is enabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class PoisonBar : MonoBehaviour
    {
        [SerializeField] Image bar = null;
        Tweener blickTweener = null;

        private void OnEnable()
        {
            if (blickTweener != null)
                blickTweener.Kill();

            // Starts fully transparent on every enable, so each showing begins from invisible.
            bar.color = new Color(1, 1, 1, 0);
            // Loops of -1 with Yoyo repeat forever: alpha 0 to 1 over 0.9s and back, a 1.8s cycle.
            blickTweener = bar.DOColor(new Color(1, 1, 1, 1), 0.9f).SetTarget(gameObject).SetLoops(-1, LoopType.Yoyo).OnKill(() => blickTweener = null);
        }

        private void OnDisable()
        {
            if (blickTweener != null)
                blickTweener.Kill();

            // Also stops any other tween targeting this gameObject.
            DOTween.Kill(gameObject);
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
