// Stand-in for SmartThreadPool's WorkItemPriority.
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
}
