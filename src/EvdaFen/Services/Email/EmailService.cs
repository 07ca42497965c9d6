using System;
using UnityEngine;

namespace EvdaFen.Services.Email
{
    /// <summary>
    /// Opens the platform's mail composer with a filled-in mail (a mailto address the platform hands
    /// to its mail application).
    /// </summary>
    public static class EmailService
    {
        public static bool IsEmailAvailable()
        {
            return true;
        }

        public static void ShowEmailComposer(string to, string subject, string body, bool isHtml = false)
        {
            Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", to, Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty)));
        }
    }
}
