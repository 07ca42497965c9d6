// Stand-in for the engine's Debug log (UnityEngine): prints to the console with a level prefix.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, whereas Unity gives false in a release player.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static bool developerConsoleVisible { get; set; }

        [ThreadStatic] static bool s_inHandler;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "[log] " : type == LogType.Warning ? "[warning] " : type == LogType.Exception ? "[exception] " : type == LogType.Assert ? "[assert] " : "[error] ";
            lock (typeof(Debug)) Console.WriteLine(prefix + message + (type == LogType.Exception && stackTrace != null ? "\n" + stackTrace : ""));
            if (s_inHandler) return;                 // a log handler that logs does not call itself again
            s_inHandler = true;
            try { Application.RaiseLog(message, stackTrace ?? "", type); }
            finally { s_inHandler = false; }
        }

        public static void Log(object message) { Write(LogType.Log, Str(message), null); }
        /// <summary>
        /// The context object is dropped in this stub, whereas Unity's editor console uses it to
        /// point at the object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message), null); }
        public static void Assert(bool condition, object message, Object context) { Assert(condition, message); }
        /// <summary>
        /// This does nothing here, while Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// This does nothing here, while Unity pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void DebugBreak() { }
        public static void ClearDeveloperConsole() { }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
