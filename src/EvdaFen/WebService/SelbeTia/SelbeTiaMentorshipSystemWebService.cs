using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_SelbeTiaMentorship
	///   Primary Key Column: mentorship_id
	///   Columns:            mentorship_id,mentor_id,user_id,status
	///   Defined Actions:    findGetFriendList(user_id)
	///                       actionAddFriend(user_id,user_input)
	///                       actionAcceptFriend(userA_id,userB_id)
	///                       actionDeclineFriend(userA_id,userB_id)
	///                       actionAddFriendByFacebook(user_id,facebook_id)
	///                       actionRemoveFriend(userA_id,userB_id)
	/// </summary>
	internal class SelbeTiaMentorshipSystemWebService : DataModel
	{
		/// <summary>
		/// Constructor for EvdaFen_SelbeTia_SelbeTiaMentorship
		/// </summary>
		public SelbeTiaMentorshipSystemWebService() : base("EvdaFen_SelbeTia_SelbeTiaMentorship", "mentorship_id,mentor_id,user_id,status", "findGetFriendList:user_id;actionAddFriend:user_id,user_input;actionAcceptFriend:userA_id,userB_id;actionDeclineFriend:userA_id,userB_id;actionAddFriendByFacebook:user_id,facebook_id;actionRemoveFriend:userA_id,userB_id")
		{
		}

		/// <summary>
		/// Calls action findGetFriendList (GET)
		/// </summary>
		public DataModelRequest FindGetFriendList(object user_id, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// This class posts to the mentorship service, but its action names are the same as the
			// friend system's. The service name in the constructor decides which backend is hit.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("user_id", user_id);
			return FindGetFriendList(conditions, dataMatrixHandler);
		}
		
		/// <summary>
		/// Calls action findGetFriendList (GET)
		/// </summary>
		public DataModelRequest FindGetFriendList(DataModel.Conditions conditions, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			// This builds the find request for findGetFriendList on the mentorship service.
			return GetModelRequest("findGetFriendList", dataMatrixHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAddFriend (GET)
		/// </summary>
		public DataModelRequest ActionAddFriend(object user_id, object user_input, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// Here add takes user_id and user_input, unlike the userA_id/userB_id pair used by the
			// friend service.
			DataModel.Conditions conditions = new DataModel.Conditions();
			conditions.Add("user_id", user_id);
			conditions.Add("user_input", user_input);
			return ActionAddFriend(conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// Calls action actionAddFriend (GET)
		/// </summary>
		public DataModelRequest ActionAddFriend(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The action name must match "actionAddFriend" in this class's constructor string.
			return GetModelRequest("actionAddFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAcceptFriend (GET)
		/// </summary>
		public DataModelRequest ActionAcceptFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The keys must match the declared acceptFriend parameters.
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
			// This builds an uncommitted request.
			return GetModelRequest("actionAcceptFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionDeclineFriend (GET)
		/// </summary>
		public DataModelRequest ActionDeclineFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The keys must match the declared declineFriend parameters.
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
			// This builds an uncommitted request.
			return GetModelRequest("actionDeclineFriend", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionAddFriendByFacebook (GET)
		/// </summary>
		public DataModelRequest ActionAddFriendByFacebook(object user_id, object facebook_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The keys must match the declared parameters for the Facebook add action.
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
			// This builds an uncommitted request.
			return GetModelRequest("actionAddFriendByFacebook", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionRemoveFriend (GET)
		/// </summary>
		public DataModelRequest ActionRemoveFriend(object userA_id, object userB_id, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			// The keys must match the declared removeFriend parameters.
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
			// This builds an uncommitted request.
			return GetModelRequest("actionRemoveFriend", jsonResponseHandler, conditions);
		}
	}
}
