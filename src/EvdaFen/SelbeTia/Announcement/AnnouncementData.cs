/*
 * Wraps one announcement: its ID plus two JSON strings parsed into Hashtables, one for content and
 * one for buttons. Creating one also records the highest announcement ID seen in persistent
 * preferences, and AnnouncementSystem sends that value with its next request. The accessors return
 * an empty string, false or an empty list when a key is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvdaFen.SelbeTia.Announcement
{
	public class AnnouncementData
	{
        private Hashtable contentJSON = null;
        private Hashtable buttonJSON = null;
        private int announcementId = -1;

        public AnnouncementData(int annId, string cJSON, string bJSON)
        {
            announcementId = annId;
            // Only a larger ID is stored, so this constructor never lowers MaxAnnouncementId; the
            // preference is saved straight away.
            if (AnnouncementData.MaxAnnouncementId < annId)
            {
                EvdaFen.IO.Preferences.Instance.SetInt("max_announcement_id", annId);
                EvdaFen.IO.Preferences.Instance.Save();
            }

            contentJSON = GlobalData.GetJsonData(cJSON);
            buttonJSON = GlobalData.GetJsonData(bJSON);
        }

		public static int MaxAnnouncementId
		{
			get
			{
				return EvdaFen.IO.Preferences.Instance.GetInt("max_announcement_id");
			}
		}

        public int AnnouncementId
        {
            get { return announcementId; }
        }

        public string Title
        {
            get {
                if ((contentJSON != null) && (contentJSON.ContainsKey("title")))
                {
                    // A value that is not a string becomes null here through the as cast.
                    return contentJSON["title"] as string;
                }
                return string.Empty;
            }
        }

        public string Content
        {
            get
            {
                if ((contentJSON != null) && (contentJSON.ContainsKey("content")))
                {
                    return contentJSON["content"] as string;
                }
                return string.Empty;
            }
        }

        public Hashtable ContentJSON
        {
            get { return contentJSON; }
        }

        public bool HasCloseButton
        {
            get {
                if ((buttonJSON != null) && (buttonJSON.ContainsKey("has_close_button")))
                {
                    int closeButton = 0;
                    // The flag must be a string holding an integer: 1 gives true, while 0,
                    // negative or unparsable values give false.
                    if (int.TryParse((buttonJSON["has_close_button"] as string), out closeButton))
                    {
                        return (closeButton > 0);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds one AnnouncementButtonData per element of the "button" array, in array order.
        /// Each element must be a Hashtable, and a missing title or link becomes an empty string.
        /// </summary>
        public List<AnnouncementButtonData> GetButtonList()
        {
            List<AnnouncementButtonData> buttons = new List<AnnouncementButtonData>();

            if ((buttonJSON != null) && (buttonJSON.ContainsKey("button")))
            {
                ArrayList arBtnJson = buttonJSON["button"] as ArrayList;
                foreach (Hashtable arBtn in arBtnJson)
                {
                    string btnTitle = string.Empty;
                    string btnLink = string.Empty;
                    if (arBtn.ContainsKey("title"))
                    {
                        btnTitle = arBtn["title"] as string;
                    }
                    if (arBtn.ContainsKey("link"))
                    {
                        btnLink = arBtn["link"] as string;
                    }

                    AnnouncementButtonData btn = new AnnouncementButtonData(btnTitle, btnLink);
                    buttons.Add(btn);
                }
            }

            return buttons;
        }
	}
}
