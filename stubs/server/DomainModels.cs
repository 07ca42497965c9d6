// Stand-in for the game's servers: the domain-model actions (bundle update check, statistics, file upload, shared outfit images).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    /// <summary>
    /// Domain-model calls arrive as {requestId, dataModel, funcName, args[]} with the arguments in
    /// the order the client declares them; each entry names them and answers the call's data.
    /// </summary>
    public static class DomainModels
    {
        public class Action
        {
            public string[] ArgumentNames;
            public Func<GameServer, Dictionary<string, JToken>, JToken> Answer;
        }

        /// <summary>Actions by "dataModel.funcName".</summary>
        public static readonly Dictionary<string, Action> Actions = new Dictionary<string, Action>();

        const string Stat = "EvdaFen_SelbeTia_SelbeTiaStatistics.";

        static DomainModels()
        {
            Actions["MobileApplication_BundleUpdateService.actionLatestVersion"] = new Action
            {
                ArgumentNames = new[] { "app_version", "platform", "texture_quality", "image_quality", "tag", "version_hash", "update_service_dm", "quick_check" },
                Answer = PackingList
            };
            Actions["MobileApplication_BundleUpdateService3.actionLatestVersion"] = new Action
            {
                ArgumentNames = new[] { "app_version", "platform", "texture_quality", "image_quality", "tag", "version_hash", "app_code", "quick_check" },
                Answer = PackingList
            };
            Actions["MobileApplication_BundleUpdateService3.actionLatestVersion1"] = new Action
            {
                ArgumentNames = new[] { "app_version", "platform", "texture_quality", "image_quality", "tag", "version_hash", "app_code", "quick_check" },
                Answer = BundleInfoDb
            };
            Actions["EvdaFen_CustomerService_FileUploader.actionUploadFile"] = new Action
            {
                ArgumentNames = new[] { "base64_data", "filename" },
                Answer = (server, args) =>
                {
                    var name = (string)args["filename"];
                    var bytes = Convert.FromBase64String((string)args["base64_data"]);
                    server.WithState(() => server.Uploads[name] = bytes);
                    return new JObject { ["filename"] = name, ["size"] = bytes.Length };
                }
            };
            Actions["Omg_ContestSystem.actionUploadShareImage"] = new Action
            {
                ArgumentNames = new[] { "device_unqiue_id", "record_id", "image_data", "platform", "brand", "is_beta", "meta" },
                Answer = (server, args) =>
                {
                    var bytes = Convert.FromBase64String((string)args["image_data"]);
                    var name = server.WithState(() =>
                    {
                        var n = "share/" + (server.Uploads.Count + 1) + ".jpg";
                        server.Uploads[n] = bytes;
                        return n;
                    });
                    return new JObject { ["success"] = "1", ["imagePath"] = server.BaseUrl + name };
                }
            };
            Actions[Stat + "actionRegisterDevice"] = StatEvent("app", "device_unique_id", "device_model", "device_name", "graphics_device_name", "graphics_memory_size", "operating_system", "processor_count", "processor_type", "system_memory_size", "screen_width", "screen_height", "version_name", "openudid", "macaddress");
            Actions[Stat + "actionMakeSession"] = new Action
            {
                ArgumentNames = new[] { "app", "platform", "device_unique_id", "openudid", "version_name", "version_numbers" },
                Answer = (server, args) => new JObject { ["session_id"] = server.WithState(() => { Record(server, "actionMakeSession", args); return server.Events.Count; }) }
            };
            Actions[Stat + "actionAddEvent"] = StatEvent("app", "platform", "session_id", "event_type", "device_unique_id", "openudid", "parm_string");
            Actions[Stat + "actionLogin"] = StatEvent("app", "platform", "session_id", "device_unique_id", "device_model", "device_name", "graphics_device_name", "graphics_memory_size", "operating_system", "processor_count", "processor_type", "system_memory_size", "screen_width", "screen_height", "version", "openudid", "macaddress", "parm_string");
            Actions[Stat + "actionLevelUp"] = StatEvent("app", "platform", "session_id", "device_unique_id", "openudid", "level", "parm_string");
            Actions[Stat + "actionIAP"] = StatEvent("app", "platform", "session_id", "device_unique_id", "openudid", "sku", "iapStatus", "receipt", "iapType", "parm_string");
        }

        public static JObject Call(JObject parameters)
        {
            var server = GameServer.Current;
            var key = (string)parameters["dataModel"] + "." + (string)parameters["funcName"];
            var answer = new JObject { ["requestId"] = parameters["requestId"] };
            Action action;
            if (!Actions.TryGetValue(key, out action))
            {
                answer["exception"] = new JObject { ["message"] = "no such action: " + key };
                return answer;
            }
            var values = parameters["args"] as JArray ?? new JArray();
            var args = new Dictionary<string, JToken>();
            for (int i = 0; i < action.ArgumentNames.Length; i++)
                args[action.ArgumentNames[i]] = i < values.Count ? values[i] : JValue.CreateNull();
            var data = action.Answer(server, args);
            // A find's header, data and total stand beside the request id, where the client reads them.
            if (((string)parameters["funcName"]).StartsWith("find")) answer.Merge(data); else answer["data"] = data;
            return answer;
        }

        private static Action StatEvent(params string[] argumentNames)
        {
            return new Action
            {
                ArgumentNames = argumentNames,
                Answer = (server, args) => new JObject { ["event_id"] = server.WithState(() => Record(server, null, args)) }
            };
        }

        private static int Record(GameServer server, string action, Dictionary<string, JToken> args)
        {
            var entry = args.ToDictionary(p => p.Key, p => (object)(p.Value.Type == JTokenType.Null ? null : p.Value.ToString()));
            if (action != null) entry["action"] = action;
            server.Events.Add(entry);
            return server.Events.Count;
        }

        /// <summary>
        /// The bundles on offer are the files in the bundle folder: name, size, md5, the file's name
        /// without extension as its tag, type "initial". The version hash is the md5 over all of them,
        /// so it changes whenever the folder does. A quick check answers the hash only; the client
        /// asks for the file list when the hash differs from the one it keeps.
        /// </summary>
        private static JToken PackingList(GameServer server, Dictionary<string, JToken> args)
        {
            var files = new JArray();
            long size = 0;
            var all = new StringBuilder();
            foreach (var path in Directory.GetFiles(server.BundleFolder).OrderBy(p => p, StringComparer.Ordinal))
            {
                var bytes = File.ReadAllBytes(path);
                var md5 = Md5(bytes);
                var name = Path.GetFileName(path);
                files.Add(new JObject
                {
                    ["name"] = name,
                    ["size"] = bytes.Length,
                    ["md5"] = md5,
                    ["tags"] = new JArray("all", Path.GetFileNameWithoutExtension(name)),
                    ["types"] = new JArray("initial")
                });
                size += bytes.Length;
                all.Append(name).Append(md5);
            }
            var versionHash = Md5(Encoding.UTF8.GetBytes(all.ToString()));
            var data = new JObject
            {
                ["version_hash"] = versionHash,
                ["base_url"] = server.BaseUrl + "bundles/",
                ["size"] = size,
                ["configs"] = server.WithState(() => Social.Configs.DeepClone())
            };
            if (args["quick_check"].Type != JTokenType.Boolean || !(bool)args["quick_check"])
                data["files"] = files;
            return data;
        }

        /// <summary>
        /// The newer check: the bundles on offer as a SQLite database (table bundle_info, one row a
        /// file inside a bundle: the bundle's name, size and md5, the file's name, size and md5, the
        /// tags "all,&lt;bundle name without extension&gt;", type "initial"), zipped as bundle_info.zip
        /// and served under bundles/; the answer names it beside the version hash and base address.
        /// </summary>
        private static JToken BundleInfoDb(GameServer server, Dictionary<string, JToken> args)
        {
            var data = (JObject)PackingList(server, args);
            var versionHash = (string)data["version_hash"];
            var folder = Path.Combine(Path.GetTempPath(), "game-server", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var dbPath = Path.Combine(folder, "bundle_info.db");
            using (var db = new SQLite.SQLiteConnection(dbPath))
            {
                db.Execute("create table bundle_info (bundle_info_id integer primary key autoincrement, bundle_name text, bundle_size text, bundle_md5 text, file_name text, file_size text, file_md5 text, tags text, types text)");
                foreach (var path in Directory.GetFiles(server.BundleFolder).OrderBy(p => p, StringComparer.Ordinal))
                {
                    var bytes = File.ReadAllBytes(path);
                    var name = Path.GetFileName(path);
                    using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                        foreach (var entry in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                        {
                            var content = new MemoryStream();
                            using (var stream = entry.Open()) stream.CopyTo(content);
                            db.Execute("insert into bundle_info (bundle_name, bundle_size, bundle_md5, file_name, file_size, file_md5, tags, types) values (?, ?, ?, ?, ?, ?, ?, ?)",
                                name, bytes.Length.ToString(), Md5(bytes), entry.FullName, content.Length.ToString(), Md5(content.ToArray()), "all," + Path.GetFileNameWithoutExtension(name), "initial");
                        }
                }
            }
            var packed = new MemoryStream();
            using (var zip = new ZipArchive(packed, ZipArchiveMode.Create, true))
                zip.CreateEntryFromFile(dbPath, "bundle_info.db");
            Directory.Delete(folder, true);
            server.WithState(() => server.Generated["bundle_info.zip"] = packed.ToArray());
            data.Remove("files");
            data["bundle_info_db"] = "bundle_info.zip";
            return data;
        }

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }
    }
}
