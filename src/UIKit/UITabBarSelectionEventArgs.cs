using System;

namespace UIKit {
	public class UITabBarSelectionEventArgs : EventArgs {
		public UITabBarSelectionEventArgs(UIViewController viewController) {
			ViewController = viewController;
		}

		/// <summary>
		/// The selected tab's controller; null when no tab is selected.
		/// </summary>
		public UIViewController ViewController { get; private set; }
	}
}
