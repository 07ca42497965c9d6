// Stand-in for SmartThreadPool's IWorkItemResult / IWorkItemResult<TResult> (the handle of a queued work item).
using System;

namespace Amib.Threading
{
    public interface IWorkItemResult
    {
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        object State { get; }
        Exception Exception { get; }
        /// <summary>Removes the item if it has not started; true when it will not run.</summary>
        bool Cancel();
        bool Cancel(bool abortExecution);
        /// <summary>Waits for the item; rethrows its exception wrapped in WorkItemResultException.</summary>
        object GetResult();
        object GetResult(int millisecondsTimeout, bool exitContext);
    }

    public interface IWorkItemResult<TResult> : IWorkItemResult
    {
        new TResult GetResult();
        TResult Result { get; }
    }

    public class WorkItemResultException : Exception
    {
        public WorkItemResultException(string message, Exception inner) : base(message, inner) { }
    }

    public class WorkItemCancelException : Exception
    {
        public WorkItemCancelException(string message) : base(message) { }
    }

    public class WorkItemTimeoutException : Exception
    {
        public WorkItemTimeoutException(string message) : base(message) { }
    }
}
