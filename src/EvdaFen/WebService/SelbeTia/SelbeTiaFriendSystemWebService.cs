using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_SelbeTiaFriendSystem
	///   Primary Key Column: selbetia_user_id
	///   Columns:            selbetia_user_id,username,email,status
	///   Defined Actions:    findGetFriendList(user_id)
	///                       actionAddFriend(userA_id,userB_id)
	///                       actionAcceptFriend(userA_id,userB_id)
	///                       actionDeclineFriend(userA_id,userB_id)
	///                       actionAddFriendByFacebook(user_id,facebook_id)
	///                       actionRemoveFriend(userA_id,userB_id)
	/// </summary>
	internal class SelbeTiaFriendSystemWebService : DataModel
	{
		/// <summary>
		/// Constructor for EvdaFen_SelbeTia_SelbeTiaFriendSystem
		/// </summary>
		public SelbeTiaFriendSystemWebService() : base("EvdaFen_SelbeTia_SelbeTiaFriendSystem", "selbetia_user_id,username,email,status", "findGetFriendList:user_id;actionAddFriend:userA_id,userB_id;actionAcceptFriend:userA_id,userB_id;actionDeclineFriend:userA_id,userB_id;actionAddFriendByFacebook:user_id,facebook_id;actionRemoveFriend:userA_id,userB_id")
		{
		}

		/// <summary>
		/// Calls action findGetFriendList (GET)
		/// </summary>
		public DataModelRequest FindGetFriendList(object user_id, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// Only user_id is sent; the rows come back through the data matrix handler rather than
			// as raw JSON.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("user_id", user_id);
			return FindGetFriendList(conditions, dataMatrixHandler);
		}
		
		/// <summary>
		/// Calls action findGetFriendList (GET)
		/// </summary>
		public DataModelRequest FindGetFriendList(DataModel.Conditions conditions, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// Find actions take a DataMatrixHandler, while the other actions take a
			// JsonResponseHandler.
			return GetModelRequest("findGetFriendList", dataMatrixHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAddFriend (GET)
		/// </summary>
		public DataModelRequest ActionAddFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The keys userA_id and userB_id follow the constructor's action list, so renaming
			// either breaks the match with the server.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("userA_id", userA_id);
			conditions.Add("userB_id", userB_id);
			return ActionAddFriend(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAddFriend (GET)
		/// </summary>
		public DataModelRequest ActionAddFriend(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The action name must match "actionAddFriend" in the declared action list.
			return GetModelRequest("actionAddFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAcceptFriend (GET)
		/// </summary>
		public DataModelRequest ActionAcceptFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The same two-user key pair as the add request is used, so callers must keep the
			// roles of A and B consistent.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("userA_id", userA_id);
			conditions.Add("userB_id", userB_id);
			return ActionAcceptFriend(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAcceptFriend (GET)
		/// </summary>
		public DataModelRequest ActionAcceptFriend(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted request for actionAcceptFriend.
			return GetModelRequest("actionAcceptFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionDeclineFriend (GET)
		/// </summary>
		public DataModelRequest ActionDeclineFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The same key names as accept and add are used here.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("userA_id", userA_id);
			conditions.Add("userB_id", userB_id);
			return ActionDeclineFriend(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionDeclineFriend (GET)
		/// </summary>
		public DataModelRequest ActionDeclineFriend(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted request for actionDeclineFriend.
			return GetModelRequest("actionDeclineFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAddFriendByFacebook (GET)
		/// </summary>
		public DataModelRequest ActionAddFriendByFacebook(object user_id, object facebook_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This action takes a facebook_id in place of a second user id.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("user_id", user_id);
			conditions.Add("facebook_id", facebook_id);
			return ActionAddFriendByFacebook(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAddFriendByFacebook (GET)
		/// </summary>
		public DataModelRequest ActionAddFriendByFacebook(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted request for actionAddFriendByFacebook.
			return GetModelRequest("actionAddFriendByFacebook", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionRemoveFriend (GET)
		/// </summary>
		public DataModelRequest ActionRemoveFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The key pair matches the other friend actions.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("userA_id", userA_id);
			conditions.Add("userB_id", userB_id);
			return ActionRemoveFriend(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionRemoveFriend (GET)
		/// </summary>
		public DataModelRequest ActionRemoveFriend(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// This builds an uncommitted request for actionRemoveFriend.
			return GetModelRequest("actionRemoveFriend", jsonResponseHandler, conditions);
		}
	}
}
