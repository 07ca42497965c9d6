/*
 * Each factory records the affected furniture id and the kind of update, and the private
 * constructor forces creation through these factories.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// A message to notify other scenes that some furniture has been bought, placed, cancelled or removed.
/// </summary>
public class FurnitureUpdatedMessage : MvxMessage
{
    private FurnitureUpdatedMessage(object sender) : base(sender) { }
    public int FurnitureId { get; private set; }
    /// <summary>
    /// Set only by Remove. Buy, Place and CancelBuild leave it at 0, so receivers should read it
    /// only when UpdateType is Remove.
    /// </summary>
    public int UserFurnitureId { get; private set; }
    public FurnitureUpdateType UpdateType { get; private set; }

    public static FurnitureUpdatedMessage Buy(object sender, int furnitureId)
    {
        FurnitureUpdatedMessage m = new FurnitureUpdatedMessage(sender);
        m.FurnitureId = furnitureId;
        m.UpdateType = FurnitureUpdateType.Buy;
        return m;
    }

    public static FurnitureUpdatedMessage Place(object sender, int furnitureId)
    {
        FurnitureUpdatedMessage m = new FurnitureUpdatedMessage(sender);
        m.FurnitureId = furnitureId;
        m.UpdateType = FurnitureUpdateType.Place;
        return m;
    }

    public static FurnitureUpdatedMessage CancelBuild(object sender, int furnitureId)
    {
        FurnitureUpdatedMessage m = new FurnitureUpdatedMessage(sender);
        m.FurnitureId = furnitureId;
        m.UpdateType = FurnitureUpdateType.CancelBuild;
        return m;
    }

    /// <summary>
    /// Needs both ids, so a receiver can identify the specific owned instance as well as the
    /// furniture type.
    /// </summary>
    public static FurnitureUpdatedMessage Remove(object sender, int furnitureId, int userFurnitureId)
    {
        FurnitureUpdatedMessage m = new FurnitureUpdatedMessage(sender);
        m.FurnitureId = furnitureId;
        m.UserFurnitureId = userFurnitureId;
        m.UpdateType = FurnitureUpdateType.Remove;
        return m;
    }
}
