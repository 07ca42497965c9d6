using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Shows at most one of its view controllers: the selected one is switched on under this
	/// controller's view, the others are switched off. SelectedIndex -1 shows none.
	/// </summary>
	public class UITabBarController : UIViewController {
		List<UIViewController> _viewControllers = new List<UIViewController>();
		int _selectedIndex = -1;

		public event EventHandler<UITabBarSelectionEventArgs> ViewControllerSelected;

		public List<UIViewController> ViewControllers {
			get { return _viewControllers; }
			set {
				_viewControllers = value ?? new List<UIViewController>();
				foreach (var viewController in _viewControllers) {
					if (viewController == null)
						continue;
					AddChildViewController(viewController);
					View.AddChildView(viewController.View);
				}
				_selectedIndex = -1;
			}
		}

		public UIViewController SelectedViewController {
			get {
				if (_selectedIndex < 0 || _selectedIndex >= _viewControllers.Count)
					return null;
				return _viewControllers[_selectedIndex];
			}
		}

		public int SelectedIndex {
			get { return _selectedIndex; }
			set {
				if (value == _selectedIndex)
					return;
				var previous = SelectedViewController;
				_selectedIndex = (value >= 0 && value < _viewControllers.Count) ? value : -1;
				var next = SelectedViewController;

				if (previous != null && previous != next) {
					previous.ViewWillDisappear(false);
					previous.View.Hidden = true;
					previous.gameObject.SetActive(false);
					previous.ViewDidDisappear(false);
				}
				if (next != null && previous != next) {
					next.gameObject.SetActive(true);
					next.View.Hidden = false;
					// A tab that is a navigation controller shows its visible controller, loaded
					// before it appears.
					var shown = next is UINavigationController ? ((UINavigationController)next).VisibleViewController : null;
					if (shown != null) { shown.gameObject.SetActive(true); shown.View.Hidden = false; shown.Start(); }
					next.Start();
					next.ViewWillAppear(false);
					next.ViewDidAppear(false);
				}

				var handler = ViewControllerSelected;
				if (handler != null)
					handler(this, new UITabBarSelectionEventArgs(next));
			}
		}
	}
}
