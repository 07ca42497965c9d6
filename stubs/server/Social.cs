// Stand-in for the game's user and social servers: cloud backups, user profiles, clubs (members, join requests), announcements, loop events and rankings, friend notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public static class Social
    {
        const string Backup = "EvdaFen_UserService_CloudBackupService.";

        /// <summary>Recorded backups: app, device_unique_id, platform, app_version, user_level, backup_path, facebook_id, upload_time.</summary>
        public static readonly List<JObject> Backups = new List<JObject>();

        /// <summary>Announcements on offer: ann_id, app, content_json, button_json (strings).</summary>
        public static readonly List<JObject> Announcements = new List<JObject>();
        /// <summary>Loop events and their schedules: string columns, the id first (e_id, es_id), last_update among them.</summary>
        public static readonly List<JObject> EventInfos = new List<JObject>();
        public static readonly List<JObject> EventSchedules = new List<JObject>();
        /// <summary>Event entrants: eid, device, user_id, user_name, user_profile_pic, pic, win, lost, rank_score, user_data.</summary>
        public static readonly List<JObject> EventUsers = new List<JObject>();
        /// <summary>Friend requests and event notifications: selbetia_notification_id, request_from_id, request_to_id, state.</summary>
        public static readonly List<JObject> Notifications = new List<JObject>();
        /// <summary>Notifications made so far: a notification's id is never given again, even after it is deleted.</summary>
        static int notificationsMade;

        /// <summary>
        /// The feature configuration that the bundle update check hands the client ("configs"):
        /// social features on unless the setting GAME_SERVER_SOCIAL is "off"; the general settings, the deal collector and the contest winner items on.
        /// </summary>
        public static readonly JObject Configs = new JObject
        {
            ["social"] = new JObject { ["enabled"] = Environment.GetEnvironmentVariable("GAME_SERVER_SOCIAL") != "off", ["is_maintain"] = false },
            ["general_setting"] = new JObject { ["enable_deal_collector"] = true, ["enable_contest_winner_item"] = true }
        };

        /// <summary>Apps in the cross promotion: apps_id first, state, can_download, app_name, app_short_form, priority, ios_path, android_path, kindle_path, last_update.</summary>
        public static readonly List<JObject> CrossPromoApps = new List<JObject>();
        /// <summary>Cross promotion quests: quest_id first, belong_app, target_app, quest_seq, next_quest_id, the slide and button JSON columns, last_update.</summary>
        public static readonly List<JObject> CrossPromoQuests = new List<JObject>();

        /// <summary>Devices in the cross promotion, numbered in the order they first call (their device_id).</summary>
        static readonly List<string> PromoDevices = new List<string>();
        /// <summary>Quest states: quest_state_record_id first, device_id, selbetia_user_id, quest_id, state, is_completed_by_right_iq, last_update.</summary>
        public static readonly List<JObject> QuestStates = new List<JObject>();
        /// <summary>Player states, one a device and app: psr_id first, device_id, selbetia_user_id, belong_app, level, tutorial_finish, extra_parameter, last_update.</summary>
        public static readonly List<JObject> PlayerStates = new List<JObject>();
        /// <summary>Quest and player states made and their changes so far: ids and last_update are never given again.</summary>
        static int questStatesMade, playerStatesMade, promoUpdates;

        /// <summary>User profiles by user_id (the profile's own field names, values as strings).</summary>
        public static readonly Dictionary<string, JObject> Profiles = new Dictionary<string, JObject>();
        /// <summary>Clubs: club_id, club_display_name, description, point, icon, member_limit, current_member, create_date.</summary>
        public static readonly List<JObject> Clubs = new List<JObject>();
        /// <summary>Clubs founded so far: a club's id is never given again, even after it closes.</summary>
        static int clubsFounded;
        /// <summary>Join requests waiting for the club's answer: club_id and user_id.</summary>
        public static readonly List<Tuple<string, string>> JoinRequests = new List<Tuple<string, string>>();

        const string Club = "Social_Social.";
        const string Events = "EvdaFen_SelbeTia_EventSystem.";
        const string Schedule = "EvdaFen_SelbeTia_EventScheduleSystem.";
        const string Friends = "EvdaFen_SelbeTia_SelbeTiaNotification_MakeFriendManager.";

        internal static DomainModels.Action Act(Func<GameServer, Dictionary<string, JToken>, JToken> answer, params string[] names)
        {
            // Every answer is built under the server's lock, so the lists above stay consistent.
            return new DomainModels.Action { ArgumentNames = names, Answer = (server, args) => server.WithState(() => answer(server, args)) };
        }

        internal static string Str(JToken token) { return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString(); }
        static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }

        /// <summary>Rows as the client reads them: {title: [column names], data: [[values as strings]]}.</summary>
        static JObject Table(IEnumerable<JObject> rows)
        {
            var list = rows.ToList();
            var title = new JArray(list.Count == 0 ? new string[0] : list[0].Properties().Select(p => p.Name).ToArray());
            return new JObject { ["title"] = title, ["data"] = new JArray(list.Select(r => new JArray(r.Properties().Select(p => Str(p.Value))))) };
        }

        static int Int(JToken token) { int i; return int.TryParse(Str(token), out i) ? i : 0; }

        /// <summary>An event's entrants by rank: higher rank_score first, then more wins, then who entered first.</summary>
        static List<JObject> Ranked(string eid)
        {
            return EventUsers.Where(u => Str(u["eid"]) == eid).OrderByDescending(u => Int(u["rank_score"])).ThenByDescending(u => Int(u["win"])).ToList();
        }

        static JObject RankInfo(JObject user, int rank)
        {
            return new JObject { ["user_id"] = user["user_id"], ["user_name"] = user["user_name"], ["user_profile_pic"] = user["user_profile_pic"], ["pic"] = user["pic"],
                ["rank"] = rank.ToString(), ["rank_score"] = Str(user["rank_score"]), ["win"] = Str(user["win"]), ["lost"] = Str(user["lost"]) };
        }

        /// <summary>The device's own rank rows (one an event) with the user's identity.</summary>
        static JObject UserRanks(string device, int since)
        {
            var mine = EventUsers.Where(u => Str(u["device"]) == device).ToList();
            var answer = new JObject { ["user_reg"] = mine.Count > 0 ? "1" : "0" };
            if (mine.Count > 0)
            {
                answer["user_id"] = mine[0]["user_id"];
                answer["user_name"] = mine[0]["user_name"];
                answer["user_profile_pic"] = mine[0]["user_profile_pic"];
            }
            answer["data"] = Table(mine.Where(u => Int(u["last_update"]) > since).Select(u => new JObject
            {
                ["e_id"] = u["eid"], ["win"] = u["win"], ["lost"] = u["lost"], ["pic"] = u["pic"], ["rank_score"] = u["rank_score"],
                ["result_score"] = u["rank_score"], ["last_update"] = u["last_update"]
            }));
            return answer;
        }

        /// <summary>A device's number in the cross promotion, given at its first call.</summary>
        static string PromoDevice(JToken deviceId)
        {
            if (!PromoDevices.Contains(Str(deviceId))) PromoDevices.Add(Str(deviceId));
            return (PromoDevices.IndexOf(Str(deviceId)) + 1).ToString();
        }

        /// <summary>The device's quest states changed after the update number it names.</summary>
        static JObject QuestStatesSince(string device, JToken lastUpdate)
        {
            return Table(QuestStates.Where(q => Str(q["device_id"]) == device && Int(q["last_update"]) > Int(lastUpdate)));
        }

        /// <summary>The club calls send their fields as one "parms" object.</summary>
        static JObject Parms(Dictionary<string, JToken> args)
        {
            var parms = args["parms"];
            return parms is JObject ? (JObject)parms : parms.Type == JTokenType.String ? JObject.Parse((string)parms) : new JObject();
        }

        /// <summary>A request field's profile name: userName is the display name, the rest go camelCase to snake_case.</summary>
        static string ProfileField(string key)
        {
            if (key == "userName") return "user_display_name";
            if (key == "wearingAssetIdList") return "wearing_assetid_list";
            return string.Concat(key.Select(c => char.IsUpper(c) ? "_" + char.ToLower(c) : c.ToString()));
        }

        static JObject Profile(string userId)
        {
            JObject profile;
            if (!Profiles.TryGetValue(userId, out profile))
            {
                // Every field the client reads, "none" where the player has set nothing yet.
                Profiles[userId] = profile = new JObject { ["user_id"] = userId, ["user_display_name"] = "Player " + userId, ["club_id"] = "none", ["club_position"] = " " };
                foreach (var field in new[] { "old_device_unique_id", "status_message", "facebook_id", "contact_info", "profile_picture_url", "club_title", "wearing_list",
                    "wearing_assetid_list", "face_animation_asset_path", "body_animation_asset_path", "device_unique_id", "first_install_date", "best_sales_record",
                    "best_fashion_ranking", "best_boutique_ranking", "best_makeup_ranking", "challenges_score", "staff_owned" })
                    profile[field] = "none";
                profile["user_level"] = "1";
                profile["vip_level"] = profile["vip_point"] = "0";
                profile["platform"] = profile["gameVersion"] = string.Empty;
                profile["last_login_time"] = Now();
            }
            // The clubs the player has asked to join and not yet been answered.
            var asked = JoinRequests.Where(r => r.Item2 == userId).Select(r => r.Item1).ToList();
            profile["request_club_ids"] = asked.Count == 0 ? "none" : string.Join(",", asked);
            return profile;
        }

        static JObject FindClub(JToken clubId) { return Clubs.FirstOrDefault(c => Str(c["club_id"]) == Str(clubId)); }

        static List<JObject> MembersOf(string clubId) { return Profiles.Values.Where(p => Str(p["club_id"]) == clubId).ToList(); }

        /// <summary>Puts a user into a club (or none) and keeps the club's member count.</summary>
        static void SetClub(JObject profile, string clubId, string position)
        {
            var old = Str(profile["club_id"]);
            profile["club_id"] = clubId;
            profile["club_position"] = position;
            foreach (var id in new[] { old, clubId })
            {
                var club = FindClub(id);
                if (club != null) club["current_member"] = MembersOf(id).Count.ToString();
            }
        }

        public static void Register()
        {
            // Profiles: found by user id, else by device or account; a new device gets a new profile.
            DomainModels.Actions[Club + "actionGetUserProfile_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var profile = p["userId"] != null && Profiles.ContainsKey(Str(p["userId"])) ? Profiles[Str(p["userId"])]
                    : Profiles.Values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(Str(p["facebookId"])) && Str(p["facebookId"]) != "none" && Str(x["facebook_id"]) == Str(p["facebookId"]))
                    ?? Profiles.Values.FirstOrDefault(x => Str(x["device_unique_id"]) == Str(p["deviceUniqueId"]));
                if (profile == null)
                {
                    // Numbers of three digits or more: the club create panel names a new club after the id's first three characters.
                    profile = Profile((Profiles.Count + 101).ToString());
                    profile["device_unique_id"] = Str(p["deviceUniqueId"]);
                }
                profile["last_login_time"] = Now();
                // The version of the player's client, which other clients check before showing the profile.
                if (Str(p["gameVersion"]) != string.Empty) profile["gameVersion"] = Str(p["gameVersion"]);
                return Profile(Str(profile["user_id"])).DeepClone();
            }, "parms");
            DomainModels.Actions[Club + "actionUpdateUserProfile_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var profile = Profile(Str(p["userId"]));
                // An empty value leaves the field as it is (the client blanks what one update does not change).
                foreach (var field in p.Properties().Where(f => f.Name != "gameName" && f.Name != "platform" && f.Name != "gameVersion" && f.Name != "clubId" && f.Name != "clubPosition" && Str(f.Value) != string.Empty))
                    profile[ProfileField(field.Name)] = Str(field.Value);
                return new JObject { ["success"] = "updated" };
            }, "parms");
            DomainModels.Actions[Club + "actionGetServerTime"] = Act((server, args) => new JObject { ["time"] = Now() });

            // Clubs: a user founds a club (names are unique, one club a user) and leads it.
            DomainModels.Actions[Club + "actionCreateClub_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var name = Uri.UnescapeDataString(Str(p["clubName"]));
                var profile = Profile(Str(p["userId"]));
                if (Clubs.Any(c => Uri.UnescapeDataString(Str(c["club_display_name"])).Equals(name, StringComparison.OrdinalIgnoreCase)))
                    return new JObject { ["fail"] = "This club name is taken." };
                if (FindClub(profile["club_id"]) != null)
                    return new JObject { ["fail"] = "You are already in a club." };
                var club = new JObject
                {
                    ["club_id"] = (++clubsFounded).ToString(),   // a number: the statistics read it as one
                    ["club_display_name"] = Uri.EscapeDataString(name), ["description"] = "none", ["point"] = "0",
                    ["icon"] = "0", ["member_limit"] = "20", ["current_member"] = "0", ["create_date"] = Now()
                };
                Clubs.Add(club);
                SetClub(profile, (string)club["club_id"], "Leader");
                return new JObject { ["success"] = club["club_id"] };
            }, "parms");
            DomainModels.Actions[Club + "actionGetClubInfo_1"] = Act((server, args) =>
            {
                var club = FindClub(Parms(args)["clubId"]);
                return club == null ? new JObject { ["msg"] = "no club" } : club.DeepClone();
            }, "parms");
            DomainModels.Actions[Club + "actionGetClubList_1"] = Act((server, args) =>
            {
                var limit = Int(Parms(args)["limit"]);
                return new JObject { ["clubs"] = new JArray(Clubs.Take(limit > 0 ? limit : Clubs.Count).Select(c => c.DeepClone())) };
            }, "parms");
            DomainModels.Actions[Club + "actionSearchClub_1"] = Act((server, args) =>
            {
                var term = Uri.UnescapeDataString(Str(Parms(args)["clubName"])).ToLower();
                return new JObject { ["clubs"] = new JArray(Clubs.Where(c => Uri.UnescapeDataString(Str(c["club_display_name"])).ToLower().Contains(term)).Select(c => c.DeepClone())) };
            }, "parms");
            DomainModels.Actions[Club + "actionGetClubMemberList_1"] = Act((server, args) =>
                new JObject { ["members"] = new JArray(MembersOf(Str(Parms(args)["clubId"])).Select(m => m.DeepClone())) }, "parms");
            DomainModels.Actions[Club + "actionGetClubPendingUserList_1"] = Act((server, args) =>
            {
                var clubId = Str(Parms(args)["clubId"]);
                return new JObject { ["users"] = new JArray(JoinRequests.Where(r => r.Item1 == clubId).Select(r => Profile(r.Item2).DeepClone())) };
            }, "parms");
            // Joining: a user asks, the club accepts or rejects; a full club takes no one.
            DomainModels.Actions[Club + "actionRequestJoinClub_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var club = FindClub(p["clubId"]);
                var userId = Str(p["userId"]);
                if (club == null) return new JObject { ["failure"] = "The club does not exist." };
                if (Int(club["current_member"]) >= Int(club["member_limit"])) return new JObject { ["failure"] = "The club is full." };
                if (FindClub(Profile(userId)["club_id"]) != null) return new JObject { ["failure"] = "You are already in a club." };
                if (!JoinRequests.Contains(Tuple.Create(Str(club["club_id"]), userId))) JoinRequests.Add(Tuple.Create(Str(club["club_id"]), userId));
                return new JObject { ["success"] = "requested" };
            }, "parms");
            DomainModels.Actions[Club + "actionJoinClub_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var club = FindClub(p["clubId"]);
                var profile = Profile(Str(p["userId"]));
                var request = Tuple.Create(Str(p["clubId"]), Str(p["userId"]));
                if (club == null || !JoinRequests.Contains(request)) return new JObject { ["fail"] = "No such request." };
                JoinRequests.RemoveAll(r => r.Item2 == request.Item2);
                if (Int(club["current_member"]) >= Int(club["member_limit"])) return new JObject { ["fail"] = "The club is full." };
                if (FindClub(profile["club_id"]) != null) return new JObject { ["fail"] = "Already in a club." };
                SetClub(profile, request.Item1, Str(p["position"]));
                return new JObject { ["success"] = "joined" };
            }, "parms");
            DomainModels.Actions[Club + "actionRejectJoinClub_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                JoinRequests.Remove(Tuple.Create(Str(p["clubId"]), Str(p["userId"])));
                return new JObject { ["success"] = "rejected" };
            }, "parms");
            // Leaving (or being kicked): a club left without members is closed.
            DomainModels.Actions[Club + "actionLeaveClub_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var profile = Profile(Str(p["userId"]));
                var clubId = Str(p["clubId"]);
                if (Str(profile["club_id"]) != clubId) return new JObject { ["0"] = "not a member" };
                SetClub(profile, "none", " ");
                if (MembersOf(clubId).Count == 0) Clubs.RemoveAll(c => Str(c["club_id"]) == clubId);
                return new JObject { ["1"] = "left" };
            }, "parms");
            DomainModels.Actions[Club + "actionChangeClubPosition_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var leader = Profile(Str(p["leaderUserId"]));
                var member = Profile(Str(p["memberUserId"]));
                if (Str(leader["club_id"]) != Str(member["club_id"])) return new JObject { ["fail"] = "not in the same club" };
                leader["club_position"] = Str(p["leaderClubPosition"]);
                member["club_position"] = Str(p["memberClubPosition"]);
                return new JObject { ["success"] = "changed" };
            }, "parms");
            DomainModels.Actions[Club + "actionUpdateClubInfo"] = Act((server, args) =>
            {
                var club = FindClub(args["clubId"]);
                if (club == null) return new JObject { ["fail"] = "no club" };
                // An empty name or description leaves it as it is (the description editor sends no name).
                if (Str(args["clubName"]) != string.Empty)
                {
                    var name = Uri.UnescapeDataString(Str(args["clubName"]));
                    if (Clubs.Any(c => c != club && Uri.UnescapeDataString(Str(c["club_display_name"])).Equals(name, StringComparison.OrdinalIgnoreCase)))
                        return new JObject { ["fail"] = "This club name is taken." };
                    club["club_display_name"] = Str(args["clubName"]);
                }
                if (Str(args["clubDescription"]) != string.Empty) club["description"] = Str(args["clubDescription"]);
                if (Str(args["clubPoint"]) != string.Empty) club["point"] = Str(args["clubPoint"]);
                return new JObject { ["success"] = "updated" };
            }, "gameName", "clubId", "clubName", "clubDescription", "clubPoint", "platform", "gameVersion");
            // The club's chat room: the messages sent on its channel ("<game>_<club id>") through the chat endpoints, as sent, oldest first.
            DomainModels.Actions[Club + "actionGetChatRoomHistory_1"] = Act((server, args) =>
            {
                var p = Parms(args);
                var channel = Str(p["gameName"]) + "_" + Str(p["clubId"]);
                return new JObject { ["messages"] = new JArray(server.ChatMessages.Where(m => m.Item2 == channel).OrderBy(m => m.Item1).Select(m => m.Item3)) };
            }, "parms");

            // The newest announcement of the app that the client has not seen yet (ids above maxAnnouncementId).
            DomainModels.Actions["EvdaFen_SelbeTia_AnnouncementSystem.actionGetAnnouncement"] = Act((server, args) =>
            {
                var unseen = Announcements.Where(a => Str(a["app"]) == Str(args["appId"]) && Int(a["ann_id"]) > Int(args["maxAnnouncementId"])).OrderByDescending(a => Int(a["ann_id"])).FirstOrDefault();
                return unseen == null ? new JObject { ["success"] = "0" } : new JObject { ["success"] = "1", ["data"] = unseen.DeepClone() };
            }, "version", "appId", "platform", "maxAnnouncementId");

            // Loop events: the events and schedules changed since the client's last update, and the server time.
            DomainModels.Actions[Schedule + "actionGetEvent"] = Act((server, args) => new JObject
            {
                ["server_time"] = Now(),
                ["event_info"] = Table(EventInfos.Where(e => Int(e["last_update"]) > Int(args["eventLastUpdate"]))),
                ["event_sch"] = Table(EventSchedules.Where(e => Int(e["last_update"]) > Int(args["eventScheduleLastUpdate"])))
            }, "app", "platform", "eventLastUpdate", "eventScheduleLastUpdate");
            DomainModels.Actions[Schedule + "actionGetServerTime"] = Act((server, args) => new JObject { ["server_time"] = Now() });
            DomainModels.Actions[Events + "actionGetUserRankingRel"] = Act((server, args) => UserRanks(Str(args["deviceUniqueId"]), Int(args["lastesUpdate"])),
                "deviceUniqueId", "app", "platform", "lastesUpdate");
            DomainModels.Actions[Events + "actionFinishResetFromClient"] = Act((server, args) => new JObject { ["success"] = "1" },
                "platform", "deviceUniqueId", "app", "resetedEid");
            // Entering an event: one entry a device and event; the device keeps one user id over all events.
            DomainModels.Actions[Events + "actionRegEventUser"] = Act((server, args) =>
            {
                var device = Str(args["deviceUniqueId"]);
                var eid = Str(args["eid"]);
                if (!EventUsers.Any(u => Str(u["device"]) == device && Str(u["eid"]) == eid))
                {
                    var known = EventUsers.FirstOrDefault(u => Str(u["device"]) == device);
                    EventUsers.Add(new JObject
                    {
                        ["eid"] = eid, ["device"] = device,
                        ["user_id"] = known != null ? known["user_id"] : (JToken)(EventUsers.Select(u => Str(u["user_id"])).Distinct().Count() + 1).ToString(),
                        ["user_name"] = Str(args["userName"]), ["user_profile_pic"] = Str(args["userPic"]), ["pic"] = string.Empty,
                        ["win"] = "0", ["lost"] = "0", ["rank_score"] = "0", ["user_data"] = Str(args["userData"]), ["last_update"] = (EventUsers.Select(u => Int(u["last_update"])).DefaultIfEmpty(0).Max() + 1).ToString()
                    });
                }
                var answer = UserRanks(device, 0);
                answer["success"] = "1";
                return answer;
            }, "eid", "platform", "deviceUniqueId", "userName", "userPic", "userData");
            DomainModels.Actions[Events + "actionUpdateEventUser"] = Act((server, args) =>
            {
                var user = EventUsers.FirstOrDefault(u => Str(u["device"]) == Str(args["deviceUniqueId"]) && Str(u["eid"]) == Str(args["eid"]));
                if (user == null) return new JObject { ["success"] = "0" };
                user["user_name"] = Str(args["userName"]);
                user["user_data"] = Str(args["userData"]);
                return new JObject { ["success"] = "1" };
            }, "eid", "platform", "deviceUniqueId", "userName", "userPic", "userData");
            // A challenge's outcome: its "score" adds to the entrant's rank score, "win" (1 or true) counts a win, else a loss.
            DomainModels.Actions[Events + "actionChallenge"] = Act((server, args) =>
            {
                var user = EventUsers.FirstOrDefault(u => Str(u["device"]) == Str(args["deviceUniqueId"]) && Str(u["eid"]) == Str(args["eid"]));
                if (user == null) return new JObject { ["success"] = "0" };
                var challenge = Str(args["challengeData"]).StartsWith("{") ? JObject.Parse(Str(args["challengeData"])) : new JObject();
                var won = Str(challenge["win"]) == "1" || Str(challenge["win"]).Equals("true", StringComparison.OrdinalIgnoreCase);
                user["rank_score"] = (Int(user["rank_score"]) + Int(challenge["score"])).ToString();
                user[won ? "win" : "lost"] = (Int(user[won ? "win" : "lost"]) + 1).ToString();
                user["last_update"] = (EventUsers.Max(u => Int(u["last_update"])) + 1).ToString();
                var answer = UserRanks(Str(args["deviceUniqueId"]), 0);
                answer["success"] = "1";
                answer["result"] = new JObject { ["win"] = won ? "1" : "0", ["result_score"] = Str(challenge["score"]), ["rank_score"] = user["rank_score"] };
                return answer;
            }, "eid", "esid", "platform", "deviceUniqueId", "picData", "challengeData");
            DomainModels.Actions[Events + "actionGetTopUser"] = Act((server, args) =>
            {
                var ranked = Ranked(Str(args["eid"]));
                return new JObject { ["success"] = "1", ["data"] = new JArray(ranked.Take(Int(args["topCount"])).Select((u, i) => RankInfo(u, i + 1))) };
            }, "eid", "platform", "topCount");
            // The five entrants around the device's own place.
            DomainModels.Actions[Events + "actionCurrentFive"] = Act((server, args) =>
            {
                var ranked = Ranked(Str(args["eid"]));
                var mine = ranked.FindIndex(u => Str(u["device"]) == Str(args["deviceUniqueId"]));
                if (mine < 0) return new JObject { ["success"] = "0", ["data"] = new JArray() };
                var first = Math.Max(0, Math.Min(mine - 2, ranked.Count - 5));
                return new JObject { ["success"] = "1", ["data"] = new JArray(ranked.Skip(first).Take(5).Select((u, i) => RankInfo(u, first + i + 1))) };
            }, "eid", "platform", "deviceUniqueId");
            DomainModels.Actions[Events + "actionCheckRanking"] = Act((server, args) =>
            {
                var ranked = Ranked(Str(args["eid"]));
                var mine = ranked.FindIndex(u => Str(u["device"]) == Str(args["deviceUniqueId"]));
                return mine < 0 ? new JObject { ["success"] = "0" } : new JObject { ["success"] = "1", ["my_rank"] = (mine + 1).ToString(), ["all_rank"] = ranked.Count.ToString() };
            }, "eid", "platform", "deviceUniqueId");
            // An entrant's challenge picture: kept with the uploads under event/<eid>/<user id>.jpg, the entrant's pic its address.
            DomainModels.Actions[Events + "actionUploadChallengePic"] = Act((server, args) =>
            {
                var user = EventUsers.FirstOrDefault(u => Str(u["device"]) == Str(args["deviceUniqueId"]) && Str(u["eid"]) == Str(args["eid"]));
                if (user == null) return new JObject { ["success"] = "0" };
                var name = "event/" + Str(user["eid"]) + "/" + Str(user["user_id"]) + ".jpg";
                server.Uploads[name] = Convert.FromBase64String(Str(args["pic"]));
                user["pic"] = server.BaseUrl + name;
                user["last_update"] = (EventUsers.Max(u => Int(u["last_update"])) + 1).ToString();
                return new JObject { ["success"] = "1", ["pic"] = user["pic"] };
            }, "eid", "platform", "deviceUniqueId", "pic");

            // Cross promotion: the calling app (its short form or store path) learns its short name,
            // and gets the apps and quests changed since its last update.
            foreach (var first in new[] { "actionGetUpdateCrossPromoDataAtFirstTimeNew", "actionGetUpdatedCrossPromoDataNew" })
                DomainModels.Actions["EvdaFen_SelbeTia_CrossPromoQuestSystem." + first] = Act((server, args) =>
                {
                    var app = Str(args["app"]);
                    var mine = CrossPromoApps.FirstOrDefault(a => Str(a["app_short_form"]) == app || Str(a["android_path"]).Contains(app));
                    return new JObject
                    {
                        ["app_short_name"] = mine == null ? app : Str(mine["app_short_form"]), ["cross_promo_enable"] = mine == null ? "0" : "1",
                        ["server_time"] = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(), ["apps_lift_time_value"] = "1",
                        ["apps_priority"] = Table(CrossPromoApps.Where(a => Int(a["last_update"]) > Int(args["appsLastUpdate"]))),
                        ["init_quest"] = Table(CrossPromoQuests.Where(q => Int(q["last_update"]) > Int(args["iqLastUpdate"])))
                    };
                }, "device_unique_id", "device_model", "device_name", "graphics_device_name", "graphics_memory_size", "operating_system", "processor_count", "processor_type",
                   "system_memory_size", "screen_width", "screen_height", "version_name", "openudid", "macaddress", "appsLastUpdate", "iqLastUpdate", "app", "platform", "isBeta");
            // A device accepts a quest (one open state a quest), lists its quest and player states changed since
            // its last update, finishes events (tutorial, level, a target quest) and is reset to nothing.
            const string Promo = "EvdaFen_SelbeTia_CrossPromoQuestSystem.";
            DomainModels.Actions[Promo + "actionAcceptQuestNew"] = Act((server, args) =>
            {
                var device = PromoDevice(args["deviceId"]);
                var quest = Str(args["initialQuestId"]);
                if (!CrossPromoQuests.Any(q => Str(q["quest_id"]) == quest)) return new JObject { ["success"] = "0" };
                if (!QuestStates.Any(q => Str(q["device_id"]) == device && Str(q["quest_id"]) == quest && Str(q["state"]) != "rewarded"))
                    QuestStates.Add(new JObject { ["quest_state_record_id"] = (++questStatesMade).ToString(), ["device_id"] = device,
                        ["selbetia_user_id"] = Str(args["selbeTiaUserId"]), ["quest_id"] = quest, ["state"] = "accepted", ["is_completed_by_right_iq"] = "0", ["last_update"] = (++promoUpdates).ToString() });
                return new JObject { ["success"] = "1", ["quest_state_record"] = QuestStatesSince(device, args["qsLastUpdate"]) };
            }, "deviceId", "selbeTiaUserId", "initialQuestId", "qsLastUpdate", "isBeta");
            // The device's accepted quest state is completed, its completed one rewarded; any other is refused.
            foreach (var step in new[] { Tuple.Create("actionCompleteQuestNew", "accepted", "completed"), Tuple.Create("actionRewardQuest", "completed", "rewarded") })
                DomainModels.Actions[Promo + step.Item1] = Act((server, args) =>
                {
                    var device = PromoDevice(args["deviceId"]);
                    var state = QuestStates.FirstOrDefault(q => Str(q["device_id"]) == device && Str(q["quest_state_record_id"]) == Str(args["questStateId"]));
                    if (state == null || Str(state["state"]) != step.Item2) return new JObject { ["success"] = "0" };
                    state["state"] = step.Item3;
                    state["last_update"] = (++promoUpdates).ToString();
                    return new JObject { ["success"] = "1", ["quest_state_record"] = QuestStatesSince(device, args["qsLastUpdate"]) };
                }, "deviceId", "selbeTiaUserId", "questStateId", "qsLastUpdate", "isBeta");
            DomainModels.Actions[Promo + "actionGetUpdatedQuestState"] = Act((server, args) =>
            {
                var device = PromoDevice(args["deviceId"]);
                return new JObject
                {
                    ["quest_state_record"] = QuestStatesSince(device, args["qStateLastUpdate"]),
                    ["player_state_record"] = Table(PlayerStates.Where(p => Str(p["device_id"]) == device && Int(p["last_update"]) > Int(args["psrLastUpdate"])))
                };
            }, "deviceId", "meScoialId", "qStateLastUpdate", "app", "psrLastUpdate", "isBeta");
            // Event 0 finishes the tutorial, 1 reaches the level event_value, 2 finishes the target quest event_value; the state is the device's in the app.
            DomainModels.Actions[Promo + "actionFinishEvent"] = Act((server, args) =>
            {
                var device = PromoDevice(args["deviceId"]);
                var state = PlayerStates.FirstOrDefault(p => Str(p["device_id"]) == device && Str(p["belong_app"]) == Str(args["apps"]));
                if (state == null)
                    PlayerStates.Add(state = new JObject { ["psr_id"] = (++playerStatesMade).ToString(), ["device_id"] = device,
                        ["selbetia_user_id"] = Str(args["selbeTiaUserId"]), ["belong_app"] = Str(args["apps"]), ["level"] = "0", ["tutorial_finish"] = "0", ["extra_parameter"] = "{\"target_quest\":[]}", ["last_update"] = "0" });
                var value = Str(args["event_value"]);
                switch (Int(args["eventId"]))
                {
                    case 0: state["tutorial_finish"] = "1"; break;
                    case 1: state["level"] = value; break;
                    case 2:
                        var extra = JObject.Parse(Str(state["extra_parameter"]));
                        ((JArray)extra["target_quest"]).Add(value);
                        state["extra_parameter"] = extra.ToString(Newtonsoft.Json.Formatting.None);
                        break;
                    default: return new JObject { ["success"] = "0" };
                }
                state["last_update"] = (++promoUpdates).ToString();
                return new JObject { ["success"] = "1", ["player_state_record"] = Table(PlayerStates.Where(p => Str(p["device_id"]) == device && Int(p["last_update"]) > Int(args["psrLastUpdate"]))) };
            }, "deviceId", "selbeTiaUserId", "apps", "eventId", "event_value", "psrLastUpdate", "isBeta");
            DomainModels.Actions[Promo + "actionResetCrossPromoQuestForClient"] = Act((server, args) =>
            {
                var device = PromoDevice(args["deviceId"]);
                var removed = QuestStates.RemoveAll(q => Str(q["device_id"]) == device) + PlayerStates.RemoveAll(p => Str(p["device_id"]) == device);
                return new JObject { ["success"] = "1", ["removed"] = removed.ToString() };
            }, "deviceId", "meScoialId", "isBeta");

            // Friend requests: a request is a notification to its receiver until confirmed or deleted.
            DomainModels.Actions[Friends + "actionAdd"] = Act((server, args) =>
            {
                var id = (++notificationsMade).ToString();
                Notifications.Add(new JObject { ["selbetia_notification_id"] = id, ["request_from_id"] = Str(args["request_from_id"]), ["request_to_id"] = Str(args["request_to_id"]), ["state"] = "requested" });
                return new JObject { ["selbetia_notification_id"] = id };
            }, "request_from_id", "request_to_id");
            DomainModels.Actions[Friends + "actionConfirmFriendRequest"] = Act((server, args) =>
            {
                var request = Notifications.FirstOrDefault(n => Str(n["request_from_id"]) == Str(args["request_from_id"]) && Str(n["request_to_id"]) == Str(args["request_to_id"]) && Str(n["state"]) == "requested");
                if (request != null) request["state"] = "friends";
                return new JObject { ["result"] = request != null ? "1" : "0" };
            }, "request_from_id", "request_to_id");
            DomainModels.Actions[Friends + "actionDelete"] = Act((server, args) =>
                new JObject { ["result"] = Notifications.RemoveAll(n => Str(n["request_to_id"]) == Str(args["request_to_id"]) && Str(n["selbetia_notification_id"]) == Str(args["selbetia_notification_id"])).ToString() },
                "request_to_id", "selbetia_notification_id");
            DomainModels.Actions["EvdaFen_SelbeTia_SelbeTiaNotification_EventUpdateNotificationManager.actionDeleteRecord"] = Act((server, args) =>
                new JObject { ["result"] = Notifications.RemoveAll(n => Str(n["selbetia_notification_id"]) == Str(args["selbetia_notification_id"])).ToString() },
                "selbetia_user_id", "selbetia_notification_id", "date");

            // Uploaded zips are kept under user_db_backup/<name>.zip and served from there.
            DomainModels.Actions[Backup + "actionSaveProgress"] = new DomainModels.Action
            {
                ArgumentNames = new[] { "device_unique_id", "app", "app_version", "data" },
                Answer = (server, args) =>
                {
                    var bytes = Convert.FromBase64String((string)args["data"]);
                    var name = Guid.NewGuid().ToString("N") + ".zip";
                    server.WithState(() => server.Uploads["user_db_backup/" + name] = bytes);
                    return new JObject { ["datetime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["size"] = bytes.Length, ["path"] = name };
                }
            };
            DomainModels.Actions[Backup + "actionSetUserBackUpPath"] = new DomainModels.Action
            {
                ArgumentNames = new[] { "app", "device_unique_id", "platform", "app_version", "user_level", "backup_path", "facebook_id" },
                Answer = (server, args) =>
                {
                    var record = new JObject(args.Select(a => new JProperty(a.Key, a.Value)));
                    record["upload_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    server.WithState(() => { Backups.Add(record); return Backups.Count; });
                    return new JObject { ["success"] = 1 };
                }
            };
            // The backups of the device, and of the account when one is given.
            DomainModels.Actions[Backup + "actionGetUserBackUps"] = new DomainModels.Action
            {
                ArgumentNames = new[] { "app", "device_unique_id", "facebook_id" },
                Answer = (server, args) =>
                {
                    var device = (string)args["device_unique_id"];
                    var facebook = (string)args["facebook_id"];
                    return new JObject { ["backups"] = server.WithState(() => new JArray(Backups.Where(b =>
                        (!string.IsNullOrEmpty(device) && (string)b["device_unique_id"] == device) ||
                        (!string.IsNullOrEmpty(facebook) && facebook != "none" && (string)b["facebook_id"] == facebook)).Select(b => b.DeepClone()))) };
                }
            };
            GameServer.Routes["GET user_db_backup/"] = request =>
            {
                var server = GameServer.Current;
                byte[] bytes = null;
                server.WithState(() => server.Uploads.TryGetValue(request.Path, out bytes));
                return bytes == null ? ServerResponse.NotFound(request.Path) : new ServerResponse { ContentType = "application/zip", Body = bytes };
            };
        }
    }
}
