// Stand-in for the Unbiased Time plugin (the clock that device clock changes cannot move).
using System;

public class UnbiasedTime
{
    static UnbiasedTime _instance;
    public static UnbiasedTime Instance
    {
        get { return _instance ?? (_instance = new UnbiasedTime()); }
    }

    /// <summary>Seconds added to the device clock to give the unbiased time.</summary>
    public long timeOffset;

    /// <summary>The unbiased time; with false, the device's own clock.</summary>
    public DateTime Now(bool withOffset = true)
    {
        return withOffset ? DateTime.Now.AddSeconds(timeOffset) : DateTime.Now;
    }
}
