/*
 * The kind of navigation step taken: none, a push or a pop.
 */
namespace UIKit {
	public enum UINavigationControllerOperation {
		None,
		Push,
		Pop
	}
}
