/*
 * Button styles for an alert: plain, cancelling or destructive.
 */
namespace UIKit {
	public enum UIAlertActionStyle {
		Default,
		Cancel,
		Destructive
	}
}
