using System;
using System.Diagnostics;
using EvdaFen;
using EvdaFen.Diagnostics;

public class BundleUpdateServiceDebugLogger
{
    String tag = "Unknown object";

    public BundleUpdateServiceDebugLogger(Object obj)
    {
        // The constructor never throws; on any failure the tag stays "Unknown object".
        try
        {
            if (obj != null)
            {
                tag = obj.GetType().Name;
            }
        }
        catch (Exception)
        {
            // Do nothing, just a fail safe handler.
        }
    }

    /// <summary>
    /// Calls to Log and LogBreadCrumbs are removed entirely unless EVDAFEN_DEBUG_TRACE is defined,
    /// so their arguments are not even evaluated.
    /// </summary>
    [Conditional("EVDAFEN_DEBUG_TRACE")]
    public void Log(String message, params object[] args)
    {
        UnityEngine.Debug.Log(String.Format(message, args));
    }

    public void LogWarning(String message, params object[] args)
    {
        EvdaFenDebugTrace.TaggedWarning(tag, message, args);
    }

    public void LogError(String message, params object[] args)
    {
        EvdaFenDebugTrace.TaggedError(tag, message, args);
    }

    public void LogException(Exception exception)
    {
        // The exception object is passed as the format argument, so only the message text is used
        // as the format string.
        EvdaFenDebugTrace.TaggedError(tag, exception.Message, exception);
    }

    [Conditional("EVDAFEN_DEBUG_TRACE")]
    public void LogBreadCrumbs(String message)
    {
        if (EvdaFenCrashReporter.HasInstance)
            EvdaFenCrashReporter.Instance.LogBreadCrumbs(message);
    }
}
