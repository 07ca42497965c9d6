using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Base of the navigation animators: the shared duration, the UI camera whose input they
	/// block while a transition runs, and bringing a view to the front.
	/// </summary>
	public abstract class UIViewControllerAnimatedTransitioning : IUIViewControllerAnimatedTransitioning {
		public const float UIAnimationDuration = 0.3f;

		UICamera _uiCamera;

		protected UICamera uiCamera {
			get {
				if (_uiCamera == null)
					_uiCamera = Object.FindObjectOfType<UICamera>();
				if (_uiCamera == null)
					_uiCamera = new GameObject("UICamera").AddComponent<UICamera>();
				return _uiCamera;
			}
		}

		public abstract void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null);

		public abstract float TransitionDuration(IUIViewControllerContextTransitioning transitionContext = null);

		protected void BringToFront(GameObject go) {
			go.transform.SetAsLastSibling();
		}
	}
}
