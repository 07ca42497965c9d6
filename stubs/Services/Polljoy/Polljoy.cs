// Stand-in for the Polljoy in-game poll SDK (Polljoy, PolljoyCore, PolljoyDelegate, PJPoll, PJResponseStatus, PJUserType, PJUtility).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>No poll server: every poll request is answered "no poll found" through the delegate.</summary>
public class Polljoy
{
    public static bool AutoShowPoll;

    /// <summary>Sessions started on this install, counted in PlayerPrefs.</summary>
    public static int Session { get { return PlayerPrefs.GetInt(SessionKey, 0); } }

    const string SessionKey = "polljoy_session";
    static PolljoyDelegate lastDelegate;

    /// <summary>
    /// The appId and deviceId are ignored and no server is contacted; only the session count kept
    /// in PlayerPrefs goes up.
    /// </summary>
    public static void startSession(string appId, string deviceId = null)
    {
        PolljoyCore.getTimeSinceInstall();
        PlayerPrefs.SetInt(SessionKey, Session + 1);
        Console.WriteLine("[Polljoy] session " + Session);
    }

    public static void getPoll(PolljoyDelegate pDelegate = null)
    {
        if (pDelegate != null) lastDelegate = pDelegate;
        if (lastDelegate != null) lastDelegate.PJPollNotAvailable(PJResponseStatus.PJNoPollFound);
    }

    /// <summary>
    /// Only the level and tags are logged, and the other arguments are ignored; the delegate is
    /// then always told no poll was found.
    /// </summary>
    public static void getPoll(string appVersion, int level, int session, int timeSinceInstall, string userType,
        string tags, PolljoyDelegate pDelegate)
    {
        Console.WriteLine("[Polljoy] poll request level " + level + " tags " + tags + ": none");
        getPoll(pDelegate);
    }

    /// <summary>
    /// The body is empty, so nothing is ever shown, whereas the SDK's showPoll displays a poll that
    /// is ready.
    /// </summary>
    public static void showPoll() { }
}

public static class PolljoyCore
{
    const string InstallKey = "polljoy_install_time";

    /// <summary>Minutes since the first session on this install.</summary>
    public static int getTimeSinceInstall()
    {
        long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute;
        if (!PlayerPrefs.HasKey(InstallKey)) PlayerPrefs.SetString(InstallKey, now.ToString());
        return (int)(now - long.Parse(PlayerPrefs.GetString(InstallKey)));
    }

    /// <summary>Local cache file for a downloaded asset: the MD5 of the url (query left out) plus its extension.</summary>
    public static string createFilenameFromUrl(string url)
    {
        string path = url.Split('?')[0];
        string hash;
        using (var md5 = MD5.Create())
            hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(path))).Replace("-", "").ToLowerInvariant();
        return Path.Combine(Application.temporaryCachePath, hash + Path.GetExtension(path));
    }
}

public interface PolljoyDelegate
{
    void PJPollNotAvailable(PJResponseStatus status);
    void PJPollIsReady(List<PJPoll> polls);
    void PJPollWillShow(PJPoll poll);
    void PJPollDidShow(PJPoll poll);
    void PJPollWillDismiss(PJPoll poll);
    void PJPollDidDismiss(PJPoll poll);
    void PJPollDidResponded(PJPoll poll);
    void PJPollDidSkipped(PJPoll poll);
    bool PJShowCustomBackground(bool show);
}

public enum PJResponseStatus { PJNoPollFound }

public static class PJUserType
{
    public const string PJPayUser = "Pay";
    public const string PJNonPayUser = "Non-Pay";
}

public class PJPoll
{
    public string PollText;
    public string VirtualCurrency;
    public int VirtualAmount;
}

public static class PJUtility
{
    public static string getString(object value) { return value == null ? string.Empty : value.ToString(); }

    public static int getInt(object value)
    {
        int result;
        return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
    }
}
