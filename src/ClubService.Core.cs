/*
 * Keeps the local player's club state and runs every club action against a remote social web
 * service. That state is club status, current club info, member list, pending join requests and
 * chat history. Nearly every network method follows one pattern: it collects request parameters
 * (mostly a dictionary of game code, platform and version plus action ids), attaches a JSON
 * response handler and an error handler, then commits at high priority, so results reach callers
 * only through callbacks. Response handlers flatten the returned Hashtable into string
 * dictionaries, and GetClubInfo turns one such dictionary into a ClubInfo. GetMyClub, reached
 * through Init, loads the player's club and then starts the member and pending-request fetches
 * that fill the bound lists. Error handlers report failure to the caller first, then queue a
 * statistics log of the exception texts on the main thread.
 */
using Cirrious.CrossCore;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;
using EvdaFen.Threading;
using EvdaFen.WebService.Social;
using SellaZo.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Implements INotifyPropertyChanged so views bound to MyClubInfo, MyClubMemberList,
/// MyClubRequestList and History refresh. Only assigning a new value through a property setter
/// raises the event; adding to or changing a list in place raises nothing.
/// </summary>
public class ClubService : IDataAccessObject, INotifyPropertyChanged
{
    /// <summary>
    /// Maps a club id to the game time at which the player cancelled a join request for it.
    /// CancelJoinClub adds entries and CanRequestJoinClub removes them once the cooldown has
    /// passed; Dictionary.Add throws ArgumentException if the same id is cancelled again before
    /// removal.
    /// </summary>
    public Dictionary<string, float> JoinClubTimeLimit = new Dictionary<string, float>();
    public static readonly string NEW_REQUEST_PREF_KEY = "NEW_CLUB_REQUEST";
    /// <summary>
    /// Format string with the limit first and the current length second, e.g.
    /// string.Format(OverCharacterLimitText, 20, 23) yields "Max 20 characters (now 23)".
    /// </summary>
    public const string OverCharacterLimitText = "Max {0} characters (now {1})";
    /// <summary>
    /// Starts as DISCONNECTED and is changed only by GetMyClub: to NOCLUB when the profile or
    /// server reports no club, JOINNED on a loaded club, and back to DISCONNECTED when the request
    /// errors.
    /// </summary>
    public ClubStatus ClubStatus = ClubStatus.DISCONNECTED;
    /// <summary>
    /// Character limits for the club name (20) and description (150), pairing with
    /// OverCharacterLimitText for the over-limit message.
    /// </summary>
    public static readonly int CLUB_NAME_LIMIT = 20;
    public static readonly int CLUB_DESCRIPTION_LIMIT = 150;
    /// <summary>
    /// Shared result cache for club lookups, keyed by display name in GetClubByName but by club id
    /// in GetClubById. Both methods replace it with a fresh dictionary, so either call discards
    /// what the other cached.
    /// </summary>
    private Dictionary<string, ClubInfo> _ClubList;
    public ClubStatusDelegate OnClubStatusChanged;
    public bool HasClub = true;

    public delegate void ClubStatusDelegate(ClubStatus cs);

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Sent as the "limit" parameter of the search and list requests in GetClubByName.
    /// </summary>
    private int MaxSearchClubCount = 10;
    /// <summary>
    /// The player's current club. GetMyClub replaces it on a successful load and also raises its
    /// change notification without replacing it when the server answers with "msg".
    /// </summary>
    public ClubInfo MyClubInfo
    {
        get
        {
            return this._ClubInfo;
        }
        set
        {
            this._ClubInfo = value;
            this.RaisePropertyChanged<ClubInfo>(() => this.MyClubInfo, this.PropertyChanged);
        }
    }

    /// <summary>
    /// Non-null from construction, which GetMyClub's response handler relies on when it calls
    /// MyClubInfo.DecodeHtmlChars before any club has been loaded.
    /// </summary>
    private ClubInfo _ClubInfo = new ClubInfo();
    /// <summary>
    /// Filled by GetClubMemberByClubId with the members sorted by club_position; replacing the list
    /// raises PropertyChanged.
    /// </summary>
    public List<UserProfile> MyClubMemberList
    {
        get
        {
            return this._ClubMemberList;
        }
        set
        {
            this._ClubMemberList = value;
            this.RaisePropertyChanged<List<UserProfile>>(() => this.MyClubMemberList, this.PropertyChanged);
        }
    }

    private List<UserProfile> _ClubMemberList = new List<UserProfile>();
    /// <summary>
    /// Filled by GetClubRequestByClubId with the pending join requests, including an empty list
    /// when the server returns none.
    /// </summary>
    public List<UserProfile> MyClubRequestList
    {
        get
        {
            return this._ClubRequestList;
        }
        set
        {
            this._ClubRequestList = value;
            this.RaisePropertyChanged<List<UserProfile>>(() => this.MyClubRequestList, this.PropertyChanged);
        }
    }

    private List<UserProfile> _ClubRequestList = new List<UserProfile>();
    /// <summary>
    /// Rebuilt by GetClubChatHistory each time a history response arrives.
    /// </summary>
    public List<ChatInfo> History
    {
        get
        {
            return this._History;
        }
        set
        {
            this._History = value;
            this.RaisePropertyChanged<List<ChatInfo>>(() => this.History, this.PropertyChanged);
        }
    }
    private List<ChatInfo> _History = new List<ChatInfo>();
	public string SelectedClubId = string.Empty;

    /// <summary>
    /// Fixed platform code passed only to UpdateClubInfo; the other requests compute their platform
    /// parameter through BuildPlatform.GetCurrentPlatform instead.
    /// </summary>
    public string Platform
    {
        get
        {
            return "ggl";
        }
    }

    public ClubService()
    {
    }

    /// <summary>
    /// Starts the club load for the given profile; the string GetMyClub returns is discarded and
    /// the outcome arrives through onClubStatusChanged.
    /// </summary>
    public void Init(UserProfile userProfile, ClubStatusDelegate onClubStatusChanged)
    {
        GetMyClub(userProfile, onClubStatusChanged);
    }

    /// <summary>
    /// Reads the stored club id from user config. A missing key and the literal "none" both map to
    /// an empty string, so after LeaveClub stores "none" this returns empty.
    /// </summary>
    public string PerferenceClubID
    {
        get
        {
            if (!UserConfigService.Instance.HasKey(UserConfigKey.CLUB_ID) || UserConfigService.Instance.GetString(UserConfigKey.CLUB_ID).Equals("none"))
            {
                return string.Empty;
            }
            return UserConfigService.Instance.GetString(UserConfigKey.CLUB_ID);
        }
    }

    /// <summary>
    /// Stores the id exactly as given, including the "none" value that LeaveClub writes.
    /// </summary>
    public void SaveClubId(string id)
    {
        UserConfigService.Instance.SetString(UserConfigKey.CLUB_ID, id);
    }

    /// <summary>
    /// Persists the id of the club currently held in MyClubInfo; RequestJoinClub queues this on the
    /// main thread after its response arrives.
    /// </summary>
    public void SaveClubId()
    {
        this.SaveClubId(this.MyClubInfo.ClubId);
    }

    /// <summary>
    /// Builds a ClubInfo from one flattened server record. Every key read here must be present,
    /// otherwise the dictionary indexer throws KeyNotFoundException. Point and member counts are
    /// kept as the strings received; LeaveClub later parses ClubMember with int.Parse.
    /// </summary>
    private ClubInfo GetClubInfo(Dictionary<string, string> data)
    {
        // create_date must match this exact pattern under the invariant culture, or ParseExact
        // throws FormatException.
        string dateFormat = "yyyy-MM-dd HH:mm:ss";
        ClubInfo result = new ClubInfo();
		result.ClubDisplayName = Uri.UnescapeDataString(data["club_display_name"]);
        result.ClubId = data["club_id"];
        result.ClubPoint = data["point"];
        // The icon field is a comma-separated list, e.g. "a,b,c" becomes three entries; an empty
        // field still yields one empty entry.
        result.ClubIcons = data["icon"].Split(new char[]
        {
            ','
        });
        result.ClubMaxMember = data["member_limit"];
        result.ClubMember = data["current_member"];
        result.CreateDate = DateTime.ParseExact(data["create_date"], dateFormat, CultureInfo.InvariantCulture);
		// "none" is the server's marker for no description and becomes an empty string. The check
		// runs on the raw value and again after unescaping, so a value that only reads "none" once
		// decoded is cleared too; UpdateClubInfo writes "none" back for an empty description.
		result.ClubDescription = !data["description"].Equals("none") ? Uri.UnescapeDataString(data["description"]) : string.Empty;
        result.ClubDescription = !result.ClubDescription.Equals("none") ? result.ClubDescription : string.Empty;
        return result;
    }

    /// <summary>
    /// Loads the player's club described by targetProfile.club_id. The returned string is never
    /// changed from empty, so the real outcome only reaches onClubStatusChanged, and only after the
    /// request completes unless the profile has no club.
    /// </summary>
    public string GetMyClub(UserProfile targetProfile, ClubStatusDelegate onClubStatusChanged)
    {
        GameController.Instance.LogWarning("get my club: " + targetProfile.club_id);
        ClubStatusDelegate tempCallBack = onClubStatusChanged;
        // The club id is trimmed before the comparison, so " none " also counts as no club; that
        // path sets NOCLUB and calls back immediately without any request.
        if (targetProfile.club_id.Trim().Equals("none"))
        {
            this.ClubStatus = ClubStatus.NOCLUB;
            Debug.Log("clud id is none");
            if (tempCallBack != null)
            {
                tempCallBack(ClubStatus.NOCLUB);
            }
            return string.Empty;
        }
        string errorMessage = string.Empty;
        UserProfile myProfile = targetProfile;
        SocialWebService socialService = new SocialWebService();
        // Each value is passed through DecodeHtmlChars and then unescaped before GetClubInfo runs,
        // and GetClubInfo unescapes the display name and description again.
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
			string temp = "GetMyClub Finish\n";
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                temp += dictionaryEntry.Key + "::" + dictionaryEntry.Value.ToString() + "\n";
                msg.Add(dictionaryEntry.Key.ToString(), Uri.UnescapeDataString(this.MyClubInfo.DecodeHtmlChars(dictionaryEntry.Value.ToString())));
            }
            // A "msg" key means the server has no club for this id. Status becomes NOCLUB and the
            // MyClubInfo notification is raised with the old value so bound views refresh.
            if (msg.ContainsKey("msg"))
            {
                this.ClubStatus = ClubStatus.NOCLUB;
                this.RaisePropertyChanged<ClubInfo>(() => this.MyClubInfo, this.PropertyChanged);
                if (tempCallBack != null)
                {
                    tempCallBack(this.ClubStatus);
                }
                return;
            }
            GameController.Instance.LogWarning(temp);
            // Status is set before MyClubInfo is replaced, so PropertyChanged listeners already
            // see JOINNED. The member and request fetches started next get null callbacks and
            // report only through MyClubMemberList and MyClubRequestList; the caller's callback
            // runs without waiting for them.
            this.ClubStatus = ClubStatus.JOINNED;
            this.MyClubInfo = this.GetClubInfo(msg);
            this.GetClubMemberByClubId(targetProfile.club_id, null);
            this.GetClubRequestByClubId(targetProfile.club_id, null);
            if (tempCallBack != null)
            {
                tempCallBack(this.ClubStatus);
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubId"] = myProfile.club_id;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionGetClubInfo_1(parameters, jsonResponseHandler);
        request.SetTimeOut = true;
        // On a failed request the status drops to DISCONNECTED and the callback runs before the
        // exception texts are logged. The collected texts are handed to the statistics service in
        // a delegate queued on the main thread.
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            List<string> errorMsgs = new List<string>();
            this.ClubStatus = ClubStatus.DISCONNECTED;
            if (tempCallBack != null)
            {
                tempCallBack(this.ClubStatus);
            }
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetMyClub", errorMsgs.ToArray());
            });
        };
        // Both handlers are attached before Commit so they are in place when the request finishes;
        // every request in this class is sent the same way at High priority.
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
        return errorMessage;
    }

    /// <summary>
    /// Returns cached matches synchronously when possible: first an exact, case-sensitive
    /// display-name match with MyClubInfo, then an exact key in _ClubList. Otherwise it queries the
    /// server, and EMPTY and FAIL results pass a null list rather than an empty one.
    /// </summary>
    public void GetClubByName(string clubName, Action<LoadingStatus, List<ClubInfo>> callback)
    {
        if (this.MyClubInfo != null && this.MyClubInfo.ClubDisplayName == clubName)
        {
            callback(LoadingStatus.SUCCESS, new List<ClubInfo>
            {
                this.MyClubInfo
            });
            return;
        }
        if (this._ClubList != null && this._ClubList.ContainsKey(clubName))
        {
            callback(LoadingStatus.SUCCESS, new List<ClubInfo>
            {
                this._ClubList[clubName]
            });
            return;
        }
        // The cache is replaced before the request is sent, so a failed search still leaves it
        // empty.
        this._ClubList = new Dictionary<string, ClubInfo>();
        Action<LoadingStatus, List<ClubInfo>> tempCallBack = callback;
        string searchTerm = clubName;
        SocialWebService socialService = new SocialWebService();
        // The term is lowercased, trimmed and percent-escaped before sending, e.g. "  My Club "
        // becomes "my%20club"; the unmodified clubName is what the cache checks above compared.
        searchTerm = Uri.EscapeDataString(searchTerm.ToLower().Trim());
        Debug.Log("search club : " + searchTerm);
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> clubData = new Dictionary<string, string>();
            // Only top-level values that are ArrayLists are read as results. Each element is
            // flattened from its Hashtable; rows without club_display_name are skipped, and when
            // two rows share a display name the first one is kept.
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                clubData.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
                if (dictionaryEntry.Value is ArrayList)
                {
                    ArrayList arrayList = dictionaryEntry.Value as ArrayList;
                    // An empty result array ends the handler with EMPTY at once, even if other
                    // top-level entries have not been read yet.
                    if (arrayList.Count == 0)
                    {
                        tempCallBack(LoadingStatus.EMPTY, null);
                        return;
                    }
                    foreach (object record in arrayList)
                    {
                        clubData = new Dictionary<string, string>();
                        foreach (DictionaryEntry field in (record as Hashtable))
                        {
                            clubData.Add(field.Key.ToString(), field.Value.ToString());
                        }
                        if (clubData.ContainsKey("club_display_name"))
                        {
                            ClubInfo clubInfo = this.GetClubInfo(clubData);
                            if (!this._ClubList.ContainsKey(clubInfo.ClubDisplayName))
                            {
                                this._ClubList.Add(clubInfo.ClubDisplayName, clubInfo);
                            }
                        }
                    }
                }
            }
            // Reached when no array held a usable row, for example a response with no array at
            // all, which also reports EMPTY with a null list.
            if (this._ClubList.Count == 0)
            {
                tempCallBack(LoadingStatus.EMPTY, null);
                return;
            }
            tempCallBack(LoadingStatus.SUCCESS, 
                this._ClubList.Select<KeyValuePair<string, ClubInfo>, ClubInfo>(x => x.Value).ToList<ClubInfo>());
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubName"] = searchTerm;
        parameters["lastEvaluatedKey"] = string.Empty;
        parameters["limit"] = this.MaxSearchClubCount.ToString();
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        // A null or empty name asks for the general club list instead of a name search; both use
        // the same parameters and response handler.
        DataModelRequest request = (!string.IsNullOrEmpty(clubName)) ?
            socialService.ActionSearchClub_1(parameters, responseHandler)
            : socialService.ActionGetClubList_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            List<string> errorMsgs = new List<string>();
            tempCallBack(LoadingStatus.FAIL, null);
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetClubByName", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Fetches one club by id into a fresh _ClubList keyed by ClubId, so success always passes a
    /// one-element list. A null body or a "msg" key reports FAIL with an empty list, while a
    /// request error reports FAIL with null.
    /// </summary>
    public void GetClubById(string clubId, Action<LoadingStatus, List<ClubInfo>> callback)
    {
        this._ClubList = new Dictionary<string, ClubInfo>();
        Action<LoadingStatus, List<ClubInfo>> tempCallBack = callback;
        string tempClubId = clubId;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            if (jsonData == null)
            {
                tempCallBack(LoadingStatus.FAIL, new List<ClubInfo>());
                return;
            }
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            if (msg.ContainsKey("msg"))
            {
                tempCallBack(LoadingStatus.FAIL, new List<ClubInfo>());
                return;
            }
            // Unlike GetMyClub, the raw values go straight to GetClubInfo without DecodeHtmlChars,
            // so only the display name and description are unescaped.
            ClubInfo clubInfo = this.GetClubInfo(msg);
            this._ClubList[clubInfo.ClubId] = clubInfo;
            tempCallBack(LoadingStatus.SUCCESS, this._ClubList.Select<KeyValuePair<string, ClubInfo>, ClubInfo>(x => x.Value).ToList<ClubInfo>());
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubId"] = tempClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionGetClubInfo_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, null);
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetClubById", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Loads the member list for a club and publishes it through MyClubMemberList. The callback may
    /// be null, as GetMyClub passes, so every call to it is guarded.
    /// </summary>
    public void GetClubMemberByClubId(string clubId, Action<LoadingStatus, List<UserProfile>> callback)
    {
        Action<LoadingStatus, List<UserProfile>> tempCallBack = callback;
        string tempClubId = clubId;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            List<UserProfile> members = new List<UserProfile>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
                if (dictionaryEntry.Value is ArrayList)
                {
                    ArrayList arrayList = dictionaryEntry.Value as ArrayList;
                    // An empty member array reports EMPTY and returns before MyClubMemberList is
                    // assigned, so the previously published members stay in place.
                    if (arrayList.Count == 0)
                    {
                        if (tempCallBack != null)
                        {
                            tempCallBack(LoadingStatus.EMPTY, new List<UserProfile>());
                        }
                        return;
                    }
                    foreach (object record in arrayList)
                    {
                        // Each array element must be a Hashtable; its fields are flattened into a
                        // new dictionary that the UserProfile constructor reads.
                        msg = new Dictionary<string, string>();
                        foreach (DictionaryEntry field in (record as Hashtable))
                        {
                            msg.Add(field.Key.ToString(), field.Value.ToString());
                        }
                        members.Add(new UserProfile(msg));
                    }
                    // OrderBy sorts ascending by club_position and is stable, so members with the
                    // same position keep the server's order.
                    members = members.OrderBy(x => x.club_position).ToList<UserProfile>();
                }
            }
            // A response with no array at all still reaches here and publishes an empty list with
            // SUCCESS.
            this.MyClubMemberList = members;
            if (tempCallBack != null)
            {
                tempCallBack(LoadingStatus.SUCCESS, members);
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubId"] = tempClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionGetClubMemberList_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            List<string> errorMsgs = new List<string>();
            if (tempCallBack != null)
            {
                tempCallBack(LoadingStatus.FAIL, new List<UserProfile>());
            }
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetClubMemberByClubId", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Loads pending join requests for a club into MyClubRequestList in server order, with no
    /// sorting. Unlike the member fetch, an empty array still publishes an empty list before
    /// reporting EMPTY; the callback may be null.
    /// </summary>
    public void GetClubRequestByClubId(string clubId, Action<LoadingStatus, List<UserProfile>> callback)
    {
        Action<LoadingStatus, List<UserProfile>> tempCallBack = callback;
        string tempClubId = clubId;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            List<UserProfile> requests = new List<UserProfile>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
                if (dictionaryEntry.Value is ArrayList)
                {
                    ArrayList arrayList = dictionaryEntry.Value as ArrayList;
                    if (arrayList.Count == 0)
                    {
                        this.MyClubRequestList = requests;
                        if (tempCallBack != null)
                        {
                            tempCallBack(LoadingStatus.EMPTY, new List<UserProfile>());
                        }
                        return;
                    }
                    foreach (object record in arrayList)
                    {
                        msg = new Dictionary<string, string>();
                        foreach (DictionaryEntry field in (record as Hashtable))
                        {
                            msg.Add(field.Key.ToString(), field.Value.ToString());
                        }
                        requests.Add(new UserProfile(msg));
                    }
                }
            }
            GameController.Instance.LogWarning("Finish rquest: " + requests.Count);
            this.MyClubRequestList = requests;
            if (tempCallBack != null)
            {
                tempCallBack(LoadingStatus.SUCCESS, requests);
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubId"] = tempClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionGetClubPendingUserList_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            List<string> errorMsgs = new List<string>();
            if (tempCallBack != null)
            {
                tempCallBack(LoadingStatus.FAIL, new List<UserProfile>());
            }
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetClubRequestByClubId", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Sends a create request for a club named clubName on behalf of targetProfile.user_id. The
    /// name is trimmed and then percent-escaped for the request. The returned string is always
    /// empty; the result arrives through the callback, and neither ClubStatus nor MyClubInfo is
    /// changed here.
    /// </summary>
    public string CreateClub(UserProfile targetProfile, string clubName, Action<LoadingStatus, string> callback)
    {
        GameController.Instance.LogError("create club!!!");
        string errorMessage = string.Empty;
        Action<LoadingStatus, string> tempCallBack = callback;
        UserProfile myProfile = targetProfile;
        clubName = clubName.Trim();
        string tempClubName = Uri.EscapeDataString(clubName);
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            GameController.Instance.LogError("delegate come back");
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                GameController.Instance.LogWarning(dictionaryEntry.Key + "::" + dictionaryEntry.Value.ToString());
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            foreach (KeyValuePair<string, string> keyValuePair in msg)
            {
                GameController.Instance.LogWarning(keyValuePair.Key.ToString() + ":" + keyValuePair.Value.ToString());
            }
            // Any response without a "fail" key counts as success and passes an empty message;
            // with one, its text is handed to the caller.
            if (msg.ContainsKey("fail"))
            {
                tempCallBack(LoadingStatus.FAIL, msg["fail"]);
            }
            else
            {
                tempCallBack(LoadingStatus.SUCCESS, string.Empty);
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["userId"] = myProfile.user_id;
        parameters["clubName"] = tempClubName;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionCreateClub_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, "fail to create");
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("CreateClub", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
        return errorMessage;
    }

    /// <summary>
    /// Marks the club as cancelled and stamps the current game time, which starts the cooldown that
    /// CanRequestJoinClub checks.
    /// </summary>
    public void CancelJoinClub(ClubInfo clubInfo)
    {
        clubInfo.CancelJoinClub = true;
        this.JoinClubTimeLimit.Add(clubInfo.ClubId, GameController.Instance.UserDataService.GameTime);
    }

    /// <summary>
    /// Enforces the rejoin cooldown per club id, with the length read from the
    /// LastRequestJoinClubTime general config and parsed with int.Parse on every call. Example:
    /// cancelled at game time 100 with a config of "60": at 150 the gap is 50, so it returns false
    /// and the flag stays set; at 160 the gap is 60, so the entry is removed, the flag cleared and
    /// true returned.
    /// </summary>
    public bool CanRequestJoinClub(ClubInfo clubInfo, float gameTime)
    {
        // With no cooldowns recorded at all, every club may be requested without touching the
        // config.
        if (this.JoinClubTimeLimit.Count == 0) return true;
        if (this.JoinClubTimeLimit.ContainsKey(clubInfo.ClubId))
        {
            float time = this.JoinClubTimeLimit[clubInfo.ClubId];
            if (gameTime - time >= int.Parse(GameController.Instance.UserDataService.GetGeneralConfigValue(GeneralConfigType.LastRequestJoinClubTime)))
            {
                this.JoinClubTimeLimit.Remove(clubInfo.ClubId);
                clubInfo.CancelJoinClub = false;
                return true;
            }
            clubInfo.CancelJoinClub = true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sends a join request for targetProfile to clubInfo.ClubId and returns an empty string at
    /// once. A "failure" key yields FAIL with its text. Otherwise a "success" key must be present,
    /// or the indexer throws KeyNotFoundException and the club id save below is never queued.
    /// </summary>
    public string RequestJoinClub(UserProfile targetProfile, ClubInfo clubInfo, Action<LoadingStatus, UserProfile, string> callback)
    {
        string errorMessage = string.Empty;
        Action<LoadingStatus, UserProfile, string> tempCallBack = callback;
        UserProfile tempProfile = targetProfile;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                Debug.LogError(dictionaryEntry.Key + "::" + dictionaryEntry.Value.ToString());
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            if (msg.ContainsKey("failure"))
            {
                tempCallBack(LoadingStatus.FAIL, tempProfile, msg["failure"]);
            }
            else
            {
                tempCallBack(LoadingStatus.SUCCESS, tempProfile, msg["success"]);
            }
            // Queued after either outcome, so the stored club id is rewritten on the main thread
            // whether or not the request was accepted.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                SaveClubId();
            });
        };
        GameController.Instance.LogWarning(string.Format("club: {0}, user: {1}", clubInfo.ClubId, tempProfile.user_id));
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["userId"] = tempProfile.user_id;
        parameters["clubId"] = clubInfo.ClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionRequestJoinClub_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            // On a request error the callback receives a null profile and a fixed message instead
            // of the profile that was sent.
            tempCallBack(LoadingStatus.FAIL, null, "Sorry it didn't work this time - please try again later.");
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("RequestJoinClub", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
        return errorMessage;
    }

    /// <summary>
    /// Adds targetProfile to the club currently held in MyClubInfo with the position "Member". The
    /// raw Hashtable is checked rather than msg; Hashtable returns null for a missing key, so a
    /// reply with neither "fail" nor "success" throws NullReferenceException on ToString.
    /// </summary>
    public string JoinClub(UserProfile targetProfile, Action<LoadingStatus, UserProfile, string> callback)
    {
        string errorMessage = string.Empty;
        Action<LoadingStatus, UserProfile, string> tempCallBack = callback;
        UserProfile tempProfile = targetProfile;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            if (jsonData.ContainsKey("fail"))
            {
                tempCallBack(LoadingStatus.FAIL, tempProfile, jsonData["fail"].ToString());
            }
            else
            {
                tempCallBack(LoadingStatus.SUCCESS, tempProfile, jsonData["success"].ToString());
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["userId"] = tempProfile.user_id;
        parameters["clubId"] = this.MyClubInfo.ClubId;
        parameters["position"] = "Member";
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionJoinClub_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, null, "Sorry it didn't work this time - please try again later.");
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("JoinClub", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
        return errorMessage;
    }

    /// <summary>
    /// Rejects targetProfile's request for clubInfo. The guard stops the local player from being
    /// rejected from their own club and fails synchronously without sending anything. Any server
    /// reply is reported as SUCCESS regardless of its content.
    /// </summary>
    public string RejectJoinClub(UserProfile targetProfile, ClubInfo clubInfo, Action<LoadingStatus, UserProfile> callback)
    {
        string errorMessage = string.Empty;
        Action<LoadingStatus, UserProfile> tempCallBack = callback;
        UserProfile tempProfile = targetProfile;
        SocialWebService socialService = new SocialWebService();
        if (targetProfile.user_id == DynamoDBService.MyUserProfile.user_id && DynamoDBService.MyUserProfile.club_id == clubInfo.ClubId)
        {
            tempCallBack(LoadingStatus.FAIL, targetProfile);
            return errorMessage;
        }
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            tempCallBack(LoadingStatus.SUCCESS, tempProfile);
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["userId"] = tempProfile.user_id;
        parameters["clubId"] = clubInfo.ClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionRejectJoinClub_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, null);
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("RejectJoinClub", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
        return errorMessage;
    }

    /// <summary>
    /// Removes targetProfile from its club, either by the player leaving or by another member being
    /// kicked. The reply handler is built first but is only used if the guard below lets the
    /// request through.
    /// </summary>
    public void LeaveClub(UserProfile targetProfile, Action<LoadingStatus, UserProfile> callback)
    {
        GameController.Instance.LogError("leave club!!!");
        Action<LoadingStatus, UserProfile> tempCallBack = callback;
        UserProfile tempProfile = targetProfile;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                GameController.Instance.LogWarning(dictionaryEntry.Key + "::" + dictionaryEntry.Value.ToString());
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            foreach (KeyValuePair<string, string> keyValuePair in msg)
            {
                GameController.Instance.LogWarning(keyValuePair.Key.ToString() + ":" + keyValuePair.Value.ToString());
            }
            // A reply holding a "0" key is a failure. Any other reply is success, and then the
            // stored club id is set to "none" on the main thread, so PerferenceClubID reads back
            // empty.
            if (msg.ContainsKey("0"))
            {
                tempCallBack(LoadingStatus.FAIL, tempProfile);
            }
            else
            {
                tempCallBack(LoadingStatus.SUCCESS, tempProfile);
                UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
                {
                    this.SaveClubId("none");
                });
            }
        };
        GameController.Instance.LogWarning(string.Format("leave club : {0} , {1} , {2} ,{3} ", new object[]
        {
        tempProfile.user_id,
        tempProfile.club_id,
        tempProfile.club_position,
        tempProfile.user_id != DynamoDBService.MyUserProfile.user_id
        }));
        // A leader (compared case-insensitively) cannot leave while others remain. With ClubMember
        // "3" the call fails locally; with "1" the request is sent. int.Parse runs only when the
        // first two conditions hold, and throws if ClubMember is not numeric.
        if (DynamoDBService.MyUserProfile.user_id == targetProfile.user_id && DynamoDBService.MyUserProfile.club_position.ToLower() == "leader"
            && int.Parse(this.MyClubInfo.ClubMember) > 1)
        {
            tempCallBack(LoadingStatus.FAIL, tempProfile);
            return;
        }
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["userId"] = tempProfile.user_id;
        parameters["clubId"] = tempProfile.club_id;
        parameters["clubPosition"] = tempProfile.club_position;
        // "1" marks a kick of someone other than the local player and "0" the player leaving on
        // their own.
        parameters["isKicked"] = tempProfile.user_id != DynamoDBService.MyUserProfile.user_id ? "1" : "0";
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionLeaveClub_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, tempProfile);
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("LeaveClub", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Sends edited club details and hands the same ClubInfo object back in the callback. The
    /// object is changed in place before sending: an empty description becomes "none", and line
    /// breaks are removed from the display name. Text fields are percent-escaped, and a reply with
    /// a "fail" key reports FAIL.
    /// </summary>
    public void UpdateClubInfo(ClubInfo info, Action<LoadingStatus, ClubInfo> callback)
    {
        Action<LoadingStatus, ClubInfo> tempCallBack = callback;
        ClubInfo tempInfo = info;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            Dictionary<string, string> msg = new Dictionary<string, string>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                msg.Add(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
            }
            if (msg.ContainsKey("fail"))
            {
                tempCallBack(LoadingStatus.FAIL, tempInfo);
            }
            else
            {
                tempCallBack(LoadingStatus.SUCCESS, tempInfo);
            }
        };
        tempInfo.ClubDescription = !string.IsNullOrEmpty(tempInfo.ClubDescription) ? tempInfo.ClubDescription : "none";
        // Removes "\r\n", a lone "\r" and a lone "\n", e.g. "Red\r\nFox\nClub" becomes
        // "RedFoxClub".
        tempInfo.ClubDisplayName = Regex.Replace(tempInfo.ClubDisplayName, "\\r\\n?|\\n", string.Empty);
        DataModelRequest request = socialService.ActionUpdateClubInfo("omg", tempInfo.ClubId, Uri.EscapeDataString(tempInfo.ClubDisplayName), Uri.EscapeDataString(tempInfo.ClubDescription), tempInfo.ClubPoint,
            this.Platform.ToString(), EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, null);
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("UpdateClubInfo", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Sends a position change between the two profiles through ActionChangeClubPosition_1. The
    /// response handler below calls the callback once per non-null entry, so a reply with several
    /// entries produces several callbacks.
    /// </summary>
    public void MakeLeader(UserProfile leaderProfile, UserProfile memberProfile, Action<LoadingStatus, string> callback)
    {
        Action<LoadingStatus, string> tempCallBack = callback;
        SocialWebService socialService = new SocialWebService();
        var leaderClubPosition = "Leader";
        var memberClubPosition = "member";

        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                if (dictionaryEntry.Value == null) continue;
                // Only an entry keyed "success" reports SUCCESS, passing its value; any other
                // non-null entry reports FAIL with a fixed message.
                var isSuccess = dictionaryEntry.Key.ToString().Equals("success");
                if (isSuccess)
                {
                    tempCallBack(LoadingStatus.SUCCESS, dictionaryEntry.Value.ToString());
                }
                else
                {
                    tempCallBack(LoadingStatus.FAIL, "Sorry it didn't work this time - please try again later.");
                }
            }
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["leaderUserId"] = leaderProfile.user_id;
        parameters["memberUserId"] = memberProfile.user_id;
        parameters["leaderClubPosition"] = memberClubPosition;
        parameters["memberClubPosition"] = leaderClubPosition;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionChangeClubPosition_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            tempCallBack(LoadingStatus.FAIL, "Sorry it didn't work this time - please try again later.");
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("MakeLeader", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }

    /// <summary>
    /// Loads a club's chat history into History, one ChatInfo per array element built from the
    /// element's ToString().
    /// </summary>
    public void GetClubChatHistory(string clubId, Action<LoadingStatus, List<ChatInfo>> callBack)
    {
        Action<LoadingStatus, List<ChatInfo>> tempCallBack = callBack;
        string tempClubId = clubId;
        SocialWebService socialService = new SocialWebService();
        EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler responseHandler = delegate(JsonResponse jsonResponse, DataModelRequest dataModelRequest)
        {
            Hashtable jsonData = jsonResponse.GetJsonData();
            // History is replaced at the start of each reply, which raises PropertyChanged with an
            // empty list. Later Add calls fill it without further notifications.
            this.History = new List<ChatInfo>();
            foreach (DictionaryEntry dictionaryEntry in jsonData)
            {
                if (dictionaryEntry.Value == null) continue;
                if (dictionaryEntry.Value is ArrayList)
                {
                    ArrayList arrayList = dictionaryEntry.Value as ArrayList;
                    // An empty array reports EMPTY with the live History list, which is empty at
                    // that point.
                    if (arrayList.Count == 0)
                    {
                        tempCallBack(LoadingStatus.EMPTY, this.History);
                        return;
                    }
                    foreach (object chatLine in arrayList)
                    {
                        this.History.Add(new ChatInfo(chatLine.ToString()));
                    }
                }
            }
            // SUCCESS passes a copy made with ToList, so the caller's list and History can change
            // independently; EMPTY and FAIL pass History itself.
            tempCallBack(LoadingStatus.SUCCESS, this.History.ToList<ChatInfo>());
        };
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
        parameters["clubId"] = tempClubId;
        parameters["platform"] = BuildPlatform.GetCurrentPlatform(true).ToString();
        parameters["gameVersion"] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        DataModelRequest request = socialService.ActionGetChatRoomHistory_1(parameters, responseHandler);
        request.SetTimeOut = true;
        request.ErrorHandler = delegate(Exception[] exceptions)
        {
            // On a request error the callback gets the existing History, either the previous
            // result or the initial empty list, rather than null.
            tempCallBack(LoadingStatus.FAIL, this.History);
            List<string> errorMsgs = new List<string>();
            foreach (Exception exception in exceptions)
            {
                Debug.LogError("fuck you init has exception:" + exception);
                errorMsgs.Add(exception.ToString());
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
                StatisticsService stat = Mvx.Resolve<StatisticsService>();
                stat.LogSocialErrorMsg("GetClubChatHistory", errorMsgs.ToArray());
            });
        };
        request.Priority(DataModelRequest.RequestPriority.High).Commit();
    }
}
