/*
 * Which way an edit menu's arrow points, or the default choice.
 */
namespace UIKit {
	public enum UIMenuControllerArrowDirection {
		Default,
		Up,
		Down,
		Left,
		Right
	}
}
