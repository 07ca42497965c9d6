using UIKit;

namespace Cirrious.MvvmCross.Unity.Views.Presenters
{
    /// <summary>
    /// Something that can show a view controller modally.
    /// </summary>
    public interface IMvxUnityModalHost
    {
        bool PresentModalViewController(UIViewController viewController, bool animated);
        void NativeModalViewControllerDisappearedOnItsOwn();
    }
}
