// Stand-in for DOTween's tween runner (DG.Tweening.Core): keeps the live top-level tweens and advances them once
// per engine frame (UnityEngine.EngineHost.FrameTick) by Time.deltaTime, or Time.unscaledDeltaTime for delayed
// calls that ignore time scale. A tween whose target is a destroyed UnityEngine.Object is killed silently; an
// exception in a callback is logged and the other tweens go on, as in DOTween's safe mode.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();
        static int lastFrame;

        internal static void Add(Tween t)
        {
            // The engine's reset drops every FrameTick handler and starts the frame count again: subscribe again
            // (once), and forget the tweens of the world that was reset.
            if (Time.frameCount < lastFrame)
            {
                foreach (var old in Live()) old.KillSilently();
                active.Clear();
            }
            lastFrame = Time.frameCount;
            EngineHost.FrameTick -= Update;
            EngineHost.FrameTick += Update;
            active.Add(t);
        }

        internal static void Remove(Tween t) => active.Remove(t);

        internal static Tween[] Live() => active.ToArray();

        static void Update()
        {
            lastFrame = Time.frameCount;
            float dt = Time.deltaTime;
            float unscaledDt = Time.unscaledDeltaTime;
            // Tweens made during this step (in callbacks) start on the next frame.
            foreach (var t in Live())
            {
                if (!t.alive) continue;
                try
                {
                    if (t.TargetDestroyed()) t.KillSilently();
                    else t.Step(t.unscaledTime ? unscaledDt : dt);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose target or callback fails is logged and killed.
                    Debug.LogException(e);
                    t.KillSilently();
                }
            }
        }
    }
}
