using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Engine component that owns a view (the UIView on the same GameObject, added when missing).
	/// ViewDidLoad runs once, at the component's Start; the appear and disappear calls come from
	/// the navigation and tab bar controllers.
	/// </summary>
	public class UIViewController : MonoBehaviour, IDisposable {
		[NonSerialized]
		public UIView View;

		protected Transform cachedViewTransform;

		UIView _shieldView;
		bool _viewLoaded;
		bool _disposed;
		readonly List<UIViewController> _childViewControllers = new List<UIViewController>();

		public UIViewController ParentViewController { get; private set; }

		public UIViewController PresentedViewController { get; set; }

		/// <summary>The object that supplies this controller's presentation transitions; null keeps the default ones.</summary>
		public object TransitioningDelegate { get; set; }

		public List<UIViewController> ChildViewControllers {
			get { return _childViewControllers; }
		}

		/// <summary>
		/// Dimming view laid under a modal; created on first use with its own panel.
		/// </summary>
		public UIView ShieldView {
			get {
				if (_shieldView == null) {
					_shieldView = UIView.Create();
					_shieldView.name = "ShieldView";
					_shieldView.gameObject.AddComponent<UIPanel>();
				}
				return _shieldView;
			}
		}

		protected virtual void Awake() {
			LoadView();
		}

		public virtual void Start() {
			if (!_viewLoaded) {
				_viewLoaded = true;
				ViewDidLoad();
			}
		}

		protected virtual void OnEnable() {
		}

		protected virtual void OnDestroy() {
			Dispose();
		}

		protected virtual void LoadView() {
			if (View == null) {
				View = GetComponent<UIView>();
				if (View == null)
					View = gameObject.AddComponent<UIView>();
			}
			View.ViewController = this;
			cachedViewTransform = View.transform;
		}

		protected virtual void ViewDidLoad() {
		}

		public virtual void ViewWillAppear(bool animated) {
		}

		public virtual void ViewDidAppear(bool animated) {
		}

		public virtual void ViewWillDisappear(bool animated) {
		}

		public virtual void ViewDidDisappear(bool animated) {
		}

		public void AddChildViewController(UIViewController childController) {
			if (childController == null || childController.ParentViewController == this)
				return;
			childController.RemoveFromParentViewController();
			childController.ParentViewController = this;
			_childViewControllers.Add(childController);
		}

		public void RemoveFromParentViewController() {
			if (ParentViewController == null)
				return;
			ParentViewController._childViewControllers.Remove(this);
			ParentViewController = null;
		}

		public void Dispose() {
			if (_disposed)
				return;
			_disposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
		}
	}
}
