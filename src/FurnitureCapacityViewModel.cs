using System;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// The capacities of the furniture types that have a limit in a boutique (racks and tables); the
/// decorate panel shows the one of the furniture type being browsed.
/// </summary>
public class FurnitureCapacityViewModel : BaseViewModel
{
    public FurnitureCapacityViewModel(UserDataService userDataService)
    {
        Elements = new ObservableCollection<FurnitureCapacityElementViewModel>
        {
            new FurnitureCapacityElementViewModel(userDataService, (int)SellaZo.Models.DB.FurnitureType.TypeIds.rack),
            new FurnitureCapacityElementViewModel(userDataService, (int)SellaZo.Models.DB.FurnitureType.TypeIds.table)
        };
    }

    public ObservableCollection<FurnitureCapacityElementViewModel> Elements { get; private set; }

    /// <summary>
    /// Shows the capacity of the furniture type (all limited types for all_furniture); enabledCallback
    /// hears whether any is shown.
    /// </summary>
    public void Show(int furnitureTypeId, Action<bool> enabledCallback)
    {
        foreach (var element in Elements)
        {
            element.Refresh();
            element.Active = element.HasLimit && (furnitureTypeId == (int)SellaZo.Models.DB.FurnitureType.TypeIds.all_furniture || element.FurnitureTypeId == furnitureTypeId);
        }
        if (enabledCallback != null)
        {
            enabledCallback(Elements.Any(x => x.Active));
        }
    }

    public void Hide()
    {
        foreach (var element in Elements)
        {
            element.Active = false;
        }
    }

    // A new level can raise the maximum capacities.
    public void OnLevelUp()
    {
        foreach (var element in Elements)
        {
            element.Refresh();
        }
    }
}
