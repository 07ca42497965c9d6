/*
 * Describes an in-app purchase service that also raises property-change notifications. It is
 * initialized with a key, then registers SKUs, purchases, consumes and restores, with events for
 * success and failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvdaFen.Services.Iap
{
    public interface IIapService : INotifyPropertyChanged
    {
        event EventHandler<IapSucceededEventArgs> PurchaseSucceeded;
        event EventHandler<EventArgs> PurchaseFailed;

        List<IapProductInfo> IapInfoList { get; }
        IapPurchaseData IapPurchaseData { get; }
        
        bool Inited { get; }
        bool Available { get; }

        void Init(string iapKey);
        void RegisterProducts(string[] skus);
        void Purchase(string sku);
        /// <summary>
        /// orderIds comes first as an array; skus is params and is listed after it.
        /// </summary>
        void Consume(string[] orderIds, params string[] skus);
        void ReStorePurchase();
    }
}
