/*
 * Routes MvvmCross traces to Unity's Debug log. The lazy overload and the formatted overload both
 * reduce to the plain-string overload. That overload prefixes the tag and the level, then picks
 * LogError, LogWarning or Log by level.
 */
using System;
using Cirrious.CrossCore.Platform;
using UnityEngine;

namespace EvdaFen.MvvmCross.Unity.Platform
{
    /// <summary>
    /// Writes MvvmCross traces to the engine's log: errors as errors, warnings as warnings.
    /// </summary>
    public class MvxDebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            Trace(level, tag, message());
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            // Formatting is skipped when no args are given, so a message containing braces but no
            // arguments passes through unchanged instead of reaching string.Format.
            Trace(level, tag, args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            // Example: tag "Net", level Warning, message "slow" gives "Net: Warning: slow", which
            // goes to LogWarning.
            string line = tag + ": " + level + ": " + message;
            if (level == MvxTraceLevel.Error)
                Debug.LogError(line);
            else if (level == MvxTraceLevel.Warning)
                Debug.LogWarning(line);
            else
                Debug.Log(line);
        }
    }
}
