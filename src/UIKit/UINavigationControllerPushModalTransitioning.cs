/*
 * Presents a controller modally by raising its view from below the screen to the origin while a
 * shield over the source fades to half opacity. Input on uiCamera is blocked during the slide, and
 * the destination object is activated at the end if it was inactive. With no source, no shield is
 * added and the destination view is not added to the container here.
 */
using UnityEngine;
using DG.Tweening;

namespace UIKit {
	class UINavigationControllerPushModalTransitioning : UIViewControllerAnimatedTransitioning {
		public override void AnimateTransition(IUIViewControllerContextTransitioning transitionContext = null) {
			var source = transitionContext.GetViewControllerForKey(UITransitionContext.From);
			var destination = transitionContext.GetViewControllerForKey(UITransitionContext.To);
			var container = transitionContext.ContainerView;

			UIPanel shieldPanel = null;

			if (source == null) {
			} else {
				// The shield goes above the source view and the destination above that, so the
				// half-opaque shield covers only the source.
				container.InsertChildViewAbove(source.ShieldView, source.View);
				container.AddChildView(destination.View);
				shieldPanel = source.ShieldView.GetComponent<UIPanel>();
			}

			var tans = destination.View.transform;
			
			BringToFront(tans.gameObject);
			destination.View.transform.localPosition = new Vector3(0, -Screen.height, 0);

			var sequence = DOTween.Sequence();
				sequence.SetUpdate(true);
				sequence.AppendInterval(0.01f);
				sequence.OnStart(()=>{
					uiCamera.useTouch = false;
					uiCamera.useMouse = false;
					// When the sequence starts, resets the start point to twice the screen height
					// below. Example: 1080 gives -2160, so the view slides 2160 units.
					tans.localPosition = new Vector3(0, -Screen.height*2, 0);
					if (shieldPanel != null) {
						shieldPanel.alpha = 0;
					}
				});
				sequence.Insert(0.01f, tans.DOLocalMove(Vector3.zero, TransitionDuration(transitionContext)));
				if (shieldPanel != null) {
					// Fades the shield alpha from 0 to 0.5 over the same duration as the slide.
					sequence.Insert(0.01f, DOTween.To(()=>{
						return shieldPanel.alpha;
					}, (x)=>{
						shieldPanel.alpha = x;
					}, 0.5f, TransitionDuration(transitionContext)));
				}
				sequence.OnComplete(()=>{
					uiCamera.useTouch = true;
					uiCamera.useMouse = true;
				    if (tans != null && tans.gameObject != null && tans.gameObject.activeSelf == false) {
				        tans.gameObject.SetActive(true);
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
