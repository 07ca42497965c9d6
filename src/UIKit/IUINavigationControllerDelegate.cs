/*
 * Hears before and after a navigation controller shows a view controller. It can also return the
 * animator to use for a push or pop between two controllers.
 */
namespace UIKit {
	public interface IUINavigationControllerDelegate {
		void WillShowViewController(UINavigationController navigationController, UIViewController willShowViewController, bool animated);
		void DidShowViewController(UINavigationController navigationController, UIViewController didShowViewController, bool animated);
		IUIViewControllerAnimatedTransitioning GetAnimationControllerForOperation(UINavigationController navigationController, UINavigationControllerOperation operation, UIViewController fromViewController, UIViewController toViewController);
	}
}
