using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_SelbeTiaNotification_EventUpdateNotificationManager
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionDeleteRecord(selbetia_user_id,selbetia_notification_id,date)
	/// </summary>
	internal class EventUpdateNotificationWebService : DataModel
	{
		public EventUpdateNotificationWebService() : base("EvdaFen_SelbeTia_SelbeTiaNotification_EventUpdateNotificationManager", String.Empty, "actionDeleteRecord:selbetia_user_id,selbetia_notification_id,date")
		{
		}

		/// <summary>
		/// Calls action actionDeleteRecord (POST)
		/// </summary>
		public DataModelRequest ActionDeleteRecord(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionDeleteRecord", jsonResponseHandler, conditions);
		}
	}
}
