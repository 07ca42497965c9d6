/*
 * Keeps the player's social profile in static state and exchanges it with a remote web service
 * through SocialWebService requests. GetUserProfile sends the player's identity (stored user id,
 * device id, optional Facebook id) and, when the reply matches this player, replaces
 * MyUserProfile; ProfileStatus and OnProfileChanged report its progress. The Update* helpers clone
 * a profile, set club id to an empty string (and in most of them the display name too), then pass
 * the copy to UpdateUserProfile. UpdateUserProfile first refreshes the derived stats through
 * RefreshMyUserProfile when the profile is the player's own. Results come back through callbacks,
 * mostly queued onto the main thread through UIThreadDispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.WebService.Social;
using UnityEngine;
using EvdaFen.Net.Protocol;
using EvdaFen.Net.Datamodel;
using EvdaFen.Threading;
using Cirrious.CrossCore;
using SellaZo.Services;
using SellaZo.Models.DB;
using System.Linq;
using EvdaFen.Net;
using SystemInfo = EvdaFen.SystemInfo;
using JsonResponseHandler = EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler;

public class DynamoDBService
{
    /// <summary>
    /// Public static and not readonly, so any code can read or reassign these length limits at
    /// runtime.
    /// </summary>
    public static int MAX_NAME_LIMIT = 20;
    public static int MAX_STATUS_MSG_LIMIT = 60;
    public static int MAX_MEMBER_TITLE_LIMIT = 20;
    public static int MAX_CONTACT_INFO_LIMIT = 100;

    /// <summary>
    /// UpdateUserProfile's error path sends this text to the caller's callback in place of the
    /// exception text.
    /// </summary>
    public const string DefaultErrorMsg = "Sorry it didn't work this time - please try again later.";

    /// <summary>
    /// The player's own profile, shared by every method here. GetUserProfile replaces it on a
    /// matching reply, and RefreshMyUserProfile rewrites its derived fields in place. It starts as
    /// an empty profile, so the null checks below only matter if other code sets it to null.
    /// </summary>
    public static UserProfile MyUserProfile = new UserProfile();

    public static UserProfile SelectedProfile;

    /// <summary>
    /// Set to LOADING when GetUserProfile sends its request, then to SUCCESS or FAIL when it
    /// finishes. Test's error path also sets FAIL.
    /// </summary>
    public static LoadingStatus ProfileStatus = LoadingStatus.IDLE;

    /// <summary>
    /// GetUserProfile invokes this on the main thread with ProfileStatus after each reply or error,
    /// before the caller's own callback.
    /// </summary>
    public static System.Action <LoadingStatus> OnProfileChanged;
    public DynamoDBService()
    {

    }

    /// <summary>
    /// Sends a test action whose fields are mostly empty strings and only logs the reply's keys and
    /// values. On error ProfileStatus becomes FAIL, but nothing here sets LOADING or SUCCESS.
    /// </summary>
    public static void Test()
    {
        SocialWebService request = new SocialWebService();
        JsonResponseHandler jsonResponseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string,string> dataMap = new Dictionary<string,string> ();
            string log = "GetUserProfile Finish";
            foreach (System.Collections.DictionaryEntry item in jsonData)
            {
                log += item.Key + "::" + item.Value.ToString () + "\n";
                dataMap.Add(item.Key.ToString(),item.Value.ToString());
            }
            GameController.Instance.LogWarning (log);
        };
        var req = request.ActionTest(
                                     new Dictionary<string, string>()
                                     {
            { "gameName", EvdaFenApplicationDetails.CurrentDetails.AppCode },
            { "userId", string.Empty },
            { "deviceUniqueId", SystemInfo.DeviceUniqueIdentifier },
            { "facebookId", string.Empty },
            { "updateTime", DateTime.Now.ToUniversalTime().ToString() },
            { "gameVersion", EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion },
            { "platform", BuildPlatform.GetCurrentPlatform(true).ToString() },
            { "clubName", string.Empty },
            { "startDate", string.Empty },
            { "bestRanking", string.Empty },
            { "challengesScore", string.Empty },
            { "staffOwned", string.Empty },
            { "questComplete", string.Empty },
            { "bestSalesRecord", string.Empty },
        }
                                     , jsonResponseHandler);
        req.SetTimeOut = true;
        req.ErrorHandler = delegate(System.Exception[] exceptions)
        {
            ProfileStatus = LoadingStatus.FAIL;;
            List<string> errorMsg = new List<string>();
            foreach (System.Exception ex in exceptions)
            {
                Debug.LogError ("fuck you init has exception:" + ex.ToString ());
                errorMsg.Add (ex.ToString ());
            }

        };
        // Both handlers are attached before Commit, so they are in place when the request is
        // submitted.
        req.Priority(DataModelRequest.RequestPriority.High).Commit();

    }

    /// <summary>
    /// Returns msg, which is never reassigned, so the result is always an empty string. The outcome
    /// reaches the caller only through the callback, which is invoked without a null check and so
    /// must not be null.
    /// </summary>
    public static string GetUserProfile(System.Action<LoadingStatus, UserProfile> callback,
                                        string facebookId = "", bool setToMyUserProfile = true, bool getFromRedis = true)
    {
        string msg = string.Empty;
        // With social features off, the method returns at once: the callback is never invoked and
        // ProfileStatus is not changed.
        if (!GameController.Instance.IsSocialFeatureEnabled)
        {
            return msg;
        }

        SocialWebService request = new SocialWebService();
        // LOADING is set before the request is built, so code that reads ProfileStatus sees a
        // request in flight.
        ProfileStatus = LoadingStatus.LOADING;
        JsonResponseHandler jsonResponseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();

            Dictionary<string,string> dataMap = new Dictionary<string,string> ();
            string log = "GetUserProfile Finish";
            // A null payload leaves dataMap empty. That empty map has no "failure" key, so it is
            // parsed into a profile like any other reply.
            if(jsonData !=null)
            {
                foreach (System.Collections.DictionaryEntry item in jsonData)
                {
                    log += item.Key + "::" + item.Value.ToString () + "\n";
                    dataMap.Add(item.Key.ToString(),item.Value.ToString());
                }
            }

            // The callback gets this blank profile whenever the reply contains a "failure" key.
            UserProfile tempUserProfile = new UserProfile();
            if (!dataMap.ContainsKey("failure"))
            {
                tempUserProfile = new UserProfile(dataMap);
                // A parsed reply is stored only if its user_id equals its UserId or its device id
                // equals this device's id. A reply that fails both tests is still handed to the
                // callback, but MyUserProfile keeps its old value.
                if (tempUserProfile.user_id == tempUserProfile.UserId || tempUserProfile.device_unique_id == SystemInfo.DeviceUniqueIdentifier)
                {
                    if (setToMyUserProfile)
                    {
                        MyUserProfile = tempUserProfile;
                        // Copying user_id into UserId makes the next GetUserProfile call include
                        // "userId" in its parameters.
                        if (MyUserProfile.UserId == string.Empty)
                        {
                            MyUserProfile.UserId = MyUserProfile.user_id;
                        }
                    }
                }
            }

            // SUCCESS is set whenever a reply arrives, including a "failure" reply. Callers tell
            // those cases apart only by the profile they receive.
            ProfileStatus = LoadingStatus.SUCCESS;
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
                {
                    if (OnProfileChanged != null)
                    {
                        OnProfileChanged.Invoke(ProfileStatus);
                    }
                    callback.Invoke(ProfileStatus, tempUserProfile);
                });

        };
        Dictionary<string, string> para = new Dictionary<string, string>()
            {
                { "gameName", EvdaFenApplicationDetails.CurrentDetails.AppCode },
            };
        // userId is sent only when a stored UserId exists and facebookId is empty or "none". When
        // a Facebook id is given, the request identifies the player by device id and Facebook id
        // alone.
        if (MyUserProfile.UserId != string.Empty)
        {
            if (string.IsNullOrEmpty(facebookId) || (facebookId == "none") )
            {
                para.Add("userId", MyUserProfile.UserId);
            }
        }
        para.Add("deviceUniqueId", SystemInfo.DeviceUniqueIdentifier);
        para.Add("facebookId", facebookId);
        para.Add("updateTime", DateTime.Now.ToUniversalTime().ToString());
        para.Add("gameVersion", EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion);
        para.Add("platform", BuildPlatform.GetCurrentPlatform(true).ToString());
        // bool.ToString sends the flag as "True" or "False".
        para.Add("getFromRedis", getFromRedis.ToString());
        string tempMsg = string.Format("Get user profile: user id : {0} , device id :{1} , facebook id :{2} ", 
                                          para.ContainsKey("userId") ? para["userId"] : "empty", 
                                          para.ContainsKey("deviceUniqueId") ? para["deviceUniqueId"] : "empty",
                                          facebookId);
        Debug.LogError(tempMsg);
        var req = request.ActionGetUserProfile_1(
                                       para
                                       , jsonResponseHandler);

        req.SetTimeOut = true;
        // On failure the status becomes FAIL and each exception is logged. Then, on the main
        // thread, the errors go to StatisticsService, the event fires, and the callback receives
        // the unchanged MyUserProfile rather than a blank one.
        req.ErrorHandler = delegate(System.Exception[] exceptions)
        {
            ProfileStatus = LoadingStatus.FAIL;;
            List<string> errorMsg = new List<string>();
            foreach (System.Exception ex in exceptions)
            {
                Debug.LogError ("fuck you init has exception:" + ex.ToString ());
                errorMsg.Add (ex.ToString ());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
                {
                    Mvx.Resolve<StatisticsService>().LogSocialErrorMsg("GetUserProfile", errorMsg.ToArray());
                    if (OnProfileChanged != null)
                    {
                        OnProfileChanged.Invoke(ProfileStatus);
                    }
                    callback.Invoke(ProfileStatus, MyUserProfile);
                });
        };
        req.Priority(DataModelRequest.RequestPriority.High).Commit();

        return msg;
    }

    /// <summary>
    /// Cloning keeps the caller's profile untouched by the blanking here and by the defaults
    /// UpdateUserProfile writes. The display name is kept and only club id is emptied.
    /// </summary>
    public static void UpdateUserName(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// Does nothing when user_id is the literal "none" or "UserId". No callback is passed, so the
    /// outcome is not reported to anyone.
    /// </summary>
    public static void UpdateUserLevel()
    {
        if ((string.Equals(MyUserProfile.user_id, "none")) ||
            (string.Equals(MyUserProfile.user_id, "UserId")))
        {
            return;
        }
        UserProfile temp = MyUserProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        UpdateUserProfile(temp);
    }

    /// <summary>
    /// Same body as UpdateUserName: the new description must already be set on the passed profile
    /// before the call.
    /// </summary>
    public static void UpdateUserDescription(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// Same body as UpdateUserName; the new picture URL must already be set on the passed profile.
    /// </summary>
    public static void UpdateUserProfilePic(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// Unlike the name, description and picture updates, this one also empties the display name
    /// before sending.
    /// </summary>
    public static void UpdateUserTitle(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    public static void UpdateUserWearing(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    public static void UpdateUserContactInfo(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// If the clone's facebook_id is anything other than "none", its current device id is saved as
    /// old_device_unique_id before being overwritten with this device's id. Example: facebook_id
    /// "123" and device "A", run on device "B", gives old id "A" and device id "B". With "none",
    /// old_device_unique_id keeps the value it was cloned with.
    /// </summary>
    public static void UpdateFacebookId(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();

        Debug.Log ("user profile fb : " + userProfile.facebook_id + "::" + temp.facebook_id);
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        if (temp.facebook_id != "none")
        {
            temp.old_device_unique_id = temp.device_unique_id;
        }
        Debug.Log ("old device id:" + temp.old_device_unique_id);
        temp.device_unique_id = SystemInfo.DeviceUniqueIdentifier;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// UpdateUserProfile's refresh rewrites MyUserProfile.best_sales_record from config but does
    /// not copy that field onto the profile being sent. So the value given here is the one sent.
    /// </summary>
    public static void UpdateSalesRecord(UserProfile userProfile ,string newBestSalesRecord, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        temp.best_sales_record = newBestSalesRecord;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// Stamps the clone with this device's id before sending.
    /// </summary>
    public static void UpdateDeviceUniqueId(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        UserProfile temp = userProfile.Clone();
        temp.user_display_name = string.Empty;
        temp.club_id = string.Empty;
        temp.device_unique_id = SystemInfo.DeviceUniqueIdentifier;
        UpdateUserProfile(temp, callBack);
    }

    /// <summary>
    /// Recomputes derived fields of MyUserProfile in place from preferences, user config, contest
    /// data and user data, then returns that same object. Returns null only when MyUserProfile is
    /// null.
    /// </summary>
    public static UserProfile RefreshMyUserProfile()
    {
        if(MyUserProfile !=null)
        {
            System.DateTime firstInstalledDateTime;
            // With no stored first-install time, the current time stands in for it.
            if (!Preferences.Instance.ApplicationPreferences.FirstInstalledDateTime.HasValue)
            {
                firstInstalledDateTime = System.DateTime.Now;
            }
            else
            {
                firstInstalledDateTime = Preferences.Instance.ApplicationPreferences.FirstInstalledDateTime.Value;
            }

            // Dates are stored as text in day/month/year order; an empty value or "none" is filled
            // from the local date.
            if (string.IsNullOrEmpty(MyUserProfile.first_install_date) || MyUserProfile.first_install_date == "none")
            {
                MyUserProfile.first_install_date = firstInstalledDateTime.ToString("dd/MM/yyyy");
            }

            // The es-es culture reads dates day first, which matches the dd/MM/yyyy format written
            // above.
            var firstInstallDateTimeByProperty =
                DateTime.Parse(MyUserProfile.first_install_date,
                               System.Globalization.CultureInfo.
                               CreateSpecificCulture("es-es"));

            // Despite its name this is a TimeSpan. A positive value means the profile's date is
            // later than the local install time, so the earlier local date replaces it. The stored
            // date therefore only ever moves earlier.
            var secondsSinceFirstInstalled =
                firstInstallDateTimeByProperty.Subtract(firstInstalledDateTime);

            if (secondsSinceFirstInstalled.TotalSeconds > 0)
            {
                MyUserProfile.first_install_date = firstInstalledDateTime.ToString("dd/MM/yyyy");
            }

            // The sales record is always replaced by the monthly maximum held in user config.
            int bestSalesRecordInt = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_monthly_max);
            MyUserProfile.best_sales_record = bestSalesRecordInt.ToString();

            Dictionary<int, Contest> contestList = GameController.Instance.ContestService.ContestDictionary;

            //fashion_contest
            var fashionContestList = GameController.Instance.ContestService.UserContestDictionary.
                Where(x => (contestList.ContainsKey(x.Key)) && (contestList[x.Key].IsFashionContest) && (x.Value.Ranking > 0)).
                Select(x => x.Value);
            // Takes the lowest positive ranking (the best place) among fashion contests the player
            // entered. Aggregate keeps whichever element has the smaller Ranking; on a tie it
            // keeps the later one. Rankings 5, 2, 9 give 2; a single entry gives its own ranking;
            // no entries give 0.
            var fashionRanking = fashionContestList.Count() > 1 ? fashionContestList.Aggregate((A, B) => A.Ranking >= B.Ranking ? B : A).Ranking : fashionContestList.Count() <= 0 ? 0 : fashionContestList.ElementAt(0).Ranking;
            MyUserProfile.best_fashion_ranking = fashionRanking.ToString();

            //boutique_contest
            var boutiqueContestList = GameController.Instance.ContestService.UserContestDictionary.
                Where(x => (contestList.ContainsKey(x.Key)) && (contestList[x.Key].IsBoutiqueContest) && (x.Value.Ranking > 0)).
                Select(x => x.Value);
            // Same lowest-positive-ranking rule, applied to boutique contests.
            var boutiqueRanking = boutiqueContestList.Count() > 1 ? boutiqueContestList.Aggregate((A, B) => A.Ranking >= B.Ranking ? B : A).Ranking : boutiqueContestList.Count() <= 0 ? 0 : boutiqueContestList.ElementAt(0).Ranking;
            MyUserProfile.best_boutique_ranking = boutiqueRanking.ToString();

            //makeup_contest
            var makeupContestList = GameController.Instance.ContestService.UserContestDictionary.
                Where(x => (contestList.ContainsKey(x.Key)) 
                      && (contestList[x.Key].IsMakeupContest) 
                      && (x.Value.Ranking > 0)).
                Select(x => x.Value);
            // Same lowest-positive-ranking rule, applied to makeup contests.
            var makeupRanking = makeupContestList.Count() > 1 ? makeupContestList.Aggregate((A, B) => A.Ranking >= B.Ranking ? B : A).Ranking : makeupContestList.Count() <= 0 ? 0 : makeupContestList.ElementAt(0).Ranking;
            MyUserProfile.best_makeup_ranking = makeupRanking.ToString();

            // This filter also admits ranking 0 (> -1), while the per-type lists above need a
            // ranking above 0.
            var allUserContester = GameController.Instance.ContestService.UserContestDictionary.
                Where(x => (contestList.ContainsKey(x.Key))&&(x.Value.Ranking > -1)).Select(x => x.Value).ToList();
            int sum = 0;
            foreach (var userContestItem in allUserContester)
            {
                sum += ContestService.GetScore(userContestItem.Ranking, userContestItem.TotalUser, contestList[userContestItem.ContestId].BasePercent);
            }
            // Integer average of GetScore over the admitted contests, truncated: scores 10 and 15
            // give 25 / 2 = 12. A zero sum yields "0" without dividing, which also covers an empty
            // list.
            MyUserProfile.challenges_score = (sum==0)?"0":(sum/allUserContester.Count()).ToString();

            // Deferred query: it is re-run for each user character tested by Contains below.
            var characterIdList = GameController.Instance.UserDataService.CharacterList.
                Where(x => x.CharacterType == "staff").Select(x => x.CharacterId);

            // One is subtracted from the count of owned staff characters, so one owned staff gives
            // 0 and none gives -1.
            int staffOwned = GameController.Instance.UserDataService.UserCharacterList.
                Where(x => characterIdList.Contains(x.CharacterId)).Count() - 1;
            MyUserProfile.staff_owned = staffOwned.ToString();

            MyUserProfile.vip_point = GameController.Instance.UserDataService.UserData.UserVIP_Pt.ToString();
            MyUserProfile.vip_level = GameController.Instance.UserDataService.UserData.UserVIP_Level.ToString();


            return MyUserProfile;
        }
        return null;
    }


    /// <summary>
    /// Mutates the passed profile: it copies in derived stats (see the comment inside) and defaults
    /// three text fields to "none". It then sends every field. The stats copy happens even when
    /// social features are off.
    /// </summary>
    public static void UpdateUserProfile(UserProfile userProfile, System.Action<LoadingStatus, string> callBack = null)
    {
        // Derived stats are recomputed only when the profile being sent is the player's own,
        // matched by user_id. RefreshMyUserProfile writes into MyUserProfile, so the recomputed
        // rankings, score, staff count and VIP values are then copied into the profile passed
        // here.
        if ( (MyUserProfile != null) && 
            (userProfile.user_id == MyUserProfile.user_id)){
            RefreshMyUserProfile();
            userProfile.best_fashion_ranking = MyUserProfile.best_fashion_ranking;
            userProfile.best_boutique_ranking = MyUserProfile.best_boutique_ranking;
            userProfile.best_makeup_ranking = MyUserProfile.best_makeup_ranking;
            userProfile.challenges_score = MyUserProfile.challenges_score;
            userProfile.staff_owned = MyUserProfile.staff_owned;
            userProfile.vip_point = MyUserProfile.vip_point;
            userProfile.vip_level = MyUserProfile.vip_level;
        }
        // With social features off, nothing is sent and the callback is never invoked.
        if (!GameController.Instance.IsSocialFeatureEnabled)
        {
            return;
        }
        SocialWebService request = new SocialWebService();
        // status and msg are captured by both handlers below; the response handler leaves the last
        // reply entry's key and value in them.
        string status = string.Empty;
        string msg = string.Empty;

        System.Action<LoadingStatus, string> tempCallBack = callBack;


        JsonResponseHandler jsonResponseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            string log  = "UpdateUserProfile Finish";
            // Only the last entry survives the loop. With more than one entry, which entry is last
            // depends on Hashtable enumeration order.
            foreach (System.Collections.DictionaryEntry item in jsonData)
            {
                log += item.Key + "::" + item.Value.ToString () + "\n";
                status = item.Key.ToString();
                msg = item.Value.ToString();
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
                {
                    if (tempCallBack != null)
                    {
                        // Case-insensitive substring test: keys such as "Failure" or "FAILED" both
                        // give FAIL. Example: reply {"fail": "x"} gives FAIL with message "x".
                        if(status.ToLower().Contains("fail"))
                        {
                            tempCallBack.Invoke(LoadingStatus.FAIL,msg);
                        }
                        else
                        {
                            tempCallBack.Invoke(LoadingStatus.SUCCESS, msg);
                        }
                        // Clearing the shared variable means the callback fires at most once, even
                        // if both the reply path and the error path run.
                        tempCallBack = null;
                    }
                });

        };
        // Null or empty values become the literal "none". This changes the caller's object, which
        // is a clone when the call comes through an Update* helper.
        userProfile.status_message = !string.IsNullOrEmpty(userProfile.status_message) ? userProfile.status_message : "none";
        userProfile.contact_info = !string.IsNullOrEmpty(userProfile.contact_info) ? userProfile.contact_info : "none";
        userProfile.club_title = !string.IsNullOrEmpty(userProfile.club_title) ? userProfile.club_title : "none";
        // wearing_list and wearing_assetid_list must be non-null, since ToArray is called on each;
        // their items are joined with commas.
        var req = request.ActionUpdateUserProfile_1(
                                    new Dictionary<string, string>()
            {
                { "gameName", EvdaFenApplicationDetails.CurrentDetails.AppCode },
                { "userId", userProfile.user_id },
                { "userName", userProfile.user_display_name },
                { "userLevel", userProfile.user_level },
                { "statusMessage", userProfile.status_message },
                { "contactInfo", userProfile.contact_info },
                { "profilePictureUrl", userProfile.profile_picture_url },
                { "clubId", userProfile.club_id },
                { "clubPosition", userProfile.club_position },
                { "clubTitle", !string.IsNullOrEmpty(userProfile.club_title) ? userProfile.club_title : "none" },
                { "wearingList", string.Join(",", userProfile.wearing_list.ToArray()) },
                { "wearingAssetIdList", string.Join(",", userProfile.wearing_assetid_list.ToArray()) },
                { "faceAnimationAssetPath", userProfile.face_animation_asset_path },
                { "bodyAnimationAssetPath", userProfile.body_animation_asset_path },
                { "platform", BuildPlatform.GetCurrentPlatform(true).ToString() },
                { "gameVersion", EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion },
                { "facebookId", userProfile.facebook_id},
                { "deviceUniqueId", userProfile.device_unique_id},
                { "firstInstallDate", userProfile.first_install_date},
                { "bestSalesRecord", userProfile.best_sales_record},
                { "bestFashionRanking", userProfile.best_fashion_ranking},
                { "bestBoutiqueRanking", userProfile.best_boutique_ranking},
                { "bestMakeupRanking", userProfile.best_makeup_ranking},
                { "challengesScore", userProfile.challenges_score},
                { "staffOwned", userProfile.staff_owned},
                { "vipLevel", userProfile.vip_level},
                { "vipPoint", userProfile.vip_point},
                { "currentUsingDevice", SystemInfo.DeviceUniqueIdentifier },
        }
                                    , jsonResponseHandler);
        
        
        // The raw exception text goes to StatisticsService, while the callback receives
        // DefaultErrorMsg. The statistics log is written only if the callback is still set.
        req.ErrorHandler = delegate(System.Exception[] exceptions)
        {
            List<string> errorMsg = new List<string>();
            foreach ( System.Exception ex in exceptions)
            {
                Debug.LogError ("fuck you init has exception:" + ex.ToString ());
                msg = ex.ToString ();
                errorMsg.Add (msg);
            }
            msg = DefaultErrorMsg;
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
                {                    
                    if (tempCallBack != null)
                    {
                        Mvx.Resolve<StatisticsService>().LogSocialErrorMsg("UpdateUserProfile", errorMsg.ToArray());                        
                        tempCallBack.Invoke(LoadingStatus.FAIL, msg);
                        tempCallBack = null;
                    }
                });
        };
        req.SetTimeOut = true;
        req.Priority(DataModelRequest.RequestPriority.High).Commit();


    }

    /// <summary>
    /// Unlike the profile calls, this sends its request whether or not social features are enabled.
    /// The callback gets SUCCESS with the parsed time, or FAIL with DateTime.MinValue.
    /// </summary>
    public static void GetServerTime(System.Action<LoadingStatus,DateTime> callBack = null)
    {
        SocialWebService request = new SocialWebService();
        System.Action<LoadingStatus,DateTime> tempCallBack = callBack;
        string msg = string.Empty;
        JsonResponseHandler jsonResponseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            if(jsonData !=null)
            {
                // A missing "time" key throws here, because the lookup yields null before ToString
                // is called. This handler already runs through the main-thread dispatcher, and so
                // does the callback.
                string serverTime = jsonData["time"].ToString();
                // A null payload or an empty time string produces no callback at all.
                if(!string.IsNullOrEmpty(serverTime) &&(tempCallBack !=null))
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    tempCallBack.Invoke(LoadingStatus.SUCCESS,Convert.ToDateTime(serverTime));
                }
            }
        };
        var req = request.ActionGetServerTime(jsonResponseHandler);
        // This error handler calls the callback directly, not through UIThreadDispatcher, and does
        // so before logging the exceptions.
        req.ErrorHandler = delegate(System.Exception[] exceptions) { 
            List<string> errorMsg = new List<string>();
            if (tempCallBack != null)
            {
                tempCallBack.Invoke(LoadingStatus.FAIL ,DateTime.MinValue);
            }
            foreach(System.Exception ex in exceptions)
            {
                Debug.LogError("fuck you init has exception:"+ex.ToString());
                msg = ex.ToString();
                errorMsg.Add(msg);
            }
        };
        req.SetTimeOut = true;
        req.Priority(DataModelRequest.RequestPriority.High).Commit();
    }
}
