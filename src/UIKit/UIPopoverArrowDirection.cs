/*
 * Plain sequential values, not flags, so directions cannot be combined bitwise.
 */
namespace UIKit {
	public enum UIPopoverArrowDirection {
		Up,
		Down,
		Left,
		Right,
		Any,
		Unknown
	}
}
