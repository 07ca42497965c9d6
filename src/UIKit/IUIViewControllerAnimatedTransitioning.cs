/*
 * An animator that runs a transition on a context and reports the transition's duration.
 */
namespace UIKit {
	public interface IUIViewControllerAnimatedTransitioning {
		void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null);
		float TransitionDuration(IUIViewControllerContextTransitioning transitionContext = null);
	}
}
