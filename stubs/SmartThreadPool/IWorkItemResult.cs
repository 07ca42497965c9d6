// Stand-in for SmartThreadPool's IWorkItemResult / IWorkItemResult<TResult> (the handle of a queued work item).
using System;

namespace Amib.Threading
{
    public interface IWorkItemResult
    {
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        /// <summary>Waits for the item; rethrows its exception wrapped in WorkItemResultException.</summary>
        object GetResult();
    }

    public interface IWorkItemResult<TResult> : IWorkItemResult
    {
        new TResult GetResult();
    }

    public class WorkItemResultException : Exception
    {
        public WorkItemResultException(string message, Exception inner) : base(message, inner) { }
    }

    public class WorkItemCancelException : Exception
    {
        public WorkItemCancelException(string message) : base(message) { }
    }
}
