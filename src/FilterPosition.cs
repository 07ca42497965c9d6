/// <summary>
/// The view a filter panel belongs to.
/// </summary>
public enum FilterPosition
{
	Dressup,
	DressupView,
	OrderView,
	DecorateView,
}
