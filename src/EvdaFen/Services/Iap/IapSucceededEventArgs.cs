/*
 * IapSucceededEventArgs carries the single order id and SKU sent with each PurchaseSucceeded
 * raise.
 */
using System;

namespace EvdaFen.Services.Iap
{
    public class IapSucceededEventArgs : EventArgs
    {
        public string OrderId;
        public string Sku;
    }

    public class IapPendingConsumedEventArgs : EventArgs
    {
        public string[] skus;
    }
}
