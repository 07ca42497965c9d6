using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.UserService
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_UserService_CloudBackupService
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionSaveProgress(device_unique_id,app,app_version,data)
	///                       actionSetUserBackUpPath(app,device_unique_id,platform,app_version,user_level,backup_path,facebook_id)
	///                       actionGetUserBackUps(app,device_unique_id,facebook_id)
	/// </summary>
	internal class CloudBackupServiceWebService : DataModel
	{
		public CloudBackupServiceWebService() : base("EvdaFen_UserService_CloudBackupService", String.Empty, "actionSaveProgress:device_unique_id,app,app_version,data;actionSetUserBackUpPath:app,device_unique_id,platform,app_version,user_level,backup_path,facebook_id;actionGetUserBackUps:app,device_unique_id,facebook_id")
		{
		}

		/// <summary>
		/// Calls action actionSaveProgress (POST): the zipped files as base64.
		/// </summary>
		public DataModelRequest ActionSaveProgress(object device_unique_id, object app, object app_version, object data, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("device_unique_id", device_unique_id);
			conditions.Add("app", app);
			conditions.Add("app_version", app_version);
			conditions.Add("data", data);
			return GetModelRequest("actionSaveProgress", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionSetUserBackUpPath (POST): records an uploaded backup for the device and account.
		/// </summary>
		public DataModelRequest ActionSetUserBackUpPath(object app, object device_unique_id, object platform, object app_version, object user_level, object backup_path, object facebook_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("app", app);
			conditions.Add("device_unique_id", device_unique_id);
			conditions.Add("platform", platform);
			conditions.Add("app_version", app_version);
			conditions.Add("user_level", user_level);
			conditions.Add("backup_path", backup_path);
			conditions.Add("facebook_id", facebook_id);
			return GetModelRequest("actionSetUserBackUpPath", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionGetUserBackUps (POST): the backups recorded for the device or the account.
		/// </summary>
		public DataModelRequest ActionGetUserBackUps(object app, object device_unique_id, object facebook_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("app", app);
			conditions.Add("device_unique_id", device_unique_id);
			conditions.Add("facebook_id", facebook_id);
			return GetModelRequest("actionGetUserBackUps", jsonResponseHandler, conditions);
		}
	}
}
