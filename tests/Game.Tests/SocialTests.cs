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

namespace Game.Tests
{
    public class SocialTests
    {
        static readonly GameServer Server = TestServer.Instance;
        static UIThreadDispatcherRunner dispatcherRunner;

        public SocialTests()
        {
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            if (dispatcherRunner == null)
                dispatcherRunner = new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();
            ApplicationDetails.CurrentSkin = ApplicationSkin.EvdaFen;
            if (!ApplicationDetails.Has(ApplicationDetails.CurrentSkin))
                ApplicationDetails.Add(ApplicationDetails.CurrentSkin, new EvdaFenApplicationDetails
                {
                    AppCode = "omg",
                    ApplicationVersion = "1.4.2",
                    AndroidInfo = new AndroidPlatformInfo { ApplicationName = "com.shop.game", DisplayName = "Shop", AppId = "42", FolderName = "shop" }
                });
            StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
        }


        static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        // Cloud backup: the user's files are zipped, uploaded and recorded with the level; the list
        // names the newest and the highest-level backup, and the newest comes back unpacked.
        [Fact]
        public void BackupIsUploadedListedAndRestored()
        {
            var userDb = StoragePath.Instance.GetSecureDocumentPath("user.db");
            File.WriteAllText(userDb, "level 12 data");
            File.WriteAllText(StandardCloudBackupManager.PlayerPreferenceFileNamePath, "{\"coins\":\"5\"}");
            StandardCloudBackupManager.LastBackupDateTime = null;
            StandardCloudBackupManager.DailyBackup(12, string.Empty, StandardCloudBackupManager.ZipBackup());
            WaitFor(() => StandardCloudBackupManager.LastBackupDateTime.HasValue);

            File.WriteAllText(userDb, "level 7 data");
            StandardCloudBackupManager.LastBackupDateTime = null;
            StandardCloudBackupManager.DailyBackup(7, string.Empty, string.Empty);
            WaitFor(() => StandardCloudBackupManager.LastBackupDateTime.HasValue);

            StandardCloudBackupManager.latestData = null;
            StandardCloudBackupManager.GetLatest(EvdaFen.SystemInfo.DeviceUniqueIdentifier, string.Empty);
            WaitFor(() => StandardCloudBackupManager.latestData != null);
            Assert.True(StandardCloudBackupManager.allBackups.Count >= 2);
            Assert.Equal("7", StandardCloudBackupManager.latestData["user_level"].ToString());
            Assert.True(int.Parse(StandardCloudBackupManager.highestLevelData["user_level"].ToString()) >= 12);

            string folder = null;
            StandardCloudBackupManager.GetLatestBackup(path => folder = path);
            WaitFor(() => folder != null);
            Assert.Equal("level 7 data", File.ReadAllText(Path.Combine(folder, "user.db")));
            Assert.True(File.Exists(Path.Combine(folder, "playerPrefs.txt")));

            Hashtable other = null;
            var asked = false;
            StandardCloudBackupManager.GetLatestDynamo(hash => { other = hash; asked = true; }, "another-device", "no-such-account");
            WaitFor(() => asked);
            Assert.Null(other);
        }
    
        // Announcements: the client gets the newest one it has not seen, once; a later one is offered again.
        [Fact]
        public void AnnouncementIsShownOnceUntilANewerOne()
        {
            Preferences.Instance.SetInt("max_announcement_id", 0);
            Server.WithState(() =>
            {
                Social.Announcements.Add(new JObject { ["ann_id"] = "1", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Old sale\"}", ["button_json"] = "{\"has_close_button\":\"1\"}" });
                Social.Announcements.Add(new JObject { ["ann_id"] = "2", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Spring sale\"}", ["button_json"] = "{\"has_close_button\":\"1\",\"button\":[{\"title\":\"Go\",\"link\":\"shop\"}]}" });
                return 0;
            });
            AnnouncementData shown = null;
            int answers = 0;
            Action<bool, AnnouncementData> got = (success, data) => { shown = data; answers++; };

            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 1);
            Assert.Equal("Spring sale", shown.Title);
            Assert.Equal("Go", shown.GetButtonList()[0].Title);
            Assert.Equal(2, AnnouncementData.MaxAnnouncementId);

            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 2);
            Assert.Null(shown);

            Server.WithState(() => { Social.Announcements.Add(new JObject { ["ann_id"] = "3", ["app"] = "annApp", ["content_json"] = "{\"title\":\"Summer sale\"}", ["button_json"] = "{}" }); return 0; });
            AnnouncementSystem.GetAnnouncement("annApp", "1.4.2", got);
            WaitFor(() => answers == 3);
            Assert.Equal("Summer sale", shown.Title);
        }
    }
}
