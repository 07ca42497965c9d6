using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.SelbeTia
{
	/// <summary>
	/// Class for a contract to the web service defined as:
	/// 
	///   Service:            EvdaFen_SelbeTia_EventSystem
	///   Primary Key Column: 
	///   Columns:            
	///   Defined Actions:    actionGetUserRankingRel(deviceUniqueId,app,platform,lastesUpdate)
	///                       actionFinishResetFromClient(platform,deviceUniqueId,app,resetedEid)
	///                       actionRegEventUser(eid,platform,deviceUniqueId,userName,userPic,userData)
	///                       actionUpdateEventUser(eid,platform,deviceUniqueId,userName,userPic,userData)
	///                       actionGetTopUser(eid,platform,topCount)
	///                       actionCurrentFive(eid,platform,deviceUniqueId)
	///                       actionCheckRanking(eid,platform,deviceUniqueId)
	///                       actionChallenge(eid,esid,platform,deviceUniqueId,picData,challengeData)
	///                       actionUploadChallengePic(eid,platform,deviceUniqueId,pic)
	/// </summary>
	internal class EventSystemWebService : DataModel
	{
		public EventSystemWebService() : base("EvdaFen_SelbeTia_EventSystem", String.Empty, "actionGetUserRankingRel:deviceUniqueId,app,platform,lastesUpdate;actionFinishResetFromClient:platform,deviceUniqueId,app,resetedEid;actionRegEventUser:eid,platform,deviceUniqueId,userName,userPic,userData;actionUpdateEventUser:eid,platform,deviceUniqueId,userName,userPic,userData;actionGetTopUser:eid,platform,topCount;actionCurrentFive:eid,platform,deviceUniqueId;actionCheckRanking:eid,platform,deviceUniqueId;actionChallenge:eid,esid,platform,deviceUniqueId,picData,challengeData;actionUploadChallengePic:eid,platform,deviceUniqueId,pic")
		{
		}

		/// <summary>
		/// Calls action actionGetUserRankingRel (POST)
		/// </summary>
		public DataModelRequest ActionGetUserRankingRel(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionGetUserRankingRel", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionFinishResetFromClient (POST)
		/// </summary>
		public DataModelRequest ActionFinishResetFromClient(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionFinishResetFromClient", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionRegEventUser (POST)
		/// </summary>
		public DataModelRequest ActionRegEventUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionRegEventUser", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionUpdateEventUser (POST)
		/// </summary>
		public DataModelRequest ActionUpdateEventUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionUpdateEventUser", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionGetTopUser (POST)
		/// </summary>
		public DataModelRequest ActionGetTopUser(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionGetTopUser", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionCurrentFive (POST)
		/// </summary>
		public DataModelRequest ActionCurrentFive(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionCurrentFive", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionCheckRanking (POST)
		/// </summary>
		public DataModelRequest ActionCheckRanking(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionCheckRanking", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionChallenge (POST)
		/// </summary>
		public DataModelRequest ActionChallenge(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionChallenge", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Calls action actionUploadChallengePic (POST)
		/// </summary>
		public DataModelRequest ActionUploadChallengePic(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			return GetModelRequest("actionUploadChallengePic", jsonResponseHandler, conditions);
		}
	}
}
