/*
 * Wraps the remote action actionGetAnnouncement. The constructor passes DataModel a name, an empty
 * string and a descriptor naming the action and its four parameters. The first overload packs the
 * optional arguments into Conditions under those names and hands them to the second, which builds
 * the request through GetModelRequest.
 */
using System;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
    internal class AnnouncementSystemWebService : DataModel
    {
    
        public AnnouncementSystemWebService () : base ("EvdaFen_SelbeTia_AnnouncementSystem", string.Empty, "actionGetAnnouncement:version,appId,platform,maxAnnouncementId")
        {
        }

        /// <summary>
        /// Action "actionGetAnnouncement" service instance.
        /// </summary>
        /// <returns>EvdaFen.Net.Datamodel.DataModelRequest.</returns>
        public DataModelRequest ActionGetAnnouncement(object version = null, object appId = null, object platform = null, object maxAnnouncementId = null, DataModel.JsonResponseHandler jsonResponseHandler = null)
        {
			// Parameters left null are still added under their names.
			Conditions conditions = new Conditions();
           	
			conditions.Add("version" , version);
			conditions.Add("appId" , appId);
			conditions.Add("platform" , platform);
			conditions.Add("maxAnnouncementId" , maxAnnouncementId);

		return ActionGetAnnouncement (conditions, jsonResponseHandler);
        }
        
        /// <summary>
        /// Action "actionGetAnnouncement" service instance.
        /// </summary>
        /// <returns>EvdaFen.Net.Datamodel.DataModelRequest.</returns>
        public DataModelRequest ActionGetAnnouncement(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
        {

        return this.GetModelRequest("actionGetAnnouncement", jsonResponseHandler, conditions);
        }
        
    }
}
