using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Unity.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Loads the view model of an IMvxUnityView that was made for a request once its view has loaded.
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
            // One made outside the views container (held by the scene or by another view's prefab) has no
            // request to load from: its owner gives it its data context.
            if (UnityView.Request != null || Mvx.Resolve<IMvxCurrentRequest>().CurrentRequest != null)
                UnityView.OnViewCreate();
            base.HandleViewDidLoadCalled(sender, e);
        }
    }
}
