// Stands in for the Amplitude analytics SDK (global class Amplitude). Instead of sending anything: events and
// revenue are printed with Debug.Log (shown only with the host's --log); setup and user properties do nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only logEvent and logRevenue have any effect: they print the event name or product, quantity and
/// price, plus any non-empty properties as "key: value" pairs, while the receipt and signature
/// arguments are ignored.
/// </summary>
public class Amplitude
{
    private static readonly Amplitude instance = new Amplitude();

    public static Amplitude Instance { get { return instance; } }

    private Amplitude() { }

    public void init(string apiKey) { }

    public void trackSessionEvents(bool enabled) { }

    public void setOnceUserProperty(string property, string value) { }

    public void setUserProperty(string property, int value) { }

    public void setUserProperty(string property, long value) { }

    public void setUserProperty(string property, string value) { }

    public void logEvent(string evt)
    {
        Debug.Log("Amplitude event " + evt);
    }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        Debug.Log("Amplitude event " + evt + Format(properties));
    }

    public void logRevenue(string productId, int quantity, double price, string receipt)
    {
        Debug.Log("Amplitude revenue " + productId + " x" + quantity + " " + price);
    }

    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature, string revenueType, IDictionary<string, object> eventProperties)
    {
        Debug.Log("Amplitude revenue " + productId + " x" + quantity + " " + price + " " + revenueType + Format(eventProperties));
    }

    private static string Format(IDictionary<string, object> properties)
    {
        if (properties == null || properties.Count == 0) return "";
        return " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}";
    }
}
