/// <summary>
/// Whether the wallpaper controller is changing a wallpaper or not.
/// </summary>
public enum WallpaperMode
{
    Normal,
    Change
}
