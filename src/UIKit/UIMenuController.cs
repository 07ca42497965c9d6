/*
 * Holds menu items, visibility, arrow direction and a frame; SetMenuVisible and SetTarget have
 * empty bodies and change no state.
 */
using UnityEngine;

namespace UIKit {
	public class UIMenuController {
		public Transform MenuFrame;
		public UIMenuControllerArrowDirection ArrowDirection;

		public UIMenuController() {
		}

		public UIMenuItem[] MenuItems {
			get;
			set;
		}

		public bool MenuVisible {
			get;
			set;
		}

		public void SetMenuVisible(bool visible, bool animated) {
		}

		public void SetTarget(Transform target, Transform inView) {
		}
	}
}
