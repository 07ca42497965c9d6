/*
 * Wraps the platform in-app purchase service for the game: it defines fixed coin, gem, key and
 * ticket packages, registers the store products, and turns store purchase events into in-game
 * grants, logs and analytics. The constructor creates and initialises the underlying service and
 * registers it with the Mvx container. PrepareForIap must then be called once with the user data
 * service; it hooks the purchase events and, once the store reports Inited, registers the product
 * SKUs and restores earlier purchases. Purchase stores a single callback that the success and
 * failure handlers later invoke, so only the most recent caller is notified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using EvdaFen;
using EvdaFen.CustomerService;
using EvdaFen.Diagnostics;
using EvdaFen.Net;
using EvdaFen.Services.Iap;
using EvdaFen.Services.Polljoy;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using Prime31;
using UnityEngine;

namespace SellaZo.Services
{
    public class OmgIapService
    {
        /// <summary>
        /// Weak property subscription waiting for Inited; only set when PrepareForIap runs before
        /// the store has finished initialising, and released in Dispose.
        /// </summary>
        private IDisposable _iapInitEvent;
        public OmgIapService()
        {
            string iapKey = EvdaFenApplicationDetails.CurrentDetails.AndroidIapKey;
            // Init is called here with the Android key, before any PrepareForIap call, so
            // initialisation can finish before the handlers are attached; PrepareForIap covers
            // both orders.
            this._iapService = IapService.Instantiate();
            this._iapService.Init(iapKey);
            // Coin packages: the second argument is 1 for all of them, and each has its own SKU
            // that OnPurchaseSucceededAction looks up.
            _iapCoinsPackages.Add(new IapPackage(1, 1, 10000, "$ 1.99", 1.99f,
                string.Empty, "omg_coins_1.99", 20));
            _iapCoinsPackages.Add(new IapPackage(2, 1, 27500, "$ 4.99", 4.99f,
                "10% bonus", "omg_coins_4.99", 50));
            _iapCoinsPackages.Add(new IapPackage(3, 1, 60000, "$ 9.99", 9.99f,
                "20% bonus", "omg_coins_9.99", 100));
            _iapCoinsPackages.Add(new IapPackage(4, 1, 130000, "$ 19.99", 19.99f,
                "30% bonus", "omg_coins_19.99", 200));
            _iapCoinsPackages.Add(new IapPackage(5, 1, 350000, "$ 49.99", 49.99f,
                "40% bonus", "omg_coins_49.99", 500));
            _iapCoinsPackages.Add(new IapPackage(6, 1, 750000, "$ 99.99", 99.99f,
                "50% bonus", "omg_coins_99.99", 1000));

            // Gem packages follow the same price ladder as the coins, with the second argument 2
            // for all of them.
            _iapGemsPackages.Add(new IapPackage(1, 2, 100, "$ 1.99", 1.99f,
                string.Empty, "omg_gems_1.99", 20));
            _iapGemsPackages.Add(new IapPackage(2, 2, 275, "$ 4.99", 4.99f,
                "10% bonus", "omg_gems_4.99", 50));
            _iapGemsPackages.Add(new IapPackage(3, 2, 600, "$ 9.99", 9.99f,
                "20% bonus", "omg_gems_9.99", 100));
            _iapGemsPackages.Add(new IapPackage(4, 2, 1300, "$ 19.99", 19.99f,
                "30% bonus", "omg_gems_19.99", 200));
            _iapGemsPackages.Add(new IapPackage(5, 2, 3500, "$ 49.99", 49.99f,
                "40% bonus", "omg_gems_49.99", 500));
            _iapGemsPackages.Add(new IapPackage(6, 2, 7500, "$ 99.99", 99.99f,
                "50% bonus", "omg_gems_99.99", 1000));

            // Key and ticket packages (second argument 3 and 4) are never passed to
            // RegisterProducts in OnIapInited, and the success handler only searches the coin and
            // gem lists.
            _iapKeysPackages.Add(new IapPackage(1, 3, 1, "5", 5f,
                string.Empty, "omg_keys_1", 0));
            _iapKeysPackages.Add(new IapPackage(2, 3, 3, "14", 14f,
                "5% bonus", "omg_keys_3", 0));
            _iapKeysPackages.Add(new IapPackage(3, 3, 7, "31", 31f,
                "10% bonus", "omg_keys_7", 0));
            _iapKeysPackages.Add(new IapPackage(4, 3, 10, "42", 42f,
                "15% bonus", "omg_keys_10", 0));
            _iapKeysPackages.Add(new IapPackage(5, 3, 15, "60", 60f,
                "20% bonus", "omg_keys_15", 0));

            _iapTicketsPackages.Add(new IapPackage(1, 4, 11, "400", 400f,
                "5% bonus", "omg_tickets_11", 0));
            _iapTicketsPackages.Add(new IapPackage(2, 4, 22, "800", 800f,
                "10% bonus", "omg_tickets_22", 0));
            _iapTicketsPackages.Add(new IapPackage(3, 4, 48, "1600", 1600f,
                "20% bonus", "omg_tickets_48", 0));
            _iapTicketsPackages.Add(new IapPackage(4, 4, 104, "3200", 3200f,
                "30% bonus", "omg_tickets_104", 0));
            _iapTicketsPackages.Add(new IapPackage(5, 4, 140, "4000", 4000f,
                "40% bonus", "omg_tickets_140", 0));
            _iapTicketsPackages.Add(new IapPackage(6, 4, 180, "4800", 4800f,
                "50% bonus", "omg_tickets_180", 0));

            // Registers the inner IIapService instance rather than this wrapper, so other code
            // that resolves IIapService shares the same store connection.
            Mvx.RegisterSingleton(this._iapService);
        }
        /// <summary>
        /// These return the live lists, not copies, so callers that change them also change what
        /// the handlers below match against.
        /// </summary>
        public List<IapPackage> IapGemsPackages { get { return _iapGemsPackages; } }
        public List<IapPackage> IapCoinsPackages { get { return _iapCoinsPackages; } }
        public List<IapPackage> IapKeysPackages { get { return _iapKeysPackages; } }
        public List<IapPackage> IapTicketsPackages { get { return _iapTicketsPackages; } }

        private List<IapPackage> _iapGemsPackages = new List<IapPackage>();
        private List<IapPackage> _iapCoinsPackages = new List<IapPackage>();
        private List<IapPackage> _iapKeysPackages = new List<IapPackage>();
        private List<IapPackage> _iapTicketsPackages = new List<IapPackage>();

        private UserDataService _userDataService;

        private IIapService _iapService;
        /// <summary>
        /// Set once PrepareForIap has run, so repeated calls do not attach the event handlers
        /// twice; Dispose does not reset it.
        /// </summary>
        private bool _IsPrepared;
        /// <summary>
        /// Single shared callback, overwritten by each Purchase call; restored purchases and queued
        /// grants also report to whatever callback was set last.
        /// </summary>
        private Action<bool, IapPackage> _callback;

        /// <summary>
        /// _userDataService is assigned before the handlers are attached, because OnIapInited and
        /// the purchase handlers read it. If the store is already inited, product registration runs
        /// at once; otherwise it waits on the weak Inited subscription.
        /// </summary>
        public void PrepareForIap(UserDataService userDataSerive)
        {
            if (_IsPrepared)
                return;
            this._userDataService = userDataSerive;
            _iapService.PurchaseSucceeded += OnPurchaseSucceeded;
            _iapService.PurchaseFailed += OnPurchaseFailed;
            if (_iapService.Inited)
            {
                OnIapInited(_iapService, new PropertyChangedEventArgs("Inited"));
            }
            else
            {
                _iapInitEvent = ((INotifyPropertyChanged)_iapService).WeakSubscribe(() => _iapService.Inited, OnIapInited);
            }
            _IsPrepared = true;
        }

        /// <summary>
        /// Builds the SKU list for registration: 6 coin SKUs, then 6 gem SKUs, then special-deal
        /// SKUs that are non-empty and de-duplicated among themselves. For example, three deals
        /// where two share a SKU add 2 entries, giving 14 in total.
        /// </summary>
        private void OnIapInited(object sender, PropertyChangedEventArgs e)
        {
            string[] skus = _iapCoinsPackages.Select(x => x.Sku).ToArray();
            skus = skus.Concat(_iapGemsPackages.Select(x => x.Sku).ToArray()).ToArray();
            skus = skus.Concat(_userDataService.GetSpecialDeals().Where(x => !string.IsNullOrEmpty(x.Sku)).Select(x => x.Sku).Distinct().ToArray()).ToArray();
            // Registration and restore are posted to the main thread, and Inited is checked again
            // there, because OnPurchaseFailed also calls this with null arguments right after a
            // re-Init that may not have finished yet.
            UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(() =>
            {
                if (_iapService.Inited)
                {
                    _iapService.RegisterProducts(skus);
                    _iapService.ReStorePurchase();
                }
            });
        }

        /// <summary>
        /// Grants a confirmed purchase. Coin and gem SKUs take the package branch; any other SKU is
        /// treated as a special deal. Both branches record the order ID, call the callback with
        /// true, and then fall through to the shared retention and poll steps at the end.
        /// </summary>
        private void OnPurchaseSucceededAction(string sku, string orderId)
        {
            EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:"+sku+":"+orderId);
            EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:UserDataService:"+_userDataService);
            EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:_iapCoinsPackages:"+_iapCoinsPackages);
            // When the game blocks purchases without a receipt, an empty order ID is treated as a
            // failure: nothing is granted, the failure is logged and the callback gets false.
            if (GameController.Instance.IapNoReceiptBlock && string.IsNullOrEmpty(orderId))
            {
                OnPurchaseFailed(null, null);
                return;
            }
            // Coins are searched first and gems second. A key or ticket SKU matches neither, so it
            // ends up on the special-deal path with a null package.
            IapPackage package = _iapCoinsPackages.FirstOrDefault(x => x.Sku == sku);
            if (package == null)
            {
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:package is null");
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:_iapGemsPackages:"+_iapGemsPackages);
                package = _iapGemsPackages.FirstOrDefault(x => x.Sku == sku);
            }
            EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:checked package");
            // This flag is set to true and never changed here, so every block it guards runs.
            bool logToGoogleAnalytice = true;
            if (package != null)
            {
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 0");
                // Runs before the external reporting check further down, so an order ID without
                // "GPA." has the fake flag set before that check reads it.
                this.CheckIsFakeIapUser(orderId);
                StatisticsService service = Mvx.Resolve<StatisticsService>();
                CustomerService.Instance.SetHasUserPay();
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 1");
                if (logToGoogleAnalytice)
                {
                    EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package Type:"+package.Type);
                    if (package.Type == 1)
                    {
                        EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 2");
                        // The granted amount comes from getVipIapBonus, using the current VIP
                        // level and the package Gain. It is worked out before EarnVIP_Pt adds this
                        // purchase's points.
                        int vipIapBonusCoin = this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain);
                        this._userDataService.BuyCoin(vipIapBonusCoin, TransactionPlace.IAP);
                        this._userDataService.EarnVIP_Pt(package.VipPoint, TransactionPlace.IAP);
                        service.LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.iap,
                                               StatisticsService.TransactionSubSubType.none,
                                               this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain), 0, string.Empty, 0, string.Empty);
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("Iap", this._userDataService.UserData.UserLevel,
                                                                                 this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain));

                        // Log Transaction
                        AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",",
                                                                                 new string[] { "coin", "Succeeded", vipIapBonusCoin.ToString(), this._userDataService.UserData.UserCoin.ToString(), "1", package.Sku   }),
                            true);
                        AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",",
                                                                                 new string[] { "vip", "Succeeded", package.VipPoint.ToString(), this._userDataService.UserData.UserVIP_Pt.ToString(), "1", package.Sku }),
                                                                     true);
                        // Sets the counter to 10 after a coin purchase; the gem branch sets its
                        // own counter in the same way.
                        UserConfigService.Instance.SetInt(UserConfigKey.CashSpentAfterIAPCount, 10);
                    }
                    else
                    {
                        EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 3");
                        int vipIapBonusGem = this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain);
                        this._userDataService.BuyGem(vipIapBonusGem, TransactionPlace.IAP);
                        this._userDataService.EarnVIP_Pt(package.VipPoint, TransactionPlace.IAP);
                        service.LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.iap,
                                               StatisticsService.TransactionSubSubType.none,
                                               this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain), 0, string.Empty, 0, string.Empty);
                        OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("Iap", this._userDataService.UserData.UserLevel,
                                                                                this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain));

                        // Log Transaction
                        AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[] { "gem", "Succeeded", vipIapBonusGem.ToString(), this._userDataService.UserData.UserGem.ToString(), "1", package.Sku }),
                        true);
                        AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",",
                                                                                 new string[] { "vip", "Succeeded", package.VipPoint.ToString(), this._userDataService.UserData.UserVIP_Pt.ToString(), "1", package.Sku }),
                                                                     true);
                       UserConfigService.Instance.SetInt(UserConfigKey.GemSpentAfterIAPCount, 10);
                    }
                }
                // Appends the order ID to the persisted list even if it is already there, and does
                // so before the callback runs.
                AddReceivedIAPOrderId(orderId);
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package DoCallback");
                if (_callback != null)
                    _callback(true, package);
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 4");
                // External attribution and analytics reports are skipped for users flagged as fake
                // IAP or cheat mode. The internal statistics calls and the TotalIAPUsd total below
                // still run for them.
                if (!this._userDataService.UserStatLogger.IsIapFake && !this._userDataService.UserStatLogger.IsCheatMode)
                {
                    // Receipt and signature are read from the service's latest purchase data, not
                    // from the event that triggered this call.
                    TenjinService.Transaction(sku, "USD", 1, package.USDCost, string.Empty, IapService.Instance.IapPurchaseData.Receipt, IapService.Instance.IapPurchaseData.Signature);
                    FacebookCombo.logPurchaseEvent(package.USDCost, "USD");
                    OmgGoogleAnalyticsService.Instance.LogTransaction(orderId, sku,
                                                        package.Type == 1 ?
                                                        string.Format("{0} Cash",
                                                                      this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain)) :
                                                            string.Format("{0} Gems",
                                                                          this._userDataService.getVipIapBonus(this._userDataService.CurrentVIPLevelConfig.VipLevel, package.Gain)),
                                                        package.USDCost,  package.Type == 1 ? "coin" : "gem");
                }
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Package 5");
                service.LogIAP(sku, IapState.IapSuccess, IapType.IapNormal, null, orderId, IapService.ShowLocalCurrency);

                {
                    service.LogIapEvent(sku);
                    this._userDataService.UserStatLogger.TotalIAPUsd += package.USDCost;
                }
            }
            // Deal path: content is unlocked by SKU and the callback gets true with a null
            // package, so callers must handle a null IapPackage. VIP points and reports follow
            // only if GetSpecialDeal finds a deal for the SKU.
            if (package == null)
            {
                EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:NullPackage 0");
                if (logToGoogleAnalytice)
                    this._userDataService.UnlockSpecialDealContents(sku);
                AddReceivedIAPOrderId(orderId);
                if (_callback != null)
                    _callback(true, package);
                if (logToGoogleAnalytice)
                {
                    EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:NullPackage 1");
                    SpecialDeal specialDeal = this._userDataService.GetSpecialDeal(sku);
                    if (specialDeal != null)
                    {
                        this._userDataService.EarnVIP_Pt(specialDeal.VipPoint, TransactionPlace.SPECIAL_DEAL);
                        TenjinService.Transaction(sku, "USD", 1, double.Parse(specialDeal.USDCost), string.Empty, IapService.Instance.IapPurchaseData.Receipt, IapService.Instance.IapPurchaseData.Signature);
                        FacebookCombo.logPurchaseEvent(double.Parse(specialDeal.USDCost), "USD");
                        EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:NullPackage 2");
                        // A failure inside the analytics transaction call is caught and logged, so
                        // the statistics and transaction-file steps below still run.
                        try
                        {
                            OmgGoogleAnalyticsService.Instance.LogTransaction(orderId, sku,
                                                                              specialDeal.DealName,
                                                                              double.Parse(specialDeal.USDCost),
                                                                              "deal");
                        }
                        catch (Exception decodeException)
                        {
                            EvdaFenCrashReporter.StaticLogBreadCrumbs("OMG LogTransaction problem(MiniJSON decode problem):" + orderId);
                            Debug.LogException(decodeException);
                        }
                        // A separate local from the one in the package branch. It is null-checked
                        // here before logging.
                        StatisticsService service = Mvx.Resolve<StatisticsService>();
                        if (service != null)
                        {
                            service.LogIAP(sku, IapState.IapSuccess, IapType.IapNormal, null, orderId, IapService.ShowLocalCurrency);
                            service.LogIapEvent(sku);
                        }
                        try
                        {
                           // Log Transaction
						   if(specialDeal == null)
						   {
							    EvdaFenCrashReporter.StaticLogBreadCrumbs("SpecialDeal null");
						   }
						   if(string.IsNullOrEmpty(specialDeal.Sku))
						   {
							    EvdaFenCrashReporter.StaticLogBreadCrumbs("specialDeal.Sku is null");
						   }
                            AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",",
                                                                                     new string[] { "vip", "Succeeded", specialDeal.VipPoint.ToString(), this._userDataService.UserData.UserVIP_Pt.ToString(), "1", specialDeal.Sku }),
                                                                         true);
                            float dealUsdCost;
                            // USDCost is stored as a string. A value that does not parse as a
                            // float adds nothing to TotalIAPUsd.
                            if (float.TryParse(specialDeal.USDCost, out dealUsdCost))
                            {
                              this._userDataService.UserStatLogger.TotalIAPUsd += dealUsdCost;
                            }
                        }
                        catch (Exception ex)
                        {
                            EvdaFenCrashReporter.StaticLogBreadCrumbs(" AppDelegate.PurchaseLog.LogToTransactionFile");
                            Debug.LogException(ex);
                        }
                    }
                }
            }
            // Reached on every success path except the early no-receipt return, including a SKU
            // with no package and no deal.
            EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPurchaseSucceededAction:Ended");
            OmgGoogleAnalyticsService.Instance.LogRetentionModel("IAP");
            OmgGoogleAnalyticsService.Instance.LogEventLevel("IAP_Package", sku);
            RequestAfterPurchasePoll();
        }
        
        /// <summary>
        /// Asks for the "AFTERIAP" poll. The user counts as paying once SetHasUserPay has run,
        /// which happens in the package branch, and the resolved service object is also passed in
        /// as the delegate for the result.
        /// </summary>
        private void RequestAfterPurchasePoll()
        {
            var polljoyService = Mvx.Resolve<IPolljoyService>();
            polljoyService.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion,
                                    _userDataService.UserData.UserLevel,
                                    Polljoy.Session,
                                    PolljoyCore.getTimeSinceInstall(),
                                    (CustomerService.Instance.HasUserPay() ? PJUserType.PJPayUser : PJUserType.PJNonPayUser),
                                    "AFTERIAP",
                                    (PolljoyDelegate)polljoyService);
        }
        /// <summary>
        /// Grants only while the database is connected. Otherwise the grant is queued on the user
        /// data service's IapQueue with the event's SKU and order ID captured. The event is dropped
        /// only if PrepareForIap was given null.
        /// </summary>
        private void OnPurchaseSucceeded(object sender, IapSucceededEventArgs e)
        {
            DatabaseManager dbManager;
            if (this._userDataService != null && Mvx.TryResolve<DatabaseManager>(out dbManager))
            {
                if (dbManager.IsConnected)
                {
                    OnPurchaseSucceededAction(e.Sku, e.OrderId);
                }
                else
                {
                    this._userDataService.IapQueue.Enqueue(() =>
                    {
                        OnPurchaseSucceededAction(e.Sku, e.OrderId);
                    });
                }
            }
            else if (this._userDataService != null)
            {
                this._userDataService.IapQueue.Enqueue(() =>
                {
                    OnPurchaseSucceededAction(e.Sku, e.OrderId);
                });
            }
        }
        /// <summary>
        /// Reads the stored list, using an empty list when none exists, appends the ID, and writes
        /// the whole list back.
        /// </summary>
        private void AddReceivedIAPOrderId(string id)
        {
            ArrayList receivedOrderIdList = UserConfigService.Instance.GetArrayList(UserConfigKey.Received_IAP_OrderId, new ArrayList());
            receivedOrderIdList.Add(id);
            UserConfigService.Instance.SetArrayList(UserConfigKey.Received_IAP_OrderId, receivedOrderIdList);
        }
        /// <summary>
        /// Sets the fake-IAP flag when the order ID lacks "GPA."; it never clears the flag, so one
        /// such order marks the user for the rest of that logger's life.
        /// </summary>
        public void CheckIsFakeIapUser(string orderId)
        {
			if(!orderId.Contains("GPA."))
			{
				this._userDataService.UserStatLogger.IsIapFake = true;
			}
        }
        /// <summary>
        /// Logs the failure with an empty SKU and order ID. If the network is up but the store is
        /// not inited or not available, Init is called again and product registration is retried
        /// before the callback is told false.
        /// </summary>
        private void OnPurchaseFailed(object sender, EventArgs e)
        {
            StatisticsService service = Mvx.Resolve<StatisticsService>();
            service.LogIAP(string.Empty, IapState.IapFail, IapType.IapNormal, null, string.Empty, IapService.ShowLocalCurrency);
            service.LogIapEvent("iap_fail");
            if (HttpRequest.IsInternetConnectionAvailable)
            {
                if (!_iapService.Inited || !_iapService.Available)
                {
                    string iapKey = EvdaFenApplicationDetails.CurrentDetails.AndroidIapKey;
                    _iapService.Init(iapKey);
                    OnIapInited(null, null);
                }
            }
            if (_callback != null)
                _callback(false, null);
        }
        /// <summary>
        /// The callback is stored before the purchase starts, so the event handlers can find it. If
        /// the store is not ready and cb is null, OnPurchaseFailed is not called, so the failure is
        /// not logged either.
        /// </summary>
        public void Purchase(string sku, Action<bool, IapPackage> cb)
        {
            this._callback = cb;
            if (_iapService != null && _iapService.Inited && _iapService.Available)
            {
                _iapService.Purchase(sku);
            }
            else
            {
                if (_callback != null)
                    OnPurchaseFailed(null, null);
            }
        }

        /// <summary>
        /// Releases the Inited subscription and detaches both purchase handlers. Because
        /// _IsPrepared stays true, a later PrepareForIap call will not attach them again.
        /// </summary>
        public void Dispose()
        {
            if (_iapInitEvent != null)
                _iapInitEvent.Dispose();
            if (_iapService != null)
            {
                _iapService.PurchaseSucceeded -= OnPurchaseSucceeded;
                _iapService.PurchaseFailed -= OnPurchaseFailed;
            }
        }
    }
}
