/// <summary>
/// The view a filter panel belongs to. The dress-up screen's view model names its own position
/// Dressup, the filter panel's names it DressupView: one position.
/// </summary>
public enum FilterPosition
{
	DressupView,
	OrderView,
	DecorateView,
	Dressup = DressupView,
}
