/// <summary>
/// A view model OMGUIController shows as a popup: one at a time, later ones wait for it to close.
/// </summary>
public interface IPopupViewModel : IUIControllerViewModel
{
}
