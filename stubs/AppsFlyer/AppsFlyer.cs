// Stands in for the AppsFlyer SDK (global class AppsFlyer). Instead of sending anything: events are printed with
// Debug.Log (shown only with the host's --log); the setup calls do nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppID(string appleAppId) { }

    public static void init(string devKey, string callbackObject) { }

    public static void setIsSandbox(bool isSandbox) { }

    public static void setIsDebug(bool shouldEnable) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string values = eventValues == null || eventValues.Count == 0
            ? ""
            : " {" + string.Join(", ", eventValues.Select(p => p.Key + ": " + p.Value)) + "}";
        Debug.Log("AppsFlyer event " + eventName + values);
    }
}
