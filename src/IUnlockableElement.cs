using SellaZo.Models.DB;

/// <summary>
/// Something the user unlocks: UnlockType and UnlockId key its UserUnlockItem.
/// </summary>
public interface IUnlockableElement
{
	UnlockTypeEnum UnlockType { get; }
	int UnlockId { get; }
	bool RequiresPurchaseInDressup { get; }
	bool IsHidden { get; }
}
