/// <summary>
/// The mode of the furniture list in build mode; the furniture service keeps the current one.
/// </summary>
public enum FurnitureCollectionViewMode
{
    None,
    Normal,
    Build,
    Move,
    Stock
}
