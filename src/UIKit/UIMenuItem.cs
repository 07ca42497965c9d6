/*
 * Pairs a menu title with the Action to run for it.
 */
using System;

namespace UIKit {
	public class UIMenuItem {
		public UIMenuItem() {
		}

		public Action Action {
			get;
			set;
		}

		public String Title {
			get;
			set;
		}
	}
}
