/*
 * Dismisses a modally shown controller by sliding its view off the bottom of the screen and then
 * destroying it. A shield view is placed under the destination view, and input on uiCamera is off
 * while the slide runs. The context is completed once the source is destroyed; with no source the
 * destination view is just added.
 */
using UnityEngine;
using DG.Tweening;

namespace UIKit {
	class UINavigationControllerPopModalTransitioning : UIViewControllerAnimatedTransitioning {
		public override void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null) {
			var source = transitionContext.GetViewControllerForKey(UITransitionContext.From);
			var destination = transitionContext.GetViewControllerForKey(UITransitionContext.To);
			var container = transitionContext.ContainerView;

			if (source == null) {
				container.AddChildView(destination.View);
				transitionContext.CompleteTransition(true);
				return;
			}

			// The shield sits directly below the destination's view in the container.
			container.InsertChildViewBelow(destination.ShieldView, destination.View);

			var sequence = DOTween.Sequence();
				// Runs on unscaled time, so a timeScale of zero does not stall the slide.
				sequence.SetUpdate(true);
				sequence.OnStart(()=>{
					uiCamera.useTouch = false;
					uiCamera.useMouse = false;
				});
				sequence.AppendInterval(0.01f);
				// Example: with Screen.height 1080 the source view moves to y = -2160, fully off
				// screen.
				sequence.Insert(0.01f, source.View.transform.DOLocalMove(new Vector3(0, -Screen.height * 2, 0), TransitionDuration(transitionContext)));
				sequence.OnComplete(()=>{
					uiCamera.useTouch = true;
					uiCamera.useMouse = true;
					if (source != null) {
						GameObject.Destroy(source.gameObject);
					}
					if (transitionContext != null) {
						transitionContext.CompleteTransition(true);
					}
				});
				sequence.Play();
		}
		
		/// <summary>
		/// Returns zero when the context is not animated.
		/// </summary>
		public override float TransitionDuration(IUIViewControllerContextTransitioning transitionContext = null) {
			if (!transitionContext.IsAnimated) {
				return 0;
			}
			return UIAnimationDuration;
		}
	}
}
