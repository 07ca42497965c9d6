/// <summary>
/// What the wallpaper controller calls to apply its wallpaper changes.
/// </summary>
public static class WallpaperUtils
{
    /// <summary>
    /// Applies the changes; false leaves the previews on screen.
    /// </summary>
    public delegate bool ChangeWallpaperDelegate(ChangeWallpaperParams changeWallpaperParams);
}
