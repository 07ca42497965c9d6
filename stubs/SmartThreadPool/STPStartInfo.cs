// Stand-in for SmartThreadPool's STPStartInfo (the pool's thread limits and thread priority).
using System.Threading;

namespace Amib.Threading
{
    public class STPStartInfo
    {
        /// <summary>Milliseconds a worker above MinWorkerThreads waits for work before it ends.</summary>
        public int IdleTimeout { get; set; } = 60000;
        public int MaxWorkerThreads { get; set; } = 25;
        public int MinWorkerThreads { get; set; } = 0;
        public ThreadPriority ThreadPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>The priority of work queued without one.</summary>
        public WorkItemPriority WorkItemPriority { get; set; } = WorkItemPriority.Normal;
    }
}
