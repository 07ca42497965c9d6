/*
 * Tests start-up behaviour: version codes, per-platform feature gates against a minimum version,
 * game time carried across a sign-out, the ring-shaped transaction log file, and the returning
 * sales report popup. The constructor resets the engine host so every test begins from fresh
 * engine state.
 */
using System;
using System.IO;
using System.Linq;
using EvdaFen;
using SellaZo.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test and
        /// keeps frames and time from one test out of the next.
        /// </summary>
        public StartTests() { EngineHost.Reset(); }

        [Fact]
        public void VersionCodeIsTheMinorPartAndZeroWithoutOne()
        {
            // The code is the second dot-separated part, so "1.42.3" gives 42; a string without a
            // second part, or null, gives 0.
            Assert.Equal(15, VersionController.GetVersionCode("2.15"));
            Assert.Equal(42, VersionController.GetVersionCode("1.42.3"));
            Assert.Equal(0, VersionController.GetVersionCode("7"));
            Assert.Equal(0, VersionController.GetVersionCode(null));
        }

        [Fact]
        public void FeaturesOpenFromTheMinimumOfThisPlatformsVersionObject()
        {
            var details = new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" };
            // ApplicationDetails is shared static state, so the skin is added only when absent,
            // and the previous skin is put back at the end.
            if (!ApplicationDetails.Has(ApplicationSkin.Evnenor))
                ApplicationDetails.Add(ApplicationSkin.Evnenor, details);
            var skinBefore = ApplicationDetails.CurrentSkin;
            ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;

            var controller = new GameObject("VersionController").AddComponent<VersionController>();
            controller.AndroidVersionControlObject = new VersionControlObject { ShareOutfitMinVersion = 35, ShareBoutiqueMinVersion = 34, ViewProfileMinVersion = 20 };
            controller.IOSVersionControlObject = new VersionControlObject { ViewProfileMinVersion = 99 };

            // The controller reports ggl here, so the Android object's minimums are read and the
            // iOS object's 99 plays no part.
            Assert.Equal(BuildPlatform.Platform.ggl, controller.CurrentPlatform);
            Assert.Equal(34, ((EvdaFenApplicationDetails)ApplicationDetails.CurrentDetails).GetApplicationVersion()[1]);
            // Minor version 34 meets the boutique minimum of 34 but not the outfit minimum of 35,
            // so a feature opens when the version is at least its minimum.
            Assert.True(controller.ShareBoutiqueEnabled);
            Assert.False(controller.ShareOutfitEnabled);
            // Minor 19 is below the minimum of 20, minor 20 passes, and an empty string stays
            // closed.
            Assert.False(controller.ViewProfileEnabled("2.19.0"));
            Assert.True(controller.ViewProfileEnabled("2.20.1"));
            Assert.False(controller.ViewProfileEnabled(""));
            ApplicationDetails.CurrentSkin = skinBefore;
        }

        [Fact]
        public void GameTimeAddsTheTimeAwayToTheStoredGameTime()
        {
            var signOut = new System.DateTime(2026, 1, 1, 12, 0, 0, System.DateTimeKind.Utc);
            // Calculate adds the seconds between sign-out and now to the stored 100, so 30 seconds
            // away gives 130.
            GameTime.Calculate(100f, signOut, signOut.AddSeconds(30));
            Assert.Equal(30f, GameTime.ElapsedOfflineGameTime);
            Assert.Equal(130f, GameTime.CurrentGameTime, 3);
            // Thirty frames of 1/30 s each move game time on by about one second, to 131.
            EngineHost.RunFrames(30, 1f / 30f);
            Assert.Equal(131f, GameTime.CurrentGameTime, 1);
            // A now earlier than the sign-out gives zero offline time, not a negative amount.
            GameTime.Calculate(GameTime.CurrentGameTime, signOut, signOut.AddSeconds(-5));
            Assert.Equal(0f, GameTime.ElapsedOfflineGameTime);
        }

        [Fact]
        public void TransactionLogKeepsItsLastLinesUnderTheHeaderAndGoesOnFromTheOldestAfterARestart()
        {
            string path = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory().FullName, "CoinTransactionLog.dk");
            string[] header = { "date", "amount" };
            var log = new AppDelegate.TransactionLog("CoinTransactionLog", path) { MAXLINE = 3 };
            log.Init(header);
            for (int i = 1; i <= 5; i++)
                log.LogToTransactionFile("24-01-01 00:00:0" + i + "," + i, false);
            Assert.Equal(new[] { "date,amount", "24-01-01 00:00:04,4", "24-01-01 00:00:05,5", "24-01-01 00:00:03,3" }, System.IO.File.ReadAllLines(path));

            // A restart finds the oldest entry and overwrites it next; an entry of two lines
            // also covers the line after it.
            log = new AppDelegate.TransactionLog("CoinTransactionLog", path) { MAXLINE = 3 };
            // Init returns the oldest entry it finds, and writing resumes on that entry's line.
            Assert.Equal("24-01-01 00:00:03,3", log.Init(header));
            log.LogToTransactionFile("24-01-01 00:00:06,6", false);
            log.LogToTransactionFile("24-01-01 00:00:07,7\nmore", false);
            Assert.Equal(new[] { "date,amount", "24-01-01 00:00:07,7", "more", "24-01-01 00:00:06,6" }, System.IO.File.ReadAllLines(path));

            // Without a header the log wraps to line 0, where a restart goes on when the oldest is there.
            System.IO.File.Delete(path);
            log = new AppDelegate.TransactionLog("DebugLog", path);
            log.Init(3);
            for (int i = 1; i <= 8; i++)
                log.LogToTransactionFile("24-01-01 00:00:0" + i, false);
            log = new AppDelegate.TransactionLog("DebugLog", path);
            Assert.Equal("24-01-01 00:00:05", log.Init(3));
            log.LogToTransactionFile("24-01-01 00:00:09", false);
            Assert.Equal(new[] { "24-01-01 00:00:09", "24-01-01 00:00:06", "24-01-01 00:00:07", "24-01-01 00:00:08" }, System.IO.File.ReadAllLines(path));
        }

        /// <summary>At a returning start: the returning sales report, a cell for each boutique's income while away, a bar for each of the seven days.</summary>
        [Fact]
        public void TheReturningSalesReportListsTheIncomeWhileAwayAndDrawsTheWeeksBars()
        {
            // The callback runs against a boot whose data lives in a new temp directory, so no
            // saved state is shared with other runs.
            BootTests.InProcess(Path.Combine(Path.GetTempPath(), "returning-" + Guid.NewGuid().ToString("N")), menu =>
            {
                // Boutique 1 earned 450 while away, and queuing the report state before DoPopup
                // makes the popup show that report.
                GameController.Instance.FurnitureService.OfflineSellBoutiqueCoins[1] = 450;
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ReturningSalesReport);
                menu.ViewModel.DoPopup();
                ReturningSalesReportPanelView report = BootTests.Shown<ReturningSalesReportPanelView>();
                Assert.Equal("450", report.CollectionView.GetComponentsInChildren<BoutiqueIncomeElementView>()[0].IncomeLabel.text);
                // There is one cell per income entry, and the bar labels match GraphTags in the
                // same order.
                Assert.Equal(report.ViewModel.BoutiqueIncomeList.Count, report.CollectionView.GetComponentsInChildren<BoutiqueIncomeElementView>().Length);
                Assert.Equal(report.ViewModel.GraphTags, report.SalesGraphContainer.SalesGraphBars.Select(b => b.LabelTag.text));
            });
        }
    }
}
