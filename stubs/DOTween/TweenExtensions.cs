// Stand-in for DOTween (DG.Tweening): the control and setting extensions on tweens the game chains
// (TweenExtensions: Kill, Pause, Restart, IsActive, IsPlaying, WaitForCompletion; TweenSettingsExtensions:
// SetTarget, SetDelay, SetLoops, SetAutoKill, SetEase, SetUpdate, OnComplete, OnKill, OnStepComplete, From,
// Sequence.Append / Insert).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Alive: not killed yet (a completed tween with SetAutoKill(false) stays active).
        public static bool IsActive(this Tween t) => t != null && t.alive;

        public static bool IsPlaying(this Tween t) => t != null && t.alive && t.playing && !t.complete;

        // Kill fires OnKill only; Kill(true) completes first (end value, OnComplete).
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.alive) return;
            if (complete) t.Finish();
            t.Kill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.playing = false;
            return t;
        }

        // Back to the start values and plays again (a completed SetAutoKill(false) tween too).
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t != null) t.Restart(includeDelay, changeDelayTo);
        }

        // Keeps a coroutine waiting while the tween is alive and not complete.
        public static YieldInstruction WaitForCompletion(this Tween t) => new WaitForTweenCompletion(t);

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public WaitForTweenCompletion(Tween tween) { this.tween = tween; }

            public override bool keepWaiting => tween != null && tween.alive && !tween.complete;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // loops -1: forever (never completes); finite loops multiply the duration.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        // Stored only: easing is linear here.
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // Stored only: every tween runs on the frame step.
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            t.updateType = updateType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        // Goes from the given end value back to the current one: the value jumps to the end value at once.
        public static Tweener From(this Tweener t)
        {
            t.SwapToFrom();
            return t;
        }

        // Plays t after everything already in the sequence.
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.Duration, t);
            return s;
        }

        // Plays t from atPosition seconds into the sequence.
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }
    }
}
