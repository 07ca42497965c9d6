/*
 * Makes sure a view controller that owns a binding context has one, and clears all its bindings on
 * the controller's dispose event before the base handler runs.
 */
using System;
using Cirrious.CrossCore.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Gives the view controller a binding context and clears its bindings when it is disposed.
    /// </summary>
    public class MvxBindingViewControllerAdapter : MvxBaseViewControllerAdapter
    {
        public MvxBindingViewControllerAdapter(IMvxEventSourceViewController eventSource)
            : base(eventSource)
        {
            // The source must also own a binding context, which the cast in BindingContextOwner
            // relies on. The base constructor has already subscribed the handlers by the time this
            // check throws.
            if (!(eventSource is IMvxBindingContextOwner))
                throw new ArgumentException("eventSource must be an IMvxBindingContextOwner", "eventSource");

            if (BindingContextOwner.BindingContext == null)
                BindingContextOwner.BindingContext = new MvxBindingContext();
        }

        protected IMvxBindingContextOwner BindingContextOwner
        {
            get { return (IMvxBindingContextOwner)EventSource; }
        }

        public override void HandleDisposeCalled(object sender, EventArgs e)
        {
            BindingContextOwner.ClearAllBindings();
            base.HandleDisposeCalled(sender, e);
        }
    }
}
