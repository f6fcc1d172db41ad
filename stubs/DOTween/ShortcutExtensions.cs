// Stand-in for DOTween's Transform shortcuts (DG.Tweening.ShortcutExtensions): DOMove / DOLocalMove(X/Y),
// DOLocalJump, DOLocalRotate (on localEulerAngles), DOScale(X/Y), DOPunchScale and DOShakePosition. The
// receiver is the tween's target. Punch and shake end where they started; snapping and randomness are ignored.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Every tween here is linear; DOTween starts tweens on its default ease, OutQuad unless its
    /// settings change it.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => new TweenerCore<Vector3>(target, () => target.position, v => target.position = v, endValue, duration, Lerp.Vector3);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp.Vector3);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => new TweenerCore<float>(target, () => target.localPosition.x,
                x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, Lerp.Float);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => new TweenerCore<float>(target, () => target.localPosition.y,
                y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, Lerp.Float);

        // Moves to endValue while hopping numJumps times jumpPower high (local y).
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(numJumps, 1);
            var move = new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration,
                (a, b, t) =>
                {
                    float f = t * jumps - (float)Math.Floor(t * jumps);
                    return Lerp.Vector3(a, b, t) + new Vector3(0, jumpPower * 4f * f * (1f - f), 0);
                });
            var s = new Sequence();
            s.target = target;
            s.Add(0, move);
            return s;
        }

        /// <summary>
        /// The mode is ignored and each Euler angle is interpolated on its own from
        /// localEulerAngles, which Unity reports in 0 to 360; DOTween's RotateMode.Fast turns the
        /// shortest way, so from z 350 to 10 it turns 20 degrees where this turns 340 degrees back.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => new TweenerCore<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Lerp.Vector3);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => new TweenerCore<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp.Vector3);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.localScale.x,
                x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration, Lerp.Float);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.localScale.y,
                y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration, Lerp.Float);

        // Swings the scale by punch and settles back on the start scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
            => new TweenerCore<Vector3>(target, () => target.localScale, v => target.localScale = v, punch, duration,
                (start, p, t) => start + p * Oscillation.Punch(t, vibrato));

        // Shakes the local position by up to strength and ends on the start position.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
            => new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, strength, duration,
                (start, s, t) =>
                {
                    if (t <= 0 || t >= 1) return start;
                    float fade = fadeOut ? 1f - t : 1f;
                    float phase = t * (float)Math.PI * Math.Max(vibrato, 1);
                    return start + new Vector3(s.x * (float)Math.Sin(phase), s.y * (float)Math.Cos(phase), s.z * (float)Math.Sin(phase * 0.5f)) * fade;
                });
    }

    internal static class Oscillation
    {
        // Decaying swing: 0 at t = 0 and at t >= 1.
        internal static float Punch(float t, int vibrato)
        {
            if (t <= 0 || t >= 1) return 0;
            return (float)Math.Sin(t * Math.PI * (Math.Max(vibrato, 1) + 1)) * (1f - t);
        }
    }
}
