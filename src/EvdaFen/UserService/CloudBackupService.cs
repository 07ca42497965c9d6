/*
 * Packs local files into a zip and uploads it as a base64 string through
 * CloudBackupServiceWebService, then records the returned storage path with a second request.
 * ZipFiles copies each file into a temporary folder named by an MD5-based code, zips the copies
 * and deletes the folder. UploadFiles reads the zip into memory, deletes it and sends it. Results
 * go to the virtual OnUploadComplete and OnUploadFailure hooks, and failures are also logged as
 * statistics events through a StatisticsService got from Mvx.Resolve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cirrious.CrossCore;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;
using SellaZo.Services;
using UnityEngine;

using Ionic.Zip;
namespace EvdaFen.UserService
{
    public class CloudBackupService
    {
        /// <summary>
        /// Uses the device identifier Unity reports for this device.
        /// </summary>
        public CloudBackupService(ApplicationDetails AppDetails) : this(AppDetails, SystemInfo.DeviceUniqueIdentifier) { }
        public CloudBackupService(ApplicationDetails AppDetails, string DeviceUniqueId)
        {
            this.AppDetails = AppDetails;
            this.DeviceUniqueId = DeviceUniqueId;
        }

        public ApplicationDetails AppDetails { get; private set; }
        protected String DeviceUniqueId { get; private set; }
        /// <summary>
        /// Hashes app id, full name, device id and the current time, giving 32 uppercase hex
        /// characters (16 MD5 bytes at two each); a null detail contributes empty strings.
        /// </summary>
        protected string MakeRefCode(ApplicationDetails detail, string deviceUniqueId)
        {
            var md5 = new MD5CryptoServiceProvider();
            var bytes = md5.ComputeHash(Encoding.ASCII.GetBytes(
                string.Format("{0} {1} {2} {3}",
                detail != null ? detail.AppId : string.Empty,
                detail != null ? detail.ApplicationFullName : string.Empty,
                deviceUniqueId, DateTime.Now)));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // X2 writes each byte as two uppercase hex digits, e.g. 10 becomes "0A".
                sb.Append(string.Format("{0:X2}", b));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Returns the zip's path, or an empty string if anything outside the per-file copy throws.
        /// </summary>
        public string ZipFiles(params string[] FilePathes)
        {
            try
            {
                // The second argument is the text of the default DateTime; the DateTime.Now inside
                // MakeRefCode is what makes names differ between calls.
                var zipName = MakeRefCode(AppDetails, new DateTime().ToString());
                var copiedFiles = new List<string>();
                var temporaryFilePath = StoragePath.Instance.GetTemporaryPath(zipName);

                if (!Directory.Exists(temporaryFilePath))
                {
                    Directory.CreateDirectory(temporaryFilePath);
                }

                // A file that fails to copy is logged and skipped, so the zip may hold fewer files
                // than requested, or none.
                for (int i = 0, j = FilePathes.Length; i < j; i++)
                {
                    try
                    {
                        var info = new FileInfo(FilePathes[i]);
                        // Copies keep only the file name, so with overwrite on, a later input with
                        // the same name replaces an earlier one.
                        var fileCopyPath = Path.Combine(temporaryFilePath, info.Name);
                        File.Copy(FilePathes[i], fileCopyPath, true);
                        copiedFiles.Add(fileCopyPath);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Mvx.Resolve<StatisticsService>().LogEvent("Startup", "{\"FileCopyExceptionEvent\":\"" + e.Message + "\",\"File\":\"" + FilePathes[i] + "\"}");
                    }
                }

                var zipFile = string.Format("{0}.zip", zipName);
                var zipFilePath = StoragePath.Instance.GetTemporaryPath(zipFile);

                using (ZipFile zip = new ZipFile(zipFilePath))
                {
                    zip.TempFileFolder = StoragePath.Instance.TemporaryPath;
                    // An empty directory path puts every entry at the root of the archive.
                    zip.AddFiles(copiedFiles, string.Empty);
                    // A threshold of -1 turns off parallel deflate in the zip library.
                    zip.ParallelDeflateThreshold = -1;
                    zip.SaveProgress += (object sender, SaveProgressEventArgs e) =>
                    {
                        if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
                        {
                        }
                        else if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
                        {
                        }

                    };
                    zip.Save();
                }

                // Only the folder of copies is removed; the zip sits beside it in the temporary
                // path and is returned.
                Directory.Delete(temporaryFilePath, true);

                return zipFilePath;

            }
            catch (Exception e)
            {
                Mvx.Resolve<StatisticsService>().LogEvent("Startup", "{\"ExceptionEvent\":\"" + e.Message + "\"}");
                Debug.LogError("zip file exception: " + e.Message);
                Debug.LogException(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns without calling any hook when there is no network. An empty zipPath builds a new
        /// zip from FilePathes; otherwise the given zip is sent, and FilePathes is only passed on
        /// to OnUploadComplete.
        /// </summary>
        public void UploadFiles(int level, String facebookId, string zipPath = "", params string[] FilePathes)
        {
            // make sure we have valid network
            if (!NetworkStatus.HaveNetwork)
                return;

            Mvx.Resolve<StatisticsService>().LogEvent("Startup_UploadBackup", "{\"Event\":\"Start\"}");
            Debug.Log("Uploading files:" + FilePathes.Length);
            try
            {

                Debug.LogError("zip path " + zipPath);
                if (zipPath == string.Empty)
                    zipPath = ZipFiles(FilePathes);

                // A null zipPath skips the ZipFiles call above but still ends here as a failure.
                if (string.IsNullOrEmpty(zipPath))
                {
                    Debug.Log("Fucked!!!");
                    Mvx.Resolve<StatisticsService>().LogEvent("Startup_UploadBackup", "{\"ExceptionEvent\":\"Path Not found\"}");
                    OnUploadFailure(new Exception("zip file path not found"));
                }
                else
                {

                    byte[] bytes;

                    using (FileStream fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
                    {
                        try
                        {
                            // Create a byte array of file stream length
                            int li = (int)fs.Length;

                            bytes = new byte[li];

                            int j, i = 0;
                            // Read block of bytes from stream into the byte array
                            while ((j = fs.Read(bytes, i, li - i)) > 0)
                                i += j;
                        }
                        finally
                        {
                            fs.Close();
                        }

                    }

                    // The zip is deleted before the upload is sent, so a failed upload needs a new
                    // zip.
                    File.Delete(zipPath);
                    zipPath = string.Empty;

                    string encodedZIP = Convert.ToBase64String(bytes);

                    // An empty zip throws, and the catch below passes it to OnUploadFailure.
                    if (bytes != null && bytes.Length > 0)
                    {
                        var service = new CloudBackupServiceWebService();
                        // The callback receives the server's JSON reply and reads its "data"
                        // table.
                        var request = service.ActionSaveProgress(DeviceUniqueId,
                            AppDetails.AppId,
                            AppDetails.ApplicationVersion,
                            encodedZIP, (JsonResponse jsonResponse, DataModelRequest domainModelRequest) =>
                            {

                                if (jsonResponse != null)
                                {
                                    var jsonResponseData = jsonResponse.GetData("data") as Hashtable;
                                    if (jsonResponseData != null)
                                    {
                                        var uploadedDateTime = jsonResponseData.ContainsKey("datetime") && jsonResponseData["datetime"] != null ? jsonResponseData["datetime"].ToString() : null;
                                        var uploadedSize = jsonResponseData.ContainsKey("size") && jsonResponseData["size"] != null ? long.Parse(jsonResponseData["size"].ToString()) : 0; ;
                                        var error = jsonResponseData.ContainsKey("error") && jsonResponseData["error"] != null ? jsonResponseData["error"].ToString() : null;
                                        var debugMessage = jsonResponseData.ContainsKey("debug") && jsonResponseData["debug"] != null ? jsonResponseData["debug"].ToString() : null;
                                        var message = jsonResponseData.ContainsKey("kevMessage") && jsonResponseData["kevMessage"] != null ? jsonResponseData["kevMessage"].ToString() : null;
                                        var path = jsonResponseData.ContainsKey("path") && jsonResponseData["path"] != null ? jsonResponseData["path"].ToString() : null;


                                        // Success requires no error text and a positive reported
                                        // size.
                                        if (string.IsNullOrEmpty(error) && uploadedSize > 0)
                                        {
                                            Mvx.Resolve<StatisticsService>().LogEvent("Startup_UploadBackup", "{\"Event\":\"UploadComplete\"}");
                                            Debug.LogError("Upload seems to be completed:" + debugMessage + ":" + uploadedSize + ":" + path);
                                            OnUploadComplete(FilePathes, uploadedSize, DateTime.Parse(uploadedDateTime), debugMessage);

                                            var service2 = new CloudBackupServiceWebService();
                                            var levelString = level.ToString();
                                            // Stores the returned path together with the level and
                                            // facebookId; its callback sets LastBackupDateTime
                                            // without inspecting the reply.
                                            var request2 = service2.ActionSetUserBackUpPath("omg", DeviceUniqueId, "ggl", AppDetails.ApplicationVersion, levelString, path, facebookId, (JsonResponse jsonResponse2, DataModelRequest domainModelRequest2) =>
                                            {
                                                StandardCloudBackupManager.LastBackupDateTime = DateTime.Now;
                                            });

                                            request2.Commit();
                                        }
                                        else
                                        {
                                            Mvx.Resolve<StatisticsService>().LogEvent("Startup_UploadBackup", "{\"ExceptionEvent\":\"UploadFailure\"}");
                                            Debug.LogError("Upload Failure");
                                            OnUploadFailure(new Exception(error));
                                        }
                                    }
                                    else
                                    {
                                        Mvx.Resolve<StatisticsService>().LogEvent("Startup_UploadBackup", "{\"ExceptionEvent\":\"UploadFailure NoData\"}");

                                        Debug.LogError("Upload Failure No data");
                                        OnUploadFailure(new Exception("unknown file upload problem"));
                                    }
                                }
                            });


                        // Request errors go to the same failure hook as bad replies.
                        request.ErrorHandler = OnUploadFailure;
                        request.Commit();

                    }
                    else
                    {
                        throw new Exception("zip file is empty");
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches exceptions raised before the request is sent, such as failing to read
                // the zip.
                OnUploadFailure(ex);
            }
        }

        /// <summary>
        /// Overridable hook for a finished upload.
        /// </summary>
        protected virtual void OnUploadComplete(String[] FilePathes, long UploadedSize, DateTime UploadedDateTime, string debugMessage = null)
        {
            var service = new CloudBackupServiceWebService();
        }

        /// <summary>
        /// Overridable hook; the base does nothing with the exceptions.
        /// </summary>
        protected virtual void OnUploadFailure(params Exception[] exceptions)
        {
        }
    }
}
