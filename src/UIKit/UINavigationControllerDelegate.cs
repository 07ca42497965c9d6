/*
 * Default navigation controller delegate whose callbacks do nothing. Returning null from
 * GetAnimationControllerForOperation makes UINavigationController fall back to its built-in push
 * or pop animation.
 */
namespace UIKit {
	public class UINavigationControllerDelegate : IUINavigationControllerDelegate {
		public virtual void WillShowViewController(UINavigationController navigationController, UIViewController willShowViewController, bool animated) {
			
		}
		public virtual void DidShowViewController(UINavigationController navigationController, UIViewController didShowViewController, bool animated) {
			
		}
		public virtual IUIViewControllerAnimatedTransitioning GetAnimationControllerForOperation(UINavigationController navigationController, UINavigationControllerOperation operation, UIViewController fromViewController, UIViewController toViewController) {
			return null;
		}
	}
}
