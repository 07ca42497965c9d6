using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_SelbeTiaProgressSync
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionUpdateProgress(user_id,app,source_path)
	/// </summary>
	internal class SelbeTiaProgressSyncWebService : DataModel
	{
		/// <summary>
		/// Constructor for EvdaFen_SelbeTia_SelbeTiaProgressSync
		/// </summary>
		public SelbeTiaProgressSyncWebService() : base("EvdaFen_SelbeTia_SelbeTiaProgressSync", String.Empty, "actionUpdateProgress:user_id,app,source_path")
		{
		}

		/// <summary>
		/// Calls action actionUpdateProgress (POST)
		/// </summary>
		public DataModelRequest ActionUpdateProgress(object user_id, object app, object source_path, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This service declares no columns (String.Empty in the constructor), so only this
			// action's parameters define what is sent.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("user_id", user_id);
			conditions.Add("app", app);
			conditions.Add("source_path", source_path);
			// All three keys are added even if null, and the server receives all of them.
			return ActionUpdateProgress(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionUpdateProgress (POST)
		/// </summary>
		public DataModelRequest ActionUpdateProgress(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted POST request; the caller must commit it.
			return GetModelRequest("actionUpdateProgress", jsonResponseHandler, conditions);
		}
	}
}
