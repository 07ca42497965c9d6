/*
 * Default navigation bar delegate: both Should methods allow every push and pop, and both Did
 * callbacks do nothing, so subclasses override only what they need.
 */
namespace UIKit {
	public class UINavigationBarDelegate : IUINavigationBarDelegate {
		public virtual void DidPopItem(UINavigationBar navigationBar, UINavigationItem item) {
			
		}
		public virtual void DidPushItem(UINavigationBar navigationBar, UINavigationItem item) {
			
		}
		public virtual bool ShouldPopItem(UINavigationBar navigationBar, UINavigationItem item) {
			return true;
		}
		public virtual bool ShouldPushItem(UINavigationBar navigationBar, UINavigationItem item) {
			return true;
		}
	}
}
