/// <summary>
/// Which set of filters a filter panel offers for the list it filters.
/// </summary>
public enum FilterListType
{
	Brand,
	Look,
	AllLook,
	AllFashion,
	Award,
	VipShop,
	Tattoo,
	WallandTile,
	Furniture,
	AllFurniture,
	Other,
}
