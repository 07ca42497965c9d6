/*
 * Drives Google in-app billing through the Prime31 plugin's static manager events, and turns the
 * plugin's callbacks into the base service's state and events. Init only hands the key to the
 * plugin, and Inited becomes true when billingSupportedEvent arrives, so RegisterProducts must
 * wait for that before it sets Available. A purchase runs purchaseProduct, then
 * OnPurchaseSucceeded, then Consume, then consumeProducts, then OnConsumeSucceeded, which raises
 * PurchaseSucceeded. ReStorePurchase queries the inventory; the result rebuilds IapInfoList and
 * re-consumes every owned purchase through the same consume path. Purchase and consume failures
 * raise PurchaseFailed, while an inventory failure is only logged.
 */
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Threading;
using UnityEngine;

namespace EvdaFen.Services.Iap
{
    public class IapAndroidService : IapService
    {
        /// <summary>
        /// Holds the SKUs from the last RegisterProducts that passed the Inited check; it is null
        /// before that and is read by ReStorePurchase.
        /// </summary>
        private string[] allSkus;

        /// <summary>
        /// Each instance adds its own handlers to the plugin's static events, so every instance
        /// constructed receives every callback.
        /// </summary>
        public IapAndroidService()
        {
            Prime31.GoogleIABManager.billingSupportedEvent += OnBillingSupported;
            Prime31.GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;

            Prime31.GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            Prime31.GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;

            Prime31.GoogleIABManager.consumePurchaseSucceededEvent += OnConsumeSucceeded;
            Prime31.GoogleIABManager.consumePurchaseFailedEvent += OnConsumeFailed;

            Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent +=
                OnPurchaseCompleteAwaitingVerification;

            Prime31.GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
            Prime31.GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
        }

	    /// <summary>
	    /// Inited is not set here; until the plugin raises billingSupportedEvent, RegisterProducts
	    /// rejects the call and ReStorePurchase does nothing.
	    /// </summary>
	    public override void Init(string iapKey)
        {
            Prime31.GoogleIAB.init(iapKey);
        }

        public override void RegisterProducts(string[] skus)
        {
            Debug.Log("Register products");

            if (!Inited)
            {
                Debug.LogError("Register aborted: IAP is NOT inited.");
                return;
            }

            // The Available setter raises PropertyChanged only when the value actually changes.
            Available = true;
            allSkus = skus;
        }

        public override void ReStorePurchase()
        {
            if (Inited)
            {
                // If RegisterProducts has not succeeded yet, allSkus is still null when it is
                // passed to the query.
                Prime31.GoogleIAB.queryInventory(allSkus);
            }
        }

        public override void Purchase(string sku)
        {
            Debug.Log("Start purchase");

            if (!Available)
            {
                Debug.LogError("Purchase aborted: IAP is NOT available.");
                return;
            }

            Prime31.GoogleIAB.purchaseProduct(sku);
        }

        public override void Consume(string[] orderIds, params string[] skus)
        {
            Debug.Log("Start consume");

            if (!Available)
            {
                Debug.LogError("Consume aborted: IAP is NOT available.");
                return;
            }

            // Only the SKUs go to the plugin and orderIds are dropped; success is reported later,
            // one purchase at a time, by OnConsumeSucceeded, and null or empty skus produce no
            // call and no event.
            if (skus != null && skus.Length > 0)
            {
                Prime31.GoogleIAB.consumeProducts(skus);
            }
        }

        #region Billing Billing supported & not supported

        void OnBillingSupported()
        {
            Debug.Log("Billing supported");

            Inited = true;
        }

        void OnBillingNotSupported(string error)
        {
            Debug.LogError("Billing NOT Supported: " + error);
            Inited = false;
        }

        #endregion

        #region Query_Inventory

        void OnQueryInventorySucceeded(List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> products)
        {
            Debug.Log("Query inventory succeeded: Purchases: " + string.Join(",",
                          purchases.Select(x => x.productId + "@" + x.purchaseState).ToArray()));
            // A purchase's originalJson is used as its order id, here and in the purchase and
            // consume callbacks alike.
            var orderIds = purchases.Select(x => x.originalJson).ToArray();
            var skus = purchases.Select(x => x.productId).ToArray();

            // A new list is assigned rather than cleared, so subscribers get an IapInfoList change
            // on every successful query.
            IapInfoList = new List<IapProductInfo>();
            foreach (var p in products)
            {
                var item = new IapProductInfo();
                item.ProductId = p.productId;
                // Country receives the currency code, not a country.
                item.Country = p.priceCurrencyCode;
                item.Price = p.price;
                IapInfoList.Add(item);
            }
            // Every owned purchase is consumed again, so restored items reach subscribers as
            // PurchaseSucceeded events; with no purchases skus is empty and Consume does nothing.
            Consume(orderIds, skus);
        }

        void OnQueryInventoryFailed(string error)
        {
            Debug.LogError("OnQueryInventoryFailed:" + error);
        }

        #endregion

        #region Billing purchase succeeded & Failed

        void OnPurchaseSucceeded(Prime31.GooglePurchase purchase)
        {
            Debug.Log("Purchase Succeeded: " + purchase);
            var productId = purchase.productId;
            var orderIds = new[] { purchase.originalJson };
            // productId fills the params array as a single element, matching the one order id.
            Consume(orderIds, productId);
        }

        void OnPurchaseFailed(string error, int response)
        {
            Debug.LogError("Purchase Failed: " + error);
            // The response code is not passed on; listeners only learn that the purchase failed.
            RaisePurchaseFailed();
        }

        #endregion

        #region Billing Consume succeeded & Failed

        void OnConsumeSucceeded(Prime31.GooglePurchase purchase)
        {
            Debug.Log("Consume Succeeded: " + purchase);
            var skus = new[] { purchase.productId };
            var orderIds = new[] { purchase.originalJson };
            RaisePurchaseSucceeded(orderIds, skus);
        }

        void OnConsumeFailed(string error)
        {
            Debug.LogError("Consume Failed: " + error);
            RaisePurchaseFailed();
        }

        #endregion


        void OnPurchaseCompleteAwaitingVerification(string purchaseData, string signature)
        {
            Debug.Log("Purchase complete awaiting verification: PurchaseData: " + purchaseData + " ; Signature: " + signature);
            var data = new IapPurchaseData();
            data.Receipt = purchaseData;
            data.Signature = signature;
            // Only stores the receipt and signature for later reading; no consume or event follows
            // from this callback.
            IapPurchaseData = data;
        }
    }
}
