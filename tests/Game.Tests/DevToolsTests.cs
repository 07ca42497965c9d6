// Tests of the developers' testers and debuggers: the developer windows from the program's
// start; DebugComponent's context-menu items on the databases the game makes (user.db by
// DatabaseManager, playerPrefs.db by the preferences).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Debugging;
using EvdaFen.IO;
using EvdaFen.Threading;
using SQLite;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DevToolsTests
    {
        // The developer windows from the player: shown (with the player's set) they list the main
        // menu's testers, and the Game Dev Tester finishes the quest typed into its field, adds the
        // animation quests and unlocks the product typed (its button's text ends in a space).
        [Fact]
        public void TheDeveloperWindowsListTheTestersAndTheGameDevTesterFinishesAQuest()
        {
            string data = Path.Combine(Path.GetTempPath(), "devtools-tests-" + Guid.NewGuid().ToString("N"));
            string output = BootTests.Play(data, "frames 200\nset DevManager DevManager visible true\ngui\n"
                + "gui Game Dev Tester\ngui CheatQuestId = 4001\ngui cheat quest finish\ngui Add Animation Quest:\n"
                + "gui Product Id = 10\ngui Unlock Product by product id\nquit\n");
            foreach (string tester in new[] { "Game Dev Tester", "Contest Requirement Tester", "Customer Tester", "Staff Tester", "Dialog Tester" })
                Assert.Contains("\nbutton \"" + tester + "\"", output);
            Assert.Contains("player: gui cheat quest finish", output);
            using (var conn = new SQLiteConnection(Path.Combine(data, "persistent", "user.db"), false))
            {
                Assert.Equal("rewarded", conn.ExecuteScalar<string>("SELECT state FROM user_quest WHERE quest_id = 4001"));
                Assert.Equal(2, conn.ExecuteScalar<int>("SELECT count(*) FROM user_quest WHERE quest_id IN (4151, 4152)"));
                Assert.Equal(1, conn.ExecuteScalar<int>("SELECT count(*) FROM user_unlock_item WHERE unlock_type = 'item' AND unlock_id = 115"));
            }
        }

        /// <summary>A fresh data folder with the user.db the game makes on its first start.</summary>
        static string NewUserDb()
        {
            string data = Path.Combine(Path.GetTempPath(), "devtools-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            StoragePath.Instantiate();
            if (!EvdaFen.Threading.UIThreadDispatcher.Instantiated)
                EvdaFen.Threading.UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            string userDb = StoragePath.Instance.GetSecureDocumentPath("user.db");
            new DatabaseManager().CreateUserDb(userDb);
            return userDb;
        }

        /// <summary>Every table of the file (less SQLite's own) with its rows, as text.</summary>
        static Dictionary<string, List<string>> Dump(string path)
        {
            using (var conn = new SQLiteConnection(path, false))
                return conn.Query("SELECT name FROM sqlite_master WHERE type='table' AND name<>'sqlite_sequence'")
                    .Select(t => t[0].ToString())
                    .ToDictionary(t => t, t => conn.Query("SELECT * FROM \"" + t + "\"")
                        .Select(r => string.Join("|", r.Select(c => c == null ? "" : Convert.ToString(c, System.Globalization.CultureInfo.InvariantCulture))))
                        .OrderBy(r => r, StringComparer.Ordinal).ToList());
        }

        static DebugComponent Debugger()
        {
            return new GameObject("DebugComponent").AddComponent<DebugComponent>();
        }

        [Fact]
        public void DatabaseOpsClonesTheUserDbTheGameMade()
        {
            string userDb = NewUserDb();
            Dictionary<string, List<string>> made = Dump(userDb);
            Assert.Contains("user_data", made.Keys);
            Assert.NotEmpty(made["user_data"]);

            Debugger().DBOps();

            Dictionary<string, List<string>> clone = Dump(StoragePath.Instance.GetSecureDocumentPath("user-clone.db"));
            Assert.Equal(made.Keys.OrderBy(k => k), clone.Keys.OrderBy(k => k));
            foreach (string table in made.Keys)
                Assert.Equal(made[table], clone[table]);
        }

        // Database Ops: rows go over in INSERTs of at most 500 rows, text keeps its quotes, and a
        // second run rebuilds the clone from an empty file.
        [Fact]
        public void DatabaseOpsCarriesEveryBatchAndQuotedTextAndRunsAgain()
        {
            string userDb = NewUserDb();
            using (var conn = new SQLiteConnection(userDb, false))
            {
                conn.BeginTransaction();
                for (int i = 0; i < 1203; i++)
                    conn.Execute("INSERT INTO user_config (key, value) VALUES (?, ?)", "dev's key " + i, "it's " + i);
                conn.Commit();
            }
            DebugComponent debugger = Debugger();
            debugger.DBOps();
            debugger.DBOps();

            string clonePath = StoragePath.Instance.GetSecureDocumentPath("user-clone.db");
            Assert.Equal(Dump(userDb)["user_config"], Dump(clonePath)["user_config"]);
            using (var clone = new SQLiteConnection(clonePath, false))
            {
                Assert.Equal(1203, clone.ExecuteScalar<int>("SELECT count(*) FROM user_config WHERE key LIKE 'dev''s key %'"));
                Assert.Equal("it's 1202", clone.ExecuteScalar<string>("SELECT value FROM user_config WHERE key = ?", "dev's key 1202"));
            }
        }

        // Database Ops: a table with a text primary key and a unique column (whose automatic
        // indexes SQLite lists without SQL) is cloned with its rows and its indexes.
        [Fact]
        public void DatabaseOpsClonesATableWithKeyIndexes()
        {
            string userDb = NewUserDb();
            using (var conn = new SQLiteConnection(userDb, false))
            {
                conn.Execute("CREATE TABLE dev_note (name TEXT PRIMARY KEY, code TEXT UNIQUE, body TEXT)");
                conn.Execute("INSERT INTO dev_note (name, code, body) VALUES (?, ?, ?)", "first", "a1", "it's noted");
            }

            Debugger().DBOps();

            string clonePath = StoragePath.Instance.GetSecureDocumentPath("user-clone.db");
            Assert.Equal(Dump(userDb)["dev_note"], Dump(clonePath)["dev_note"]);
            using (var clone = new SQLiteConnection(clonePath, false))
                Assert.Equal(2, clone.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'index' AND tbl_name = 'dev_note'"));
        }

        /// <summary>The game's preferences file with a few keys, copied to the name the repair reads.</summary>
        static string BrokenPrefsCopy(bool damage)
        {
            NewUserDb();
            string prefs = StoragePath.Instance.GetSecureDocumentPath("playerPrefs.db");
            var db = new PreferencesDB();
            db.OpenOrCreate(prefs);
            for (int i = 0; i < 20; i++)
                db.SetString("key" + i, "value " + i);
            db.Close();
            string broken = StoragePath.Instance.GetSecureDocumentPath("playerPrefs-broken.db");
            File.Copy(prefs, broken);
            if (damage)
            {
                // A page that the file counts but no table uses, as an interrupted write leaves it:
                // the integrity check fails while every row still reads.
                using (var f = new FileStream(broken, FileMode.Open))
                {
                    var size = new byte[4];
                    f.Position = 28;
                    f.ReadExactly(size, 0, 4);
                    int pages = (size[0] << 24) | (size[1] << 16) | (size[2] << 8) | size[3];
                    f.Position = 28;
                    f.Write(new[] { (byte)((pages + 1) >> 24), (byte)((pages + 1) >> 16), (byte)((pages + 1) >> 8), (byte)(pages + 1) }, 0, 4);
                    f.Position = (long)pages * (f.Length / pages);
                    f.Write(new byte[f.Length / pages], 0, (int)(f.Length / pages));
                }
            }
            return prefs;
        }

        // Test repair database: a damaged preferences file has its rows salvaged into
        // playerPrefs-fix.db; a sound one is left alone.
        [Fact]
        public void RepairSalvagesTheRowsOfADamagedPreferencesFile()
        {
            string prefs = BrokenPrefsCopy(damage: true);
            string broken = StoragePath.Instance.GetSecureDocumentPath("playerPrefs-broken.db");
            using (var conn = new SQLiteConnection(broken, false))
                Assert.NotEqual("ok", conn.Query("PRAGMA integrity_check")[0][0]);

            Debugger().TestRepairDatabase();

            string fix = StoragePath.Instance.GetSecureDocumentPath("playerPrefs-fix.db");
            Assert.True(File.Exists(fix));
            Assert.Equal(Dump(prefs)["prefs_key_value"], Dump(fix)["prefs_key_value"]);
            Assert.Contains("key7|value 7", Dump(fix)["prefs_key_value"]);
            using (var conn = new SQLiteConnection(fix, false))
                Assert.Equal("ok", conn.Query("PRAGMA integrity_check")[0][0]);
        }

        [Fact]
        public void RepairLeavesASoundPreferencesFileAlone()
        {
            BrokenPrefsCopy(damage: false);
            Debugger().TestRepairDatabase();
            Assert.False(File.Exists(StoragePath.Instance.GetSecureDocumentPath("playerPrefs-fix.db")));
        }

        // Test stats logging: the statistics requests are signed from the debugger's worker threads
        // at once; each thread's signature is the one a lone call gives.
        [Fact]
        public void RequestSignaturesFromManyThreadsAtOnceMatchALoneCall()
        {
            string[] texts = Enumerable.Range(0, 64).Select(i => "action=stat&level=" + i).ToArray();
            string[] lone = texts.Select(EvdaFen.Net.Datamodel.DataModelRequest.Md5Hash).ToArray();
            var together = new string[texts.Length];
            Parallel.For(0, texts.Length * 20, new ParallelOptions { MaxDegreeOfParallelism = 8 },
                i => together[i % texts.Length] = EvdaFen.Net.Datamodel.DataModelRequest.Md5Hash(texts[i % texts.Length]));
            Assert.Equal(lone, together);
        }

        // Test FileDownloader (Threaded): the bundle file comes from the server address in the
        // setting into TestDownload/, and the worker's wait ends with the download.
        [Fact]
        public void FileDownloaderTestsFetchTheBundleFileFromTheServer()
        {
            GameServerStandIn.GameServer server = TestServer.Instance;
            string bundles = server.BundleFolder;
            string cwd = Directory.GetCurrentDirectory();
            server.BundleFolder = Directory.CreateTempSubdirectory("devtools-bundles-").FullName;
            var logged = new List<string>();
            Application.LogCallback log = (text, stack, type) => { lock (logged) logged.Add(type + ":" + text); };
            Application.logMessageReceivedThreaded += log;
            try
            {
                byte[] bun = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(Path.Combine(server.BundleFolder, "item-thumbnails-2x-14.bun"), bun);
                File.WriteAllBytes(Path.Combine(server.BundleFolder, "dev.bun"), bun.Take(5000).ToArray());
                NewUserDb();
                Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("devtools-cwd-").FullName);
                Directory.CreateDirectory("TestDownload");
                DebugComponent debugger = Debugger();
                debugger.LoopCount = 1;

                debugger.TestDownloaderThreaded();
                RunFramesUntil(() => { lock (logged) return logged.Contains("Log:Done:Complete"); });
                Assert.Equal(bun, File.ReadAllBytes("TestDownload/item-thumbnails-2x-14.bun"));

                debugger.filename = "dev.bun";
                debugger.TestDownloader();
                Assert.Equal(bun.Take(5000), File.ReadAllBytes("TestDownload/dev.bun"));
                lock (logged) Assert.DoesNotContain(logged, l => l.StartsWith("Exception:"));
            }
            finally
            {
                Application.logMessageReceivedThreaded -= log;
                Directory.SetCurrentDirectory(cwd);
                server.BundleFolder = bundles;
            }
        }

        static void RunFramesUntil(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        // BundleUpdateServiceTester with its debugger on one object, driven by its inspector
        // switches as a developer does: each switch acts once, Tag is a comma list, the ready text
        // names the tags; the debugger follows the tester's service.
        [Fact]
        public void BundleTesterChecksAndDownloadsTheTaggedBundlesAndTheDebuggerFollows()
        {
            GameServerStandIn.GameServer server = TestServer.Instance;
            string bundles = server.BundleFolder;
            server.BundleFolder = Directory.CreateTempSubdirectory("devtools-bundles-").FullName;
            try
            {
                foreach (string name in new[] { "dev_a", "dev_b", "dev_c" })
                    using (var zip = new Ionic.Zip.ZipFile())
                    {
                        zip.AddEntry(name + "/info.txt", "bundle " + name);
                        zip.Save(Path.Combine(server.BundleFolder, name + ".zip"));
                    }
                NewUserDb();
                Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
                FileRequestManager.Instantiate(StoragePath.Instance, PlatformFileUtilities.Instantiate());
                EvdaFen.WebService.ParallelBundleUpdateServiceThreadManager.Instantiate();
                if (UnityEngine.Object.FindObjectOfType<UIThreadDispatcherRunner>() == null)
                    new GameObject("Dispatcher").AddComponent<UIThreadDispatcherRunner>();

                var go = new GameObject("BundleTester");
                var tester = go.AddComponent<BundleUpdateServiceTester>();
                var debugger = go.AddComponent<BundleUpdateServiceDebugger>();
                tester.BundleUpdateServiceDmName = "DevTools_UpdateService";
                tester.Tag = "dev_a,dev_b";
                debugger.Tag = "dev_a";
                tester.Setup = true;
                RunFramesUntil(() => debugger.BundleUpdateService != null && debugger.BundleUpdateService.IsSetupComplete);
                Assert.False(tester.Setup);

                tester.CheckForUpdate = true;
                RunFramesUntil(() => tester.Results != null && tester.Results.Contains("dev_b"));
                Assert.Equal("dev_a,dev_b is not ready", tester.IsBundleReady);
                Assert.Contains("dev_c", tester.Results);

                tester.DownloadUpdate = true;
                RunFramesUntil(() => tester.IsBundleReady == "dev_a,dev_b is ready");
                RunFramesUntil(() => debugger.IsTagReady == "Yes");
                Assert.Equal("bundle dev_b", File.ReadAllText(StoragePath.Instance.GetStreamingAssetsPath("dev_b/info.txt")));
                Assert.False(File.Exists(StoragePath.Instance.GetStreamingAssetsPath("dev_c/info.txt")));

                tester.Tag = "dev_c";
                tester.CheckTag = true;
                RunFramesUntil(() => tester.IsBundleReady == "dev_c is not ready");
                UnityEngine.Object.Destroy(go);
            }
            finally
            {
                server.BundleFolder = bundles;
            }
        }
    }
}
