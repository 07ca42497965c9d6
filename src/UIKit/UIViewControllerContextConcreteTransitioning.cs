/*
 * Holds what a navigation controller passes to its animator: the container view, the from and to
 * controllers keyed by UITransitionContext, the animated flag and a completion callback. The
 * animator reads these and calls CompleteTransition when it finishes. The completion then runs,
 * letting the controller finish the push or pop.
 */
using System;
using System.Collections.Generic;

namespace UIKit {
	/// <summary>
	/// The context a navigation controller hands to its animator: the container, the two
	/// controllers and the callback run once the animator completes.
	/// </summary>
	public class UIViewControllerContextConcreteTransitioning : IUIViewControllerContextTransitioning {
		readonly UIView _containerView;
		readonly Dictionary<UITransitionContext, UIViewController> _viewControllers;
		readonly bool _animated;
		readonly Action _completion;

		public UIViewControllerContextConcreteTransitioning(UIView containerView, Dictionary<UITransitionContext, UIViewController> viewControllers, bool animated, IUIViewControllerAnimatedTransitioning animator, Action completion) {
			_containerView = containerView;
			// Keeps the caller's dictionary itself, so later changes to it show through
			// GetViewControllerForKey.
			_viewControllers = viewControllers;
			_animated = animated;
			Animator = animator;
			_completion = completion;
		}

		public IUIViewControllerAnimatedTransitioning Animator { get; private set; }

		public UIView ContainerView {
			get { return _containerView; }
		}

		public bool IsAnimated {
			get { return _animated; }
		}

		public UIViewController GetViewControllerForKey(UITransitionContext key) {
			UIViewController viewController;
			// A key with no entry gives null rather than throwing.
			return _viewControllers.TryGetValue(key, out viewController) ? viewController : null;
		}

		/// <summary>
		/// didComplete is not read. The completion runs on every call, whatever the value, and
		/// again if called a second time.
		/// </summary>
		public void CompleteTransition(bool didComplete) {
			if (_completion != null)
				_completion();
		}
	}
}
