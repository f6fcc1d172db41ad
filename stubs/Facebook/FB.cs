// Stands in for the Facebook SDK for Unity (Facebook.Unity). Instead of sending app events: Init marks the SDK
// initialized and calls the init delegate; events are printed with Debug.Log (shown only with the host's --log).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
            Debug.Log("FB activate app");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + Format(parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB purchase " + logPurchase + " " + currency + Format(parameters));
        }

        private static string Format(Dictionary<string, object> parameters)
        {
            if (parameters == null || parameters.Count == 0) return "";
            return " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}";
        }
    }
}
