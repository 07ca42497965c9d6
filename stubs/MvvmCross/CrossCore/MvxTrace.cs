// Stand-in for MvvmCross's tracing (Cirrious.CrossCore.Platform): MvxTraceLevel, IMvxTrace and MvxTrace,
// which writes to the registered IMvxTrace or else to the console.
using System;

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }

    public static class MvxTrace
    {
        public const string DefaultTag = "mvx";

        /// <summary>Where traces go; null writes to the console.</summary>
        public static IMvxTrace Output { get; set; }

        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            TaggedTrace(level, DefaultTag, message, args);
        }

        public static void Trace(string message, params object[] args) { TaggedTrace(MvxTraceLevel.Diagnostic, DefaultTag, message, args); }
        public static void Warning(string message, params object[] args) { TaggedTrace(MvxTraceLevel.Warning, DefaultTag, message, args); }
        public static void Error(string message, params object[] args) { TaggedTrace(MvxTraceLevel.Error, DefaultTag, message, args); }

        public static void TaggedTrace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            var output = Output;
            if (output != null)
            {
                output.Trace(level, tag, message, args);
                return;
            }
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            var line = string.Format("{0}: {1}: {2}", tag, level, text);
            if (level == MvxTraceLevel.Error)
                Console.Error.WriteLine(line);
            else
                Console.WriteLine(line);
        }
    }
}
