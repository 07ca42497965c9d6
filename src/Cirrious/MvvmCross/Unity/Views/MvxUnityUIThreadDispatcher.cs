/*
 * Queues actions through a delegate supplied by a subclass, wrapping each in the base class's
 * exception masking.
 */
using System;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.Unity.Views
{
	public abstract class MvxUnityUIThreadDispatcher : MvxMainThreadDispatcher
	{
	    private readonly Action<Action> _dispatcher;

        protected MvxUnityUIThreadDispatcher(Action<Action> dispatcher)
	    {
	        _dispatcher = dispatcher;
	    }

	    public bool RequestMainThreadAction(Action action)
		{
		    _dispatcher(() =>
		        {
		            ExceptionMaskedAction(action);
		        });
		    // Returns true whatever the delegate does with the action.
		    return true;
		}
	}
}
