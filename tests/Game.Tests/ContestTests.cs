using System;
using System.Collections;
using System.Linq;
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
            var until = DateTime.Now.AddSeconds(20);
            while (answer == null && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.NotNull(answer);
            return answer;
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
    }
}
