// Stand-in for the game's contest server: the contests' dates, entries, pairs to vote on, votes, top ten, rewards.
//
// The contests and their dates are the content's (the challenges sheet under GAME_ASSETS_DIR, by
// default the repository's src/Assets); a contest takes entries from its start to its end, is voted
// on until the longest voting the client counts down has passed, and is finished after that, all by
// the server's clock: this machine's, shifted by GAME_SERVER_CLOCK seconds. Entries, votes and
// their pictures are kept in the folder GAME_SERVER_DATA (default <temp>/game-server-data), read
// and written on each call, so that separate runs share them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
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

        /// <summary>What the contest server keeps: the entries and the votes cast (contest, voting device, winner and loser record ids).</summary>
        class Store
        {
            public List<Entry> Entries = new List<Entry>();
            public List<Tuple<int, string, int, int>> Votes = new List<Tuple<int, string, int, int>>();
        }

        static Store store;
        static Dictionary<int, Dates> schedule;
        static List<Entry> Entries { get { return store.Entries; } }

        enum Stage { NotStarted, Entry, Voting, Finished }

        /// <summary>A contest of the content: when its entry starts and ends, and the hours of its voting.</summary>
        class Dates { public int Start, End, VotingHours; }

        static string Folder { get { return Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "game-server-data"); } }

        /// <summary>Each call reads the contests' dates and what is kept, answers and writes it back.</summary>
        static DomainModels.Action Act(Func<GameServer, Dictionary<string, JToken>, JToken> answer, params string[] names)
        {
            return new DomainModels.Action { ArgumentNames = names, Answer = (server, args) => server.WithState(() =>
            {
                var file = Path.Combine(Folder, "contests.json");
                schedule = schedule ?? Schedule();
                store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : new Store();
                var result = answer(server, args);
                Directory.CreateDirectory(Folder);
                File.WriteAllText(file, JsonConvert.SerializeObject(store));
                return result;
            }) };
        }

        /// <summary>
        /// The contests of the challenges sheet by id, with their dates as the content importer reads
        /// them (a contest of id 20747 or less in local time, a later one in UTC); the voting lasts
        /// 48 hours, 18 for a daily contest.
        /// </summary>
        static Dictionary<int, Dates> Schedule()
        {
            var assets = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); assets == null && dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets", "Project", "CSV"))) assets = Path.Combine(dir.FullName, "src", "Assets");
            var contests = new Dictionary<int, Dates>();
            using (var csv = new TextFieldParser(Path.Combine(assets, "Project", "CSV", "OMG Challenges - Challenges.csv")) { Delimiters = new[] { "," } })
            {
                var header = csv.ReadFields().ToList();
                while (!csv.EndOfData)
                {
                    var row = csv.ReadFields();
                    Func<string, string> field = name => row[header.IndexOf(name)];
                    if (!field("Import").Equals("Y", StringComparison.OrdinalIgnoreCase)) continue;
                    int id = int.Parse(field("ContestId"));
                    var zone = (id <= 20747 ? DateTimeStyles.AssumeLocal : DateTimeStyles.AssumeUniversal) | DateTimeStyles.AdjustToUniversal;
                    Func<string, int> time = name => (int)new DateTimeOffset(DateTime.Parse(field(name), CultureInfo.InvariantCulture, zone)).ToUnixTimeSeconds();
                    contests[id] = new Dates { Start = time("SubmitStartHKT"), End = time("SubmitEndHKT"), VotingHours = field("ShowType") == "Daily" ? 18 : 48 };
                }
            }
            return contests;
        }

        static Stage StageOf(int contestId)
        {
            Dates dates;
            int now = Now();
            if (!schedule.TryGetValue(contestId, out dates) || now < dates.Start) return Stage.NotStarted;
            if (now < dates.End) return Stage.Entry;
            return now < dates.End + dates.VotingHours * 3600 ? Stage.Voting : Stage.Finished;
        }

        static string Str(JToken token) { return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString(); }
        static int Int(JToken token) { int i; return int.TryParse(Str(token), out i) ? i : 0; }
        static int Now() { int ahead; int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK"), out ahead); return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ahead; }
        static JObject Fail(int code) { return new JObject { ["success"] = "0", ["error_code"] = code.ToString() }; }

        static JObject Record(GameServer server, Entry e)
        {
            return new JObject { ["contest_id"] = e.ContestId.ToString(), ["server_record_id"] = e.RecordId.ToString(), ["submitted_count"] = e.SubmittedCount.ToString(),
                ["submitted_path"] = server.BaseUrl + e.ImagePath, ["rewarded"] = e.Rewarded.ToString(), ["user_last_update"] = e.LastUpdate.ToString(), ["meta"] = e.Meta };
        }

        /// <summary>A contest's entries by rank: more wins first, then fewer losses, then who entered first.</summary>
        static List<Entry> Ranked(int contestId)
        {
            return Entries.Where(e => e.ContestId == contestId).OrderByDescending(e => e.Wins).ThenBy(e => e.Losses).ThenBy(e => e.RecordId).ToList();
        }

        static Entry Find(JToken recordId) { int id = Int(recordId); return id > 0 && id <= Entries.Count ? Entries[id - 1] : null; }

        /// <summary>An entry's standing as the client reads it: its rank among the contest's entries, and that rank x 100 / their number (lower is better).</summary>
        static JObject Ratio(Entry e)
        {
            var ranked = Ranked(e.ContestId);
            int rank = ranked.IndexOf(e) + 1;
            return new JObject { ["record_id"] = e.RecordId.ToString(), ["ratio"] = (rank * 100 / ranked.Count).ToString(), ["rank"] = rank.ToString() };
        }

        /// <summary>A vote or a skip: the pair must be two other entries of a contest in voting; a vote counts a win and a loss.</summary>
        static JToken Vote(Dictionary<string, JToken> args, bool counts)
        {
            int contestId = Int(args["contest_id"]);
            Entry winner = Find(args["winner"]), loser = Find(args["loser"]), own = Find(args["record_id"]);
            if (StageOf(contestId) != Stage.Voting) return Fail(2);
            if (winner == null || loser == null || winner == loser || winner.ContestId != contestId || loser.ContestId != contestId || winner == own || loser == own) return Fail(1);
            if (counts)
            {
                winner.Wins++;
                loser.Losses++;
                store.Votes.Add(Tuple.Create(contestId, Str(args["device_unqiue_id"]), winner.RecordId, loser.RecordId));
            }
            return new JObject { ["success"] = "1", ["winner"] = Ratio(winner), ["loser"] = Ratio(loser), ["vote_finished"] = "0" };
        }

        public static void Register()
        {
            // Sync: the finished contests, when the last of them finished, and the device's changed records.
            DomainModels.Actions[Contest + "actionUpdateContest"] = Act((server, args) =>
            {
                var device = Str(args["device_unqiue_id"]);
                int since = Int(args["userRecordLatestUpdate"]);
                var finished = schedule.Where(c => StageOf(c.Key) == Stage.Finished).ToList();
                return new JObject
                {
                    ["success"] = "1", ["server_timestamp"] = Now().ToString(),
                    ["contest_data"] = new JObject { ["latest_update"] = finished.Select(c => c.Value.End + c.Value.VotingHours * 3600).DefaultIfEmpty().Max().ToString(),
                        ["finished_list"] = new JArray(finished.Select(c => c.Key.ToString())) },
                    // Contests in voting with entries, with the votes an entry has had on average.
                    ["voting_contest_data"] = new JObject { ["voting_list"] = new JArray(Entries.Where(e => StageOf(e.ContestId) == Stage.Voting).GroupBy(e => e.ContestId).Select(g => new JObject {
                        ["contest_id"] = g.Key.ToString(), ["final_round_started"] = "false",
                        ["average_voted_count"] = g.Average(e => e.Wins + e.Losses).ToString(System.Globalization.CultureInfo.InvariantCulture) })) },
                    ["record_data"] = new JArray(Entries.Where(e => e.Device == device && e.LastUpdate > since).Select(e => Record(server, e)))
                };
            }, "device_unqiue_id", "record_id", "finishedContestlastUpdate", "userRecordLatestUpdate", "platform", "brand", "is_beta");

            // Entering, while the contest takes entries: the picture is kept where the client can download it; a device has one entry a contest, a new picture replaces the old.
            DomainModels.Actions[Contest + "actionSubmitContest"] = Act((server, args) =>
            {
                int contestId = Int(args["contest_id"]);
                if (StageOf(contestId) != Stage.Entry) return Fail(2);
                var device = Str(args["device_unqiue_id"]);
                var entry = Entries.FirstOrDefault(e => e.ContestId == contestId && e.Device == device);
                if (entry == null)
                {
                    entry = new Entry { ContestId = contestId, Device = device, RecordId = Entries.Count + 1 };
                    Entries.Add(entry);
                }
                var name = "contest/" + contestId + "/" + entry.RecordId + ".jpg";
                Directory.CreateDirectory(Path.Combine(Folder, "contest", contestId.ToString()));
                File.WriteAllBytes(Path.Combine(Folder, name), Convert.FromBase64String(Str(args["image_data"])));
                entry.ImagePath = name;
                entry.Meta = Str(args["meta"]);
                entry.SubmittedCount++;
                entry.LastUpdate = Now();
                return new JObject { ["success"] = "1", ["data"] = Record(server, entry) };
            }, "contest_id", "device_unqiue_id", "record_id", "image_data", "platform", "brand", "is_beta", "meta");

            // Voting: two entries of others in a contest in voting that the device has not voted on, those with the fewest votes first;
            // before the voting or with fewer than two: not ready (0); every pair voted on: done (2).
            DomainModels.Actions[Contest + "actionGetVotingList"] = Act((server, args) =>
            {
                int contestId = Int(args["contest_id"]);
                var device = Str(args["device_unqiue_id"]);
                if (StageOf(contestId) == Stage.Finished) return Fail(2);
                if (StageOf(contestId) != Stage.Voting) return Fail(0);
                var others = Entries.Where(e => e.ContestId == contestId && e.Device != device).OrderBy(e => e.Wins + e.Losses).ThenBy(e => e.RecordId).ToList();
                if (others.Count < 2) return Fail(0);
                var voted = store.Votes.Where(v => v.Item1 == contestId && v.Item2 == device).ToList();
                var pair = others.SelectMany((a, i) => others.Skip(i + 1).Select(b => new List<Entry> { a, b }))
                    .FirstOrDefault(p => !voted.Any(v => p.Any(e => e.RecordId == v.Item3) && p.Any(e => e.RecordId == v.Item4)));
                if (pair == null) return Fail(2);
                return new JObject
                {
                    ["success"] = "1", ["final_round_started"] = "0",
                    ["vote1"] = new JObject { ["record_id"] = pair[0].RecordId.ToString(), ["image_path"] = server.BaseUrl + pair[0].ImagePath },
                    ["vote2"] = new JObject { ["record_id"] = pair[1].RecordId.ToString(), ["image_path"] = server.BaseUrl + pair[1].ImagePath }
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
                    ["top_ten"] = new JArray(ranked.Take(10).Select((e, i) => new JObject { ["record_id"] = e.RecordId.ToString(), ["image_path"] = server.BaseUrl + e.ImagePath, ["meta"] = e.Meta, ["rank"] = (i + 1).ToString() }))
                };
            }, "contest_id", "record_id", "platform", "brand", "is_beta", "is_cheat");

            // Rewards: once a record, after the contest has finished.
            DomainModels.Actions[Contest + "actionGetReward"] = Act((server, args) =>
            {
                var entry = Find(args["record_id"]);
                if (entry == null || entry.ContestId != Int(args["contest_id"])) return Fail(1);
                if (StageOf(entry.ContestId) != Stage.Finished) return Fail(3);
                if (entry.Rewarded > 0) return Fail(4);
                entry.Rewarded = 1;
                entry.LastUpdate = Now();
                return new JObject { ["success"] = "1", ["data"] = Record(server, entry) };
            }, "contest_id", "record_id", "platform", "brand", "is_beta");

            DomainModels.Actions[Contest + "actionCheatResetVotingKey"] = Act((server, args) =>
            {
                store.Votes.RemoveAll(v => v.Item1 == Int(args["contest_id"]) && v.Item2 == Str(args["device_unqiue_id"]));
                return new JObject { ["success"] = "1" };
            }, "contest_id", "device_unqiue_id", "platform", "brand", "is_beta");
        }

        /// <summary>An entry's picture, from the folder where its entering left it.</summary>
        public static ServerResponse Picture(ServerRequest request)
        {
            var path = Path.Combine(Folder, request.Path);
            return !File.Exists(path) ? ServerResponse.NotFound(request.Path) : ServerRoutes.FileAnswer(request, File.ReadAllBytes(path));
        }
    }
}
