using System;
using System.IO;
using EvdaFen.Data;
using EvdaFen.IO;
using SQLite;
using Xunit;

namespace Game.Tests
{
    public class DataTests
    {
        class FileDatabase : SQLiteDatabaseManager
        {
            protected override ISQLiteConnection CreateConnection(string path) { return new SQLiteConnection(path, false); }
        }

        [Fact]
        public void DatabaseManagerOpensItsFileWithAttachmentsAndRemoveDeletesIt()
        {
            StoragePath.Instantiate();
            string id = Guid.NewGuid().ToString("N");
            using (var app = new SQLiteConnection(StoragePath.Instance.GetStreamingAssetsPath("app" + id + ".db"), false)) {
                app.Execute("create table brand (brand_id integer primary key, display_name text)");
                app.Execute("insert into brand values (?, ?)", 7, "Atelier");
            }

            var db = new FileDatabase { Name = "user" + id + ".db", AttachmentNames = new[] { "app" + id + ".db" } };
            int connected = 0, disconnected = 0;
            db.Connected += c => connected++;
            db.Disconnected += () => disconnected++;

            db.Connect();
            db.Connect();
            Assert.True(db.IsConnected);
            Assert.Equal(1, connected);
            Assert.Equal("Atelier", db.Connection.ExecuteScalar<string>("select display_name from brand where brand_id = ?", 7));
            db.Connection.Execute("create table user_note (note text)");
            Assert.True(File.Exists(StoragePath.Instance.GetSecureDocumentPath(db.Name)));

            db.Remove();
            Assert.False(db.IsConnected);
            Assert.Equal(1, disconnected);
            Assert.False(File.Exists(StoragePath.Instance.GetSecureDocumentPath(db.Name)));
            File.Delete(StoragePath.Instance.GetStreamingAssetsPath("app" + id + ".db"));
        }
    }
}
