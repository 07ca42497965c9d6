/// <summary>
/// The state of a furniture slot, worked out by UserDataService.GetSlotState.
/// </summary>
public enum SlotState
{
	RequiresPurchasing,
	Empty,
	IsFilled,
	IsReady,
	IsStocking,
}
