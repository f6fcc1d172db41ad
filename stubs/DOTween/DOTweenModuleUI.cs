// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): tweens on RectTransform (anchoredPosition,
// sizeDelta, punch), Image (color, alpha, fillAmount), Text (alpha) and CanvasGroup (alpha). The receiver is the
// tween's target; snapping and elasticity are ignored.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each tween here moves linearly, while DOTween starts tweens on its default ease, OutQuad
    /// unless its settings change it.
    /// </summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => new TweenerCore<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp.Vector2);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => new TweenerCore<float>(target, () => target.anchoredPosition.x,
                x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => new TweenerCore<float>(target, () => target.anchoredPosition.y,
                y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => new TweenerCore<Vector2>(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp.Vector2);

        // Swings the anchored position by punch and settles back where it started.
        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10,
            float elasticity = 1, bool snapping = false)
            => new TweenerCore<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, punch, duration,
                (start, p, t) => start + p * Oscillation.Punch(t, vibrato));

        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => new TweenerCore<Color>(target, () => target.color, c => target.color = c, endValue, duration, Lerp.Color);

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.color.a,
                a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp.Float);

        public static Tweener DOFade(this Text target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.color.a,
                a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp.Float);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerp.Float);

        /// <summary>
        /// endValue is used as given; DOTween's DOFillAmount first clamps it to the range 0 to 1,
        /// so an end value of 1.5 ends at 1 there but at 1.5 here.
        /// </summary>
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration, Lerp.Float);
    }
}
