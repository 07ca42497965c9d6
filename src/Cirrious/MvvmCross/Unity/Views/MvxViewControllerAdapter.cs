using System;
using Cirrious.CrossCore.Unity.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Loads the view model of an IMvxUnityView once its view has loaded.
    /// </summary>
    public class MvxViewControllerAdapter : MvxBaseViewControllerAdapter
    {
        public MvxViewControllerAdapter(IMvxEventSourceViewController eventSource)
            : base(eventSource)
        {
            if (!(eventSource is IMvxUnityView))
                throw new ArgumentException("eventSource must be an IMvxUnityView", "eventSource");
        }

        protected IMvxUnityView UnityView
        {
            get { return (IMvxUnityView)EventSource; }
        }

        public override void HandleViewDidLoadCalled(object sender, EventArgs e)
        {
            UnityView.OnViewCreate();
            base.HandleViewDidLoadCalled(sender, e);
        }
    }
}
