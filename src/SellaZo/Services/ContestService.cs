/*
 * Keeps the device-side state of timed contests: the brand's contest catalog and the user's entry
 * rows from the local SQLite tables, several id lists and counters kept in Preferences, and an
 * estimate of the server clock. InitUpdate syncs with the contest web service: it reads the server
 * time, finished contest ids, voting and blacklist data, and entry rows, which are written in one
 * transaction. The list getters then filter the cached catalog against ServerTime and the user's
 * level. Submit, vote, top-ten and reward calls each build a Conditions set, commit a
 * high-priority request and hand results to callbacks, mostly through UIThreadDispatcher. Rewards
 * are paid from the rank-based score of GetScore, after which the entry is marked rewarded.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using EvdaFen.IO;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Threading;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Services.SaveToGallery;
using EvdaFen.WebService.Social;
using Cirrious.CrossCore;
using MvxNotifyPropertyChanged = Cirrious.MvvmCross.ViewModels.MvxNotifyPropertyChanged;
using SystemInfo = EvdaFen.SystemInfo;
using SellaZo.Models.DB;
using SellaZo.WebService;
using Amib.Threading;
using SQLite;

namespace SellaZo.Services
{
    /// <summary>
    /// Extends MvxNotifyPropertyChanged so that IsContestServiceReady can raise a change
    /// notification. Other code in this class reaches the running instance through
    /// GameController.Instance.ContestService.
    /// </summary>
    public class ContestService : MvxNotifyPropertyChanged
    {
        public List<SellaZo.Models.DB.Contest> CheatContestList = new List<SellaZo.Models.DB.Contest>();
        public enum EntryLockedType
        {
            None,
            System,
            Accessory,
        }

        /// <summary>
        /// Both stay null until their property is first read, and the property then fills them from
        /// Preferences. Null means "not loaded yet", not "empty".
        /// </summary>
        List<int> _contestSelectedIdList = null;
        List<int> _contestShowedIdList = null;

        UserDataService _userDataService;

        /// <summary>
        /// Starts as a zero TimeSpan. MaxDressupObjCountdownTime lifts it to 30 days on first read
        /// and returns that value from then on.
        /// </summary>
        TimeSpan _maxDressupObjCountdownTime;
        TimeSpan _zeroTime;

        /// <summary>
        /// Both maps stay null until their property first runs a table read. Each is keyed by
        /// ContestId.
        /// </summary>
        Dictionary<int, SellaZo.Models.DB.Contest> _contestDictionary = null;
        Dictionary<int, SellaZo.Models.DB.UserContest> _userContestDictionary = null;
        /// <summary>
        /// Filled once from the GlobalGroup table by GlobalGroupTypeList.
        /// </summary>
        List<GlobalGroup> _GlobalGroupList = null;

        /// <summary>
        /// Unix epoch, used to turn SocialServerTime into whole seconds for the pre-sync clock.
        /// </summary>
        static readonly DateTime Epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Static and seeded with the device UTC time when the type loads. ServerTime falls back to
        /// it while Inited is false.
        /// </summary>
        public static DateTime SocialServerTime = DateTime.UtcNow;
        /// <summary>
        /// Set from the success flag of the last InitUpdate response. It decides which clock
        /// ServerTime uses.
        /// </summary>
        public bool Inited = false;
        /// <summary>
        /// Unix seconds from the last server_timestamp. ServerTime adds the game time elapsed since
        /// _lastRunTime, which StartTimer records.
        /// </summary>
        int _serverTimeStamp = 0;
        float _runTime = 0.0f;
        float _lastRunTime = 0.0f;
        /// <summary>
        /// -1 means the value has not been read from Preferences yet. The
        /// FinishedContestLatestUpdate getter replaces it with the saved value, or with 0.
        /// </summary>
        int _finishedContestLatestUpdate = -1;

        /// <summary>
        /// Raw voting_list array from InitUpdate. GetVoteList reads contest_id, final_round_started
        /// and average_voted_count from each entry, which must be a Hashtable.
        /// </summary>
        public ArrayList VotingContestData = null;
        /// <summary>
        /// Array of contest ids from blacklist_contest_data. GetVoteList uses it to set
        /// IsBlackListed on the cached Contest objects.
        /// </summary>
        public ArrayList BlackListContestData = null;
        /// <summary>
        /// _finishedContestIdList is loaded lazily from Preferences. The two lists after it are
        /// built from it and set back to null by InitUpdate whenever new finished ids arrive, so
        /// that they rebuild on their next read.
        /// </summary>
        List<int> _finishedContestIdList = null;
        List<Contest> _allFinishContestList = null;
        List<Contest> _joinedFinishContest = null;
        List<string> UnusedContestImagePathList = new List<string>();

        /// <summary>
        /// Plain holder for the data a contest result or winner popup needs. This class only
        /// creates the two queues that carry it.
        /// </summary>
        public class ResultPopupData
        {
            public SellaZo.Models.DB.Contest Contest;
            public SellaZo.Models.DB.UserContest UserContest;
			public TopTenData WinnerData;
            public SellaZo.Models.DB.Item RewardItem;
            public byte[] UserSubmittedImageRaw;
            public byte[] WinnerImageRaw;

            public int Score;
            public bool IsGemRewarded;
            public bool IsCoinRewarded;
            public bool IsItemRewarded;
        }

        public List<ResultPopupData> ContestResultPopupDataQueue = new List<ResultPopupData>();
        public List<ResultPopupData> ContestWinneropupDataQueue = new List<ResultPopupData>();


        /// <summary>
        /// One row of a contest's top-ten. It is built from server JSON, saved to Preferences as a
        /// Hashtable, and rebuilt from that Hashtable later.
        /// </summary>
        public class TopTenData
        {
            public int Rank;
            public int Score;
            public string ImagePath;
            public int RecordId;
            public string Meta;

            public TopTenData()
            {
            }

            /// <summary>
            /// The server sends numbers as strings, so they go through TryParse; a missing key or a
            /// failed parse leaves 0. Score is always recomputed from Rank. With no rank,
            /// GetScore(0, 50, 40) gives 100 - 60*0/50 = 100, which is capped to 99.
            /// </summary>
            public void InitFromServer(Hashtable data, int totalUser, int baseScore)
            {
                if (data.ContainsKey("record_id"))
                    int.TryParse(data["record_id"] as string, out RecordId);
                if (data.ContainsKey("image_path"))
                    ImagePath = data["image_path"] as string;
                if (data.ContainsKey("meta"))
                    Meta = data["meta"] as string;
                if (data.ContainsKey("rank"))
                    int.TryParse(data["rank"] as string, out Rank);
                Score = ContestService.GetScore(Rank, totalUser, baseScore);
            }

            /// <summary>
            /// Reads the shape written by GetHashtableToSave. There the values are boxed ints, so
            /// Convert.ToInt32 is used instead of string parsing, and the saved Score is taken
            /// as-is rather than recomputed.
            /// </summary>
            public void InitFromPref(Hashtable data)
            {
                if (data.ContainsKey("record_id"))
                    RecordId = Convert.ToInt32(data["record_id"]);
                if (data.ContainsKey("rank"))
                    Rank = Convert.ToInt32(data["rank"]);
                if (data.ContainsKey("score"))
                    Score = Convert.ToInt32(data["score"]);
                if (data.ContainsKey("image_path"))
                    ImagePath = data["image_path"] as string;
                if (data.ContainsKey("meta"))
                    Meta = data["meta"] as string;
            }

            /// <summary>
            /// The key names must match InitFromPref exactly, or saved rows load back with default
            /// values.
            /// </summary>
            public Hashtable GetHashtableToSave()
            {
                Hashtable data = new Hashtable();
                data.Add("record_id", RecordId);
                data.Add("rank", Rank);
                data.Add("score", Score);
                data.Add("image_path", ImagePath);
                data.Add("meta", Meta);
                return data;
            }
        }

		/// <summary>
		/// Per-contest top-ten lists held in memory. Once GetTopTenList has stored a contest here,
		/// it returns this list without rereading Preferences.
		/// </summary>
		Dictionary<int, List<TopTenData>> _topTenDictionary = new Dictionary<int, List<TopTenData>>();
        /// <summary>
        /// Contest id → (user id → display name), filled asynchronously by
        /// GetUserProfileNameByUserIds.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> TopTenUserIdByContestId = new Dictionary<int, Dictionary<string, string>>();
        /// <summary>
        /// Construction prunes old contest images, bracketed by a profiling mark. On the days that
        /// method proceeds, it reads ContestDictionary, which loads the contest table during
        /// construction.
        /// </summary>
        public ContestService(UserDataService userDataService)
        {
            _userDataService = userDataService;

            GameController.Instance.StartProfile("Contest Images!!!!!!!!!!!!!!!!!!!!!");

            RemoveUnusedContestImages();
            GameController.Instance.EndProfile("Contest Images!!!!!!!!!!!!!!!!!!!!!");
        }

        /// <summary>
        /// Loaded once from the contest_selected_list preference. Stored elements are objects, so
        /// each goes through Convert.ToInt32. Later changes live only in memory until
        /// SaveContestSelectedIdList is called.
        /// </summary>
        public List<int> ContestSelectedIdList
        {
            get
            {
                if (_contestSelectedIdList == null)
                {
                    _contestSelectedIdList = new List<int>();
                    ArrayList temp = Preferences.Instance.GetArrayList("contest_selected_list");
                    if (temp != null)
                    {
                        foreach(object id in temp)
                           _contestSelectedIdList.Add( Convert.ToInt32(id) );
                    }
                }
                return _contestSelectedIdList;
            }
        }

        /// <summary>
        /// Reading the property first makes sure the backing list is loaded before the field is
        /// used. The Contains check keeps ids unique.
        /// </summary>
        public void AddContestSelectedId(int ContestId)
        {
            if (!ContestSelectedIdList.Contains(ContestId))
                _contestSelectedIdList.Add(ContestId);
        }

        /// <summary>
        /// Copies the whole list into an ArrayList, stores it and flushes Preferences at once.
        /// </summary>
        public void SaveContestSelectedIdList()
        {
            ArrayList temp = new ArrayList(ContestSelectedIdList);
            Preferences.Instance.SetArrayList("contest_selected_list", temp);
            Preferences.Instance.Save();
        }

        /// <summary>
        /// Same lazy load as ContestSelectedIdList, under the contest_showed_list key.
        /// </summary>
        public List<int> ContestShowedIdList
        {
            get
            {
                if (_contestShowedIdList == null)
                {
                    _contestShowedIdList = new List<int>();
                    ArrayList temp = Preferences.Instance.GetArrayList("contest_showed_list");
                    if (temp != null)
                    {
                        foreach(object id in temp)
                           _contestShowedIdList.Add( Convert.ToInt32(id) );
                    }
                }
                return _contestShowedIdList;
            }
        }
        /// <summary>
        /// Loads through the property, then adds the id only if it is not present yet. Nothing is
        /// saved until SaveContestShowedIdList runs.
        /// </summary>
        public void AddContestShowedId(int ContestId)
        {
            if (!ContestShowedIdList.Contains(ContestId))
                _contestShowedIdList.Add(ContestId);
        }
        /// <summary>
        /// Writes the full showed list and flushes Preferences.
        /// </summary>
        public void SaveContestShowedIdList()
        {
            ArrayList temp = new ArrayList(ContestShowedIdList);
            Preferences.Instance.SetArrayList("contest_showed_list", temp);
            Preferences.Instance.Save();
        }

        /// <summary>
        /// Shared static pool for the image downloads of LoadImageAsyncEnumerator. It is built on
        /// first use with 1 to 4 lowest-priority workers that idle out after 10000 ms. Exceptions
        /// thrown by work items are routed to Debug.LogException.
        /// </summary>
        static Amib.Threading.SmartThreadPool _stp = null;
        static Amib.Threading.SmartThreadPool STP
        {
            get
            {
                if (_stp == null)
                {
                    STPStartInfo stpInfo = new STPStartInfo();
                    stpInfo.IdleTimeout = 10000;
                    stpInfo.MaxWorkerThreads = 4;
                    stpInfo.MinWorkerThreads = 1;
                    stpInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
                    _stp = new Amib.Threading.SmartThreadPool(stpInfo);
                    _stp.ExceptionDelegate += (Debug.LogException);
                }
                return _stp;
            }
        }

        /// <summary>
        /// Remaining cooldown since the item was last submitted, measured against the local clock.
        /// For example, a last submit 10 days ago leaves 30 - 10 = 20 days. At 30 days or more, or
        /// for a null item, the result is zero.
        /// </summary>
        public TimeSpan DressupObjectTimeRemaining(UserUnlockItem item)
        {
            if(item != null)
            {
                var lastUseTime = DateTime.Now - item.LastSubmitedGameTime;
                if(lastUseTime.TotalDays < GameController.Instance.ContestService.MaxDressupObjCountdownTime.TotalDays)
                {
                    return MaxDressupObjCountdownTime - lastUseTime;
                }
                return ZeroTime;
            }   
            return ZeroTime;
        }

        /// <summary>
        /// Lazily pinned to 30 days: any stored value under 30 days is replaced on read. The
        /// cooldown length is therefore 30 days in practice.
        /// </summary>
        public TimeSpan MaxDressupObjCountdownTime
        {
            get
            {
                if(_maxDressupObjCountdownTime.TotalDays < 30)
                {
                    _maxDressupObjCountdownTime = new TimeSpan(30, 0 , 0 , 0);
                }
                return _maxDressupObjCountdownTime;
            }
        }

        /// <summary>
        /// Returns a fresh zero span on every read.
        /// </summary>
        public TimeSpan ZeroTime
        {
            get{ return new TimeSpan(0,0,0,0);
            }
        }
                              

		/// <summary>
		/// Built once, holding only the rows of the contest table whose brand equals GetBrand(). If
		/// two rows share a ContestId, the later one replaces the earlier in the map.
		/// </summary>
		public Dictionary<int, SellaZo.Models.DB.Contest> ContestDictionary
		{
            get
			{
				if (_contestDictionary == null)
				{
					_contestDictionary = new Dictionary<int, SellaZo.Models.DB.Contest>();

					var query = string.Format("SELECT * FROM contest WHERE brand = '{0}';",GetBrand());
					List<SellaZo.Models.DB.Contest> temp = _userDataService.GetContestbyQuery(query);
					foreach (SellaZo.Models.DB.Contest c in temp)
					{
						_contestDictionary[c.ContestId] = c;
					}
				}
				return _contestDictionary;
			}
		}

		/// <summary>
		/// All UserContest rows, keyed by ContestId. Enumerable.ToDictionary throws if the table
		/// holds two rows with the same ContestId.
		/// </summary>
		public Dictionary<int, SellaZo.Models.DB.UserContest> UserContestDictionary
		{
			get
			{
				if (_userContestDictionary == null)
				{
					_userContestDictionary = _userDataService.GetUserContestTable().ToDictionary(x => x.ContestId);
				}
				return _userContestDictionary;
			}
		}

		/// <summary>
		/// Materializes the GlobalGroup table on first read and keeps that list for the life of the
		/// service.
		/// </summary>
		public List<SellaZo.Models.DB.GlobalGroup> GlobalGroupTypeList
		{
			get
			{
				if (_GlobalGroupList == null)
				{
				_GlobalGroupList = GetGlobalGroupTable().ToList();
				}
				return _GlobalGroupList;
			}
		}

		/// <summary>
		/// Returns a lazy SQLite query on the shared connection; the rows are read when it is
		/// enumerated.
		/// </summary>
		public SQLite.ITableQuery<SellaZo.Models.DB.GlobalGroup> GetGlobalGroupTable()
		{
			return GameController.Instance.UserDataService.Connection.Table<SellaZo.Models.DB.GlobalGroup>();
		}


        /// <summary>
        /// StartTimer runs before the sum is taken, so _lastRunTime equals the current game time
        /// and the added term is zero. The result is SocialServerTime in Unix seconds; for example,
        /// epoch + 1000 s gives 1000. Reading it also resets the timer that ServerTime uses after
        /// sync.
        /// </summary>
        int _soicalServerTimestamp { 
            get {
                var timespan = Convert.ToDateTime(SocialServerTime) - Epoch;
                StartTimer();
                return (int)( timespan.TotalSeconds + GameTime.CurrentGameTime - _lastRunTime);
            }
        }

        /// <summary>
        /// Estimated server Unix time in seconds. After a successful sync it is the last server
        /// timestamp plus the game seconds since StartTimer. For example, a timestamp of 1000 with
        /// StartTimer at game time 50, read at 80, gives 1030, truncated to int.
        /// </summary>
        public int ServerTime
        {
            get
            {
                if(!Inited)
                    return _soicalServerTimestamp;
                return (int)(_serverTimeStamp + GameTime.CurrentGameTime - _lastRunTime);
            }
        }

        /// <summary>
        /// Marks the moment the current base timestamp was taken. Both clock formulas subtract
        /// _lastRunTime from the current game time.
        /// </summary>
        public void StartTimer()
        {
            _lastRunTime = GameTime.CurrentGameTime;
            _runTime = 0;
        }

		/// <summary>
		/// Each of the three connectivity checks calls cb(false, -1) synchronously and returns
		/// before any request is built.
		/// </summary>
		public void InitUpdate(Action<bool, int> cb)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                cb(false, -1);
                return;
            }

            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                cb(false, -1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                cb(false, -1);
                return;
            }
			
            var ws = new ContestSystemWebService();
            
            // The response body is handled inside EnqueueOnMainThread, so every dictionary,
            // Preferences and database change and the final cb run on the main thread.
            var jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                    Hashtable data = jsonResponse.GetJsonData();
                    
                    // success is the "success" string parsed to an int and tested > 0. A missing
                    // or non-numeric value means false.
                    bool success = false;
                    if (data.ContainsKey("success"))
                    {
                        int s = 0;
                        int.TryParse(data["success"] as string, out s);
                        success = s > 0;
                    }
					
                    // A new server timestamp resets the base of ServerTime and restarts the
                    // elapsed-time counter.
                    if (data.ContainsKey("server_timestamp"))
                    {
                        int ts = 0;
                        int.TryParse(data["server_timestamp"] as string, out ts);
                        _serverTimeStamp = ts;
						GameController.Instance.Log(string.Format("ServerTime: {0}",GameController.Instance.GetDateTime(_serverTimeStamp)));
                        StartTimer();
                    }
					
                    if (data.ContainsKey("contest_data"))
                    {
                        Hashtable contestData = data["contest_data"] as Hashtable;
                        if (contestData != null)
                        {
                            if (contestData.ContainsKey("latest_update"))
                            {
                                int lu = 0;
                                int.TryParse(contestData["latest_update"] as string, out lu);
                                // The setter saves only when the value changes. The stored value
                                // is sent back as finishedContestlastUpdate on the next
                                // InitUpdate.
                                FinishedContestLatestUpdate = lu;
                            }
                            
                            if (contestData.ContainsKey("finished_list"))
                            {
                                ArrayList fl = contestData["finished_list"] as ArrayList;
                                if (fl != null && fl.Count > 0)
                                {
                                    // Ids arrive as strings; a failed parse yields 0, which is
                                    // then treated like any other id. Duplicates are skipped.
                                    // After a non-empty list, the ids are saved and both derived
                                    // finished-contest caches are dropped so they rebuild.
                                    foreach (string cid in fl)
                                    {
                                        int id = 0;
                                        int.TryParse(cid, out id);
                                        if (!FinishedContestIdList.Contains(id))
                                            FinishedContestIdList.Add(id);
                                    }
                                    SaveFinishedContestIdList();
                                    _allFinishContestList = null;
                                    _joinedFinishContest = null;
                                }
                            }
                        }
                    }

                    // Voting data and blacklist data each have their own try, so an exception in
                    // one is logged and the handler still goes on to the record data and the
                    // callback.
                    try
                    {
                        if (data.ContainsKey("voting_contest_data"))
                        {
                            Hashtable _votingData = data["voting_contest_data"] as Hashtable;
                            if (_votingData != null && _votingData.ContainsKey("voting_list"))
                            {
                                ArrayList votinglist = _votingData["voting_list"] as ArrayList;
                                // Replaces the previous voting data entirely. It changes only when
                                // voting_list is present.
                                VotingContestData = votinglist;
                            }
                        }

                    }

                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }

                    try
                    {
                        if (data.ContainsKey("blacklist_contest_data"))
                        {
                            ArrayList blackList = data["blacklist_contest_data"] as ArrayList;
                            if (blackList != null)
                            {
                                // Replaced only by a non-null array. An absent key keeps the
                                // blacklist from the earlier sync.
                                BlackListContestData = blackList;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }


                    {
                        // Entry rows are applied inside one SQLite transaction. Each row goes
                        // through UpdateRecordData, which creates a UserContest row or saves the
                        // existing one.
                        if (data.ContainsKey("record_data"))
                        {
                			var recordData = data["record_data"] as ArrayList;
                			if(recordData != null && recordData.Count > 0 && _userDataService != null)
                			{
                                if (_userDataService.Connection != null)
                                {
                                    _userDataService.Connection.RunInTransaction(() =>
                                         {
                                             foreach (var rd in recordData)
                                             {
                                                 UpdateRecordData((Hashtable)rd);
                                             }
                                             return;
                                         }
                                    );
                                }
                                else {
                                    Debug.LogError("_userDataService.Connection is null on Contestserver InitUpdate, cant UpdateRecordData");
                                }
                			}
                        }
                    }

                    // Inited follows the response's success flag. A failed response therefore
                    // switches ServerTime back to the social-time fallback, even if a timestamp
                    // was read.
                    Inited = success;

                    // Success reports 0 as the second value. Failures from the connectivity checks
                    // or the error handler report -1.
                    if (cb != null)
                        cb(success, 0);
                });
            });
            
            // The highest UserLastUpdate among the local entries, or 0 when there are none, is
            // sent as userRecordLatestUpdate. Reading UserContestDictionary here also loads the
            // table before the request goes out.
            int max_update = 0;
            foreach (var uc in UserContestDictionary.Values)
            {
                if (uc.UserLastUpdate > max_update)
                    max_update = uc.UserLastUpdate;
            }

            // Key names, including the spelling device_unqiue_id, are what the service receives.
            // They match the other requests in this class and must stay as written.
            var condition = new DataModel.Conditions();
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("finishedContestlastUpdate", FinishedContestLatestUpdate);
            condition.Add("userRecordLatestUpdate", max_update);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            
            var request = ws.ActionUpdateContest(condition, jsonResponseHandler);
            // Transport failure: each exception is logged, then cb(false, -1) runs on the main
            // thread. Inited and the clock are left unchanged.
            request.ErrorHandler = ((exceptions) => {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                    if (exceptions != null && exceptions.Length > 0)
                    {

                        foreach (var e in exceptions)
                        {
                            Debug.LogError("Contest InitUpdate exception: " + e.ToString());
                        }
                    }
                    if (cb != null)
                        cb(false, -1);
                });
			});
            
            // The request is only sent once Commit is called.
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit(); 
        }
        bool IsEvdafen()
        {
            return EvdaFen.ApplicationDetails.CurrentSkin == global::ApplicationSkin.EvdaFen;
        }

        bool IsZwilitie()
        {
            return EvdaFen.ApplicationDetails.CurrentSkin == global::ApplicationSkin.Evnenor;
        }

        /// <summary>
        /// Returns "evdafen" for the EvdaFen skin and "evnenor" for every other skin value. This
        /// string filters the contest table and is sent with most requests.
        /// </summary>
        string GetBrand()
        {
            return IsEvdafen() ? "evdafen" : "evnenor";
        }
        
        /// <summary>
        /// Constant false, so every request that sends IsBeta sends is_beta = 0. GetVotingList,
        /// Vote and SkipVote put isTop10Vote or isFirstVote into is_beta instead.
        /// </summary>
        public bool IsBeta
        {
			get
			{
                return false;
			}
        }

		/// <summary>
		/// True once the user's level reaches the contest unlock level from UserDataService.
		/// </summary>
		public bool CanJoinContest
        {
			get
			{
                return _userDataService.UserData.UserLevel >= _userDataService.ContestUnlockLevel;
			}
        }
        /// <summary>
        /// Creates or updates the local entry for one server record. A missing, non-numeric or zero
        /// contest_id makes the row be ignored. Each missing field keeps its previous value; for
        /// example, {"contest_id":"12","rewarded":"1"} on an existing entry changes only Rewarded.
        /// </summary>
        void UpdateRecordData(Hashtable data)
        {
            int cid = 0;
            if (!data.ContainsKey("contest_id"))
                return;
            int.TryParse(data["contest_id"] as string, out cid);
            if (cid == 0)
                return;
            
			// GetUserContest returns the same object held in UserContestDictionary, so the edits
			// below are seen by every holder of that reference.
			SellaZo.Models.DB.UserContest uc = GetUserContest(cid);
            bool isCreate = false;
            if (uc == null)
            {
				uc = new SellaZo.Models.DB.UserContest ();
                uc.ContestId = cid;
                isCreate = true;
            }

            if (data.ContainsKey("submitted_count"))
            {
                int sc = 0;
                int.TryParse(data["submitted_count"] as string, out sc);
                uc.SubmittedCount = sc;
            }

            if (data.ContainsKey("submitted_path"))
                uc.SubmittedPath = data["submitted_path"] as string;

            if (data.ContainsKey("rewarded"))
            {
                int r = 0;
                int.TryParse(data["rewarded"] as string, out r);
                uc.Rewarded = r;
            }

            if (data.ContainsKey("server_record_id"))
            {
                int sid = 0;
                int.TryParse(data["server_record_id"] as string, out sid);
                uc.ServerRecordId = sid;
            }

            if (data.ContainsKey("user_last_update"))
            {
                int lu = 0;
                int.TryParse(data["user_last_update"] as string, out lu);
                uc.UserLastUpdate = lu;
            }
            
            if (data.ContainsKey("meta"))
                uc.Meta = data["meta"] as string;

            // A new row is inserted with Create and then registered in the dictionary, so
            // HasJoinContest sees it. An existing row is written back with Save.
            if (isCreate)
            {
                uc.Create();
                if (!UserContestDictionary.ContainsKey(uc.ContestId))
                {
                    UserContestDictionary[uc.ContestId] = uc;                    
                }
            }
            else
                uc.Save();
        }

        /// <summary>
        /// Counts contests that are open now, whose background bundle has been downloaded, whose
        /// UnlockLevel the user has reached, and that the user has not joined yet.
        /// </summary>
        public int GetCanEnterCount()
        {
            var enterList = GetEnterList();

            int result = 0;
            for (int i = 0; i < enterList.Count; ++i)
            {
                if (!GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(enterList[i]))
                    continue;

                if (enterList[i].UnlockLevel > _userDataService.UserData.UserLevel)
                    continue;

                if (HasJoinContest(enterList[i].ContestId))
                    continue;

                result++;
            }

            return result;
        }

        /// <summary>
        /// Null means no local entry exists for that contest.
        /// </summary>
        public SellaZo.Models.DB.UserContest GetUserContest(int contestId)
        {
            if (UserContestDictionary.ContainsKey(contestId))
                return UserContestDictionary[contestId];
            return null;
        }

        /// <summary>
        /// "Joined" means a local UserContest row exists. Those rows come from server record data
        /// through UpdateRecordData.
        /// </summary>
        public bool HasJoinContest(int contestId)
        {
            return (GetUserContest(contestId) != null);
        }

        /// <summary>
        /// The setter saves only when the value changes. The getter loads the saved value once, or
        /// 0 if no key exists.
        /// </summary>
        public int FinishedContestLatestUpdate
        {
            set
            {
                if (_finishedContestLatestUpdate != value)
                {
                    _finishedContestLatestUpdate = value;
                    Preferences.Instance.SetInt("finished_contest_last_update", _finishedContestLatestUpdate);
                    Preferences.Instance.Save();
                }
            }
            get
            {
                if (_finishedContestLatestUpdate < 0)
                {
                    if (Preferences.Instance.HasKey("finished_contest_last_update"))
                        _finishedContestLatestUpdate = Preferences.Instance.GetInt("finished_contest_last_update");
                    else
                        _finishedContestLatestUpdate = 0;
                }
                return _finishedContestLatestUpdate;
            }
        }

        /// <summary>
        /// Lazily loaded from finished_contest_list, with each stored object converted to int.
        /// </summary>
        public List<int> FinishedContestIdList
        {
            get
            {
                if (_finishedContestIdList == null)
                {
                    _finishedContestIdList = new List<int>();
                    ArrayList temp = Preferences.Instance.GetArrayList("finished_contest_list");
                    if (temp != null)
                    {
                        foreach (object id in temp)
                            _finishedContestIdList.Add(Convert.ToInt32(id));
                    }
                }
                return _finishedContestIdList;
            }
        }

		/// <summary>
		/// Adds the id in memory only. Nothing is saved, and the cached AllFinishContestList is not
		/// reset, so an already built list does not include it until it is rebuilt.
		/// </summary>
		public void AddFakeinishedContest(int contestId)
		{
        	if (!FinishedContestIdList.Contains(contestId))
				_finishedContestIdList.Add (contestId);
		}

        /// <summary>
        /// Writes the whole list and flushes Preferences.
        /// </summary>
        void SaveFinishedContestIdList()
        {
            ArrayList temp = new ArrayList(FinishedContestIdList);
            Preferences.Instance.SetArrayList("finished_contest_list", temp);
            Preferences.Instance.Save();
        }

        /// <summary>
        /// First copies the server voting flags onto the cached Contest objects and marks
        /// blacklisted ones, then returns the contests still in voting. Those are contests whose
        /// entry ended before ServerTime, that are not finished, and whose MaxVoteLevel is 0 or at
        /// least the user's level. Any exception is logged and yields an empty list.
        /// </summary>
        public List<SellaZo.Models.DB.Contest> GetVoteList()
        {
			List<SellaZo.Models.DB.Contest> result = new List<SellaZo.Models.DB.Contest>();

            try
            {
                if (VotingContestData != null && VotingContestData.Count > 0)
                {
                    foreach (Hashtable data in VotingContestData)
                    {
                        int cid;
                        // A missing key throws on ToString and lands in the catch below, so the
                        // result stays empty.
                        int.TryParse(data["contest_id"].ToString(), out cid);
						SellaZo.Models.DB.Contest c;
                        ContestDictionary.TryGetValue(cid, out c);
                        if (c != null)
                        {
                            bool isF;
                            // bool.TryParse accepts only the text "true" or "false",
                            // case-insensitive. A value such as "1" leaves isF false.
                            bool.TryParse(data["final_round_started"].ToString(), out isF);
                            c.FinalRoundStarted = isF;

							float avg_ct;
							float.TryParse(data["average_voted_count"].ToString(), out avg_ct);
							c.AverageVotedCount = avg_ct;
                        }
                    }
                }


                // IsBlackListed is only ever set to true in this class. A marked contest therefore
                // stays out of GetAllList and every list built on it for the rest of the session.
                if (BlackListContestData != null && BlackListContestData.Count > 0)
                {
                    foreach (var data in BlackListContestData)
                    {
                        int cid;
                        int.TryParse(data.ToString(), out cid);
						SellaZo.Models.DB.Contest c;
						ContestDictionary.TryGetValue(cid, out c);
						if (c != null)
						{
							c.IsBlackListed = true;
						}
                    }
                }

                var all = GetAllList();
                // For example, MaxVoteLevel 0 lets any level vote, while MaxVoteLevel 10 excludes
                // a user at level 12.
                var temp = all.Where(x => x.EndTimestamp < ServerTime && !FinishedContestIdList.Contains(x.ContestId) && (x.MaxVoteLevel == 0 || _userDataService.UserData.UserLevel <= x.MaxVoteLevel)).ToList();
                result.AddRange(temp);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return result;
        }

		/// <summary>
		/// Every list getter that starts from here shares its blacklist filter.
		/// </summary>
		List<SellaZo.Models.DB.Contest> GetAllList()
		{
			var all = ContestDictionary.Values;
			return all.Where(x => x.IsBlackListed == false).ToList();
		}

        /// <summary>
        /// Uses EndTime against the device's local clock rather than ServerTime.
        /// </summary>
        public List<SellaZo.Models.DB.Contest> GetAllFurtureContestsList()
        {
            List<SellaZo.Models.DB.Contest> result = new List<SellaZo.Models.DB.Contest>();
            var all = GetAllList();
            var temp = all.Where(x=> x.EndTime > System.DateTime.Now).ToList();

            result.AddRange(temp);

            return result;
        }

		/// <summary>
		/// Contests whose entry window contains ServerTime and whose MaxLevel is at least the
		/// user's level plus levelOffset, sorted by UnlockLevel and then by the earliest end. For
		/// example, at level 9 with MaxLevel 10, offset 1 keeps the contest and offset 2 drops it.
		/// Exceptions are logged and give an empty list.
		/// </summary>
		public List<SellaZo.Models.DB.Contest> GetEnterList(int levelOffset=0)
        {
			List<SellaZo.Models.DB.Contest> result = new List<SellaZo.Models.DB.Contest>();
            try
            {
                var userLevelOffseted = _userDataService.UserData.UserLevel + levelOffset;
                var all = GetAllList();
                var temp = all.Where(
					x=>
					x.StartTimestamp < ServerTime && x.EndTimestamp > ServerTime && userLevelOffseted <= x.MaxLevel)
					.OrderBy(x=>x.UnlockLevel).ThenBy(x=>x.EndTimestamp).ToList();
                result.AddRange(temp);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return result;
        }

#region upload and submit pic
		/// <summary>
		/// Resizes to the fashion or boutique snapshot size, encodes the image as JPG and sends it
		/// as base64 with the given record_id. The return value is true once the request is
		/// committed. The outcome reaches cb on the main thread with the returned imagePath, or an
		/// empty string.
		/// </summary>
		public bool UploadImage(Texture2D tex, string record_id, bool isShareOutfit, Action<bool, string> cb)
		{
            Texture2D cur_tex = tex;

            if (isShareOutfit)
            {
                cur_tex = ResizeTexture2D(tex, (int)FashionSnapshotSize.x, (int)FashionSnapshotSize.y);
            }
            else
            {
                cur_tex = ResizeTexture2D(tex, (int)BoutiqueSnapshotSize.x, (int)BoutiqueSnapshotSize.y);
            }
		    byte[] img_bytes = cur_tex.EncodeToJPG();
            
            // ResizeTexture2D may hand back the input itself. Only a newly created texture is
            // unloaded, so the caller's texture is left alone.
            if (cur_tex != tex)
            {
                ScreenCapturer.UnloadTexture(cur_tex);
            }

			var condition = new DataModel.Conditions();

			string img_data_str = Convert.ToBase64String(img_bytes);

			ContestSystemWebService ws = new ContestSystemWebService();

			condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("record_id", record_id);
			condition.Add("image_data", img_data_str);
			condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
			condition.Add("brand", GetBrand());
			condition.Add("is_beta", IsBeta ? 1 : 0);
            condition.Add("meta", string.Empty);

			DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {

				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
				{
					Hashtable data = jsonResponse.GetJsonData();

					bool success = false;
					if (data.ContainsKey("success"))
					{
						int s = 0;
						int.TryParse(data["success"] as string, out s);
						success = s > 0;
					}

					string iamgePath = string.Empty;
					if (data.ContainsKey("imagePath"))
					{
						iamgePath = data["imagePath"] as string;
					}

					// The path is passed on failure too, and stays empty when the response has no
					// imagePath.
					if (success)
					{
						cb(true,iamgePath);
					}
					else
					{
						cb(false,iamgePath);
					}


				});
			});

			var request = ws.ActionUploadShareImage(condition, jsonResponseHandler);
			// Transport errors give cb(false, "") on the main thread, and only when cb is not
			// null.
			request.ErrorHandler = ((exceptions) => {
				foreach (var e in exceptions)
				{

				}
				if (cb != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						cb(false,string.Empty);
					});
				}
			});

			request.Priority(DataModelRequest.RequestPriority.High)
				.Commit();

			return true;
		}

        /// <summary>
        /// Sends a contest entry with the snapshot and, for fashion entries, an outfit meta string.
        /// Keys are checked first but spent only after the server reports success. Error codes: -1
        /// means not enough keys, synchronously; 0 means the server answered; -2 means a transport
        /// error.
        /// </summary>
        public bool SubmitSnapshot(SellaZo.Models.DB.Contest c, Texture2D tex, bool isFashion, Action<bool, int> cb)
        {
            if (!_userDataService.CanSpendKey(c.ReqKey))
            {
                cb(false, -1);
                return false;
            }

            string metaStr = string.Empty;
            string jsonstr = string.Empty;
            string efastr = string.Empty;
            int GemCost = 0;
            int CoinCost = 0;
            // Character id 1 supplies the worn items, the pose and the expression.
            var wornList = _userDataService.GetUserCharacterWornItemList(_userDataService.GetUserCharacterByCharacterId(1)).ToList();

            var pose = _userDataService.GetUserCharacterEquippedPose(_userDataService.GetUserCharacterByCharacterId(1));
            var expression = _userDataService.GetUserCharacterEquippedExpression(_userDataService.GetUserCharacterByCharacterId(1));

            // The meta string is hand-built JSON, with json and solvavo asset-ID lists, optional pose,
            // expression and user_id, and gem and coin totals. ResolveMetaStrintoItemIdBeta parses
            // it by splitting on these key names, so the key order and names must stay in step
            // with that parser.
            if (isFashion)
            {
                // Only worn items that are unlocked and known count. Costs come from the product,
                // or else from the customization entry.
                foreach (var i in wornList)
                {
                    var uu = _userDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), i.ItemId);
                    var item = _userDataService.GetItem(i.ItemId);
                    var product = _userDataService.GetProductByItemId(i.ItemId);
                    var you = _userDataService.GetYouCustomizationByItemId(i.ItemId);
                    if (uu != null && item != null)
                    {
                        if (product != null)
                        {
                            CoinCost += product.DesignCost;
                            GemCost += product.GemDesignCost;
                        }
                        else if (you != null)
                        {
                            CoinCost += you.CoinCost;
                            GemCost += you.GemCost;
                        }

                        var category = GameController.Instance.UserDataService.GetCategory(item.CategoryId);
                        if (item.IsJsonAsset)
                        {
                            if (category != null)
                            {
                                // Entries are comma-joined as category_assetId. For example, items
                                // 101 and 202 in categories A and B give "A_101,B_202". Without a
                                // category, only the asset id is added.
                                jsonstr = string.Format(jsonstr != string.Empty ? jsonstr + ",{0}_{1}" : "{0}_{1}", category.DisplayName, item.AppLibraryJsonAssetId);
                            }
                            else
                            {
                                jsonstr = string.Format(jsonstr != string.Empty ? jsonstr + ",{0}" : "{0}", item.AppLibraryJsonAssetId);
                            }
                        }
                        else if (item.IsSolvavoAsset)
                        {
                            if (category != null)
                            {
                                efastr = string.Format(efastr != string.Empty ? efastr + ",{0}_{1}" : "{0}_{1}", category.DisplayName, item.AppLibrary3DAssetId);
                            }
                            else
                            {
                                efastr = string.Format(efastr != string.Empty ? efastr + ",{0}" : "{0}", item.AppLibrary3DAssetId);
                            }
                        }
                    }
                }

                // For example, the result looks like
                // {"json":[A_101],"solvavo":[B_7],"pose":3,"expression":4,"user_id":9,"gem":2,"coin":50}.
                // Pose, expression and user_id are present only when available.
                metaStr = "{";
                metaStr += String.Format("\"json\":[{0}],\"solvavo\":[{1}]", jsonstr, efastr);
                if (pose != null)
                {
                    metaStr = String.Format("{0},\"pose\":{1}", metaStr, pose.BodyAnimationAssetId);
                }
                if (expression != null)
                {
                    metaStr = String.Format("{0},\"expression\":{1}", metaStr, expression.FaceAnimationAssetId);
                }
                // user_id is included unless the profile's user_id equals the literal text UserId.
                if (!string.Equals(DynamoDBService.MyUserProfile.user_id,"UserId"))
                {
                    metaStr = String.Format("{0},\"user_id\":{1}", metaStr,DynamoDBService.MyUserProfile.user_id);
                }
                metaStr = String.Format("{0},\"gem\":{1},\"coin\":{2}", metaStr, GemCost.ToString(), CoinCost.ToString());
                metaStr += "}";
                UnityEngine.Debug.Log("metaStr = "+ metaStr);
            }
            // UpdateRecordData runs whenever the response holds "data", even when success is
            // false.
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {

				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
				{
					Hashtable data = jsonResponse.GetJsonData();

					bool success = false;
					if (data.ContainsKey("success"))
					{
						int s = 0;
						int.TryParse(data["success"] as string, out s);
						success = s > 0;
					}
					
					if (data.ContainsKey("data"))
					{
						Hashtable recordData = data["data"] as Hashtable;
						UpdateRecordData(recordData);
					}
					
					if (success)
					{
						// On success one key is spent, and the transaction is logged under the
						// first matching contest kind, checked in the order boutique, fashion,
						// makeup, daily.
						_userDataService.SpendKey(c.ReqKey);

						StatisticsService.TransactionSubSubType type = StatisticsService.TransactionSubSubType.none;
						if (c.IsBoutiqueContest)
						{
							type = StatisticsService.TransactionSubSubType.boutique;
						}
						else if (c.IsFashionContest)
						{
							type = StatisticsService.TransactionSubSubType.fashion;
						}
						else if (c.IsMakeupContest)
						{
							type = StatisticsService.TransactionSubSubType.makeup;
						}
						else if (c.IsDailyContest)
						{
							type = StatisticsService.TransactionSubSubType.daily;
						}
						Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.keys_out, StatisticsService.TransactionSubType.show,type, c.ReqKey, c.ContestId, c.Title,0,string.Empty);
                        OmgGoogleAnalyticsService.Instance.LogEconomyEvent("Key_Out_EnterChallenge", _userDataService.UserData.UserLevel, c.ReqKey);
						// For fashion entries, each unlocked worn item records this contest's
						// submission. A failure here is logged and does not change the reported
						// success.
						if(isFashion)
						{
							try{
								List<int> temp = new List<int>();
								foreach (var i in wornList)
								{
									var uu = _userDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), i.ItemId);
									if (uu != null) {
										uu.UpdateSubmitedGameTimeAndCount(c.ContestId);
										temp.Add (i.ItemId);
									}
								}
							}catch(Exception e){
								Debug.LogError("ContestServer Set SubmitedCount Fail");
								Debug.LogException(e);
							}
						}
					}
					
					// The server path always reports 0 as the code, which tells it apart from the
					// -1 key check and the -2 transport error.
					if (success)
						cb(true, 0);
					else
						cb(false, 0);

				});
            });
            
            Texture2D cur_tex = tex;

            if (isFashion)
            {
                cur_tex = ResizeTexture2D(tex, (int)FashionSnapshotSize.x, (int)FashionSnapshotSize.y);
            }
            else
            {
                cur_tex = ResizeTexture2D(tex, (int)BoutiqueSnapshotSize.x, (int)BoutiqueSnapshotSize.y);
            }
            byte[] img_bytes = cur_tex.EncodeToJPG();
            
            if (cur_tex != tex)
            {
                ScreenCapturer.UnloadTexture(cur_tex);
            }
            
            var ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            string img_data_str = Convert.ToBase64String(img_bytes);
            
            // Sends the server id of an existing entry, or 0 when the user has no entry for this
            // contest yet.
            var uc = !_userContestDictionary.ContainsKey(c.ContestId) ? null :_userContestDictionary[c.ContestId];
            
            condition.Add("contest_id", c.ContestId);
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            condition.Add("image_data", img_data_str);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            condition.Add("meta", metaStr );
            
            var request = ws.ActionSubmitContest(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {
                    
                }
                if (cb != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						cb(false, -2);
					});
				}
            });

            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();

            // Returns true whenever a request was committed. Only the failed key check returns
            // false.
            return true;
        }

        /// <summary>
        /// Fetches a pair of entries to vote on, then downloads both images. successCB gets both
        /// record ids with their bytes once two download callbacks have run; the bytes are null for
        /// a failed download. finialRoundCB is called only when successCB is non-null. Failures
        /// give failCB -1, or the server error_code.
        /// </summary>
        public void GetVotingList(SellaZo.Models.DB.Contest c, Action<int, byte[], int, byte[]> successCB, Action<int> failCB, Action<bool> finialRoundCB, bool isCheat, bool isTop10Vote, Action<int, byte[]> ImageReadyCallback = null)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                failCB(-1);
                return;
            }

            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                failCB(-1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                failCB(-1);
                return;
            }

            
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
            {
                    Hashtable data = jsonResponse.GetJsonData();
                    
                    bool success = false;
                    if (data.ContainsKey("success"))
                    {
                        int s = 0;
                        int.TryParse(data["success"] as string, out s);
                        success = s > 0;
                    }
					
					int errorCode = 0;
					if(!success)
					{
						int e = 0;
						// When error_code is missing, TryParse sees null and yields 0.
						int.TryParse(data["error_code"] as string, out e);
						errorCode = e;
						if (failCB != null)
						{
							failCB(errorCode);
						}
					}
					else
					{
                        int frs = 0;
                        int.TryParse(data["final_round_started"] as string, out frs);
						bool finalRoundStarted = frs > 0;
						
						Hashtable vot1, vot2;
						vot1 = data["vote1"] as Hashtable;
						vot2 = data["vote2"] as Hashtable;
						
						int vot1RecordId=0;
						int.TryParse(vot1["record_id"] as string, out vot1RecordId);
						
						string vot1_imagePath = vot1["image_path"] as string;
						
						// A single trailing colon is removed from each image path before it is
						// downloaded.
						if (vot1_imagePath.EndsWith(":"))
						{
							vot1_imagePath=vot1_imagePath.Substring(0,vot1_imagePath.Length-1);
						}
						int vot2RecordId=0;
						int.TryParse(vot2["record_id"] as string, out vot2RecordId);
						
						string vot2_imagePath = vot2["image_path"] as string;
						
						if (vot2_imagePath.EndsWith(":"))
						{
							vot2_imagePath=vot2_imagePath.Substring(0,vot2_imagePath.Length-1);
						}
						byte[] vot1RawData = null, vot2RawData = null;
						
						int successCount = 0;
						
						// Counts completed downloads, whether or not they succeeded. Bytes are
						// matched to a slot by record id, checking vote1 first.
						Action<int, bool, byte[]> cb = (recordId, isSuccess, rawData)=>{
							
							if (isSuccess)
							{
								if (recordId == vot1RecordId)
								{
									vot1RawData = rawData;
								}
								else if (recordId == vot2RecordId)
								{
									vot2RawData = rawData;
								}
							}
							
							++successCount;
							
							if (successCount == 2)
							{
								if (successCB != null)
								{
									successCB(vot1RecordId, vot1RawData, vot2RecordId, vot2RawData);
									finialRoundCB(finalRoundStarted);
								}
							}	
							
						};
						
				        // The two download coroutines are queued on the main-thread dispatcher and
				        // run independently. Each reports back through cb.
				        UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadImageAsyncEnumerator(vot1RecordId,vot1_imagePath,cb));
				        UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadImageAsyncEnumerator(vot2RecordId,vot2_imagePath,cb));
					}
                });
            });
            
            ContestSystemWebService ws = new ContestSystemWebService();
            
            DataModel.Conditions condition = new DataModel.Conditions();

            var uc = !_userContestDictionary.ContainsKey(c.ContestId) ? null :_userContestDictionary[c.ContestId];
            condition.Add("contest_id", c.ContestId);
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            // is_beta carries isTop10Vote here, and is_cheat is sent as well.
            condition.Add("is_beta", isTop10Vote ? 1 : 0);
            condition.Add("is_cheat", isCheat ? 1 : 0);
            
            var request = ws.ActionGetVotingList(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
				foreach (var e in exceptions)
				{

				}
				if (failCB != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
					{
						failCB(-1);
                    });
				}
			});
            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
        }
        
        /// <summary>
        /// Coroutine that downloads path into memory on an STP worker and yields one frame at a
        /// time until the work item ends. It retries after errors, and the callback gets the bytes,
        /// or false with null when nothing arrived or the HTTP status was above 299. A null or
        /// empty path ends the coroutine at once, without a callback.
        /// </summary>
        public static IEnumerator LoadImageAsyncEnumerator(int recordId, string path, Action<int, bool, byte[]> callback)
		{

			if (string.IsNullOrEmpty(path))
				yield break;

			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			Exception httpe = null; 

			MemoryStream ms = new MemoryStream();
			
			// Decremented by the OnError handler. At 0 the loop stops even after an error.
			int retryCount = 50;
			bool breakout=false;
					
			var HttpStatusCode = 0;
			var Complete = false;
			
			while (breakout == false)
			{
					bool Error = false;
	
					HttpStatusCode = 0;

					// A new downloader is made for each attempt, all writing into the same
					// MemoryStream.
					HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader(path, ms);
					httpfiledownloader.OnComplete += delegate(IFileDownloader theobj)
					{
					};
					httpfiledownloader.OnError += delegate(IFileDownloader theobj, Exception exc)
					{
						//Make Next Request when error
						Error = true;
						retryCount -=1;
					};
					var res = STP.QueueWorkItem(()=>{httpfiledownloader.Download();});
					//Wait while current thread completes
					while (res.IsCompleted == false && res.IsCanceled == false)
						yield return null;
					
					HttpStatusCode = httpfiledownloader.HTTPStatusCode;
					// The loop stops after an attempt without error or once retries run out. For
					// example, an attempt that fails leaves Error true and retryCount at 49, so
					// another attempt starts.
					if (Error == false || retryCount == 0)
						breakout=true;
					// Receiving the full announced length ends the loop and counts as complete.
					if (ms.Length == httpfiledownloader.TotalLength && httpfiledownloader.TotalLength > 0    )
					{
						Complete=true;
						break;
					}
					
					// A status from 300 to 599 stops retrying at once and is logged with the path.
					if (httpfiledownloader.HTTPStatusCode >= 300 && httpfiledownloader.HTTPStatusCode <= 599)
					{
						Debug.LogException(new Exception("ContestService::LoadImageAsyncEnumerator::Path : "+path));
						break;
					}

			}

			sw.Stop();
			// No bytes, or a status above 299, means failure. Otherwise the callback gets a copy
			// of the buffer from ToArray.
			if (ms.Length == 0 || HttpStatusCode > 299)
			{
				var e = new Exception("ContestService::Failed Loading Image:" + path + ":" + ms.Length+":" +HttpStatusCode+":"+retryCount);
				Debug.LogException(e);
                callback(recordId, false, null);
			}
			else
            {
                callback(recordId, true, ms.ToArray());
            }

			// The stream is closed after the callback, which is safe because the callback already
			// has its own array from ToArray.
			ms.Close();
			yield break;
		}

        /// <summary>
        /// Sends one vote. Unlike most handlers here, this one parses the response on the response
        /// thread and sends only the callbacks to the main thread. successCB gets the raw winner
        /// and loser tables and whether vote_finished &gt; 0. isFirstVote travels as is_beta.
        /// </summary>
        public void Vote(SellaZo.Models.DB.Contest c, int winner, int loser, Action<Hashtable, Hashtable, bool> successCB, Action<int> failCB, bool isCheat, bool isFirstVote)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                failCB(-1);
                return;
            }

            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                failCB(-1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                failCB(-1);
                return;
            }
            
            var ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                Hashtable data = jsonResponse.GetJsonData();
                
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    int s = 0;
                    int.TryParse(data["success"] as string, out s);
                    success = s > 0;
                }
                
                if (!success)
                {
                    int errorCode = 0;
                    int.TryParse(data["error_code"] as string, out errorCode);
                    
                    if (failCB != null)
                    { 
						UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
						{
							failCB(errorCode); 
						});
					}
                }
                else
                {
                    // The winner and loser tables are handed on without parsing, so callers read
                    // their fields themselves.
                    Hashtable winnerData = data["winner"] as Hashtable;
                    Hashtable loserData = data["loser"] as Hashtable;
                    
                    int vot_finish = 0;
                    int.TryParse(data["vote_finished"] as string, out vot_finish);
                    
                    if (successCB != null)
					{
						UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
						{
							successCB(winnerData, loserData, vot_finish > 0);
						});
					}
                }
            });
            
            var uc = !_userContestDictionary.ContainsKey(c.ContestId) ? null :_userContestDictionary[c.ContestId];
            condition.Add("contest_id", c.ContestId);
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            condition.Add("winner", winner);
            condition.Add("loser", loser);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", isFirstVote ? 1 : 0);
            condition.Add("is_cheat", isCheat ? 1 : 0);
            
            var request = ws.ActionVote(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {

                }
                if (failCB != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						failCB(-1);  
					});
				}
            });

            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
        }

        /// <summary>
        /// Same flow as Vote, but it extracts record_id and ratio for the winner and the loser.
        /// successCB gets the winner record id, both ratios and the finished flag. A non-numeric
        /// field becomes 0.
        /// </summary>
        public void SkipVote(SellaZo.Models.DB.Contest c, int winner, int loser, Action<int, int, int, bool> successCB, Action<int> failCB, bool isCheat, bool isFirstVote)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                failCB(-1);
                return;
            }

            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                failCB(-1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                failCB(-1);
                return;
            }
            
            var ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                Hashtable data = jsonResponse.GetJsonData();
                
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    int s = 0;
                    int.TryParse(data["success"] as string, out s);
                    success = s > 0;
                }
                
                if (!success)
                {
                    int errorCode = 0;
                    int.TryParse(data["error_code"] as string, out errorCode);
                    
                    if (failCB != null)
                    { 
						UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
						{
							failCB(errorCode); 
						});
					}
                }
                else
                {
                    Hashtable winnerData = data["winner"] as Hashtable;
                    Hashtable loserData = data["loser"] as Hashtable;
                    
                    int winnerRecordId=0;
                    // A missing winner or loser table throws here on the response thread, before
                    // any callback is queued.
                    int.TryParse(winnerData["record_id"] as string, out winnerRecordId);
                    int winnerRatio = 0;
                    int.TryParse(winnerData["ratio"] as string, out winnerRatio);
                    
                    int loserRecordId=0;
                    int.TryParse(loserData["record_id"] as string, out loserRecordId);
                    int loserRatio = 0;
                    int.TryParse(loserData["ratio"] as string, out loserRatio);
                    
                    int vot_finsih = 0;
                    int.TryParse(data["vote_finished"] as string, out vot_finsih);
                    
                    if (successCB != null)
					{
						UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
						{
							successCB(winnerRecordId, winnerRatio, loserRatio, vot_finsih > 0);
						});
					}
                }
            });
            
            var uc = !_userContestDictionary.ContainsKey(c.ContestId) ? null :_userContestDictionary[c.ContestId];
            condition.Add("contest_id", c.ContestId);
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            
            condition.Add("winner", winner);
            condition.Add("loser", loser);
            
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", isFirstVote ? 1 : 0);
            condition.Add("is_cheat", isCheat ? 1 : 0);
            
            var request = ws.ActionSkipVote(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {
                    Debug.LogError("fuck you init has exception:" + e.ToString());
                }
                if (failCB != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						failCB(-1); 
					});
				}
            });

            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
        }

        /// <summary>
        /// Contests the user joined, has not been rewarded for, that are in the finished list and
        /// still in the brand catalog. The order follows UserContestDictionary.
        /// </summary>
        public List<SellaZo.Models.DB.Contest> GetUncollectedContestList()
        {
			List<SellaZo.Models.DB.Contest> result = new List<SellaZo.Models.DB.Contest>();
            foreach (var uc in this.UserContestDictionary.Values)
            {
                if (uc.Rewarded == 0)
                {
                    if (FinishedContestIdList.Contains(uc.ContestId))
                    {                        
                        if (ContestDictionary.ContainsKey(uc.ContestId))
                        {
							result.Add(ContestDictionary[uc.ContestId]);
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Builds the whole list just to count it.
        /// </summary>
        public int GetUncollectedConestCount()
        {
            return GetUncollectedContestList().Count();
        }
        

        /// <summary>
        /// Built once from the finished ids: contests found in the catalog, of the current brand
        /// and not blacklisted, sorted by latest EndTimestamp first. InitUpdate sets it back to
        /// null when finished ids change.
        /// </summary>
        public List<SellaZo.Models.DB.Contest> AllFinishContestList
        {
            get
            {
                if (_allFinishContestList == null)
                {
					_allFinishContestList = new List<SellaZo.Models.DB.Contest>();
                    foreach (var id in FinishedContestIdList)
                    {
						var c = GetContest(id);
						if (c != null && c.Brand == GetBrand() && !c.IsBlackListed)
						{
                            _allFinishContestList.Add(c);
                    }
                }
					_allFinishContestList = _allFinishContestList.OrderByDescending(x => x.EndTimestamp).ToList();
                }
				return _allFinishContestList;
            }
        }

        /// <summary>
        /// Subset of AllFinishContestList with a local entry, keeping its newest-first order. It is
        /// reset together with that list.
        /// </summary>
        public List<SellaZo.Models.DB.Contest> JoinedFinishContest
        {
            get
            {
                if (_joinedFinishContest == null)
                {
                    _joinedFinishContest = new List<SellaZo.Models.DB.Contest>();
                    if (AllFinishContestList != null)
                    {
                        foreach (var c in AllFinishContestList)
                        {
                            if (UserContestDictionary.ContainsKey(c.ContestId))
                                _joinedFinishContest.Add(c);
                        }
                    }
                }
                return _joinedFinishContest;
            }
        }

        /// <summary>
        /// Null when the id is not in the brand-filtered catalog.
        /// </summary>
        public SellaZo.Models.DB.Contest GetContest(int contestId)
        {
            if (ContestDictionary.ContainsKey(contestId))
               return ContestDictionary[contestId];
            return null;
        }
        
        /// <summary>
        /// Rank-based percentage score. Rank 1 gives 100. Zero users, or a rank at or past the user
        /// count, gives baseScore. Otherwise it is 100 - (100 - baseScore) * rank / totalUser in
        /// integer math, capped at 99. For example, rank 5 of 20 with base 40 gives 100 - 300/20 =
        /// 85.
        /// </summary>
        public static int GetScore(int rank, int totalUser, int baseScore)
        {
            if (rank == 1)
                return 100;
            if (totalUser == 0)
                return baseScore;
            
            if (rank >= totalUser)
                return baseScore;
            
            var score = 100 - (100 - baseScore) * rank / totalUser; 
            if (score >= 100)
                return 99;
            return score;
        }
        
		/// <summary>
		/// Refreshes the user's rank and the contest's top-ten. When a request is sent it returns
		/// false and the outcome arrives through cb on the main thread. It returns true when the
		/// answer is given at once from a -1000 record or from the cache.
		/// </summary>
		public bool UpdateContestAndTopTen(SellaZo.Models.DB.Contest c, Action<bool, int> cb, bool isCheat = false)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                cb(false, -1);
                return false;
            }
            
            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                cb(false, -1);
                return false;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                cb(false, -1);
                return true;
            }
            
			SellaZo.Models.DB.UserContest uc = GetUserContest(c.ContestId);
            // A ServerRecordId of -1000 skips the network and reports success. GetReward checks
            // the same value.
            if (uc != null && uc.ServerRecordId == -1000)
            {
                // fake result
                cb(true, 0);
                Debug.Log("Fake result contest");
                return true;
            }

			// The cache is used only when a saved list exists, the user has an entry with a
			// nonzero TotalUser, and the contest is still in the top-ten cache. IsTopTenExpired
			// may also clear the cache for every contest as a side effect.
			if (Preferences.Instance.HasKey(c.ContestTopTenKey) && uc != null && uc.TotalUser != 0 && !IsTopTenExpired(c.ContestId))
            {
                if (cb != null)
                    cb(true, 0);
                Debug.Log("Get Cache");
                return true;
            }
            
            var ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                    
                    Hashtable data = jsonResponse.GetJsonData();
                    
                    bool success = false;
                    if (data.ContainsKey("success"))
                    {
                        int s = 0;
                        int.TryParse(data["success"] as string, out s);
                        success = s > 0;
                    }
                    
                    if (success)
                    {
                        int totalUser = 0;
                        if (data.ContainsKey("total_user"))
                        {
                            int.TryParse(data["total_user"] as string, out totalUser);
                        }
                        
                        int rank = 0;
                        if (data.ContainsKey("rank"))
                        {
                            int.TryParse(data["rank"] as string, out rank);
                            
                        }

                        // TotalUser is always overwritten, even with 0. Ranking changes only when
                        // a positive rank arrives.
                        if (uc != null)
                        {
                            uc.TotalUser = totalUser;
                            if (rank > 0)
                            {
                                uc.Ranking = rank;   
                            }
                            uc.Save();
                        }
                            
                        
                        // Every row's score uses this response's total_user and the contest's
                        // BasePercent. The rows are saved under ContestTopTenKey, the contest is
                        // added to the cache without an immediate save, and a single Save then
                        // flushes both.
                        if (data.ContainsKey("top_ten"))
                        {
                            ArrayList list_to_save = new ArrayList();
                            ArrayList topTenList = data["top_ten"] as ArrayList;
                            foreach (Hashtable d in topTenList)
                            {
                                TopTenData t = new TopTenData();
                                t.InitFromServer(d, totalUser, c.BasePercent);
                                list_to_save.Add(t.GetHashtableToSave());
                            }
                            Preferences.Instance.SetArrayList(c.ContestTopTenKey, list_to_save); 
                            AddTopTenCache(c.ContestId, false);
                            Preferences.Instance.Save();
                        }

                        if (cb != null)
                            cb(true, 0);
                    }
                    else
                    {
                        int errorCode = 0;
                        // The error code is parsed from error_code, and a missing key gives 0.
                        int.TryParse(data["error_code"] as string, out errorCode);
                        
                        if (cb != null)
                            cb(false, errorCode);
                    }
                });
            });
            
            condition.Add("contest_id", c.ContestId);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            condition.Add("is_cheat", isCheat ? 1 : 0);
            
            var request = ws.ActionGetTopTen(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {

                }
				if (cb != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						cb(false, -1);
					});
				}
            });
            
            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();

            return false;
        }
        
        /// <summary>
        /// Returns the in-memory list if one exists. Otherwise it rebuilds the list from
        /// Preferences, or returns null if the contest was never fetched. Each row's meta is parsed
        /// only to collect user ids, and the item, pose and expression outputs are discarded.
        /// Display names for those ids are fetched asynchronously.
        /// </summary>
        public List<TopTenData> GetTopTenList(SellaZo.Models.DB.Contest c)
        {
            if (_topTenDictionary.ContainsKey(c.ContestId))
                return _topTenDictionary[c.ContestId];
            if (Preferences.Instance.HasKey(c.ContestTopTenKey))
            {   
				List<TopTenData> result = new List<TopTenData>();
                
                ArrayList temp = new ArrayList();
                temp = Preferences.Instance.GetArrayList(c.ContestTopTenKey, temp);
				List<SellaZo.Models.DB.Item> itemIds = new List<SellaZo.Models.DB.Item>();
                int poseid,expressionid;
                poseid = expressionid = -1;
				string userid = string.Empty;
                List<string> ids = new List<string>();
                foreach (Hashtable d in temp)
                {
                    TopTenData t = new TopTenData();
                    t.InitFromPref(d);
                    result.Add(t);
					ResolveMetaStrintoItemIdBeta(t.Meta,out itemIds, out poseid, out expressionid, out userid);
                    if (!string.IsNullOrEmpty(userid))
                    {
                        ids.Add(userid);
                    }

                }
                _topTenDictionary[c.ContestId] = result;
                if (ids.Count > 0)
                    GetUserProfileNameByUserIds(c.ContestId,ids);
                return result;
            }
            else
                return null;
        }

        /// <summary>
        /// Asks the social service for the profiles of the comma-joined ids. Any response with a
        /// "success" key, whatever its value, is scanned: every ArrayList value in it is read for
        /// user_id → user_display_name, and the first name for an id wins. The result replaces the
        /// map for that contest. This handler does not dispatch to the main thread.
        /// </summary>
        public void GetUserProfileNameByUserIds(int contestId, List<string> userIds)
        {
            SocialWebService ws = new SocialWebService();
            Dictionary<string, string> condition = new Dictionary<string, string>();
            condition["gameName"] = EvdaFenApplicationDetails.CurrentDetails.AppCode;
            condition["userIds"] = string.Join(",", userIds.ToArray());
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) =>
            {

                Hashtable data = jsonResponse.GetJsonData();

                if(data.ContainsKey("success"))
                {
                    Dictionary<string,string> temp = new Dictionary<string,string>();
                    foreach (DictionaryEntry t in data)
                    {
                        if (t.Value is ArrayList)
                        {
                            ArrayList records = t.Value as ArrayList;
                            foreach (var tt in records)
                            {
                                Hashtable record = tt as Hashtable;
                                string displayName = record["user_display_name"].ToString();
                                string userId = record["user_id"].ToString();
                                if (!temp.ContainsKey(userId))
                                {
                                    temp.Add(userId, displayName);
                                }
                            }
                        }
                    }
                    if (TopTenUserIdByContestId.ContainsKey(contestId))
                        TopTenUserIdByContestId[contestId] = temp;
                    else
                        TopTenUserIdByContestId.Add(contestId,temp);

                }
            });
            var request = ws.ActionGetUserProfilesByUserId(EvdaFenApplicationDetails.CurrentDetails.AppCode, string.Join(",", userIds.ToArray()), string.Empty, string.Empty, string.Empty, jsonResponseHandler);
            // Errors are only logged, and the map for the contest is left as it was.
            request.ErrorHandler = delegate(Exception[] exceptions)
            {
                List<string> temp = new List<string>();
                foreach (Exception e in exceptions)
                {
                    Debug.LogError("fuck you init has exception:" + e.ToString());
                    temp.Add(e.ToString());
                }

            };
            request.Priority(DataModelRequest.RequestPriority.High).Commit();
        }


		/// <summary>
		/// Parses a meta string in the format built by SubmitSnapshot. It splits on the key names
		/// and keeps only the digit runs. Pose and expression asset IDs are mapped to local pose
		/// and expression IDs when a match exists; otherwise the raw asset ID remains. Items are
		/// looked up by 3D asset ID for the solvavo part and by JSON asset ID for the json part, and
		/// unknown IDs are dropped. Empty input yields empty outputs with IDs of -1.
		/// </summary>
		public void ResolveMetaStrintoItemIdBeta(string metaStr,out List<SellaZo.Models.DB.Item> itemId,out int poseid, out int expressionid, out string userId)
        {
            // The outputs are set before the empty check so that callers always receive defined
            // values.
            poseid = -1;
            expressionid = -1;
            userId = string.Empty;
            itemId =new List<SellaZo.Models.DB.Item>() ;
            if (string.IsNullOrEmpty(metaStr))
            {
                return ;
            }
            // The text before "solvavo" holds the json list. Category names that contain digits would
            // add extra numbers to these ID lists.
            string[] str = metaStr.Split(new string[] { "solvavo" }, StringSplitOptions.RemoveEmptyEntries);
            string[] json = System.Text.RegularExpressions.Regex.Split(str[0], "\\D+");
            // Cutting at user_id keeps the gem, coin and user_id digits that follow it out of the
            // solvavo and pose pieces. In the example from SubmitSnapshot, solvavo[0] is
            // ":[B_7],\"pose\":3,\"expression\":4,\"".
            string[] solvavo = str[1].Split(new string[] { "user_id" }, StringSplitOptions.RemoveEmptyEntries);
            // Piece 0 holds the solvavo id list, and piece 1, when present, begins with the pose
            // value, followed by the expression value.
            string[] solvavo_pose = solvavo[0].Split(new string[] { "pose" }, StringSplitOptions.RemoveEmptyEntries);
            // The user id is read only when winner names are enabled in GameController. It is the
            // first digit run after user_id, so "user_id":9 gives "9".
            if (metaStr.Contains("user_id") && GameController.Instance.EnableContestWinnerName)
            {
                userId = metaStr.Split(new string[] { "user_id" }, StringSplitOptions.RemoveEmptyEntries)[1];
                userId = System.Text.RegularExpressions.Regex.Match(userId, @"\d+").Value;
            }
            string[] solvavo_str;
            if (solvavo_pose.Length > 1)
            {
                // Splitting ":3,\"expression\":4," on non-digits gives ["", "3", "4", ""], so
                // index 1 is the pose and index 2 is the expression.
                if (metaStr.Contains("pose") && (!Int32.TryParse(System.Text.RegularExpressions.Regex.Split(solvavo_pose[1], "\\D+")[1], out poseid)))
                {
                    Debug.LogWarning("PoseId Int.TryParse Failed");
                }
                // The length must exceed 3 so that index 2 exists when a trailing piece follows
                // the expression value.
                if (metaStr.Contains("express") && System.Text.RegularExpressions.Regex.Split(solvavo_pose[1], "\\D+").Length > 3 && (!Int32.TryParse(System.Text.RegularExpressions.Regex.Split(solvavo_pose[1], "\\D+")[2], out expressionid)))
                {
                    Debug.LogWarning("ExpressionId Int.TryParse Failed");
                }

                solvavo_str = System.Text.RegularExpressions.Regex.Split(solvavo_pose[0], "\\D+");
            }
            else
            {
                // With no pose, only the expression can follow the id list. Its value is the first
                // digit run after the word expression, and the ids are the text before it.
                if (solvavo[0].Split(new string[] { "expression" }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                {
                    if (!Int32.TryParse(System.Text.RegularExpressions.Regex.Split(solvavo[0].Split(new string[] { "expression" }, StringSplitOptions.RemoveEmptyEntries)[1], "\\D+")[1], out expressionid))
                    {
                        Debug.LogWarning("PoseId Int.TryParse Failed");
                    }
                    solvavo_str = System.Text.RegularExpressions.Regex.Split(solvavo[0].Split(new string[] { "expression" }, StringSplitOptions.RemoveEmptyEntries)[0], "\\D+");
                }
                else
                {
                    solvavo_str = System.Text.RegularExpressions.Regex.Split(solvavo_pose[0], "\\D+");
                }
            }
			// Raw asset ids from the meta are turned into local ids. If nothing matches, the asset
			// id itself is returned.
			if (poseid > 0)
            {
                int bodyAssetId = poseid;
				var p = _userDataService.GetPoseTable().Where(x => x.BodyAnimationAssetId == bodyAssetId).FirstOrDefault();
                if (p != null)
                {
                    poseid = p.PoseId;
                }
            }
            if (expressionid > 0)
            {
                int faceAssetId = expressionid;
				var p = _userDataService.GetExpressionTable().Where(x => x.FaceAnimationAssetId == faceAssetId).FirstOrDefault();
                if (p != null)
                {
                    expressionid = p.ExpressionId;
                }
            }
            // Empty pieces from the split fail TryParse and are skipped. Each numeric piece is
            // looked up as a 3D asset id, and the first match is added.
            foreach (string s in solvavo_str)
            {
                int id = 0;
                if (int.TryParse(s, out id))
                {
					SellaZo.Models.DB.Item i = _userDataService.GetItemTable().Where(x => x.AppLibrary3DAssetId == id).FirstOrDefault();
                    if (i != null)
                    {
                        itemId.Add(i);
                    }
                }
            }
            // The json digits are looked up by JSON asset id, and their matches are appended after
            // the solvavo items.
            foreach (string s in json)
            {
                if (s != string.Empty)
                {
                    int id = 0;
                    if (int.TryParse(s, out id))
                    {
						SellaZo.Models.DB.Item i = _userDataService.GetItemTable().Where(x => x.AppLibraryJsonAssetId == id).FirstOrDefault();
                        if (i != null)
                        {
                            itemId.Add(i);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Each challenge-win counter lives in Preferences, and every assignment flushes at once.
        /// OnGetRewardSuccess increments them.
        /// </summary>
        public int FashionChallengesWins
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetInt("FashionChallengesWins");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetInt("FashionChallengesWins", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        public int BoutiqueChallengesWins
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetInt("BoutiqueChallengesWins");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetInt("BoutiqueChallengesWins", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        public int MakeupChallengesWins
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetInt("MakeupChallengesWins");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetInt("MakeupChallengesWins", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        public int DailyChallengesWins
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetInt("DailyChallengesWins");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetInt("DailyChallengesWins", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }
        
        /// <summary>
        /// Claims a contest reward. A -1000 record pays locally without a request. Otherwise the
        /// server reply is applied through UpdateRecordData and then paid through
        /// OnGetRewardSuccess on the main thread. cb gets (true, 0), (false, error_code) or (false,
        /// -1) for connectivity and transport errors.
        /// </summary>
        public void GetReward(SellaZo.Models.DB.Contest c, Action<bool, int> cb)
        {
            if (!HttpRequest.UnityIsInternetReachable)
            {
                Debug.LogError("Internet Not Reachable");
                cb(false, -1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionTested)
            {
                Debug.LogError("Internet Not Tested");
                cb(false, -1);
                return;
            }
            
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                Debug.LogError("Internet Not Available");
                cb(false, -1);
                return;
            }
			SellaZo.Models.DB.UserContest uc = GetUserContest(c.ContestId);
            if (uc != null && uc.ServerRecordId == -1000)
            {
                // fake result
                Debug.Log("GetReward from fake result");
                // OnGetRewardSuccess is also called on this path, so the reward is paid and the
                // entry is marked rewarded without the server.
                OnGetRewardSuccess(c, uc);
                if (cb != null)
                    cb(true, 0);
                return;
            }
            
            var ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                Hashtable data = jsonResponse.GetJsonData();
                
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    int s = 0;
                    int.TryParse(data["success"] as string, out s);
                    success = s > 0;
                }

                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                    if (success)
                    {
                        if (data.ContainsKey("data"))
                        {
                            Hashtable recordData = data["data"] as Hashtable;
                            // UpdateRecordData edits the same object that uc refers to when the
                            // entry already exists, so OnGetRewardSuccess below sees the new
                            // Ranking and TotalUser.
                            UpdateRecordData(recordData);
                        }
						
						OnGetRewardSuccess(c, uc);
						
						if (cb != null)
							cb(success, 0);
					}
					else
					{
						int errorCode = 0;
						int.TryParse(data["error_code"] as string, out errorCode);
						
						if (cb != null)
							cb(success, errorCode);
					}
                });
            });
            
            condition.Add("contest_id", c.ContestId);
            condition.Add("record_id", uc == null ? 0 : uc.ServerRecordId);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            
            var request = ws.ActionGetReward(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {

                }
                if (cb != null)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
						cb(false, -1);
					});
				}
            });
            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
            
        }

        /// <summary>
        /// Scales the participation coins by the level multiplier, rounds the result, then moves it
        /// up to the next multiple of 10, adding a full 10 when it is already a multiple. For
        /// example, 15 × 1.5 = 22.5 rounds to 22 under banker's rounding and gives 30, and 20 × 1.0
        /// also gives 30.
        /// </summary>
        public int GetParticipantRewardBasedOnLevel(int rewardParticipantValue)
        {
            var value = (int)System.Math.Round( (double)(rewardParticipantValue *_userDataService.CurrentLevelConfig.ChallengeCashMultiplier) , 0);
            return 10 - (value % 10) + value;
        }

		/// <summary>
		/// Pays all rewards for one entry, in this order: participation reward, then one rank tier
		/// or the good reward, then the great item and win counter, then quest hooks. It finishes
		/// by setting Rewarded to 1 and saving. The statistics sub-type checks fashion first, then
		/// boutique, makeup and daily.
		/// </summary>
		void OnGetRewardSuccess(SellaZo.Models.DB.Contest c, SellaZo.Models.DB.UserContest uc)
		{
			StatisticsService.TransactionSubSubType ss_type = StatisticsService.TransactionSubSubType.none;
			if (c.IsFashionContest)
			{
				ss_type = StatisticsService.TransactionSubSubType.fashion;
			}
			else if (c.IsBoutiqueContest)
			{
				ss_type = StatisticsService.TransactionSubSubType.boutique;
			}
			else if (c.IsMakeupContest)
			{
				ss_type = StatisticsService.TransactionSubSubType.makeup;
			}
			else if (c.IsDailyContest)
			{
				ss_type = StatisticsService.TransactionSubSubType.daily;
			}
			
			//result
			var submitResult = GetScore(uc.Ranking, uc.TotalUser, c.BasePercent);
			
			// Participation is paid when the score reaches ParticipantResultPercent. A "coin"
			// reward is scaled by level, a "gem" reward is paid as-is, and any other type pays
			// nothing.
			if (submitResult >= c.ParticipantResultPercent)
                {
                    if (c.RewardParticipantType == "coin")
					{
                        Debug.Log("EarnCoin = "+GetParticipantRewardBasedOnLevel(c.RewardParticipantValue));
                        _userDataService.EarnCoin (GetParticipantRewardBasedOnLevel(c.RewardParticipantValue), TransactionPlace.CONTEST_REWARD);
                        Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.show_entry, ss_type,GetParticipantRewardBasedOnLevel(c.RewardParticipantValue),c.ContestId,c.Title);
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("ChallengeReward", _userDataService.UserData.UserLevel, GetParticipantRewardBasedOnLevel(c.RewardParticipantValue));
					}
                    else if (c.RewardParticipantType == "gem")
					{
                        _userDataService.EarnGem(c.RewardParticipantValue, TransactionPlace.CONTEST_REWARD);
                        Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.show_entry,ss_type, c.RewardParticipantValue, c.ContestId, c.Title);
                        OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("ChallengeReward", _userDataService.UserData.UserLevel, c.RewardParticipantValue);
					}
                }

                //ranking
                if (uc.Ranking <= c.TopHighValue)
				{
                    _userDataService.EarnGem (c.TopHighGems, TransactionPlace.CONTEST_REWARD);
                    Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.good_prize,ss_type, c.TopHighGems, c.ContestId, c.Title);
					OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent ("ChallengeReward", _userDataService.UserData.UserLevel, c.TopHighGems);
                }
                else if (uc.Ranking <= c.TopMidValue)
				{
                    _userDataService.EarnGem (c.TopMidGems, TransactionPlace.CONTEST_REWARD);
                    Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.good_prize,ss_type, c.TopMidGems, c.ContestId, c.Title);
					OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent ("ChallengeReward", _userDataService.UserData.UserLevel, c.TopMidGems);
					
                }
                else if (uc.Ranking <= c.TopLowValue)
				{
                    _userDataService.EarnGem (c.TopLowGems, TransactionPlace.CONTEST_REWARD);
                    Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.good_prize,ss_type, c.TopLowGems, c.ContestId, c.Title);
					OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent ("ChallengeReward", _userDataService.UserData.UserLevel, c.TopLowGems);
					
                }
                else if (submitResult >= c.GoodResultPercent)
				{
                    if (c.RewardGoodType == "coin")
					{
                        _userDataService.EarnCoin(c.RewardGoodValue, TransactionPlace.CONTEST_REWARD);
                        Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.good_prize,ss_type, c.RewardGoodValue, c.ContestId, c.Title);
						OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent ("ChallengeReward", _userDataService.UserData.UserLevel, c.RewardGoodValue);
					}
                    else if (c.RewardGoodType == "gem")
					{
                        _userDataService.EarnGem(c.RewardGoodValue, TransactionPlace.CONTEST_REWARD);
                        Mvx.Resolve<StatisticsService> ().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.good_prize,ss_type, c.RewardGoodValue, c.ContestId, c.Title);
						OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent ("ChallengeReward", _userDataService.UserData.UserLevel, c.RewardGoodValue);
					}
				}
				
                // Reaching GreatResultPercent unlocks RewardGreatValue and adds one win. Contests
                // that are not boutique, makeup or daily count as fashion wins.
                if (submitResult >= c.GreatResultPercent)
                {
                    UnlockRewardItem(c);

                    if(c.IsBoutiqueContest)
                    {
                        BoutiqueChallengesWins += 1;
                        GameController.Instance.OmgGooglePlayGameServices.SubmitBoutiqueChallengesWins(BoutiqueChallengesWins);
                    }
                    else if(c.IsMakeupContest)
                    {
                        MakeupChallengesWins += 1;
                        GameController.Instance.OmgGooglePlayGameServices.SubmitMakeupChallengesWins(MakeupChallengesWins);

                    }
                    else if(c.IsDailyContest)
                    {
                        DailyChallengesWins += 1;
                        GameController.Instance.OmgGooglePlayGameServices.SubmitDailyChallengesWins(DailyChallengesWins);

                    }
                    else
                    {
                        FashionChallengesWins += 1;
                        GameController.Instance.OmgGooglePlayGameServices.SubmitFashionChallengesWins(FashionChallengesWins);

                    }
                    
                }

				// Quest progress gets the computed score and the raw ranking.
				GameController.Instance.QuestService.GetContestReward(c,submitResult);
				GameController.Instance.QuestService.GetContestTopResult(c, uc.Ranking);

                // Rewarded = 1 removes the entry from GetUncollectedContestList.
                uc.Rewarded = 1;
            	uc.Save();
		}
		

        /// <summary>
        /// Adds the unlock only if the user does not already have it, so repeated calls add
        /// nothing.
        /// </summary>
        public void UnlockRewardItem(SellaZo.Models.DB.Contest c)
        {
            var iid = c.RewardGreatValue;
            if (!_userDataService.HasUserUnlockItem("item", iid))
            {     
                _userDataService.AddUserUnlockItem("item", iid);
            }
        }

		/// <summary>
		/// Goes through every joined contest still in the catalog and unlocks the great-reward item
		/// wherever the score reaches GreatResultPercent, whatever the Rewarded or finished state.
		/// Returns true if any contest qualified.
		/// </summary>
		public bool CheckContestFinishedAndNotRewardYet()
		{
			var returnResult = false;
			foreach (var uc in this.UserContestDictionary.Values)
			{
				var _contest = GetContest(uc.ContestId);
				if (_contest != null)
				{
                    int score = ContestService.GetScore(uc.Ranking, uc.TotalUser, _contest.BasePercent);
                    if (score >= _contest.GreatResultPercent)
					{
						UnlockRewardItem(_contest);
						returnResult = true;
					}
				}
			}
			return returnResult;
		}

		/// <summary>
		/// index 2 asks about the participation reward. Any index is true when the score reaches
		/// GreatResultPercent, and index 0 is also true for a TopLowValue rank or a good score. For
		/// example, a score of 70 with ParticipantResultPercent 50 at index 2 gives true. A missing
		/// entry or a rank of 0 or below gives false.
		/// </summary>
		public bool CanShowGoodGreatRewardInResult(SellaZo.Models.DB.Contest c, int index)
		{
            SellaZo.Models.DB.UserContest uc = GetUserContest(c.ContestId);
			if (uc == null)
			{
				return false;
			}
			if (uc.Ranking <= 0)
			{
				return false;
			}
			
			int score = ContestService.GetScore(uc.Ranking, uc.TotalUser, c.BasePercent);
			
			bool result = false;
			
			if (score >= c.ParticipantResultPercent  && index == 2)
				return true;
			
			if (score >= c.GreatResultPercent )
			{
                result = true;
			}
            else if(uc.Ranking <= c.TopLowValue && index == 0)
            {
                result = true;
            }
            else if (score >= c.GoodResultPercent  && index == 0)
			{
                result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
#endregion

        /// <summary>
        /// Writes the bytes to a temporary JPG named by contest id and game time, then hands the
        /// file to the gallery service. Gallery exceptions are swallowed, while write exceptions
        /// reach the caller.
        /// </summary>
        public void SaveToGallery(SellaZo.Models.DB.Contest c, byte[] rawData)
        {
			string outputFilePath = StoragePath.Instance.GetTemporaryPath(string.Format("contest_{0}_{1}.jpg",c.ContestId,GameTime.CurrentGameTime));
            File.WriteAllBytes(outputFilePath, rawData);

            try {
                GalleryService.SaveImageToPhotoAlbum(outputFilePath);
            } catch (Exception) {

            }

        }

        /// <summary>
        /// Recovers a straight color and alpha from the same pixel rendered on black and on white,
        /// using only the red channel. alpha = 1 - (white.r - black.r), and the color is the black
        /// render divided by alpha. For example, black r 0.25 and white r 0.75 give alpha 0.5 and r
        /// 0.5.
        /// </summary>
        public Color getColor(Color colorBlack, Color colorWhite)
        {
            var alpha = 1 + colorBlack.r - colorWhite.r;
            return new Color(colorBlack.r / alpha, colorBlack.g /alpha, colorBlack.b / alpha,alpha);
        }

        /// <summary>
        /// The transparent path treats texture as the white-background render and rewrites
        /// textureWithBlackBg in place, skipping Color.clear pixels, before encoding it as PNG. The
        /// caller's texture is therefore changed. Failures in writing or saving are logged and
        /// reported as false through the optional callback.
        /// </summary>
        public void SaveToGallery(Texture2D texture, Texture2D textureWithBlackBg, bool transparent, Action<bool> showSuccessfulPopup = null)
        {
			string outputFilePath = StoragePath.Instance.GetTemporaryPath(string.Format("snapshot_{0}.png",GameTime.CurrentGameTime));
            byte[] imageData = null;
            if (transparent)
            {
                for (int i = 0; i < texture.width; i++)
                {
                    for (int j = 0; j < texture.height; j++)
                    {
                        var tempColor = textureWithBlackBg.GetPixel(i,j);
                        var textureColor = texture.GetPixel(i, j);
                        if (tempColor != Color.clear)
                        {
                            textureWithBlackBg.SetPixel(i, j, getColor(tempColor, textureColor));
                        }
                    }
                }
                // Apply uploads the edited pixels before the PNG is encoded.
                textureWithBlackBg.Apply();
                imageData = textureWithBlackBg.EncodeToPNG();
            }
            else
            {
                imageData = texture.EncodeToPNG();
            }

            try
            {

                File.WriteAllBytes(outputFilePath, imageData);
                GalleryService.SaveImageToPhotoAlbum(outputFilePath);
				if (showSuccessfulPopup != null)
					showSuccessfulPopup(true);
            }
            catch(Exception ex)
            {
				if (showSuccessfulPopup != null)
					showSuccessfulPopup(false);
				Debug.LogException(ex);
            }
        }

        ISaveToGalleryService _galleryService;
        /// <summary>
        /// Resolved from the MvvmCross container on first use and then kept.
        /// </summary>
        public ISaveToGalleryService GalleryService
        {
            get
            {
                if(_galleryService == null)
                {
                    _galleryService = Mvx.Resolve<ISaveToGalleryService>();
                }
                return _galleryService;
            }
        }

        /// <summary>
        /// Target upload sizes in pixels: boutique is 1020×680 landscape and fashion is 640×800
        /// portrait.
        /// </summary>
        public static Vector2 BoutiqueSnapshotSize = new Vector2(1020,680);
        public static Vector2 FashionSnapshotSize = new Vector2(640,800);

        /// <summary>
        /// Returns the input when it is no larger than the target in both dimensions, since for
        /// ints the 0.5 test means width &lt;= toWidth. A 500×500 source for 640×800 therefore
        /// comes back unscaled. Otherwise alpha is dropped and the image is bilinearly resized to
        /// exactly the target, so aspect ratio is not kept.
        /// </summary>
        Texture2D ResizeTexture2D(Texture2D tex, int toWidth, int toHeight)
        {
            if (tex.width - toWidth < 0.5f && tex.height - toHeight < 0.5f)
            {
                return tex;
            }

            int scaledWidth = toWidth;
            int scaledHeight = toHeight;
            
            var scaledTexture = new Texture2D(scaledWidth, scaledHeight, TextureFormat.RGB24, false);
            
            // RGB24 takes 3 bytes per pixel with no padding. LoadRawTextureData needs this exact
            // size.
            var scaledPixels = new byte[scaledWidth * 3 * scaledHeight];

            
            var originalPixels = tex.GetPixels32();
            var bodyPixels = new byte[(tex.width * tex.height) * 3];
            
            int j = 0;
            // Packs the RGBA32 pixels into tight RGB triples in the order GetPixels32 returns
            // them.
            foreach (var color in originalPixels)
            {

				bodyPixels[j] = color.r;
				bodyPixels[j + 1] = color.g;
				bodyPixels[j + 2] = color.b;
                j += 3;
            }
            // Both arrays are pinned so the native resize gets stable pointers. The finally block
            // frees both handles even when the call throws.
            var pin_bodyPixels = System.Runtime.InteropServices.GCHandle.Alloc(bodyPixels, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pin_scaledPixels = System.Runtime.InteropServices.GCHandle.Alloc(scaledPixels, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                EvdaFen.Imaging.ImagingWrapper.ResizeBilinearRGB24(
                    pin_bodyPixels.AddrOfPinnedObject(), tex.width, tex.height,
                    pin_scaledPixels.AddrOfPinnedObject(), 0 , 0, scaledWidth, scaledHeight, scaledWidth);
            }
            finally
            {
                pin_scaledPixels.Free();
                pin_bodyPixels.Free();
            }

            scaledTexture.LoadRawTextureData(scaledPixels);
            scaledTexture.Apply();
            
            return scaledTexture;
        }

		/// <summary>
		/// Refills the user's keys to the maximum and saves the user data.
		/// </summary>
		public void CheatResetKey()
		{
            _userDataService.UserData.UserKey = _userDataService.UserData.UserMaxKey;
            _userDataService.UserData.Save();
		}

		/// <summary>
		/// Posts the raw bytes without resizing, with a random device id from 0 to 999,999,999 and
		/// record_id 0. Any response counts as success without being read. Transport errors give
		/// (false, -2).
		/// </summary>
		public void CheatSubmitSnapshot(SellaZo.Models.DB.Contest c, byte[] img, Action<bool, int> cb)
		{
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                    bool success = true;
                    cb(success, 0);
                });
            });
            
            ContestSystemWebService ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            string img_data_str = Convert.ToBase64String(img);
            
            condition.Add("contest_id", c.ContestId);
            System.Random random = new System.Random();
            condition.Add("device_unqiue_id", random.Next(0, 1000000000));
            condition.Add("record_id", 0);
            condition.Add("image_data", img_data_str);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            
            var request = ws.ActionSubmitContest(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {
                    
                }
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                    if (cb != null)
						cb(false, -2);
                });
            });

            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
		}

		/// <summary>
		/// Unlike GetAllList, this keeps blacklisted contests. It selects by the local clock
		/// against StartTime.
		/// </summary>
		public List<SellaZo.Models.DB.Contest> GetCheatAllContestList()
		{
			var all = ContestDictionary.Values;
            return all.Where(x => x.StartTime <= System.DateTime.Now).ToList();
		}
		public List<int> CheatContestIds = new List<int>();
		/// <summary>
		/// Follows the order of CheatContestIds and skips ids missing from the catalog.
		/// </summary>
		public List<SellaZo.Models.DB.Contest> GetCheatSpecificContestList()
		{
			List<SellaZo.Models.DB.Contest> result = new List<SellaZo.Models.DB.Contest>();
			foreach (var i in CheatContestIds)
			{
                if (ContestDictionary.ContainsKey(i))
                {
                    result.Add(ContestDictionary[i]);
                }
			}
			return result;
		}
		public List<SellaZo.Models.DB.Contest> GetCheatFashionContestList()
		{
            var all = ContestDictionary.Values;
            return all.Where(x => x.IsFashionContest).ToList();
		}

		public List<SellaZo.Models.DB.Contest> GetCheatBoutiqueContestList()
		{
			var all = ContestDictionary.Values;
            return all.Where(x => x.IsBoutiqueContest).ToList();
		}

		/// <summary>
		/// Calls the reset-voting action for this device and contest. cb gets the parsed success
		/// flag, or false on transport error, on the main thread.
		/// </summary>
		public void CheatResetVoting(SellaZo.Models.DB.Contest c, Action<bool> cb)
		{
            DataModel.JsonResponseHandler jsonResponseHandler = new DataModel.JsonResponseHandler((jsonResponse, dataModelRequest) => {
                
                Hashtable data = jsonResponse.GetJsonData();
                
                bool success = false;
                if (data.ContainsKey("success"))
                {
                    int s = 0;
                    int.TryParse(data["success"] as string, out s);
                    success = s > 0;
                }

				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
				{
					if (cb != null)
						cb(success);
				});
            });
            
            ContestSystemWebService ws = new ContestSystemWebService();
            
            var condition = new DataModel.Conditions();
            
            condition.Add("contest_id", c.ContestId);
            condition.Add("device_unqiue_id", SystemInfo.DeviceUniqueIdentifier);
            condition.Add("platform", BuildPlatform.GetCurrentPlatform(false).ToString());
            condition.Add("brand", GetBrand());
            condition.Add("is_beta", IsBeta ? 1 : 0);
            
            var request = ws.ActionCheatResetVotingKey(condition, jsonResponseHandler);
            request.ErrorHandler = ((exceptions) => {
                foreach (var e in exceptions)
                {
                    
                }
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                    if (cb != null)
						cb(false);
                });
            });
            
            request.Priority(DataModelRequest.RequestPriority.High)
                .Commit();
		}

		/// <summary>
		/// Removes only the saved top-ten. The in-memory list and the cache id entry stay, and
		/// Preferences is not flushed here.
		/// </summary>
		public void CheatResultTop10(SellaZo.Models.DB.Contest c)
		{
			Preferences.Instance.DeleteKey(c.ContestTopTenKey);
		}

        public bool IsSnapshotBoutique
        {
            get;
            set;
        }
        
        /// <summary>
        /// Flags stored in Preferences and flushed on every set. They are static, so they do not
        /// depend on the service instance.
        /// </summary>
        public static bool FashionContestShownToday
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetBool("FashionContestShownToday");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetBool("FashionContestShownToday", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        public static bool BoutiqueContestShownToday
        {
            get
            {
                return EvdaFen.IO.Preferences.Instance.GetBool("BoutiqueContestShownToday");
            }
            set
            {
                EvdaFen.IO.Preferences.Instance.SetBool("BoutiqueContestShownToday", value);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        SellaZo.Models.DB.Contest _newestEnterableContest;
        /// <summary>
        /// Recomputed when nothing is cached or the cached contest has been viewed. The pick is the
        /// open, unviewed, downloaded and unlocked contest with the earliest StartTimestamp, and on
        /// ties an unjoined one comes first because false sorts before true. A null result makes
        /// every read recompute.
        /// </summary>
        public SellaZo.Models.DB.Contest NewestEnterableContest
        {
            get
            {
                if (_newestEnterableContest == null || _newestEnterableContest.IsViewed)
                {
                    _newestEnterableContest = GetEnterList().Where(x => !x.IsViewed && GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(x) && (_userDataService.UserData.UserLevel >= x.UnlockLevel)).OrderBy(x => x.StartTimestamp).ThenBy(x => this.HasJoinContest(x.ContestId)).FirstOrDefault();
                }
                return _newestEnterableContest;
            }
        }

        bool _isContestServiceReady = false;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsContestServiceReady
        {
            get { return _isContestServiceReady; }
            set
            {
                if (_isContestServiceReady != value)
                {
                    _isContestServiceReady = value;
                    RaisePropertyChanged(() => IsContestServiceReady);
                }
            }
        }

        /// <summary>
        /// "24" for sn_daily contests and "48" for all others.
        /// </summary>
        public string GetContestVotingHours(SellaZo.Models.DB.Contest contest)
        {
            if (contest.ContestType == "sn_daily")
                return "24";
            return "48";
        }

        /// <summary>
        /// Formats the time left until EndTimestamp against ServerTime. For example, 90061 s gives
        /// "1d1h1m" and 3725 s gives "1h2m5s". It returns "Soon" when the span's Seconds component
        /// is negative.
        /// </summary>
        public string GetContestEnterRemainingTime(SellaZo.Models.DB.Contest contest)
        {
            if (contest == null)
                return "N/A";
            
            TimeSpan timeSpan = TimeSpan.FromSeconds(contest.EndTimestamp - ServerTime);
            if (timeSpan.Seconds < 0)
                return "Soon";
            if (timeSpan.Days > 0)
                return timeSpan.Days.ToString() + "d" + timeSpan.Hours.ToString() + "h" + timeSpan.Minutes.ToString() + "m";
            else
                return timeSpan.Hours.ToString() + "h" + timeSpan.Minutes.ToString() + "m" + timeSpan.Seconds.ToString() + "s";
        }

        /// <summary>
        /// Seconds until entry closes, which is negative after EndTimestamp. A null contest gives
        /// 0.
        /// </summary>
        public int GetContestEnterRemainingTimeSecs(SellaZo.Models.DB.Contest contest)
        {
            if (contest == null)
                return 0;
            
            TimeSpan timeSpan = TimeSpan.FromSeconds(contest.EndTimestamp - ServerTime);
            return (int)timeSpan.TotalSeconds;
        }

        
        /// <summary>
        /// The voting end is taken as EndTimestamp plus 172800 s. It returns "Soon" when the span's
        /// Seconds component is not positive, and otherwise uses the same format as the entry
        /// countdown.
        /// </summary>
        public string GetContestVoteRemainingTime(SellaZo.Models.DB.Contest contest)
        {
            if (contest == null)
                return "N/A";
            
            TimeSpan timeSpan = TimeSpan.FromSeconds(contest.EndTimestamp + 2 * 24 * 3600 - ServerTime);
            if (timeSpan.Seconds <= 0)
                return "Soon";
            if (timeSpan.Days > 0)
                return timeSpan.Days.ToString() + "d" + timeSpan.Hours.ToString() + "h" + timeSpan.Minutes.ToString() + "m";
            else
                return timeSpan.Hours.ToString() + "h" + timeSpan.Minutes.ToString() + "m" + timeSpan.Seconds.ToString() + "s";
        }

        /// <summary>
        /// The top-ten cache expires all at once. When no reset time is stored, or
        /// ContestTopTenExpireMinutes have passed since the last one, the cached id list is emptied
        /// and the reset time is set to now. For example, with 60 minutes and a reset 61 minutes
        /// ago, every contest reads as expired. Otherwise a contest is fresh only if its id string
        /// is in the list.
        /// </summary>
        public bool IsTopTenExpired(int contestId)
        {

            var lastResetDate = Preferences.Instance.GetDateTime("ContestTopTenExpireDate");
            if (!lastResetDate.HasValue)
            {
                //clean the top10 Cache
                Preferences.Instance.SetArrayList("ContestTopTenCache", new ArrayList());
                Preferences.Instance.SetDateTime("ContestTopTenExpireDate", System.DateTime.UtcNow);
                Preferences.Instance.Save();
            }
            else if ((System.DateTime.UtcNow - lastResetDate.Value).TotalMinutes >= GameController.Instance.ContestTopTenExpireMinutes)
            {
                Preferences.Instance.SetArrayList("ContestTopTenCache", new ArrayList());
                Preferences.Instance.SetDateTime("ContestTopTenExpireDate", System.DateTime.UtcNow);
                Preferences.Instance.Save();
            }

            var ContestTopTenCache = Preferences.Instance.GetArrayList("ContestTopTenCache", new ArrayList());
            if (ContestTopTenCache.Contains(contestId.ToString()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ids are stored as strings to match the Contains check in IsTopTenExpired. With saveNow
        /// false, the caller must flush Preferences itself.
        /// </summary>
        public void AddTopTenCache(int contestId,bool saveNow)
        {
            ArrayList ContestTopTenCache = Preferences.Instance.GetArrayList("ContestTopTenCache", new ArrayList());
            if (ContestTopTenCache.Contains(contestId.ToString()))
            {
                return;
            }
            ContestTopTenCache.Add(contestId.ToString());
            Preferences.Instance.SetArrayList("ContestTopTenCache", ContestTopTenCache);
            if (saveNow)
            {
                Preferences.Instance.Save();
            }
        }
        /// <summary>
        /// Drops the entry from the dictionary and the database, and removes the id from the
        /// finished list with an immediate save. The cached finished-contest lists are not reset
        /// here.
        /// </summary>
        public void RemoveUserContest(int contestId)
        {
			var uc = GetUserContest(contestId);
            if (uc == null)
                return;
			UserContestDictionary.Remove(contestId);
            
            uc.Remove();
            
            
            if (FinishedContestIdList.Contains(contestId))
            {
                FinishedContestIdList.Remove(contestId);
                SaveFinishedContestIdList();
            }
        }
        /// <summary>
        /// Runs only on UTC days of the month divisible by 15, which are the 15th and the 30th. For
        /// contests that ended more than 14 days ago, it deletes the four image files, but only
        /// when the fashion file exists. The other three are deleted without their own existence
        /// checks.
        /// </summary>
        public void RemoveUnusedContestImages()
        {
            var utc_date = System.DateTime.UtcNow;
            if (utc_date.Day % 15 != 0)
                return;
            
            List<string> daysList = new List<string>();

            foreach (var item in ContestDictionary) 
            {
                var diff = System.DateTime.UtcNow.Subtract(item.Value.EndTime);
                
                if (diff.TotalDays > 14)
                {
                    string fashion_path = EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(item.Value.FashionPath);
                    
                    string mood_board_bg_path = EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(item.Value.MoodboardPath);
                    string mood_board_pic_path = EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(item.Value.MoodboardIconPath);
                    string tip_image_path = EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(item.Value.TipImagePath);
                    
                    if (System.IO.File.Exists(fashion_path))
                    {
                        System.IO.File.Delete(fashion_path);
                        System.IO.File.Delete(mood_board_bg_path);
                        System.IO.File.Delete(mood_board_pic_path);
                        System.IO.File.Delete(tip_image_path);
                    }
                    
                }
                else 
                {
                    daysList.Add(string.Format("id: {0}, end date: {1}, total day: {2}",item.Value.ContestId,item.Value.EndTime.ToString(),diff.TotalDays));
                }
            }
        }
    }
}
