// Stand-in for DOTween (DG.Tweening): the tween types the game holds (Tween, Tweener, Sequence), the callback
// and getter/setter delegates, and the enums it passes. Tweens run on the engine's frames (see TweenManager):
// after its delay a tween interpolates (linearly) for duration x loops, then sets its end value and runs
// OnStepComplete, OnComplete and OnKill. Ease and update type are stored only.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InBack, OutBack, InCirc, OutCirc, InOutCirc, OutCubic, InOutSine, InOutQuad, InQuint, InOutElastic }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast }

    public enum UpdateType { Normal, Fixed }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal int loops = 1;                 // -1: forever
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.Linear;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool autoKill = true;
        internal bool unscaledTime;
        internal Sequence owner;                // set while nested in a sequence (then the sequence drives it)

        internal bool alive = true;
        internal bool playing = true;
        internal bool complete;
        internal bool started;
        internal float time;                    // time played, delay included
        internal int completedLoops;

        internal TweenCallback onComplete, onKill, onStepComplete;
        internal TweenCallback onDelayedCall;   // DOVirtual.DelayedCall's callback, runs before OnComplete

        internal Tween() { Core.TweenManager.Add(this); }

        // Length of one loop.
        internal abstract float Duration { get; }
        // Reads start values the first time the tween is past its delay.
        internal abstract void Startup();
        // Puts the value at progress p (0..1) of loop number `loop`.
        internal abstract void Apply(int loop, float p);
        // Puts back the start values (Restart).
        internal abstract void Rewind();

        internal int LoopCount => loops < 0 ? 1 : Math.Max(loops, 1);

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : Duration * LoopCount;

        internal virtual bool TargetDestroyed() => target is UnityEngine.Object o && o == null;

        // Frame step of a tween that is not nested.
        internal void Step(float dt)
        {
            if (!alive || !playing || complete) return;
            time += dt;
            GotoTime(time);
        }

        // Moves the tween to `t` seconds after its start (delay included), running the callbacks it passes.
        internal void GotoTime(float t)
        {
            if (!alive || complete || t < delay) return;
            if (!started) { started = true; Startup(); }
            float elapsed = t - delay;
            if (elapsed >= FullDuration) { Finish(); return; }
            float d = Duration;
            int loop = d > 0 ? (int)(elapsed / d) : 0;
            while (completedLoops < loop)
            {
                completedLoops++;
                onStepComplete?.Invoke();
                if (!alive || complete) return;
            }
            Apply(loop, d > 0 ? (elapsed - loop * d) / d : 1f);
        }

        // Jumps to the end (the last loop of a finite tween, the first of an endless one) and completes.
        internal void Finish()
        {
            if (!alive || complete) return;
            if (!started) { started = true; Startup(); }
            Apply(LoopCount - 1, 1f);
            complete = true;
            try
            {
                onDelayedCall?.Invoke();
                onStepComplete?.Invoke();
                onComplete?.Invoke();
            }
            finally
            {
                if (autoKill && owner == null) Kill();
            }
        }

        internal void Kill()
        {
            if (!alive) return;
            alive = false;
            playing = false;
            Core.TweenManager.Remove(this);
            KillParts(true);
            onKill?.Invoke();
        }

        // Killed without any callback (its target was destroyed).
        internal void KillSilently()
        {
            if (!alive) return;
            alive = false;
            playing = false;
            Core.TweenManager.Remove(this);
            KillParts(false);
        }

        internal virtual void KillParts(bool withCallbacks) { }

        internal void Restart(bool includeDelay, float changeDelayTo)
        {
            if (!alive || owner != null) return;
            if (changeDelayTo >= 0) delay = changeDelayTo;
            Rewind();
            ResetTimeline();
            time = includeDelay ? 0 : delay;
            playing = true;
        }

        internal void ResetTimeline()
        {
            complete = false;
            completedLoops = 0;
            time = 0;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }

        internal abstract void SwapToFrom();
    }

    public sealed class Sequence : Tween
    {
        readonly List<float> positions = new List<float>();
        readonly List<Tween> parts = new List<Tween>();

        internal Sequence() { }

        internal override float Duration
        {
            get
            {
                float end = 0;
                for (int i = 0; i < parts.Count; i++)
                    end = Math.Max(end, positions[i] + parts[i].delay + parts[i].FullDuration);
                return end;
            }
        }

        internal void Add(float atPosition, Tween t)
        {
            if (t == null || t.owner != null) return;
            Core.TweenManager.Remove(t);
            t.owner = this;
            positions.Add(atPosition);
            parts.Add(t);
        }

        internal override void Startup() { }

        // Loops of a sequence are not used by the game; the sequence plays once.
        internal override void Apply(int loop, float p)
        {
            float t = p * Duration;
            for (int i = 0; i < parts.Count; i++)
                parts[i].GotoTime(t - positions[i]);
        }

        internal override void Rewind()
        {
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                if (!parts[i].alive) continue;
                parts[i].Rewind();
                parts[i].ResetTimeline();
            }
        }

        internal override bool TargetDestroyed()
        {
            if (base.TargetDestroyed()) return true;
            foreach (var t in parts)
                if (t.alive && t.TargetDestroyed()) return true;
            return false;
        }

        internal override void KillParts(bool withCallbacks)
        {
            foreach (var t in parts)
            {
                if (withCallbacks) t.Kill(); else t.KillSilently();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // A tweener on one value: start is read at startup, `evaluate(start, end, progress)` gives the value
    // (progress runs past 1 on incremental loops).
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> evaluate;
        readonly float duration;
        T startValue, endValue;
        bool hasStart;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> evaluate)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(duration, 0f);
            this.evaluate = evaluate;
        }

        internal override float Duration => duration;

        internal override void Startup()
        {
            if (hasStart) return;
            startValue = getter();
            hasStart = true;
        }

        internal override void Apply(int loop, float p)
        {
            float progress = loopType == LoopType.Yoyo ? (loop % 2 == 1 ? 1f - p : p)
                : loopType == LoopType.Incremental ? loop + p
                : p;
            setter(evaluate(startValue, endValue, progress));
        }

        internal override void Rewind()
        {
            if (hasStart) setter(evaluate(startValue, endValue, 0f));
        }

        internal override void SwapToFrom()
        {
            if (started) return;
            T current = getter();
            startValue = endValue;
            endValue = current;
            hasStart = true;
            setter(startValue);
        }
    }
}
