/*
 * Plain holder for a count and a first and last index.
 */
namespace UIKit
{
    public class IndexSet
    {
		public int Count;
		public int FirstIndex;
		public int LastIndex;
		
		public IndexSet()
		{
		}
	}
}
