/// <summary>
/// The full-screen panel over the scene while a boutique loads.
/// </summary>
public class FullScreenLoadingPanelView : BaseViewController<FullScreenLoadingPanelViewModel>
{
}
