/*
 * Bar item with a public enabled flag and a title.
 */
namespace UIKit
{
    
	public class UIBarButtonItem : UIBarItem
	{
		public bool IsEnabled;
		public string Title;
		
		public UIBarButtonItem()
		{
		}
	}
}
