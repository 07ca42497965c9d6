// Stand-in for Prime31's Google Play billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo).
using System;
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>
    /// A store without a catalogue: billing is supported, but every purchase comes back cancelled
    /// by the user (unpaid). Only a test may set <see cref="TestPurchasesSucceed"/>.
    /// </summary>
    public static class GoogleIAB
    {
        /// <summary>Test-only switch: when true, purchases are granted and can be consumed.</summary>
        public static bool TestPurchasesSucceed;

        // BILLING_RESPONSE_RESULT_USER_CANCELED
        const int UserCanceled = 1;
        /// <summary>
        /// Owned purchases live only in this dictionary and are lost when the process ends. Google
        /// Play keeps unconsumed purchases on the account, so queryInventory returns them again
        /// later.
        /// </summary>
        static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

        public static void init(string publicKey)
        {
            Console.WriteLine("[GoogleIAB] init");
            GoogleIABManager.billingSupportedEvent?.Invoke();
        }

        public static void queryInventory(string[] skus)
        {
            var purchases = new List<GooglePurchase>();
            if (skus != null)
                foreach (var sku in skus)
                    if (sku != null && owned.TryGetValue(sku, out var p)) purchases.Add(p);
            // The stand-in has no catalogue of prices, so it reports no product details.
            GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, new List<GoogleSkuInfo>());
        }

        public static void purchaseProduct(string sku)
        {
            Console.WriteLine("[GoogleIAB] purchase " + sku + (TestPurchasesSucceed ? ": granted (test)" : ": not paid"));
            if (!TestPurchasesSucceed)
            {
                GoogleIABManager.purchaseFailedEvent?.Invoke("User canceled", UserCanceled);
                return;
            }
            var orderId = "GPA.test-" + Guid.NewGuid().ToString("N");
            var purchase = new GooglePurchase
            {
                productId = sku,
                purchaseState = 0,
                originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0}",
            };
            owned[sku] = purchase;
            // The signature is always empty and the publicKey given to init is never read. Google
            // Play signs originalJson with the app's key.
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent?.Invoke(purchase.originalJson, string.Empty);
            GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase);
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (var sku in skus)
            {
                if (sku != null && owned.TryGetValue(sku, out var p))
                {
                    owned.Remove(sku);
                    GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(p);
                }
                else
                {
                    GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku);
                }
            }
        }
    }

    public static class GoogleIABManager
    {
        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
        public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
        public static Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static Action<string> consumePurchaseFailedEvent;
    }

    public class GooglePurchase
    {
        public string productId;
        public int purchaseState;
        public string originalJson;

        public override string ToString() { return "GooglePurchase " + productId + " state " + purchaseState; }
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
        public string priceCurrencyCode;
    }
}
