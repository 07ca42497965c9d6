using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LINQtoCSV;
using SQLite;
using Xunit;

namespace Game.Tests
{
    public class DataLibsTests
    {
        public class Item
        {
            [CsvColumn(Name = "ItemName", FieldIndex = 1, CanBeNull = false)] public string Name { get; set; }
            [CsvColumn(FieldIndex = 2)] public int Count { get; set; }
            [CsvColumn(FieldIndex = 3)] public string Note { get; set; }
        }

        [Table("player")]
        public class Player : IDataSetter
        {
            [PrimaryKey, AutoIncrement, Column("player_id")] public int Id { get; set; }
            [Indexed, Column("player_name")] public string Name { get; set; }
            [Column("coins")] public int Coins { get; set; }
            public void SetInt(string c, int v) { if (c == "Id") Id = v; else if (c == "Coins") Coins = v; }
            public void SetString(string c, string v) { if (c == "Name") Name = v; }
            public void SetFloat(string c, float v) { } public void SetDouble(string c, double v) { } public void SetBool(string c, bool v) { } public void SetDateTime(string c, DateTime v) { }
            public void SetByte(string c, byte v) { } public void SetSByte(string c, sbyte v) { } public void SetInt16(string c, short v) { } public void SetUInt16(string c, ushort v) { }
            public void SetUInt32(string c, uint v) { } public void SetLong(string c, long v) { } public void SetDecimal(string c, decimal v) { } public void SetByteArray(string c, byte[] v) { }
        }

        [Fact]
        public void CsvRowsMapByHeaderNameOrFieldOrderAndEmptyOptionalFieldsStayNull()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "named.csv"), "Count,ItemName,Note\n3,\"Hat, red\",\"said \"\"hi\"\"\"\n1,Shoe,\n\n");
            File.WriteAllText(Path.Combine(dir, "indexed.csv"), "Scarf;1.500;x\n");
            var cc = new CsvContext();
            var named = cc.Read<Item>(Path.Combine(dir, "named.csv"), new CsvFileDescription { EnforceCsvColumnAttribute = true }).ToList();
            Assert.Equal(new[] { ("Hat, red", 3, "said \"hi\""), ("Shoe", 1, null) }, named.Select(i => (i.Name, i.Count, i.Note)));
            var indexed = cc.Read<Item>(Path.Combine(dir, "indexed.csv"), new CsvFileDescription { FirstLineHasColumnNames = false, SeparatorChar = ';', FileCultureName = "de-DE" }).Single();
            Assert.Equal(("Scarf", 1500, "x"), (indexed.Name, indexed.Count, indexed.Note));
            File.WriteAllText(Path.Combine(dir, "missing.csv"), "ItemName,Count\n,2\n");
            Assert.Throws<AggregatedException>(() => cc.Read<Item>(Path.Combine(dir, "missing.csv"), new CsvFileDescription()).ToList());
        }

        [Fact]
        public void SqliteRoundTripThroughTheAdapterAndRollbackOnException()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "t.db");
            using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true))
            {
                db.CreateTable<Player>();
                var ann = new Player { Name = "Ann", Coins = 10 };
                Assert.Equal(2, db.Insert(ann) + db.Insert(new Player { Name = "Bob", Coins = 20 }));
                Assert.Equal(1, ann.Id);
                Assert.Equal("Bob", db.Query<Player>("select * from player where coins > ?", 15).Single().Name);
                Assert.Equal(10, db.Table<Player>().Where(p => p.Name == "Ann").First().Coins);
                Assert.Equal(new object[] { 2L, "Bob" }, db.Query("select player_id, player_name from player where player_id = ?", 2).Single());
                Assert.Throws<InvalidOperationException>(() => db.RunInTransaction(() =>
                {
                    ann.Coins = 99;
                    db.Update(ann);
                    Assert.Equal(99, db.Find<Player>(1).Coins);
                    throw new InvalidOperationException("abort");
                }));
                Assert.Equal((10, 2), (db.Get<Player>(1).Coins, db.ExecuteScalar<int>("select count(*) from player")));
            }
        }

        [Fact]
        public void JsonParsesNestedObjectsIntoHashtablesAndLists()
        {
            var parsed = (Hashtable)fastJSON.JSON.Parse("{\"bundles\":{\"a\":{\"size\":12,\"tags\":[\"x\",\"y\"]}},\"ok\":true}");
            var a = (Hashtable)((Hashtable)parsed["bundles"])["a"];
            Assert.Equal(12L, Convert.ToInt64(a["size"]));
            Assert.Equal(new object[] { "x", "y" }, ((ArrayList)a["tags"]).ToArray());
            Assert.Equal(true, parsed["ok"]);
            var mini = (Hashtable)MiniJSON.jsonDecode(MiniJSON.jsonEncode(parsed));
            Assert.Equal(12.0, ((Hashtable)((Hashtable)mini["bundles"])["a"])["size"]);
        }

        [Fact]
        public void ZipWithTwoEntriesReadsBack()
        {
            var ms = new MemoryStream();
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("a.txt", "first");
                zip.AddEntry("dir/b.bin", new byte[] { 1, 2, 3 });
                zip.Save(ms);
            }
            ms.Position = 0;
            using (var zip = Ionic.Zip.ZipFile.Read(ms))
            {
                Assert.Equal(new[] { "a.txt", "dir/b.bin" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                var read = new MemoryStream();
                zip["dir/b.bin"].Extract(read);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.ToArray());
            }
        }

        [Fact]
        public void HttpGetAndPostAgainstALocalListener()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var answer = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + ":" + ctx.Request.Headers["X-Key"] + ":" + body);
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                    ctx.Response.AddHeader("X-Served", "yes");
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                var get = Run(new Http.Request("GET", url + "x"));
                Assert.Equal((200, "GET::", "yes"), (get.response.status, get.text, get.response.GetHeader("x-served")));
                var post = new Http.Request("POST", url + "x", Encoding.UTF8.GetBytes("a=1"));
                post.AddHeader("X-Key", "k");
                post.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                Assert.Equal("POST:k:a=1", Run(post).text);
                Assert.Equal(404, Run(new Http.Request("GET", url + "missing")).response.status);
            }
            finally { listener.Stop(); }
        }

        static Http.Request Run(Http.Request request)
        {
            request.Send();
            for (var end = DateTime.UtcNow.AddSeconds(10); !request.isDone && DateTime.UtcNow < end;) Thread.Sleep(5);
            Assert.True(request.isDone && request.error == null);
            return request;
        }
    }
}
