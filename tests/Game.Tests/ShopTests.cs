// Tests of the shop simulation's rules through the project's classes: the queue of characters on a
// square (the register), and which spots around furniture a character can reach on the boutique grid;
// and the shop's jobs through the game's services on the shipped CSVs: ordering stock into the slots
// and stocking it on furniture, customers buying from the shelves.
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using Cirrious.CrossCore;
using EvdaFen.IO;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using EvdaFen.Simulation;
using Pathfinding;
using RAIN.Core;
using Rotorz.Tile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : IDisposable
    {
        public ShopTests()
        {
            EngineHost.Reset();
            GridSystem.Instance = null;
        }

        public void Dispose()
        {
            if (GameController.Instance != null)
                UnityEngine.Object.DestroyImmediate(GameController.Instance.gameObject);
        }

        /// <summary>
        /// The start's order (as in the economy tests): app.db from the CSVs, a new user.db, the
        /// manager connected with app.db attached, the service on its connection, the controller.
        /// </summary>
        static UserDataService Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "shop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            StoragePath.Instance.SetupFolders();
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            var details = EvdaFenApplicationDetails.CurrentDetails;
            if (details.AndroidPluginInfo == null)
                details.AndroidPluginInfo = new PluginInfo { AdColonyInfo = new AdColonyInfo(), PolljoyInfo = new PolljoyInfo { AppId = "shop-test" } };
            EvdaFen.IO.Preferences.Instantiate(StoragePath.Instance, details);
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

            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>(new Cirrious.MvvmCross.Plugins.Messenger.MvxMessengerHub());
            Mvx.RegisterSingleton(new StatisticsService(new EvdaFen.Diagnostics.IStatisticsCollectable[0], new EvdaFen.Diagnostics.IEventLoggable[0]));
            var service = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton(service);
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; service.Connection = c; };
            Mvx.RegisterSingleton(db);
            db.Connect();
            db.Upgrade(new int[0]);
            service.Init();
            if (OmgGoogleAnalyticsService.Instance == null)
                new GameObject("GA").AddComponent<OmgGoogleAnalyticsService>();
            var controller = new GameObject("GameController").AddComponent<GameController>();
            controller.TileController = new GameObject("TileController").AddComponent<TileController>();
            controller.Init(service);
            controller.OmgBundleUpdateService = new OmgBundleUpdateService();
            return service;
        }

        /// <summary>
        /// Ordering stock: an order fills an empty slot and is paid in the product's currency (gems when it
        /// has a gem cost, else coins, as the order panel pays); it arrives when its order time has
        /// passed in game time; a rush pays the gems the remaining time costs and makes it ready at
        /// once; stocking a ready slot puts the product's quantity on a furniture and empties the slot.
        /// </summary>
        [Fact]
        public void OrderedStockArrivesAfterItsTimeOrAtOnceWhenRushedAndFillsTheFurniture()
        {
            UserDataService service = Start();
            GameController game = GameController.Instance;
            // (No customers come in: this job is the player's alone.)
            game.CharacterService.HideCharacters();
            game.SetCurrentBoutiqueId(1);
            service.GameTick(1000f);
            // The main menu creates the slots the player's level opens.
            service.CreateUserSlotsByLevel(service.UserData.UserLevel);
            List<UserSlot> slots = service.GetSlotListByBoutiqueId(game.CurrentBoutiqueId);
            slots.ForEach(service.UpdateSlotState);
            UserSlot first = slots.First(x => x.SlotState == SlotState.Empty);
            Product product = service.GetProduct(1);

            service.EarnGem(20);
            int gems = service.UserData.UserGem;
            bool paid = false;
            game.SpendCurrency(CurrencyType.CURRENCY_GEM, product.GemOrderCost, ok => { if (paid = ok) service.AddAsset(first, product); }, TransactionPlace.ORDER, false);
            Assert.True(paid);
            Assert.Equal(gems - product.GemOrderCost, service.UserData.UserGem);
            Assert.Equal(SlotState.IsFilled, first.SlotState);
            Assert.Equal(product.OrderTime, service.GetSlotRemainingTime(first));

            // The order view shows the product in close-up: its item's shipped art spawned on the stage.
            var closeUp = new GameObject("CloseUpCameraController").AddComponent<CloseUpCameraController>();
            closeUp.Camera = new GameObject("Camera").AddComponent<Camera>();
            closeUp.Stage = new GameObject("Stage");
            new GameObject("SpawnPool (Baked)").AddComponent<PathologicalGames.SpawnPool>();
            new CloseUpCameraService(service, new GameObject("AssetSolvavoService").AddComponent<AssetSolvavoService>()).ShowAsset(product);
            Assert.Equal(1, closeUp.Stage.transform.childCount);

            service.GameTick(1000f + product.OrderTime - 1);
            service.UpdateSlotState(first);
            Assert.Equal(SlotState.IsFilled, first.SlotState);
            service.GameTick(1000f + product.OrderTime);
            service.UpdateSlotState(first);
            Assert.Equal(SlotState.IsReady, first.SlotState);

            // A second order, rushed: the gems the remaining time costs, then ready at once.
            UserSlot second = slots.First(x => x.SlotState == SlotState.Empty);
            Product slow = service.GetProduct(2);
            service.AddAsset(second, slow);
            int rushCost = service.RushSlotGemCost(second);
            Assert.True(rushCost > 0);
            gems = service.UserData.UserGem;
            game.SpendCurrency(CurrencyType.CURRENCY_GEM, rushCost, ok => { if (ok) service.RushSlot(second); }, TransactionPlace.NONE, false);
            Assert.Equal(gems - rushCost, service.UserData.UserGem);
            Assert.Equal(SlotState.IsReady, second.SlotState);

            // Stocking the first slot's product on a furniture of the boutique, as the staff's stock task ends.
            game.FurnitureService.AddFurnituresByBoutiqueId(game.CurrentBoutiqueId);
            OmgFurniture rack = game.FurnitureService.FurnitureList.First(x => x.OnSaleProductId == 0 && x.FurnitureInfo.FurnitureTypeId == service.GetProductBehaviour(product).SoldFurnitureTypeId1);
            service.RemoveAsset(first);
            game.FurnitureService.AddProduct(rack, product);
            Assert.Equal(SlotState.Empty, first.SlotState);
            Assert.Equal(product.Quantity, rack.UserFurniture.Quantity);
            Assert.Equal(product.ProductId, service.GetUserFurniture(rack.UserFurniture.UserFurnitureId).ProductId);
        }

        static AI Character(string name)
        {
            return new AI { Body = new GameObject(name) };
        }

        [Fact]
        public void RegisterQueueServesHigherPriorityFirstThenArrivalOrder()
        {
            var gridObject = new GameObject("grid");
            var grid = gridObject.AddComponent<BaseGridSystem>();
            grid.Grid = gridObject.AddComponent<GFRectGrid>();
            grid.OccupiedMatrix = new GameObject("occupied").AddComponent<TileSystem>();
            grid.OccupiedMatrix.CreateSystem(6, 6);
            BaseGridSystem.Instance = grid;
            var register = new Vector3(2.5f, 0f, 2.5f);

            var served = new List<string>();
            var first = new GridQueueModule(Character("first"));
            var second = new GridQueueModule(Character("second"));
            var third = new GridQueueModule(Character("third"));
            var urgent = new GridQueueModule(Character("urgent"));

            first.RequestSquare(register, 5, () => served.Add("first"));
            second.RequestSquare(register, 0, () => served.Add("second"));
            third.RequestSquare(register, 0, () => served.Add("third"));
            urgent.RequestSquare(register, 3, () => served.Add("urgent"));
            Assert.Equal(new[] { "first" }, served);
            Assert.False(first.IsSquareEmpty(register));

            first.LeaveSquare();
            urgent.LeaveSquare();
            second.LeaveSquare();
            third.LeaveSquare();
            Assert.Equal(new[] { "first", "urgent", "second", "third" }, served);
            Assert.True(first.IsSquareEmpty(register));

            // One waiting in line leaves: the one at the square keeps it, and the next after the leaver follows.
            served.Clear();
            first.RequestSquare(register, 0, () => served.Add("first"));
            second.RequestSquare(register, 0, () => served.Add("second"));
            third.RequestSquare(register, 0, () => served.Add("third"));
            second.LeaveSquare();
            Assert.Equal(new[] { "first" }, served);
            Assert.True(first.IsOccupyingSquare());
            first.LeaveSquare();
            third.LeaveSquare();
            Assert.Equal(new[] { "first", "third" }, served);
            Assert.True(first.IsSquareEmpty(register));
        }

        [Fact]
        public void CharacterQueueKeepsArrivalOrderAmongEqualPriorities()
        {
            var queue = new CharacterQueue<string>();
            queue.Join("a", -1);
            queue.Join("b", 5);
            queue.Join("c", -1);
            queue.Join("d", 0);
            Assert.Equal("b", queue.RemoveFirst());
            Assert.Equal("d", queue.RemoveFirst());
            Assert.Equal("a", queue.RemoveFirst());
            Assert.Equal("c", queue.First());
            Assert.Throws<CharacterQueueException>(() => queue.Leave("a"));
        }

        /// <summary>
        /// The customer's rules through the game's customer model on the boutique's
        /// furniture: a stocked shelf is interesting, so the customer examines it and picks its
        /// product up; carrying it she goes to try it on, where the try action plays the product
        /// behaviour's try sequence; having decided to buy she pays at a
        /// register: coins rise by the product's price and the shelf loses one piece; with nothing
        /// left to buy or see she leaves.
        /// </summary>
        [Fact]
        public void CustomerExaminesTriesOnPaysAtTheRegisterAndLeaves()
        {
            UserDataService service = Start();
            GameController game = GameController.Instance;
            game.CharacterService.HideCharacters();
            game.SetCurrentBoutiqueId(1);
            service.GameTick(1000f);
            // The boutique's furniture with their views, as the furniture list shows them.
            game.FurnitureService.AddFurnituresByBoutiqueId(1);
            var list = new FurnitureListViewModel(service);
            var prefab = ((GameObject)Resources.Load("FurnitureView")).GetComponent<FurnitureView>();
            foreach (OmgFurniture f in game.FurnitureService.FurnitureList)
            {
                FurnitureView view = UnityEngine.Object.Instantiate(prefab);
                view.ViewModel = new FurnitureViewModel(list, f);
                game.FurnitureService.RegisterFurnitureView(view);
            }
            Product product = service.GetProduct(1);
            OmgFurniture rack = game.FurnitureService.FurnitureList.First(x => x.FurnitureInfo.FurnitureTypeId == service.GetProductBehaviour(product).SoldFurnitureTypeId1);
            game.FurnitureService.AddProduct(rack, product);

            var body = new GameObject("customer");
            body.AddComponent<EvdaFen.Solvavo.CharacterComponent>().gameObject.AddComponent<EquipmentController>();
            var ai = new AI { Body = body };
            var customer = new CustomerAIModel();
            ai.AddCustomElement(customer);
            customer.Spawn();
            Assert.Equal(CustomerAIModel.Behaviour.EXAMINE, customer.GetBehaviour(body.transform));
            Assert.Same(game.FurnitureService.GetFurnitureView(rack), customer.FindClosestInterestingFurniture(body.transform));
            Assert.True(customer.ShouldPickUpInterestingAsset());
            customer.MarkTargetFurnitureUninteresting();
            customer.PickUpInterestingAsset();

            Assert.Equal(CustomerAIModel.Behaviour.TRY, customer.GetBehaviour(body.transform));
            FurnitureView fitting = customer.FindTryingFurniture();
            Assert.Equal(service.GetTryingFurnitureTypeId(product), (int)fitting.FurnitureTypeId);
            var trying = new AnimateTryingAction();
            trying.Start(ai);
            Assert.Equal(RAIN.Action.RAINAction.ActionResult.RUNNING, trying.Execute(ai));
            // She buys what she tried on with the code's chance (0.8): a seed whose first draw buys.
            UnityEngine.Random.seed = 1;
            Assert.True(UnityEngine.Random.value < 0.8f);
            UnityEngine.Random.seed = 1;
            customer.TryOnCarriedAsset();

            Assert.Equal(CustomerAIModel.Behaviour.PAY, customer.GetBehaviour(body.transform));
            Assert.Equal(FurnitureType.TypeIds.register, customer.FindRandomCashRegister().FurnitureTypeId);
            int coins = service.UserData.UserCoin;
            customer.PayForAssets();
            Assert.Equal(coins + product.SellPricePerPiece, service.UserData.UserCoin);
            Assert.Equal(product.Quantity - 1, rack.UserFurniture.Quantity);
            Assert.Equal(CustomerAIModel.Behaviour.EXIT, customer.GetBehaviour(body.transform));
        }

        /// <summary>
        /// The sales report, shown from the main menu: a cell for each boutique's income, and a
        /// bar for each of the last seven days, as high against the tallest as its sales against the best day's.
        /// </summary>
        [Fact]
        public void TheSalesReportListsEachBoutiquesIncomeAndDrawsTheWeeksSalesAsBars()
        {
            BootTests.InProcess(Path.Combine(Path.GetTempPath(), "sales-" + Guid.NewGuid().ToString("N")), menu =>
            {
                Preferences.Instance.SetInt("user_sell_earn_" + DateTime.Now.AddDays(-1).ToString("M_d_yyyy"), 300);
                Preferences.Instance.SetInt("user_sell_earn_" + DateTime.Now.AddDays(-3).ToString("M_d_yyyy"), 100);
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
                menu.ViewModel.DoPopup();
                SalesReportPanelView report = BootTests.Shown<SalesReportPanelView>();
                Assert.Equal(report.ViewModel.BoutiqueIncomeList.Count, report.CollectionView.GetComponentsInChildren<BoutiqueIncomeElementView>().Length);
                SalesGraphBar[] bars = report.SalesGraphContainer.SalesGraphBars;
                Assert.Equal(report.ViewModel.GraphTags, bars.Select(b => b.LabelTag.text));
                int[] values = report.ViewModel.GraphValues;
                int tallest = bars.Max(b => b.ImageBar.height);
                Assert.True(tallest > 0);
                // (A widget's least height is 2.)
                Assert.Equal(values.Select(v => Math.Max(2, v * tallest / values.Max())), bars.Select(b => b.ImageBar.height));

                // Both reports shown together: the popup queue moves on once, after both are closed.
                QueuePopupService queue = GameController.Instance.QueuePopupService;
                Action<UIButton> tap = button => { EngineHost.RunFrames(30, 1f / 30f); Assert.True(NGUIHost.Click(button.gameObject)); EngineHost.RunFrames(30, 1f / 30f); };
                tap(report.CollectButton);
                queue.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
                queue.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
                menu.ViewModel.Show();
                tap(BootTests.Shown<ReturningSalesReportPanelView>().CollectButton);
                tap(BootTests.Shown<SalesReportPanelView>().CollectButton);
                Assert.Equal(1, queue.QueueCount);
            });
        }

        /// <summary>
        /// The order screen from the player, opened from slot 0: each tab lists its group's categories.
        /// </summary>
        [Fact]
        public void TheOrderScreensTabsListTheirGroupsCategories()
        {
            const string tab = "click UINavigationController/ContentView/MainMenuView/UINavigationController/ContentView/OrderView/AssetGroups/UIContainer/ToggleGrid/";
            string output = BootTests.Play(Path.Combine(Path.GetTempPath(), "order-tabs-" + Guid.NewGuid().ToString("N")), DressupTests.Welcome
                + "click UINavigationController/ContentView/MainMenuView/SlotPanel/CollectionView/Grid/SlotElementView 0/AnimatedSlot/Button\nframes 60\n"
                + tab + "ToggleAccessory\nframes 30\ntree\n" + tab + "ToggleSpecial\nframes 30\ntree\n" + tab + "ToggleFashion\nframes 30\ntree\nquit\n");
            // The category list's labels in each tree ("all", a picture, first in Fashion).
            var lists = output.Split("\nAppDelegate\n").Skip(1).Select(tree => tree.Substring(tree.IndexOf("\n              CategoryPanel\n")))
                .Select(list => System.Text.RegularExpressions.Regex.Matches(list.Substring(0, list.IndexOf("\n            AssetList\n")), "DisplayTextLabel \"(.*)\"").Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "Shoes", "Small Bag", ", Tops, Bottoms" }, lists.Select(labels => string.Join(", ", labels)));
        }

        /// <summary>
        /// The tag info, from level 4: the design popup's and, for a designed product, the
        /// order view's tags show only once their info button is tapped; the designed product shows its name.
        /// </summary>
        [Fact]
        public void FromLevel4TheOrderScreensTagsShowOnlyWhenTheirInfoButtonIsTapped()
        {
            string data = BootTests.SavedUser("order-tags", saved => saved.Execute("update user_data set user_level = ?", 4));
            const string order = "click UINavigationController/ContentView/MainMenuView/UINavigationController/ContentView/OrderView/";
            const string product = order + "ScrollView/WrapContent/000/ButtonSelect\nframes 60\n";
            string output = BootTests.Play(data, DressupTests.Welcome
                + "click UINavigationController/ContentView/MainMenuView/SlotPanel/CollectionView/Grid/SlotElementView 0/AnimatedSlot/Button\nframes 60\n"
                + order + "AssetGroups/CategoryPanel/CategoryCollectionView/Grid/ElementView 1/Button\nframes 60\n" + product + "tree\n"
                + order + "DesignPopupView/InfoButton\nframes 5\ntree\n" + order + "DesignPopupView/DesignButton\nframes 300\n"
                + product + "tree\n" + order + "InfoButton\nframes 5\ntree\nquit\n");
            // Each tree's popup and the order view's own info (its widgets before the top bar).
            string[] trees = output.Split("\nAppDelegate\n");
            string[] views = trees.Skip(1).Select(tree => tree.Substring(tree.IndexOf("\n            DesignPopupView\n")))
                .Select(view => view.Substring(0, view.IndexOf("\n            TopBarWidget\n"))).ToArray();
            Assert.DoesNotContain("InfoText", views[0]);
            Assert.Contains("\n              InfoContainer\n                InfoText \"#", views[1]);
            Assert.DoesNotContain("\n            InfoContainer\n", views[2]);
            Assert.Contains("\n            InfoButton [on]\n              tweenTarget\n            InfoContainer\n              InfoText \"#", views[3]);
            Assert.DoesNotContain("OrderView.OnUpdateInfoChanged", output);
            Assert.Matches("ProductTitleLabel \"[^\"]+\"", trees[3]);
        }

        /// <summary>
        /// A staff member works her tasks in the order they came: the first one at once, the next
        /// only when the first has ended (with its success or failure action); then, back from a
        /// register, she goes back to register duty. A queued assist whose shopper has left fails
        /// when its turn comes, and she takes the next task.
        /// </summary>
        [Fact]
        public void StaffWorksTasksInArrivalOrderReturnsToTheRegisterAndDropsAQueuedAssistWhoseShopperHasLeft()
        {
            UserDataService service = Start();
            GameController game = GameController.Instance;
            game.CharacterService.HideCharacters();
            game.SetCurrentBoutiqueId(1);
            List<UserFurniture> furniture = service.GetUserFurnitureListByBoutiqueId(1).ToList();
            UserFurniture rack = furniture.First(x => x.Furniture.FurnitureTypeId != (int)FurnitureType.TypeIds.register);
            UserFurniture register = furniture.First(x => x.Furniture.FurnitureTypeId == (int)FurnitureType.TypeIds.register);
            var body = new GameObject("staff");
            var ai = new AI { Body = body };
            var staff = new StaffAIModel();
            ai.AddCustomElement(staff);
            staff.RegisterStaffManager(new StaffTaskManager());
            var done = new List<string>();

            staff.AssignStaffTask(StaffTask.Create(HandleActionType.Stock, rack.UserFurnitureId).AddSuccessAction(() => done.Add("stock")));
            staff.AssignStaffTask(StaffTask.Create(HandleActionType.WorkRegister, register.UserFurnitureId).AddFailureAction(() => done.Add("register failed")));
            Assert.Equal(StaffAIModel.Behaviour.HANDLE, staff.GetBehaviour(body.transform));
            Assert.Same(rack, staff.FindFurnitureToHandle());
            Assert.Equal(HandleActionType.Stock, staff.HandleActionType);

            staff.HandleActionSuccess();
            Assert.Equal(new[] { "stock" }, done);
            Assert.Same(register, staff.FindFurnitureToHandle());
            Assert.Equal(HandleActionType.WorkRegister, staff.HandleActionType);

            staff.HandleActionFailed();
            Assert.Equal(new[] { "stock", "register failed" }, done);
            Assert.True(staff.AvailableForBoth);
            Assert.Equal(StaffAIModel.Behaviour.REGISTER, staff.GetBehaviour(body.transform));

            // An assist (as a shopper's bubble asks it) waits behind a stock; the shopper is gone when the stock ends.
            staff.AssignStaffTask(StaffTask.Create(HandleActionType.Stock, rack.UserFurnitureId));
            staff.AssignStaffTask(StaffTask.Create(HandleActionType.Assist, 0, 1).AddFailureAction(() => done.Add("assist failed")));
            staff.HandleActionSuccess();
            Assert.Equal(new[] { "stock", "register failed", "assist failed" }, done);
            staff.AssignStaffTask(StaffTask.Create(HandleActionType.Stock, rack.UserFurnitureId));
            Assert.Same(rack, staff.FindFurnitureToHandle());
        }

        // A 6 x 6 boutique grid with a row of furniture across it at x = 3 (the right side walled off).
        static void BoutiqueWithShelf()
        {
            var astar = new GameObject("pathfinder").AddComponent<AstarPath>();
            astar.astarData.Awake();
            var graph = astar.astarData.gridGraph;
            graph.nodeSize = 1f;
            graph.Width = 6;
            graph.Depth = 6;
            graph.center = new Vector3(3f, 0f, 3f);
            graph.UpdateSizeFromWidthDepth();
            astar.Scan();

            // A row of furniture across the boutique at x = 3 walls off the right side.
            var shelf = new GameObject("shelf");
            shelf.transform.position = new Vector3(3.5f, 0.5f, 3f);
            var box = shelf.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 1f, 6f);
            box.SetWalkability(false);
        }

        static Transform Spot(float x, float z)
        {
            var spot = new GameObject("spot").transform;
            spot.position = new Vector3(x, 0f, z);
            return spot;
        }

        [Fact]
        public void SpotFinderKeepsOnlySpotsReachableAroundOccupiedSquares()
        {
            BoutiqueWithShelf();
            var reachable = new Vector3(1.5f, 0f, 4.5f);
            var onFurniture = new Vector3(3.5f, 0f, 2.5f);
            var behindFurniture = new Vector3(5.5f, 0f, 2.5f);
            var outside = new Vector3(-1f, 0f, 2.5f);
            var finder = new SpotFinder<Vector3>(new Vector3(0.5f, 0f, 0.5f),
                new List<Vector3> { reachable, onFurniture, behindFurniture, outside }, p => p);
            bool completed = false;
            finder.OnComplete += sender => completed = true;
            finder.StartSearch();

            Assert.True(finder.IsDone);
            Assert.True(completed);
            Assert.Equal(new[] { reachable }, finder.ValidSpots);
        }
    
        [Fact]
        public void StaffTaskFailsOnlyWhenNoStaffMemberCanReachTheFurniture()
        {
            BoutiqueWithShelf();
            var executor = new PathfindingTaskExecutor<StaffTask, string>();
            var shelfSpots = new List<Transform> { Spot(2.5f, 1.5f), Spot(2.5f, 4.5f) };
            var onShelfSpots = new List<Transform> { Spot(3.5f, 1.5f) };
            var handled = new List<StaffTask>();
            PathfindingTaskExecutor<StaffTask, string>.OnCompleteDelegate markUnreachable = (task, results) =>
            {
                foreach (var result in results)
                    if (!result.Success) task.MarkUnreachable();
                handled.Add(task);
            };

            var stock = StaffTask.Create(HandleActionType.Stock, 7);
            stock.SetMaxUnreachableCount(2);
            var cleanUp = StaffTask.Create(HandleActionType.CleanUp, 8);
            cleanUp.SetMaxUnreachableCount(2);
            executor.EnqueueTask(stock, new[]
            {
                new PathfindingTask<string>("left", new Vector3(0.5f, 0f, 0.5f), shelfSpots),
                new PathfindingTask<string>("right", new Vector3(5.5f, 0f, 5.5f), shelfSpots),
            }, markUnreachable);
            executor.EnqueueTask(cleanUp, new[]
            {
                new PathfindingTask<string>("left", new Vector3(0.5f, 0f, 0.5f), onShelfSpots),
                new PathfindingTask<string>("right", new Vector3(5.5f, 0f, 5.5f), onShelfSpots),
            }, markUnreachable);

            Assert.Equal(new[] { stock, cleanUp }, handled);
            Assert.False(stock.Failed);
            Assert.True(cleanUp.Failed);
        }
    }
}
