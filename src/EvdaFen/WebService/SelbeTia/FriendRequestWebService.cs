using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_SelbeTiaNotification_MakeFriendManager
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionAdd(request_from_id,request_to_id)
	///                       actionConfirmFriendRequest(request_from_id,request_to_id)
	///                       actionDelete(request_to_id,selbetia_notification_id)
	/// </summary>
	internal class FriendRequestWebService : DataModel
	{
		public FriendRequestWebService() : base("EvdaFen_SelbeTia_SelbeTiaNotification_MakeFriendManager", String.Empty, "actionAdd:request_from_id,request_to_id;actionConfirmFriendRequest:request_from_id,request_to_id;actionDelete:request_to_id,selbetia_notification_id")
		{
		}

		/// <summary>
		/// Calls action actionAdd (POST)
		/// </summary>
		public DataModelRequest ActionAdd(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionAdd", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionConfirmFriendRequest (POST)
		/// </summary>
		public DataModelRequest ActionConfirmFriendRequest(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionConfirmFriendRequest", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionDelete (POST)
		/// </summary>
		public DataModelRequest ActionDelete(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionDelete", jsonResponseHandler, conditions);
		}
	}
}
