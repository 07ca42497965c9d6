/*
 * Abstract base for the IAP services. It holds the Inited and Available flags, the product list
 * and the purchase data as properties that raise PropertyChanged, and it provides
 * PurchaseSucceeded and PurchaseFailed, which only subclasses can raise. A static singleton
 * exposes the active service through Instance after Instantiate has built it. The expected order
 * of calls is Instantiate, Init, RegisterProducts once Inited is true, and then Purchase or
 * Consume, each of which is gated on Available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvdaFen.Services.Iap
{
    /// <summary>
    /// Values are kept as strings, as the store reports them; the Android service puts the currency
    /// code in Country.
    /// </summary>
    public class IapProductInfo
    {
        public string ProductId;
        public string Price;
        public string Country;
    }

    public class IapPurchaseData
    {
        public string TransactionId = string.Empty;
        public string Receipt = string.Empty;
        public string Signature = string.Empty;
    }


    public abstract class IapService : IIapService, INotifyPropertyChanged
    {
        private bool _inited;
        private bool _available;
        private List<IapProductInfo> _iapInfoList = new List<IapProductInfo>();
        private IapPurchaseData _iapPurchaseData = new IapPurchaseData();

        public static bool ShowLocalCurrency = true;

        public abstract void Init(string apiKey);
        public abstract void RegisterProducts(string[] skus);
        public abstract void Purchase(string sku);
        public abstract void Consume(string[] orderIds, params string[] skus);
        public abstract void ReStorePurchase();

        protected IapService()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler that unsubscribes between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<IapSucceededEventArgs> PurchaseSucceeded;
        public event EventHandler<EventArgs> PurchaseFailed;

        /// <summary>
        /// Pairs order ids with SKUs by index. For example, orderIds {a,b,c} and skus {x,y} raise
        /// (a,x) and (b,y), then stop when i reaches 2. Null or empty skus, or no subscribers,
        /// raise nothing. orderIds must be non-null when skus has entries.
        /// </summary>
        protected void RaisePurchaseSucceeded(string[] orderIds, params string[] skus)
        {
            if (skus != null && skus.Length > 0 && PurchaseSucceeded != null)
            {
                for (var i = 0; i < orderIds.Length; i++)
                {
                    if (i == skus.Length) break;
                    PurchaseSucceeded(this, new IapSucceededEventArgs()
                    {
                        OrderId = orderIds[i],
                        Sku = skus[i],
                    });
                }
            }
        }

        protected void RaisePurchaseFailed()
        {
            if (PurchaseFailed != null)
                PurchaseFailed(this, EventArgs.Empty);
        }

        #region Public

        public bool Inited
        {
            get { return _inited; }

            // Unlike Available, every set raises PropertyChanged even if the value is unchanged.
            protected set
            {
                _inited = value;
                RaisePropertyChanged("Inited");
            }
        }

        public bool Available
        {
            get { return _available; }
            set
            {
                // Setting the same value returns early, so listeners see only real changes.
                if (value == _available) return;
                _available = value;
                RaisePropertyChanged("Available");
            }
        }

        public List<IapProductInfo> IapInfoList
        {
            get
            {
                return _iapInfoList;
            }
            set
            {
                _iapInfoList = value;
                RaisePropertyChanged("IapInfoList");
            }
        }

        public IapPurchaseData IapPurchaseData
        {
            get
            {
                return _iapPurchaseData;
            }

            set
            {
                _iapPurchaseData = value;
                RaisePropertyChanged("IapPurchaseData");
            }
        }
        /// <summary>
        /// Throws InvalidOperationException until Instantiate has run, so callers must instantiate
        /// first.
        /// </summary>
        public static IIapService Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("IapService is not instantiated");
                }

                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        private static IIapService _instance;

        public static IIapService Instantiate()
        {
            // Always builds the Android service, and each call replaces the previous instance.
            Instance = new IapAndroidService();

            return Instance;
        }

        #endregion
    }
}
