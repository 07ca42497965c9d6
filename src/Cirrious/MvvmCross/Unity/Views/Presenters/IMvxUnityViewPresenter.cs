/*
 * Adds modal presentation, a notice that a modal closed by itself, and the visible view model to
 * the common view presenter.
 */
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UIKit;

namespace Cirrious.MvvmCross.Unity.Views.Presenters
{
    public interface IMvxUnityViewPresenter : IMvxViewPresenter
    {
        bool PresentModalViewController(UIViewController viewController, bool animated);
        void NativeModalViewControllerDisappearedOnItsOwn();
        IMvxViewModel GetVisibleViewModel();
    }
}
