/*
 * Whether a text field shows its text plainly or as secure entry.
 */
namespace UIKit {
	public enum UITextFieldStyle {
		Default,
		Secure
	}
}
