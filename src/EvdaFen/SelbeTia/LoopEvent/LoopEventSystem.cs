/*
 * Runs the client side of a loop event service as one process-wide instance, built from an app id
 * and a version string. It fetches event data and ranks from web services, caches them in a
 * LoopEventManager, and answers queries against an estimated server clock. Startup is a chain:
 * InitLoopEvent loads server time, event info and schedule, and then starts GetUserRankPrivate.
 * That step starts FinishReset only when the server lists reset event ids. The last step sets
 * IsReady and sends the stored init callback to the main thread. The other public methods each
 * send one request and report through their own callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using SelbeTia.Models.DB;
using EvdaFen.WebService.SelbeTia;
using System.Threading;
using EvdaFen.Threading;

namespace EvdaFen.SelbeTia.LoopEvent{

public class LoopEventSystem
{
	// singleton
	private static LoopEventSystem _instance;
	/// <summary>
	/// Reading Instance throws until Instantiate has run, so Instantiate must come first. Calling
	/// Instantiate again replaces the instance and drops every cached field and the manager.
	/// </summary>
	public static LoopEventSystem Instance {
		get {
			if(_instance == null) {
                throw new InvalidOperationException("LoopEventSystem is not instantiated");
			}
			return _instance;
		}
		private set {
			_instance = value;
		}
	}

    public static void Instantiate(string app, string version)
    {
        Instance = new LoopEventSystem(app, version);
    }
	// construct
	public LoopEventSystem(string app, string version){
		this.nowVersion = version;
		this.appid = app;
		// Each instance owns its own manager, so event data cached by a replaced instance is not
		// carried over.
		mgr = new LoopEventManager();
	}

	#region API

	// loop event system manager
	LoopEventManager mgr;
    
	/// <summary>
	/// Until a response carrying server_time arrives, NowServerTime is DateTime.MinValue plus the
	/// local time elapsed since the object was built.
	/// </summary>
	DateTime serverDateTime = DateTime.MinValue;
    string nowVersion = string.Empty;
	volatile bool isProcessingSch = false;
	/// <summary>
	/// Set only when the startup chain finishes, either in GetUserRankPrivate's thread or in
	/// FinishReset's handler.
	/// </summary>
	bool eventReady = false;
	/// <summary>
	/// Starts empty, so GetAvailEvent returns an empty list before startup. The background thread
	/// replaces it as a whole list.
	/// </summary>
	ArrayList eventList = new ArrayList();

    /// <summary>
    /// Holds one pending callback. A later InitLoopEvent or GetUserRankFromServer overwrites it,
    /// and it is cleared after dispatch so it runs once.
    /// </summary>
    System.Action initCallBack;
    /// <summary>
    /// Local time when serverDateTime was last received; NowServerTime measures elapsed time from
    /// here.
    /// </summary>
    private DateTime startTick = DateTime.Now;
    string appid = string.Empty;
    string userId = string.Empty;
    string userName = string.Empty;
    string userProfile = string.Empty;

    public string UserId
    {
        get
        {
            return userId;
        }
    }
    public bool IsReady
    {
        get
        {
            return eventReady;
        }
    }
	public void InitLoopEvent(System.Action callback=null)
	{
        initCallBack = callback;

        EventScheduleSystemWebService api = new EventScheduleSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2) {

            Hashtable result = jsonResponse.GetJsonData();
            if (result.ContainsKey("server_time"))
            {
                // Resetting startTick along with serverDateTime makes the elapsed time count from
                // when this response was handled.
                this.serverDateTime = Convert.ToDateTime(result["server_time"] as string);
                this.startTick = DateTime.Now;
            }
            // If neither key is present, the chain stops here: GetUserRankPrivate is not called,
            // eventReady stays false and the init callback never runs.
            if (result.ContainsKey("event_info") || result.ContainsKey("event_sch"))
            {

                if (result.ContainsKey("event_info"))
                {
                    // The same tables go to the manager twice: here with true on the handler's
                    // thread, and again with false on the new background thread.
                    mgr.UpdateEventInfo(result["event_info"] as Hashtable, true);
                }
                if (result.ContainsKey("event_sch"))
                {
                    mgr.UpdateEventSch(result["event_sch"] as Hashtable, true);
                }

                Thread t = new Thread(delegate ()
                {
                    if (result.ContainsKey("event_info"))
                    {
                        mgr.UpdateEventInfo(result["event_info"] as Hashtable, false);
                    }
                    if (result.ContainsKey("event_sch"))
                    {
                        mgr.UpdateEventSch(result["event_sch"] as Hashtable, false);
                    }

                    // The suitable schedule list is computed once, from the app version and the
                    // estimated server time at that moment.
                    this.eventList = this.mgr.getSuitableEventSchList(this.nowVersion, NowServerTime);

                    // Rank fetching is started back on the main thread once the background work
                    // has finished.
                    UIThreadDispatcher.Instance.ExecuteOnMainThread(delegate ()
                    {

                        GetUserRankPrivate();

                    });
                });

                t.Start();
            }
        };

        request.Add("app", appid);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        // The last-update values are read from the manager when the request is built, so they
        // reflect whatever it held before this response.
        request.Add("eventLastUpdate", mgr.EventInfoLastUpdate);
        request.Add("eventScheduleLastUpdate", mgr.EventScheduleLastUpdate);

        api.ActionGetEvent(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}
		
	private DateTime NowServerTime{
		// Example: server_time 10:00:00 handled when the local clock read 09:58:30. Ninety seconds
		// later the difference is 90 s, giving 10:01:30. Changes to the local clock shift the
		// result too.
		get{ return serverDateTime + (DateTime.Now - startTick);}
	}

	void GetUserRankPrivate(){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            if (result.ContainsKey("user_reg"))
            {
                // The user fields change only when user_reg parses above zero; otherwise the
                // previous values stay. A non-numeric value makes int.Parse throw.
                int i_reg = int.Parse(result["user_reg"] as string);

                if (i_reg > 0)
                {
                    if (result.ContainsKey("user_id"))
                    {
                        userId = result["user_id"] as string;
                    }
                    if (result.ContainsKey("user_name"))
                    {
                        userName = result["user_name"] as string;
                    }
                    if (result.ContainsKey("user_profile_pic"))
                    {
                        userProfile = result["user_profile_pic"] as string;
                    }
                }
            }


            // Without a data key, neither eventReady nor the init callback is set, so the chain
            // stops.
            if (result.ContainsKey("data"))
            {
                Hashtable rankInfoData = result["data"] as Hashtable;

                mgr.UpdateEventRank(rankInfoData, true);

                Thread t = new Thread(delegate ()
                {

                    mgr.UpdateEventRank(rankInfoData, false);

                    if (rankInfoData.ContainsKey("reset_eids"))
                    {
                        // The ids are passed to FinishReset through this shared field. In this
                        // case readiness waits for FinishReset's response.
                        tResetEid = rankInfoData["reset_eids"] as ArrayList;

                        UIThreadDispatcher.Instance.ExecuteOnMainThread(delegate ()
                        {
                            FinishReset();
                        });

                    }
                    else
                    {
                        // eventReady is set and initCallBack is cleared on the background thread,
                        // while the callback itself runs on the main thread.
                        eventReady = true;
                        if (initCallBack != null)
                        {
                            UIThreadDispatcher.Instance.ExecuteOnMainThread(initCallBack);
                            initCallBack = null;
                        }
                    }


                });
                t.Start();
            }
        };
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("app", appid);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("lastesUpdate", mgr.EventRankLastUpdate);

        api.ActionGetUserRankingRel(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	public string UserName{
		get{
			return userName;
		}
	}
	public string UserProfilePic{
		get{
			return userProfile;
		}
	}
	public void GetUserRankFromServer(System.Action callback=null){
		// Replaces any pending init callback, even with null when none is given, and then reruns
		// the rank step of the chain.
		initCallBack = callback;
		GetUserRankPrivate();
	}
	/// <summary>
	/// Filled by GetUserRankPrivate's thread and consumed by FinishReset, which clears it once
	/// joined.
	/// </summary>
	ArrayList tResetEid = null;
	void FinishReset(){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            // As in GetUserRankPrivate, eventReady is set whether or not a callback is pending.
            eventReady = true;
            if (initCallBack != null)
            {
                UIThreadDispatcher.Instance.ExecuteOnMainThread(initCallBack);
                initCallBack = null;
            }

        };
        // ToArray(typeof(string)) requires every id to be a string. Example: ["3","7"] becomes
        // "3,7". The field is cleared straight away.
        string eids = string.Join(",", (string[])tResetEid.ToArray(typeof(string)));
        tResetEid = null;
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("app", appid);
        request.Add("resetedEid", eids);

        api.ActionFinishResetFromClient(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// The callback runs inside the response handler. The user fields and ranks are refreshed from
	/// the response whatever the success value is.
	/// </summary>
	public void RegEventUser(EventObject e, string username, Dictionary<string, object> userData=null, System.Action<bool> callback=null){
        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            var suc = false;

            if(result.ContainsKey("success")){
                // A missing success key, or a value of zero or below, reports false.
                if(int.Parse(result["success"] as string) > 0)
                {
                    suc = true;
                }
            }

            if(result.ContainsKey("user_id")){
                userId = result["user_id"] as string;
            }
            if(result.ContainsKey("user_name")){
                userName = result["user_name"] as string;
            }
            if(result.ContainsKey("user_profile_pic")){
                userProfile = result["user_profile_pic"] as string;
            }
            if(result.ContainsKey("data")){
                mgr.UpdateEventRank(result["data"] as Hashtable, false);
            }

            if(callback != null){
                callback.Invoke(suc);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("userName", username);
        request.Add("userPic", string.Empty);

        // The dictionary is copied into a Hashtable for MiniJson. A null dictionary is sent as an
        // empty JSON object.
        if(userData != null){
            Hashtable userHash = new Hashtable();
            foreach(KeyValuePair<string, object> kv in userData){
                userHash.Add(kv.Key, kv.Value);
            }
            string userRegDataJSON = MiniJsonExtensions.toJson(userHash);
            request.Add("userData", userRegDataJSON);
        }else{
            request.Add("userData", "{}");
        }

        api.ActionRegEventUser(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// Sends the same fields as RegEventUser, but the response only decides success. The second
	/// callback argument is always 0.
	/// </summary>
	public void UpdateEventUser(EventObject e, string username, Dictionary<string, object> userData=null, System.Action<bool, int> callback=null){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            var suc = false;

            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }

            if(callback != null){
                callback.Invoke(suc, 0);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("userName", username);
        request.Add("userPic", string.Empty);

        if(userData != null){
            Hashtable userHash = new Hashtable();
            foreach(KeyValuePair<string, object> kv in userData){
                userHash.Add(kv.Key, kv.Value);
            }
            string userRegDataJSON = MiniJsonExtensions.toJson(userHash);
            request.Add("userData", userRegDataJSON);
        }else{
            request.Add("userData", "{}");
        }

        api.ActionUpdateEventUser(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// Each element of the data array must be a Hashtable and becomes one RankingInfo. Without
	/// data, the callback gets an empty list.
	/// </summary>
	public void GetTopRankInfo(EventObject e, int count, System.Action<bool, List<RankingInfo>> callback){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            bool suc = false;
            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }

            List<RankingInfo> l = new List<RankingInfo>();
            if(result.ContainsKey("data")){
                ArrayList d = result["data"] as ArrayList;
                foreach(Hashtable data in d){
                    RankingInfo i = new RankingInfo(data);
                    l.Add(i);
                }
            }
            if(callback != null){
                callback.Invoke(suc, l);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("topCount", count);

        api.ActionGetTopUser(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// Parses the response like GetTopRankInfo, but the request sends the device id instead of a
	/// count.
	/// </summary>
	public void GetCurrentFive(EventObject e, System.Action<bool, List<RankingInfo>> callback){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            bool suc = false;
            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }

            List<RankingInfo> l = new List<RankingInfo>();
            if(result.ContainsKey("data")){
                ArrayList d = result["data"] as ArrayList;

                foreach(Hashtable data in d){
                    RankingInfo i = new RankingInfo(data);
                    l.Add(i);
                }
            }
            if(callback != null){
                callback.Invoke(suc, l);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);

        api.ActionCurrentFive(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();

	}

	/// <summary>
	/// Both rank values default to 0 when their keys are missing, so 0 cannot be told apart from
	/// absent.
	/// </summary>
	public void CheckRating(EventObject e, System.Action<bool, int, int> callback){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();

            bool suc = false;
            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }

            int myrank = 0;
            int allrank = 0;
            if(result.ContainsKey("my_rank")){
                myrank = int.Parse(result["my_rank"] as string);
            }
            if(result.ContainsKey("all_rank")){
                allrank = int.Parse(result["all_rank"] as string);
            }
            if(callback != null){
                callback.Invoke(suc, myrank, allrank);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);

        api.ActionCheckRanking(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// challengeData must not be null, since it is enumerated. The callback receives null when the
	/// response has no result table.
	/// </summary>
	public void Challenge(EventObject e, Dictionary<string, object> challengeData, Action<bool, Hashtable> callback){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();
            bool suc = false;
            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }

            Hashtable reRes = null;
            if(result.ContainsKey("result")){
                reRes = result["result"] as Hashtable;
            }
            if(result.ContainsKey("data")){
                mgr.UpdateEventRank(result["data"] as Hashtable, false);	
            }
            if(callback != null){
                callback.Invoke(suc, reRes);
            }

        };
        request.Add("eid", e.EventInfoId);
        request.Add("esid", e.EventSchId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("picData", string.Empty);

        Hashtable cHash = new Hashtable();
        foreach(KeyValuePair<string, object> kv in challengeData){
            cHash.Add(kv.Key, kv.Value);
        }
        string chaData = MiniJsonExtensions.toJson(cHash);
        request.Add("challengeData", chaData);

        api.ActionChallenge(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();
	}

	/// <summary>
	/// The image bytes are sent as one Base64 string. Convert.ToBase64String throws on a null
	/// array.
	/// </summary>
	public void UploadChallengeImage(EventObject e, byte[] img, Action<bool> callback){

        EventSystemWebService api = new EventSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();
            bool suc = false;
            if(result.ContainsKey("success")){
                if(int.Parse(result["success"] as string) > 0){
                    suc = true;
                }
            }
            if(callback != null){
                callback.Invoke(suc);
            }

        };

        var base64str = Convert.ToBase64String(img);
        request.Add("eid", e.EventInfoId);
        request.Add("platform", EvdaFen.EvdaFenPlatform.GetCurrentPlatform().ToString());
        request.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        request.Add("pic", base64str);

        api.ActionUploadChallengePic(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();

	}

	/// <summary>
	/// Gets the time diff.
	/// </summary>
	/// <returns>The time diff.</returns>
	/// <param name="obj">Object.</param>
	public string GetTimeDiff(EventObject obj){
		// Maps the remaining hours: below 1 gives "end", exactly 1 gives "1 hr", and 5 gives "5
		// hrs".
		int diff = obj.RemainHour(NowServerTime);
		if(diff < 1){
			return "end";
		}else if(diff <= 1){
			return diff.ToString() + " hr";
		}else{
			return diff.ToString() + " hrs";
		}
	}
	/// <summary>
	/// Gets the avail event.
	/// </summary>
	/// <returns>The avail event.</returns>
	public List<EventObject> GetAvailEvent(){
		List<EventObject> retList = new List<EventObject>();
		// NowServerTime is recomputed for each event, so events are tested against slightly later
		// times as the loop runs.
		foreach(EventObject e in eventList){
			if(e.IsActiveEvent(NowServerTime)){
				retList.Add(e);
			}
		}
		return retList;
	}
	/// <summary>
	/// Gets the user rank.
	/// </summary>
	/// <returns>The user rank.</returns>
	/// <param name="eid">Eid.</param>
	public EventRank GetUserRank(int eid){
		return mgr.GetEventRank(eid);
	}
	public bool HasJoinAnyEvent{
		get{
			return mgr.HasJoinAnyEvent;
		}
	}
	/// <summary>
	/// Refreshes only the clock offset and sends an empty request. No event data changes, and the
	/// callback runs whether or not server_time came back.
	/// </summary>
	public void GetServerTime(Action callback){

        EventScheduleSystemWebService api = new EventScheduleSystemWebService();
        var request = new EvdaFen.Net.Datamodel.DataModel.Conditions();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate (EvdaFen.Net.Protocol.JsonResponse jsonResponse, EvdaFen.Net.Datamodel.DataModelRequest dataModelRequest2)
        {
            Hashtable result = jsonResponse.GetJsonData();
            if(result.ContainsKey("server_time")){
                this.serverDateTime = Convert.ToDateTime(result["server_time"] as string);
                this.startTick = DateTime.Now;
            }

            if(callback != null){
                callback.Invoke();
            }

        };

        api.ActionGetServerTime(request, responseHandler).Priority(EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit();

	}


    #endregion
}
}
