/*
 * Whether an alert controller shows as an action sheet or alert.
 */
namespace UIKit {
	public enum UIAlertControllerStyle {
		ActionSheet,
		Alert
	}
}
