/*
 * Typed client for one remote DataModel service. The constructor hands the base class the service
 * name, an empty primary key and a table of actions. Each public method builds a request for one
 * named action through GetModelRequest, passing the caller's conditions and JSON handler through
 * unchanged. The action names in the methods are plain strings and must match the names in the
 * constructor's table exactly.
 */
using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_CrossPromoQuestSystem
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionGetUpdatedCrossPromoDataNew(device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress,appsLastUpdate,iqLastUpdate,app,platform,isBeta)
	///                       actionGetUpdateCrossPromoDataAtFirstTimeNew(device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress,appsLastUpdate,iqLastUpdate,app,platform,isBeta)
	///                       actionResetCrossPromoQuestForClient(deviceId,meScoialId,isBeta)
	///                       actionGetUpdatedQuestState(deviceId,meScoialId,qStateLastUpdate,app,psrLastUpdate,isBeta)
	///                       actionAcceptQuestNew(deviceId,selbeTiaUserId,initialQuestId,qsLastUpdate,isBeta)
	///                       actionRewardQuest(deviceId,selbeTiaUserId,questStateId,qsLastUpdate,isBeta)
	///                       actionCompleteQuestNew(deviceId,selbeTiaUserId,questStateId,qsLastUpdate,isBeta)
	///                       actionFinishEvent(deviceId,selbeTiaUserId,apps,eventId,event_value,psrLastUpdate,isBeta)
	/// </summary>
	internal class CrossPromoQuestSystemWebService : DataModel
	{
		/// <summary>
		/// The action table is a single string: actions are separated by ';', and each one is its
		/// name, a colon, and its comma-separated parameter names, as in
		/// actionRewardQuest:deviceId,selbeTiaUserId,questStateId,qsLastUpdate,isBeta. Renaming or
		/// adding an action means changing both this table and the method's string.
		/// </summary>
		public CrossPromoQuestSystemWebService() : base("EvdaFen_SelbeTia_CrossPromoQuestSystem", String.Empty, "actionGetUpdatedCrossPromoDataNew:device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress,appsLastUpdate,iqLastUpdate,app,platform,isBeta;actionGetUpdateCrossPromoDataAtFirstTimeNew:device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress,appsLastUpdate,iqLastUpdate,app,platform,isBeta;actionResetCrossPromoQuestForClient:deviceId,meScoialId,isBeta;actionGetUpdatedQuestState:deviceId,meScoialId,qStateLastUpdate,app,psrLastUpdate,isBeta;actionAcceptQuestNew:deviceId,selbeTiaUserId,initialQuestId,qsLastUpdate,isBeta;actionRewardQuest:deviceId,selbeTiaUserId,questStateId,qsLastUpdate,isBeta;actionCompleteQuestNew:deviceId,selbeTiaUserId,questStateId,qsLastUpdate,isBeta;actionFinishEvent:deviceId,selbeTiaUserId,apps,eventId,event_value,psrLastUpdate,isBeta")
		{
		}

		/// <summary>
		/// Calls action actionGetUpdatedCrossPromoDataNew (POST)
		/// </summary>
		public DataModelRequest ActionGetUpdatedCrossPromoDataNew(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Every method below has this shape: the action name selects an entry of the
			// constructor's table, and the conditions and handler are forwarded as given.
			return GetModelRequest("actionGetUpdatedCrossPromoDataNew", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionGetUpdateCrossPromoDataAtFirstTimeNew (POST)
		/// </summary>
		public DataModelRequest ActionGetUpdateCrossPromoDataAtFirstTimeNew(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The first-time and updated variants have identical parameter lists in the table;
			// only the action name differs.
			return GetModelRequest("actionGetUpdateCrossPromoDataAtFirstTimeNew", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionResetCrossPromoQuestForClient (POST)
		/// </summary>
		public DataModelRequest ActionResetCrossPromoQuestForClient(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Per the table, the reset takes only deviceId, meScoialId and isBeta.
			return GetModelRequest("actionResetCrossPromoQuestForClient", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionGetUpdatedQuestState (POST)
		/// </summary>
		public DataModelRequest ActionGetUpdatedQuestState(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Per the table, this takes qStateLastUpdate and psrLastUpdate alongside deviceId,
			// meScoialId, app and isBeta.
			return GetModelRequest("actionGetUpdatedQuestState", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAcceptQuestNew (POST)
		/// </summary>
		public DataModelRequest ActionAcceptQuestNew(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Accept names an initialQuestId, while reward and complete name a questStateId.
			return GetModelRequest("actionAcceptQuestNew", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionRewardQuest (POST)
		/// </summary>
		public DataModelRequest ActionRewardQuest(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Reward and complete share one parameter list and differ only in action name.
			return GetModelRequest("actionRewardQuest", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionCompleteQuestNew (POST)
		/// </summary>
		public DataModelRequest ActionCompleteQuestNew(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionCompleteQuestNew", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionFinishEvent (POST)
		/// </summary>
		public DataModelRequest ActionFinishEvent(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Besides the ids, this action carries apps, eventId, event_value and psrLastUpdate.
			return GetModelRequest("actionFinishEvent", jsonResponseHandler, conditions);
		}
	}
}
