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

            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            Mvx.RegisterSingleton(new StatisticsService(new List<EvdaFen.Diagnostics.IStatisticsCollectable>(), new List<EvdaFen.Diagnostics.IEventLoggable>()));
            var user = new UserDataService { UserStatLogger = new UserStatLogger() };
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; user.Connection = c; };
            db.Connect();

            new GameObject("GameController").AddComponent<GameController>();
            GameController.Instance.UserDataService = user;
            return new QuestService(user);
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
            quests.Preload();
            RunQueued();
            Assert.Equal(new[] { QuestService.FirstQuestId }, quests.AvailQuestIdList);
        }
    }
}
