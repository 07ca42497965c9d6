// Stand-in for MvvmCross's MvxMainThreadDispatcher base (Cirrious.CrossCore.Core): the platform
// dispatcher derives from it; the thread that creates it counts as the main thread.
using System;
using System.Threading;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore.Core
{
    public abstract class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>
    {
        private static int _mainThreadId = -1;

        protected MvxMainThreadDispatcher()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>True on the thread that created the dispatcher, or when none was created yet.</summary>
        public static bool IsOnMainThread
        {
            get { return _mainThreadId < 0 || _mainThreadId == Thread.CurrentThread.ManagedThreadId; }
        }

        /// <summary>Runs the action; an exception is logged and not passed on.</summary>
        protected static void ExceptionMaskedAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                MvxTrace.Error("Exception masked in main thread action: {0}", exception);
            }
        }
    }
}
