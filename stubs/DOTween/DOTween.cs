// Stand-in for DOTween (DG.Tweening): the static entry points the game calls — DOTween.Kill / KillAll /
// Sequence / To, and DOVirtual.DelayedCall.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        // Kills every live top-level tween and delayed call whose target (SetTarget, or the DO* receiver) is
        // targetOrId; with complete, each is completed first (end value, OnComplete).
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in TweenManager.Live())
            {
                if (!t.alive || !SameTarget(t.target, targetOrId)) continue;
                if (complete) t.Finish();
                t.Kill();
                count++;
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (var t in TweenManager.Live())
            {
                if (!t.alive) continue;
                if (complete) t.Finish();
                t.Kill();
                count++;
            }
            return count;
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(null, getter, setter, endValue, duration, Lerp.Float);

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int>(null, getter, setter, endValue, duration, Lerp.Int);

        static bool SameTarget(object target, object targetOrId)
        {
            if (target == null) return false;
            if (ReferenceEquals(target, targetOrId)) return true;
            return !(target is UnityEngine.Object) && target.Equals(targetOrId);
        }
    }

    public static class DOVirtual
    {
        // Calls back once `delay` seconds have passed (real time unless ignoreTimeScale is false).
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = new Sequence();
            s.delay = delay;
            s.unscaledTime = ignoreTimeScale;
            s.onDelayedCall = callback;
            return s;
        }
    }

    // Linear interpolation used by every tweener (progress may pass 1 for incremental loops).
    internal static class Lerp
    {
        internal static float Float(float a, float b, float t) => a + (b - a) * t;

        internal static int Int(int a, int b, float t) => (int)System.Math.Round(a + (b - a) * (double)t);

        internal static UnityEngine.Vector2 Vector2(UnityEngine.Vector2 a, UnityEngine.Vector2 b, float t) => a + (b - a) * t;

        internal static UnityEngine.Vector3 Vector3(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t) => a + (b - a) * t;

        internal static UnityEngine.Color Color(UnityEngine.Color a, UnityEngine.Color b, float t) => a + (b - a) * t;
    }
}
