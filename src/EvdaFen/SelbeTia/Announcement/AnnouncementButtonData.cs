/*
 * Holds the read-only title and link for one announcement button, built by
 * AnnouncementData.GetButtonList; the link defaults to an empty string.
 */
using UnityEngine;

namespace EvdaFen.SelbeTia.Announcement
{
    public class AnnouncementButtonData
    {
        private string buttonTitle = string.Empty;
        private string link = string.Empty;

        public AnnouncementButtonData(string title, string link = "")
        {
            this.buttonTitle = title;
            this.link = link;
        }

        public string Title
        {
            get { return buttonTitle; }
        }

        public string Link
        {
            get { return link; }
        }
    }
}
