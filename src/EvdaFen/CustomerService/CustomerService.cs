/*
 * Builds support emails and opens help web views for the app. Each public Send...Email method
 * picks a subject category and calls SendEmail. SendEmail chooses an address and greeting from an
 * EmailInfo and makes a reference code with MakeEmailRefCode. It zips and uploads any attachments
 * under that code via UploadAttachmentFiles, appends a debug block carrying the same code, and
 * opens the email composer through EmailService. A paid-user flag is kept as the existence of a
 * marker file: SetHasUserPay writes it, HasUserPay reads it, and it sets the P_ or F_ prefix in
 * the debug block.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Ionic.Zip;

using EvdaFen.CustomService;
using EvdaFen.Services.Email;
using EvdaFen.Services.WebPage;
using EvdaFen.IO;
using System.Security.Cryptography;
using System.Collections;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;

namespace EvdaFen.CustomerService
{
    /// <summary>
    /// Handles customer service logics, will send email with the help of EmailService and Webviews with the help of WebPageService
    /// </summary>
    public class CustomerService
    {
        #region Property fields;
        /// <summary>
        /// These forum addresses are read only by the obsolete enum-based ShowHelpWebPage, one
        /// field per SupportLink value.
        /// </summary>
        private static string smgSupportLink = "http://support.evdafen.example/forums/100001-smg";
        private static string tvmgSupportLink = "http://support.evdafen.example/forums/100002-tvmg";
        private static string mgsSupportLink = "http://support.evdafen.example/forums/100003-mgs";
        private static string mgrSupportLink = "http://support.evdafen.example/forums/100004-mgr";
        private static string mgmSupportLink = "http://support.evdafen.example/forums/100005-mgm";
        private static string lmgSupportLink = "http://support.evdafen.example/forums/100006-lmg";
        private static string mgtSupportLink = "http://support.evdafen.example/forums/100007-mgt";
        private static string smgcSupportLink = "http://support.evdafen.example/forums/100008-smgc";
        private static string defaultSupportLink = "http://support.evdafen.example/";
        /// <summary>
        /// The static constructor fills this once, before the class is first used, so Instance is
        /// never null; the private constructor prevents any other copies.
        /// </summary>
        private static readonly CustomerService instance;
        #endregion

        #region Property methods

        /// <summary>
        /// Gets the instance of your app service.
        /// </summary>
        public static CustomerService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the email validation code of the current device.
        /// </summary>
        public string PollUniqueTag
        {
            get
            {
                // Removes every character that is not an ASCII letter or digit, keeps the first
                // ten and upper-cases them. For example "ab-12-cd-34-ef-56" becomes
                // "ab12cd34ef56", then "AB12CD34EF". At least ten characters must remain, or
                // Substring throws ArgumentOutOfRangeException.
                Regex r = new Regex("[^a-zA-Z0-9]");
                string deviceUniqueIdentifier = r.Replace(SystemInfo.DeviceUniqueIdentifier, string.Empty);
                return deviceUniqueIdentifier.Substring(0, 10).ToUpper();
            }
        }
        #endregion

        #region constructor

        private CustomerService() { }

        /// <summary>
        /// Runs once, before the first access to any static member, so Instance is ready when first
        /// read.
        /// </summary>
        static CustomerService()
        {
            instance = new CustomerService();
        }
        #endregion

        #region send email

        /// <summary>
        /// Send Email call when a purchase issue is encountered.
        /// </summary>
        /// <param name="detail">Application details, such as application ID, full name and version.</param>
        public void SendPurchaseIssueEmail(ApplicationDetails detail, string deviceUniqueId, EmailInfo info = null, params string[] attachmentFilePathes)
        {
            // Passing useIssue true sends this to the IssueEmail address of the chosen EmailInfo
            // instead of its Email address.
            SendEmail(detail, deviceUniqueId, "Purchase Issue", info, true, attachmentFilePathes);
        }

        /// <summary>
        /// Send Email call when a network issue is encountered.
        /// </summary>
        /// <param name="detail">Application details, such as application ID, full name and version.</param>
        public void SendNetworkIssueEmail(ApplicationDetails detail, string deviceUniqueId, EmailInfo info = null, params string[] attachmentFilePathes)
        {
            SendEmail(detail, deviceUniqueId, "Network Issue", info, true, attachmentFilePathes);
        }

        /// <summary>
        /// Send Email call when a request is sent for other suggestions.
        /// </summary>
        /// <param name="detail">Application details, such as application ID, full name and version.</param>
        public void SendOtherSuggestionsEmail(ApplicationDetails detail, string deviceUniqueId, EmailInfo info = null, params string[] attachmentFilePathes)
        {
            string typeString = string.Empty;
            string emailSuffix = string.Empty;
            System.Random r = new System.Random();
            int rField1 = r.Next(10);
            int rField2 = r.Next(10);
            int rField3 = r.Next(10);
            int rField4 = r.Next(10);
            int rField5 = r.Next(10);
            int rField6 = r.Next(10);

            // Formatting each random digit on its own keeps leading zeros, so the suffix is always
            // six characters, e.g. "042917".
            emailSuffix = string.Format("{0}{1}{2}{3}{4}{5}", rField1, rField2, rField3, rField4, rField5, rField6);

            // Two values from GameController choose one of four three-letter codes: whether
            // cheating is confirmed, and whether the VIP level is above zero.
            if (GameController.Instance.IsConfirmedCheat)
            {
                if (GameController.Instance.UserDataService.CurrentVIPLevelConfig.VipLevel > 0)
                    typeString = "MDB"; // CHEAT VIP
                else
                    typeString = "AOT"; // CHEAT NONVIP
            }
            else
            {
                if (GameController.Instance.UserDataService.CurrentVIPLevelConfig.VipLevel > 0)
                    typeString = "VKK"; // NO CHEAT VIP
                else
                    typeString = "YUT"; // NO CHEAT NONVIP
            }

            // A player who is not cheating, has a VIP level above zero and gets the suffix 042917
            // produces the category "Support Request (VKK042917)".
            SendEmail(detail, deviceUniqueId, string.Format("Support Request ({0})", typeString + emailSuffix),
                info, true, attachmentFilePathes);
        }


        /// <summary>
        /// Send Email call when a generic feedback/issue email is sent by the user.
        /// </summary>
        /// <param name="detail">Application details, such as application ID, full name and version.</param>
        public void SendFeedbackIssueEmail(ApplicationDetails detail, string deviceUniqueId, EmailInfo info = null, params string[] attachmentFilePathes)
        {
            SendEmail(detail, deviceUniqueId, "Feedback / Issue", info, true, attachmentFilePathes);
        }

        /// <summary>
        /// This function sends a feedback email.
        /// </summary>
        /// <param name="detail">The app details.</param>
        public void SendFeedbackEmail(ApplicationDetails detail, string deviceUniqueId, EmailInfo info = null)
        {
            // useIssue stays false and no attachments are passed, so the address comes from
            // EmailInfo.Email and nothing is uploaded.
            SendEmail(detail, deviceUniqueId, "Feedback", info);
        }


        /// <summary>
        /// Joins the recipients with commas into one address string; no greeting, reference code or
        /// debug block is added.
        /// </summary>
        private void SendPatchEmail(string title, string content, List<string> emailList)
        {
            string emailAddress = string.Join(",", emailList.ToArray());
            EmailService.ShowEmailComposer(emailAddress, title, content);
        }

        private void SendEmail(ApplicationDetails detail, string deviceUniqueId, string emailCategory, EmailInfo info = null, bool useIssue = false, params string[] attachmentFilePathes)
        {
            // Without detail nothing is shown, because the subject and debug block both read from
            // it.
            if (detail == null) return;

            EmailInfo tmpEmail = null;

            tmpEmail = detail.EmailInfo;

            // A supplied info replaces detail.EmailInfo as a whole; the two are not merged field
            // by field.
            if (info != null)
                tmpEmail = info;

            string tmpEamilAddress = tmpEmail.Email;

            // IssueEmail is used only for the issue-type categories; the others keep Email.
            if (useIssue)
                tmpEamilAddress = tmpEmail.IssueEmail;

            // When the chosen field is null or empty, a fixed fallback address is used instead.
            if (string.IsNullOrEmpty(tmpEamilAddress))
                tmpEamilAddress = "hello@evdafen.example";

            // The subject is the category, " - " and the display name, with ExtraTitle appended
            // directly after and no separator.
            string emailSubject = emailCategory + " - " + detail.DisplayName;

            if (!string.IsNullOrEmpty(tmpEmail.ExtraTitle))
            {
                emailSubject += tmpEmail.ExtraTitle;
            }

            // A fixed greeting, replaced by one addressed to DearPerson when that is set; both end
            // with a newline.
            string hi = "Hi Elvoria," + Environment.NewLine;

            if (!string.IsNullOrEmpty(tmpEmail.DearPerson))
            {
                hi = string.Format("Hi {0},{1}", tmpEmail.DearPerson, Environment.NewLine);
            }

            // The default body is a prompt line followed by six line breaks, leaving room for the
            // user to type. A non-empty SendContent replaces it entirely.
            string content = string.Format("I need help with this:{1}{1}{1}{1}{1}{1}", detail.DisplayName, Environment.NewLine);

            if (!string.IsNullOrEmpty(tmpEmail.SendContent))
            {
                content = tmpEmail.SendContent;
            }

            // The same code names the uploaded zip and appears as Ref in the debug block, which
            // links the email to its attachments.
            string emailRefCode = MakeEmailRefCode(detail, deviceUniqueId);

            // Zipping and reading happen within this call; the server's answer comes back through
            // the upload callback. The call returns at once when no attachment paths are given.
            UploadAttachmentFiles(emailRefCode, attachmentFilePathes);

            // {8} is the newline placed after each field. {10}, the device model, goes on its own
            // line after the device id and tag. {3} puts P_ before the player name when the pay
            // marker file exists, and F_ otherwise.
            string debugInfo = string.Format("--------DO NOT DELETE!--------{8} " +
                                             "UTC Time:{0} {8} " +
                                             "Game:{1} {8} " +
                                             "Version:{2} {8} " +
                                             "{3}Player:{4}{8} " +
                                             "Category:{5}{8} " +
                                             "Language: ??? {8} " +
                                             "Device:{6}{8}{10}{8} " +
                                             "OS:{7}{8} " +
                                             "Ref:{9}{8}" +
                                             " --------DO NOT DELETE!--------{8}",
                System.DateTime.UtcNow.ToUniversalTime(),
                detail.DisplayName,
                detail.ApplicationVersion,
                HasUserPay() ? "P_" : "F_",
                detail.ApplicationFullName,
                emailCategory,
                deviceUniqueId + " (" + PollUniqueTag + ")",
                SystemInfo.OperatingSystem,
                Environment.NewLine,
                emailRefCode,
                SystemInfo.DeviceModel
                );

            // The debug block is always logged, even when WithDebugInfo keeps it out of the email.
            GameController.Instance.Log(debugInfo);

            // The email body is always the greeting, then the body text, then the debug block when
            // WithDebugInfo is set.
            if (tmpEmail.WithDebugInfo)
            {
                content = hi + content + debugInfo;
            }
            else
            {
                content = hi + content;
            }

            EmailService.ShowEmailComposer(tmpEamilAddress, emailSubject, content, false);
        }


        /// <summary>
        /// Determines whether Email service is available.
        /// </summary>
        /// <returns><c>true</c> if the email service is available, <c>false</c> if it is unavailable.</returns>
        public bool IsEmailAvailable()
        {
            return EmailService.IsEmailAvailable();
        }

        /// <summary>
        /// Takes the MD5 of "appId fullName deviceId localTime" and returns it as 32 uppercase hex
        /// characters. The time uses the current culture's format, so two calls at different
        /// moments give different codes for the same device. A null detail contributes two empty
        /// strings.
        /// </summary>
        public string MakeEmailRefCode(ApplicationDetails detail, string deviceUniqueId)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] data = md5.ComputeHash(Encoding.ASCII.GetBytes(string.Format("{0} {1} {2} {3}",
                            detail != null ? detail.AppId : string.Empty,
                            detail != null ? detail.ApplicationFullName : string.Empty,
                            deviceUniqueId,
                            DateTime.Now)));
            StringBuilder sBuilder = new StringBuilder();
            foreach (byte b in data)
            {
                // X2 writes each byte as two uppercase hex digits, e.g. 10 becomes "0A", so 16
                // hash bytes give 32 characters.
                sBuilder.Append(string.Format("{0:X2}", b));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Upload the attachment files to the server.
        /// </summary>
        public void UploadAttachmentFiles(string emailRefCode, params string[] attachmentFilePathes)
        {
            // A reference code is needed to name the zip; without it, or without any paths,
            // nothing is zipped or uploaded.
            if (string.IsNullOrEmpty(emailRefCode))
                return;

            if (attachmentFilePathes == null || attachmentFilePathes.Length == 0)
                return;

            // temp zip file
            string filename = string.Format("{0}.zip", emailRefCode);
            // The zip is named after the reference code in the temporary folder, and the same name
            // is sent to the server as filename.
            string zipPath = StoragePath.Instance.GetTemporaryPath(filename);

            Debug.Log(string.Format("zipping files: {0}", zipPath));
            using (ZipFile zipFile = new ZipFile(zipPath))
            {
                zipFile.ParallelDeflateThreshold = -1; // disable parallel execution
                // Puts the zip library's intermediate files in the same temporary folder as the
                // archive.
                zipFile.TempFileFolder = StoragePath.Instance.TemporaryPath;

                foreach (string attachmentFilePath in attachmentFilePathes)
                {
                    // Paths that do not exist are skipped silently; if none exist, an archive with
                    // no entries is still saved.
                    if (File.Exists(attachmentFilePath))
                    {
                        zipFile.AddFile(attachmentFilePath);
                    }
                }

                // The archive must be saved and the ZipFile disposed before the file is read back
                // below.
                zipFile.Save();
            }

            Debug.Log("generating base64 data");
            // read zip file and convert to base64 string
            byte[] bytes;
            using (FileStream fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                try
                {
                    int ch;
                    // Reads the whole zip into memory; the int cast caps the size a single array
                    // can hold.
                    int byteCount = (int)fs.Length;
                    bytes = new byte[byteCount];
                    int readed = 0;

                    // Read may return fewer bytes than requested, so the loop advances the offset
                    // until Read returns 0.
                    while ((ch = fs.Read(bytes, readed, byteCount - readed)) > 0)
                    {
                        readed += ch;
                    }
                }
                finally
                {
                    fs.Close();
                }
            }
            // Base64 uses four characters for every three bytes, so a 3000-byte zip becomes a
            // 4000-character string.
            string data = Convert.ToBase64String(bytes);

            // Only a zip with content is uploaded; an empty file is logged as an error instead.
            if (bytes != null && bytes.Length > 0)
            {
                Debug.Log("start uploading");

                FileUploaderWebService fileUploader = new FileUploaderWebService();

                // Builds the request with the base64 data and the local zip name, then Commit
                // sends it; the lambda receives the server's JSON response.
                fileUploader.ActionUploadFile(data, filename,
                    (jsonResponse, domainModelRequest) =>
                    {
                        Debug.Log("upload callback");

                        // Expects a "data" table holding filename, size and an optional error; any
                        // other response is logged as an unknown problem.
                        Hashtable jsonData = jsonResponse.GetData("data") as Hashtable;

                        if (null != jsonData)
                        {
                            string server_filename = jsonData["filename"].ToString();
                            long kb_size = long.Parse(jsonData["size"].ToString());
                            // A missing error entry is logged as "no error".
                            string error_msg = jsonData["error"] != null ? jsonData["error"].ToString() : null;

                            Debug.Log(string.Format("file uploaded: {0}, {1} bytes (error msg: {2})", server_filename, kb_size, error_msg ?? "no error"));
                        }
                        else
                        {
                            Debug.LogError("unknown file upload problem");
                        }
                        Debug.Log("clean up zip");
                        // The temporary zip is deleted after either kind of response, once the
                        // callback runs.
                        if (File.Exists(zipPath))
                            File.Delete(zipPath);

                    }).Commit();

            }
            else
            {
                Debug.LogError("zip file is empty");
            }
        }
        #endregion

        #region web page
        /// <summary>
        /// The error flag on Obsolete turns any reference to this enum into a compile error.
        /// </summary>
        [Obsolete("Use ShowHelpWebPage(string forumKey, string topicKey) instead", true)]
        public enum SupportLink
        {
            SUPPORT_DEFAULT = 0,
            SUPPORT_SMG = 1,
            SUPPORT_TVMG,
            SUPPORT_MGS,
            SUPPORT_MGR,
            SUPPORT_MGM,
            SUPPORT_LMG,
            SUPPORT_MGT,
            SUPPORT_SMGC
        }

        /// <summary>
        /// Each SupportLink value opens its matching link field; any other value opens nothing.
        /// </summary>
        [Obsolete("Use ShowHelpWebPage(string forumKey, string topicKey) instead", true)]
        public void ShowHelpWebPage(SupportLink index = SupportLink.SUPPORT_DEFAULT)
        {
            switch (index)
            {
                case SupportLink.SUPPORT_DEFAULT:
                    WebPageService.ShowWebView(defaultSupportLink);
                    break;
                case SupportLink.SUPPORT_SMG:
                    WebPageService.ShowWebView(smgSupportLink);
                    break;
                case SupportLink.SUPPORT_TVMG:
                    WebPageService.ShowWebView(tvmgSupportLink);
                    break;
                case SupportLink.SUPPORT_MGS:
                    WebPageService.ShowWebView(mgsSupportLink);
                    break;
                case SupportLink.SUPPORT_MGR:
                    WebPageService.ShowWebView(mgrSupportLink);
                    break;
                case SupportLink.SUPPORT_MGM:
                    WebPageService.ShowWebView(mgmSupportLink);
                    break;
                case SupportLink.SUPPORT_LMG:
                    WebPageService.ShowWebView(lmgSupportLink);
                    break;
                case SupportLink.SUPPORT_MGT:
                    WebPageService.ShowWebView(mgtSupportLink);
                    break;
                case SupportLink.SUPPORT_SMGC:
                    WebPageService.ShowWebView(smgcSupportLink);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The two keys are put into the forum URL exactly as given, without URL encoding; with the
        /// defaults both query values are empty.
        /// </summary>
        public void ShowHelpWebPage(string forumKey = "", string topicKey = "")
        {
            WebPageService.ShowWebView(string.Format("http://forum.evdafen.example/enter.php?forum={0}&topic={1}", forumKey, topicKey));
        }
        #endregion

        #region Do you pay any money before?

        #region field
        /// <summary>
        /// The paid flag is the presence of this file under the secure document path, so it lasts
        /// as long as that file does.
        /// </summary>
        const string payFileName = "pay_user";
        /// <summary>
        /// Only SetHasUserPay writes this; HasUserPay ignores it and checks the file every time.
        /// </summary>
        bool hasPay = false;
        #endregion

        /// <summary>
        /// Creates the marker file only if it is not already there. hasPay becomes true only when
        /// this call created the file, so a file already present leaves the field false.
        /// </summary>
        public void SetHasUserPay()
        {
            if (!hasPay)
            {
                string payFileNamePath = StoragePath.Instance.GetSecureDocumentPath(payFileName);
                if (!File.Exists(payFileNamePath))
                {
                    File.Create(payFileNamePath);
                    hasPay = true;
                }
            }
        }
        #endregion

        #region get result
        /// <summary>
        /// Checks the disk on every call, so it sees a marker file created earlier in this run or
        /// in any previous one.
        /// </summary>
        public bool HasUserPay()
        {
            string payFileNamePath = StoragePath.Instance.GetSecureDocumentPath(payFileName);
            return File.Exists(payFileNamePath);
        }
        #endregion
    }
}
