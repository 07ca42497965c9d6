/// <summary>
/// The tabs of the daily special panel; NONE before one is chosen.
/// </summary>
public enum DailySpecialPanelTab
{
    NONE,
    DAILY_SPECIAL,
    ON_SALE
}
