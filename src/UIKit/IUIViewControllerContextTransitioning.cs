/*
 * What an animator reads during a transition, and the call that ends it.
 */
namespace UIKit {
	public interface IUIViewControllerContextTransitioning {
		UIView ContainerView { get; }
		bool IsAnimated { get; }
		UIViewController GetViewControllerForKey(UITransitionContext key);
		void CompleteTransition(bool didComplete);
	}
}
