/// <summary>
/// Category ids with a fixed meaning: the wall and floor tile categories run from WallTile to
/// CategoryTiles, the ceiling wallpaper among them.
/// </summary>
public enum ItemCategory
{
	WallTile = 51,
	CeilingWallpaper = 59,
	CategoryTiles = 70,
}
