using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_EventScheduleSystem
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionGetEvent(app,platform,eventLastUpdate,eventScheduleLastUpdate)
	///                       actionGetServerTime()
	/// </summary>
	internal class EventScheduleSystemWebService : DataModel
	{
		public EventScheduleSystemWebService() : base("EvdaFen_SelbeTia_EventScheduleSystem", String.Empty, "actionGetEvent:app,platform,eventLastUpdate,eventScheduleLastUpdate;actionGetServerTime:")
		{
		}

		/// <summary>
		/// Calls action actionGetEvent (POST)
		/// </summary>
		public DataModelRequest ActionGetEvent(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionGetEvent", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionGetServerTime (POST)
		/// </summary>
		public DataModelRequest ActionGetServerTime(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionGetServerTime", jsonResponseHandler, conditions);
		}
	}
}
