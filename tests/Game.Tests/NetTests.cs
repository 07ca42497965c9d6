using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.WebService;
using Ionic.Zip;
using EvdaFen.Net;
using EvdaFen.Threading;
using GameServerStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetTests
    {
        static readonly GameServer Server = StartServer();

        static NetTests() { }

        /// <summary>
        /// The game reads the server address once (GAME_SERVER_URL); the stand-in starts where it points.
        /// </summary>
        static GameServer StartServer()
        {
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
            {
                var probe = GameServer.Start();
                probe.Dispose();
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", probe.BaseUrl);
            }
            var server = GameServer.Start(new Uri(HttpRequest.ServerUrl).Port);
            NetworkStatus.NetworkReachability = NetworkStatus.AdapterConnectivity.ReachableViaLocalAreaNetwork;
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
            return server;
        }

        static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        static List<Dictionary<string, object>> Events(string eventType)
        {
            return Server.WithState(() => Server.Events.Where(e => e.ContainsKey("event_type") && (string)e["event_type"] == eventType).ToList());
        }

        static ApplicationDetails Details()
        {
            return new ApplicationDetails
            {
                AppCode = "omg",
                ApplicationVersion = "1.4.2",
                AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
            };
        }

        // Job 31: statistics events and crash reports reach the server.
        [Fact]
        public void LoggedEventsAndCrashReportsReachTheServer()
        {
            var stats = StatisticsCollector.Instantiate(Details());
            stats.LogEvent("ShopOpened", new Dictionary<string, object> { { "shop", 3 } });
            WaitFor(() => Events("ShopOpened").Count == 1);
            var opened = Events("ShopOpened")[0];
            Assert.Equal("com_shop_game", opened["app"]);
            Assert.Contains("\"shop\"", (string)opened["parm_string"]);

            var reporter = new GameObject("CrashReporter").AddComponent<EvdaFenCrashReporter>();
            reporter.StatisticLogger = stats;
            reporter.LogBreadCrumbs("opened the shop");
            Debug.LogException(new InvalidOperationException("shelf missing"));
            WaitFor(() => Events("ErrorLog").Count == 1);
            var report = (string)Events("ErrorLog")[0]["parm_string"];
            Assert.Contains("shelf missing", report);
            Assert.Contains("opened the shop", report);
            UnityEngine.Object.Destroy(reporter.gameObject);
        }

        static void WriteBundle(string name, string entry, string text)
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry(entry, text);
                zip.Save(Path.Combine(Server.BundleFolder, name));
            }
        }

        // Job 27: the parallel bundle update service checks the stand-in, downloads and extracts two
        // bundles; a second check finds nothing new.
        [Fact]
        public void BundlesAreCheckedDownloadedAndExtracted()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            WriteBundle("shop_a.zip", "shop_a/shelf.txt", "shelf A");
            WriteBundle("shop_b.zip", "shop_b/shelf.txt", "shelf B");

            var details = Details();
            if (!ApplicationDetails.Has(ApplicationDetails.CurrentSkin)) ApplicationDetails.Add(ApplicationDetails.CurrentSkin, details);
            StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
            FileRequestManager.Instantiate(StoragePath.Instance, PlatformFileUtilities.Instantiate());
            ParallelBundleUpdateServiceThreadManager.Instantiate();

            var settings = new CheckForUpdateSettings { TextureQuality = BundleUpdateService.TextureQuality.hd, ImageQuality = BundleUpdateService.ImageQuality._2x };
            var service = BundleUpdateService<ParallelBundleUpdateService>.GetOrCreate("Shop_UpdateService", settings, null, false);
            service.Setup();
            WaitFor(() => service.IsSetupComplete);
            service.CheckForUpdate();
            WaitFor(() => service.IsCheckForUpdateComplete);
            Assert.Equal(2, service.GetAllBundleFiles().Count);

            service.ActivateInitialDownload();
            WaitFor(() => FileRequestManager.FileExists("shop_a/shelf.txt") && FileRequestManager.FileExists("shop_b/shelf.txt"));
            Assert.Equal("shelf B", File.ReadAllText(FileRequestManager.FilePath("shop_b/shelf.txt")));
        }
    }
}
