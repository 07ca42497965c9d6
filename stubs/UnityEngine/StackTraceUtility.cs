// Stand-in for the engine's StackTraceUtility (UnityEngine): stack traces as text.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return new StackTrace(1, true).ToString(); }
    }
}
