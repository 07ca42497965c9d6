// Stand-in for the Google Analytics SDK's tracker component (GoogleAnalyticsV4): hits are logged to the console.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    static void Hit(string text) { Console.WriteLine("[GoogleAnalytics] " + text); }

    public void SetUserIDOverride(string userId) { Hit("user id " + userId); }

    public void LogScreen(string title) { Hit("screen " + title); }

    public void LogEvent(string category, string action, string label, long value)
    {
        Hit("event " + category + "/" + action + "/" + label + " = " + value);
    }

    public void LogTiming(string category, long interval, string name, string label)
    {
        Hit("timing " + category + "/" + name + "/" + label + " = " + interval);
    }

    public void LogException(string description, bool isFatal)
    {
        Hit((isFatal ? "fatal exception " : "exception ") + description);
    }

    public void LogItem(string transactionId, string name, string sku, string category, double price, long quantity)
    {
        Hit("item " + transactionId + " " + sku + " (" + name + ", " + category + ") " + quantity + " x " + price);
    }

    /// <summary>
    /// Tax and shipping are left out of the logged line. The real tracker sends them with the
    /// transaction hit.
    /// </summary>
    public void LogTransaction(string transactionId, string affiliation, double revenue, double tax, double shipping,
        string currencyCode)
    {
        Hit("transaction " + transactionId + " " + affiliation + " " + revenue + " " + currencyCode);
    }
}
