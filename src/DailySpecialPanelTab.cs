/// <summary>
/// The tabs of the daily special panel; a tab's toggle is named after its value.
/// </summary>
public enum DailySpecialPanelTab
{
	NONE,
	DAILY_SPECIAL,
	ON_SALE,
}
