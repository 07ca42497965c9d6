/*
 * Starts the game's menu inside the test process and drives its panels and services as a player
 * would. It checks both what the views show and what reaches user.db on disk. StartMenu builds
 * everything the menu needs: a fresh data folder, storage, preferences and transaction logs, the
 * app and user databases joined on one connection, the Mvx singletons, the scene's controllers,
 * and the root view; it then runs a few frames. Tests open panels through the Menu view model and
 * read them back with Shown, which runs frames first so that loading and closing have time to
 * finish. Some tests skip StartMenu and build their objects directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.IO;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Xunit;
using PopupState = SellaZo.Services.QueuePopupService.QueuePopupState;

namespace Game.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Records what the UI controller does to a popup. Enabled and OnCloseAction are set from
        /// outside, and Closed counts calls to OnUIClosed, so a test can check that a close
        /// happened exactly once.
        /// </summary>
        class Popup : IPopupViewModel
        {
            public IUIControllerViewModel LastViewModel { get; set; }
            public bool Enabled { get; set; }
            public Action OnCloseAction { get; set; }
            public int Closed;
            public void OnUIClosed() { Closed++; }
        }

        /// <summary>
        /// The game's start reduced to what the menu needs: the MVVM setup that makes the game's
        /// views from their prefabs, both databases joined, the game controller's services made on
        /// the user data, the scene's notification controller, and the servers' stand-in.
        /// </summary>
        static UserDataService StartMenu()
        {
            // The GUID in the folder name makes the folder new for each call, so every start gets
            // empty databases and logs. Both environment variables are set before StoragePath is
            // instantiated.
            string data = Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            EngineHost.Reset();
            // Reading TestServer.Instance creates the shared server before any service sends a
            // request; the discard only forces the getter to run.
            _ = TestServer.Instance;
            new GameObject("UIThreadDispatcher").AddComponent<UIThreadDispatcherRunner>();
            new MenuSetup().Initialize();
            // UIThreadDispatcher and the skin's details are static and live for the whole process,
            // so these guards let StartMenu run once per test without adding them twice.
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            var app = EvdaFen.ApplicationDetails.CurrentDetails;
            // The ?? keeps platform and email info that an earlier start in the same process has
            // already set.
            app.AndroidInfo = app.AndroidInfo ?? new EvdaFen.AndroidPlatformInfo { DisplayName = "Boutique", ApplicationName = "org.example.boutique", AppId = "org.example.boutique", FolderName = "Boutique" };
            app.EmailInfo = app.EmailInfo ?? new EvdaFen.CustomerService.EmailInfo();
            Preferences.Instantiate(StoragePath.Instance, app);
            // Every transaction log is a file under the secure document path. Only the coin and
            // gem logs are initialised here.
            string logPath = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logPath + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logPath + "GemTransactionLog.dk");
            AppDelegate.DebugLog = new AppDelegate.TransactionLog("DebugLog", logPath + "DebugLog.dk");
            AppDelegate.TimeLog = new AppDelegate.TransactionLog("TimeLog", logPath + "TimeLog.dk");
            AppDelegate.PurchaseLog = new AppDelegate.TransactionLog("PurchaseLog", logPath + "PurchaseLog.dk");
            AppDelegate.OldPurchaseLog = new AppDelegate.TransactionLog("OldPurchaseLog", logPath + "OldPurchaseLog.dk");
            AppDelegate.VipPointLog = new AppDelegate.TransactionLog("VipPointLog", logPath + "VipPointLog.dk");
            AppDelegate.CoinLog.Init();
            AppDelegate.GemLog.Init();

            // CreateAppDb runs with the current directory switched to the data folder. The finally
            // block restores the directory even if creation throws, so later code still resolves
            // relative paths from the original directory.
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            // These go into Mvx's container so that later Mvx.Resolve calls, such as the messenger
            // in the furniture test, find the same instances.
            Mvx.RegisterSingleton(new StatisticsService(new List<EvdaFen.Diagnostics.IStatisticsCollectable>(), new List<EvdaFen.Diagnostics.IEventLoggable>()));
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>(new Cirrious.MvvmCross.Plugins.Messenger.MvxMessengerHub());
            Mvx.RegisterSingleton(new StateService());
            Mvx.RegisterSingleton(new FacebookService());
            // DispatchProxy.Create makes a runtime implementation of the interface, and every call
            // on it is routed to QuestTests.GameServices.
            Mvx.RegisterSingleton(System.Reflection.DispatchProxy.Create<EvdaFen.Services.GooglePlayGameServices.IGooglePlayGameServices, QuestTests.GameServices>());
            var user = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton(user);
            // user.db is opened with app.db attached, so one connection sees both databases. The
            // Connected handler hands that connection to the data access extension methods and to
            // the user service. It is subscribed before Connect so that the first connection
            // reaches both of them.
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; user.Connection = c; };
            db.Connect();
            // Upgrade runs against the skin's application version, after the connection above is
            // in place.
            db.Upgrade(app.GetApplicationVersion());

            new GameObject("GAv4").AddComponent<OmgGoogleAnalyticsService>();
            // The tag is set in the initializer, before the component is added.
            new GameObject("NotificationController") { tag = "NotificationController" }.AddComponent<NotificationController>();
            new GameObject("GameController").AddComponent<GameController>();
            // The tile controller and the bundle update service are assigned before Init(user),
            // which starts the controller on the user data.
            GameController.Instance.TileController = new GameObject("TileController").AddComponent<TileController>();
            GameController.Instance.OmgBundleUpdateService = new OmgBundleUpdateService();
            GameController.Instance.Init(user);
            // The root view model is shown through the view dispatcher; the three frames that
            // follow let its view load under the panels the tests open.
            Mvx.Resolve<Cirrious.MvvmCross.Views.IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(MenuRootViewModel), null, null, null));
            EngineHost.RunFrames(3);
            return user;
        }

        /// <summary>The engine's setup with the game's presenter; the game's views are in the game's assembly, the root screen under the menu's panels is the test's own.</summary>
        public class MenuSetup : EvdaFen.MvvmCross.Unity.Platform.BaseSetup
        {
            /// <summary>
            /// Passes null to the base setup.
            /// </summary>
            public MenuSetup() : base(null) { }
            protected override IMvxApplication CreateApp() { return new MenuApp(); }
            protected override Cirrious.MvvmCross.Unity.Views.Presenters.IMvxUnityViewPresenter CreatePresenter() { return new BaseViewPresenter(ApplicationDelegate); }
            /// <summary>
            /// Views are looked up in the game's assembly and in this test assembly. Without the
            /// second entry, MenuRootView below would not be found.
            /// </summary>
            protected override System.Reflection.Assembly[] GetViewAssemblies() { return new[] { typeof(SettingsView).Assembly, typeof(MenuTests).Assembly }; }
        }

        public class MenuApp : MvxApplication { }

        public class MenuRootViewModel : EvdaFen.MvvmCross.ViewModels.BaseViewModel { }

        [Cirrious.MvvmCross.Unity.Views.MvxUnityView("Views/UI/MenuRootView")]
        public class MenuRootView : BaseViewController<MenuRootViewModel> { }

        /// <summary>A screen that shows panels as the main menu does, each with its close callback.</summary>
        class Menu : BaseViewModel
        {
            /// <summary>
            /// Passes the close callback through to ShowViewModel. The settings tests pass null
            /// when they need no callback.
            /// </summary>
            public void Show<T>(object parameters, Action<object> closed) where T : IMvxViewModel { ShowViewModel<T>(parameters, null, closed); }
        }

        /// <summary>
        /// Runs 30 frames so the view can load or finish closing, then returns the first active
        /// object of type T. It returns null when there is none, which is how tests check that a
        /// panel has closed.
        /// </summary>
        static T Shown<T>() where T : Component
        {
            EngineHost.RunFrames(30);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// Opens a separate SQLite connection to the user.db file, so the result is what was
        /// actually written to disk, not the service's state in memory. First throws if the table
        /// has no row.
        /// </summary>
        static UserData Saved()
        {
            using (var saved = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("user.db"), false))
                return saved.Table<UserData>().First();
        }

        [Fact]
        public void XpRaisesTheLevelThePanelShowsTheRewardsAddedAndCollectedCurrencyAndQueuedPopupsFollow()
        {
            UserDataService user = StartMenu();
            var menu = new Menu();
            var closed = new List<string>();

            // Enough XP for level 1 raises the level; level 2's rewards are added and saved. The
            // main menu's order view model is inited before its screen first loads, and the order
            // screen shows level 2's category (Small Bag) unlocked.
            var order = new OrderViewModel(user);
            order.Init();
            // Earning exactly level 1's requirement raises the level and leaves the XP at 0, as
            // the next assertion expects.
            user.EarnXp(user.GetLevelConfig(1).RequireXp);
            UserData saved = Saved();
            Assert.Equal((2, 0, 500, 5), (saved.UserLevel, saved.UserXp, saved.UserCoin, saved.UserGem));
            order.InitCategoryType(CategoryUITabGroupEnum.SPECIAL);
            Assert.False(order.AssetPanel.CategoryList.Single(c => c.Index == 6).IsLocked);
            // The callback adds a name to closed, so the final assertion can check which panels
            // closed and in what order.
            menu.Show<LevelUpPanelViewModel>(null, _ => closed.Add("level up"));
            var levelUp = Shown<LevelUpPanelView>();
            Assert.Equal("You Reached Level 2!", levelUp.TitleLabel.text);
            Assert.Equal(("500", "5"), (levelUp.CoinLabel.text, levelUp.GemLabel.text));
            Assert.Equal("Level 2: more customers!", levelUp.LevelUpMessageLabel.text);
            Assert.Equal(4, levelUp.ViewModel.UnlockList.Count); // the products that unlock at level 2
            Assert.True(NGUIHost.Click(levelUp.CollectButton.gameObject));
            // Clicking collect closes the panel; after 30 more frames no LevelUpPanelView is left.
            Assert.Null(Shown<LevelUpPanelView>());

            // A ticket collected shows its panel, which slides away and closes by itself.
            user.EarnTicket(1, TransactionPlace.CLEAN_UP);
            menu.Show<CollectCurrencyViewModel>(new CollectCurrencyViewModel.Params { CurrencyType = CurrencyType.CURRENCY_TICKET.ToString(), Amount = 1 }, _ => closed.Add("ticket"));
            var collect = Shown<CollectCurrencyView>();
            Assert.Equal(("1 ticket", "ticket"), (collect.InfoLabel.text, collect.IconSprite.spriteName));
            Assert.Equal(1, Saved().UserTicket);
            // 180 frames give the ticket panel time to slide away and close without any click.
            EngineHost.RunFrames(6 * 30);
            Assert.Null(Shown<CollectCurrencyView>());

            // Queued simple popups: the next shows when the one before closes.
            SimplePopupViewModel.Params = new SimplePopupViewModel.Parameter { Title = "Joined Club!", Done = "Okay" };
            // The second popup is shown from inside the first popup's close callback. That is what
            // queues it: it cannot appear until the first one has closed.
            menu.Show<SimplePopupViewModel>(null, _ =>
            {
                closed.Add("joined");
                SimplePopupViewModel.Params = new SimplePopupViewModel.Parameter { Title = "Leader Change!", Done = "Okay" };
                menu.Show<SimplePopupViewModel>(null, __ => closed.Add("leader"));
            });
            Assert.Equal("Joined Club!", Shown<SimplePopupView>().Title.text);
            // The first popup is closed with its OK button and the second with its close button,
            // so both ways of closing run the callback.
            Assert.True(NGUIHost.Click(UnityEngine.Object.FindObjectOfType<SimplePopupView>().BtnOK.gameObject));
            Assert.Equal("Leader Change!", Shown<SimplePopupView>().Title.text);
            Assert.True(NGUIHost.Click(UnityEngine.Object.FindObjectOfType<SimplePopupView>().BtnClose.gameObject));
            Assert.Null(Shown<SimplePopupView>());
            // Each callback ran exactly once, in the order the panels closed.
            Assert.Equal(new[] { "level up", "ticket", "joined", "leader" }, closed);
        }

        [Fact]
        public void SettingsSwitchesPersistAndTheSupportMailSendsItsFilesToTheServer()
        {
            UserDataService user = StartMenu();
            new Menu().Show<SettingsViewModel>(null, null);
            var settings = Shown<SettingsView>();
            // Music starts switched on in a new data folder.
            Assert.True(settings.MusicToggle.value);

            // Switches: sound and music in the sound settings, first stock and all stock
            // notifications exclude each other; all read back as the next run reads them, under the
            // game's user config keys.
            Assert.True(NGUIHost.Click(settings.MusicToggle.gameObject));
            Assert.True(NGUIHost.Click(settings.SoundToggle.gameObject));
            Assert.True(NGUIHost.Click(settings.FirstStockNoticationToggle.gameObject));
            Assert.False(settings.FirstStockNoticationToggle.Toggle.value);
            Assert.True(NGUIHost.Click(settings.FirstStockNoticationToggle.gameObject));
            Assert.False(settings.AllStockNoticationToggle.Toggle.value);
            // A new SoundService reads the switches back from PlayerPrefs, as the next run would.
            var nextRun = new SoundService();
            Assert.False(nextRun.MusicOn || nextRun.SFXOn);
            // The fallback of 1 in GetInt means a result of 0 can only come from a value that was
            // actually written.
            Assert.Equal((0, 0), (PlayerPrefs.GetInt(UserConfigKey.MusicOn, 1), PlayerPrefs.GetInt(UserConfigKey.SfxOn, 1)));
            Assert.True(PlayerPrefs.GetInt(UserConfigKey.IsScheduleFirstStockNotication) == 1 && PlayerPrefs.GetInt(UserConfigKey.IsScheduleAllStockNotication) == 0);
            // Both switches are turned back on so that the stored values do not carry over into
            // other tests.
            nextRun.MusicOn = nextRun.SFXOn = true;

            // Support mail: its files, a copy of user.db among them, reach the server zipped
            // under the reference code that the mail carries.
            var uploads = TestServer.Instance.Uploads;
            // The upload keys are copied before the click. The loop then waits up to 800 × 25 ms =
            // 20 s for a new key, and Single requires exactly one new upload.
            var before = uploads.Keys.ToList();
            Assert.True(NGUIHost.Click(settings.EmailUsButton.gameObject));
            for (int i = 0; i < 800 && uploads.Count == before.Count; i++)
                System.Threading.Thread.Sleep(25);
            string zip = uploads.Keys.Except(before).Single();
            // The upload's name is 32 uppercase hex characters followed by .zip.
            Assert.Matches("^[0-9A-F]{32}\\.zip$", zip);
            using (var archive = Ionic.Zip.ZipFile.Read(new MemoryStream(uploads[zip])))
                Assert.Contains(archive.EntryFileNames, n => n.EndsWith("ref_data"));
        }

        // Settings: a social login whose profile lookup then fails (the server errs) ends the
        // settings' loading.
        [Fact]
        public void SettingsStopLoadingWhenTheProfileLookupAfterALoginFails()
        {
            StartMenu();
            new Menu().Show<SettingsViewModel>(null, null);
            SettingsViewModel settings = Shown<SettingsView>().ViewModel;
            GameController.Instance.IsSocialFeatureEnabled = true;
            // The server's handler for the profile action is saved and replaced, so every profile
            // lookup throws. The finally block puts the original handler back for later tests.
            var profiles = GameServerStandIn.DomainModels.Actions["Social_Social.actionGetUserProfile_1"];
            var found = profiles.Answer;
            profiles.Answer = (server, args) => throw new InvalidOperationException("profiles unavailable");
            try
            {
                // What the login button sets before the login's profile lookup.
                settings.LoadStatus = LoadingStatus.LOADING;
                settings.PrepareFacebookLogin("1234");
                // WaitFor fails the test unless the status leaves LOADING within its default 20
                // seconds.
                FrameLoop.WaitFor(() => settings.LoadStatus != LoadingStatus.LOADING);
            }
            finally
            {
                profiles.Answer = found;
            }
        }

        /// <summary>
        /// From the main menu (the player's scene; one start a test class): the level-up panel lists the
        /// products the new level unlocks by name and brand; the settings' style groups list each group by
        /// name, its link button opening the group's link; VIP points reaching VIP1 open its level-up
        /// panel, which lists the level's bonuses, a cell each.
        /// </summary>
        [Fact]
        public void TheLevelUpPanelsListTheUnlockedProductsAndTheVipBonusesAndEachStyleGroupOpensItsLink()
        {
            // BootTests.InProcess runs the game's full boot in its own temp folder and passes in
            // the main menu that results.
            BootTests.InProcess(Path.Combine(Path.GetTempPath(), "menu-lists-" + Guid.NewGuid().ToString("N")), menu =>
            {
                UserDataService user = menu.ViewModel.UserDataService;
                user.EarnXp(user.GetLevelConfig(1).RequireXp);
                // DoPopup brings up the level-up panel that was queued by earning XP.
                menu.ViewModel.DoPopup();
                LevelUpPanelView levelUp = Shown<LevelUpPanelView>();
                Assert.Equal(new[] { "Black Trousers, City Style", "Brown Boots, Sunny Days", "Denim Skirt, Basic Line", "Khaki Shorts, Basic Line" },
                    levelUp.CollectionView.GetComponentsInChildren<UnlockElementView>().Select(c => c.ProductNameLabel.text + ", " + c.BrandNameLabel.text));

                menu.ViewModel.ShowSettingsCommand.Execute(null);
                SettingsView settings = Shown<SettingsView>();
                // The style group list stays hidden until its button is clicked.
                Assert.False(settings.StyleGroupCollectionView.gameObject.activeInHierarchy);
                Assert.True(NGUIHost.Click(settings.StyleGroupsButton.gameObject));
                StyleGroupElementView[] groups = settings.StyleGroupCollectionView.GetComponentsInChildren<StyleGroupElementView>();
                Assert.Equal(new[] { "Street Style", "Office Chic" }, groups.Select(g => g.GroupNameLabel.text));
                var opened = new List<string>();
                // Each link click is seen as a log message, so messages are collected while the
                // links are clicked. The handler is removed afterwards so that it does not collect
                // from later code.
                Application.LogCallback logged = (message, trace, type) => opened.Add(message);
                Application.logMessageReceived += logged;
                foreach (StyleGroupElementView group in groups)
                    Assert.True(NGUIHost.Click(group.LinkButton.gameObject));
                Application.logMessageReceived -= logged;
                Assert.Equal(new[] { "Application.OpenURL https://example.com/groups/street", "Application.OpenURL https://example.com/groups/office" }, opened);

                menu.ViewModel.UserDataService.EarnVIP_Pt(100);
                GameController.Instance.StatusBarViewModel.ShowViewModel(3);
                VIPLevelUpPanelView panel = BootTests.Shown<VIPLevelUpPanelView>();
                Assert.Equal("You Reached VIP1!", panel.TitleLabel.text);
                var cells = panel.CollectionView.GetComponentsInChildren<VipLevelUpElementView>();
                // There is one cell per bonus, in the view model's order.
                Assert.Equal(panel.ViewModel.VIPBonusList.Select(b => b.Name), cells.Select(c => c.BenefitNameLabel.text));
                Assert.Contains(cells, c => c.BenefitNameLabel.text == "Faster orders" && c.BenefitValueLabel.text == "5%");
            });
        }

        // Rules beside the jobs.

        [Fact]
        public void LevelsRiseByTheLevelConfigsThresholdsWithEachLevelsRewardsAndStopAtTheLast()
        {
            UserDataService user = StartMenu();
            // From level 1: 100 XP to level 2 and 300 more to level 3 leave 50; the rewards are
            // level 2's and level 3's.
            user.EarnXp(450);
            Assert.Equal((3, 50), (user.UserData.UserLevel, user.UserData.UserXp));
            Assert.Equal((500 + 800, 5 + 5), (user.UserData.UserCoin, user.UserData.UserGem));
            // At the last configured level the XP stays at its requirement.
            user.EarnXp(100000);
            Assert.Equal((12, 25000), (user.UserData.UserLevel, user.UserData.UserXp));
            Assert.Equal((12, 25000), (Saved().UserLevel, Saved().UserXp));
        }

        [Fact]
        public void TheFurnitureListSwitchesBetweenNormalBuildStockAndMoveModesOnTheMenusMessages()
        {
            UserDataService user = StartMenu();
            var list = new FurnitureListViewModel(user);
            list.Init();
            var messenger = Mvx.Resolve<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>();
            var service = GameController.Instance.FurnitureService;
            // A new list starts in Normal mode, with the normal actions allowed.
            Assert.True(list.Mode == FurnitureCollectionViewMode.Normal && list.CanDoNormalAction);

            // Build and move block the normal actions (collecting, cleaning up); stock keeps them.
            messenger.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToBuildMode(this, null));
            Assert.True(list.Mode == FurnitureCollectionViewMode.Build && !list.CanDoNormalAction);
            // The furniture service's mode follows the list's mode.
            Assert.Equal(FurnitureCollectionViewMode.Build, service.FurnitureCollectionViewMode);
            var slot = new UserSlot();
            messenger.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToStockMode(this, slot, new OmgFurniture[0]));
            Assert.True(list.Mode == FurnitureCollectionViewMode.Stock && list.CanDoNormalAction);
            // The stock message's slot reaches the list as the same instance.
            Assert.Same(slot, list.UserSlot);
            messenger.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToMoveMode(this, null));
            Assert.True(list.Mode == FurnitureCollectionViewMode.Move && !list.CanDoNormalAction);
            messenger.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Assert.True(list.Mode == FurnitureCollectionViewMode.Normal && list.CanDoNormalAction);
            Assert.Equal(FurnitureCollectionViewMode.Normal, service.FurnitureCollectionViewMode);
        }

        [Fact]
        public void PopupStatesLeaveTheQueueInTheOrderTheyCameAndNoneWhenEmpty()
        {
            // A QueuePopupService on its own, without StartMenu: states leave first in, first out.
            var queue = new QueuePopupService();
            queue.EnqueuePopupState(PopupState.SalesReport);
            queue.EnqueuePopupState(PopupState.Levelup);
            queue.EnqueuePopupState(PopupState.SalesReport);

            // IsPopupStateAtTop looks only at the front of the queue, while
            // HaveLevelUpPopupInQueue finds a level-up anywhere in it.
            Assert.True(queue.IsPopupStateAtTop(PopupState.SalesReport));
            Assert.True(queue.HaveLevelUpPopupInQueue());
            Assert.Equal(PopupState.SalesReport, queue.DequeuePopupState());
            Assert.Equal(PopupState.Levelup, queue.DequeuePopupState());
            Assert.False(queue.HaveLevelUpPopupInQueue());
            Assert.Equal(PopupState.SalesReport, queue.DequeuePopupState());
            Assert.Equal(0, queue.QueueCount);
            // Dequeuing from an empty queue returns None rather than throwing. Even so, None is
            // not reported as being at the top of an empty queue.
            Assert.Equal(PopupState.None, queue.DequeuePopupState());
            Assert.False(queue.IsPopupStateAtTop(PopupState.None));
        }

        [Fact]
        public void APopupShownOverAnotherWaitsForItToCloseThenTheNextFollows()
        {
            // The controller's shared instance is used without StartMenu.
            var ui = OMGUIController.Instance;
            var first = new Popup();
            var second = new Popup();
            var third = new Popup();
            bool firstCloseActionRan = false;

            ui.ShowViewModel(first);
            // The close action is added after the popup is shown and still runs when it closes, so
            // the controller reads the action at close time.
            first.OnCloseAction += () => firstCloseActionRan = true;
            ui.ShowViewModel(second);
            ui.ShowViewModel(third);
            // Only the first popup shown is enabled; the others wait.
            Assert.True(first.Enabled);
            Assert.False(second.Enabled);
            Assert.False(third.Enabled);

            ui.CloseViewModel(first);
            Assert.False(first.Enabled);
            Assert.True(firstCloseActionRan);
            Assert.Equal(1, first.Closed);
            // Closing the first popup enables the next one in the order they were shown, and the
            // third stays disabled.
            Assert.True(second.Enabled);
            Assert.False(third.Enabled);

            ui.CloseViewModel(second);
            Assert.True(third.Enabled);
            ui.CloseViewModel(third);
            Assert.False(third.Enabled);
            Assert.Null(third.OnCloseAction);
        }

        [Fact]
        public void SoundAndMusicSwitchesLastIntoTheNextRun()
        {
            // Each new SoundService reads the switches that an earlier instance wrote.
            var settings = new SoundService();
            settings.MusicOn = false;
            settings.SFXOn = true;
            var nextRun = new SoundService();
            Assert.False(nextRun.MusicOn);
            Assert.True(nextRun.SFXOn);
            nextRun.MusicOn = true;
            nextRun.SFXOn = false;
            Assert.True(new SoundService().MusicOn);
            Assert.False(new SoundService().SFXOn);
            nextRun.SFXOn = true;
        }

        [Fact]
        public void StatusBarConversionsFormatAndCompareByValue()
        {
            // Invariant culture fixes the group separator, so N0 formats 12500 as "12,500".
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal("Lv7", Converters.StringFormat.Convert(7, typeof(string), "Lv{0}", culture));
            // A long 0 and an int 0 count as equal, so NotEqualTo compares by value, not by type.
            Assert.Equal(false, Converters.NotEqualTo.Convert(0L, typeof(bool), 0, culture));
            Assert.Equal(true, Converters.NotEqualTo.Convert("hi", typeof(bool), string.Empty, culture));
            // At the boundary of 5 against 5, GreaterThanOrEqualTo is true and GreaterThan is
            // false.
            Assert.Equal(true, Converters.GreaterThanOrEqualTo.Convert(5, typeof(bool), 5, culture));
            Assert.Equal(false, Converters.GreaterThan.Convert(5, typeof(bool), 5, culture));
            Assert.Equal("12,500", new Converters.DecimalFormat().Convert(12500, typeof(string), "N0", culture));
        }
    }
}
