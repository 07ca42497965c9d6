using UnityEngine;

namespace EvdaFen.Services.WebPage
{
    /// <summary>
    /// Shows a web page to the player (the platform opens the address).
    /// </summary>
    public static class WebPageService
    {
        public static void ShowWebView(string url)
        {
            Application.OpenURL(url);
        }
    }
}
