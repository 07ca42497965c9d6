using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using GameServerStandIn;
using SellaZo.Models.DB;
using SellaZo.Services;
using SellaZo.WebService;
using UnityEngine;
using Xunit;
using static Game.Tests.FrameLoop;

namespace Game.Tests
{
    public class ContestTests
    {
        static readonly GameServer Server = TestServer.Instance;
        static UIThreadDispatcherRunner dispatcherRunner;

        public ContestTests()
        {
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (dispatcherRunner == null)
                dispatcherRunner = new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
        }

        static Hashtable Call(Func<ContestSystemWebService, DataModel.JsonResponseHandler, DataModelRequest> action)
        {
            Hashtable answer = null;
            action(new ContestSystemWebService(), (response, request) => answer = response.GetData("data") as Hashtable).Commit();
            WaitFor(() => answer != null);
            return answer;
        }

        /// <summary>The server stand-in's clock set to the given time (its setting, read on each call).</summary>
        internal static void ServerClockAt(int time)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", (time - (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()).ToString());
        }

        /// <summary>
        /// What the start sets up for the contest job: app.db from the CSVs, user.db, the services
        /// of GameController.Init and a tested connection; the server stand-in keeps its contest
        /// entries in a new folder.
        /// </summary>
        internal static GameController Boot(out UserDataService userData, out DatabaseManager db)
        {
            string data = Path.Combine(Path.GetTempPath(), "contest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Server.WithState(() => { Environment.SetEnvironmentVariable("GAME_SERVER_DATA", Path.Combine(data, "server")); return 0; });
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.EvdaFen))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.EvdaFen, new EvdaFenApplicationDetails
                {
                    AppCode = "omg",
                    ApplicationVersion = "1.4.2",
                    AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
                });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<StatisticsService>(new StatisticsService(new IStatisticsCollectable[0], new IEventLoggable[0], null));
            // What the app delegate and the start screen set up: the transaction logs and the stat logger.
            string logPath = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logPath + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logPath + "GemTransactionLog.dk");
            AppDelegate.TimeLog = new AppDelegate.TransactionLog("TimeLog", logPath + "TimeLog.dk");
            foreach (var log in new[] { AppDelegate.CoinLog, AppDelegate.GemLog, AppDelegate.TimeLog })
                log.Init();
            var user = userData = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton<UserDataService>(userData);
            db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; user.Connection = c; };
            db.Connect();
            db.Upgrade(new List<int>());
            var game = new GameObject("GameController").AddComponent<GameController>();
            game.TileController = new GameObject("TileController").AddComponent<TileController>();
            if (UnityEngine.Object.FindObjectOfType<CloseUpCameraController>() == null)
                new GameObject("CloseUpCameraController").AddComponent<CloseUpCameraController>().Camera = new GameObject("Camera").AddComponent<Camera>();
            if (OmgGoogleAnalyticsService.Instance == null)
                new GameObject("GoogleAnalytics").AddComponent<OmgGoogleAnalyticsService>();
            game.Init(userData);
            userData.Init();
            HttpRequest.Init();
            WaitFor(() => HttpRequest.IsInternetConnectionTested && HttpRequest.IsInternetConnectionAvailable);
            // The server's clock a day into the contest's entry, whatever the calendar says.
            ServerClockAt(game.ContestService.ContestDictionary.Values.Single().StartTimestamp + 86400);
            return game;
        }

        // Contests through ContestService as the game joins it (app.db from the CSVs, user.db, the
        // services of GameController.Init): the current contest's requirement (two Basic Line items
        // worn) blocks entry until the outfit meets it; the player enters, votes on two others'
        // entries once the server's clock has passed the entry's end, and once it has passed the
        // voting's too syncs, gets the results and collects the rewards into user.db, once.
        [Fact]
        public void PlayerEntersVotesAndCollectsTheRewardOnce()
        {
            UserDataService userData;
            DatabaseManager db;
            var game = Boot(out userData, out db);
            var contests = game.ContestService;
            var contest = contests.ContestDictionary.Values.Single();
            Assert.Equal(30001, contest.ContestId);
            bool? done = null;
            contests.InitUpdate((ok, code) => done = ok);
            WaitFor(() => done != null);
            Assert.True(done);

            // The requirement, checked against the outfit: the starting outfit holds one Basic Line
            // item (101), wearing a second one (109) meets it (what CanSubmit reads before the snapshot).
            var requirements = game.ContestRequirementService;
            requirements.SetActiveContest(contest.ContestId);
            Assert.False(requirements.CurrentContestRequirements.Single().IsMetRequirement);
            userData.AddUserUnlockItem("item", 109);
            userData.AddUserWormItem(userData.GetUserCharacterByCharacterId(1).UserCharacterId, 109);
            requirements.SetActiveContest(contest.ContestId);
            Assert.True(requirements.CurrentContestRequirements.Single().IsMetRequirement);

            // Two others enter through the contest calls; the player enters with a snapshot.
            Func<string, int> other = device => int.Parse((string)((Hashtable)Call((ws, h) => ws.ActionSubmitContest(contest.ContestId, device, 0,
                Convert.ToBase64String(new Texture2D(8, 8).EncodeToJPG()), "Android", "evdafen", 0, "{\"json\":[],\"solvavo\":[Tops_1002],\"gem\":0,\"coin\":0}", h))["data"])["server_record_id"]);
            int x = other("dev-x"), y = other("dev-y");
            // A new player starts with no key (INIT_KEY); the entry key comes as a key purchase brings it.
            userData.EarnKey(1);
            int keys = userData.UserData.UserKey;
            done = null;
            Assert.True(contests.SubmitSnapshot(contest, new Texture2D(64, 64), true, (ok, code) => done = ok));
            WaitFor(() => done != null);
            Assert.True(done);
            Assert.Equal(keys - contest.ReqKey, userData.UserData.UserKey);
            int mine = contests.GetUserContest(contest.ContestId).ServerRecordId;

            // An hour after the entry closed the player votes on the pair offered, the others'
            // entries with their pictures.
            ServerClockAt(contest.EndTimestamp + 3600);
            int first = 0, second = 0;
            byte[] picture = null;
            contests.GetVotingList(contest, (id1, raw1, id2, raw2) => { first = id1; second = id2; picture = raw1; }, code => first = -1, final => { }, false, false);
            WaitFor(() => first != 0);
            Assert.Equal(new[] { x, y }, new[] { first, second }.OrderBy(i => i));
            Assert.NotEmpty(picture);
            Hashtable won = null;
            contests.Vote(contest, first, second, (w, l, finished) => won = w, code => won = new Hashtable(), false, true);
            WaitFor(() => won != null);
            Assert.Equal(first.ToString(), won["record_id"]);
            Call((ws, h) => ws.ActionVote(contest.ContestId, "dev-x", x, mine, y, "Android", "evdafen", 0, 0, h));
            Call((ws, h) => ws.ActionVote(contest.ContestId, "dev-y", y, mine, x, "Android", "evdafen", 0, 0, h));

            // The voting ends (48 hours after the entry): the sync lists it finished, the results
            // rank the player first.
            ServerClockAt(contest.EndTimestamp + 48 * 3600);
            done = null;
            contests.InitUpdate((ok, code) => done = ok);
            WaitFor(() => done != null);
            Assert.Contains(contest.ContestId, contests.FinishedContestIdList);
            done = null;
            contests.UpdateContestAndTopTen(contest, (ok, code) => done = ok);
            WaitFor(() => done != null);
            var entry = contests.GetUserContest(contest.ContestId);
            Assert.Equal(1, entry.Ranking);
            Assert.Equal(3, entry.TotalUser);
            Assert.Equal(mine, contests.GetTopTenList(contest)[0].RecordId);

            // Rewards: the participant's coins, the top tier's gems and the great result's item, once.
            int coins = userData.UserData.UserCoin, gems = userData.UserData.UserGem;
            int? failure = null;
            contests.GetReward(contest, (ok, code) => failure = ok ? 0 : code);
            WaitFor(() => failure != null);
            Assert.Equal(0, failure);
            Assert.Equal(coins + contests.GetParticipantRewardBasedOnLevel(contest.RewardParticipantValue), userData.UserData.UserCoin);
            Assert.Equal(gems + contest.TopHighGems, userData.UserData.UserGem);
            Assert.True(userData.HasUserUnlockItem("item", contest.RewardGreatValue));
            int rewardedCoins = userData.UserData.UserCoin;
            failure = null;
            contests.GetReward(contest, (ok, code) => failure = ok ? 0 : code);
            WaitFor(() => failure != null);
            Assert.Equal(4, failure);
            Assert.Equal(gems + contest.TopHighGems, userData.UserData.UserGem);
            Assert.Equal(rewardedCoins, userData.UserData.UserCoin);
            db.Disconnect();
            using (var saved = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("user.db"), false))
            {
                Assert.Equal(gems + contest.TopHighGems, saved.Table<UserData>().First().UserGem);
                Assert.Equal(rewardedCoins, saved.Table<UserData>().First().UserCoin);
                Assert.Equal(1, saved.Table<UserContest>().First().Rewarded);
            }
        }

        /// <summary>The player's answers to alerts: each alert waits until the test taps its button.</summary>
        class Alerts : IMvxUserInteraction
        {
            public readonly List<KeyValuePair<Alert, Action<Alert>>> Shown = new List<KeyValuePair<Alert, Action<Alert>>>();
            public bool IsAlertExist { get { return Shown.Count > 0; } }
            public void ShowAlert<TView>(Alert alert, Action<Alert> onClose) { Shown.Add(new KeyValuePair<Alert, Action<Alert>>(alert, onClose)); }
            public string Tap()
            {
                var last = Shown[Shown.Count - 1];
                Shown.RemoveAt(Shown.Count - 1);
                last.Key.Confirmed = true;
                last.Value(last.Key);
                return last.Key.Title;
            }
        }

        // Contests through the contest screen (ContestViewModel) as the main menu opens it: the
        // current contest is listed with its requirement; entry needs a key and opens the dress-up,
        // whose unmet requirement (counted on the contest indicator) holds the entry back until the
        // outfit meets it; after the entry closes the vote tab's timer runs and the player votes on
        // the others' entries (one round skipped) to the voting cap and gets the voting reward; once
        // the contest has finished the results show the player's entry as the winner, with its
        // outfit's items, and collecting grants the rewards into user.db, once.
        [Fact]
        public void ContestScreenShowsEntersVotesAndCollectsTheResult()
        {
            UserDataService userData;
            DatabaseManager db;
            var game = Boot(out userData, out db);
            var contests = game.ContestService;
            var contest = contests.ContestDictionary.Values.Single();
            // The main menu's parts that the contest screen uses: the state service, the alerts, the
            // bundle service and the status bar. The menu itself stays unbuilt: its constructor loads
            // the shop, which needs the boot scene's objects (the player's part); the screen only
            // hands it the voting ticket bonus.
            Mvx.RegisterSingleton<StateService>(new StateService());
            var alerts = new Alerts();
            Mvx.RegisterSingleton<IMvxUserInteraction>(alerts);
            Setup.PreRegisterSocialMediaService();
            game.OmgBundleUpdateService = new OmgBundleUpdateService();
            game.OmgBundleUpdateService.Init();
            game.MainMenuViewModel = (MainMenuViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MainMenuViewModel));
            new StatusBarViewModel(game.MainMenuViewModel);
            var states = new List<ChangeStateBaseParameter>();
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<ChangeStateMessage>(m => states.Add(m.Param));
            var screen = new ContestViewModel(userData);
            screen.Init();

            // The challenge shortcut opens the Enter tab on the contest with its requirement.
            screen.OnEnter(contest.ContestId);
            WaitFor(() => screen.State == ContestViewModel.ContestViewState.MainMenu);
            Assert.Equal(ContestViewModel.MainMenuTag.Enter, screen.MainTag);
            Assert.Equal("City Walk", screen.MainMenuContestList.Single().Contest.Title);
            Assert.Equal(ContestViewModel.ContestStateIndex.CanFirstTimeEnter, screen.ContestState);
            Assert.Single(screen.Collection);

            // No key: the not-enough-keys panel; with one, entering opens the dress-up for the
            // contest, whose requirement the starting outfit does not meet until a second item is worn.
            screen.EnterContestCommand.Execute(null);
            Assert.True(screen.ShowNotEnoughKeysAlert);
            userData.EarnKey(1);
            screen.EnterContestCommand.Execute(null);
            var dressup = Assert.IsType<ChangeToDressUpStateParameter>(states.Last());
            Assert.Equal(contest.ContestId, dressup.ContestId);
            var requirements = game.ContestRequirementService;
            var indicator = game.StatusBarViewModel.ContestIndicatorViewModel;
            WaitFor(() => indicator.StatusMessage == "0 of 1");
            Assert.False(requirements.CurrentContestRequirements.All(r => r.IsMetRequirement));
            userData.AddUserUnlockItem("item", 109);
            userData.AddUserWormItem(userData.GetUserCharacterByCharacterId(1).UserCharacterId, 109);
            requirements.OnStaffDressupChanged();
            WaitFor(() => indicator.StatusMessage == "1 of 1" && indicator.ShowTick);
            Assert.True(requirements.CurrentContestRequirements.All(r => r.IsMetRequirement));
            // The dress-up submits the snapshot (its ContestSubmitCommand's call).
            bool? done = null;
            Assert.True(contests.SubmitSnapshot(contest, new Texture2D(64, 64), true, (ok, code) => done = ok));
            WaitFor(() => done != null);
            Assert.True(done);
            Assert.Equal(0, userData.UserData.UserKey);
            int mine = contests.GetUserContest(contest.ContestId).ServerRecordId;
            screen.OnEnter(contest.ContestId);
            WaitFor(() => screen.State == ContestViewModel.ContestViewState.MainMenu);
            Assert.Equal(ContestViewModel.ContestStateIndex.AlreadySubmit, screen.ContestState);

            // Two others enter; the entry closes: the Vote tab lists the contest in voting.
            Func<string, int> other = device => int.Parse((string)((Hashtable)Call((ws, h) => ws.ActionSubmitContest(contest.ContestId, device, 0,
                Convert.ToBase64String(new Texture2D(8, 8).EncodeToJPG()), "Android", "evdafen", 0, "{\"json\":[],\"solvavo\":[Tops_1002],\"gem\":0,\"coin\":0}", h))["data"])["server_record_id"]);
            int x = other("dev-x"), y = other("dev-y");
            ServerClockAt(contest.EndTimestamp + 3600);
            screen.OnEnter();
            WaitFor(() => screen.State == ContestViewModel.ContestViewState.MainMenu);
            Assert.Equal(ContestViewModel.MainMenuTag.Vote, screen.MainTag);
            Assert.True(screen.CanVote);
            // The vote timer runs: no votes yet an hour after the entry closed, the longest voting (48 hours) is left.
            var row = screen.MainMenuContestList.Single();
            WaitFor(() => row.RemainTime > 0);
            Assert.InRange(row.RemainTime, 46 * 3600, 48 * 3600);

            // Voting: the round offers the others' two entries with their pictures; skipped, the pair
            // is offered again, voted on, the chosen one scores above the other; with no pair left
            // the player is told that voting is complete and gets the voting reward.
            int coins = userData.UserData.UserCoin;
            screen.BeginVoteCommand.Execute(null);
            foreach (bool skip in new[] { true, false })
            {
                WaitFor(() => screen.State == ContestViewModel.ContestViewState.Vote && screen.Vot1RawData != null && screen.Vot2RawData != null);
                (skip ? screen.SkipVoteCommand : screen.Vot1Command).Execute(null);
                WaitFor(() => screen.VoteIndex == (skip ? 2 : 1));
                screen.NextVote();
            }
            Assert.Equal(new[] { "Score 83%", "Score 50%" }, new[] { screen.Vote1ResultString, screen.Vote2ResultString });
            WaitFor(() => alerts.IsAlertExist);
            Assert.Equal("Voting completed", alerts.Tap());
            Assert.True(screen.ShowVoteReward);
            Assert.Equal(coins + screen.FinalVotingRewardCoin, userData.UserData.UserCoin);
            Assert.Equal(contest.RewardKey, userData.UserData.UserKey);
            screen.VoteRewardOkCommand.Execute(null);
            for (int i = 0; i < 3; i++)
            {
                Call((ws, h) => ws.ActionVote(contest.ContestId, "dev-x", x, mine, y, "Android", "evdafen", 0, 0, h));
                Call((ws, h) => ws.ActionVote(contest.ContestId, "dev-y", y, mine, x, "Android", "evdafen", 0, 0, h));
            }

            // The voting ends: the results show the player's entry as the winner.
            ServerClockAt(contest.EndTimestamp + 48 * 3600);
            screen.OnEnter();
            WaitFor(() => screen.State == ContestViewModel.ContestViewState.MainMenu);
            Assert.Equal("Available Soon", alerts.Tap());
            screen.ResultCommand.Execute(null);
            WaitFor(() => screen.ResultSelectState == ContestViewModel.ResultSelectContestState.LoadImageFinish);
            Assert.Equal(mine.ToString(), screen.RecordId);
            Assert.Equal("Rank 1", screen.ResultRank);
            Assert.Contains("109", screen.ItemList.Split(','));

            // Collecting on the Joined tab: the participant's coins, the top tier's gems and the
            // great result's item, once.
            screen.JoinedResultCommand.Execute(null);
            WaitFor(() => screen.ResultSelectState == ContestViewModel.ResultSelectContestState.LoadImageFinish);
            Assert.True(screen.ShowCollectBtn);
            coins = userData.UserData.UserCoin;
            int gems = userData.UserData.UserGem;
            screen.CollectCommand.Execute(null);
            WaitFor(() => screen.ResultSelectState == ContestViewModel.ResultSelectContestState.FinishGetReward);
            Assert.Equal("Reward!", alerts.Tap());
            Assert.Equal(coins + contests.GetParticipantRewardBasedOnLevel(contest.RewardParticipantValue), userData.UserData.UserCoin);
            Assert.Equal(gems + contest.TopHighGems, userData.UserData.UserGem);
            Assert.True(userData.HasUserUnlockItem("item", contest.RewardGreatValue));
            Assert.False(screen.ShowCollectBtn);
            screen.CollectCommand.Execute(null);
            Assert.Equal(gems + contest.TopHighGems, userData.UserData.UserGem);
            db.Disconnect();
            using (var saved = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("user.db"), false))
                Assert.Equal(gems + contest.TopHighGems, saved.Table<UserData>().First().UserGem);
            token.Dispose();
        }

        // Contests from the main menu (one boot a process): the result popup shows the player's and the
        // winner's pictures in the contest's layout; collecting closes it and destroys the textures made
        // for them. The servers' configuration offers the winner items; the winning entry's items (a top
        // and a skirt) are listed, each with its price: the top, today's daily special, at its design
        // cost of 50 less the day's discount.
        [Fact]
        public void TheResultPopupDestroysItsPicturesAndTheWinnerItemsPanelListsTheItemsWithTheirPrices()
        {
            BootTests.InProcess(Path.Combine(Path.GetTempPath(), "winner-" + Guid.NewGuid().ToString("N")), menu =>
            {
                var contests = GameController.Instance.ContestService;
                var contest = contests.ContestDictionary.Values.Single();
                var mine = contests.UserContestDictionary[contest.ContestId] = new UserContest { ContestId = contest.ContestId, Ranking = 2, TotalUser = 10, Rewarded = 1 };
                byte[] picture = new Texture2D(8, 8).EncodeToPNG();
                contests.ContestResultPopupDataQueue.Add(new ContestService.ResultPopupData { Contest = contest, UserContest = mine, RewardItem = menu.ViewModel.UserDataService.GetItem(109),
                    WinnerData = new ContestService.TopTenData { Rank = 1, Score = 100 }, UserSubmittedImageRaw = picture, WinnerImageRaw = picture });
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                menu.ViewModel.DoPopup();
                var popup = BootTests.Shown<ContestResultPanelView>();
                var pictures = contest.IsBoutiqueContest ? new[] { popup.UserSubmitedBoutiqueImage.mainTexture, popup.WinnerBoutiqueImage.mainTexture }
                    : new[] { popup.UserSubmitedFashionImage.mainTexture, popup.WinnerFashionImage.mainTexture };
                Assert.All(pictures, t => Assert.Equal(8, t.width));
                popup.ViewModel.CollectRewardCommand.Execute(null);
                WaitFor(() => UnityEngine.Object.FindObjectOfType<ContestResultPanelView>() == null);
                Assert.All(pictures, t => Assert.False((bool)t));
                Assert.True(GameController.Instance.EnableContestWinnerItem);
                menu.ViewModel.ContestViewModel.ItemList = "102,109";
                menu.ViewModel.ContestViewModel.ShowWinnerItemsPanelCommand.Execute(null);
                WinnerItemsPanelView panel = BootTests.Shown<WinnerItemsPanelView>();
                var cells = panel.CollectionView.GetComponentsInChildren<WinnerItemsElementView>();
                Assert.Equal(new[] { "White Blouse", "Denim Skirt" }, cells.Select(c => c.InfoName.text));
                var onSale = Mathf.RoundToInt(50 * (1 - GameController.Instance.UserDataService.GetDiscountPercent(cells[0].ViewModel.DressupObject)));
                Assert.Equal(new[] { onSale.ToString(), "19" }, cells.Select(c => c.PriceLabel.text));
            });
        }

        // The requirement panel lists each requirement of the active contest; an item condition
        // naming an item that the content lacks shows the question mark.
        [Fact]
        public void TheRequirementPanelListsARequirementWhoseItemIsUnknown()
        {
            UserDataService userData;
            DatabaseManager db;
            var game = Boot(out userData, out db);
            var requirements = game.ContestRequirementService;
            requirements.SetActiveContest(game.ContestService.ContestDictionary.Values.Single().ContestId);
            requirements.CurrentContestRequirements.Add(Requirement("SpecificItem", 99999));
            var panel = new ContestRequirementPanelViewModel(userData);
            panel.Init(new ContestRequirementPanelViewModel.Parameters { Type = ContestIndicatorPosition.Boutique });
            Assert.Equal(requirements.CurrentContestRequirements.Count, panel.Collection.Count);
            Assert.Equal("question_mark", panel.Collection.Last().TaskImageName);
            db.Disconnect();
        }

        // The vote timer: the voting length grows with the time since the entry closed and shrinks
        // as entries get votes, held between 12 and 48 hours (18 for a daily contest), in the early
        // round while 40 hours or more remain, fixed from the first look on; the label shows up to
        // three parts, "Soon" at zero.
        [Fact]
        public void VoteTimerRunsForTheLengthTheVotesSoFarGive()
        {
            const int end = 1000000;
            var text = new ContestVoteTimerTextConverter();
            Func<object, string> label = seconds => (string)text.Convert(seconds, typeof(string), 3, System.Globalization.CultureInfo.InvariantCulture);
            Func<string, float, int, ContestElementViewModel> voting = (type, averageVotes, sinceEnd) =>
            {
                var row = new ContestElementViewModel(new Contest { ContestType = type, StartTimestamp = 0, EndTimestamp = end, AverageVotedCount = averageVotes }, null, null);
                row.UpdateInEnter(end + sinceEnd);
                row.UpdateInVote(end + sinceEnd);
                return row;
            };
            var busy = voting("sn_fashion", 50, 3600);
            Assert.Equal(ContestElementViewModel.ContestState.Voting, busy.ContestNowState);
            Assert.Equal(11 * 3600, busy.RemainTime);
            Assert.False(busy.InVotingEarlylRound);
            Assert.Equal("11h0m0s", label(busy.RemainTime));
            var quiet = voting("sn_fashion", 0, 7200);
            Assert.Equal(46 * 3600, quiet.RemainTime);
            Assert.True(quiet.InVotingEarlylRound);
            Assert.Equal("1d22h0m", label(quiet.RemainTime));
            quiet.UpdateInVote(end + 7200 + 60);
            Assert.Equal("1d21h59m", label(quiet.RemainTime));
            Assert.Equal(16 * 3600, voting(Contest.DailyContest, 0, 7200).RemainTime);
            quiet.UpdateInVote(end + 49 * 3600);
            Assert.Equal(0, quiet.RemainTime);
            Assert.Equal("Soon", label(quiet.RemainTime));
        }

        // The reward grant by result: rank 1 scores 100; the participant's coins from the
        // participant score up; gems of the first rank tier the rank falls in, else the good reward
        // from the good score; the great item from the great score (once had, not again); nothing
        // below the participant score; the result is marked rewarded.
        [Fact]
        public void RewardsFollowTheRankAndScore()
        {
            UserDataService userData;
            DatabaseManager db;
            var game = Boot(out userData, out db);
            var contests = game.ContestService;
            Assert.Equal(100, ContestService.GetScore(1, 10, 40));
            Assert.Equal(94, ContestService.GetScore(5, 50, 40));
            Assert.Equal(40, ContestService.GetScore(10, 10, 40));
            int id = 39000;
            Func<int, int, int[]> grant = (rank, total) =>
            {
                var c = new Contest { ContestId = ++id, ContestType = "sn_fashion", BasePercent = 40, ParticipantResultPercent = 50, GoodResultPercent = 70, GreatResultPercent = 90,
                    RewardParticipantType = "coin", RewardParticipantValue = 100, RewardGoodType = "gem", RewardGoodValue = 2, RewardGreatType = "item", RewardGreatValue = 1006,
                    TopHighValue = 1, TopMidValue = 3, TopLowValue = 5, TopHighGems = 30, TopMidGems = 20, TopLowGems = 10 };
                // A result made on the device (no server record), granted as a collected one is.
                contests.UserContestDictionary[c.ContestId] = new UserContest { ContestId = c.ContestId, ServerRecordId = -1000, Ranking = rank, TotalUser = total };
                int coins = userData.UserData.UserCoin, gems = userData.UserData.UserGem;
                bool item = userData.HasUserUnlockItem("item", 1006);
                contests.GetReward(c, (ok, code) => Assert.True(ok));
                return new[] { userData.UserData.UserCoin - coins, userData.UserData.UserGem - gems, !item && userData.HasUserUnlockItem("item", 1006) ? 1 : 0, contests.GetUserContest(c.ContestId).Rewarded };
            };
            int participant = contests.GetParticipantRewardBasedOnLevel(100);
            Assert.Equal(new[] { 0, 0, 0, 1 }, grant(90, 100));            // score 46: nothing
            Assert.Equal(new[] { participant, 2, 0, 1 }, grant(20, 100));  // score 88: participant and good
            Assert.Equal(new[] { participant, 10, 0, 1 }, grant(5, 10));   // score 70, lowest tier
            Assert.Equal(new[] { participant, 20, 1, 1 }, grant(3, 100));  // score 99, middle tier, great item
            Assert.Equal(new[] { participant, 30, 0, 1 }, grant(1, 100));  // the item is had already
            db.Disconnect();
        }

        class Asset : IAssetTag
        {
            public int BrandId { get; set; }
            public int CollectionId { get; set; }
            public int DealId { get; set; }
            public int TypeId { get; set; }
            public int ParentTypeId { get; set; }
            public int SpecificId { get; set; }
            public int MetaCategoryId { get; set; }
            public int ColorTagId1 { get; set; }
            public int ColorTagId2 { get; set; }
            public int ColorTagId3 { get; set; }
            public int FeatureTagId1 { get; set; }
            public int FeatureTagId2 { get; set; }
            public int FeatureTagId3 { get; set; }
            public int FeatureTagId4 { get; set; }
            public int FeatureTagId5 { get; set; }
            public int FeatureTagId6 { get; set; }
            public bool IsAwardItem { get; set; }
            public bool IsUsedItem { get; set; }
            public int LastSubmitedContestId { get; set; }
        }

        static ContestRequirement Requirement(string label, int value, int quantity = 1, int valueOr = 0)
        {
            return new ContestRequirement { ContestId = 30001, Quantity = quantity, AllowReuse = true,
                Conditions = new List<ContestRequirementContent> { new ContestRequirementContent { Label = label, IntValue = value, IntValueOr = valueOr } } };
        }

        // The requirement rules (ContestRequirementChecker itself holds none; ContestRequirementService
        // checks): each condition label met and unmet by an outfit or boutique asset, the "or" value,
        // the meta category, the quantity (-1: none allowed), unique items and reuse of a used item.
        [Fact]
        public void RequirementsAreMetOnlyByMatchingAssets()
        {
            var rules = new ContestRequirementService(null, null);
            var dress = new Asset { BrandId = 1, CollectionId = 2, DealId = 3, SpecificId = 101, TypeId = 5, ParentTypeId = 4, MetaCategoryId = 1,
                ColorTagId2 = 7, FeatureTagId6 = 8, IsAwardItem = true };
            var sofa = new Asset { SpecificId = 301, MetaCategoryId = 3 };
            var floor = new Asset { SpecificId = 401, TypeId = 9 };
            var wall = new Asset { SpecificId = 501, TypeId = 10 };
            var plain = new Asset { SpecificId = 102, MetaCategoryId = 1 };
            foreach (var rule in new[] { Tuple.Create("Brand", 1, dress), Tuple.Create("Collection", 2, dress), Tuple.Create("Deal", 3, dress),
                Tuple.Create("SpecificItem", 101, dress), Tuple.Create("Type", 4, dress), Tuple.Create("Color", 7, dress), Tuple.Create("feature", 8, dress),
                Tuple.Create("AwardItem", 0, dress), Tuple.Create("Furniture", 301, sofa), Tuple.Create("FloorTile", 401, floor), Tuple.Create("Wallpaper", 501, wall) })
            {
                Assert.True(rules.IsMeetRequirement(Requirement(rule.Item1, rule.Item2), new IAssetTag[] { rule.Item3 }), rule.Item1);
                Assert.False(rules.IsMeetRequirement(Requirement(rule.Item1, rule.Item2), new IAssetTag[] { plain }), rule.Item1);
            }
            Assert.False(rules.IsMeetRequirement(Requirement("Furniture", 101), new IAssetTag[] { dress }));
            Assert.True(rules.IsMeetRequirement(Requirement("Brand", 9, 1, 1), new IAssetTag[] { dress }));

            var topsOnly = Requirement("Brand", 1);
            topsOnly.MetaCategoryId = 3;
            Assert.False(rules.IsMeetRequirement(topsOnly, new IAssetTag[] { dress }));
            Assert.False(rules.IsMeetRequirement(Requirement("Brand", 1, 2), new IAssetTag[] { dress }));
            Assert.True(rules.IsMeetRequirement(Requirement("Brand", 1, 2), new IAssetTag[] { dress, dress }));
            var unique = Requirement("Brand", 1, 2);
            unique.NeedUnique = true;
            Assert.False(rules.IsMeetRequirement(unique, new IAssetTag[] { dress, dress }));
            Assert.True(rules.IsMeetRequirement(Requirement("Brand", 1, -1), new IAssetTag[] { plain }));
            Assert.False(rules.IsMeetRequirement(Requirement("Brand", 1, -1), new IAssetTag[] { dress }));
            var fresh = Requirement("Brand", 1);
            fresh.AllowReuse = false;
            dress.IsUsedItem = true;
            dress.LastSubmitedContestId = 29999;
            Assert.False(rules.IsMeetRequirement(fresh, new IAssetTag[] { dress }));
            dress.LastSubmitedContestId = 30001;
            Assert.True(rules.IsMeetRequirement(fresh, new IAssetTag[] { dress }));
        }

    }
}
