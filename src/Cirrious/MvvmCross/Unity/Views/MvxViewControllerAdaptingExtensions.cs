/*
 * Extension that prepares an event-source view controller for binding by constructing two adapters
 * around it, one of each adapter type.
 */
using Cirrious.CrossCore.Unity.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    public static class MvxViewControllerAdaptingExtensions
    {
        public static void AdaptForBinding(this IMvxEventSourceViewController view)
        {
            var dialogViewController = new MvxViewControllerAdapter(view);
            var splashViewController = new MvxBindingViewControllerAdapter(view);
        }
    }
}
