using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;
using UnityEngine;

using Ionic.Zip;
namespace EvdaFen.UserService
{
    /// <summary>
    /// The user's cloud backups: the user database and the preferences zipped and uploaded through
    /// the cloud backup service, the list of recorded backups (the newest and the one with the highest
    /// level) and the download of a backup zip, unpacked into a temporary folder.
    /// </summary>
    public static class StandardCloudBackupManager
    {
        /// <summary>Every backup recorded for this device or account (null until the list is fetched).</summary>
        public static ArrayList allBackups;
        /// <summary>The newest recorded backup.</summary>
        public static Hashtable latestData;
        /// <summary>The recorded backup with the highest user_level.</summary>
        public static Hashtable highestLevelData;

        public static DateTime? LastBackupDateTime { get; set; }

        public static string PlayerPreferenceFileNamePath { get { return StoragePath.Instance.GetSecureDocumentPath("playerPrefs.txt"); } }
        public static string PlayerPreferenceDBFileNamePath { get { return StoragePath.Instance.GetSecureDocumentPath("playerPrefs.db"); } }

        /// <summary>user.db and the preferences file; user.db is the only .db, as a profile reads each .db of a backup as the user database.</summary>
        static string[] BackupFiles()
        {
            var files = new ArrayList();
            foreach (var path in new[] { StoragePath.Instance.GetSecureDocumentPath("user.db"), PlayerPreferenceFileNamePath })
                if (File.Exists(path))
                    files.Add(path);
            return (string[])files.ToArray(typeof(string));
        }

        /// <summary>Zips the user's files now into a zip in the temporary folder; its path, or empty when it failed.</summary>
        public static string ZipBackup()
        {
            try
            {
                var zipPath = StoragePath.Instance.GetTemporaryPath("backup_" + Guid.NewGuid().ToString("N") + ".zip");
                using (var zip = new ZipFile(zipPath))
                {
                    zip.AddFiles(BackupFiles(), string.Empty);
                    zip.Save();
                }
                return zipPath;
            }
            catch (Exception e)
            {
                Debug.LogError("zip file exception: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uploads the given zip (an empty path zips the files now), then records the returned path
        /// with the level and account; LastBackupDateTime is set once it is recorded.
        /// </summary>
        public static void DailyBackup(int level, string facebookId, string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath))
                zipPath = ZipBackup();
            if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
                return;
            var bytes = File.ReadAllBytes(zipPath);
            File.Delete(zipPath);
            var details = ApplicationDetails.CurrentDetails;
            var deviceUniqueId = SystemInfo.DeviceUniqueIdentifier;
            new CloudBackupServiceWebService().ActionSaveProgress(deviceUniqueId, details.AppId, details.ApplicationVersion, Convert.ToBase64String(bytes),
                (JsonResponse jsonResponse, DataModelRequest dataModelRequest) =>
                {
                    var data = jsonResponse == null ? null : jsonResponse.GetData("data") as Hashtable;
                    if (data == null || data["path"] == null || data["error"] != null)
                    {
                        Debug.LogError("Upload Failure");
                        return;
                    }
                    new CloudBackupServiceWebService().ActionSetUserBackUpPath(details.AppId, deviceUniqueId, "ggl", details.ApplicationVersion, level.ToString(), data["path"], facebookId ?? string.Empty,
                        (JsonResponse jsonResponse2, DataModelRequest dataModelRequest2) => LastBackupDateTime = DateTime.Now).Commit();
                }).Commit();
        }

        /// <summary>Fetches this device's and account's backups into allBackups, latestData and highestLevelData.</summary>
        public static void GetLatest(string deviceUniqueId, string facebookId)
        {
            GetBackups(deviceUniqueId, facebookId, backups => Keep(backups));
        }

        /// <summary>
        /// The highest-level backup of a device or account (empty ids: this device and account, which
        /// are then kept as the latest); null when there is none.
        /// </summary>
        public static void GetLatestDynamo(Action<Hashtable> callback, string deviceUniqueId, string facebookId, bool highestLevel = true)
        {
            if (string.IsNullOrEmpty(deviceUniqueId) && string.IsNullOrEmpty(facebookId))
            {
                GetBackups(SystemInfo.DeviceUniqueIdentifier, Preferences.Instance.GetString(UserConfigKey.facebookId), backups =>
                {
                    Keep(backups);
                    callback(highestLevelData);
                });
                return;
            }
            GetBackups(deviceUniqueId, facebookId, backups => callback(backups == null ? null : Pick(backups, highestLevel)));
        }

        /// <summary>Downloads the newest backup and hands over the folder it was unpacked into.</summary>
        public static void GetLatestBackup(Action<string> callback)
        {
            if (latestData == null || latestData["backup_path"] == null)
                return;
            GetLatestS3(HttpRequest.ServerUrl + "user_db_backup/" + latestData["backup_path"], callback);
        }

        /// <summary>Downloads a backup zip and unpacks it into a new temporary folder, whose path the callback gets (off the main thread).</summary>
        public static void GetLatestS3(string url, Action<string> callback)
        {
            var folder = StoragePath.Instance.GetTemporaryPath("backup_" + Guid.NewGuid().ToString("N"));
            Task.Run(async () =>
            {
                try
                {
                    byte[] bytes;
                    using (var client = new HttpClient())
                        bytes = await client.GetByteArrayAsync(url);
                    Directory.CreateDirectory(folder);
                    using (var zip = ZipFile.Read(new MemoryStream(bytes)))
                        zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (Exception e)
                {
                    Debug.LogError("backup download failed: " + e.Message);
                    return;
                }
                callback(folder);
            });
        }

        public static DateTime StringToDateTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        static void Keep(ArrayList backups)
        {
            if (backups == null)
                return;
            allBackups = backups;
            latestData = Pick(backups, false);
            highestLevelData = Pick(backups, true);
        }

        /// <summary>The backup with the highest level, or the newest one.</summary>
        static Hashtable Pick(ArrayList backups, bool byLevel)
        {
            Hashtable best = null;
            foreach (Hashtable backup in backups)
            {
                if (best == null
                    || (byLevel && int.Parse(backup["user_level"].ToString()) > int.Parse(best["user_level"].ToString()))
                    || (!byLevel && StringToDateTime(backup["upload_time"].ToString()) > StringToDateTime(best["upload_time"].ToString())))
                    best = backup;
            }
            return best;
        }

        static void GetBackups(string deviceUniqueId, string facebookId, Action<ArrayList> callback)
        {
            var request = new CloudBackupServiceWebService().ActionGetUserBackUps(ApplicationDetails.CurrentDetails.AppId, deviceUniqueId, facebookId ?? string.Empty,
                (JsonResponse jsonResponse, DataModelRequest dataModelRequest) =>
                {
                    var data = jsonResponse == null ? null : jsonResponse.GetData("data") as Hashtable;
                    var list = data == null ? null : data["backups"] as IList;
                    callback(list == null ? null : new ArrayList(list));
                });
            request.ErrorHandler = exceptions => callback(null);
            request.Commit();
        }
    }
}
