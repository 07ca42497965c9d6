// The economy jobs through the game's own services on the shipped CSVs: VIP levels from points,
// the in-app store and deals through the billing stand-in, mystery boxes and sets, gem boosts.
using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using EvdaFen.IO;
using EvdaFen.Services.Iap;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using Xunit;

namespace Game.Tests
{
    public class EconomyTests : IDisposable
    {
        /// <summary>
        /// The game controller left running would go on with its delayed work (bundle downloads
        /// after a level-up, the mystery timer) in the frames of later test classes.
        /// </summary>
        public void Dispose()
        {
            if (GameController.Instance != null)
                UnityEngine.Object.DestroyImmediate(GameController.Instance.gameObject);
        }

        /// <summary>
        /// The start's order: app.db from the CSVs into the data folder's streaming assets, a new
        /// user.db, the manager connected with app.db attached, the service on its connection.
        /// </summary>
        static UserDataService Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "economy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            StoragePath.Instance.SetupFolders();
            // A new start's main-thread queue (none of the last test's work left in it).
            UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            var details = EvdaFenApplicationDetails.CurrentDetails;
            if (details.AndroidPluginInfo == null)
                details.AndroidPluginInfo = new PluginInfo { AdColonyInfo = new AdColonyInfo(), PolljoyInfo = new PolljoyInfo { AppId = "economy-test" } };

            EvdaFen.IO.Preferences.Instantiate(StoragePath.Instance, details);
            // The transaction logs that the app delegate opens at start.
            string logs = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logs + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logs + "GemTransactionLog.dk");
            AppDelegate.DebugLog = new AppDelegate.TransactionLog("DebugLog", logs + "DebugLog.dk");
            AppDelegate.PurchaseLog = new AppDelegate.TransactionLog("PurchaseLog", logs + "PurchaseLog.dk");
            AppDelegate.VipPointLog = new AppDelegate.TransactionLog("VipPointLog", logs + "VipPointLog.dk");

            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            // The setup's statistics, state and alert services, the statistics here without collectors.
            Mvx.RegisterSingleton(new StatisticsService(new EvdaFen.Diagnostics.IStatisticsCollectable[0], new EvdaFen.Diagnostics.IEventLoggable[0]));
            Mvx.RegisterSingleton(new StateService());
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>(new EvdaFen.MvvmCross.Unity.Platform.MvxUnityUserInteraction());
            if (!Mvx.CanResolve<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>())
                Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>(new Cirrious.MvvmCross.Plugins.Messenger.MvxMessengerHub());
            var service = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton(service);
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; service.Connection = c; };
            Mvx.RegisterSingleton(db);
            db.Connect();
            db.Upgrade(new int[0]);
            service.Init();
            // The scene's close-up camera, which alerts switch off while they show.
            if (UnityEngine.Object.FindObjectOfType<CloseUpCameraController>() == null)
            {
                var closeUp = new UnityEngine.GameObject("CloseUpCameraController").AddComponent<CloseUpCameraController>();
                closeUp.Camera = new UnityEngine.GameObject("Camera").AddComponent<UnityEngine.Camera>();
                closeUp.Camera.transform.parent = closeUp.transform;
            }
            // The start hands the service and the bundle updater to the game controller.
            var controller = new UnityEngine.GameObject("GameController").AddComponent<GameController>();
            controller.TileController = new UnityEngine.GameObject("TileController").AddComponent<TileController>();
            controller.Init(service);
            controller.OmgBundleUpdateService = new SellaZo.Services.OmgBundleUpdateService();
            if (SellaZo.Services.OmgGoogleAnalyticsService.Instance == null)
                new UnityEngine.GameObject("GA").AddComponent<SellaZo.Services.OmgGoogleAnalyticsService>();
            return service;
        }

        [Fact]
        public void StoreListsPacksWithPricesAndGrantsAPackOrADealOnlyOnThePaidAnswerOnce()
        {
            UserDataService service = Start();
            // What the setup registers before the store: the poll service.
            var polls = new EvdaFen.Services.Polljoy.PolljoyService();
            polls.StartSession(EvdaFenApplicationDetails.CurrentDetails.PolljoyInfo.AppId);
            Mvx.RegisterSingleton<EvdaFen.Services.Polljoy.IPolljoyService>(polls);
            var store = new OmgIapService();
            Mvx.RegisterSingleton(store);
            store.PrepareForIap(service);
            // The gem packs as the store panel lists them: price, gain.
            Assert.Equal(6, store.IapGemsPackages.Count);
            Assert.Equal("$ 1.99", store.IapGemsPackages[0].Cost);
            Assert.Equal(100, store.IapGemsPackages[0].Gain);
            string sku = store.IapGemsPackages[0].Sku;

            int gems = service.UserData.UserGem;
            bool? paid = null;
            store.Purchase(sku, (ok, pack) => paid = ok);
            Assert.False(paid);
            Assert.Equal(gems, service.UserData.UserGem);
            Assert.Equal(0, service.UserData.UserVIP_Pt);

            // (Billing services left by other test classes also hear the plugin's static events,
            // so the answers are filtered for the granted pack.)
            IapPackage granted = null;
            Prime31.GoogleIAB.TestPurchasesSucceed = true;
            try { store.Purchase(sku, (ok, pack) => { if (ok) granted = pack; }); }
            finally { Prime31.GoogleIAB.TestPurchasesSucceed = false; }
            Assert.Same(store.IapGemsPackages[0], granted);
            Assert.Equal(gems + 100, service.UserData.UserGem);
            Assert.Equal(20, service.UserData.UserVIP_Pt);
            // The purchase was consumed, so restoring grants nothing again.
            IapService.Instance.ReStorePurchase();
            Assert.Equal(gems + 100, service.UserData.UserGem);
            // A deal's SKU (not a pack) unlocks the deal's contents and pays its currency, only when paid.
            int coins = service.UserData.UserCoin;
            store.Purchase("pack.starter", (ok, pack) => { });
            Assert.False(service.HasUserUnlockItem("furniture", 6));
            Prime31.GoogleIAB.TestPurchasesSucceed = true;
            try { store.Purchase("pack.starter", (ok, pack) => { }); }
            finally { Prime31.GoogleIAB.TestPurchasesSucceed = false; }
            Assert.True(service.HasUserUnlockItem("furniture", 6));
            Assert.Equal(coins + 5000, service.UserData.UserCoin);
            Assert.Equal(gems + 100 + 50, service.UserData.UserGem);
            Assert.Equal(20 + 10, service.UserData.UserVIP_Pt);
            Assert.Equal(1, service.GetUserSpecialDeal(1).BoughtQty);

            // The billing plugin's events are static: the store lets go of them for other tests.
            store.Dispose();
        }

        [Fact]
        public void VipPointsRaiseTheLevelAtTheThresholdsOfTheVipConfig()
        {
            UserDataService service = Start();
            Assert.Equal(0, service.CurrentVIPLevelConfig.VipLevel);
            service.EarnVIP_Pt(99);
            Assert.Equal(0, service.UserData.UserVIP_Level);
            service.EarnVIP_Pt(1);
            Assert.Equal(1, service.UserData.UserVIP_Level);
            Assert.Equal(service.BASE_MAX_KEY + 1, service.UserData.UserMaxKey);
            service.EarnVIP_Pt(900);
            Assert.Equal(3, service.UserData.UserVIP_Level);
        }
    
        [Fact]
        public void MysteryBoxSpendsAPickAndGrantsItsDrawnContent()
        {
            UserDataService service = Start();
            MysteryService mystery = GameController.Instance.MysteryService;
            mystery.InitializeMysteryBox();
            int picks = service.UserData.MysteryBoxPick;
            Assert.True(picks > 0);

            // The first box holds the configured first item (MysteryBoxFirstPickItem).
            UserMysteryBox first = mystery.UserMysteryBoxList[0];
            mystery.OpenMysteryBox(first);
            Assert.Equal(picks - 1, service.UserData.MysteryBoxPick);
            Assert.Equal(109, first.ContentId);
            Assert.True(service.HasUserUnlockItem(first.ContentTypeName, 109));
            Assert.Equal(UserMysteryBox.BoxState.OPEN, first.State);
            mystery.OpenMysteryBox(first);
            Assert.Equal(picks - 1, service.UserData.MysteryBoxPick);
        }
    
        [Fact]
        public void ACompletedMysterySetGivesItsRewardOnce()
        {
            UserDataService service = Start();
            MysteryService mystery = GameController.Instance.MysteryService;
            // Set 1 opens at level 3.
            service.EarnXp(400);
            Assert.Equal(3, service.UserData.UserLevel);
            MysterySet set = mystery.GetMysterySetById(1);
            UserMysterySet userSet = null;
            foreach (MysterySetContent content in mystery.FullMysterySetDict[set])
                userSet = mystery.AddMysterySetContentItem(content);
            Assert.Equal(MysteryService.UserMysterySetState.FINISH, userSet.State);

            int gems = service.UserData.UserGem;
            var panel = new MysteryPanelViewModel();
            panel.CheckSetFinish(userSet);
            panel.CheckSetFinish(userSet);
            Assert.Equal(MysteryService.UserMysterySetState.REWARD, userSet.State);
            Assert.Equal(gems + set.RewardGem, service.UserData.UserGem);
            Assert.True(service.HasUserUnlockItem(set.RewardContentTypeName, set.RewardContentId));
        }
    
        /// <summary>
        /// Mystery sets from the player: a user's saved mystery set that the content no longer has (set
        /// 99, new) is left out of the mystery panel's collections, which list the content's set 1.
        /// </summary>
        [Fact]
        public void FromThePlayerTheMysteryPanelsCollectionsListTheContentsSetAndLeaveOutASavedSetTheContentNoLongerHas()
        {
            string data = BootTests.SavedUser("mystery", saved =>
                saved.Execute("insert into user_mystery_set (mystery_set_id, state) values (?, ?)", 99, MysteryService.UserMysterySetState.NEWS));
            string output = BootTests.Play(data, DressupTests.Welcome + "click UINavigationController/ContentView/MainMenuView/StatusBarView/MysteryBtn\nframes 30\n"
                + "click MysteryPanelView/ToggleManager/COLLECTION\nframes 30\ntree\nquit\n");
            Assert.Equal(new[] { "UnlockLevelLabel \"Lv 3\"" }, System.Text.RegularExpressions.Regex.Matches(output, "UnlockLevelLabel .*").Select(m => m.Value));
        }

        [Fact]
        public void ATipsBoostBoughtWithGemsCostsTheScenePriceAndRunsForItsPeriod()
        {
            UserDataService service = Start();
            // The boost prices and period are the game controller's scene settings.
            GameController.Instance.TipsGems = 20;
            GameController.Instance.TipsTimePeriodN = 600;
            service.UserData.UserGem = 0;   // (past the opening balance)
            service.EarnGem(50);
            var panel = new BoostUpPanelViewModel(service) { CurrentPanelBoostMode = BoostUpPanelViewModel.BoostMode.TipsBoost };
            panel.BoostByGemCommand.Execute(null);
            Assert.Equal(30, service.UserData.UserGem);
            Assert.Equal(600, service.TipsBoosterRemainTime);
        }

        [Fact]
        public void TheBoutiqueGrowsByAPaidPlaceAndABoutiqueBoughtOnTheMapIsPaidOnce()
        {
            UserDataService service = Start();
            GameController.Instance.SetCurrentBoutiqueId(1);
            // The decorate panel's capacity of tables: selected, it shows the price; confirmed, it
            // takes the coins, holds one place more and says so.
            service.EarnCoin(10000);
            FurnitureCapacityElementViewModel tables = new FurnitureCapacityViewModel(service).Elements
                .Single(x => x.FurnitureTypeId == (int)FurnitureType.TypeIds.table);
            Assert.Equal(20, tables.CurrentMaxCapacity);
            tables.OnSelectCommand.Execute(null);
            int price = tables.CoinPrice, coins = service.UserData.UserCoin;
            Assert.True(price > 0);
            tables.OnConfirmCoinCommand.Execute(null);
            Assert.Equal(coins - price, service.UserData.UserCoin);
            Assert.Equal(21, tables.CurrentMaxCapacity);
            Assert.Equal("Capacity increased to 21", tables.ExpandBoutiqueCongratsMessage);

            // The map opens at its unlock level, reached by XP through the content's levels; there
            // the harbor boutique (from level 5) costs 50 gems.
            service.EarnXp(Enumerable.Range(1, service.MapUnlockLevel - 1).Sum(level => service.GetLevelConfig(level).RequireXp));
            Assert.Equal(service.MapUnlockLevel, service.UserData.UserLevel);
            service.EarnGem(50);
            int gems = service.UserData.UserGem;
            var map = new MultiBoutiquesPanelViewModel(service);
            map.Init();
            MultiBoutiquesElementViewModel harbor = map.BoutiqueList.First(x => x.Boutique.BoutiqueId == 2);
            Assert.True(harbor.IsBuyLocked);

            // Bought; its level's bundle is not downloaded, so an alert says so and the tile opens.
            harbor.SelectBoutiqueCommand.Execute(null);
            Assert.Equal(gems - 50, service.UserData.UserGem);
            Assert.NotNull(service.GetUserBoutiqueByBoutiqueId(2));
            Assert.False(harbor.IsLocked);
            Assert.Equal(1, GameController.Instance.CurrentBoutiqueId);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<AlertView>());
            harbor.SelectBoutiqueCommand.Execute(null);
            Assert.Equal(gems - 50, service.UserData.UserGem);
        }

        /// <summary>
        /// A second boutique from the player, with the harbor's level bundle on offer: the harbor bought on the
        /// map starts with its own default furniture and none of the main street's furniture or
        /// staff, and the Harbor Staff quest, done by the purchase, gives it Nina; a tap on it while
        /// current loads nothing; the main street shows its own again.
        /// </summary>
        [Fact]
        public void FromThePlayerEachBoutiqueShowsOnlyItsOwnFurnitureAndStaffAndTheCurrentOneIsNotReloaded()
        {
            string data = BootTests.SavedUser("boutiques", saved => saved.Execute("update user_data set user_level = ?, user_gem = ?", 11, 80));
            string userDb = Path.Combine(data, "persistent", "user.db");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("level-5/readme.txt", "level 5");
                zip.Save(Path.Combine(data, "bundles", "level-5.zip"));
            }
            const string map = "click MenuBarContainerPrefabB(Clone)/MapButtonContainer/Button\nframes 60\n";
            const string tile = "click UINavigationController/ContentView/MainMenuView/UINavigationController/ContentView/MultiBoutiquesPanelView/BoutiqueCollectionView/Grid/MultiBoutiquesElementView ";
            string output = BootTests.Play(data, DressupTests.Welcome + map + tile + "1/BtnSelectBoutique\nframes 150\ntree\n"
                + "click UINavigationController/ContentView/QuestRewardView/BtnCollect\nframes 60\n" + map + tile + "1/BtnSelectBoutique\nframes 30\n" + tile + "0/BtnSelectBoutique\nframes 150\ntree\nquit\n");

            string[] trees = output.Split("\nAppDelegate\n");
            Func<string, string, int> count = (tree, pattern) => System.Text.RegularExpressions.Regex.Matches(tree, pattern, System.Text.RegularExpressions.RegexOptions.Multiline).Count;
            Assert.Equal(3, trees.Length);
            Assert.Equal(4, count(trees[1], @"^        FurnitureView \d+$"));
            Assert.Equal(0, count(trees[1], @"^\s+Anna \d+$"));
            Assert.Equal(1, count(trees[1], @"^\s+Nina \d+$"));
            Assert.Equal(5, count(trees[2], @"^        FurnitureView \d+$"));
            Assert.Equal(1, count(trees[2], @"^\s+Anna \d+$"));
            Assert.Equal(0, count(trees[2], @"^\s+Nina \d+$"));
            Assert.Equal(2, count(output, "Showing ViewModel FullScreenLoadingPanelViewModel"));
            using (var saved = new SQLite.SQLiteConnection(userDb, false))
            {
                Assert.Equal(35, saved.ExecuteScalar<int>("select user_gem from user_data"));
                Assert.Equal("rewarded", saved.ExecuteScalar<string>("select state from user_quest where quest_id = ?", 4006));
                Assert.Equal(4, saved.ExecuteScalar<int>("select count(*) from user_furniture where user_boutique_id = ?", 2));
            }
        }

        /// <summary>The store as the setup prepares it, with the poll service it asks.</summary>
        static OmgIapService Store(UserDataService service)
        {
            var polls = new EvdaFen.Services.Polljoy.PolljoyService();
            polls.StartSession(EvdaFenApplicationDetails.CurrentDetails.PolljoyInfo.AppId);
            Mvx.RegisterSingleton<EvdaFen.Services.Polljoy.IPolljoyService>(polls);
            var store = new OmgIapService();
            Mvx.RegisterSingleton(store);
            store.PrepareForIap(service);
            return store;
        }

        /// <summary>The quests that the start loads: the first one is added on the main thread.</summary>
        static QuestService PreloadQuests()
        {
            QuestService quests = GameController.Instance.QuestService;
            UIThreadDispatcher.Instance.UseDispatchThreshold = false;
            UIThreadDispatcher.Instance.Run();
            return quests;
        }

        /// <summary>The first quest done and its reward taken, as the quest reward popup does.</summary>
        static void RewardFirstQuest(UserDataService service)
        {
            QuestService quests = PreloadQuests();
            OmgQuest welcome = quests.GetQuest(QuestService.FirstQuestId);
            quests.ShowText(welcome.TaskList[0]);
            Product brand1 = service.Connection.Table<Product>().Where(p => p.BrandId == 1).First();
            quests.StockProduct(brand1, 1);
            quests.StockProduct(brand1, 1);
            quests.RewardQuest(welcome);
            GameController.Instance.SpecialDealService.OnQuestComplete(welcome.QuestId);
        }

        [Fact]
        public void TheQuestsDealShowsForItsCountdownAnUnpaidBuyGrantsNothingAndTheDailySpecialListsTodaysItems()
        {
            UserDataService service = Start();
            OmgIapService store = Store(service);
            SpecialDealService deals = GameController.Instance.SpecialDealService;
            var indicator = new SpecialDealIndicatorViewModel(service);
            indicator.Init();
            Assert.False(indicator.IsShow);
            RewardFirstQuest(service);
            // The starter pack follows the first quest; its indicator counts down its 48 hours.
            OmgSpecialDeal starter = Assert.Single(deals.ActiveDeals);
            Assert.Equal("pack.starter", starter.SpecialDealInfo.Sku);
            Assert.True(indicator.IsShow);
            UnityEngine.EngineHost.RunFrame(1.1f);
            UIThreadDispatcher.Instance.Run();
            Assert.InRange(indicator.RemainingTime / 3600, 47.9, 48);

            var popup = new SpecialDealViewModel(service);
            popup.Init();
            Assert.Same(starter, popup.CurrentDeal);
            bool furniture = service.HasUserUnlockItem("furniture", 6);
            popup.BuyCommand.Execute(null);
            Assert.False(popup.IsPurchasing);
            Assert.Equal(0, starter.UserSpecialDeal.BoughtQty);
            Assert.Equal(furniture, service.HasUserUnlockItem("furniture", 6));
            Assert.Contains(starter, deals.ActiveDeals);
            store.Dispose();

            // The daily special, open from its level, offers the items that app.db dates on the
            // server's day.
            GameController.Instance.DailySpecialUnlockLevel = 1;
            DateTime day = service.ProductList.Values.First(p => p.ItemId == 109).DailyLimitedDate;
            EvdaFen.GameTime.StartGameServerTime = day.AddHours(12);
            var daily = new DailySpecialPanelViewModel(service);
            Assert.True(daily.EnableDailySpecialTab);
            daily.PanelTabCommand.Execute(DailySpecialPanelTab.DAILY_SPECIAL);
            var dated = service.ProductList.Values.Where(p => p.DailyLimitedDate == day).Select(p => p.ItemId)
                .Concat(service.YouCustomizationDict.Values.Where(y => y.DailyLimitedDate == day).Select(y => y.ItemId));
            Assert.Equal(dated.OrderBy(x => x), daily.ItemList.Select(x => x.DressupObject.GetItemId()).OrderBy(x => x));
        }

        [Fact]
        public void ADealsCountdownOutlastsARestartEndsAtItsStopTimeAndItIsShownOnlyItsNTimes()
        {
            UserDataService service = Start();
            SpecialDealService deals = GameController.Instance.SpecialDealService;
            RewardFirstQuest(service);
            OmgSpecialDeal starter = Assert.Single(deals.ActiveDeals);
            DateTime stop = starter.UserSpecialDeal.StopDateTime;
            // A restart shows the running deal again with the same stop time.
            var restarted = new SpecialDealService(service, GameController.Instance.QuestService);
            Assert.Equal(stop, Assert.Single(restarted.ActiveDeals).UserSpecialDeal.StopDateTime);

            // Past its stop time (here moved back) the deal leaves; shown its N = 1 times, the
            // quest does not bring it back.
            starter.UserSpecialDeal.StopDateTime = deals.GetCurrentTime().AddSeconds(-1);
            deals.UpdateActiveDeals();
            Assert.Empty(deals.ActiveDeals);
            deals.OnQuestComplete(QuestService.FirstQuestId);
            Assert.Empty(deals.ActiveDeals);
            Assert.Equal(1, starter.UserSpecialDeal.TotalSeen);
        }

        [Fact]
        public void WhenTheShownDealRunsOutThePopupStepsBackFromItToTheLastDealStillOn()
        {
            UserDataService service = Start();
            OmgIapService store = Store(service);
            SpecialDealService deals = GameController.Instance.SpecialDealService;
            // The content's deals that follow quests, all on offer at once.
            deals.CheatUnlockAllDeal(false, new[] { 1, 3, 4, 5 });
            var popup = new SpecialDealViewModel(service);
            popup.Init();
            // The shown deal runs out (its stop time moved back) while the popup is open; three stay on.
            popup.CurrentDeal.UserSpecialDeal.StopDateTime = deals.GetCurrentTime().AddSeconds(-1);
            deals.UpdateActiveDeals();
            Assert.Equal(3, deals.ActiveDeals.Count);
            Assert.True(popup.CanPressPrevious);
            popup.PreviousDealCommand.Execute(null);
            Assert.Same(deals.ActiveDeals.Last(), popup.CurrentDeal);
            store.Dispose();
        }

        [Fact]
        public void ASeasonalDealIsOfferedOnlyInItsSeasonAndItsCountdownEndsWithTheSeason()
        {
            UserDataService service = Start();
            SpecialDealService deals = GameController.Instance.SpecialDealService;
            service.EarnXp(1100);
            PreloadQuests();
            // The spring sale (from level 2) lies before the clock's day: a session start offers nothing.
            deals.OnStartSession();
            Assert.Empty(deals.ActiveDeals);
            // Shown anyway by the scene's review switch (from level 4, for the deals it names), its
            // 72 hours are cut at the season's end.
            GameController.Instance.ShowAllDealEarlyForReview = true;
            GameController.Instance.UnlockEarlyDealIds = new[] { 2 };
            deals.OnStartSession();
            OmgSpecialDeal spring = deals.ActiveDeals.Single(x => x.IsSeasonalDeal);
            Assert.Equal(new DateTime(2026, 3, 31, 23, 59, 59), spring.UserSpecialDeal.StopDateTime);
            deals.UpdateActiveDeals();
            Assert.DoesNotContain(spring, deals.ActiveDeals);
        }

        [Fact]
        public void ABoughtDealLeavesTheActiveDealsAndTheCollectorsSetsAreRewardedInTheirOrder()
        {
            UserDataService service = Start();
            OmgIapService store = Store(service);
            SpecialDealService deals = GameController.Instance.SpecialDealService;
            RewardFirstQuest(service);
            Prime31.GoogleIAB.TestPurchasesSucceed = true;
            try { store.Purchase("pack.starter", (ok, pack) => { }); }
            finally { Prime31.GoogleIAB.TestPurchasesSucceed = false; }
            store.Dispose();
            deals.UpdateActiveDeals();
            Assert.Empty(deals.ActiveDeals);

            // The collector rewards its sets by their order, each once.
            RewardDealSet first = service.GetNextRewardDeal();
            Assert.Equal(1, first.RewardDealSetOrder);
            Assert.DoesNotContain(service.GetRewardDealContent(first.RewardDealSetId), c => service.HasUserUnlockItem(c));
            service.UnlockRewardDealContents(first);
            Assert.All(service.GetRewardDealContent(first.RewardDealSetId), c => Assert.True(service.HasUserUnlockItem(c)));
            RewardDealSet second = service.GetNextRewardDeal();
            Assert.Equal(2, second.RewardDealSetOrder);
            service.UnlockRewardDealContents(second);
            Assert.All(service.GetRewardDealContent(second.RewardDealSetId), c => Assert.True(service.HasUserUnlockItem(c)));
            Assert.Null(service.GetNextRewardDeal());
        }

        /// <summary>
        /// Special deals from the main menu: the servers' general settings turn the deal collector on; each
        /// deal bought from the deal popup (the billing made to pay by the test) shows the collector's
        /// button in the status bar, and the fourth unlocks the first reward set.
        /// </summary>
        [Fact]
        public void DealsBoughtFromThePopupShowTheCollectorButtonAndTheFourthUnlocksTheFirstRewardSet()
        {
            BootTests.InProcess(Path.Combine(Path.GetTempPath(), "deals-" + Guid.NewGuid().ToString("N")), menu =>
            {
                UserDataService service = menu.ViewModel.UserDataService;
                SpecialDealService deals = GameController.Instance.SpecialDealService;
                Assert.True(GameController.Instance.EnableDealCollector);
                Assert.False(menu.StatusBarView.DealCollectorBtn.gameObject.activeSelf);
                // The content's deals that follow quests, all on offer at once.
                deals.CheatUnlockAllDeal(false, new[] { 1, 3, 4, 5 });
                Assert.Equal(4, deals.ActiveDeals.Count);
                Prime31.GoogleIAB.TestPurchasesSucceed = true;
                try
                {
                    foreach (OmgSpecialDeal deal in deals.ActiveDeals.ToList())
                    {
                        Assert.DoesNotContain(1, service.UserRewardDealList);
                        var popup = new SpecialDealViewModel(service);
                        popup.Init();
                        popup.CurrentDeal = deal;
                        popup.BuyCommand.Execute(null);
                        UnityEngine.EngineHost.RunFrames(2);
                        Assert.True(menu.StatusBarView.DealCollectorBtn.gameObject.activeSelf);
                    }
                }
                finally
                {
                    Prime31.GoogleIAB.TestPurchasesSucceed = false;
                    Mvx.Resolve<OmgIapService>().Dispose();   // (the billing plugin's events are static)
                }
                Assert.Contains(1, service.UserRewardDealList);
                Assert.All(service.GetRewardDealContent(1), c => Assert.True(service.HasUserUnlockItem(c)));
                Assert.Equal(2, service.GetNextRewardDeal().RewardDealSetOrder);

                // The collector's first page names the four in the order bought (its list items by index), with an indicator a page;
                // a deal's button opens its review, listing the deal's contents.
                UnityEngine.EngineHost.RunFrames(30);
                Assert.True(NGUIHost.Click(menu.StatusBarView.DealCollectorBtn.gameObject));
                UnityEngine.EngineHost.RunFrames(30);
                var collector = UnityEngine.Object.FindObjectOfType<DealCollectorPanelView>();
                var pages = collector.DealCollectorCollection.GetComponentsInChildren<Assets.Project.Views.UI.DealCollectorElementView>();
                Assert.Equal(pages.Length, collector.DealIndicatorCollection.GetComponentsInChildren<Assets.Project.Views.UI.DealCollectorIndicatorView>().Length);
                Assert.Equal(new[] { "Style Pack", "Contest Pack", "Growth Pack", "Starter Pack" },
                    new[] { pages[0].SpecialDealNameLabel1, pages[0].SpecialDealNameLabel2, pages[0].SpecialDealNameLabel3, pages[0].SpecialDealNameLabel4 }.Select(l => l.text));
                // A fling far past the last page shows the last page.
                UIScrollView scroll = collector.DealCollectorScrollView;
                scroll.onDragStarted();
                scroll.transform.localPosition -= new UnityEngine.Vector3(collector.ImageMain.width * (pages.Length + 2), 0, 0);
                scroll.onDragFinished();
                Assert.Equal(pages.Length - 1, collector.ViewModel.CurrentPageNumber);
                NGUIHost.Click(pages[0].BtnDeal4.gameObject);
                UnityEngine.EngineHost.RunFrames(30);
                var review = UnityEngine.Object.FindObjectOfType<DealReviewPanelView>();
                Assert.Equal("Starter Pack", review.SpecialDealName.text);
                Assert.Equal(new[] { "Striped Top", "Glass Table" }, review.SpecialDealItemList.GetComponentsInChildren<SpecialDealElementView>().Select(c => c.InfoName.text));
            });
        }

        [Fact]
        public void ARackPlaceIsBoughtWithCoinsAndTheSmartAdsPanelGrantsNothingWithoutAVideo()
        {
            UserDataService service = Start();
            GameController.Instance.SetCurrentBoutiqueId(1);
            service.EarnCoin(10000);
            var capacity = new BuyCapacityPopupViewModel(service);
            capacity.Init(new BuyCapacityPopupViewModel.Parameters { FurnitureTypeId = (int)FurnitureType.TypeIds.rack });
            // Boutique 1 starts with 20 racks; the 21st costs 100 + 21 x 2 x the master factor.
            Assert.Equal(20, capacity.CurrentCapacity);
            Assert.Equal(21, capacity.NextCapacity);
            Assert.Equal(100 + 21 * 2 * FurnitureService.FurnitureCapacityMasterFactor, capacity.CoinUpgradeCost);
            int coins = service.UserData.UserCoin;
            capacity.BuyCommand.Execute(null);
            Assert.Equal(coins - capacity.CoinUpgradeCost, service.UserData.UserCoin);
            Assert.Equal(21, service.GetUserBoutiqueByBoutiqueId(1).RackCapacity);

            // The ad network as the setup registers it: no zone has a video.
            var ads = new EvdaFen.Services.Adcolony.AdColonyService();
            ads.Init("4.34.0", "economy-test");
            Mvx.RegisterSingleton<EvdaFen.Services.Adcolony.IAdColonyService>(ads);
            // The panel offers gems and coins by turns, at the level's video rewards.
            var gemOffer = new SmartAdsPanelViewModel(service);
            gemOffer.Init();
            Assert.True(gemOffer.IsGemsRewards);
            Assert.Equal(service.GetLevelConfig(1).VideoGemReward, gemOffer.RewardGemAmount);
            int gems = service.UserData.UserGem;
            coins = service.UserData.UserCoin;
            gemOffer.ShowVedioAdsCommand.Execute(null);
            Assert.Equal(gems, service.UserData.UserGem);
            Assert.Equal(coins, service.UserData.UserCoin);
            var coinOffer = new SmartAdsPanelViewModel(service);
            coinOffer.Init();
            Assert.False(coinOffer.IsGemsRewards);
            Assert.Equal(service.GetLevelConfig(1).VideoCashReward, coinOffer.RewardCoinsAmount);
        }

        [Fact]
        public void AQuestUnlocksItsRewardByItsUnlockTypeAndTheUnlockPopupSaysWhatTheItemAllows()
        {
            UserDataService service = Start();
            // The first quest unlocks furniture 5 (its unlock type), once however often it is granted.
            RewardFirstQuest(service);
            OmgQuest welcome = GameController.Instance.QuestService.GetQuest(QuestService.FirstQuestId);
            Assert.True(welcome.HaveUnlockFurniture());
            Assert.False(service.HasUserUnlockItem("furniture", 5));
            GameController.Instance.QuestService.UnlockQuestReward(welcome);
            GameController.Instance.QuestService.UnlockQuestReward(welcome);
            Assert.True(service.HasUserUnlockItem("furniture", 5));
            // Only the stored unlock types are taken; the balancing's "look" is not one.
            Assert.False(service.AddUserUnlockItem("look", 2));
            Assert.False(service.HasUserUnlockItem("look", 2));

            // The popup for an unlocked product says it can be ordered, for a look that it can be worn.
            var product = new UnlockPopupViewModel(service);
            product.Init(new UnlockPopupViewModel.Parameters { Name = "Tee", CanOrderItem = true });
            Assert.Equal("Can be now ordered.", product.UnlockDescription);
            var look = new UnlockPopupViewModel(service);
            look.Init(new UnlockPopupViewModel.Parameters { Name = "Bob", CanWearItem = true });
            Assert.Equal("Can be now worn.", look.UnlockDescription);
        }

        [Fact]
        public void ASetContentBoughtWithGemsIsShownAsWhatItIs()
        {
            UserDataService service = Start();
            // Set 1's wallpaper (ticket cost 3, at 2 gems a ticket) bought from its content list.
            MysterySetContent wallpaper = GameController.Instance.MysteryService.FullMysterySetDict.SelectMany(x => x.Value).First(c => c.ContentTypeName == "wallpaper");
            int gems = service.UserData.UserGem;
            var panel = new MysteryPanelViewModel { SelectedMysterySetContentVM = new MysteryContentElementViewModel { MysterySetContent = wallpaper } };
            panel.BuySelectedMysterySetContent(CurrencyType.CURRENCY_GEM);
            Assert.Equal(gems - 6, service.UserData.UserGem);
            Assert.True(service.HasUserUnlockItem("wallpaper", wallpaper.ContentId));
            Assert.Equal(MysteryBoxTypeEnum.Wallpaper, panel.RewardUserMysteryBox.RewardType);
        }
    }
}
