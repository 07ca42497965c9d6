/*
 * Client side of the cross-promo quest service. It builds underscore-joined session tokens, calls
 * the web service for app priorities, quests, quest states and player states, and writes the
 * replies into QuestManager, AppsPriorityManager, PlayerStateManager and GlobalData. Init2 is the
 * entry point: its handler stores the server settings, and when priority or initial-quest data
 * arrives it writes that data in one transaction and hands the rest to InitPart2 on the main
 * thread through the static TempObj. InitPart2 replays stored quest-state submissions one at a
 * time, optionally fetches quest state, and passes the token to the caller. The reset, quest,
 * reward and event methods first check GlobalData.CrossPromoEnable and, when it is off, call back
 * at once without a request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelbeTia.Models.DB;
using SQLite;
using EvdaFen.WebService.SelbeTia;
using EvdaFen.Net.Datamodel;
using EvdaFen.Threading;
using System;
using Protocol = EvdaFen.Net.Protocol;

namespace EvdaFen.SelbeTia
{
    using SystemInfo = UnityEngine.SystemInfo;
    public class SelbeTiaQuest
    {
        /// <summary>
        /// Holds the fields carried in a session token. The default constructor sets empty strings
        /// and user id 0 instead of nulls, so encode can call ToString on device_id.
        /// </summary>
        public class detail
        {
            public detail()
            {
                device_id = string.Empty;
                selbetia_user_id = 0;
                apps = string.Empty;
                session = string.Empty;
            }

            public detail(string device_id, int selbetia_user_id, string apps, string session)
            {
                this.device_id = device_id;
                this.selbetia_user_id = selbetia_user_id;
                this.apps = apps;
                this.session = session;
            }

            public string device_id { get; set; }
            public int selbetia_user_id { get; set; }
            public string apps { get; set; }
            public string session { get; set; }
        }

        /// <summary>
        /// Joins the four fields with underscores: device "abc", user 5, apps "12" and session "s9"
        /// give "abc_5_12_s9". No field may contain an underscore, or decode will read the parts in
        /// the wrong places.
        /// </summary>
        public static string encode(detail d)
        {
            return d.device_id.ToString() + "_" + d.selbetia_user_id.ToString() + "_" + d.apps + "_" + d.session;
        }

        /// <summary>
        /// Splits on underscores and reads parts 0 to 3 by position. Parts after the fourth are
        /// ignored, fewer than four parts make the indexing throw, and a non-numeric second part
        /// makes int.Parse throw.
        /// </summary>
        public static detail decode(string token)
        {
            string[] token_data = token.Split('_');
            detail d = new detail();
            d.device_id = token_data[0];
            d.selbetia_user_id = int.Parse(token_data[1]);
            d.apps = token_data[2];
            d.session = token_data[3];
            return d;
        }

        /// <summary>
        /// Builds a token locally, with no server call and no change to any settings, unlike Init2.
        /// </summary>
        public static string Init(string device_id, int selbetia_user_id, string apps, string session)
        {
            return encode(new detail(device_id, selbetia_user_id, apps, session));
        }

        /// <summary>
        /// Carries Init2's arguments and token to InitPart2, which later runs on the main thread
        /// with no parameters.
        /// </summary>
        public class ReturnObj
        {
            public bool WithQuestState;
            public string Token = string.Empty;
            public System.Action<string> cbWithString;
        }
        /// <summary>
        /// There is one shared instance, so a later Init2 reply that reaches the priority branch
        /// overwrites the token and callback for any InitPart2 still pending.
        /// </summary>
        private static ReturnObj TempObj = new ReturnObj();

        /// <summary>
        /// Refreshes the last app priorities and then replays the saved quest-state submissions.
        /// Only after the last of them answers does it fetch quest state (when requested) or go
        /// straight to the callback. The token and callback are read from TempObj at that moment,
        /// not captured when Init2 ran.
        /// </summary>
        public static void InitPart2()
        {
            AppsPriorityManager.Instance.UpdateLastAppsPriority();

            ResubmitQuestStateRecord(() =>
            {
                if (TempObj.WithQuestState)
                {
                    string token = TempObj.Token;
                    GetQuestState(token, () =>
                    {
                        if (TempObj.cbWithString != null)
                        {
                            TempObj.cbWithString(TempObj.Token);
                        }
                    });
                }
                else
                {
                    if (TempObj.cbWithString != null)
                    {
                        TempObj.cbWithString(TempObj.Token);
                    }
                }
            });
        }

        /// <summary>
        /// A device not yet marked as registered also sends its hardware details and uses the
        /// first-time action. The handler then marks it registered, so later calls use the update
        /// action. The callback runs only after the reply has been handled.
        /// </summary>
        public static void Init2(string device_id, int selbetia_user_id, string apps, string session, bool withQuestState, System.Action<string> callback)
        {
            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            DataModel.Conditions condition = new DataModel.Conditions();
            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse, DataModelRequest dataModelRequest2)
            {
                Hashtable data = jsonResponse.GetJsonData();
                if (data.ContainsKey("app_short_name"))
                {
                    // Setting a new app name also resets QuestManager's in-target list.
                    AppsPriorityManager.Instance.App = data["app_short_name"] as string;
                    QuestManager.Instance.ResetInTarList();
                }
                AppsPriorityManager.Instance.ResetSortList();
                if (data.ContainsKey("cross_promo_enable"))
                {
                    // Any value above 0 turns cross promo on. Every later quest call checks this
                    // flag before sending anything.
                    GlobalData.CrossPromoEnable = int.Parse(data["cross_promo_enable"] as string) > 0;
                }
                if (data.ContainsKey("server_time"))
                {
                    GlobalData.ServerTime = int.Parse(data["server_time"] as string);
                }
                if (data.ContainsKey("apps_lift_time_value"))
                {
                    GlobalData.AppsLiftTimeValue = int.Parse(data["apps_lift_time_value"] as string);
                }
                if (GlobalData.HasRegDevice == false)
                {
                    GlobalData.HasRegDevice = true;
                }

                // The user id is always encoded as 1 here, whatever selbetia_user_id was passed
                // in.
                string token = encode(new detail(device_id, 1, apps, session));


                try
                {
                    // The app priority refresh and the replay of saved submissions run only when
                    // this reply carries priority or initial-quest data. Otherwise the quest state
                    // fetch and the callback happen here directly.
                    if (data.ContainsKey("apps_priority") || data.ContainsKey("init_quest"))
                    {
                        TempObj.WithQuestState = withQuestState;
                        TempObj.Token = token;
                        TempObj.cbWithString = callback;
                        ISQLiteConnection db = GlobalData.GetDB();
                        // Both updates share one transaction, so they are written together.
                        db.RunInTransaction(() =>
                        {
                            if (data.ContainsKey("apps_priority"))
                            {
                                AppsPriorityManager.Instance.Update(data["apps_priority"] as Hashtable, false);
                            }
                            if (data.ContainsKey("init_quest"))
                            {
                                QuestManager.Instance.UpdateInitQuest(data["init_quest"] as Hashtable, false);
                            }
                        });
                        // InitPart2 is queued for the main thread instead of running here, and it
                        // reads the TempObj values set just above.
                        UIThreadDispatcher.Instance.ExecuteOnMainThread(InitPart2);
                    }
                    else
                    {
                        if (withQuestState)
                        {
                            GetQuestState(token, () =>
                            {
                                if (callback != null)
                                {
                                    callback(token);
                                }
                            });
                        }
                        else
                        {
                            if (callback != null)
                            {
                                callback(token);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception is only logged here, so if it was thrown before the callback
                    // ran, the callback is never called for this Init2.
                    Debug.LogException(ex);
                }

            });

            // Hardware and screen details are sent only with the first-time request.
            if (GlobalData.HasRegDevice == false)
            {
                condition.Add("device_unique_id", device_id);
                condition.Add("device_model", SystemInfo.deviceModel);
                condition.Add("device_name", SystemInfo.deviceName);
                condition.Add("graphics_device_name", SystemInfo.graphicsDeviceName);
                condition.Add("graphics_memory_size", SystemInfo.graphicsMemorySize);
                condition.Add("operating_system", SystemInfo.operatingSystem);
                condition.Add("processor_count", SystemInfo.processorCount);
                condition.Add("processor_type", SystemInfo.processorType);
                condition.Add("system_memory_size", SystemInfo.systemMemorySize);
                condition.Add("screen_width", Screen.width);
                condition.Add("screen_height", Screen.height);
                condition.Add("version_name", string.Empty);
                condition.Add("openudid", device_id);
                condition.Add("macaddress", string.Empty);
            }
            // The stored last-update stamps for priorities and initial quests go with every call.
            condition.Add("appsLastUpdate", AppsPriorityManager.Instance.LastestUpdate);
            condition.Add("iqLastUpdate", QuestManager.Instance.InitQuestLastestUpdate);
            condition.Add("app", apps);
            condition.Add("platform", EvdaFenPlatform.GetCurrentPlatform().ToString());
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);

            if (GlobalData.HasRegDevice)
            {
                w.ActionGetUpdatedCrossPromoDataNew(condition, handler).Priority(DataModelRequest.RequestPriority.High).Commit();
            }
            else
            {
                w.ActionGetUpdateCrossPromoDataAtFirstTimeNew(condition, handler).Priority(DataModelRequest.RequestPriority.High).Commit();
            }

        }

        /// <summary>
        /// Sends saved quest-state submissions one at a time, each only after the previous reply,
        /// taking entries from the front of the list. Only the first call loads the list; each
        /// recursive call passes on the shortened one. With cross promo off, the callback runs at
        /// once and nothing is sent.
        /// </summary>
        private static void ResubmitQuestStateRecord(Action callback, List<Hashtable> resumeList = null)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(); }
                return;
            }
            if (resumeList == null)
            {
                resumeList = GlobalData.GetQuestStateResumeList();
            }
            if (resumeList.Count == 0)
            {
                callback();
                return;
            }
            Hashtable ht = resumeList[0];
            // The entry is removed before sending so the recursion moves on.
            // UpdateQuestStateRecord adds it to GlobalData's resume list again until its reply
            // arrives.
            resumeList.RemoveAt(0);

            int submitState = int.Parse(ht["state"] as string);

            // The chain continues whether or not the server reported success.
            UpdateQuestStateRecord(ht["token"] as string, int.Parse(ht["qsid"] as string), submitState, (bool success) =>
            {
                if (resumeList.Count > 0)
                {
                    ResubmitQuestStateRecord(callback, resumeList);
                }
                else
                {
                    if (callback != null) { callback(); }
                }
            });
        }

        /// <summary>
        /// Asks the server to reset quest progress for the token's device and user. When any reply
        /// arrives, whatever it contains, the local quest data, player states and cross-promo data
        /// are reset and then the callback runs.
        /// </summary>
        public static void ResetCrossPromoQuest(string token, System.Action callback = null)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(); }
                return;
            }
            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            DataModel.Conditions condition = new DataModel.Conditions();
            detail d = decode(token);
            condition.Add("deviceId", d.device_id);
            condition.Add("meScoialId", d.selbetia_user_id);
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);
            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse, DataModelRequest dataModelRequest2)
            {
                QuestManager.Instance.ResetAllData();
                PlayerStateManager.Instance.ResetAllData();
                GlobalData.ResetCrossPromoData();
                if (callback != null) { callback(); }
            });

            w.ActionResetCrossPromoQuestForClient(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
        }

        /// <summary>
        /// Sends the local quest-state and player-state stamps together with the current app. It
        /// writes both kinds of returned records in one transaction, resets the quests' has-read
        /// state afterwards, and calls back last.
        /// </summary>
        public static void GetQuestState(string token, System.Action callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(); }
                return;
            }

            detail d = decode(token);

            DataModel.Conditions condition = new DataModel.Conditions();
            condition.Add("deviceId", d.device_id);
            condition.Add("meScoialId", d.selbetia_user_id);
            condition.Add("qStateLastUpdate", QuestManager.Instance.QuestStateLastestUpdate);
            condition.Add("app", AppsPriorityManager.Instance.App);
            condition.Add("psrLastUpdate", PlayerStateManager.Instance.LastestUpdate);
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);

            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse2, DataModelRequest dataModelRequest2)
            {
                Hashtable data2 = jsonResponse2.GetJsonData();
                ISQLiteConnection db = GlobalData.GetDB();
                db.RunInTransaction(() =>
                {
                    if (data2.ContainsKey("quest_state_record"))
                    {
                        QuestManager.Instance.UpdateQuestStateInThread(data2["quest_state_record"] as Hashtable, false);
                    }
                    if (data2.ContainsKey("player_state_record"))
                    {
                        PlayerStateManager.Instance.Update(data2["player_state_record"] as Hashtable, false);
                    }
                });
                QuestManager.Instance.ResetQuestHasRead();
                if (callback != null) { callback(); }

            });

            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            w.ActionGetUpdatedQuestState(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
        }

        /// <summary>
        /// Accepts an initial quest by id. The user id sent is the constant 1, not the one in the
        /// token. The callback gets true only when the reply's "success" is above 0, and only then
        /// is the returned quest state stored.
        /// </summary>
        public static void AcceptCrossPromoQuest(string token, int iqid, System.Action<bool> callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(false); }
                return;
            }
            detail d = decode(token);

            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            DataModel.Conditions condition = new DataModel.Conditions();
            condition.Add("deviceId", d.device_id);
            condition.Add("selbeTiaUserId", 1);
            condition.Add("initialQuestId", iqid);
            condition.Add("qsLastUpdate", QuestManager.Instance.QuestStateLastestUpdate);
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);
            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse, DataModelRequest dataModelRequest2)
            {
                Hashtable data = jsonResponse.GetJsonData();
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    success = int.Parse(data["success"] as string) > 0;
                }
                if (success)
                {
                    if (data.ContainsKey("quest_state_record"))
                    {
                        QuestManager.Instance.UpdateQuestState(data["quest_state_record"] as Hashtable);
                    }
                }
                if (callback != null) { callback(success); }
            });

            w.ActionAcceptQuestNew(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
        }

        /// <summary>
        /// Completes the accepted quest state for this initial quest. A lookup result of 0 or less
        /// means none was found, and false is returned without a request.
        /// </summary>
        public static void FinishCrossPromoQuest(string token, int iqid, System.Action<bool> callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if(callback != null) { callback(false); }
                return;
            }
            int qsid = QuestManager.Instance.GetAcceptedQuestStateIdByInitialQuestId(iqid);

            if (qsid <= 0)
            {
                if (callback != null) { callback(false); }
                return;
            }

            UpdateQuestStateRecord(token, qsid, 1, callback);

        }

        /// <summary>
        /// Sends a quest state change: state 1 uses the complete action and state 2 the reward
        /// action, and no other value sends a request. The submission is stored in GlobalData's
        /// resume list before sending. It is deleted when any reply arrives, success or not, so a
        /// submission that never gets a reply stays in the list.
        /// </summary>
        private static void UpdateQuestStateRecord(string token, int qsid, int submitState, System.Action<bool> callback)
        {

            detail d = decode(token);

            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            DataModel.Conditions condition = new DataModel.Conditions();
            Hashtable jsonStr = GlobalData.MakeResumeString(token, qsid, submitState);
            GlobalData.AddToResumeList(jsonStr);
            condition.Add("deviceId", d.device_id);
            condition.Add("selbeTiaUserId", d.selbetia_user_id);
            condition.Add("questStateId", qsid);
            condition.Add("qsLastUpdate", QuestManager.Instance.QuestStateLastestUpdate);
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);
            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse, DataModelRequest dataModelRequest2)
            {
                Hashtable data = jsonResponse.GetJsonData();
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    success = int.Parse(data["success"] as string) > 0;
                }
                if (success)
                {
                    if (data.ContainsKey("quest_state_record"))
                    {
                        QuestManager.Instance.UpdateQuestState(data["quest_state_record"] as Hashtable);
                    }
                }
                GlobalData.DeleteFromResumeList(jsonStr);
                if (callback != null) { callback(success); }
            });
            if (submitState == 2)
            {
                w.ActionRewardQuest(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
            }
            else if (submitState == 1)
            {
                w.ActionCompleteQuestNew(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
            }


        }

        /// <summary>
        /// Takes a quest state id directly instead of looking one up from an initial quest id.
        /// </summary>
        [Obsolete("Please use RewardCrossPromoQuest instead")]
        public static void RewardQuest2(string token, int qsid, System.Action<bool> callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(false); }
                return;
            }
            UpdateQuestStateRecord(token, qsid, 2, callback);
        }

        /// <summary>
        /// Works like FinishCrossPromoQuest, but looks up a completed quest state instead of an
        /// accepted one and submits state 2.
        /// </summary>
        public static void RewardCrossPromoQuest(string token, int iqid, System.Action<bool> callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(false); }
                return;
            }
            int qsid = QuestManager.Instance.GetCompletedQuestStateIdByInitialQuestId(iqid);

            if (qsid <= 0)
            {
                if (callback != null) { callback(false); }
                return;
            }

            UpdateQuestStateRecord(token, qsid, 2, callback);
        }

        /// <summary>
        /// Reports an event for the current app, sending the state argument as the event id. On
        /// success the returned player state records go through PlayerStateManager.Update, outside
        /// any transaction.
        /// </summary>
        public static void FinishEvent(string token, int state, int event_value, System.Action<bool> callback)
        {
            if (GlobalData.CrossPromoEnable == false)
            {
                if (callback != null) { callback(false);}
                return;
            }

            detail d = decode(token);
            CrossPromoQuestSystemWebService w = new CrossPromoQuestSystemWebService();
            DataModel.Conditions condition = new DataModel.Conditions();
            condition.Add("deviceId", d.device_id);
            condition.Add("selbeTiaUserId", d.selbetia_user_id);
            condition.Add("apps", AppsPriorityManager.Instance.AppId);
            condition.Add("eventId", state);
            condition.Add("event_value", event_value);
            condition.Add("psrLastUpdate", PlayerStateManager.Instance.LastestUpdate);
            condition.Add("isBeta", GlobalData.IsBeta ? 1 : 0);

            DataModel.JsonResponseHandler handler = new DataModel.JsonResponseHandler(delegate(Protocol.JsonResponse jsonResponse, DataModelRequest dataModelRequest2)
            {
                Hashtable data = jsonResponse.GetJsonData();
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    success = int.Parse(data["success"] as string) > 0;
                }
                if (success)
                {
                    if (data.ContainsKey("player_state_record"))
                    {
                        PlayerStateManager.Instance.Update(data["player_state_record"] as Hashtable, false);
                    }
                }
                if (callback != null) { callback(success); }
            });

            w.ActionFinishEvent(condition, handler).Priority(DataModelRequest.RequestPriority.Medium).Commit();
        }


    }
}
