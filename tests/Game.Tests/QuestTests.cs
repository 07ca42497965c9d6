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
        static string AssetsDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "src", "Assets");
                if (Directory.Exists(Path.Combine(assets, "Project", "CSV")))
                    return assets;
            }
            throw new DirectoryNotFoundException("src/Assets/Project/CSV");
        }

        /// <summary>The game's start, reduced to what the quests need: both databases joined,
        /// the user data on the connection, the game controller's services made on it.</summary>
        static QuestService Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "quest-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", AssetsDir());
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
            GameController.Instance.OmgBundleUpdateService = new OmgBundleUpdateService();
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
    }
}
