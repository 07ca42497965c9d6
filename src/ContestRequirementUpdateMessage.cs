/*
 * Tells subscribers which kind of change affects contest requirements (UpdateType) and which
 * contest it concerns (ContestId); both are settable, with no factory.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

public class ContestRequirementUpdateMessage : MvxMessage
{
    public enum UpdateTypeEnum
    {
        SetActiveContest,
        RemoveActiveContest,
        OnWallChanged,
        OnFloorChanged,
        OnFurnitureChanged,
        OnStaffChanged,
        OnMannequinChanged,
        OnStockChanged,
    }

    public ContestRequirementUpdateMessage(object sender) : base(sender) {}

    public UpdateTypeEnum UpdateType { get; set; }
    public int ContestId { get; set; }
}
