using System;
using System.Collections;
using System.Globalization;
using System.IO;
using EvdaFen.IO;
using Ionic.Zip;
using UnityEngine;

namespace EvdaFen.UserService
{
    /// <summary>
    /// The player's cloud backups: zips the saved files (user database and preferences), and keeps
    /// what is known of the backups stored for this player. This build has no backup web service
    /// (the cloud backup web service is not in the build), so no stored backup is ever found and
    /// nothing is uploaded: the lookups answer "no backup" and the daily upload is skipped.
    /// </summary>
    public static class StandardCloudBackupManager
    {
        public static Hashtable latestData;
        public static Hashtable highestLevelData;
        public static ArrayList allBackups;
        public static DateTime? LastBackupDateTime;

        public static string PlayerPreferenceFileNamePath
        {
            get { return StoragePath.Instance.GetSecureDocumentPath("playerPrefs.txt"); }
        }

        public static string PlayerPreferenceDBFileNamePath
        {
            get { return StoragePath.Instance.GetSecureDocumentPath("playerPrefs.db"); }
        }

        /// <summary>
        /// Zips the user database and the preference files that exist into the temporary folder;
        /// returns the zip's path, or an empty string when there is nothing to back up.
        /// </summary>
        public static string ZipBackup()
        {
            var files = new[] { StoragePath.Instance.GetSecureDocumentPath("user.db"), PlayerPreferenceFileNamePath, PlayerPreferenceDBFileNamePath };
            string zipPath = Path.Combine(StoragePath.Instance.TemporaryPath, "user_backup.zip");
            bool any = false;
            using (var zip = new ZipFile())
            {
                foreach (var file in files)
                {
                    if (!File.Exists(file))
                        continue;
                    zip.AddFile(file, string.Empty);
                    any = true;
                }
                if (!any)
                    return string.Empty;
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
                zip.Save(zipPath);
            }
            return zipPath;
        }

        /// <summary>
        /// Backup times are stored as "yyyy-MM-dd HH:mm:ss" in UTC.
        /// </summary>
        public static DateTime StringToDateTime(string value)
        {
            return DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static void GetLatest(string deviceUniqueId, string facebookId)
        {
            Debug.Log("Cloud backup: no backup service in this build, no backup for " + deviceUniqueId);
            latestData = null;
            highestLevelData = null;
            allBackups = null;
        }

        public static void GetLatestDynamo(Action<Hashtable> callback, string deviceUniqueId = null, string facebookId = null, bool highestLevel = false)
        {
            GetLatest(deviceUniqueId, facebookId);
            callback(null);
        }

        public static void GetLatestS3(string url, Action<string> callback)
        {
            Debug.LogWarning("Cloud backup: no backup service in this build, cannot download " + url);
        }

        public static void GetLatestBackup(Action<string> callback)
        {
            Debug.LogWarning("Cloud backup: no backup service in this build, no backup to restore");
        }

        /// <summary>
        /// The daily upload of the backup zip; the zip is removed since it cannot be sent.
        /// </summary>
        public static void DailyBackup(int level, string facebookId, string zipPath)
        {
            Debug.Log("Cloud backup: no backup service in this build, level " + level + " backup not uploaded");
            if (!string.IsNullOrEmpty(zipPath) && File.Exists(zipPath))
                File.Delete(zipPath);
        }
    }
}
