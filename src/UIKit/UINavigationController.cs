/*
 * Manages a stack of view controllers whose views are shown inside ContentView. Each push, pop or
 * replace reads the visible controller, changes the list, then calls
 * TransitionWithSourceController. That method asks the delegate for an animation controller, falls
 * back to a built-in push or pop animation, and runs it with a context holding the From and To
 * controllers. The context's completion callback sends the disappear and appear lifecycle calls
 * and detaches the source. InitWithNavigationBar must run before any stack call, because it
 * creates the list that the locks and index reads use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

namespace UIKit {
	public class UINavigationController : UIViewController {
		public UIView ContentView;

		protected Transform cachedContentViewTransform;

		/// <summary>
		/// Holds the running transition's context until its completion callback clears it.
		/// </summary>
		UIViewControllerContextConcreteTransitioning _currentAnimationContext;

		private List<UIViewController> _viewControllers;
		public List<UIViewController> ViewControllers {
			get {
				return _viewControllers;
			}
			set {
				SetViewControllers(value.ToArray());
			}
		}

		/// <summary>
		/// A presented controller takes precedence over the top of the stack.
		/// </summary>
		public UIViewController VisibleViewController {
			get {
				if (PresentedViewController != null) {
					return PresentedViewController;
				}
				return TopViewController;
			}
		}

		public UIViewController TopViewController {
			get {
				// Returns null both before InitWithNavigationBar creates the list and when the
				// stack is empty.
				if (_viewControllers == null) {
					return null;
				}
				if (_viewControllers.Count == 0) {
					return null;
				}
				return _viewControllers[_viewControllers.Count-1];
			}
		}

		public UIViewController RootViewController {
			get {
				// Unlike TopViewController, this reads the list without a null check.
				if (_viewControllers.Count == 0) {
					return null;
				}
				return _viewControllers[0];
			}
		}

		public void SetViewControllers(UIViewController[] viewControllers) {
			SetViewControllers(viewControllers, true);
		}

		public IUINavigationControllerDelegate Delegate {
			get {
				// Reads null when WeakDelegate holds an object that does not implement the
				// interface.
				return WeakDelegate as IUINavigationControllerDelegate;
			}
			set {
				WeakDelegate = value;
			}
		}

		private object _weakDelegate;
		public object WeakDelegate {
			get {
				return _weakDelegate;
			}
			set {
				_weakDelegate = value;
			}
		}

		/// <summary>
		/// Stores the function on an internal delegate object. Both the getter and the setter put a
		/// fresh one into WeakDelegate when it holds anything else, so a delegate assigned earlier
		/// is dropped.
		/// </summary>
		public Func<UINavigationController, UINavigationControllerOperation, UIViewController, UIViewController, IUIViewControllerAnimatedTransitioning> GetAnimationControllerForOperation {
			get {
				var del = EnsureUINavigationControllerDelegate();
				return del._getAnimationControllerForOperation;
			}
			set {
				var del = EnsureUINavigationControllerDelegate();
				del._getAnimationControllerForOperation = value;
			}
		}

		class _UINavigationControllerDelegate : UINavigationControllerDelegate {
			public Func<UINavigationController, UINavigationControllerOperation, UIViewController, UIViewController, IUIViewControllerAnimatedTransitioning> _getAnimationControllerForOperation;
			/// <summary>
			/// Calls the stored function, or returns null so the default push or pop animation is
			/// used.
			/// </summary>
			public override IUIViewControllerAnimatedTransitioning GetAnimationControllerForOperation(UINavigationController navigationController, UINavigationControllerOperation operation, UIViewController fromViewController, UIViewController toViewController) {
				var fn = _getAnimationControllerForOperation;
				if (fn != null) {
					return fn(navigationController, operation, fromViewController, toViewController);
				}
				return default(IUIViewControllerAnimatedTransitioning);
			}
		}

		_UINavigationControllerDelegate EnsureUINavigationControllerDelegate() {
			var del = WeakDelegate;
			if (del == null || !(del is _UINavigationControllerDelegate)) {
				del = new _UINavigationControllerDelegate();
				WeakDelegate = del;
			}
			return (_UINavigationControllerDelegate)del;
		}

		public void SetViewControllers(UIViewController[] viewControllers, bool animated) {
			// Read before the list is replaced, so the transition runs from the old visible
			// controller to the new top. Example: replacing [A,B] with [C,D] runs a Push from B to
			// D.
			var source = VisibleViewController;
			lock(_viewControllers) {
				_viewControllers = new List<UIViewController>(viewControllers);
			}
			
			if (viewControllers.Length > 1) {
				// Only logs; every controller in the array is kept in the stack.
				Debug.Log("viewControllers.Count > 1");
			}
			var destination = VisibleViewController;
			TransitionWithSourceController(source, destination, UINavigationControllerOperation.Push, animated, null);
		}

		public void PushViewController(UIViewController viewController, bool animated) {
			// Read before appending, so the transition goes from the old top to the pushed
			// controller.
			var source = VisibleViewController;
			TransitionWithSourceController(source, viewController, UINavigationControllerOperation.Push, animated, null);
			lock(_viewControllers) {
				_viewControllers.Add(viewController);
			}
		}

		public void PopViewController(bool animated) {
			// The root controller is never popped.
			if (ViewControllers.Count == 1) {
				return; 
			}

			UIViewController source = null;
			lock(_viewControllers) {
				// Example: stack [A,B,C] gives source C; C is removed and B becomes the
				// destination of a Pop transition.
				source = VisibleViewController;
				_viewControllers.RemoveAt(_viewControllers.Count-1);
			}

			var destination = VisibleViewController;

			TransitionWithSourceController(source, destination, UINavigationControllerOperation.Pop, animated, null);
		}

		public void PopToViewController(UIViewController viewController, bool animated) {
			// Keeps the controllers up to and including viewController. The index is taken before
			// the lock.
			var index = ViewControllers.IndexOf(viewController);
			UIViewController source = null;
			lock(_viewControllers) {
				source = VisibleViewController;
				_viewControllers.RemoveRange(index+1, _viewControllers.Count-(index+1));
			}
			var destination = VisibleViewController;
			TransitionWithSourceController(source, destination, UINavigationControllerOperation.Pop, animated, null);
		}

		public void PopToRootViewController(bool animated) {
			if (ViewControllers.Count == 1) {
				return;
			}

			UIViewController source = null;
			lock(_viewControllers) {
				source = VisibleViewController;
				// Controllers between the root and the last one are detached and destroyed here.
				// The last one is the transition source, which the pop animation destroys when it
				// finishes.
				for (var i = 1; i < _viewControllers.Count-1; i++) {
					_viewControllers[i].RemoveFromParentViewController();
					Destroy(_viewControllers[i].gameObject);
				}
				_viewControllers.RemoveRange(1, _viewControllers.Count-1);
			}
			var destination = VisibleViewController;
			TransitionWithSourceController(source, destination, UINavigationControllerOperation.Pop, animated, null);
		}

		protected override void Awake() {
			base.Awake();
            // Transform.Find returns null when no child named ContentView exists at the time Awake
            // runs.
            cachedContentViewTransform = cachedViewTransform.Find("ContentView");
		}

		public UINavigationController InitWithRootViewController(UIViewController viewController) {
			InitWithNavigationBar();
			// Uses Unity object truthiness, so a destroyed controller counts as null and the stack
			// stays empty.
			if (viewController) {
				// Goes through SetViewControllers with animation enabled, so the root is shown by
				// a Push that has no source.
				ViewControllers = new List<UIViewController>(new[] {viewController});
			}
			return this;
		}

		public UINavigationController InitWithNavigationBar() {
			_viewControllers = new List<UIViewController>() ;
			// This object's own UIView becomes View; the new content view is added as its child
			// and serves as the container for every transition.
			var topView = cachedViewTransform.GetComponent<UIView>();

			var contentView = UIView.Create();
				contentView.name = "ContentView";
				contentView.ViewController = this;

			View = topView;
			ContentView = contentView;
			
			topView.AddChildView(contentView);
			return this;
		}

		public static UINavigationController Create() {
			var obj = new GameObject();
				obj.name = typeof(UINavigationController).Name;
				obj.layer = LayerMask.NameToLayer("UI");
			// Returns the component without initialising it; call InitWithNavigationBar or
			// InitWithRootViewController before using the stack.
			var nav = obj.AddComponent<UINavigationController>();
			return nav;
		}

		void TransitionWithSourceController(UIViewController source, UIViewController destination, UINavigationControllerOperation operation, bool animated, System.Action completionHandler) {
			// There is nothing to hide or show.
			if (source == null && destination == null) {
				return;
			}

			IUIViewControllerAnimatedTransitioning animationController = null;
			if (Delegate != null) {
				animationController = Delegate.GetAnimationControllerForOperation(this, operation, source, destination);
			}
			if (animationController == null) {
				// None and Push both use the slide-up push animation; Pop uses the slide-down pop
				// animation.
				switch (operation) {
				case UINavigationControllerOperation.None:
					animationController = new UINavigationControllerPushTransitioning();
					break;
				case UINavigationControllerOperation.Push:
					animationController = new UINavigationControllerPushTransitioning();
					break;
				case UINavigationControllerOperation.Pop:
					animationController = new UINavigationControllerPopTransitioning();
					break;
				}
			}

			// Runs when the animation controller calls CompleteTransition. Lifecycle calls go only
			// to controllers whose objects are active in the hierarchy.
			var completeCallback = new System.Action(()=>{
				if (source != null && source.gameObject.activeInHierarchy) source.ViewDidDisappear(animated);
				if (destination != null && destination.gameObject.activeInHierarchy) destination.ViewDidAppear(animated);
				if (source != null) {
					source.RemoveFromParentViewController();
				}
				if (Delegate != null) {
					Delegate.DidShowViewController(this, destination, animated);
				}
				_currentAnimationContext = null;
				if (completionHandler != null) {
					completionHandler();
				}
			});

			// Only non-null controllers get an entry, so the first push has just a To key.
			var destinations = new Dictionary<UITransitionContext, UIViewController>();
			if (source != null) {
				destinations[UITransitionContext.From] = source;
			}
			if (destination != null) {
				destinations[UITransitionContext.To] = destination;
			}

			var animationContext = new UIViewControllerContextConcreteTransitioning(ContentView, destinations, animated, animationController, completeCallback);
			_currentAnimationContext = animationContext;

			// The destination becomes a child controller before the animation starts; the source
			// is detached only in the completion callback.
			AddChildViewController(destination);

			if (source != null && source.gameObject.activeInHierarchy) source.ViewWillDisappear(animated);
			// Start is called by hand on the destination before ViewWillAppear.
			if (destination != null && destination.gameObject.activeInHierarchy) { destination.Start(); destination.ViewWillAppear(animated); }
			animationController.AnimateTransition(_currentAnimationContext);
		}

		public override void ViewWillDisappear(bool animated) {
			base.ViewWillDisappear(animated);
			// Forwards the lifecycle call to the visible child only when its own object is active.
			if (VisibleViewController.gameObject.activeSelf) VisibleViewController.ViewWillDisappear(animated);
		}
		public override void ViewDidDisappear(bool animated) {
			base.ViewDidDisappear(animated);
			if (VisibleViewController.gameObject.activeSelf) VisibleViewController.ViewDidDisappear(animated);
		}
	}
}
