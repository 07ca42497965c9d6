// Stand-in for the game's user and social servers: cloud backups (upload, records, download).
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

        public static void Register()
        {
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
                        (!string.IsNullOrEmpty(facebook) && (string)b["facebook_id"] == facebook)).Select(b => b.DeepClone()))) };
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
