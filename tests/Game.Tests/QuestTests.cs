// Tests of the quest chain through QuestService, on an app.db built from the shipped CSVs and a
// user.db made by DatabaseManager, as the game joins them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using EvdaFen.IO;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class QuestTests
    {

        /// <summary>The game's start, reduced to what the quests need: both databases joined,
        /// the user data on the connection, the game controller's services made on it.</summary>
        internal static QuestService Start()
        {
            // What an earlier test left queued runs on its own databases first.
            if (UIThreadDispatcher.Instantiated)
                RunQueued();
            string data = Path.Combine(Path.GetTempPath(), "quest-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
            string logPath = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logPath + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logPath + "GemTransactionLog.dk");

            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            Mvx.RegisterSingleton(new StatisticsService(new List<EvdaFen.Diagnostics.IStatisticsCollectable>(), new List<EvdaFen.Diagnostics.IEventLoggable>()));
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>(new Cirrious.MvvmCross.Plugins.Messenger.MvxMessengerHub());
            Mvx.RegisterSingleton(new StateService());
            GameServices.Unlocked.Clear();
            Mvx.RegisterSingleton(System.Reflection.DispatchProxy.Create<EvdaFen.Services.GooglePlayGameServices.IGooglePlayGameServices, GameServices>());
            var user = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton(user);
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; user.Connection = c; };
            db.Connect();
            db.Upgrade(EvdaFen.ApplicationDetails.CurrentDetails.GetApplicationVersion());

            if (OmgGoogleAnalyticsService.Instance == null)
                new GameObject("GAv4").AddComponent<OmgGoogleAnalyticsService>();
            new GameObject("GameController").AddComponent<GameController>();
            GameController.Instance.TileController = new GameObject("TileController").AddComponent<TileController>();
            // The boot scene's objects the dialogs use: the dialog cameras, the art service and the
            // pools the dialog characters and their art are spawned into.
            GameController.Instance.DialogCamera = new GameObject("DialogCamera").AddComponent<Camera>();
            GameController.Instance.AssetSolvavoService = new GameObject("AssetSolvavoService").AddComponent<AssetSolvavoService>();
            var orthographic = new GameObject("OrthographicCameraSetup").AddComponent<OrthographicCameraSetup>();
            orthographic.Camera = new GameObject("Camera").AddComponent<Camera>();
            orthographic.CharacterRoot = new GameObject("CharacterRoot").transform;
            GameController.Instance.OrthographicCameraSetup = orthographic;
            new GameObject("SpawnPool (Asset)").AddComponent<PathologicalGames.SpawnPool>();
            var characters = new GameObject("SpawnPool (Character)").AddComponent<PathologicalGames.SpawnPool>();
            var dialogFigure = new GameObject("CharacterComponentDialog");
            dialogFigure.SetActive(false);
            dialogFigure.AddComponent<EvdaFen.Solvavo.CharacterComponent>();
            characters.CreatePrefabPool(new PathologicalGames.PrefabPool(dialogFigure.transform));
            GameController.Instance.OmgBundleUpdateService = new OmgBundleUpdateService();
            user.Init();
            // Init makes the services, the quests preloaded with analytics listening.
            GameController.Instance.Init(user);
            return GameController.Instance.QuestService;
        }

        /// <summary>A signed-in player's game services, recording the achievements unlocked.</summary>
        public class GameServices : System.Reflection.DispatchProxy
        {
            public static List<string> Unlocked = new List<string>();

            protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
            {
                if (method.Name == "UnlockAchievement")
                    Unlocked.Add((string)args[0]);
                return method.Name == "IsSignedIn" ? (object)true : null;
            }
        }

        static void RunQueued()
        {
            UIThreadDispatcher.Instance.UseDispatchThreshold = false;
            UIThreadDispatcher.Instance.Run();
        }

        /// <summary>The quest panel's surroundings: these screens as the view dispatcher, the crash
        /// reporter, which the dialogs leave their steps with, and the main menu's status bar, which
        /// the panel hides (the main menu itself is not made here).</summary>
        static Screens PanelScreens(out EvdaFen.Diagnostics.EvdaFenCrashReporter reporter)
        {
            var screens = new Screens();
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Views.IMvxViewDispatcher>(screens);
            reporter = new GameObject("CrashReporter").AddComponent<EvdaFen.Diagnostics.EvdaFenCrashReporter>();
            GameController.Instance.StatusBarViewModel = (StatusBarViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(StatusBarViewModel));
            return screens;
        }

        /// <summary>The screens the view models ask the view dispatcher for, in order, and the view
        /// models closed.</summary>
        public class Screens : Cirrious.MvvmCross.Views.IMvxViewDispatcher
        {
            public List<Cirrious.MvvmCross.ViewModels.MvxViewModelRequest> Shown = new List<Cirrious.MvvmCross.ViewModels.MvxViewModelRequest>();
            public bool ShowViewModel(Cirrious.MvvmCross.ViewModels.MvxViewModelRequest request) { Shown.Add(request); return true; }
            public bool ChangePresentation(Cirrious.MvvmCross.ViewModels.MvxPresentationHint hint)
            {
                var close = hint as Cirrious.MvvmCross.ViewModels.MvxClosePresentationHint;
                if (close != null)
                    Closed.Add(close.ViewModelToClose);
                return true;
            }
            public bool RequestMainThreadAction(Action action) { action(); return true; }

            /// <summary>Plays the last dialog asked for as its view would: its view model made from the
            /// request, tapped on to its end, then disposed as the presenter does on its close.
            /// Answers the speakers and lines shown.</summary>
            public string[] PlayDialog()
            {
                var request = Shown.Last();
                Assert.Equal(typeof(SingleAvatarDialogViewModel), request.ViewModelType);
                var dialog = (SingleAvatarDialogViewModel)new Cirrious.MvvmCross.ViewModels.MvxViewModelLoader().LoadViewModel(request, null);
                var lines = new List<string>();
                for (int slide = 0; Closed.Count == 0 && slide < 20; slide++)
                {
                    lines.Add(dialog.CharacterName + ": " + dialog.DialogContent);
                    // A prompt's answers come up after a moment; the first is taken and shown.
                    if (dialog.SelectedType == Slide.SlideType.PROMPT)
                    {
                        EngineHost.RunFrames(15);
                        dialog.LineList.First().ClickCommand.Execute(null);
                        EngineHost.RunFrames(20);
                        lines.Add(dialog.CharacterName + ": " + dialog.DialogContent);
                    }
                    dialog.NextMessageCommand.Execute(null);
                }
                Assert.Same(dialog, Closed.Single());
                Closed.Clear();
                dialog.Dispose();
                return lines.ToArray();
            }

            public List<Cirrious.MvvmCross.ViewModels.IMvxViewModel> Closed = new List<Cirrious.MvvmCross.ViewModels.IMvxViewModel>();
        }

        [Fact]
        public void QuestPanelListsTheQuestPlaysItsDialogsAndTheRewardPopupPaysOnce()
        {
            QuestService quests = Start();
            RunQueued();
            UserDataService user = quests.UserDataService;
            Screens screens = PanelScreens(out var reporter);
            Mvx.RegisterSingleton(new OmgCrossPromoService(new EvdaFen.Diagnostics.StatisticsCollector(EvdaFen.ApplicationDetails.CurrentDetails)));

            var panel = new QuestPanelViewModel(user);
            panel.Init();
            Assert.Equal(new[] { "Grand Opening 0 of 2" }, panel.QuestList.Select(q => q.QuestTitle + " " + q.FinishedTask));

            // A new quest opens with its story; the task page lists the talk and the (locked) stocking.
            panel.QuestList[0].SelectQuestCommand.Execute(null);
            Assert.Equal(QuestPanelViewModel.QuestPanelState.Task, panel.State);
            Assert.Equal(new[]
            {
                "Mia Stone: [ffffff]Welcome to Main Street! Let's open your boutique.[-]",
                ": Are you ready?",
                ": [ffffff]Yes, let's go![-]",
                "Mia Stone: [ffffff]Great, let's start![-]",
            }, screens.PlayDialog());
            Assert.Equal(new[] { "Talk to Mia  False", "Stock 2 Basic Line products 0/2 True" },
                panel.TaskList.Select(t => t.TaskDetail + " " + t.TaskFulFill + " " + t.IsLocked));

            // The talk plays its dialog; closing it finishes the talk and unlocks the stocking.
            panel.TaskList[0].SelectTaskCommand.Execute(null);
            Assert.Equal(new[] { "Mia Stone: [ffffff]Put some Basic Line clothes on the rack.[-]" }, screens.PlayDialog());
            Assert.False(panel.TaskList[0].ShowGoBtn);
            Assert.False(panel.TaskList[1].IsLocked);
            Assert.Equal("1 of 2", panel.QuestList[0].FinishedTask);

            // Stocking two Basic Line products completes the quest; the reward popup pays once,
            // after the closing dialog.
            Product basic = user.Connection.Table<Product>().Where(p => p.BrandId == 1).First();
            quests.StockProduct(basic, 1);
            quests.StockProduct(basic, 1);
            Assert.True(quests.HaveFinishedQuest);
            int coins = user.UserData.UserCoin;
            var popup = new QuestRewardViewModel(user);
            popup.Init();
            popup.ShowClosingDialog();
            Assert.False(popup.ShowRewardPanel);
            Assert.Equal(new[] { "Mia Stone: [ffffff]Well done! Here is your reward.[-]" }, screens.PlayDialog());
            Assert.True(popup.ShowRewardPanel);
            new QuestRewardViewModel(user).Init();
            Assert.Equal(coins + 500, user.UserData.UserCoin);

            // Reopened, the panel lists the next quest and the completed page the finished one.
            RunQueued();
            panel.Init();
            Assert.Equal(new[] { "Growing Up 0 of 1" }, panel.QuestList.Select(q => q.QuestTitle + " " + q.FinishedTask));
            panel.ShowCompletedCommand.Execute(null);
            Assert.Equal(new[] { "Grand Opening" }, panel.QuestCompletedList.Select(q => q.QuestTitle));
            UnityEngine.Object.Destroy(reporter.gameObject);
        }

        [Fact]
        public void ADialogWhoseSlideOrdersSkipANumberStillShowsItsLastSlide()
        {
            QuestService quests = Start();
            RunQueued();
            UserDataService user = quests.UserDataService;
            Screens screens = PanelScreens(out var reporter);
            // The talk's dialog (slideshow 3) gets a slide of order 3 after its order 1, with no order 2.
            Slide line = user.Connection.Table<Slide>().Where(s => s.SlideshowId == 3).First();
            line.SlideId = 9;
            line.Order = 3;
            line.Content = "Then come back to me.";
            user.Connection.Insert(line);

            var panel = new QuestPanelViewModel(user);
            panel.Init();
            panel.QuestList[0].SelectQuestCommand.Execute(null);
            screens.PlayDialog();
            panel.TaskList[0].SelectTaskCommand.Execute(null);
            Assert.Equal(new[]
            {
                "Mia Stone: [ffffff]Put some Basic Line clothes on the rack.[-]",
                "Mia Stone: [ffffff]Then come back to me.[-]",
            }, screens.PlayDialog());
            UnityEngine.Object.Destroy(reporter.gameObject);
        }

        /// <summary>What the dress-up screen does: the figure of the character in the dress-up
        /// camera wears each item picked, then its quest check hands the figure to the quests.</summary>
        static DialogCharacter Dress(int characterId, params int[] itemIds)
        {
            UserDataService user = GameController.Instance.UserDataService;
            DialogCharacter figure = GameController.Instance.CharacterService.CreateDialogCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
            foreach (int itemId in itemIds)
                figure.EquipmentController.EquipItemChecked(user.GetItem(itemId), null, false);
            GameController.Instance.QuestService.UpdateDressUp(figure, figure.EquipmentController.GetEquippedItems());
            return figure;
        }

        /// <summary>What the furniture view model's place command does: a placeholder made owned, then the quest recount.</summary>
        static OmgFurniture Place(int furnitureId)
        {
            FurnitureService shop = GameController.Instance.FurnitureService;
            OmgFurniture f = shop.AddPlaceHolderFurniture(furnitureId, 0, 0, 0);
            Assert.True(shop.HaveAvailableCapacity(f.FurnitureTypeId));
            shop.PlaceFurniture(f);
            GameController.Instance.QuestService.UpdatePlaceFurniture(f);
            return f;
        }

        [Fact]
        public void PlacedFurnitureAndTheDressUpPreviewAdvanceTheTasksThatCountThem()
        {
            QuestService quests = Start();
            // The shop load's furniture, then the furniture view models' first read of the type counts.
            GameController.Instance.SetCurrentBoutiqueId(1);
            GameController.Instance.FurnitureService.AddFurnituresByBoutiqueId(1);
            Assert.True(GameController.Instance.FurnitureService.HasPlacedFurnitureType(1));
            RunQueued();
            quests.AddQuest(4004);
            quests.AddQuest(4005);
            RunQueued();
            OmgQuest style = quests.GetQuest(4004);
            OmgTask starterPack = quests.GetQuest(4005).TaskList[0];
            OmgTask racks = style.TaskList[0], glassline = style.TaskList[1], city = style.TaskList[2];

            // At creation the furniture tasks count what the shop already holds: one rack, two
            // Glassline plants; the dress task waits for Anna's staff figure.
            Assert.Equal(new[] { 1, 2, 0 }, style.TaskList.Select(t => t.UserTask.FulfillCount));

            // Type 3 counts by manufacturer (VariableY), type 4 by furniture type (VariableY).
            Place(2);
            Assert.Equal(new[] { 1, 2, 0 }, style.TaskList.Select(t => t.UserTask.FulfillCount));
            Place(6);
            Assert.Equal(new[] { 1, 3, 0 }, style.TaskList.Select(t => t.UserTask.FulfillCount));
            // Type 32 with a deal (VariableD) counts the deal's pieces: the glass table of the Starter Pack.
            Assert.Equal(1, starterPack.UserTask.FulfillCount);
            Assert.True(glassline.IsTaskFinish());
            Assert.False(racks.IsTaskFinish());
            Place(1);
            Assert.True(racks.IsTaskFinish());
            Assert.False(style.IsFinished());

            // Type 6 counts the City Style pieces (VariableY brand 2) that Anna (VariableZ 1) wears
            // in the dress-up preview; another character's outfit does not count.
            Dress(2, 102, 103);
            Assert.Equal(0, city.UserTask.FulfillCount);
            Dress(1, 101, 103);
            Assert.Equal(1, city.UserTask.FulfillCount);
            Assert.False(style.IsFinished());
            Dress(1, 102, 103);
            Assert.True(city.IsTaskFinish());
            Assert.True(style.IsFinished());
        }

        [Fact]
        public void TheNextStartReloadsTheQuestsAndCountsATaskTheDataAddedSince()
        {
            QuestService quests = Start();
            RunQueued();
            quests.AddQuest(4004);
            RunQueued();
            // The rack task's row goes, as if the data had added the task after the quest began.
            UserDataService user = quests.UserDataService;
            user.Connection.Execute("DELETE FROM user_task WHERE task_id = ?", 5);

            QuestService reloaded = Restart(user);
            Assert.Equal(new[] { QuestService.FirstQuestId, 4004 }, reloaded.AvailQuestIdList.OrderBy(id => id));
            Assert.Equal(new[] { 1, 2, 0 }, reloaded.GetQuest(4004).TaskList.Select(t => t.UserTask.FulfillCount));
        }

        /// <summary>The next start: a new game controller makes its services on the same user data.</summary>
        static QuestService Restart(UserDataService user)
        {
            TileController tiles = GameController.Instance.TileController;
            OmgBundleUpdateService bundles = GameController.Instance.OmgBundleUpdateService;
            new GameObject("GameController").AddComponent<GameController>();
            GameController.Instance.TileController = tiles;
            GameController.Instance.OmgBundleUpdateService = bundles;
            GameController.Instance.Init(user);
            RunQueued();
            return GameController.Instance.QuestService;
        }

        [Fact]
        public void StockingAPropsProductARemovedQuestAndAQuestAddQuestSkipsLeaveTheOtherQuestsWorking()
        {
            QuestService quests = Start();
            RunQueued();
            UserDataService user = quests.UserDataService;
            // The data's stocking tasks count each product once (VariableZ 1): Grand Opening's of any
            // brand, Runway Ready's two of category 6; Growing Up's task is an expansion; the bag product
            // is props only.
            user.Connection.Execute("UPDATE task SET variable_y = 0, variable_z = 1 WHERE task_id = 2");
            user.Connection.Execute("UPDATE task SET task_type = '21' WHERE task_id = 3");
            user.Connection.Execute("UPDATE task SET task_type = '2', variable_x = 0, variable_y = 6, variable_z = 1, variable_n = 2 WHERE task_id = 4");
            user.Connection.Execute("UPDATE product SET item_id = 0 WHERE product_id = 6");
            quests = Restart(user);
            quests.AddQuest(4002);
            quests.AddQuest(4003);
            RunQueued();

            Product bag = user.Connection.Table<Product>().Where(p => p.ProductId == 6).First();
            quests.StockProduct(bag, 1);
            quests.StockProduct(bag, 1);
            Assert.Equal(new[] { 1, 1 }, new[] { 2, 4 }.Select(id => user.GetUserTaskTable().First(t => t.TaskId == id).FulfillCount));

            // Growing Up removed from the database: an expansion and the quest indicator pass it by.
            quests.GetQuest(QuestService.FirstQuestId).IsNew = false;
            quests.RemoveQuestFromDB(4002);
            quests.ExpandBoutique(2);
            quests.RefreshNewQuestIndicator();
            Assert.Equal(new[] { QuestService.FirstQuestId, 4003 }, quests.AvailQuestIdList);
            Assert.True(quests.ShowNewQuestIndicator);

            // A daily quest is never added in group B, so its forced finish passes it by too.
            Preferences.Instance.SetString(UserConfigKey.DailyQuestIds, "4005");
            Preferences.Instance.SetString(UserConfigKey.DailyQuestGroup, "B");
            GameController.Instance.IsDailyQuestABTest = true;
            var errors = new List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += log;
            quests.ForceFinishQuest(4005);
            RunQueued();
            Application.logMessageReceived -= log;
            Assert.Empty(errors);
            Assert.Null(quests.GetQuest(4005));
        }

        [Fact]
        public void QuestChainAdvancesByGameEventsRewardsOnceAndUnlocksTheNext()
        {
            QuestService quests = Start();
            var added = new List<int>();
            var completed = new List<int>();
            quests.OnQuestAdded += q => added.Add(q.QuestId);
            quests.OnQuestCompleted += q => completed.Add(q.QuestId);
            RunQueued();
            Assert.Equal(new[] { QuestService.FirstQuestId }, quests.AvailQuestIdList);
            Assert.Equal(new[] { QuestService.FirstQuestId }, added);
            OmgQuest welcome = quests.GetQuest(QuestService.FirstQuestId);
            Assert.Equal(new[] { "T_TALK", "T_STOCK" }, welcome.TaskList.Select(t => t.TaskInfo.Code));
            OmgTask talk = welcome.TaskList[0], stock = welcome.TaskList[1];
            var row = new QuestElementViewModel(welcome, null, null);
            Assert.Equal("Grand Opening", row.QuestTitle);
            Assert.Equal("0 of 2", row.FinishedTask);

            // Stocking counts brand 1 products only (VariableY), and the stock task waits for the talk.
            Assert.True(quests.IsTaskLocked(stock));
            Assert.True(quests.ShowText(talk));
            Assert.False(quests.IsTaskLocked(stock));
            row.UpdateContent();
            Assert.Equal("1 of 2", row.FinishedTask);
            UserDataService user = quests.UserDataService;
            Product brand1 = user.Connection.Table<Product>().Where(p => p.BrandId == 1).First();
            Product brand2 = user.Connection.Table<Product>().Where(p => p.BrandId == 2).First();
            quests.StockProduct(brand2, 1);
            quests.StockProduct(brand1, 1);
            Assert.Equal(1, user.GetUserTaskTable().Where(t => t.TaskId == stock.GetTaskId()).First().FulfillCount);
            Assert.Empty(completed);
            quests.StockProduct(brand1, 1);
            Assert.Equal(new[] { QuestService.FirstQuestId }, completed);
            Assert.DoesNotContain(QuestService.FirstQuestId, quests.AvailQuestIdList);

            // The reward popup adds the reward once and unlocks the quest's achievement; the
            // growth quest unlocks on its prerequisite.
            int coins = user.UserData.UserCoin, xp = user.UserData.UserXp;
            var popup = new QuestRewardViewModel(user);
            popup.Init();
            popup.Init();
            quests.RewardQuest(welcome);
            Assert.Equal(coins + 500, user.UserData.UserCoin);
            Assert.Equal(xp + 50, user.UserData.UserXp);
            Assert.Equal(new[] { "ACH_GRAND_OPENING" }, GameServices.Unlocked);
            Assert.Equal("rewarded", user.GetUserQuestTable().Where(q => q.QuestId == QuestService.FirstQuestId).First().State);
            RunQueued();
            Assert.Equal(new[] { 4002 }, quests.AvailQuestIdList);

            // Reaching level 2 by XP unlocks the level achievement; the level quest finishes.
            user.EarnXp(50);
            Assert.Equal(2, user.UserData.UserLevel);
            Assert.Equal(new[] { "ACH_GRAND_OPENING", "ACH_RISING_STAR" }, GameServices.Unlocked);
            quests.ReachLevel(user.UserData.UserLevel);
            Assert.Equal(new[] { QuestService.FirstQuestId, 4002 }, completed);

            // Entering the fashion contest counts for the contest quest that the growth quest unlocks.
            RunQueued();
            Assert.Equal(new[] { 4003 }, quests.AvailQuestIdList);
            quests.EnterContest(user.Connection.Table<Contest>().First());
            Assert.Equal(new[] { QuestService.FirstQuestId, 4002, 4003 }, completed);
        }

        /// <summary>
        /// Quests from the player's scene (one start a test class), Grand Opening rewarded: Growing Up's task page lists its
        /// task, with the quest list hidden and only its coins and XP rows; its reward popup shows those two rows only.
        /// Two level-ups queued at once, the second for the clubs' level, leave the popup queue to its end.
        /// </summary>
        [Fact]
        public void GrowingUpsTaskPageAndRewardPopupShowOnlyItsCoinsAndXpRowsAndTwoLevelUpsAtOnceLeadBackToTheNormalMenu()
        {
            string data = BootTests.SavedUser("quest-rows", saved => saved.Execute("update user_quest set state = 'rewarded' where quest_id = ?", QuestService.FirstQuestId));
            BootTests.InProcess(data, menu =>
            {
                Func<UIGrid, string[]> rows = grid => grid.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
                menu.ViewModel.ShowQuestCommand.Execute(null);
                QuestPanelView panel = BootTests.Shown<QuestPanelView>();
                panel.ViewModel.QuestList.Single().SelectQuestCommand.Execute(null);
                Assert.False(panel.QuestList.gameObject.activeInHierarchy);
                Assert.Equal(new[] { "Reach level 2" }, panel.TaskList.GetComponentsInChildren<TaskElementView>().Select(t => t.LabelTaskDetail.text));
                Assert.Equal(new[] { "1000", "80" }, rows(panel.Grid));
                // Finished while the panel shows, its reward popup follows the panel and the day's specials (queued at the start).
                GameController.Instance.QuestService.ForceFinishQuest(4002);
                panel.ViewModel.CloseCommand.Execute(null);
                BootTests.Shown<DailySpecialPanelView>().ViewModel.CloseCommand.Execute(null);
                QuestRewardView reward = BootTests.Shown<QuestRewardView>();
                Assert.Equal(new[] { "1000", "80" }, rows(reward.Grid));

                // Collected, the reward's deal follows; two levels gained meanwhile queue two level-ups: one panel
                // (level 3, the clubs' level), then the second entry passes on and the menu goes back to normal.
                reward.ViewModel.CollectCommand.Execute(null);
                SpecialDealView deal = BootTests.Shown<SpecialDealView>();
                UserDataService user = menu.ViewModel.UserDataService;
                user.EarnXp(user.GetLevelConfig(1).RequireXp + user.GetLevelConfig(2).RequireXp);
                deal.ViewModel.CloseCommand.Execute(null);
                LevelUpPanelView levelUp = BootTests.Shown<LevelUpPanelView>();
                Assert.Equal("You Reached Level 3!", levelUp.TitleLabel.text);
                levelUp.ViewModel.CloseCommand.Execute(null);
                FrameLoop.WaitFor(() => menu.ViewModel.CurrentState == MainState.Normal);
            });
        }
    }
}
