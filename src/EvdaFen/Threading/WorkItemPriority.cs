/*
 * Five priorities numbered Lowest 0 to Highest 4, so a larger value is higher.
 */
namespace EvdaFen.Threading
{
    public enum WorkItemPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }
}
