using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen;
using EvdaFen.CustomService;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Threading;
using EvdaFen.WebService;
using GameServerStandIn;
using Ionic.Zip;
using SellaZo.Services;
using UnityEngine;
using Xunit;
using static Game.Tests.FrameLoop;

namespace Game.Tests
{
    public class NetTests
    {
        static readonly GameServer Server = TestServer.Instance;
        static UIThreadDispatcherRunner dispatcherRunner;

        static NetTests() { }

        /// <summary>The main-thread work of the services runs from the frame loop, as in the game.</summary>
        public NetTests()
        {
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (dispatcherRunner == null)
                dispatcherRunner = new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
        }

        /// <summary>
        /// The game reads the server address once (GAME_SERVER_URL); the stand-in starts where it points.
        /// </summary>

        static List<Dictionary<string, object>> Events(string eventType)
        {
            return Server.WithState(() => Server.Events.Where(e => e.ContainsKey("event_type") && (string)e["event_type"] == eventType).ToList());
        }

        static ApplicationDetails Details()
        {
            return new EvdaFenApplicationDetails
            {
                AppCode = "omg",
                ApplicationVersion = "1.4.2",
                AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
            };
        }

        // Statistics events and crash reports reach the server.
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

        // The statistics service built as the game's setup builds it (its one collector in both
        // lists) sends an event once, with the service's default parameters.
        [Fact]
        public void StatisticsServiceSendsAnEventOnceWithItsDefaultParameters()
        {
            var stats = StatisticsCollector.Instantiate(Details());
            var service = new StatisticsService(new IStatisticsCollectable[] { stats }, new IEventLoggable[] { stats }, new Dictionary<string, object> { { "store", "north" } });
            service.LogEvent("DealOpened", new Dictionary<string, object> { { "deal", 5 } });
            WaitFor(() => Events("DealOpened").Count == 1);
            Thread.Sleep(300);
            var opened = Assert.Single(Events("DealOpened"));
            Assert.Contains("\"store\"", (string)opened["parm_string"]);
        }

        // A persistent event logged while offline (the bundle service's events, Persistent with no
        // token handler) is kept and reaches the server once the connection is back.
        [Fact]
        public void PersistentEventLoggedOfflineIsSentWhenBackOnline()
        {
            SetUpStorage();
            HttpRequest.Init();
            var stats = StatisticsCollector.Instantiate(Details());
            var reachability = NetworkStatus.NetworkReachability;
            try
            {
                NetworkStatus.NetworkReachability = NetworkStatus.AdapterConnectivity.NotReachable;
                stats.LogEvent("ShelfOffline", new Dictionary<string, object> { { "shelf", 4 } }, true);
                NetworkStatus.NetworkReachability = NetworkStatus.AdapterConnectivity.ReachableViaLocalAreaNetwork;
                HttpRequest.ExecuteOnInternetConnectionAvailable();
                WaitFor(() => Events("ShelfOffline").Count == 1);
            }
            finally
            {
                NetworkStatus.NetworkReachability = reachability;
            }
        }

        static void WriteBundle(string name, string entry, string text)
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry(entry, text);
                zip.Save(Path.Combine(Server.BundleFolder, name));
            }
        }

        static int BundleGets()
        {
            return Server.WithState(() => Server.Log.Count(l => l.StartsWith("GET bundles/")));
        }

        static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        static void SetUpStorage()
        {
            ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            if (!ApplicationDetails.Has(ApplicationDetails.CurrentSkin)) ApplicationDetails.Add(ApplicationDetails.CurrentSkin, Details());
            StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
            FileRequestManager.Instantiate(StoragePath.Instance, PlatformFileUtilities.Instantiate());
            ParallelBundleUpdateServiceThreadManager.Instantiate();
        }

        static ParallelBundleUpdateService CheckedService(bool newService = false)
        {
            BundleUpdateService.Reset<ParallelBundleUpdateService>();
            var settings = newService
                ? new CheckForUpdateSettings { TextureQuality = BundleUpdateService.TextureQuality.hd_pvretc1, ImageQuality = BundleUpdateService.ImageQuality._2x, RequestMethod = GeneralBundleUpdateServiceWebService.RequestMethods.AppCode }
                : new CheckForUpdateSettings { TextureQuality = BundleUpdateService.TextureQuality.hd, ImageQuality = BundleUpdateService.ImageQuality._2x };
            var service = BundleUpdateService<ParallelBundleUpdateService>.GetOrCreate(newService ? "omg" : "Shop_UpdateService", settings, newService ? "default" : null, false);
            service.UseNewBundleUpdateService = newService;
            service.Setup();
            WaitFor(() => service.IsSetupComplete);
            service.CheckForUpdate();
            WaitFor(() => service.IsCheckForUpdateComplete);
            return service;
        }

        // Content bundles: the parallel bundle update service checks the stand-in, downloads and extracts two
        // bundles (a broken download is retried on resume); a second check finds nothing new.
        [Fact]
        public void BundlesAreCheckedDownloadedAndExtracted()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            WriteBundle("shop_a.zip", "shop_a/shelf.txt", "shelf A");
            WriteBundle("shop_b.zip", "shop_b/shelf.txt", "shelf B");
            var sizes = Directory.GetFiles(Server.BundleFolder).Sum(f => new FileInfo(f).Length);
            var bundleB = File.ReadAllBytes(Path.Combine(Server.BundleFolder, "shop_b.zip"));

            SetUpStorage();
            foreach (var name in new[] { "shop_a/shelf.txt", "shop_b/shelf.txt" })
                DeleteFile(StoragePath.Instance.GetStreamingAssetsPath(name));
            BundleUpdateService.ClearHistory<ParallelBundleUpdateService>();

            var service = CheckedService();
            Assert.Equal(2, service.GetAllBundleFiles().Count);

            File.WriteAllBytes(Path.Combine(Server.BundleFolder, "shop_b.zip"), new byte[] { 1, 2, 3 });
            var b = service.BundleFileDownloadProgressManager.GetOrCreate("shop_b.zip");
            service.ActivateInitialDownload();
            WaitFor(() => FileRequestManager.FileExists("shop_a/shelf.txt") && b.State == ProgressState.Error);
            Assert.False(FileRequestManager.FileExists("shop_b/shelf.txt"));

            File.WriteAllBytes(Path.Combine(Server.BundleFolder, "shop_b.zip"), bundleB);
            Assert.True(service.ResumeDownload());
            WaitFor(() => FileRequestManager.FileExists("shop_b/shelf.txt"));
            Assert.Equal("shelf B", File.ReadAllText(FileRequestManager.FilePath("shop_b/shelf.txt")));
            var progress = service.GetInitialDownloadProgress();
            long[] totals = null;
            WaitFor(() =>
            {
                lock (progress.UpdateProgressLock)
                {
                    progress._ForceUpdateProgress();
                    totals = new long[] { progress.CompletedBundleFiles, progress.TotalBundleFileSize };
                }
                return totals[0] == 2;
            });
            Assert.Equal(new[] { 2, sizes }, totals);

            int gets = BundleGets();
            // The history of the finished downloads may still be on its way to disk: check again until it is.
            ParallelBundleUpdateService again = null;
            WaitFor(() => (again = CheckedService()).GetIncompleteTags().Count == 0);
            again.ActivateInitialDownload();
            for (int i = 0; i < 20; i++) EngineHost.RunFrame(0.02f);
            Assert.Equal(gets, BundleGets());
        }

        // The bundle update service's own download and extract: a bundle with a file entry that
        // cannot be written (a folder of the same bundle stands at its path) fails, and its md5 is
        // not recorded as installed.
        [Fact]
        public void BundleWithAnEntryThatCannotBeWrittenIsNotRecordedAsInstalled()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            using (var zip = new ZipFile())
            {
                zip.AddEntry("shop_c/rack/shelf.txt", "shelf C");
                zip.AddEntry("shop_c/rack", "rack C");
                zip.Save(Path.Combine(Server.BundleFolder, "shop_c.zip"));
            }
            SetUpStorage();
            var service = BundleUpdateService.GetOrCreate<BundleUpdateService>("Shop_ExtractService", new CheckForUpdateSettings { TextureQuality = BundleUpdateService.TextureQuality.hd, ImageQuality = BundleUpdateService.ImageQuality._2x }, null, false);
            service.Setup();
            WaitFor(() => service.IsSetupComplete);
            service.CheckForUpdate();
            WaitFor(() => service.IsCheckForUpdateComplete);
            // (the history file outlives the test run)
            service.BundleHistoryInfo.RemoveMd5("shop_c.zip");
            service.DownloadBundle("shop_c");
            WaitFor(() => service.CurrentProgress.State == BundleUpdateProgressState.Error || service.CurrentProgress.State == BundleUpdateProgressState.UpdateComplete);
            Assert.Equal(BundleUpdateProgressState.Error, service.CurrentProgress.State);
            Assert.Null(service.BundleHistoryInfo.GetMd5("shop_c.zip"));
        }

        // A domain-model call sends its arguments in declared order; the answer's data reaches the
        // call's handler, and a server exception reaches its error handler.
        [Fact]
        public void DomainModelCallsMapArgumentsAndAnswers()
        {
            Hashtable answer = null;
            new FileUploaderWebService().ActionUploadFile(Convert.ToBase64String(new byte[] { 7, 8, 9 }), "ref42.zip",
                (response, request) => answer = response.GetData("data") as Hashtable).Commit();
            WaitFor(() => answer != null);
            Assert.Equal("ref42.zip", answer["filename"]);
            Assert.Equal(3, Convert.ToInt32(answer["size"]));
            Assert.Equal(new byte[] { 7, 8, 9 }, Server.WithState(() => Server.Uploads["ref42.zip"]));

            Exception[] errors = null;
            var unknown = new DataModel("Shop_Unknown", string.Empty, "actionPing:x").GetModelRequest("actionPing", (DataModel.JsonResponseHandler)((response, request) => { }), new DataModel.Conditions { { "x", 1 } });
            unknown.ErrorHandler = e => errors = e;
            unknown.Commit();
            WaitFor(() => errors != null);
            Assert.Contains("no such action: Shop_Unknown.actionPing", errors[0].Message);
        }

        // The support mail's attachments are zipped under the mail's reference code and uploaded;
        // the local zip is removed once the server has answered.
        [Fact]
        public void SupportMailAttachmentsAreZippedAndUploaded()
        {
            SetUpStorage();
            var log = StoragePath.Instance.GetTemporaryPath("support-log.txt");
            File.WriteAllText(log, "shop crashed at level 3");
            var reference = EvdaFen.CustomerService.CustomerService.Instance.MakeEmailRefCode(Details(), "device-1");
            var zipPath = StoragePath.Instance.GetTemporaryPath(reference + ".zip");

            EvdaFen.CustomerService.CustomerService.Instance.UploadAttachmentFiles(reference, log, StoragePath.Instance.GetTemporaryPath("missing.txt"));
            WaitFor(() => Server.WithState(() => Server.Uploads.ContainsKey(reference + ".zip")) && !File.Exists(zipPath));
            using (var zip = ZipFile.Read(new MemoryStream(Server.WithState(() => Server.Uploads[reference + ".zip"]))))
            {
                Assert.Single(zip.Entries);
                var text = new MemoryStream();
                zip.Entries.First().Extract(text);
                Assert.Equal("shop crashed at level 3", System.Text.Encoding.UTF8.GetString(text.ToArray()));
            }
        }

        // The session cookie, saved to the preferences, reads back as it was set when the
        // cookies are loaded again at the next start, spaces and punctuation included.
        [Fact]
        public void SessionCookieReadsBackAsSetAfterReload()
        {
            EvdaFen.Net.Service.Session.Start("a b;c=d");
            var cookies = typeof(HttpRequest).Assembly.GetType("EvdaFen.Net.HttpCookie");
            var flags = System.Reflection.BindingFlags.NonPublic;
            cookies.GetMethod("Load", flags | System.Reflection.BindingFlags.Instance, Type.EmptyTypes)
                .Invoke(cookies.GetField("Singleton", flags | System.Reflection.BindingFlags.Static).GetValue(null), null);
            Assert.Equal("a b;c=d", EvdaFen.Net.Service.Session.SessionId);
        }

        // A failing download is tried MaxRetries more times, then fails once.
        [Fact]
        public void FailingRequestIsRetriedMaxRetriesTimes()
        {
            int failures = 0;
            var request = new HttpRequest { Url = Server.BaseUrl + "missing/file.txt", MaxRetries = 2, RetryDelay = 0 };
            request.RequestFailed += (r, e) => failures++;
            request.DownloadProcessThreaddable();
            Assert.Equal(1, failures);
            Assert.Equal(3, Server.WithState(() => Server.Log.Count(l => l == "GET missing/file.txt")));
        }

        // A stream download of a file the server doesn't have fails once: the error, and no completion.
        [Fact]
        public void StreamDownloadOfAMissingFileRaisesTheErrorAndNotCompletion()
        {
            var calls = new List<string>();
            var http = new HTTPRequestFileDownloader(Server.BaseUrl + "bundles/missing_picture.png", new MemoryStream());
            http.OnError += (d, e) => calls.Add("Error " + http.HTTPStatusCode);
            http.OnComplete += d => calls.Add("Complete");
            http.Download();
            Assert.Equal(new[] { "Error 404" }, calls);
            Assert.Equal(States.Failed, http.State);
        }

        // Content bundles, newer generation: the check brings the bundle info database from the stand-in,
        // which lists both bundles; they download and extract and are kept in the bundle history; a
        // second check fetches nothing.
        [Fact]
        public void NewBundleServiceRecordsBundlesInBundleInfoDb()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            WriteBundle("room_a.zip", "room_a/wall.txt", "wall A");
            WriteBundle("room_b.zip", "room_b/wall.txt", "wall B");
            SetUpStorage();
            foreach (var name in new[] { "room_a/wall.txt", "room_b/wall.txt" })
                DeleteFile(StoragePath.Instance.GetStreamingAssetsPath(name));
            const string package = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";
            DeleteFile(StoragePath.Instance.GetSecureDocumentPath(package));
            DeleteFile(StoragePath.Instance.GetSecureDocumentPath("bundle-history.default.general.ggl-hd_pvretc1-2x.json"));
            Directory.CreateDirectory(StoragePath.Instance.ApplicationStreamingAssetsPath);
            File.WriteAllText(StoragePath.Instance.GetApplicationStreamingAssetsPath(package), "{\"version_hash\":\"\",\"base_url\":\"\"}");

            var nbus = CheckedService(true).nbus;
            var bundles = BundleInfoDB.Instance.GetBundleInfosByTags("all");
            Assert.Equal(new[] { "room_a.zip", "room_b.zip" }, bundles.Select(b => b.BundleName).ToArray());
            Assert.False(nbus.IsBundleDownloadedByTag("room_a"));

            int done = 0;
            foreach (var bundle in bundles)
                nbus.DownloadAndExtractFiles(nbus.BaseUrl + bundle.BundleName, StoragePath.Instance.GetTemporaryPath(bundle.BundleName), StoragePath.Instance.StreamingAssetsPath, ok =>
                {
                    if (ok) nbus.SaveToHistory(bundle.FileName, bundle.FileMd5);
                    Interlocked.Increment(ref done);
                });
            WaitFor(() => done == 2);
            Assert.Equal("wall B", File.ReadAllText(FileRequestManager.FilePath("room_b/wall.txt")));
            Assert.True(nbus.IsBundleDownloadedByTag("room_a") && nbus.IsBundleDownloadedByTag("room_b"));

            int gets = BundleGets();
            var again = CheckedService(true).nbus;
            Assert.Equal(gets, BundleGets());
            Assert.True(again.IsBundleDownloadedByTag("room_b"));
        }

        // Bundle queue priority: bundles wait in the order they were queued, but one with a higher
        // priority in the packing list goes ahead of them.
        [Fact]
        public void BundleQueueServesHigherPriorityFirst()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            foreach (var name in new[] { "shelf_a", "shelf_b", "shelf_c" })
                WriteBundle(name + ".zip", name + "/label.txt", name);
            SetUpStorage();
            BundleUpdateService.ClearHistory<ParallelBundleUpdateService>();
            var service = CheckedService();
            foreach (var name in new[] { "shelf_c.zip", "shelf_a.zip", "shelf_b.zip" })
                service.EnqueueBundleFile(name, false);
            Assert.Equal(new[] { "shelf_c.zip", "shelf_a.zip", "shelf_b.zip" }, service.GetQueuedBundleFiles().Select(f => f.Name).ToArray());

            BundleUpdateInfo.GetOrCreate(service, "general", null).GetBundleInfo("shelf_b.zip").Priority = 2;
            Assert.Equal(new[] { "shelf_b.zip", "shelf_c.zip", "shelf_a.zip" }, service.GetQueuedBundleFiles().Select(f => f.Name).ToArray());
            // A bundle compared with itself, as a sort or a sorted set does, is equal to it.
            var shelfA = service.BundleFileDownloadProgressManager.GetOrCreate("shelf_a.zip");
            Assert.Equal(0, new BundleDownloadProgressComparer(service).Compare(shelfA, shelfA));
        }

        // A bundle history disposed and then got again for its file is a working one, loaded from
        // the file, not the disposed instance.
        [Fact]
        public void BundleHistoryGotAfterDisposeIsLoadedAgainFromItsFile()
        {
            SetUpStorage();
            const string file = "bundle-history.disposed.json";
            DeleteFile(StoragePath.Instance.GetSecureDocumentPath(file));
            var history = BundleHistoryInfo.Get(file);
            history.SetMd5("shelf_a.zip", "e28b3bedfb944afee01edd565655804f");
            history.Dispose();

            var again = BundleHistoryInfo.Get(file);
            Assert.Equal("e28b3bedfb944afee01edd565655804f", again.GetMd5("shelf_a.zip"));
        }

        /// <summary>The loading screen's part: it asks for the update check once setup is done.</summary>
        class LoadingScreen : IOmgBundleUpdateServiceCallback
        {
            public OmgBundleUpdateService Service;
            public readonly List<string> Calls = new List<string>();
            public void OnSetupStart() { Calls.Add("SetupStart"); }
            public void OnSetupFailure() { Calls.Add("SetupFailure"); }
            public void OnSetupComplete() { Calls.Add("SetupComplete"); Service.TryCheckForUpdate(); }
            public void OnSetupUpdateProcess(float process) { }
            public void OnCheckForUpdateStart() { Calls.Add("CheckStart"); }
            public void OnCheckForUpdateFailure() { Calls.Add("CheckFailure"); }
            public void OnCheckForUpdateComplete() { Calls.Add("CheckComplete"); }
            public void OnCheckForUpdateProcess(float process) { }
            public void OnInitialDownloadStart() { Calls.Add("DownloadStart"); }
            public void OnInitialDownloadFailure() { Calls.Add("DownloadFailure"); }
            public void OnInitialDownloadComplete() { Calls.Add("DownloadComplete"); }
            public void OnInitialDownloadProcess(float process) { }
            public void OnNotEnoughContentToProceedAndNoInternetConnection() { Calls.Add("NoContentNoInternet"); }
            public void OnEnterGame() { Calls.Add("EnterGame"); }
        }

        static OmgBundleUpdateService StartGameBundleService(LoadingScreen screen)
        {
            BundleUpdateService.Reset<ParallelBundleUpdateService>();
            screen.Service = new OmgBundleUpdateService();
            screen.Service.Init();
            screen.Service.SetupBundleUpdateService(screen);
            return screen.Service;
        }

        // Content bundles from the game's side, as the loading screen drives it: setup, check, initial
        // download and its progress. A bundle that fails to extract keeps the player out; at the
        // next start only that bundle is fetched again, and the player enters the game.
        [Fact]
        public void GameBundleServiceDownloadsInitialBundlesBeforeEnteringTheGame()
        {
            foreach (var old in Directory.GetFiles(Server.BundleFolder)) File.Delete(old);
            WriteBundle("hall_a.zip", "hall_a/door.txt", "door A");
            File.WriteAllText(Path.Combine(Server.BundleFolder, "hall_b.zip"), "not a zip");
            SetUpStorage();
            foreach (var name in new[] { "hall_a/door.txt", "hall_b/door.txt" })
                DeleteFile(StoragePath.Instance.GetStreamingAssetsPath(name));
            BundleUpdateService.ClearHistory<ParallelBundleUpdateService>();
            HttpRequest.Init();

            var first = new LoadingScreen();
            StartGameBundleService(first);
            WaitFor(() => first.Calls.Contains("DownloadFailure"));
            // (the start of the download shows only when a progress poll falls inside it)
            Assert.Equal(new[] { "SetupStart", "SetupComplete", "CheckStart", "CheckComplete", "DownloadFailure" }, first.Calls.Where(c => c != "DownloadStart").Distinct().ToArray());
            Assert.Equal("door A", File.ReadAllText(FileRequestManager.FilePath("hall_a/door.txt")));
            var progress = first.Service.BundleUpdaterService.GetInitialDownloadProgress();
            Assert.InRange(progress.Progress, 0.5f, 0.99f);
            Assert.Equal(new[] { 1, 2 }, new[] { progress.CompletedBundleFiles, progress.TotalBundleFiles });

            WriteBundle("hall_b.zip", "hall_b/door.txt", "door B");
            int calls = Server.WithState(() => Server.Log.Count);
            var second = new LoadingScreen();
            var service = StartGameBundleService(second);
            WaitFor(() => second.Calls.Contains("EnterGame"));
            Assert.Equal("door B", File.ReadAllText(FileRequestManager.FilePath("hall_b/door.txt")));
            Assert.True(service.IsBundleExist("hall_a") && service.IsBundleExist("hall_b"));
            Assert.Equal(new[] { "GET bundles/hall_b.zip" }, Server.WithState(() => Server.Log.Skip(calls).Where(l => l.StartsWith("GET bundles/")).ToArray()));
            Assert.Equal(1f, service.BundleUpdaterService.GetInitialDownloadProgress().Progress);
        }
    }
}
