// Stands in for Stan's Assets' foundation types (SA.Foundation.*): the result/error objects every SA callback
// receives, the SA event objects, and the icon loader. Instead of the native plugins it keeps plain values,
// plus one internal helper that delivers a callback on a later engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Foundation.Templates
{
    public class SA_Error
    {
        internal SA_Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
        public string FullMessage { get { return Code + "::" + Message; } }
    }

    public class SA_Result
    {
        // A succeeded result.
        internal SA_Result() { }

        // A failed result.
        internal SA_Result(SA_Error error)
        {
            Error = error;
        }

        public SA_Error Error { get; }
        public bool IsSucceeded { get { return Error == null; } }
    }
}

namespace SA.Foundation.Events
{
    public class SA_iEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action listener) { listeners.Add(listener); }
        public void RemoveListener(Action listener) { listeners.Remove(listener); }

        internal void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }

    public class SA_iEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener) { listeners.Add(listener); }

        internal void Invoke(T value)
        {
            foreach (var listener in listeners.ToArray()) listener(value);
        }
    }
}

namespace SA.Foundation.Utility
{
    public static class SA_IconManager
    {
        // No icons here: the notification simply has none.
        public static Texture2D GetIconAtPath(string path) { return null; }
    }
}

namespace SA.Foundation
{
    // Runs an action on a later frame, as the platform answers would arrive.
    internal static class SA_Later
    {
        public static void NextFrame(Action action)
        {
            Action tick = null;
            tick = () =>
            {
                EngineHost.FrameTick -= tick;
                action();
            };
            EngineHost.FrameTick += tick;
        }
    }
}
