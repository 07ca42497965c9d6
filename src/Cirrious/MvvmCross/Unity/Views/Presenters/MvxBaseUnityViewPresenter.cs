/*
 * Default presenter whose members do almost nothing: Show is empty, presentation hints are only
 * logged as warnings, modal presentation reports false, and no view model is reported as visible.
 * Subclasses override these to do real work.
 */
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Unity.Views;
using UIKit;

namespace Cirrious.MvvmCross.Unity.Views.Presenters
{
    public class MvxBaseUnityViewPresenter
        : IMvxUnityViewPresenter
        , IMvxUnityModalHost
    {
        public MvxBaseUnityViewPresenter()
		{
		}

        public virtual void Show(MvxViewModelRequest request)
        {
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            MvxTrace.Warning("Hint ignored {0}", hint.GetType().Name);
        }

        public virtual bool PresentModalViewController(UIViewController viewController, bool animated)
        {
            // Returns false, meaning nothing was presented here.
            return false;
        }

        public virtual void NativeModalViewControllerDisappearedOnItsOwn()
        {
        }

        public virtual IMvxViewModel GetVisibleViewModel()
        {
            return null;            
        }
    }
}
