/*
 * Builds requests for the contest server model. The constructor declares every action and its
 * parameter names in one spec string, as "action:param,param" entries separated by semicolons.
 * Each action wrapped here has two overloads. The first takes every parameter as an optional
 * object defaulting to null, copies them into a fresh Conditions in the spec's order and forwards
 * to the second. The second passes the action name, the response handler and the conditions to
 * GetModelRequest and returns the resulting DataModelRequest.
 */
using UnityEngine;
using EvdaFen.Net.Datamodel;

namespace SellaZo.WebService
{
public class ContestSystemWebService : DataModel
{
    /// <summary>
    /// An entry may have an empty parameter list, as actionCheatReloadAllLeaderboard does. The
    /// device parameter is spelled "deivce_unique_id" for actionSetName and "device_unqiue_id"
    /// elsewhere, and each wrapper below uses the spelling of its own entry.
    /// </summary>
    public ContestSystemWebService() : base("Omg_ContestSystem", "", "actionAddContestInClient:title,detail,contestType,startTime,endTime,maxVoting,maxVotingPerPlayer,mbBGPath,fashionBgPath,rewardParticipantType,rewardParticipantValue,rewardGoodType,rewardGoodValue,rewardGreatType,rewardGreatValue,goodResultPercent,greatResultPercent,basePercent,reqKey,rewardKey;actionSetName:deivce_unique_id,name;actionSubmitContest:contest_id,device_unqiue_id,record_id,image_data,platform,brand,is_beta,meta;actionUploadShareImage:device_unqiue_id,record_id,image_data,platform,brand,is_beta,meta;actionFakeContestEntry:db,rm,contest_id,platform,brand,is_beta;actionGetReward:contest_id,record_id,platform,brand,is_beta;actionUpdateContest:device_unqiue_id,record_id,finishedContestlastUpdate,userRecordLatestUpdate,platform,brand,is_beta;actionGetFinishContestList:finishedContestLastUpdate;actionGetUpdateRecord:device_unqiue_id,record_id,userRecordLatestUpdate;actionVote:contest_id,device_unqiue_id,record_id,winner,loser,platform,brand,is_beta,is_cheat;actionSkipVote:contest_id,device_unqiue_id,record_id,winner,loser,platform,brand,is_beta,is_cheat;actionGetVotingList:contest_id,device_unqiue_id,record_id,platform,brand,is_beta,is_cheat;actionGetTopTen:contest_id,record_id,platform,brand,is_beta,is_cheat;actionCheckIsVotingTimeFinished:contest_id;actionCheatReloadAllLeaderboard:;actionCheatReloadLeaderboard:contest_id;actionCheatTryFinishContest:force_reload;actionCheatResetVotingKey:contest_id,device_unqiue_id,platform,brand,is_beta;actionCheatCheckVotingFinish:contest_id,device_unqiue_id,platform,brand,is_beta;actionCheatDeductUserScore:contest_id,record_id,value")
	{
	}
	
	/// <summary>
	/// Sends the twenty fields of a new contest: title, detail, type, start and end times, two
	/// voting limits, two background paths, three reward type/value pairs, three percentages and
	/// two keys.
	/// </summary>
	public DataModelRequest ActionAddContestInClient(object title = null, object detail = null, object contestType = null, object startTime = null, object endTime = null, object maxVoting = null, object maxVotingPerPlayer = null, object mbBGPath = null, object fashionBgPath = null, object rewardParticipantType = null, object rewardParticipantValue = null, object rewardGoodType = null, object rewardGoodValue = null, object rewardGreatType = null, object rewardGreatValue = null, object goodResultPercent = null, object greatResultPercent = null, object basePercent = null, object reqKey = null, object rewardKey = null, JsonResponseHandler jsonResponseHandler = null)
	{
		// A new Conditions is built on every call, so requests never share keys, and every value
		// is added whether or not the caller supplied it.
		Conditions conditions = new Conditions();
		conditions.Add("title", title);
		conditions.Add("detail", detail);
		conditions.Add("contestType", contestType);
		conditions.Add("startTime", startTime);
		conditions.Add("endTime", endTime);
		conditions.Add("maxVoting", maxVoting);
		conditions.Add("maxVotingPerPlayer", maxVotingPerPlayer);
		conditions.Add("mbBGPath", mbBGPath);
		conditions.Add("fashionBgPath", fashionBgPath);
		conditions.Add("rewardParticipantType", rewardParticipantType);
		conditions.Add("rewardParticipantValue", rewardParticipantValue);
		conditions.Add("rewardGoodType", rewardGoodType);
		conditions.Add("rewardGoodValue", rewardGoodValue);
		conditions.Add("rewardGreatType", rewardGreatType);
		conditions.Add("rewardGreatValue", rewardGreatValue);
		conditions.Add("goodResultPercent", goodResultPercent);
		conditions.Add("greatResultPercent", greatResultPercent);
		conditions.Add("basePercent", basePercent);
		conditions.Add("reqKey", reqKey);
		conditions.Add("rewardKey", rewardKey);
		
		return ActionAddContestInClient(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionAddContestInClient(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		// This overload is public as well, so a caller holding its own Conditions can skip the
		// named arguments; the action name passed on is the spec entry's name.
		return GetModelRequest("actionAddContestInClient", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Uses the "deivce_unique_id" key listed for actionSetName.
	/// </summary>
	public DataModelRequest ActionSetName(object deivce_unique_id = null, object name = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("deivce_unique_id", deivce_unique_id);
		conditions.Add("name", name);
		
		return ActionSetName(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionSetName(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionSetName", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Carries the contest, device and record ids, the image data, then platform, brand and
	/// is_beta, and finally meta, in the spec's order.
	/// </summary>
	public DataModelRequest ActionSubmitContest(object contest_id = null, object device_unqiue_id = null, object record_id = null, object image_data = null, object platform = null, object brand = null, object is_beta = null, object meta = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("image_data", image_data);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("meta", meta);
		
		return ActionSubmitContest(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionSubmitContest(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionSubmitContest", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Takes the same fields as ActionSubmitContest without contest_id, and sends them under
	/// actionUploadShareImage.
	/// </summary>
	public DataModelRequest ActionUploadShareImage(object device_unqiue_id = null, object record_id = null, object image_data = null, object platform = null, object brand = null, object is_beta = null, object meta = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("image_data", image_data);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("meta", meta);
		
		return ActionUploadShareImage(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionUploadShareImage(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionUploadShareImage", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Sends no device id. The only keys are the contest and record ids plus platform, brand and
	/// is_beta.
	/// </summary>
	public DataModelRequest ActionGetReward(object contest_id = null, object record_id = null, object platform = null, object brand = null, object is_beta = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("record_id", record_id);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		
		return ActionGetReward(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionGetReward(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionGetReward", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// The key "finishedContestlastUpdate" has a lower-case l, matching this action's spec entry,
	/// while actionGetFinishContestList spells it "finishedContestLastUpdate".
	/// </summary>
	public DataModelRequest ActionUpdateContest(object device_unqiue_id = null, object record_id = null, object finishedContestlastUpdate = null, object userRecordLatestUpdate = null, object platform = null, object brand = null, object is_beta = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("finishedContestlastUpdate", finishedContestlastUpdate);
		conditions.Add("userRecordLatestUpdate", userRecordLatestUpdate);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		
		return ActionUpdateContest(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionUpdateContest(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionUpdateContest", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Winner and loser go out unchanged as two separate keys, after the contest, device and record
	/// ids and before the platform, brand, is_beta and is_cheat fields.
	/// </summary>
	public DataModelRequest ActionVote(object contest_id = null, object device_unqiue_id = null, object record_id = null, object winner = null, object loser = null, object platform = null, object brand = null, object is_beta = null, object is_cheat = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("winner", winner);
		conditions.Add("loser", loser);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("is_cheat", is_cheat);
		
		return ActionVote(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionVote(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		// Shared by both ActionVote overloads. The handler, which may be null when it comes from
		// the named overload, is passed on unchanged.
		return GetModelRequest("actionVote", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Takes the same nine fields as ActionVote in the same order; only the action name sent
	/// differs.
	/// </summary>
	public DataModelRequest ActionSkipVote(object contest_id = null, object device_unqiue_id = null, object record_id = null, object winner = null, object loser = null, object platform = null, object brand = null, object is_beta = null, object is_cheat = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("winner", winner);
		conditions.Add("loser", loser);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("is_cheat", is_cheat);
		
		return ActionSkipVote(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionSkipVote(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionSkipVote", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Same keys as ActionVote without winner and loser.
	/// </summary>
	public DataModelRequest ActionGetVotingList(object contest_id = null, object device_unqiue_id = null, object record_id = null, object platform = null, object brand = null, object is_beta = null, object is_cheat = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("record_id", record_id);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("is_cheat", is_cheat);
		
		return ActionGetVotingList(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionGetVotingList(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionGetVotingList", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Same keys as ActionGetVotingList without device_unqiue_id.
	/// </summary>
	public DataModelRequest ActionGetTopTen(object contest_id = null, object record_id = null, object platform = null, object brand = null, object is_beta = null, object is_cheat = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("record_id", record_id);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		conditions.Add("is_cheat", is_cheat);
		
		return ActionGetTopTen(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionGetTopTen(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionGetTopTen", jsonResponseHandler, conditions);
	}
	
	/// <summary>
	/// Sends the contest and device ids with platform, brand and is_beta. There is no is_cheat key,
	/// which matches this action's spec entry.
	/// </summary>
	public DataModelRequest ActionCheatResetVotingKey(object contest_id = null, object device_unqiue_id = null, object platform = null, object brand = null, object is_beta = null, JsonResponseHandler jsonResponseHandler = null)
	{
		Conditions conditions = new Conditions();
		conditions.Add("contest_id", contest_id);
		conditions.Add("device_unqiue_id", device_unqiue_id);
		conditions.Add("platform", platform);
		conditions.Add("brand", brand);
		conditions.Add("is_beta", is_beta);
		
		return ActionCheatResetVotingKey(conditions, jsonResponseHandler);
	}
	
	public DataModelRequest ActionCheatResetVotingKey(Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler)
	{
		return GetModelRequest("actionCheatResetVotingKey", jsonResponseHandler, conditions);
	}

}

}
