using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_Users
	///   Primary Key Column: user_id
	///   Columns:            user_id,device_id,username,email,facebook_user,version_name
	///   Defined Actions:    findUsers()
	///                       actionFindUser(device_id,version_name)
	///                       actionAddUser(device_id,username,email,is_facebook_user,version_name)
	///                       actionDeleteUser(username)
	/// </summary>
	internal class SelbeTiaUsersWebService : DataModel
	{
		/// <summary>
		/// Constructor for EvdaFen_SelbeTia_Users
		/// </summary>
		public SelbeTiaUsersWebService() : base("EvdaFen_SelbeTia_Users", "user_id,device_id,username,email,facebook_user,version_name", "findUsers:;actionFindUser:device_id,version_name;actionAddUser:device_id,username,email,is_facebook_user,version_name;actionDeleteUser:username")
		{
		}

		/// <summary>
		/// Calls action findUsers (GET)
		/// </summary>
		public DataModelRequest FindUsers(DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// findUsers declares no parameters, so an empty Conditions object is passed and no
			// filter is applied.
			DataModel.Conditions conditions = new DataModel.Conditions();
			return FindUsers(conditions, dataMatrixHandler);
		}
		
		/// <summary>
		/// Calls action findUsers (GET)
		/// </summary>
		public DataModelRequest FindUsers(DataModel.Conditions conditions, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// Callers of this overload may still pass their own conditions to narrow the result.
			return GetModelRequest("findUsers", dataMatrixHandler, conditions);
		}

		/// <summary>
		/// Calls action actionFindUser (GET)
		/// </summary>
		public DataModelRequest ActionFindUser(object device_id, object version_name, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// A user is looked up by device and version name rather than by user_id.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("device_id", device_id);
			conditions.Add("version_name", version_name);
			return ActionFindUser(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionFindUser (GET)
		/// </summary>
		public DataModelRequest ActionFindUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted request for actionFindUser.
			return GetModelRequest("actionFindUser", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAddUser (POST)
		/// </summary>
		public DataModelRequest ActionAddUser(object device_id, object username, object email, object is_facebook_user, object version_name, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The key is is_facebook_user, while the column list names it facebook_user. The
			// action parameter name is the one that must be sent.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("device_id", device_id);
			conditions.Add("username", username);
			conditions.Add("email", email);
			conditions.Add("is_facebook_user", is_facebook_user);
			conditions.Add("version_name", version_name);
			return ActionAddUser(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAddUser (POST)
		/// </summary>
		public DataModelRequest ActionAddUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted POST request.
			return GetModelRequest("actionAddUser", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionDeleteUser (DELETE)
		/// </summary>
		public DataModelRequest ActionDeleteUser(object username, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Deletion is keyed by username, not by the primary key user_id.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("username", username);
			return ActionDeleteUser(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionDeleteUser (DELETE)
		/// </summary>
		public DataModelRequest ActionDeleteUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted DELETE request.
			return GetModelRequest("actionDeleteUser", jsonResponseHandler, conditions);
		}
	}
}
