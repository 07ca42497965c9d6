/// <summary>
/// What kind of decoration an IDecorationElement stands for.
/// </summary>
public enum DecorationTypeEnum
{
    Furniture,
    FloorTile,
    Wallpaper
}
