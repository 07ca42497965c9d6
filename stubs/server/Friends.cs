// Stand-in for the game's servers: the studio's friend system, mentorship and progress sync.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public static class Friends
    {
        /// <summary>
        /// Friend and mentorship pairs: id, from (who asked), to (who was asked; a mentorship's
        /// mentor), status ("requested" until accepted, then "accepted").
        /// </summary>
        public static readonly List<JObject> Friendships = new List<JObject>();
        public static readonly List<JObject> Mentorships = new List<JObject>();
        /// <summary>Pairs asked for so far: a pair's id is never given again.</summary>
        static int pairsAsked;
        /// <summary>The progress each user keeps of each app: user_id, app, source_path, update_time.</summary>
        public static readonly List<JObject> Progress = new List<JObject>();

        const string FriendSystem = "EvdaFen_SelbeTia_SelbeTiaFriendSystem.";
        const string Mentorship = "EvdaFen_SelbeTia_SelbeTiaMentorship.";

        /// <summary>The pair of two users, whoever asked.</summary>
        static JObject Pair(List<JObject> pairs, string a, string b)
        {
            return pairs.FirstOrDefault(p => (Social.Str(p["from"]) == a && Social.Str(p["to"]) == b) || (Social.Str(p["from"]) == b && Social.Str(p["to"]) == a));
        }

        /// <summary>A request from one user to another, unless the two already have one (or are one user).</summary>
        static JObject Ask(List<JObject> pairs, string from, string to)
        {
            var pair = Pair(pairs, from, to);
            if (from == to || from == string.Empty || to == string.Empty || pair != null)
                return new JObject { ["success"] = "0", ["status"] = pair == null ? "none" : Social.Str(pair["status"]) };
            pair = new JObject { ["id"] = (++pairsAsked).ToString(), ["from"] = from, ["to"] = to, ["status"] = "requested" };
            pairs.Add(pair);
            return new JObject { ["success"] = "1", ["id"] = pair["id"], ["status"] = "requested" };
        }

        /// <summary>Accept makes the requested pair; decline ends a request, remove an accepted pair.</summary>
        static DomainModels.Action Answer(List<JObject> pairs, string from, string to)
        {
            return Social.Act((server, args) =>
            {
                var pair = Pair(pairs, Social.Str(args["userA_id"]), Social.Str(args["userB_id"]));
                if (pair == null || Social.Str(pair["status"]) != from) return new JObject { ["success"] = "0" };
                if (to == null) pairs.Remove(pair); else pair["status"] = to;
                return new JObject { ["success"] = "1", ["status"] = to ?? "none" };
            }, "userA_id", "userB_id");
        }

        /// <summary>A find's answer as the client reads it: the column names, the rows (values as strings) and their count.</summary>
        static JObject Found(string[] header, List<string[]> rows)
        {
            return new JObject { ["header"] = new JArray(header), ["data"] = new JArray(rows.Select(r => new JArray(r))), ["total"] = rows.Count };
        }

        public static void Register()
        {
            foreach (var pairs in new[] { Friendships, Mentorships })
            {
                var model = pairs == Friendships ? FriendSystem : Mentorship;
                DomainModels.Actions[model + "actionAcceptFriend"] = Answer(pairs, "requested", "accepted");
                DomainModels.Actions[model + "actionDeclineFriend"] = Answer(pairs, "requested", null);
                DomainModels.Actions[model + "actionRemoveFriend"] = Answer(pairs, "accepted", null);
                // The user asks the player whose profile holds the facebook id.
                DomainModels.Actions[model + "actionAddFriendByFacebook"] = Social.Act((server, args) =>
                {
                    var facebookId = Social.Str(args["facebook_id"]);
                    var profile = Social.Profiles.Values.FirstOrDefault(p => facebookId != string.Empty && facebookId != "none" && Social.Str(p["facebook_id"]) == facebookId);
                    if (profile == null) return new JObject { ["success"] = "0", ["status"] = "none" };
                    var answer = Ask(pairs, Social.Str(args["user_id"]), Social.Str(profile["user_id"]));
                    answer["user_id"] = profile["user_id"];
                    return answer;
                }, "user_id", "facebook_id");
            }
            DomainModels.Actions[FriendSystem + "actionAddFriend"] = Social.Act((server, args) => Ask(Friendships, Social.Str(args["userA_id"]), Social.Str(args["userB_id"])), "userA_id", "userB_id");
            // Friends of a user, asked or accepted: the other user of each pair, with the name of their profile.
            DomainModels.Actions[FriendSystem + "findGetFriendList"] = Social.Act((server, args) =>
            {
                var user = Social.Str(args["user_id"]);
                return Found(new[] { "selbetia_user_id", "username", "email", "status" }, Friendships.Where(p => Social.Str(p["from"]) == user || Social.Str(p["to"]) == user).Select(p =>
                {
                    var other = Social.Str(p["from"]) == user ? Social.Str(p["to"]) : Social.Str(p["from"]);
                    JObject profile;
                    return new[] { other, Social.Profiles.TryGetValue(other, out profile) ? Social.Str(profile["user_display_name"]) : string.Empty, string.Empty, Social.Str(p["status"]) };
                }).ToList());
            }, "user_id");
            // A user asks the one whose id they typed to be their mentor.
            DomainModels.Actions[Mentorship + "actionAddFriend"] = Social.Act((server, args) => Ask(Mentorships, Social.Str(args["user_id"]), Social.Str(args["user_input"])), "user_id", "user_input");
            // The user's mentorships, as mentor or as the one who asked.
            DomainModels.Actions[Mentorship + "findGetFriendList"] = Social.Act((server, args) =>
            {
                var user = Social.Str(args["user_id"]);
                return Found(new[] { "mentorship_id", "mentor_id", "user_id", "status" }, Mentorships.Where(p => Social.Str(p["from"]) == user || Social.Str(p["to"]) == user)
                    .Select(p => new[] { Social.Str(p["id"]), Social.Str(p["to"]), Social.Str(p["from"]), Social.Str(p["status"]) }).ToList());
            }, "user_id");

            // Progress sync: the newest progress (where it is kept) of a user's app replaces the one before.
            DomainModels.Actions["EvdaFen_SelbeTia_SelbeTiaProgressSync.actionUpdateProgress"] = Social.Act((server, args) =>
            {
                var user = Social.Str(args["user_id"]);
                var app = Social.Str(args["app"]);
                Progress.RemoveAll(p => Social.Str(p["user_id"]) == user && Social.Str(p["app"]) == app);
                var progress = new JObject { ["user_id"] = user, ["app"] = app, ["source_path"] = Social.Str(args["source_path"]), ["update_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                Progress.Add(progress);
                var answer = (JObject)progress.DeepClone();
                answer["success"] = "1";
                return answer;
            }, "user_id", "app", "source_path");
        }
    }
}
