/*
 * Keeps the currency type and amount handed to Init and plays a sound effect when initialised.
 */
using UnityEngine;

public class CollectCurrencyViewModel : BaseViewModel
{
    public CollectCurrencyViewModel.Params Param;

    public void Init(CollectCurrencyViewModel.Params para)
    {
        this.Param = para;
        GameController.Instance.SoundService.PlaySoundEffect("OpenBoxTicketXPFurniture", false);
    }

    protected override void Dispose(bool disposing)
    {
        // On disposal the requester's callback is invoked with null, so it receives no result
        // object.
        if (this.RequestedBy != null && this.RequestedBy.CallBack != null)
        {
            this.RequestedBy.CallBack(null);
        }
        base.Dispose(disposing);
    }

    public class Params
    {
        public string CurrencyType { get; set; }
        public int Amount { get; set; }
    }
}
