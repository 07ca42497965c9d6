/*
 * Logs named events with a parameter dictionary and exposes an IsThreadable flag.
 */
using System.Collections.Generic;
namespace EvdaFen.Diagnostics
{
    public interface IEventLoggable
    {
        bool IsThreadable { get; }
        void LogEvent(string eventName, Dictionary<string, object> parameters);
    }
}
