/*
 * Empty base class that UIBarButtonItem derives from.
 */
namespace UIKit
{
	public class UIBarItem
	{
		public UIBarItem ()
		{
		}
	}
}
