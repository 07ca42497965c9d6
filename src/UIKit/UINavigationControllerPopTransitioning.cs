/*
 * Pops a pushed controller by sliding its view down off the screen, then destroys it and unhides
 * the destination. Input on uiCamera is blocked from the start of the sequence until it completes.
 * With no source, the destination view is added and the transition completes at once.
 */
using UnityEngine;
using DG.Tweening;

namespace UIKit {
	class UINavigationControllerPopTransitioning : UIViewControllerAnimatedTransitioning {
		public override void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null) {
			var source = transitionContext.GetViewControllerForKey(UITransitionContext.From);
			var destination = transitionContext.GetViewControllerForKey(UITransitionContext.To);
			var container = transitionContext.ContainerView;

			if (source == null) {
				container.AddChildView(destination.View);
				transitionContext.CompleteTransition(true);
				return;
			}

			var sequence = DOTween.Sequence();
				sequence.SetUpdate(true);
				sequence.AppendInterval(0.01f);
				sequence.OnStart(()=>{
					uiCamera.useTouch = false;
					uiCamera.useMouse = false;
				});
				// Starts after the 0.01 s interval; with Screen.height 800 the target y is -1600.
				sequence.Insert(0.01f, source.View.transform.DOLocalMove(new Vector3(0, -Screen.height * 2, 0), TransitionDuration(transitionContext)));
				sequence.OnComplete(()=>{
					uiCamera.useTouch = true;
					uiCamera.useMouse = true;
					if (source != null) {
						GameObject.Destroy(source.gameObject);
					}
					if (destination != null) {
						// Shows again the view that the push animation hid when this controller
						// was covered.
						destination.View.Hidden = false;
					}
					if (transitionContext != null) {
						transitionContext.CompleteTransition(true);
					}
				});
				sequence.Play();
		}
		
		public override float TransitionDuration(IUIViewControllerContextTransitioning transitionContext = null) {
			// Returns zero when the context is not animated.
			if (!transitionContext.IsAnimated) {
				return 0;
			}
			return UIAnimationDuration;
		}
	}
}
