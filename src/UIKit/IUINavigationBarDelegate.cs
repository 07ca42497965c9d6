/*
 * Lets an object allow or refuse a push or pop of a navigation item, then hear that it happened.
 */
namespace UIKit {
	public interface IUINavigationBarDelegate {
		void DidPopItem(UINavigationBar navigationBar, UINavigationItem item);
		void DidPushItem(UINavigationBar navigationBar, UINavigationItem item);
		bool ShouldPopItem(UINavigationBar navigationBar, UINavigationItem item);
		bool ShouldPushItem(UINavigationBar navigationBar, UINavigationItem item);
	}
}
