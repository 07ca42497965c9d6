using System;
using System.Collections;
using System.IO;
using System.Linq;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Net;
using System.Threading;
using EvdaFen.Net.Datamodel;
using EvdaFen.Threading;
using GameServerStandIn;
using SellaZo.WebService;
using UnityEngine;
using Xunit;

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

        static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        // The contest calls as ContestService makes them: three devices enter, a fourth votes on the
        // pairs it is offered (never its own entry), the results rank by votes, and once the contest
        // has finished each entry collects its reward once.
        [Fact]
        public void EntriesAreVotedRankedAndRewardedOnce()
        {
            const int contest = 9001;
            Func<string, int> enter = device =>
            {
                var entered = Call((ws, h) => ws.ActionSubmitContest(contest, device, 0, Convert.ToBase64String(new byte[] { 1, 2, 3 }), "Android", "evdafen", 0, "{\"json\":[]}", h));
                Assert.Equal("1", entered["success"]);
                return int.Parse((string)((Hashtable)entered["data"])["server_record_id"]);
            };
            int a = enter("dev-a"), b = enter("dev-b"), c = enter("dev-c");

            var pair = Call((ws, h) => ws.ActionGetVotingList(contest, "dev-a", a, "Android", "evdafen", 0, 0, h));
            Assert.Equal("1", pair["success"]);
            Assert.DoesNotContain(a.ToString(), new[] { ((Hashtable)pair["vote1"])["record_id"], ((Hashtable)pair["vote2"])["record_id"] });

            Assert.Equal("0", Call((ws, h) => ws.ActionVote(contest, "dev-a", a, a, b, "Android", "evdafen", 0, 0, h))["success"]);
            var vote = Call((ws, h) => ws.ActionVote(contest, "dev-a", a, c, b, "Android", "evdafen", 0, 0, h));
            Assert.Equal("100", ((Hashtable)vote["winner"])["ratio"]);
            Call((ws, h) => ws.ActionVote(contest, "dev-b", b, c, a, "Android", "evdafen", 0, 0, h));
            Assert.Equal("3", Call((ws, h) => ws.ActionGetReward(contest, c, "Android", "evdafen", 0, h))["error_code"]);

            Server.WithState(() => { Contests.Finish(contest); return 0; });
            Assert.Equal("0", Call((ws, h) => ws.ActionVote(contest, "dev-a", a, b, c, "Android", "evdafen", 0, 0, h))["success"]);
            var top = Call((ws, h) => ws.ActionGetTopTen(contest, b, "Android", "evdafen", 0, 0, h));
            Assert.Equal("3", top["total_user"]);
            Assert.Equal("3", top["rank"]);
            Assert.Equal(c.ToString(), ((Hashtable)((ArrayList)top["top_ten"])[0])["record_id"]);

            var sync = Call((ws, h) => ws.ActionUpdateContest("dev-c", c, 0, 0, "Android", "evdafen", 0, h));
            Assert.Contains(contest.ToString(), ((ArrayList)((Hashtable)sync["contest_data"])["finished_list"]).Cast<string>());
            var reward = Call((ws, h) => ws.ActionGetReward(contest, c, "Android", "evdafen", 0, h));
            Assert.Equal("1", ((Hashtable)reward["data"])["rewarded"]);
            Assert.Equal("4", Call((ws, h) => ws.ActionGetReward(contest, c, "Android", "evdafen", 0, h))["error_code"]);
        }
        // Job 13 through ContestService as the game joins it: app.db from the CSVs with user.db
        // attached, the current contest, then the sync with the stand-in.
        [Fact]
        public void ContestServiceFindsTheContestAndSyncs()
        {
            string data = Path.Combine(Path.GetTempPath(), "contest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", AssetsDir());
            StoragePath.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.EvdaFen))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.EvdaFen, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            var userData = new UserDataService();
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; userData.Connection = c; };
            db.Connect();
            db.Upgrade(new System.Collections.Generic.List<int>());
            var game = new GameObject("GameController").AddComponent<GameController>();
            game.TileController = new GameObject("TileController").AddComponent<TileController>();
            game.Init(userData);
            var contests = game.ContestService;
            var contest = contests.ContestDictionary.Values.Single();
            Assert.Equal(30001, contest.ContestId);

            HttpRequest.Init();
            WaitFor(() => HttpRequest.IsInternetConnectionTested && HttpRequest.IsInternetConnectionAvailable);
            bool? synced = null;
            contests.InitUpdate((ok, code) => synced = ok);
            WaitFor(() => synced != null);
            Assert.True(synced);
            db.Disconnect();
        }

        static string AssetsDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets", "Project", "CSV")))
                    return Path.Combine(dir.FullName, "src", "Assets");
            throw new DirectoryNotFoundException("src/Assets/Project/CSV");
        }
    }
}
