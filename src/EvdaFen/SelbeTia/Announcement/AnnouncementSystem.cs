/*
 * Requests the current announcement from the web service and reports it through a callback. The
 * request carries the app ID, current platform, version and stored MaxAnnouncementId. The response
 * handler parses the JSON reply, builds an AnnouncementData, which in turn updates the stored
 * maximum, and then invokes the callback with the outcome.
 */
using UnityEngine;
using System;
using System.Collections;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;
using EvdaFen.WebService.SelbeTia;

namespace EvdaFen.SelbeTia.Announcement
{
    public class AnnouncementSystem
    {
        public AnnouncementSystem()
        {
            
        }

		/// <summary>
		/// Gets the announcement from web service
		/// </summary>
		/// <param name="appId">Application identifier.</param>
		/// <param name="version">Version.</param>
		/// <param name="callback">Callback, Callback(bool success, AnnouncementData annData).</param>
		public static void GetAnnouncement(string appId, string version, Action<bool, AnnouncementData> callback)
        {
            DataModel.Conditions conditions = new DataModel.Conditions();
            conditions.Add("appId", appId);
            conditions.Add("platform", EvdaFenPlatform.GetCurrentPlatform().ToString());
            conditions.Add("version", version);
            conditions.Add("maxAnnouncementId", AnnouncementData.MaxAnnouncementId);

            DataModel.JsonResponseHandler responseHandler = new DataModel.JsonResponseHandler((jsonResponse2, dataModelRequest22) =>
            {
                Hashtable ht = jsonResponse2.GetJsonData();
                bool success = false;
                AnnouncementData annData = null;
                // The call counts as successful only if "success" is a string that parses to a
                // positive integer and "data" is present.
                if ((ht.ContainsKey("success")) &&
                    (int.Parse(ht["success"] as string) > 0) &&
                    (ht.ContainsKey("data")))
                {
                    // Success is reported even when the data lacks ann_id, content_json or
                    // button_json; in that case the callback receives true with null data.
                    success = true;
                    Hashtable htAnn = ht["data"] as Hashtable;
                    if ((htAnn.ContainsKey("ann_id")) &&
                        (htAnn.ContainsKey("content_json")) &&
                        (htAnn.ContainsKey("button_json")))
                    {
                        int annId = int.Parse(htAnn["ann_id"] as string);
                        string cJson = htAnn["content_json"] as string;
                        string bJson = htAnn["button_json"] as string;
                        annData = new AnnouncementData(annId, cJson, bJson);
                    }
                }

                // Runs on every response the handler receives, whether or not it succeeded, so the
                // caller always hears the outcome.
                callback.Invoke(success, annData);
            });

			AnnouncementSystemWebService announcementSystemWebService = new AnnouncementSystemWebService();
			// Commit submits the request built from the conditions and response handler.
			announcementSystemWebService.ActionGetAnnouncement(conditions, responseHandler).Commit();
        }
    }
}
