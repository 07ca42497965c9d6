/*
 * Wraps one named remote service. Its constructor passes the base DataModel three strings: the
 * service name, its column list, and a semicolon-separated list of actions, each written as
 * name:comma-separated parameters. Every action has two overloads. The first takes each parameter
 * separately, packs them into a new Conditions keyed by the names in that list and forwards to the
 * second, which hands the action name, handler and conditions to GetModelRequest. Only findAll
 * returns rows through a DataMatrixHandler; the other actions use a JsonResponseHandler. The
 * methods only build a DataModelRequest, and in Notification the caller sends such a request with
 * Commit.
 */
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_DeviceLoginStatistics
	///   Primary Key Column: event_id
	///   Columns:            event_id,device_id,event_time,event_date,parameter_value,json_parameter
	///   Defined Actions:    findAll(event_id,device_id,event_time,event_date,parameter_value,json_parameter)
	///                       actionCountLogin(platform,deviceId,selbetia_user_id)
	///                       actionCountAny(platform,app,category,selbetia_user_id,deviceId,parm)
	///                       actionAdd(device_id,event_time,event_date,parameter_value,json_parameter)
	///                       actionUpdate(event_id,device_id,event_time,event_date,parameter_value,json_parameter)
	///                       actionDelete(event_id)
	/// </summary>
	internal class SelbeTiaDeviceLoginWebService : DataModel
	{
		/// <summary>
		/// Constructor for EvdaFen_SelbeTia_DeviceLoginStatistics
		/// </summary>
		public SelbeTiaDeviceLoginWebService() : base("EvdaFen_SelbeTia_DeviceLoginStatistics", "event_id,device_id,event_time,event_date,parameter_value,json_parameter", "findAll:event_id,device_id,event_time,event_date,parameter_value,json_parameter;actionCountLogin:platform,deviceId,selbetia_user_id;actionCountAny:platform,app,category,selbetia_user_id,deviceId,parm;actionAdd:device_id,event_time,event_date,parameter_value,json_parameter;actionUpdate:event_id,device_id,event_time,event_date,parameter_value,json_parameter;actionDelete:event_id")
		{
		}

		/// <summary>
		/// Calls action findAll (GET)
		/// </summary>
		public DataModelRequest FindAll(object event_id, object device_id, object event_time, object event_date, object parameter_value, object json_parameter, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// Keys must match the findAll parameter names in the constructor string exactly, and
			// the values are passed through as plain objects with no checking here.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("event_id", event_id);
			conditions.Add("device_id", device_id);
			conditions.Add("event_time", event_time);
			conditions.Add("event_date", event_date);
			conditions.Add("parameter_value", parameter_value);
			conditions.Add("json_parameter", json_parameter);
			// Forwards to the Conditions overload so both entry points go through the same
			// GetModelRequest call.
			return FindAll(conditions, dataMatrixHandler);
		}
		
		/// <summary>
		/// Calls action findAll (GET)
		/// </summary>
		public DataModelRequest FindAll(DataModel.Conditions conditions, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// The action name string must be one of those declared in the constructor string.
			return GetModelRequest("findAll", dataMatrixHandler, conditions);
		}

		/// <summary>
		/// Calls action actionCountLogin (GET)
		/// </summary>
		public DataModelRequest ActionCountLogin(object platform, object deviceId, object selbetia_user_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("platform", platform);
			// This action spells the key deviceId, unlike the device_id column, because that is
			// how actionCountLogin lists it in the constructor string.
			conditions.Add("deviceId", deviceId);
			conditions.Add("selbetia_user_id", selbetia_user_id);
			return ActionCountLogin(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionCountLogin (GET)
		/// </summary>
		public DataModelRequest ActionCountLogin(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Callers with a prebuilt Conditions can add or omit keys freely; nothing here
			// compares them to the declared parameters.
			return GetModelRequest("actionCountLogin", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionCountAny (GET)
		/// </summary>
		public DataModelRequest ActionCountAny(object platform, object app, object category, object selbetia_user_id, object deviceId, object parm, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Adds six keys in the order actionCountAny declares them; parm is written as it
			// stands in that declaration.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("platform", platform);
			conditions.Add("app", app);
			conditions.Add("category", category);
			conditions.Add("selbetia_user_id", selbetia_user_id);
			conditions.Add("deviceId", deviceId);
			conditions.Add("parm", parm);
			return ActionCountAny(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionCountAny (GET)
		/// </summary>
		public DataModelRequest ActionCountAny(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Uses a JsonResponseHandler like the other count action, so the reply is read as JSON
			// rather than as rows.
			return GetModelRequest("actionCountAny", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAdd (POST)
		/// </summary>
		public DataModelRequest ActionAdd(object device_id, object event_time, object event_date, object parameter_value, object json_parameter, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// No event_id is added, matching the actionAdd declaration, which lists every column
			// except the primary key.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("device_id", device_id);
			conditions.Add("event_time", event_time);
			conditions.Add("event_date", event_date);
			conditions.Add("parameter_value", parameter_value);
			conditions.Add("json_parameter", json_parameter);
			return ActionAdd(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAdd (POST)
		/// </summary>
		public DataModelRequest ActionAdd(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Same route as every other action; only the action name and the handler differ.
			return GetModelRequest("actionAdd", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionUpdate (PUT)
		/// </summary>
		public DataModelRequest ActionUpdate(object event_id, object device_id, object event_time, object event_date, object parameter_value, object json_parameter, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Unlike actionAdd, this includes event_id, the primary key column, alongside the
			// other five columns.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("event_id", event_id);
			conditions.Add("device_id", device_id);
			conditions.Add("event_time", event_time);
			conditions.Add("event_date", event_date);
			conditions.Add("parameter_value", parameter_value);
			conditions.Add("json_parameter", json_parameter);
			return ActionUpdate(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionUpdate (PUT)
		/// </summary>
		public DataModelRequest ActionUpdate(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The request reaches GetModelRequest with whatever keys the caller supplied,
			// including none.
			return GetModelRequest("actionUpdate", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionDelete (DELETE)
		/// </summary>
		public DataModelRequest ActionDelete(object event_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Only the primary key is sent, so the deletion is addressed by event_id alone.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("event_id", event_id);
			return ActionDelete(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionDelete (DELETE)
		/// </summary>
		public DataModelRequest ActionDelete(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The action name must match actionDelete in the constructor string for the base class
			// to find its parameter list.
			return GetModelRequest("actionDelete", jsonResponseHandler, conditions);
		}
	}
}
