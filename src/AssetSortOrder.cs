/// <summary>
/// The orders the asset lists of the dressup, order and decorate views can be sorted in.
/// </summary>
public enum AssetSortOrder
{
	AllAccending,
	AreaAscending,
	AreaDescending,
	CostAscending,
	CostDescending,
	LevelAscending,
	LevelDescending,
	NameAscending,
	NewAscending,
	NewDescending,
	NewStockedDescending,
	RecentDescending,
	TimeAscending,
	TimeDescending,
	VipLevelAscending,
	VipLevelDescending,
}
