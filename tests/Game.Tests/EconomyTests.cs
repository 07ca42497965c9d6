// The economy jobs through the game's own services on the shipped CSVs: VIP levels from points,
// the in-app store through the billing stand-in, mystery boxes.
using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using EvdaFen.IO;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using Xunit;

namespace Game.Tests
{
    public class EconomyTests
    {
        /// <summary>
        /// The start's order: app.db from the CSVs into the data folder's streaming assets, a new
        /// user.db, the manager connected with app.db attached, the service on its connection.
        /// </summary>
        static UserDataService Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "economy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            string assets = AppContext.BaseDirectory;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets", "Project", "CSV")))
                { assets = Path.Combine(dir.FullName, "src", "Assets"); break; }
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets);
            StoragePath.Instantiate();
            StoragePath.Instance.SetupFolders();
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;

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

            var service = new UserDataService();
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; service.Connection = c; };
            db.Connect();
            service.Init();
            // The start hands the service and the bundle updater to the game controller.
            var controller = new UnityEngine.GameObject("GameController").AddComponent<GameController>();
            controller.UserDataService = service;
            controller.OmgBundleUpdateService = new SellaZo.Services.OmgBundleUpdateService();
            if (SellaZo.Services.OmgGoogleAnalyticsService.Instance == null)
                new UnityEngine.GameObject("GA").AddComponent<SellaZo.Services.OmgGoogleAnalyticsService>();
            return service;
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
    }
}
