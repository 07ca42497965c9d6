/// <summary>
/// Holds one sort order per asset view; a new instance sorts dress-up and deco by level descending
/// and order by recent descending.
/// </summary>
public class SortParm
{
	public AssetSortOrder DressupViewSortOrder;
	public AssetSortOrder OrderViewSortOrder;
	public AssetSortOrder DecoViewSortOrder;
	
	public SortParm()
	{
		DressupViewSortOrder = AssetSortOrder.LevelDescending;
		OrderViewSortOrder = AssetSortOrder.RecentDescending;
		DecoViewSortOrder = AssetSortOrder.LevelDescending;
	}
}
