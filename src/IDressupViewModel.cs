using System;
using SellaZo.Models.DB;

/// <summary>
/// What the dress-up elements ask of the dress-up view that holds them.
/// </summary>
public interface IDressupViewModel
{
    void OnSelected(IDressupObject dressupObject);
    bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId);
    bool IsPreviewing(IDressupObject dressupObject);
    void Design(Product product, Action<bool> callBack = null, TransactionPlace tp = TransactionPlace.DRESSUP);
    void UnlockOrBuy(IDressupObject dressupObject, Action<bool> callback = null, TransactionPlace tp = TransactionPlace.DRESSUP);
}
