/*
 * Drives the game's social features end to end against one shared test server: cloud backups,
 * announcements, clubs, chat, profiles, friends, loop events and cross promotion. Each test starts
 * callback-based calls and blocks on FrameLoop.WaitFor until a callback has stored its result,
 * then checks both the client's state and the server's tables. The server's tables are read and
 * seeded through Server.WithState, which returns the value of the function it is given.
 * SocialTests prepares the dispatcher, application details, storage and preferences before every
 * test. SocialFeaturesTests builds a whole GameController, its databases and MvvmCross singletons
 * once in static fields, and every later test reuses them, so the tests leave the server as they
 * found it (for example, each club they found is closed again).
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.SelbeTia.Announcement;
using EvdaFen.Threading;
using EvdaFen.UserService;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.FrameLoop;

namespace Game.Tests
{
    /// <summary>
    /// Tests that need only the dispatcher, the application details, storage and preferences,
    /// without a running GameController.
    /// </summary>
    public class SocialTests
    {
        /// <summary>
        /// One server instance serves every test class, so records added here stay visible to later
        /// tests.
        /// </summary>
        static readonly GameServer Server = TestServer.Instance;
        /// <summary>
        /// Static, so the runner GameObject is created once even though xUnit builds a new instance
        /// of the class for every test.
        /// </summary>
        static UIThreadDispatcherRunner dispatcherRunner;

        /// <summary>
        /// Runs before each test; every step is guarded or repeatable, so running it many times
        /// leaves a single set of singletons.
        /// </summary>
        public SocialTests()
        {
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            // The runner component lives on a GameObject; keeping it in the static field stops
            // later constructions from adding another.
            if (dispatcherRunner == null)
                dispatcherRunner = new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
            // The skin is chosen first so that the Has/Add check and CurrentDetails below all
            // refer to the same entry.
            ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            // The details are added only when absent, so constructing the class again does not
            // register the same skin twice.
            if (!ApplicationDetails.Has(ApplicationDetails.CurrentSkin))
                ApplicationDetails.Add(ApplicationDetails.CurrentSkin, new EvdaFenApplicationDetails
                {
                    AppCode = "omg",
                    ApplicationVersion = "1.4.2",
                    AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
                });
            // Preferences takes StoragePath.Instance, so storage has to be instantiated first.
            StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
        }


        // Cloud backup: the user's files are zipped, uploaded and recorded with the level; the list
        // names the newest and the highest-level backup, and the newest comes back unpacked.
        [Fact]
        public void BackupIsUploadedListedAndRestored()
        {
            // The two writes of user.db differ only in their level marker, which tells the test
            // which backup came back when it is restored.
            var userDb = StoragePath.Instance.GetSecureDocumentPath("user.db");
            File.WriteAllText(userDb, "level 12 data");
            // Gives the backup a preferences file; the restored folder is later checked for
            // playerPrefs.txt.
            File.WriteAllText(StandardCloudBackupManager.PlayerPreferenceFileNamePath, "{\"coins\":\"5\"}");
            // Clearing the timestamp makes the WaitFor below detect completion of this upload
            // rather than one from an earlier test.
            StandardCloudBackupManager.LastBackupDateTime = null;
            // Level 12 is uploaded with the zip that ZipBackup has just built; it should later be
            // reported as the highest-level backup.
            StandardCloudBackupManager.DailyBackup(12, string.Empty, StandardCloudBackupManager.ZipBackup());
            WaitFor(() => StandardCloudBackupManager.LastBackupDateTime.HasValue);

            File.WriteAllText(userDb, "level 7 data");
            StandardCloudBackupManager.LastBackupDateTime = null;
            // The zip path is empty here, yet the restore below reads "level 7 data", so this call
            // still uploads the current user.db.
            StandardCloudBackupManager.DailyBackup(7, string.Empty, string.Empty);
            WaitFor(() => StandardCloudBackupManager.LastBackupDateTime.HasValue);

            // Cleared so that the WaitFor below waits for the answer to this GetLatest call.
            StandardCloudBackupManager.latestData = null;
            StandardCloudBackupManager.GetLatest(EvdaFen.SystemInfo.DeviceUniqueIdentifier, string.Empty);
            WaitFor(() => StandardCloudBackupManager.latestData != null);
            // At least two, not exactly two: the shared server may already hold backups from
            // earlier runs or tests.
            Assert.True(StandardCloudBackupManager.allBackups.Count >= 2);
            // The newest backup is the level 7 one, even though level 12 is higher;
            // highestLevelData keeps the level 12 one.
            Assert.Equal("7", StandardCloudBackupManager.latestData["user_level"].ToString());
            Assert.True(int.Parse(StandardCloudBackupManager.highestLevelData["user_level"].ToString()) >= 12);

            string folder = null;
            // The callback receives the folder holding the unpacked newest backup; folder stays
            // null until then.
            StandardCloudBackupManager.GetLatestBackup(path => folder = path);
            WaitFor(() => folder != null);
            Assert.Equal("level 7 data", File.ReadAllText(Path.Combine(folder, "user.db")));
            Assert.True(File.Exists(Path.Combine(folder, "playerPrefs.txt")));

            Hashtable other = null;
            var asked = false;
            // The device and account are unknown to the server. The callback still runs with a
            // null table, so the separate flag tells "answered with nothing" apart from "not yet
            // answered".
            StandardCloudBackupManager.GetLatestDynamo(hash => { other = hash; asked = true; }, "another-device", "no-such-account");
            WaitFor(() => asked);
            Assert.Null(other);
        }
    
        // Announcements: the client gets the newest one it has not seen, once; a later one is offered again.
        [Fact]
        public void AnnouncementIsShownOnceUntilANewerOne()
        {
            // Resetting the stored highest id to 0 makes announcements 1 and 2 both count as
            // unseen.
            Preferences.Instance.SetInt("max_announcement_id", 0);
            // The function returns 0 only because WithState takes a function that returns a value.
            Server.WithState(() =>
            {
                // content_json and button_json are JSON documents carried as strings inside the
                // record; only announcement 2 has a button list.
                Social.Announcements.Add(new JObject { ["ann_id"] = "1", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Old sale\"}", ["button_json"] = "{\"has_close_button\":\"1\"}" });
                Social.Announcements.Add(new JObject { ["ann_id"] = "2", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Spring sale\"}", ["button_json"] = "{\"has_close_button\":\"1\",\"button\":[{\"title\":\"Go\",\"link\":\"shop\"}]}" });
                return 0;
            });
            AnnouncementData shown = null;
            int answers = 0;
            // Every answer overwrites shown, so a reply with no announcement leaves it null, and
            // answers counts the replies.
            Action<bool, AnnouncementData> got = (success, data) => { shown = data; answers++; };

            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 1);
            // Of the two unseen announcements, id 2 (the newer) is the one shown; id 1 is skipped.
            Assert.Equal("Spring sale", shown.Title);
            Assert.Equal("Go", shown.GetButtonList()[0].Title);
            // The shown id is stored, so the next request treats ids up to 2 as seen.
            Assert.Equal(2, AnnouncementData.MaxAnnouncementId);

            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 2);
            // Nothing is newer than 2, so the second reply carries no announcement.
            Assert.Null(shown);

            // Id 3 is above the stored 2, so the next request offers it even though its
            // button_json is empty.
            Server.WithState(() => { Social.Announcements.Add(new JObject { ["ann_id"] = "3", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Summer sale\"}", ["button_json"] = "{}" }); return 0; });
            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 3);
            Assert.Equal("Summer sale", shown.Title);
        }

        // A pushed panel loads its view (and so its view model) before it is told it will appear: the club panels read it there.
        [Fact]
        public void PushedPanelLoadsBeforeItAppears()
        {
            // A navigation controller with no root, so the pushed panel is the only view
            // controller on it.
            var nav = UIKit.UINavigationController.Create().InitWithRootViewController(null);
            var panel = new GameObject("Panel").AddComponent<OrderRecorder>();
            nav.PushViewController(panel, false);
            // Each hook appends its word and a space; "load appear " means ViewDidLoad ran before
            // ViewWillAppear.
            Assert.Equal("load appear ", panel.Order);
        }

        /// <summary>
        /// Records the order in which the controller's lifecycle hooks are called.
        /// </summary>
        class OrderRecorder : UIKit.UIViewController
        {
            public string Order = string.Empty;
            protected override void ViewDidLoad() { Order += "load "; }
            public override void ViewWillAppear(bool animated) { Order += "appear "; }
        }
    }
}

namespace Game.Tests
{
    using System.Collections.Generic;
    using Cirrious.CrossCore;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Cirrious.MvvmCross.Plugins.UserInteraction;
    using EvdaFen.Data;
    using EvdaFen.Diagnostics;
    using EvdaFen.Net.Datamodel;
    using EvdaFen.SelbeTia.LoopEvent;
    using EvdaFen.WebService.Social;
    using SellaZo.Services;

    /// <summary>The social features (clubs, chat, profiles, friends, events) through the game's services, on the game's databases as GameController.Init joins them.</summary>
    public class SocialFeaturesTests
    {
        /// <summary>
        /// The same shared server as in SocialTests; this class seeds its own records on it.
        /// </summary>
        static readonly GameServer Server = TestServer.Instance;
        /// <summary>
        /// Static, together with userData, so that the whole game built by the first constructor
        /// serves every later test.
        /// </summary>
        static GameController game;
        static UserDataService userData;
        /// <summary>
        /// Alerts that view models show land here. Tests clear the list and then wait for its count
        /// to reach a value.
        /// </summary>
        static readonly List<Alert> Alerts = new List<Alert>();

        /// <summary>Records the alerts that view models show (the screen's part).</summary>
        class AlertRecorder : IMvxUserInteraction
        {
            /// <summary>
            /// Reports that no alert is open, so callers never wait for one to close.
            /// </summary>
            public bool IsAlertExist { get { return false; } }
            /// <summary>
            /// Only records the alert under a lock on the list; onClose is never called.
            /// </summary>
            public void ShowAlert<TView>(Alert alert, Action<Alert> onClose) { lock (Alerts) Alerts.Add(alert); }
        }

        public SocialFeaturesTests()
        {
            // Setup runs only the first time; every later construction returns at once and reuses
            // the static game.
            if (game != null) return;
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            // This runner is not stored, so the guard on game is what keeps it to one.
            new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
            // The "N" format gives the GUID as 32 hex digits without hyphens, so each run gets a
            // new, empty data folder.
            string data = Path.Combine(Path.GetTempPath(), "social-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // Both variables are set before StoragePath is instantiated and before any database is
            // created.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            if (!ApplicationDetails.Has(ApplicationSkin.EvdaFen))
                ApplicationDetails.Add(ApplicationSkin.EvdaFen, new EvdaFenApplicationDetails
                {
                    AppCode = "omg",
                    ApplicationVersion = "1.4.2",
                    AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
                });
            // The skin is chosen here, after the Add, but before Preferences reads CurrentDetails.
            ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
            string cwd = Directory.GetCurrentDirectory();
            // The current directory moves to the data folder only while the app database is
            // created. The finally block puts it back even if creation throws.
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            // The user database goes into the secure document folder, where the connection below
            // and the cloud backups find user.db.
            new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));

            // These singletons are registered before any service or view model that resolves them
            // is created; the statistics service gets no collectors and no loggers.
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxUserInteraction>(new AlertRecorder());
            Mvx.RegisterSingleton<StatisticsService>(new StatisticsService(new IStatisticsCollectable[0], new IEventLoggable[0], null));
            // The trailing slash is needed because the log file names are appended by plain
            // concatenation.
            string logPath = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logPath + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logPath + "GemTransactionLog.dk");
            // The same instance is registered with Mvx and passed to game.Init, so the services
            // and the tests share one user state.
            userData = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton<UserDataService>(userData);
            // Opens user.db with app.db attached, so queries on one connection can reach both
            // databases.
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            // The handler is attached before Connect so that the new connection reaches both the
            // static data-access Connection and userData when the event fires.
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; userData.Connection = c; };
            db.Connect();
            db.Upgrade(new List<int>());
            // The scene's character pool with the dialog character's prefab (the profile shows one).
            new GameObject("SpawnPool (Asset)").AddComponent<PathologicalGames.SpawnPool>();
            // The character pool is given one prefab, inactive and parented under the pool,
            // carrying a CharacterComponent. CreatePrefabPool registers it with the pool.
            var pool = new GameObject("SpawnPool (Character)").AddComponent<PathologicalGames.SpawnPool>();
            var prefab = new GameObject("CharacterComponentDialog");
            prefab.SetActive(false);
            prefab.transform.parent = pool.transform;
            prefab.AddComponent<EvdaFen.Solvavo.CharacterComponent>();
            pool.CreatePrefabPool(new PathologicalGames.PrefabPool(prefab.transform));
            new GameObject("CloseUpCamera").AddComponent<CloseUpCameraController>().Camera = new GameObject("CloseUp").AddComponent<Camera>();
            // GameController's dependencies are assigned before Init, which is called only after
            // all of them and the version controller exist.
            game = new GameObject("GameController").AddComponent<GameController>();
            game.TileController = new GameObject("TileController").AddComponent<TileController>();
            game.DialogCamera = new GameObject("DialogCamera").AddComponent<Camera>();
            game.AssetSolvavoService = new GameObject("AssetSolvavoService").AddComponent<AssetSolvavoService>();
            // The version controller carries the "VersionController" tag, and one
            // VersionControlObject serves all three platforms.
            var versions = new GameObject("VersionController") { tag = "VersionController" }.AddComponent<VersionController>();
            versions.AndroidVersionControlObject = versions.AmazonVersionControlObject = versions.IOSVersionControlObject = new VersionControlObject();
            game.Init(userData);
            // An analytics service is created only if none exists yet.
            if (OmgGoogleAnalyticsService.Instance == null)
                new GameObject("GoogleAnalytics").AddComponent<OmgGoogleAnalyticsService>();
            userData.Init();
            HttpRequest.Init();
            // Tests start only after the connection test has finished and found the network
            // available, so requests are not made offline.
            WaitFor(() => HttpRequest.IsInternetConnectionTested && HttpRequest.IsInternetConnectionAvailable);
            // What the start does once the server allows social features.
            game.IsSocialFeatureEnabled = true;
            // Follows the flag above, as the game's start does once social features are allowed.
            Setup.PreRegisterSocialMediaService();
        }


        /// <summary>Another player's profile, as that player's device gets it from the social service.</summary>
        static UserProfile OtherPlayer(string device)
        {
            // Asks the server for the profile belonging to a device, with an empty account id.
            // Calling it again for the same device returns that player's current profile, which
            // the club test uses to see a join or a leave.
            UserProfile profile = null;
            new SocialWebService().ActionGetUserProfile_1(new Dictionary<string, string> { { "gameName", "omg" }, { "deviceUniqueId", device }, { "facebookId", string.Empty } },
                (response, request) =>
                {
                    var fields = new Dictionary<string, string>();
                    // Every value of the JSON reply becomes a string by ToString, which is the
                    // form the UserProfile constructor takes.
                    foreach (DictionaryEntry entry in response.GetJsonData()) fields[entry.Key.ToString()] = entry.Value.ToString();
                    profile = new UserProfile(fields);
                }).Commit();
            WaitFor(() => profile != null);
            return profile;
        }

        /// <summary>Sends an action of one of the studio's social clients (classes internal to the game) with its handler.</summary>
        static void Send(string client, string action, Delegate handler, params object[] args)
        {
            // The client class is looked up by name in the assembly that holds DataModel, under
            // EvdaFen.WebService.SelbeTia. The true argument lets Activator use a non-public
            // constructor.
            var service = Activator.CreateInstance(typeof(DataModel).Assembly.GetType("EvdaFen.WebService.SelbeTia." + client), true);
            // The lookup signature is one object parameter per argument plus the handler's exact
            // delegate type. For example, Ask(Friends, "ActionAddFriend", third, to) looks for
            // ActionAddFriend(object, object, JsonResponseHandler). A method with other parameter
            // types is not matched.
            var types = args.Select(a => typeof(object)).Concat(new[] { handler.GetType() }).ToArray();
            ((DataModelRequest)service.GetType().GetMethod(action, types).Invoke(service, args.Concat(new object[] { handler }).ToArray())).Commit();
        }

        /// <summary>
        /// Sends an action with a JSON handler and returns the reply's table once it arrives.
        /// </summary>
        static Hashtable Ask(string client, string action, params object[] args)
        {
            Hashtable answer = null;
            Send(client, action, new DataModel.JsonResponseHandler((response, request) => answer = response.GetJsonData()), args);
            WaitFor(() => answer != null);
            return answer;
        }

        /// <summary>
        /// Sends FindGetFriendList for one user and returns the reply's rows; the mentorship client
        /// is read the same way.
        /// </summary>
        static DataMatrix FriendList(string client, object user)
        {
            DataMatrix rows = null;
            Send(client, "FindGetFriendList", new DataModel.DataMatrixHandler((matrix, request) => rows = matrix), user);
            WaitFor(() => rows != null);
            return rows;
        }

        /// <summary>
        /// Besides returning the profile, the call refreshes DynamoDBService.MyUserProfile (the
        /// first club test checks that the ids match). Several helpers call it only for that
        /// refresh.
        /// </summary>
        static UserProfile MyProfile()
        {
            UserProfile me = null;
            DynamoDBService.GetUserProfile((status, profile) => me = profile);
            WaitFor(() => me != null);
            return me;
        }

        /// <summary>
        /// Turns a callback API into a blocking call. The callback must pass a non-null value, or
        /// WaitFor never ends; that is why the club search maps a null list to an empty one.
        /// </summary>
        static T Wait<T>(Action<Action<T>> call) where T : class
        {
            T result = null;
            call(r => result = r);
            WaitFor(() => result != null);
            return result;
        }

        // Clubs: the own profile founds a club through the create panel (an empty name is refused
        // there, before the service is asked, and costs nothing; the club costs its price once), a
        // second player finds it by name, asks to join, the leader accepts; the leader edits the
        // club's name and description, lists the members, and the second player leaves.
        [Fact]
        public void ClubIsCreatedFoundJoinedEditedAndLeft()
        {
            // The club service is resolved from Mvx, where the game's setup has registered it.
            var clubs = Mvx.Resolve<ClubService>();
            var me = MyProfile();
            Assert.Equal(me.user_id, DynamoDBService.MyUserProfile.user_id);
            // "none" is the club_id of a profile that belongs to no club.
            Assert.Equal("none", me.club_id);
            // Gems are earned first so the club can be paid for; gems holds the balance before any
            // attempt.
            userData.EarnGem(100);
            int gems = userData.UserData.UserGem;

            var create = new ClubCreatePanelViewModel(userData);
            create.Init(new ClubCreatePanelViewModel.Params { FROM = "test" });
            Alerts.Clear();
            // An empty name gives an alert. The server holds no club with "Tea" in its name and
            // the gem balance is unchanged, so the refusal happens before the service is asked or
            // anything is charged.
            create.CreateClubCommand.Execute(string.Empty);
            WaitFor(() => Alerts.Count == 1);
            Assert.Equal("Please enter a club name.", Alerts[0].Content);
            Assert.Equal(0, Server.WithState(() => GameServerStandIn.Social.Clubs.Count(c => c["club_display_name"].ToString().Contains("Tea"))));
            Assert.Equal(gems, userData.UserData.UserGem);

            create.CreateClubCommand.Execute("Tea Club");
            // The panel's path ends in ClubStatus.JOINNED (spelled so in the code), with the new
            // club as MyClubInfo.
            WaitFor(() => clubs.ClubStatus == ClubStatus.JOINNED && clubs.MyClubInfo.ClubDisplayName == "Tea Club");
            WaitFor(() => Alerts.Count == 2);
            // The price is create.Gem and it is taken once. For example, with 100 earned and a
            // price of 50, the balance drops from gems to gems - 50.
            Assert.Equal(gems - create.Gem, userData.UserData.UserGem);
            Assert.Equal("Leader", DynamoDBService.MyUserProfile.club_position);
            var club = clubs.MyClubInfo;

            var other = OtherPlayer("second-device");
            // The lower-case query "tea" finds "Tea Club". Single also shows that no other club
            // matches.
            var found = Wait<List<ClubInfo>>(done => clubs.GetClubByName("tea", (status, list) => done(list ?? new List<ClubInfo>())));
            Assert.Equal(club.ClubId, found.Single().ClubId);
            // The callback reports status and message joined by a space, so success is checked
            // with StartsWith.
            string asked = Wait<string>(done => clubs.RequestJoinClub(other, found[0], (status, profile, message) => done(status + " " + message)));
            Assert.StartsWith("SUCCESS", asked);
            var requests = Wait<List<UserProfile>>(done => clubs.GetClubRequestByClubId(club.ClubId, (status, list) => done(list)));
            Assert.Equal(other.user_id, requests.Single().user_id);
            // The leader accepts by passing the profile taken from the request list.
            string joined = Wait<string>(done => clubs.JoinClub(requests[0], (status, profile, message) => done(status.ToString())));
            Assert.Equal("SUCCESS", joined);

            // Each edit works on a clone, so the club object keeps its original values.
            var edited = club.Clone();
            edited.ClubDisplayName = "Tea Room";
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.UpdateClubInfo(edited, (status, info) => done(status.ToString()))));
            edited = club.Clone();
            // The second edit sends an empty name with a new description. The stored name stays
            // "Tea Room" while the description changes, so an empty name is not written.
            edited.ClubDisplayName = string.Empty;
            edited.ClubDescription = "Green & black";
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.UpdateClubInfo(edited, (status, info) => done(status.ToString()))));
            var stored = Wait<List<ClubInfo>>(done => clubs.GetClubById(club.ClubId, (status, list) => done(list))).Single();
            Assert.Equal("Tea Room", stored.ClubDisplayName);
            Assert.Equal("Green & black", stored.ClubDescription);
            // The member count comes back as a string: leader plus one member gives "2".
            Assert.Equal("2", stored.ClubMember);

            var members = Wait<List<UserProfile>>(done => clubs.GetClubMemberByClubId(club.ClubId, (status, list) => done(list)));
            // The two id lists are sorted before they are compared, because the members' order is
            // not fixed.
            Assert.Equal(new[] { me.user_id, other.user_id }.OrderBy(x => x), members.Select(m => m.user_id).OrderBy(x => x));
            Assert.Equal("Leader", members.Single(m => m.user_id == me.user_id).club_position);

            // Fetched again so the profile passed to LeaveClub carries the membership from the
            // join.
            other = OtherPlayer("second-device");
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.LeaveClub(other, (status, profile) => done(status.ToString()))));
            members = Wait<List<UserProfile>>(done => clubs.GetClubMemberByClubId(club.ClubId, (status, list) => done(list)));
            Assert.Equal(me.user_id, members.Single().user_id);
            Assert.Equal("none", OtherPlayer("second-device").club_id);
            // The leader is now the last member, so leaving closes the club; the server then holds
            // no record with its id.
            LeaveOwnClub();
            Assert.Equal(0, Server.WithState(() => GameServerStandIn.Social.Clubs.Count(c => c["club_id"].ToString() == club.ClubId)));
        }

        /// <summary>The own player founds a club through the club service and the game loads it as the create panel does (social registration).</summary>
        static ClubInfo FoundOwnClub(string name)
        {
            var clubs = Mvx.Resolve<ClubService>();
            // Refreshes MyUserProfile, which CreateClub is given.
            MyProfile();
            // Status and reason are concatenated, so "SUCCESS" means the reason was empty.
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.CreateClub(DynamoDBService.MyUserProfile, name, (status, reason) => done(status + reason))));
            LoadingStatus? loaded = null;
            Setup.RegisterSocialMediaService(status => loaded = status);
            // Waits both for the registration callback and for the service to report
            // ClubStatus.YESCLUB, so MyClubInfo is loaded before it is read.
            WaitFor(() => loaded != null && clubs.ClubStatus == ClubStatus.YESCLUB);
            Assert.Equal(name, clubs.MyClubInfo.ClubDisplayName);
            return clubs.MyClubInfo;
        }

        /// <summary>The leader, the last member, leaves: the club closes.</summary>
        static void LeaveOwnClub()
        {
            var clubs = Mvx.Resolve<ClubService>();
            // Refreshes MyUserProfile so the leave uses the current club membership.
            MyProfile();
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.LeaveClub(DynamoDBService.MyUserProfile, (status, profile) => done(status.ToString()))));
            Assert.Equal("none", MyProfile().club_id);
        }

        /// <summary>
        /// Puts a device's player into the club: the request is made and then accepted with that
        /// same profile. Returns the profile fetched again, which carries the membership.
        /// </summary>
        static UserProfile Member(ClubInfo club, string device)
        {
            var clubs = Mvx.Resolve<ClubService>();
            var other = OtherPlayer(device);
            Assert.StartsWith("SUCCESS", Wait<string>(done => clubs.RequestJoinClub(other, club, (status, profile, message) => done(status + " " + message))));
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.JoinClub(other, (status, profile, message) => done(status.ToString()))));
            return OtherPlayer(device);
        }

        // Profiles: the profile panel shows the own profile (from the local game, the name edited
        // through the social service), and another player's profile with the portfolio read from
        // that player's latest cloud backup (their user.db: a ranked fashion contest entry, not the
        // preferences database beside it).
        [Fact]
        public void OwnAndAnotherPlayersProfileWithPortfolio()
        {
            // The panel opens while the profile is still on its way and fills in when it arrives.
            // (Its dialog character needs the animation art (3DPackages/Animation); without it the
            // character's creation fails after the profile, status list and database are in place.)
            DynamoDBService.SelectedProfile = null;
            // With no selected profile the panel shows the own profile. The request started here,
            // with an empty callback, leaves the status at LOADING when the panel opens.
            DynamoDBService.GetUserProfile((status, profile) => { });
            Assert.Equal(LoadingStatus.LOADING, DynamoDBService.ProfileStatus);
            var mine = new ProfilePanelViewModel();
            mine.ShowProfile(new ProfilePanelViewModel.Params { PreviousState = string.Empty });
            // The panel fills in UserProfile once the pending request answers.
            WaitFor(() => mine.UserProfile != null);
            Assert.True(mine.IsMe);
            Assert.Same(DynamoDBService.MyUserProfile, mine.UserProfile);
            // The own profile reads the game's own database connection.
            Assert.Same(userData.Connection, mine.Connection);
            Assert.NotEmpty(mine.ProfileStatusList);
            // The rename goes through the server; WaitFor refetches the profile until the new name
            // appears there.
            mine.EditNameFinishCommand.Execute("Rose");
            WaitFor(() => MyProfile().user_display_name == "Rose");
            Assert.Equal("Rose", DynamoDBService.MyUserProfile.user_display_name);

            // The other player's device backed up its user.db, which holds a ranked entry of the
            // fashion contest, beside the preferences database: here this device's files, as the backup zips them.
            var contest = game.ContestService.ContestDictionary.Values.First(c => c.IsFashionContest);
            // A ranked entry (rank 1 of 40) is written to the local user.db, so it is included in
            // the zip built below.
            userData.Connection.Insert(new SellaZo.Models.DB.UserContest { ContestId = contest.ContestId, Ranking = 1, TotalUser = 40, SubmittedPath = "contest/1.jpg" });
            // The preferences database sits beside user.db; the portfolio must come from user.db,
            // not from this file.
            Assert.True(File.Exists(StandardCloudBackupManager.PlayerPreferenceDBFileNamePath));
            var zip = StandardCloudBackupManager.ZipBackup();
            var other = OtherPlayer("portfolio-device");
            Server.WithState(() =>
            {
                // The zip is stored under "user_db_backup/" while the backup record names only
                // "portfolio.zip". App "42" is the AppId given to this skin's Android details, and
                // user_level is "9".
                Server.Uploads["user_db_backup/portfolio.zip"] = File.ReadAllBytes(zip);
                GameServerStandIn.Social.Backups.Add(new JObject { ["app"] = "42", ["device_unique_id"] = "portfolio-device", ["platform"] = "ggl", ["app_version"] = "1.4.2",
                    ["user_level"] = "9", ["backup_path"] = "portfolio.zip", ["facebook_id"] = string.Empty, ["upload_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") });
                return 0;
            });

            // Choosing another player's profile makes the panel show theirs, so IsMe is false at
            // once.
            DynamoDBService.SelectedProfile = other;
            var theirs = new ProfilePanelViewModel();
            theirs.ShowProfile(new ProfilePanelViewModel.Params { PreviousState = string.Empty });
            Assert.False(theirs.IsMe);
            // The panel is ready when loading has succeeded and it has a connection; the portfolio
            // below is read from the downloaded backup.
            WaitFor(() => theirs.LoadStatus == LoadingStatus.SUCCESS && theirs.Connection != null);
            Assert.Equal(other.user_id, theirs.UserProfile.user_id);
            WaitFor(() => theirs.ProfileStatusList.Count > 0);
            theirs.PortfolioDressupCommand.Execute(string.Empty);
            // PorfolioList (spelled so in the code) is turned into the list of portfolio elements.
            theirs.UpdatePortfolioElement(theirs.PorfolioList);
            var entry = theirs.PortfolioElementList.Single();
            // Rank, title and picture path all come from the row inserted above: rank 1, the
            // contest's title and "contest/1.jpg".
            Assert.Equal("1", entry.Rank);
            Assert.Equal(contest.Title, entry.Title);
            Assert.Equal("contest/1.jpg", entry.URL);
            // Cleared so later tests that open the profile panel show the own profile.
            DynamoDBService.SelectedProfile = null;
        }

        // Friends and accounts: the device logs in (its profile is found by the device), links an account and
        // a new device that logs in with that account gets the same profile; a friend request is
        // sent, confirmed and its notification deleted; friends, mentorship and progress sync go
        // through the studio's social clients. (Progress goes up and back down as the cloud backup:
        // SocialTests.BackupIsUploadedListedAndRestored.)
        [Fact]
        public void DeviceLoginAccountTransferAndFriendRequest()
        {
            var me = MyProfile();
            // The device login finds the profile by this device's id, and a second request returns
            // the same user.
            Assert.Equal(EvdaFen.SystemInfo.DeviceUniqueIdentifier, me.device_unique_id);
            Assert.Equal(me.user_id, MyProfile().user_id);

            // The account id is built from the user id, so it differs for every user;
            // UpdateFacebookId saves it on the server.
            DynamoDBService.MyUserProfile.facebook_id = "account-" + me.user_id;
            string linked = null;
            DynamoDBService.UpdateFacebookId(DynamoDBService.MyUserProfile, (status, message) => linked = status.ToString());
            WaitFor(() => linked != null);
            Assert.Equal("SUCCESS", linked);
            UserProfile onNewPhone = null;
            // An unknown device id together with the linked account returns the linked user, so
            // the account decides the profile.
            new SocialWebService().ActionGetUserProfile_1(new Dictionary<string, string> { { "gameName", "omg" }, { "deviceUniqueId", "new-phone" }, { "facebookId", "account-" + me.user_id } },
                (response, request) =>
                {
                    var fields = new Dictionary<string, string>();
                    foreach (DictionaryEntry entry in response.GetJsonData()) fields[entry.Key.ToString()] = entry.Value.ToString();
                    onNewPhone = new UserProfile(fields);
                }).Commit();
            WaitFor(() => onNewPhone != null);
            Assert.Equal(me.user_id, onNewPhone.user_id);
            Assert.NotEqual(me.user_id, OtherPlayer("friend-device").user_id);

            // The notification API takes integer ids, so the two user ids are parsed.
            int from = int.Parse(me.user_id), to = int.Parse(OtherPlayer("friend-device").user_id);
            var notification = new GameObject("Notification").AddComponent<EvdaFen.WebService.SelbeTia.Notification>();
            // Reads the newest notification from one user to the other through WithState on each
            // call; it returns null once the notification is deleted.
            Func<JObject> request = () => Server.WithState(() => GameServerStandIn.Social.Notifications.LastOrDefault(n => n["request_from_id"].ToString() == from.ToString() && n["request_to_id"].ToString() == to.ToString()));
            notification.AddFriendNotification(from, to);
            WaitFor(() => request() != null);
            // A new request is in state "requested"; confirming it moves it to "friends".
            Assert.Equal("requested", request()["state"].ToString());
            notification.ConfirmFriendRequest(from, to);
            WaitFor(() => request()["state"].ToString() == "friends");
            // The delete names the receiving user and the notification's id as stored on the
            // server.
            notification.DelFriendNotification(to, int.Parse(request()["selbetia_notification_id"].ToString()));
            WaitFor(() => request() == null);

            // The studio's social clients: a third player asks the friend, who accepts, and asks the
            // account's player, found by the account's id, who declines; the third player's list
            // shows the friend, who is then removed; the friend asks the third player to be their
            // mentor, who accepts; the friend's progress is kept.
            const string Friends = "SelbeTiaFriendSystemWebService", Mentors = "SelbeTiaMentorshipSystemWebService";
            // Arguments reach the clients as objects, so the string id here and the integer ids
            // above can be mixed.
            string third = OtherPlayer("third-device").user_id;
            Assert.Equal("requested", Ask(Friends, "ActionAddFriend", third, to)["status"]);
            Assert.Equal("accepted", Ask(Friends, "ActionAcceptFriend", third, to)["status"]);
            // The account id resolves to the account's user id.
            Assert.Equal(me.user_id, Ask(Friends, "ActionAddFriendByFacebook", third, "account-" + me.user_id)["user_id"]);
            // This client answers a decline with "success" = "1" instead of a status.
            Assert.Equal("1", Ask(Friends, "ActionDeclineFriend", third, from)["success"]);
            var friend = FriendList(Friends, third).Single();
            // The list holds only the accepted friend: the declined request does not appear.
            Assert.Equal(new[] { to.ToString(), "accepted" }, new[] { friend.GetValueAsString("selbetia_user_id"), friend.GetValueAsString("status") });
            // The friendship is removed with the friend's id first, the reverse of the order used
            // to add it; afterwards the third player's list is empty.
            Assert.Equal("1", Ask(Friends, "ActionRemoveFriend", to, third)["success"]);
            Assert.Empty(FriendList(Friends, third));
            Assert.Equal("requested", Ask(Mentors, "ActionAddFriend", to, third)["status"]);
            Assert.Equal("accepted", Ask(Mentors, "ActionAcceptFriend", to, third)["status"]);
            var mentorship = FriendList(Mentors, third).Single();
            // The mentorship row names the mentor (the third player) and the user who asked (the
            // friend).
            Assert.Equal(new[] { third, to.ToString() }, new[] { mentorship.GetValueAsString("mentor_id"), mentorship.GetValueAsString("user_id") });
            // The reply echoes the stored path as source_path.
            Assert.Equal("progress/" + to + ".zip", Ask("SelbeTiaProgressSyncWebService", "ActionUpdateProgress", to, "omg", "progress/" + to + ".zip")["source_path"]);
        }

        // Loop events: an event and its schedule from the stand-in start; the device
        // enters, scores in a challenge, uploads its picture and the ranking shows it among the
        // other entrants.
        [Fact]
        public void LoopEventStartsScoresAndRanks()
        {
            // The SelbeTia database, which the game opens through the cross promotion service.
            new EvdaFen.SelbeTia.CrossPromoService().InitSelbetiaDB();
            Server.WithState(() =>
            {
                // Event 7 is enabled for all platforms and versions. Its schedule runs from
                // yesterday to a week ahead, so it is open when the test runs.
                GameServerStandIn.Social.EventInfos.Add(new JObject { ["e_id"] = "7", ["enable"] = "true", ["platform"] = "all", ["version_type"] = "version_all", ["e_title"] = "Spring Walk",
                    ["e_content"] = "Walk in spring", ["e_desc"] = "none", ["app"] = "omg", ["e_info"] = "{}", ["version_info"] = "{}", ["condition"] = "{}", ["prize"] = "{}", ["last_update"] = "1" });
                GameServerStandIn.Social.EventSchedules.Add(new JObject { ["es_id"] = "70", ["e_id"] = "7", ["start_date"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"),
                    ["end_date"] = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd"), ["enable"] = "true", ["period_type"] = "continue",
                    ["period_info"] = "{\"start_hour\":\"0\",\"end_hour\":\"23\"}", ["reset_type"] = "none", ["last_update"] = "1" });
                // Two rivals entered before the device, with scores 30 and 80, so the device's 50
                // falls between them.
                foreach (var rival in new[] { Tuple.Create("rival-a", "Ann", "30"), Tuple.Create("rival-b", "Bea", "80") })
                    GameServerStandIn.Social.EventUsers.Add(new JObject { ["eid"] = "7", ["device"] = rival.Item1, ["user_id"] = rival.Item1, ["user_name"] = rival.Item2, ["user_profile_pic"] = string.Empty,
                        ["pic"] = string.Empty, ["win"] = "1", ["lost"] = "0", ["rank_score"] = rival.Item3, ["user_data"] = "{}", ["last_update"] = "1" });
                return 0;
            });
            LoopEventSystem.Instantiate("omg", "1.4.2");
            var events = LoopEventSystem.Instance;
            bool ready = false;
            events.InitLoopEvent(() => ready = true);
            WaitFor(() => ready);
            // Only the available event with id 7 is used, whatever else the shared server holds.
            var walk = events.GetAvailEvent().Single(e => e.EventInfoId == 7);

            bool? entered = null;
            // Registration sends the player's name and extra data; the callback gets a success
            // flag.
            events.RegEventUser(walk, "Rose", new Dictionary<string, object> { { "level", 3 } }, ok => entered = ok);
            WaitFor(() => entered != null);
            Assert.True(entered);
            Hashtable result = null;
            events.Challenge(walk, new Dictionary<string, object> { { "score", 50 }, { "win", 1 } }, (ok, r) => result = r);
            WaitFor(() => result != null);
            // The reply to the challenge carries the new score as the string "50".
            Assert.Equal("50", result["rank_score"]);
            // The uploaded bytes are later compared byte for byte with what the ranking's picture
            // link serves.
            var picture = new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 };
            bool? uploaded = null;
            events.UploadChallengeImage(walk, picture, ok => uploaded = ok);
            WaitFor(() => uploaded != null);
            Assert.True(uploaded);

            List<RankingInfo> top = null;
            events.GetTopRankInfo(walk, 3, (ok, list) => top = list);
            WaitFor(() => top != null);
            // The top three sorted by score, highest first: Bea 80, Rose 50, Ann 30.
            Assert.Equal(new[] { "Bea", "Rose", "Ann" }, top.Select(r => r.UserName));
            using (var client = new System.Net.Http.HttpClient())
                Assert.Equal(picture, client.GetByteArrayAsync(top[1].PicPath).Result);
            int mine = 0, all = 0;
            events.CheckRating(walk, (ok, my, count) => { mine = my; all = count; });
            // A count of 0 means no answer yet, so the wait is on the count. The device is 2nd of
            // 3.
            WaitFor(() => all != 0);
            Assert.Equal(2, mine);
            Assert.Equal(3, all);
            ready = false;
            events.GetUserRankFromServer(() => ready = true);
            WaitFor(() => ready);
            // After the ranking is fetched from the server, the local rank for event 7 holds the
            // score 50.
            Assert.Equal(50, events.GetUserRank(7).RankScore);
        }

        // Loop events: when the ranking lists events to reset, the system is ready once the reset
        // is acknowledged, also when it was started without a callback.
        [Fact]
        public void LoopEventIsReadyAfterAResetWithoutACallback()
        {
            new EvdaFen.SelbeTia.CrossPromoService().InitSelbetiaDB();
            // Looks up the server's handler for the ranking action so it can be wrapped.
            var ranks = DomainModels.Actions["EvdaFen_SelbeTia_EventSystem.actionGetUserRankingRel"];
            var plain = ranks.Answer;
            // The wrapper takes the usual answer and adds event 7 to data.reset_eids, so the
            // system has a reset to acknowledge during start.
            ranks.Answer = (server, args) =>
            {
                var answer = (JObject)plain(server, args);
                answer["data"]["reset_eids"] = new JArray("7");
                return answer;
            };
            try
            {
                LoopEventSystem.Instantiate("omg", "1.4.2");
                // Started without a callback; readiness can be seen only through IsReady.
                LoopEventSystem.Instance.InitLoopEvent();
                WaitFor(() => LoopEventSystem.Instance.IsReady);
            }
            finally
            {
                // The original handler is restored even if the wait fails, so later tests get the
                // usual answer.
                ranks.Answer = plain;
            }
        }

        // Cross promotion: the stand-in promotes a second app with a quest of this app;
        // the cross promotion service takes the apps and quests in, lists the quest with its opening
        // slides, and the game's cross promotion service puts them into the slideshows; the quest is
        // accepted, a level reached, the quest completed and rewarded (once), and all reset.
        [Fact]
        public void CrossPromotionListsItsSlides()
        {
            Server.WithState(() =>
            {
                // App 1 is this game ("omg", priority 1) and app 2 is the cook game (priority 0).
                // Each has only an Android path.
                foreach (var app in new[] { Tuple.Create("1", "omg", "1", "market://details?id=com.shop.game"), Tuple.Create("2", "cook", "0", "market://details?id=com.cook.game") })
                    GameServerStandIn.Social.CrossPromoApps.Add(new JObject { ["apps_id"] = app.Item1, ["state"] = "active", ["can_download"] = "true", ["app_name"] = app.Item2,
                        ["app_short_form"] = app.Item2, ["priority"] = app.Item3, ["ios_path"] = string.Empty, ["android_path"] = app.Item4, ["kindle_path"] = string.Empty, ["last_update"] = "1" });
                // Quest 11 belongs to app 1 and targets app 2. Its opening slides carry two titles
                // and two texts; all other slide, reward and trigger JSON is empty.
                GameServerStandIn.Social.CrossPromoQuests.Add(new JObject { ["quest_id"] = "11", ["belong_app"] = "1", ["target_app"] = "2", ["can_download"] = "true",
                    ["target_client_quest_id"] = "0", ["next_quest_id"] = "0", ["quest_seq"] = "1", ["button_json"] = "{}",
                    ["opening_slide_json"] = "{\"slides\":[{\"title\":\"Cook with us\",\"content\":\"Try the kitchen game!\",\"avatar\":\"none\"},{\"title\":\"Rewards\",\"content\":\"Reach level 5 there for gems.\"}]}",
                    ["closing_slide_json"] = "{}", ["greeting_slide_json"] = "{}", ["farewell_slide_json"] = "{}", ["reward_json"] = "{}", ["success_req_json"] = "{}", ["trigger_json"] = "{}", ["last_update"] = "1" });
                return 0;
            });
            var promotion = new OmgCrossPromoService(new EvdaFen.Diagnostics.StatisticsCollector(ApplicationDetails.CurrentDetails));
            promotion.Init();
            var crossPromo = new EvdaFen.SelbeTia.CrossPromoService();
            bool joined = false;
            // The third argument is false when started as this game; the callback sets joined once
            // the apps and quests are taken in.
            crossPromo.Init(EvdaFen.SystemInfo.DeviceUniqueIdentifier, "com.shop.game", false, () => joined = true);
            WaitFor(() => joined);

            var quest = promotion.GetInitialQuestList().Single();
            Assert.Equal(11, quest.QuestId);
            Assert.Equal(new[] { "Cook with us", "Rewards" }, quest.OpeningSlideList.Select(slide => slide.Title));
            // The app's short name resolves to its Android store path.
            Assert.Equal("market://details?id=com.cook.game", promotion.GetTargetAppUrl("cook"));
            promotion.CheckTargetQuestComeIn(game.QuestService);
            promotion.AddSlideToNormalSystem(quest, "opening");
            // The opening slides' texts land, in order, in the slideshow with id
            // CrossPromoSlideShowId.
            Assert.Equal(new[] { "Try the kitchen game!", "Reach level 5 there for gems." }, userData.GetSlideListBySlideshowId(OmgCrossPromoService.CrossPromoSlideShowId).Select(slide => slide.Content));

            bool? accepted = null, finished = null;
            crossPromo.AcceptQuest(11, ok => accepted = ok);
            WaitFor(() => accepted != null);
            Assert.True(accepted);
            Assert.Equal("accepted", crossPromo.GetInitialQuestList().Single().QuestState);
            // A level-up event with level 5 is reported; the player state in the local selbetia.db
            // then holds 5.
            crossPromo.FinishEvent(EvdaFen.SelbeTia.CrossPromoService.CrossPromoEventState.EVENT_LEVEL_UP, 5, ok => finished = ok);
            WaitFor(() => finished != null);
            Assert.True(finished);
            // The using block closes this connection before the next step.
            using (var db = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("selbetia.db"), false))
                Assert.Equal(5, db.Table<SelbeTia.Models.DB.PlayerStateRecord>().Single().Level);
            // The target app (the device in the cook game) completes the quest; back here, listed
            // completed, it is rewarded, once.
            foreach (var app in new[] { "com.cook.game", "com.shop.game" })
            {
                bool ready = false;
                bool? ok = null;
                crossPromo.Init(EvdaFen.SystemInfo.DeviceUniqueIdentifier, app, true, () => ready = true);
                WaitFor(() => ready);
                Assert.Equal(app == "com.cook.game" ? "accepted" : "completed", crossPromo.GetFullQuestList().Single().QuestState);
                if (app == "com.cook.game") crossPromo.FinishQuest(11, done => ok = done); else crossPromo.RewardQuest(11, done => ok = done);
                WaitFor(() => ok != null);
                Assert.True(ok);
            }
            using (var db = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("selbetia.db"), false))
                Assert.Equal("rewarded", db.Table<SelbeTia.Models.DB.NewQuestStateRecord>().Single().State);
            bool? again = null;
            crossPromo.RewardQuest(11, ok => again = ok);
            WaitFor(() => again != null);
            // A second reward of the same quest is refused.
            Assert.False(again);
            // Reset (a developer's tool), the device's states are gone here and at the stand-in: after
            // the next start, listed again, the quest is not accepted.
            bool reset = false, listed = false;
            crossPromo.ResetCrossPromoQuest(() => reset = true);
            WaitFor(() => reset);
            joined = false;
            crossPromo.Init(EvdaFen.SystemInfo.DeviceUniqueIdentifier, "com.shop.game", false, () => joined = true);
            WaitFor(() => joined);
            crossPromo.SetupFullQuestList(() => listed = true);
            WaitFor(() => listed);
            // After the reset and a new start, the quest is listed as not accepted again.
            Assert.Equal("not_accepted", crossPromo.GetInitialQuestList().Single().QuestState);
        }

        // Club membership rules: names are unique (whatever the case), a member of a club cannot
        // ask to join another, a full club takes no one, a leader leaves only as the last member,
        // no one rejects themselves out of their own club, a cancelled request waits out the
        // configured time before it may be sent again, and making a member leader swaps the two.
        [Fact]
        public void ClubMembershipRules()
        {
            var clubs = Mvx.Resolve<ClubService>();
            // The own player founds the club and leads it; later steps need a leader and one
            // member.
            var club = FoundOwnClub("Rule Club");
            // "rule CLUB" differs from "Rule Club" only in case, and the creation fails.
            Assert.StartsWith("FAIL", Wait<string>(done => clubs.CreateClub(OtherPlayer("rules-b"), "rule CLUB", (status, reason) => done(status + reason))));

            var member = Member(club, "rules-a");
            // A player already in the club may not ask to join.
            Assert.StartsWith("FAIL", Wait<string>(done => clubs.RequestJoinClub(member, club, (status, profile, message) => done(status + " " + message))));
            // The limit is lowered on the server to the current count, 2, so the club is full.
            Server.WithState(() => { GameServerStandIn.Social.Clubs.Single(c => c["club_id"].ToString() == club.ClubId)["member_limit"] = "2"; return 0; });
            Assert.Equal("FAIL The club is full.", Wait<string>(done => clubs.RequestJoinClub(OtherPlayer("rules-b"), club, (status, profile, message) => done(status + " " + message))));

            // Reloads the own club with no callback; the wait ends when MyClubInfo shows two
            // members.
            clubs.GetMyClub(MyProfile(), null);
            WaitFor(() => clubs.MyClubInfo.ClubMember == "2");
            // The leader may not leave while another member remains, and may not reject
            // themselves.
            Assert.Equal("FAIL", Wait<string>(done => clubs.LeaveClub(DynamoDBService.MyUserProfile, (status, profile) => done(status.ToString()))));
            Assert.Equal("FAIL", Wait<string>(done => clubs.RejectJoinClub(DynamoDBService.MyUserProfile, club, (status, profile) => done(status.ToString()))));

            // A club known only to this device: the cancel wait is kept on the ClubInfo and the
            // service, and the server is not asked.
            var other = new ClubInfo { ClubId = "elsewhere" };
            float now = userData.GameTime;
            Assert.True(clubs.CanRequestJoinClub(other, now));
            clubs.CancelJoinClub(other);
            // The wait is measured in game time. 60 after a cancel the request is still blocked
            // and the cancel flag is set; 3600 after, it is allowed again and the flag is cleared.
            // So the configured wait is longer than 60 and at most 3600.
            Assert.False(clubs.CanRequestJoinClub(other, now + 60));
            Assert.True(other.CancelJoinClub);
            Assert.True(clubs.CanRequestJoinClub(other, now + 3600));
            Assert.False(other.CancelJoinClub);

            // Making the member leader swaps the positions: that member becomes "Leader" and the
            // old leader "member".
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.MakeLeader(DynamoDBService.MyUserProfile, member, (status, message) => done(status.ToString()))));
            var members = Wait<List<UserProfile>>(done => clubs.GetClubMemberByClubId(club.ClubId, (status, list) => done(list)));
            Assert.Equal("Leader", members.Single(m => m.user_id == member.user_id).club_position);
            Assert.Equal("member", members.Single(m => m.user_id == DynamoDBService.MyUserProfile.user_id).club_position);

            // The new leader kicks the old one, then leaves as the last member: the club closes.
            MyProfile();
            // The old leader is now a member, so this leave succeeds where the earlier one failed.
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.LeaveClub(DynamoDBService.MyUserProfile, (status, profile) => done(status.ToString()))));
            // The new leader, now the last member, leaves and the club is closed.
            Assert.Equal("SUCCESS", Wait<string>(done => clubs.LeaveClub(OtherPlayer("rules-a"), (status, profile) => done(status.ToString()))));
            Assert.Equal(0, Server.WithState(() => GameServerStandIn.Social.Clubs.Count(c => c["club_id"].ToString() == club.ClubId)));
        }

        // Chat message rules: a message travels as compressed JSON and reads back whole (its text
        // unescaped, an empty like list as none); plain JSON reads too; a channel name that already
        // carries the game's prefix is kept, a club id gets it.
        [Fact]
        public void ChatMessageRules()
        {
            // The message is escaped with Uri.EscapeDataString before it is set, and reading it
            // back unescapes it.
            var sent = new ChatInfo { MessageType = ChatType.OUTFIT_MESSAGE, UserId = "12", Name = "Rose", Message = Uri.EscapeDataString("50% off & more"),
                LikeList = new List<string> { "3", "4" }, OutfitList = new List<string> { "101", "109" }, IsLeader = true, CanLike = true, Channel = "omg_club9", ZoomLevel = 2 };
            // The name does not appear in plain text in JsonData, because the JSON is compressed.
            Assert.DoesNotContain("Rose", sent.JsonData);
            var read = new ChatInfo(sent.JsonData);
            Assert.Equal(ChatType.OUTFIT_MESSAGE, read.MessageType);
            Assert.Equal("50% off & more", read.Message);
            Assert.Equal(new[] { "3", "4" }, read.LikeList);
            Assert.Equal(new[] { "101", "109" }, read.OutfitList);
            Assert.True(read.IsLeader && read.CanLike);
            // The club id is the channel name without the game's "omg_" prefix.
            Assert.Equal("club9", read.ClubId);
            Assert.Equal(2, read.ZoomLevel);

            // A plain JSON message with no like flag. "none" as a like list reads as empty, the
            // "%20" in the text is unescaped, and CanLike is false.
            var plain = new ChatInfo("{\"MessageType\":\"JOIN_CLUB\",\"Message\":\"Ann%20joined\",\"LikeList\":\"none\",\"OutfitList\":\"\",\"Channel\":\"omg_c1\"}");
            Assert.Equal(ChatType.JOIN_CLUB, plain.MessageType);
            Assert.Equal("Ann joined", plain.Message);
            Assert.Empty(plain.LikeList);
            Assert.False(plain.CanLike);

            var chat = Mvx.Resolve<ChatService>();
            // A bare club id gets the "omg_" prefix; a name that already has it is left unchanged.
            Assert.Equal("omg_club9", chat.ClubChannelName("club9"));
            Assert.Equal("omg_club9", chat.ClubChannelName("omg_club9"));
        }

        // Club chat: a message sent in the club's chat reaches a second member's chat client, and the
        // club's chat history gives the messages back in the order they were sent.
        [Fact]
        public void ClubChatMessageReachesAnotherMember()
        {
            // The own player founds and leads the club, so messages sent from its profile carry
            // IsLeader.
            var club = FoundOwnClub("Chat Club");
            var chat = Mvx.Resolve<ChatService>();
            // The first social registration connects the chat only for a saved club; opening the
            // chat unconnected registers again (the status bar's social command), which connects.
            if (!chat.IsConnected)
                Setup.RegisterSocialMediaService(null, true);
            WaitFor(() => chat.IsConnected);
            var other = Member(club, "chat-device");
            // A second chat client for the new member, connected with that member's user id.
            var theirs = new ChatService();
            theirs.Connect(other.user_id);
            WaitFor(() => theirs.IsConnected);
            var received = new List<ChatInfo>();
            theirs.SubscribeChannel(club.ClubId, info => received.Add(info));
            chat.SubscribeClubChannel(info => { });
            // Both clients must be subscribed to the club's channel before anything is sent, so
            // the second client misses neither message.
            WaitFor(() => theirs.IsSubscribed(club.ClubId) && chat.IsSubscribed(club.ClubId));

            chat.SendMessage(DynamoDBService.MyUserProfile, "Hello club & friends");
            chat.SendMessage(DynamoDBService.MyUserProfile, "Second");
            // The received messages arrive in the order they were sent: "Hello club & friends",
            // then "Second".
            WaitFor(() => received.Count == 2);
            Assert.Equal(ChatType.CHAT_MESSAGE, received[0].MessageType);
            Assert.Equal("Hello club & friends", received[0].Message);
            Assert.Equal(DynamoDBService.MyUserProfile.user_id, received[0].UserId);
            Assert.True(received[0].IsLeader);
            // The received channel is the club id with the game's prefix.
            Assert.Equal("omg_" + club.ClubId, received[0].Channel);

            var history = Wait<List<ChatInfo>>(done => Mvx.Resolve<ClubService>().GetClubChatHistory(club.ClubId, (status, list) => done(list)));
            // The history returns the two messages in the order they were sent.
            Assert.Equal(new[] { "Hello club & friends", "Second" }, history.Select(h => h.Message));

            // Cleanup: the member's client disconnects and the member leaves, then the leader, now
            // the last member, closes the club.
            theirs.Disconnect();
            Assert.Equal("SUCCESS", Wait<string>(done => Mvx.Resolve<ClubService>().LeaveClub(other, (status, profile) => done(status.ToString()))));
            LeaveOwnClub();
        }
    }
}
