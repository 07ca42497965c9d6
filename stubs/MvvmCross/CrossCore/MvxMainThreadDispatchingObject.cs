// Stand-in for MvvmCross's MvxMainThreadDispatchingObject (Cirrious.CrossCore.Core).
using System;

namespace Cirrious.CrossCore.Core
{
    public abstract class MvxMainThreadDispatchingObject
    {
        protected IMvxMainThreadDispatcher Dispatcher
        {
            get { return MvxSingleton<IMvxMainThreadDispatcher>.Instance; }
        }

        /// <summary>Runs at once on the main thread (or with no dispatcher), else queues on the dispatcher.</summary>
        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null || MvxMainThreadDispatcher.IsOnMainThread)
                action();
            else
                dispatcher.RequestMainThreadAction(action);
        }
    }
}
