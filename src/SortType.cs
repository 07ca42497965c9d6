/// <summary>
/// What a sort button of the asset lists sorts by; the button's SortOrder gives the direction.
/// </summary>
public enum SortType
{
	Level,
	Time,
	Recent,
	Cost,
	Area,
}
