/*
 * Tests the game's data layer against real SQLite files. They cover the database manager with an
 * attached file, the row extension methods over a static connection and optional unit of work, the
 * typed preferences store and the SelbeTia database. They also cover creating, checking, repairing
 * and upgrading user.db, and user state written through the service across a restart. The tests
 * share process-wide state: StoragePath, the GAME_DATA_DIR variable, the static Connection and
 * UnitOfWork properties, the current application skin and the UI dispatcher. So each test sets
 * these up in order before touching a database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EvdaFen.Data;
using EvdaFen.IO;
using SellaZo.Models.DB;
using SQLite;
using Xunit;
using SelbeTiaRows = SelbeTia.Models.DB.IDataAccessObjectExtensionMethods;

namespace Game.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Makes the abstract manager usable in a test by having it open a plain sqlite-net
        /// connection on whatever path it builds.
        /// </summary>
        class FileDatabase : SQLiteDatabaseManager
        {
            protected override ISQLiteConnection CreateConnection(string path) { return new SQLiteConnection(path, false); }
        }

        [Fact]
        public void DatabaseManagerOpensItsFileWithAttachmentsAndRemoveDeletesIt()
        {
            StoragePath.Instantiate();
            string id = Guid.NewGuid().ToString("N");
            // Builds the attached file in the streaming assets folder with one brand row and
            // closes it before Connect. The GUID in both file names keeps repeated runs from
            // meeting old files.
            using (var app = new SQLiteConnection(StoragePath.Instance.GetStreamingAssetsPath("app" + id + ".db"), false)) {
                app.Execute("create table brand (brand_id integer primary key, display_name text)");
                app.Execute("insert into brand values (?, ?)", 7, "Atelier");
            }

            var db = new FileDatabase { Name = "user" + id + ".db", AttachmentNames = new[] { "app" + id + ".db" } };
            int connected = 0, disconnected = 0;
            db.Connected += c => connected++;
            db.Disconnected += () => disconnected++;

            db.Connect();
            // A second Connect on a connected manager must not reconnect, so the Connected handler
            // still counts 1.
            db.Connect();
            Assert.True(db.IsConnected);
            Assert.Equal(1, connected);
            // The brand table exists only in the attached file, so reading it through the user
            // connection shows the attachment was attached.
            Assert.Equal("Atelier", db.Connection.ExecuteScalar<string>("select display_name from brand where brand_id = ?", 7));
            db.Connection.Execute("create table user_note (note text)");
            // The user database is created under the secure document path, apart from the
            // attachment in streaming assets.
            Assert.True(File.Exists(StoragePath.Instance.GetSecureDocumentPath(db.Name)));

            // Remove disconnects, raising Disconnected once, and deletes the user file. The
            // attachment is left in place, so the test deletes it itself.
            db.Remove();
            Assert.False(db.IsConnected);
            Assert.Equal(1, disconnected);
            Assert.False(File.Exists(StoragePath.Instance.GetSecureDocumentPath(db.Name)));
            File.Delete(StoragePath.Instance.GetStreamingAssetsPath("app" + id + ".db"));
        }

        /// <summary>
        /// Records each call as a word in call order, so the test can see what the row methods
        /// handed to the unit of work instead of writing.
        /// </summary>
        class MarkingUnitOfWork : IUnitOfWork
        {
            public List<string> Marks = new List<string>();
            public void MarkDirty(IDataAccessObject entity) { Marks.Add("dirty"); }
            public void MarkNew(IDataAccessObject entity) { Marks.Add("new"); }
            public void MarkDeleted(IDataAccessObject entity) { Marks.Add("deleted"); }
            public void Commit() { Marks.Add("commit"); }
            public void Rollback() { Marks.Add("rollback"); }
        }

        [Fact]
        public void RowsCreateSaveAndRemoveThroughTheSharedConnectionUnlessAUnitOfWorkIsSet()
        {
            using (var conn = new SQLiteConnection(Path.Combine(Directory.CreateTempSubdirectory().FullName, "user.db"), false)) {
                conn.CreateTable<Brand>();
                // Every row's Create, Save and Remove go through these two static properties. With
                // UnitOfWork null they write straight to Connection.
                EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = conn;
                EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = null;

                var brand = new Brand { BrandId = 3, DisplayName = "Maison" };
                brand.Create();
                brand.DisplayName = "Maison Neuve";
                brand.Save();
                Assert.Equal("Maison Neuve", conn.Find<Brand>(3).DisplayName);

                var unitOfWork = new MarkingUnitOfWork();
                EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = unitOfWork;
                brand.DisplayName = "Unsaved";
                brand.Save();
                new Brand { BrandId = 4 }.Create();
                brand.Remove();
                // Three calls yield four marks: Save gives dirty, Create gives new, and commit and
                // deleted follow. The next two asserts show that neither the rename nor the new
                // row 4 reached the table.
                Assert.Equal(new[] { "dirty", "new", "commit", "deleted" }, unitOfWork.Marks);
                Assert.Equal("Maison Neuve", conn.Find<Brand>(3).DisplayName);
                Assert.Null(conn.Find<Brand>(4));

                // Clearing the unit of work makes Remove delete directly again, which the Find
                // below confirms.
                EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = null;
                brand.Remove();
                Assert.Null(conn.Find<Brand>(3));
                GC.KeepAlive(unitOfWork);
            }
        }

        [Fact]
        public void PreferencesKeepTypedValuesAcrossReopenUntilDeleted()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "playerPrefs.db");
            // Writes typed values, closes and reopens the same file. Setting "name" twice keeps
            // only the later "Lea".
            var prefs = new PreferencesDB();
            prefs.OpenOrCreate(path);
            // Stored as UTC but compared after ToUniversalTime, so the value read back only has to
            // be the same instant, whatever its Kind.
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            prefs.SetInt("level", 12);
            prefs.SetBool("music", true);
            prefs.SetFloat("volume", 0.25f);
            prefs.SetString("name", "Mia");
            prefs.SetDateTime("last", when);
            prefs.SetArrayList("ids", new ArrayList { "a", "b" });
            prefs.SetString("name", "Lea");
            prefs.Close();

            prefs.OpenOrCreate(path);
            Assert.Equal(12, prefs.GetInt("level"));
            Assert.True(prefs.GetBool("music"));
            Assert.Equal(0.25f, prefs.GetFloat("volume"));
            Assert.Equal("Lea", prefs.GetString("name"));
            Assert.Equal(when, prefs.GetDateTime("last").Value.ToUniversalTime());
            Assert.Equal(new object[] { "a", "b" }, prefs.GetArrayList("ids").ToArray());
            // A missing key yields the given default for GetInt, here 5, and null for the nullable
            // GetDateTime.
            Assert.Equal(5, prefs.GetInt("missing", 5));
            Assert.Null(prefs.GetDateTime("missing"));

            // DeleteKey removes one key; DeleteAll then removes every remaining one, "name"
            // included.
            prefs.DeleteKey("level");
            Assert.False(prefs.HasKey("level"));
            prefs.DeleteAll();
            Assert.False(prefs.HasKey("name"));
            prefs.Close();
        }

        [Fact]
        public void SelbeTiaDatabaseCreatesItsTablesAndItsRowsUseItsConnection()
        {
            StoragePath.Instantiate();
            // ConnectDB passes its new connection to the callback and also sets the static
            // SelbeTia row connection. This static is separate from the EvdaFen one used above.
            var db = new EvdaFen.SelbeTia.SelbeTiaDBConnection { Name = "selbetia" + Guid.NewGuid().ToString("N") + ".db" };
            ISQLiteConnection seen = null;
            db.ConnectDB(c => seen = c);
            Assert.Same(db.Connection, seen);
            Assert.Same(seen, SelbeTiaRows.Connection);

            var schedule = new SelbeTia.Models.DB.EventSchedule { EsId = 11, EId = 2, Enable = "1" };
            // These row methods return success as a bool. Save after Remove returns false because
            // row 11 no longer exists.
            Assert.True(SelbeTiaRows.Create(schedule));
            schedule.Enable = "0";
            Assert.True(SelbeTiaRows.Save(schedule));
            Assert.Equal("0", seen.Find<SelbeTia.Models.DB.EventSchedule>(11).Enable);
            Assert.True(SelbeTiaRows.Remove(schedule));
            Assert.False(SelbeTiaRows.Save(schedule));
            // Querying player_state_record succeeds only if ConnectDB created the schema's tables;
            // it is empty.
            Assert.Equal(0, seen.ExecuteScalar<int>("select count(*) from player_state_record"));

            db.Remove();
            // Removing the database also clears the static row connection.
            Assert.Null(SelbeTiaRows.Connection);
        }

        [Fact]
        public void CreateUserDbMakesTheOneUserRowAndCheckUserDbKeepsASoundFile()
        {
            // A new folder in GAME_DATA_DIR before StoragePath.Instantiate gives this test its own
            // user.db.
            string data = Path.Combine(Path.GetTempPath(), "user-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            StoragePath.Instantiate();
            string path = StoragePath.Instance.GetSecureDocumentPath("user.db");
            // The new user row records the running version, which the app delegate registers.
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            // Row changes are announced on the main thread's dispatcher, which the game starts first.
            if (!EvdaFen.Threading.UIThreadDispatcher.Instantiated)
                EvdaFen.Threading.UIThreadDispatcher.Instantiate();

            // CreateUserDb then CheckUserDB on a sound file must leave the single default user row
            // untouched.
            new DatabaseManager().CreateUserDb(path);
            new DatabaseManager().CheckUserDB();

            using (var c = new SQLiteConnection(path, false))
            {
                UserData user = c.Table<UserData>().First();
                Assert.Equal(1, c.Table<UserData>().Count());
                Assert.Equal(1, user.UserId);
                Assert.Equal(1, user.UserLevel);
                Assert.True(user.IsFirstLaunch);
                // PreviousVersion comes from the current skin's details registered above,
                // "4.34.0".
                Assert.Equal("4.34.0", user.PreviousVersion);
                Assert.Equal(0, c.Table<UserSlot>().Count());
            }
        }
    
        [Fact]
        public void CheckUserDbReplacesADamagedUserDbWithACopyOfItsRowsAndUpgradeAddsWhatAnOlderOneLacks()
        {
            string data = Path.Combine(Path.GetTempPath(), "user-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            StoragePath.Instantiate();
            string path = StoragePath.Instance.GetSecureDocumentPath("user.db");
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            if (!EvdaFen.Threading.UIThreadDispatcher.Instantiated)
                EvdaFen.Threading.UIThreadDispatcher.Instantiate();
            new DatabaseManager().CreateUserDb(path);

            // A save of an older version (no mystery box table yet) whose unlock index no longer
            // matches its rows: the index is declared on another column than the one it holds.
            var signOut = new DateTime(2026, 3, 4, 5, 6, 7);
            using (var c = new SQLiteConnection(path, true))
            {
                c.Execute("update user_data set user_coin = ?, device_id = ?, sign_out_time = ?", 250, "Mia's phone", signOut);
                c.Insert(new UserUnlockItem { UnlockType = "item", UnlockId = 737 });
                c.Execute("drop table if exists user_mystery_box");
                // writable_schema lets the test rewrite the stored CREATE INDEX text in
                // sqlite_master. The index then names unlock_id while its entries hold
                // unlock_type, and integrity_check reports errors.
                c.Execute("PRAGMA writable_schema = ON");
                c.Execute("update sqlite_master set sql = replace(sql, ?, ?) where name = ?", "(\"unlock_type\")", "(\"unlock_id\")", "user_unlock_item_unlock_type");
            }
            using (var c = new SQLiteConnection(path, true))
                Assert.NotEqual("ok", c.ExecuteScalar<string>("PRAGMA integrity_check"));

            // On the damaged file, CheckUserDB keeps the old file as user_crash.db and leaves a
            // user.db whose rows are checked below.
            new DatabaseManager().CheckUserDB();

            Assert.True(File.Exists(StoragePath.Instance.GetSecureDocumentPath("user_crash.db")));
            var db = new DatabaseManager { Name = "user.db" };
            db.Connect();
            // Upgrade to 4.34.0 recreates the user_mystery_box table dropped above. The coin, the
            // device id with its apostrophe, the sign-out time and the unlock row all survive the
            // copy.
            db.Upgrade(new[] { 4, 34, 0 });
            var connection = db.Connection;
            Assert.Equal("ok", connection.ExecuteScalar<string>("PRAGMA integrity_check"));
            UserData user = connection.Find<UserData>(1);
            Assert.Equal(250, user.UserCoin);
            Assert.Equal("Mia's phone", connection.ExecuteScalar<string>("select device_id from user_data"));
            Assert.Equal(signOut, user.SignOutTime);
            Assert.Equal(737, connection.Table<UserUnlockItem>().First().UnlockId);
            Assert.Equal(0, connection.Table<UserMysteryBox>().Count());
            db.Disconnect();
        }

        /// <summary>
        /// The start's order in StartViewModel.StartLoadDB: the user-db check, the manager on
        /// user.db with app.db attached handing its connection to the service, then the start's
        /// Upgrade step (private to the view model), which creates user.db when missing and reconnects.
        /// </summary>
        static UserDataService Boot(out DatabaseManager db)
        {
            // Boot mirrors one app start; calling it twice on the same data folder acts as a
            // restart.
            var service = new UserDataService { UserStatLogger = new SellaZo.Services.UserStatLogger() };
            new DatabaseManager().CheckUserDB();
            db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            // The handlers keep the static row connection and the service's connection in step
            // with the manager. After Disconnect neither holds the closed connection.
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; service.Connection = c; };
            db.Disconnected += () => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = null; service.Connection = null; };
            // Upgrade is private and static, so it is found by reflection. If it is renamed,
            // GetMethod returns null and Invoke throws.
            typeof(StartViewModel).GetMethod("Upgrade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { db });
            return service;
        }

        [Fact]
        public void TheUsersStateWrittenThroughTheServiceIsReadBackAfterARestart()
        {
            string data = Path.Combine(Path.GetTempPath(), "restart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            StoragePath.Instantiate();
            // Besides the fresh folder, the restart needs the folders set up, the preferences, an
            // initialized coin log and an app.db with an empty contest table before Boot.
            StoragePath.Instance.SetupFolders();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            if (!EvdaFen.Threading.UIThreadDispatcher.Instantiated)
                EvdaFen.Threading.UIThreadDispatcher.Instantiate();
            Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
            string logs = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logs + "CoinTransactionLog.dk");
            AppDelegate.CoinLog.Init();
            // The start reads the contests of app.db; here the content database holds none.
            using (var app = new SQLiteConnection(StoragePath.Instance.GetStreamingAssetsPath("app.db"), false))
                app.CreateTable<Contest>();

            DatabaseManager db;
            // The first boot creates user.db through Upgrade. The service then runs first-launch
            // setup, earns 120 coins and unlocks item 737 before disconnecting.
            UserDataService first = Boot(out db);
            first.TimeDependentFirstLaunchSetup();
            first.EarnCoin(120);
            first.AddUserUnlockItem("item", 737);
            db.Disconnect();

            // The second boot reopens the same file. Coins, the unlock and a cleared first-launch
            // flag show the state was persisted, not held in memory.
            UserDataService second = Boot(out db);
            Assert.Equal(120, second.UserData.UserCoin);
            Assert.False(second.UserData.IsFirstLaunch);
            Assert.True(second.HasUserUnlockItem("item", 737));
            db.Disconnect();
        }
    }
}
