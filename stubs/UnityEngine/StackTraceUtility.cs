// Stand-in for the engine's StackTraceUtility (UnityEngine): stack traces as text.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return new StackTrace(1, true).ToString(); }
        public static string ExtractStringFromException(object exception)
        {
            var e = exception as Exception;
            return e == null ? "" : e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
        }
    }
}
