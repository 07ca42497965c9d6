/*
 * Pushes a controller by adding its view below the screen and sliding it up to the origin, hiding
 * the source view as the slide begins. The source stays in the container, hidden, until a pop
 * shows it again. Input on uiCamera is blocked during the slide; with no source the destination is
 * added and the transition completes at once.
 */
using UnityEngine;
using DG.Tweening;

namespace UIKit {
	class UINavigationControllerPushTransitioning : UIViewControllerAnimatedTransitioning {
		public override void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null) {
			var source = transitionContext.GetViewControllerForKey(UITransitionContext.From);
			var destination = transitionContext.GetViewControllerForKey(UITransitionContext.To);
			var container = transitionContext.ContainerView;

			if (source == null) {
				container.AddChildView(destination.View);
				transitionContext.CompleteTransition(true);
				return;
			}

			container.AddChildView(destination.View);
			// Placed one screen height down before the sequence starts and placed there again in
			// OnStart. Example: Screen.height 1080 gives y = -1080.
			destination.View.transform.localPosition = new Vector3(0, -Screen.height, 0);

			var sequence = DOTween.Sequence();
				sequence.AppendInterval(0.01f);
				sequence.SetUpdate(true);
				sequence.OnStart(()=>{
					uiCamera.useTouch = false;
					uiCamera.useMouse = false;
					// The covered view is hidden rather than removed; the pop animation unhides
					// it.
					source.View.Hidden = true;
					if (destination != null) {
						destination.View.transform.localPosition = new Vector3(0, -Screen.height, 0);
					}
				});
				sequence.Insert(0.01f, destination.View.transform.DOLocalMove(Vector3.zero, TransitionDuration(transitionContext)));
				sequence.OnComplete(()=>{
					uiCamera.useTouch = true;
					uiCamera.useMouse = true;
					if (destination != null) {
						destination.View.Hidden = false;
					}
					if (transitionContext != null) {
						transitionContext.CompleteTransition(true);
					}
				});
				sequence.Play();
		}

		public override float TransitionDuration(IUIViewControllerContextTransitioning transitionContext = null) {
			if (!transitionContext.IsAnimated) {
				return 0;
			}
			return UIAnimationDuration;
		}
	}
}
