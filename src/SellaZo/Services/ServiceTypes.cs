/*
 * Enums for how furniture is displayed, as a placeholder or owned, and for the main screen state,
 * where None is 0.
 */
namespace SellaZo.Services
{
    public enum FurnitureDisplayType
    {
        PlaceHolder,
        OwnedFurniture,
    }

    public enum MainState
    {
        None,
        Normal,
        Order,
        Decorate,
        DressUpStaff,
        Popup,
        Contest,
        Map,
        Profile,
        BoostTips,
        BoostSoldOut,
    }
}
