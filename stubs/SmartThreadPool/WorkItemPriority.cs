// Stand-in for SmartThreadPool's WorkItemPriority and callback delegates.
namespace Amib.Threading
{
    public enum WorkItemPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest,
    }

    public delegate object WorkItemCallback(object state);
}
