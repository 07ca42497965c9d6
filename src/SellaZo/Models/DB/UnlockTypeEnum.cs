/*
 * Kinds of unlockable content; NotSpecified is 0 and Expression is 8.
 */
namespace SellaZo.Models.DB
{
    public enum UnlockTypeEnum
    {
        NotSpecified,
        Item,
        Prop,
        Furniture,
        Wallpaper,
        FloorTile,
        Pose,
        Occasion,
        Expression,
    }
}
