/// <summary>
/// What happened to a furniture item in a FurnitureUpdatedMessage.
/// </summary>
public enum FurnitureUpdateType
{
    Buy,
    Place,
    CancelBuild,
    Remove,
    Destroy
}
