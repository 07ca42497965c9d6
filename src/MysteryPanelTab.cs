/// <summary>
/// The tabs of the mystery panel; NONE means the tab is taken from the view model.
/// </summary>
public enum MysteryPanelTab
{
	NONE,
	BOX,
	COLLECTION,
	COLLECTION_CONTENT
}
