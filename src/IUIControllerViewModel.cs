using System;

/// <summary>
/// A view model that OMGUIController shows and closes: it remembers the one shown before it and
/// may run an action when closed.
/// </summary>
public interface IUIControllerViewModel
{
	IUIControllerViewModel LastViewModel { get; set; }
	bool Enabled { get; set; }
	Action OnCloseAction { get; set; }
	void OnUIClosed();
}
