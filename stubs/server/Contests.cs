// Stand-in for the game's contest server: entries, pairs to vote on, votes, top ten, rewards.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public static class Contests
    {
        const string Contest = "Omg_ContestSystem.";

        /// <summary>One entry of a device in a contest; ServerRecordId is its place in the list plus one.</summary>
        public class Entry
        {
            public int ContestId, RecordId, SubmittedCount, Wins, Losses, Rewarded, LastUpdate;
            public string Device, ImagePath, Meta;
        }

        public static readonly List<Entry> Entries = new List<Entry>();
        /// <summary>Votes cast: contest, voting device, winner and loser record ids.</summary>
        public static readonly List<Tuple<int, string, int, int>> Votes = new List<Tuple<int, string, int, int>>();
        /// <summary>Contests whose voting is over: their results stand and rewards can be collected.</summary>
        public static readonly HashSet<int> Finished = new HashSet<int>();
        static int finishedUpdate;
        /// <summary>Seconds the contest server's clock stands ahead of the machine's (behind when negative): a test sets the contest's time instead of waiting for it.</summary>
        public static int ClockAhead;

        static DomainModels.Action Act(Func<GameServer, Dictionary<string, JToken>, JToken> answer, params string[] names)
        {
            return new DomainModels.Action { ArgumentNames = names, Answer = (server, args) => server.WithState(() => answer(server, args)) };
        }

        static string Str(JToken token) { return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString(); }
        static int Int(JToken token) { int i; return int.TryParse(Str(token), out i) ? i : 0; }
        static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockAhead; }
        static JObject Fail(int code) { return new JObject { ["success"] = "0", ["error_code"] = code.ToString() }; }

        static JObject Record(Entry e)
        {
            return new JObject { ["contest_id"] = e.ContestId.ToString(), ["server_record_id"] = e.RecordId.ToString(), ["submitted_count"] = e.SubmittedCount.ToString(),
                ["submitted_path"] = e.ImagePath, ["rewarded"] = e.Rewarded.ToString(), ["user_last_update"] = e.LastUpdate.ToString(), ["meta"] = e.Meta };
        }

        /// <summary>A contest's entries by rank: more wins first, then fewer losses, then who entered first.</summary>
        static List<Entry> Ranked(int contestId)
        {
            return Entries.Where(e => e.ContestId == contestId).OrderByDescending(e => e.Wins).ThenBy(e => e.Losses).ThenBy(e => e.RecordId).ToList();
        }

        static Entry Find(JToken recordId) { int id = Int(recordId); return id > 0 && id <= Entries.Count ? Entries[id - 1] : null; }

        static JObject Ratio(Entry e) { return new JObject { ["record_id"] = e.RecordId.ToString(), ["ratio"] = (e.Wins * 100 / Math.Max(1, e.Wins + e.Losses)).ToString() }; }

        /// <summary>A vote or a skip: the pair must be two other entries of an open contest; a vote counts a win and a loss.</summary>
        static JToken Vote(Dictionary<string, JToken> args, bool counts)
        {
            int contestId = Int(args["contest_id"]);
            Entry winner = Find(args["winner"]), loser = Find(args["loser"]), own = Find(args["record_id"]);
            if (Finished.Contains(contestId)) return Fail(2);
            if (winner == null || loser == null || winner == loser || winner.ContestId != contestId || loser.ContestId != contestId || winner == own || loser == own) return Fail(1);
            if (counts)
            {
                winner.Wins++;
                loser.Losses++;
                Votes.Add(Tuple.Create(contestId, Str(args["device_unqiue_id"]), winner.RecordId, loser.RecordId));
            }
            return new JObject { ["success"] = "1", ["winner"] = Ratio(winner), ["loser"] = Ratio(loser), ["vote_finished"] = "0" };
        }

        public static void Register()
        {
            // Sync: finished contests since the client's last sync and the device's changed records.
            DomainModels.Actions[Contest + "actionUpdateContest"] = Act((server, args) =>
            {
                var device = Str(args["device_unqiue_id"]);
                int since = Int(args["userRecordLatestUpdate"]);
                return new JObject
                {
                    ["success"] = "1", ["server_timestamp"] = Now().ToString(),
                    ["contest_data"] = new JObject { ["latest_update"] = finishedUpdate.ToString(), ["finished_list"] = new JArray(Finished.Select(id => id.ToString())) },
                    // Contests with entries still open to votes, with the votes an entry has had on average.
                    ["voting_contest_data"] = new JObject { ["voting_list"] = new JArray(Entries.Where(e => !Finished.Contains(e.ContestId)).GroupBy(e => e.ContestId).Select(g => new JObject {
                        ["contest_id"] = g.Key.ToString(), ["final_round_started"] = "false",
                        ["average_voted_count"] = g.Average(e => e.Wins + e.Losses).ToString(System.Globalization.CultureInfo.InvariantCulture) })) },
                    ["record_data"] = new JArray(Entries.Where(e => e.Device == device && e.LastUpdate > since).Select(Record))
                };
            }, "device_unqiue_id", "record_id", "finishedContestlastUpdate", "userRecordLatestUpdate", "platform", "brand", "is_beta");

            // Entering: the picture is kept where the client can download it; a device has one entry a contest, a new picture replaces the old.
            DomainModels.Actions[Contest + "actionSubmitContest"] = Act((server, args) =>
            {
                int contestId = Int(args["contest_id"]);
                if (Finished.Contains(contestId)) return Fail(2);
                var device = Str(args["device_unqiue_id"]);
                var entry = Entries.FirstOrDefault(e => e.ContestId == contestId && e.Device == device);
                if (entry == null)
                {
                    entry = new Entry { ContestId = contestId, Device = device, RecordId = Entries.Count + 1 };
                    Entries.Add(entry);
                }
                var name = "contest/" + contestId + "/" + entry.RecordId + ".jpg";
                server.Uploads[name] = Convert.FromBase64String(Str(args["image_data"]));
                entry.ImagePath = server.BaseUrl + name;
                entry.Meta = Str(args["meta"]);
                entry.SubmittedCount++;
                entry.LastUpdate = Now();
                return new JObject { ["success"] = "1", ["data"] = Record(entry) };
            }, "contest_id", "device_unqiue_id", "record_id", "image_data", "platform", "brand", "is_beta", "meta");

            // Voting: two entries of others in an open contest, those with the fewest votes first; fewer than two: not ready (0).
            DomainModels.Actions[Contest + "actionGetVotingList"] = Act((server, args) =>
            {
                int contestId = Int(args["contest_id"]);
                var device = Str(args["device_unqiue_id"]);
                if (Finished.Contains(contestId)) return Fail(2);
                var pair = Entries.Where(e => e.ContestId == contestId && e.Device != device).OrderBy(e => e.Wins + e.Losses).ThenBy(e => e.RecordId).Take(2).ToList();
                if (pair.Count < 2) return Fail(0);
                return new JObject
                {
                    ["success"] = "1", ["final_round_started"] = "0",
                    ["vote1"] = new JObject { ["record_id"] = pair[0].RecordId.ToString(), ["image_path"] = pair[0].ImagePath },
                    ["vote2"] = new JObject { ["record_id"] = pair[1].RecordId.ToString(), ["image_path"] = pair[1].ImagePath }
                };
            }, "contest_id", "device_unqiue_id", "record_id", "platform", "brand", "is_beta", "is_cheat");
            DomainModels.Actions[Contest + "actionVote"] = Act((server, args) => Vote(args, true), "contest_id", "device_unqiue_id", "record_id", "winner", "loser", "platform", "brand", "is_beta", "is_cheat");
            DomainModels.Actions[Contest + "actionSkipVote"] = Act((server, args) => Vote(args, false), "contest_id", "device_unqiue_id", "record_id", "winner", "loser", "platform", "brand", "is_beta", "is_cheat");

            // Results: the ten best entries, the number of entries and the asking record's rank.
            DomainModels.Actions[Contest + "actionGetTopTen"] = Act((server, args) =>
            {
                var ranked = Ranked(Int(args["contest_id"]));
                var own = Find(args["record_id"]);
                return new JObject
                {
                    ["success"] = "1", ["total_user"] = ranked.Count.ToString(), ["rank"] = (ranked.IndexOf(own) + 1).ToString(),
                    ["top_ten"] = new JArray(ranked.Take(10).Select((e, i) => new JObject { ["record_id"] = e.RecordId.ToString(), ["image_path"] = e.ImagePath, ["meta"] = e.Meta, ["rank"] = (i + 1).ToString() }))
                };
            }, "contest_id", "record_id", "platform", "brand", "is_beta", "is_cheat");

            // Rewards: once a record, after the contest has finished.
            DomainModels.Actions[Contest + "actionGetReward"] = Act((server, args) =>
            {
                var entry = Find(args["record_id"]);
                if (entry == null || entry.ContestId != Int(args["contest_id"])) return Fail(1);
                if (!Finished.Contains(entry.ContestId)) return Fail(3);
                if (entry.Rewarded > 0) return Fail(4);
                entry.Rewarded = 1;
                entry.LastUpdate = Now();
                return new JObject { ["success"] = "1", ["data"] = Record(entry) };
            }, "contest_id", "record_id", "platform", "brand", "is_beta");

            DomainModels.Actions[Contest + "actionCheatResetVotingKey"] = Act((server, args) =>
            {
                Votes.RemoveAll(v => v.Item1 == Int(args["contest_id"]) && v.Item2 == Str(args["device_unqiue_id"]));
                return new JObject { ["success"] = "1" };
            }, "contest_id", "device_unqiue_id", "platform", "brand", "is_beta");
        }

        /// <summary>Ends a contest's voting: it is listed as finished from the next sync on.</summary>
        public static void Finish(int contestId)
        {
            Finished.Add(contestId);
            finishedUpdate = Now();
        }
    }
}
