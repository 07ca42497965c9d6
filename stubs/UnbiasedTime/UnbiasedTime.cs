// Stand-in for the Unbiased Time plugin (UnbiasedTime): a clock that a change of the device's clock does not move.
using System;
using System.Diagnostics;

public class UnbiasedTime
{
    private static UnbiasedTime _instance;

    public static UnbiasedTime Instance
    {
        get { return _instance ?? (_instance = new UnbiasedTime()); }
    }

    private readonly DateTime _start = DateTime.Now;
    private readonly Stopwatch _elapsed = Stopwatch.StartNew();

    /// <summary>
    /// Seconds by which the unbiased time is ahead of the device's clock (0 until the clock is
    /// set back or forward); updated by Now.
    /// </summary>
    public long timeOffset;

    /// <summary>
    /// Local time counted from the start with a monotonic clock.
    /// </summary>
    public DateTime Now(bool updateOffset = false)
    {
        DateTime now = _start + _elapsed.Elapsed;
        if (updateOffset)
            timeOffset = (long)(now - DateTime.Now).TotalSeconds;
        return now;
    }
}
