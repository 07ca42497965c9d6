/*
 * Kinds of mystery box content, numbered from 0 for None up to 13 for Expression.
 */
namespace SellaZo.Models.DB
{
    public enum MysteryBoxTypeEnum
    {
        None,
        Item,
        Furniture,
        Wallpaper,
        FloorTile,
        Pose,
        LowCash,
        MediumCash,
        HighCash,
        LowGem,
        HighGem,
        Ticket,
        XP,
        Expression,
    };
}
