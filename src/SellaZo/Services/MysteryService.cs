/*
 * Runs a mystery box gacha: it keeps per-user states for configured mystery sets, builds a pool of
 * set contents the player has not unlocked yet, draws rewards for a grid of boxes and grants them
 * when a box is opened. FullMysterySetDict loads sets and contents from the SQLite connection
 * once, and UpdateAvailableMysterySet uses it to re-evaluate every set through
 * UpdateOrCreateUserMysterySet and rebuild the pool. That update runs on construction, on quest
 * completion and on each level-up. OpenMysteryBox calls GenerateRewardItem, which picks a reward
 * type by weight and then a concrete reward, and then grants it, removes drawn content from the
 * pool and spends one pick. SetMysterySetState saves set states and keeps NewMysterySetCount, a
 * list of set ids watched through property change notifications, in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using SellaZo.Models;
using SellaZo.Models.DB;
using SQLite;
using UnityEngine;

namespace SellaZo.Services
{
	public class MysteryService : MvxNotifyPropertyChanged
	{
		/// <summary>
		/// Key under which OnGameTick is registered with the game controller's tick actions in the
		/// constructor.
		/// </summary>
		private string _TimerKey = "MysteryServiceTimer";

		/// <summary>
		/// Static cache shared by all instances; -1 means the refresh period has not been read from
		/// config yet.
		/// </summary>
		private static float _TimePeriod = -1;
		/// <summary>
		/// -1 means not yet read; filled from config on the first read of _FirstPackGemAmount and
		/// kept afterwards.
		/// </summary>
		private int _firstPackGemAmount = -1;

		/// <summary>
		/// String values stored in UserMysterySet.State and compared by value; note that NEWS is
		/// stored as "new".
		/// </summary>
		public class UserMysterySetState
		{
			public static readonly string NONE = "none";
			public static readonly string HIDDEN = "hidden";
			public static readonly string LOCK = "lock";
			public static readonly string READY = "ready";
			public static readonly string NEWS = "new";
			public static readonly string OUTDATE = "out_date";
			public static readonly string FINISH = "finish";
			public static readonly string REWARD = "reward";
			public static readonly string PROGRESS = "progress";
		}

		/// <summary>
		/// Pairs a reward type with an id during furniture draws; the draws below only ever create
		/// entries of type Furniture.
		/// </summary>
		private struct FurnitureSubType
		{
			public MysteryBoxTypeEnum type;
			public int id;
		}
		
		/// <summary>
		/// Called at the end of UpdateAvailableMysterySet, when non-null, with the number of cached
		/// user set rows whose state is "new".
		/// </summary>
		private System.Action<int> OnMysterySetUpdated;
        /// <summary>
        /// Set when the player reaches the unlock level, and cleared by InitializeMysteryBox once
        /// the next gacha date update calls back.
        /// </summary>
        public bool WaitingToInitialize = false;
		/// <summary>
		/// Ids of sets whose state became progress, new or finish; SetMysterySetState adds and
		/// removes ids here.
		/// </summary>
		private List<int> _NewMysterySetCount = new List<int>();
		/// <summary>
		/// Reward types that produced no candidate in a draw; TypeWeightPool skips them,
		/// GenerateRewardItem uses the first one to pick a fallback type, and RefreshBoxes clears
		/// the list.
		/// </summary>
		private List<MysteryBoxTypeEnum> _IgnoredRewardType = new List<MysteryBoxTypeEnum>();
		/// <summary>
		/// Count of opened boxes per reward type, incremented by every OpenMysteryBox call that
		/// gets past its checks, checkOnly calls included.
		/// </summary>
		public Dictionary<MysteryBoxTypeEnum, int> TypeCountHistory = new Dictionary<MysteryBoxTypeEnum, int>();
		/// <summary>
		/// Log of drawn contents as "MysterySet:{setId}:{contentId}" or "Product::{itemId}".
		/// </summary>
		public List<string> TypeItemHistory = new List<string>();
		

		/// <summary>
		/// Needs GameController.Instance.QuestService to exist before construction. Both
		/// subscriptions re-run UpdateAvailableMysterySet so that quest and level requirements are
		/// checked again, and the final call fills the pool and the item id array before the first
		/// tick.
		/// </summary>
		public MysteryService(UserDataService uds)
		{
			UserDataService = uds;

			QuestService = GameController.Instance.QuestService;
			QuestService.OnQuestCompleted += (OmgQuest q) =>
			{
				UpdateAvailableMysterySet(false);
			};

            UserDataService.OnLevelUpAction += (int level) =>
            {
                // int.Parse throws if the config value is not an integer. Box setup only happens
                // when the new level equals the unlock level exactly and the mystery feature is
                // not locked, and it is delayed until the next gacha date update calls back.
                if (level == int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxUnlockLevel)) && !GameController.Instance.IsMysteryLocked)
                {
                    WaitingToInitialize = true;
                    UserDataService.CheckAndUpdateNextGachaDate((System.DateTime time) => 
                    {
                        InitializeMysteryBox();
                    });
                }
				// Runs on every level-up, not only at the unlock level, so level-locked sets can
				// move from lock to new.
				UpdateAvailableMysterySet(false);
            };
            
			UpdateAvailableMysterySet(false);
			GameController.Instance.AddGameTickAction(_TimerKey, OnGameTick);
		}

		/// <summary>
		/// Parsed from config on every read, unlike the cached gem amount below.
		/// </summary>
		int _FirstItemIdToGet { get { return int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxFirstPickItem)); } }
		/// <summary>
		/// Read lazily from config and kept in a static field; any negative value, including one
		/// assigned through the setter, makes the next read parse the config again.
		/// </summary>
		public static float TimePeriod { 
			get 
			{
				// refresh time
				if (_TimePeriod < 0) 
				{
					_TimePeriod = float.Parse(GameController.Instance.UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxRefreshPeriod));
				}
				return _TimePeriod;
			}
			set {
				_TimePeriod = value;
			}
		}
		int _FirstPackGemAmount
		{
			get
			{
				if (_firstPackGemAmount < 0) _firstPackGemAmount = int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxFirstPickGems));
				return _firstPackGemAmount;
			}
		}	

        /// <summary>
        /// Resets the grid of boxes to closed first and then refills the pick count.
        /// </summary>
        public void InitializeMysteryBox()
        {
            WaitingToInitialize = false;
            RefreshBoxes();
            UserDataService.RefillMysteryPicks(true);
        }

        int checkGameTick = 0;
		/// <summary>
		/// When the refresh date has passed, asks UserDataService to update the next gacha date.
		/// The (int) cast truncates, so the call only happens while the overdue time is a whole
		/// multiple of a minute: -60.4 s gives -60 and passes, -59.9 s gives -59 and does not.
		/// After a call, checkGameTick = 10 blocks further calls for the next ten ticks.
		/// </summary>
		void OnGameTick(float gameTime)
		{
            // The counter drops by one on every tick, so it is reset to 0 before it can drift
            // without bound.
            if (checkGameTick < -1000) checkGameTick = 0;
            var ts = RefreshRemainTime;
            if (ts.TotalSeconds <= 0 && ((int)RefreshRemainTime.TotalSeconds) % 60 == 0 && checkGameTick <= 0)
            {
                UserDataService.CheckAndUpdateNextGachaDate();
                checkGameTick = 10;
            }
            --checkGameTick;
		}	

		// UI
		public System.TimeSpan RefreshRemainTime
		{
			get
			{

                var lastGameDateTimeInServer = UserDataService.UserData.NextMysteryBoxDate;
                return lastGameDateTimeInServer.Subtract(EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn));
			}
		}
		// gem cost to reresh goes here
		public int MysteryBoxRefreshGemCost
		{
			get {
				return int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxGemToRefreshTimePeriod));
			}
		}

		public ITableQuery<MysterySet> GetMysterySetTable()
		{
			return UserDataService.Connection.Table<MysterySet>();
		}
		public ITableQuery<UserMysterySet> GetUserMysterySetTable()
		{
			return UserDataService.Connection.Table<UserMysterySet>();
		}
		/// <summary>
		/// Only this query object is cached; the other table getters build a new query on each
		/// call.
		/// </summary>
		public ITableQuery<MysterySetContent> GetMysterySetContentTable()
		{
			if (_MysterySetContentList==null)
				_MysterySetContentList = UserDataService.Connection.Table<MysterySetContent>();
			return _MysterySetContentList;
		}
		public ITableQuery<UserMysteryBox> GetUserMysteryBoxTable()
		{
			return UserDataService.Connection.Table<UserMysteryBox>();
		}
		public ITableQuery<MysteryBoxRewardType> GetMysteryBoxRewardTypeTable()
		{
			return UserDataService.Connection.Table<MysteryBoxRewardType>();
		}

		public UserDataService UserDataService { get; private set; }
		public QuestService QuestService { get; private set; }
		/// <summary>
		/// Compares the persisted pick count; OpenMysteryBox returns without doing anything when
		/// this is false.
		/// </summary>
		public bool HasMysteryBoxPickLeft
		{
			get
			{
				return UserDataService.UserData.MysteryBoxPick > 0;
			}
		}
		/// <summary>
		/// Loaded once, so reward type rows added to the table later are not seen.
		/// </summary>
		public List<MysteryBoxRewardType> MysteryBoxRewardTypeList 
		{
			get 
			{
				if (_MysteryBoxRewardTypeList==null)
					_MysteryBoxRewardTypeList = GetMysteryBoxRewardTypeTable().ToList();
				return _MysteryBoxRewardTypeList;
			}
		}
		private ITableQuery<MysterySetContent> _MysterySetContentList;
		private List<MysteryBoxRewardType> _MysteryBoxRewardTypeList;
		private List<UserMysteryBox> _UserMysteryBoxList;
		/// <summary>
		/// Loaded once. RefreshBoxes appends the rows it creates, so the cache and the table stay
		/// in step, and the setter replaces the cache outright.
		/// </summary>
		public List<UserMysteryBox> UserMysteryBoxList 
		{
			get 
			{
				if (_UserMysteryBoxList==null)
					_UserMysteryBoxList = GetUserMysteryBoxTable().ToList();
				return _UserMysteryBoxList;
			}
			set
			{
				_UserMysteryBoxList = value;
			}
		}
		private List<UserMysterySet> _UserMysterySetList;
		/// <summary>
		/// Loaded once; UpdateOrCreateUserMysterySet appends each new row it inserts.
		/// </summary>
		public List<UserMysterySet> UserMysterySetList 
		{
			get 
			{
				if (_UserMysterySetList==null)
					_UserMysterySetList = GetUserMysterySetTable().ToList();
				return _UserMysterySetList;
			}
			set
			{
				_UserMysterySetList = value;
			}
		}

		/// <summary>
		/// Item ids that are set rewards or item contents. The array is filled only when
		/// FullMysterySetDict is first built, and IsMysteryRewardOrContentItem depends on that.
		/// </summary>
		int[] ItemTypeContentAndRewardArray;
		Dictionary<MysterySet, List<MysterySetContent>> _FullMysterySetDict;
		/// <summary>
		/// Built once: every MysterySet row maps to its contents, filtered by MysterySetId. The ids
		/// of item rewards and item contents are gathered into ItemTypeContentAndRewardArray during
		/// the same build. Callers here that index the dictionary pass keys taken from it.
		/// </summary>
		public Dictionary<MysterySet, List<MysterySetContent>> FullMysterySetDict 
		{
			get 
			{
				if (_FullMysterySetDict==null)
				{
					List<MysterySetContent> contentList = GetMysterySetContentTable().ToList();	
					_FullMysterySetDict = new Dictionary<MysterySet, List<MysterySetContent>>();

					var itemIdList = new List<int>();

					foreach (MysterySet set in GetMysterySetTable())
					{
						_FullMysterySetDict.Add(set, contentList.Where(x => x.MysterySetId==set.MysterySetId).ToList());

						if (set.RewardContentTypeName=="item"){
							itemIdList.Add(set.RewardContentId);
						}
					}
					
					itemIdList.AddRange(_FullMysterySetDict.SelectMany(x=>x.Value).Where(x=>x.ContentTypeName=="item").Select(x=>x.ContentId));
					ItemTypeContentAndRewardArray = itemIdList.ToArray();
				}
				return _FullMysterySetDict;
			}
		}

		/// <summary>
		/// Sets the player may currently draw from, each holding only contents not yet unlocked. It
		/// is replaced by UpdateAvailableMysterySet and shrunk as contents are drawn, and
		/// UnlockedMysterySet exposes the same dictionary.
		/// </summary>
		Dictionary<MysterySet, List<MysterySetContent>> _MysterySetGachaPool;
		public Dictionary<MysterySet, List<MysterySetContent>> UnlockedMysterySet { get{ return _MysterySetGachaPool; } }
		System.Random _Random;
		/// <summary>
		/// Seeded lazily from whole seconds since the start of the current UTC year. For example, 1
		/// Feb 00:00 UTC gives 31 × 86400 = 2,678,400.
		/// </summary>
		public System.Random Random 
		{ 
			get 
			{ 
				if (_Random==null)
				{
					double secondsSinceNewYear = (DateTime.UtcNow - new DateTime(DateTime.UtcNow.Year, 1, 1)).TotalSeconds;
					_Random = new System.Random((int)secondsSinceNewYear);
				}
				return _Random;
			}
		}

		/// <summary>
		/// Assigning a new list raises the change here; SetMysterySetState changes the list in
		/// place and raises the change itself.
		/// </summary>
		public List<int> NewMysterySetCount { 
			get{ return _NewMysterySetCount; }
			set { 
				_NewMysterySetCount = value;
				RaisePropertyChanged(()=> NewMysterySetCount);
			}
		}

		/// <summary>
		/// When non-null, TypeWeightPool returns this list unchanged instead of computing weights.
		/// </summary>
		public List<MysteryBoxTypeEnum> CheatMysteryBoxType;

		void Log(string s)
		{
		}

		/// <summary>
		/// Replaces the pool with a new dictionary. A set enters only when
		/// UpdateOrCreateUserMysterySet returns true, and it enters with only its locked contents,
		/// so a set whose contents are all unlocked can still appear with an empty list.
		/// </summary>
		public void UpdateAvailableMysterySet(bool isCheat=false)
		{
			Log ("mystery start");
			_MysterySetGachaPool = new Dictionary<MysterySet, List<MysterySetContent>>();
			foreach (var set in FullMysterySetDict)
			{
				if (UpdateOrCreateUserMysterySet(set.Key, isCheat))
				{
					List<MysterySetContent> cl = new List<MysterySetContent>();
					foreach(MysterySetContent c in set.Value)
					{
						if (!HasUnlocked(c))
						{
							cl.Add(c);
						}
					}
					_MysterySetGachaPool.Add(set.Key, cl);
				}
			}
			
			if (OnMysterySetUpdated != null)
				OnMysterySetUpdated(UserMysterySetList.Where(x=>x.State==UserMysterySetState.NEWS).ToList().Count);
			Log ("mystery end");
		}

		/// <summary>
		/// Decides, saves and reports whether a set is drawable. Existing rows in finish or reward
		/// are final. Existing timed sets follow their start and end times, and other existing rows
		/// move between the locked and active states. New rows get an initial state from their time
		/// settings, which quest and level requirements can then override.
		/// </summary>
		bool UpdateOrCreateUserMysterySet(MysterySet set, bool isCheat=false)
		{
			var us = UserMysterySetList.Where (x => x.MysterySetId == set.MysterySetId).FirstOrDefault ();
			// A missing row is inserted with state none and cached, and then falls through to the
			// initial state logic after this if/else.
			if (us == null)
			{
				us = new UserMysterySet ();
				us.MysterySetId = set.MysterySetId;
				us.State = UserMysterySetState.NONE;
				us.Create();
				UserMysterySetList.Add(us);
			} 
			else 
			{
				if (us.State==UserMysterySetState.FINISH || us.State==UserMysterySetState.REWARD) 
				{
					return false;
				}

				// For existing rows that are not final, isCheat reports drawable before any time
				// or requirement check, and leaves the state as it is.
				if (isCheat) return true;

				if (set.IsTimeLimitSet || set.IsDurationSet)
				{
					// Time-limit sets copy the set's end time on every pass; duration sets keep
					// the end time computed when their row was created.
					if (set.IsTimeLimitSet)
						us.EndTime = set.EndTime;

					// base on trigger get new state
					if (set.IsTimeTriggeredSet)
					{
						// A triggered set whose start time has not come yet is hidden, whatever
						// its earlier state was.
						if (!IsTriggerSetReady(set))
						{
							SetMysterySetState(us, UserMysterySetState.HIDDEN);
							return false;
						}
						if ((us.State == UserMysterySetState.HIDDEN || us.State == UserMysterySetState.NONE || us.State == UserMysterySetState.LOCK)
						    && set.IsLevelUnlocked(UserDataService) && set.IsQuestUnlocked(QuestService))
						{
							SetMysterySetState(us, UserMysterySetState.NEWS);
						}
					}

					// check outdated
					// base on timelimit unlock endtime
					if (IsLimitSetOutdated (set) && !isCheat)
					{
						int currentCount = GetUnlockedItemCount(set);
						// For example, a set with 6 contents of which 4 are unlocked becomes
						// outdate.
						int totalCount = FullMysterySetDict.Where(x=>x.Key.MysterySetId==set.MysterySetId).FirstOrDefault().Value.Count;

						if (currentCount < totalCount)
						{
							SetMysterySetState(us, UserMysterySetState.OUTDATE);
						}
						else if(UserDataService.HasUserUnlockItem(set.RewardContentTypeName, set.RewardContentId))
						{
							SetMysterySetState(us, UserMysterySetState.REWARD);
						}
						else
						{
							SetMysterySetState(us, UserMysterySetState.FINISH);
						}
						return false;
					}	

					// The set is still inside its window but its level or quest requirement is
					// unmet, so it is not drawable and keeps its state.
					if (!set.IsLevelUnlocked(UserDataService) || !set.IsQuestUnlocked(QuestService))
					{
						return false;
					}

					return true;
				}
				else
				{

					// not limited 
					if (us.State == UserMysterySetState.NEWS || us.State == UserMysterySetState.READY || us.State == UserMysterySetState.PROGRESS)
					{
						if (HasUnlockedAllItems(set)){
							SetMysterySetState(us, UserMysterySetState.FINISH);
							return false;
						}
						else
						{
							SetMysterySetState(us, us.State);
							return true;
						}
					}
					else if ((us.State == UserMysterySetState.HIDDEN || us.State == UserMysterySetState.NONE || us.State == UserMysterySetState.LOCK) 
					         && set.IsLevelUnlocked(UserDataService) && set.IsQuestUnlocked(QuestService))
					{
						if (set.IsTimeTriggeredSet)
						{
							// check if it's ready
							if (IsTriggerSetReady(set))
							{
								SetMysterySetState(us, UserMysterySetState.NEWS);
								return true;
							}
						}
						else 
						{
							SetMysterySetState(us, UserMysterySetState.NEWS);
							return true;
						}
					}
					// Any other state, outdate for example, stays as it is and is not drawable.
					return false;
				}
			}

			// The initial state of a new row. A triggered set whose start has not come yet keeps
			// none unless it is already outdated.
			if (set.IsDurationSet)
			{
				if (set.IsTimeTriggeredSet)
				{
					// trigger set from unlock and constant duration
					if (IsTriggerSetReady(set))
					{
						// End = game start UTC + duration + elapsed game seconds. For example, a
						// 10:00 start, a 2 h duration and 300 s give 12:05.
						us.EndTime = GameController.Instance.StartGameTimeInUTC.Add(set.DurationTimeSpan).AddSeconds(EvdaFen.GameTime.Time);
						us.State = UserMysterySetState.NEWS;
					}
					// Checked after the trigger, so an outdated set ends as outdate even when it
					// is ready; isCheat makes it new instead.
					if (IsLimitSetOutdated(set))
					{
						if (isCheat){ 
							us.State = UserMysterySetState.NEWS;
						}
						else
						{
							us.State = UserMysterySetState.OUTDATE;
						}
					}
				}
				else if (IsLimitSetOutdated(set))
				{
					if (isCheat){
						us.State = UserMysterySetState.NEWS;
					}
					else
					{
						us.State = UserMysterySetState.OUTDATE;
					}
				}
				else
				{
					// just duration set, from login calc endtime
					us.EndTime = GameController.Instance.StartGameTimeInUTC.Add(set.DurationTimeSpan).AddSeconds(EvdaFen.GameTime.Time);
					us.State = UserMysterySetState.NEWS;
				}
			}
			else if (set.IsTimeLimitSet)
			{
				// Time-limit sets use the set's fixed end time instead of a duration counted from
				// login.
				if (set.IsTimeTriggeredSet)
				{
					// trigger set with unlock, constatnt duration
					if (IsTriggerSetReady(set))
					{
						us.EndTime = set.EndTime;
						us.State = UserMysterySetState.NEWS;
					}

					if (IsLimitSetOutdated(set))
					{
						if (isCheat){
							us.State = UserMysterySetState.NEWS;
						}
						else
						{
							us.State = UserMysterySetState.OUTDATE;
						}
					}
				} 
				// start time and end time set
				else if (IsLimitSetOutdated(set))
				{
					if (isCheat){
						us.State = UserMysterySetState.NEWS;
					}
					else
					{
						us.State = UserMysterySetState.OUTDATE;
					}
				}
				else
				{
					us.EndTime = set.EndTime;
					// set.IsTimeTriggeredSet: not considered here
					us.State = UserMysterySetState.NEWS;
				}
			} 
			else
			{
				// referesh time limit set
				us.State = UserMysterySetState.NEWS;
			}

			// check level
			if (!set.IsQuestUnlocked(QuestService))
			{
				us.State = UserMysterySetState.HIDDEN;
			}
			else if (!set.IsLevelUnlocked(UserDataService))
			{
				us.State = UserMysterySetState.LOCK;
			}

			// force save 
			SetMysterySetState(us, us.State);

			if (isCheat) return true;

			// Only ready, new and progress are drawable.
			if (us.State == UserMysterySetState.READY || us.State == UserMysterySetState.NEWS || us.State == UserMysterySetState.PROGRESS)
			{
				return true;
			}

			return false;
		}

		public MysterySet GetMysterySetById(int id)
		{
			// Linear search by id; returns null when no set has that id.
			return FullMysterySetDict.Select(x=>x.Key).Where(x=>x.MysterySetId == id).FirstOrDefault();
		}

		public MysterySet GetMysterySet(UserMysterySet us)
		{
			return FullMysterySetDict.Select(x=>x.Key).Where(x=>x.MysterySetId==us.MysterySetId).FirstOrDefault();
		}

		// Get item count with normal or reward state
		public int GetUnlockedItemCount(MysterySet set)
		{
			int cnt = 0;

			foreach(MysterySetContent c in FullMysterySetDict.Where(x=>x.Key.MysterySetId==set.MysterySetId).FirstOrDefault().Value)
			{
				if (UserDataService.HasUserUnlockItem(c.ContentTypeName, c.ContentId))
				{
					cnt++;
				}
			}

			return cnt;
		}

		public bool HasUnlocked(MysterySetContent content)
		{
			return UserDataService.HasUserUnlockItem(content.ContentTypeName, content.ContentId);
		}

		// state check after update
		public bool HasUnlockedAllItems(MysterySet set)
		{
			List<MysterySetContent> noneUnlockList = FullMysterySetDict[set].Where(x=> !HasUnlocked(x)).ToList();
			return noneUnlockList.Count == 0;
		}

		/// <summary>
		/// With no set, contents of all pooled sets are flattened, and a content that appears in
		/// two sets appears twice. With a set, it is matched by id, so any instance with that id
		/// works.
		/// </summary>
		public List<MysterySetContent> GetGetchaMysteryContentsList(MysterySet set=null)
		{
			List<MysterySetContent> contentList = new List<MysterySetContent>();
			if (set==null)
			{
				contentList = _MysterySetGachaPool.SelectMany(x=>x.Value).ToList();
			}
			else
			{
				contentList = _MysterySetGachaPool.Where(x=>x.Key.MysterySetId == set.MysterySetId).SelectMany(y=>y.Value).ToList();
			}
			return contentList;
		}

		/// <summary>
		/// Adds the unlock even when the content is not in the pool, in which case the result is
		/// null.
		/// </summary>
		public UserMysterySet AddMysterySetContentItem(MysterySetContent targetContent)
		{
			UserDataService.AddUserUnlockItem(targetContent);

			// Only the first pool entry with a matching content type and id is removed, in any set.
			// The set's state becomes progress, or finish when its pool empties.
			foreach (var set in _MysterySetGachaPool)
			{
				int i = 0;
				foreach(var content in set.Value)
				{
					if (content.ContentTypeName == targetContent.ContentTypeName && content.ContentId == targetContent.ContentId)
					{
						var us = UserMysterySetList.Where(x=>x.MysterySetId == set.Key.MysterySetId).FirstOrDefault();

						// find user
						_MysterySetGachaPool[set.Key].RemoveAt(i);
						if (_MysterySetGachaPool[set.Key].Count>0)
						{
							SetMysterySetState(us, UserMysterySetState.PROGRESS);
						}
						else
						{
							SetMysterySetState(us, UserMysterySetState.FINISH);
						}
						return us;
					}
					i++;
				}
			}

			return null;
		}

		/// <summary>
		/// Ready once the start time is at or before the estimated current time, which is game
		/// start UTC plus game time seconds; equal times count as ready.
		/// </summary>
		public bool IsTriggerSetReady(MysterySet ms)
		{
			if (ms.StartTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(EvdaFen.GameTime.Time)).TotalSeconds > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Outdated only when the end time is strictly earlier than game start UTC plus game time
		/// seconds.
		/// </summary>
		public bool IsLimitSetOutdated(MysterySet ms)
		{
			if (ms.EndTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(EvdaFen.GameTime.Time)).TotalSeconds < 0)
			{
				return true;
			}
			return false;
		}

		// GET weighted pool by type: check opened type => count item(mystery box), count set(mystery set)
		// - helper -
		// 1. algo: type list => regulate distro => gacha
		// 2. controlling veriable: 
		// 		a. Weight for types defined in MysteryBoxRewardType table
		//		b. Weight for mystery set defined in MysterySet/MysterySetContent table

		public List<MysteryBoxTypeEnum> TypeWeightPool
		{
			get
			{
                if (CheatMysteryBoxType != null) return CheatMysteryBoxType;
				List<MysteryBoxTypeEnum> typeList = new List<MysteryBoxTypeEnum>();
				foreach(var type in MysteryBoxRewardTypeList)
				{
					// current boxed has same type or type is ignored, skip it
					if (UserMysteryBoxList.Where(x=>(x.State==UserMysteryBox.BoxState.OPEN || x.State==UserMysteryBox.BoxState.SHOW) && type.RewardType==x.RewardType).FirstOrDefault()!=null
						|| IsIgnoredRewardType(type.RewardType))
					{
						continue;
					}

					// add current reward type to weighted list
					for(int i=0; i<type.Weight;i++)
					{
						typeList.Add(type.RewardType);
					}
				}		
				return typeList;
			}
		}

		/// <summary>
		/// Linear scan of the small ignore list.
		/// </summary>
		public bool IsIgnoredRewardType(MysteryBoxTypeEnum type)
		{
			foreach(MysteryBoxTypeEnum itype in _IgnoredRewardType)
			{
				if (type == itype)
				{
					return true;
				}
			}
			return false;
		}

		// CHECK: for general case, for cases of resume data
		public void RefreshBoxes(int count=9)
		{	
			if (UserMysteryBoxList.Count == 0)
			{
				// init data in local db
				for(int i=0; i<count; i++)
				{
					var userBox = new UserMysteryBox();
					userBox.State = UserMysteryBox.BoxState.CLOSE;
					userBox.ContentTypeName = MysteryBoxTypeEnum.None.ToString().ToLower();
					userBox.Create();

					UserMysteryBoxList.Add(userBox);
				}
			}
			
			for (int i=0; i< count; i++)
			{
				var type = MysteryBoxTypeEnum.None;

				var userBox = UserMysteryBoxList[i];

				InitBox(type, userBox);
			}

			// Cleared after the reset so that every reward type can be drawn again in the new
			// round.
			_IgnoredRewardType = new List<MysteryBoxTypeEnum>();
		}

		/// <summary>
		/// Checks every box, whatever its state, so the same content is not placed on two boxes in
		/// the grid.
		/// </summary>
		bool IsUserMysteryBoxContain(MysteryBoxTypeEnum type, int id)
		{
			foreach (UserMysteryBox b in UserMysteryBoxList)
			{
				if (b.RewardType == type && b.ContentId == id)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Clears the box to closed, with no content and no amount, and saves it; RefreshBoxes
		/// always passes None here.
		/// </summary>
		void InitBox(MysteryBoxTypeEnum type, UserMysteryBox uBox)
		{
			uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(type);
			uBox.State = UserMysteryBox.BoxState.CLOSE;

			uBox.ContentId = 0;
			uBox.Amount = 0;
			uBox.Save();
		}

		public bool IsUnlockFirstItem
		{
			get
			{
				return UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), _FirstItemIdToGet);
			}
		}

		/// <summary>
		/// Draws a type when none is given, then fills the box and saves it as closed. Unless
		/// checkOnly is set, the very first draw is replaced by the configured first item, and the
		/// next one by the first gem pack.
		/// </summary>
		public void GenerateRewardItem(UserMysteryBox uBox, MysteryBoxTypeEnum type=MysteryBoxTypeEnum.None, bool checkOnly=false)
		{
			if (type == MysteryBoxTypeEnum.None)
			{
				List<MysteryBoxTypeEnum> weightedPool = TypeWeightPool;
				if (weightedPool.Count>0)
				{
					type = weightedPool[Random.Next(weightedPool.Count)];
				}
				else
				{
					// An empty weighted pool falls back to HighGem when the first ignored type is
					// Item, and to LowCash otherwise, including when nothing has been ignored.
					type = _IgnoredRewardType.Count > 0 ? _IgnoredRewardType[0]==MysteryBoxTypeEnum.Item ? MysteryBoxTypeEnum.HighGem : MysteryBoxTypeEnum.LowCash : MysteryBoxTypeEnum.LowCash;
				}
			}


			uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(type);
			uBox.State = UserMysteryBox.BoxState.CLOSE;
			uBox.ContentId = 0;
			uBox.Amount = 0;	
			
			// get first item
			if (!checkOnly && !IsUnlockFirstItem)
			{
				uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(MysteryBoxTypeEnum.Item);
				uBox.ContentId = _FirstItemIdToGet;
			}
			else if (!checkOnly && !UserConfigService.Instance.GetBool(UserConfigKey.FirstGachaGem)){
				uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(MysteryBoxTypeEnum.LowGem);
				uBox.Amount = _FirstPackGemAmount;
				UserConfigService.Instance.SetBool(UserConfigKey.FirstGachaGem, true);
			}
			else
			{
				switch (type)
				{
					case MysteryBoxTypeEnum.None:
						break;
					case MysteryBoxTypeEnum.Item:
					case MysteryBoxTypeEnum.Pose:
					case MysteryBoxTypeEnum.Expression:
						// Candidates come from the pool, must match the unlock type and must not
						// already be on a box.
						List<MysterySetContent> cl = new List<MysterySetContent>();
						if (type==MysteryBoxTypeEnum.Item){
							cl = GetGetchaMysteryContentsList().Where(x=>!IsUserMysteryBoxContain(MysteryBoxTypeEnum.Item, x.ContentId) && ((IUnlockableElement)x).UnlockType == UnlockTypeEnum.Item).ToList();
						}
						else if (type==MysteryBoxTypeEnum.Pose){
							cl = GetGetchaMysteryContentsList().Where(x=>!IsUserMysteryBoxContain(MysteryBoxTypeEnum.Pose, x.ContentId) && ((IUnlockableElement)x).UnlockType == UnlockTypeEnum.Pose).ToList();
						}
						else if (type==MysteryBoxTypeEnum.Expression){
							cl = GetGetchaMysteryContentsList().Where(x=>!IsUserMysteryBoxContain(MysteryBoxTypeEnum.Expression, x.ContentId) && ((IUnlockableElement)x).UnlockType == UnlockTypeEnum.Expression).ToList();
						}
						if (cl.Count>0)
						{
							List<MysterySet> setCountList = new List<MysterySet>();
							// Sets are chosen by weight among the distinct sets of the candidates,
							// then a content is chosen evenly within the chosen set. For example,
							// set A with weight 2 and 3 candidates and set B with weight 1 and 1
							// candidate give each A item 2/9 and the B item 1/3.
							var mysterySetList = cl.Select(x=>_MysterySetGachaPool.Select(z=>z.Key).Where(y=>y.MysterySetId==x.MysterySetId).FirstOrDefault()).Distinct().ToList();
							foreach (MysterySet set in mysterySetList)
							{
								for (int i = 0; i<set.Weight; i++)
								{
									setCountList.Add(set);
								}
							}
							MysterySet selectedSet = setCountList[Random.Next(0, setCountList.Count)];

							List<MysterySetContent> cl2 = cl.Where(x=>x.MysterySetId==selectedSet.MysterySetId).ToList();
							MysterySetContent selectedContent = cl2[Random.Next(0, cl2.Count)];

							uBox.ContentId = selectedContent.ContentId;
							TypeItemHistory.Add(string.Format("MysterySet:{0}:", selectedSet.MysterySetId)+uBox.ContentId);
						}
						else
						{
							// With no pool candidate, the draw falls back to catalog products that
							// are free, level-appropriate, visible, not owned, not on a box and
							// not tied to quests, events, deals, VIP or contests. A date counts as
							// unset when its string equals DateTime.MinValue's.
							var pl = UserDataService.ProductList.Select(x=>x.Value).ToList().Where(
								               x => UserDataService.GetRewardDealSet(UnlockTypeEnum.Item, x.ItemId)==null
								               && !IsUserMysteryBoxContain(MysteryBoxTypeEnum.Item, x.ItemId)
								               && x.UnlockLevel <= UserDataService.UserData.UserLevel 
								               && !x.IsHidden 
								               && !UserDataService.HasUserUnlockItem(x) 
								               && x.GemDesignCost==0 
								               && x.UnlockQuestId == 0 
								               && !UserDataService.IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, x.ItemId) 
								               && !UserDataService.IsContestRewarditem(UnlockTypeEnum.Item, x.ItemId) 
								               && x.QuestEventId == 0 
								               && x.MinVipLevel == 0
								               && x.DailyLimitedDate.ToString().Equals(DateTime.MinValue.ToString())
							).ToList();

						    if (pl.Count > 0)
						    {						
						        Product selected = pl[Random.Next(0, pl.Count)];
						        uBox.ContentId = selected.ItemId; 
							    TypeItemHistory.Add("Product::"+uBox.ContentId);
						    }
						    else
						    {
						        // Also runs for pose and expression draws, and Item is still the
						        // type added to the ignore list. The recursive call fills and
						        // saves the box as LowGem, and the outer call saves it again.
						        _IgnoredRewardType.Add(MysteryBoxTypeEnum.Item);
						        GenerateRewardItem(uBox, MysteryBoxTypeEnum.LowGem);
						    }	
						}
						break;
					case MysteryBoxTypeEnum.Furniture:
					case MysteryBoxTypeEnum.Wallpaper:
					case MysteryBoxTypeEnum.FloorTile:

						// A 50/50 choice between the strict list and the loose list. The strict
						// list leaves out quest-unlocked and owned furniture. The loose list
						// allows both, and hidden furniture only when owned. Wallpaper and floor
						// tile draws also end with a furniture content type.
						int randCount = Random.Next(0,2);
						switch(randCount)
						{    
							case 0:     
						        List<Furniture> fl = UserDataService.FurnitureList.Where(
						            x => !IsUserMysteryBoxContain(MysteryBoxTypeEnum.Furniture, x.FurnitureId)
						            && x.UnlockQuestId==0
						            && x.GemCost==0
						            && x.UnlockLevel <= UserDataService.UserData.UserLevel 
						            && !x.IsHidden 
						            && !UserDataService.HasUserUnlockItem(x) 
									&& !UserDataService.IsSpecialDealOrVIPItem(UnlockTypeEnum.Furniture, x.FurnitureId) 
									&& !UserDataService.IsContestRewarditem(UnlockTypeEnum.Furniture, x.FurnitureId)
									&& x.QuestEventId == 0
						        ).ToList();
								
								
						        // can not be done in one query ?!
						        List<FurnitureSubType> subTypeList = new List<FurnitureSubType>();
						        subTypeList.AddRange(fl.Select(x => new FurnitureSubType { type = MysteryBoxTypeEnum.Furniture, id = x.FurnitureId }));

						        if (subTypeList.Count > 0)
						        {

							        int ranFur = Random.Next(subTypeList.Count);

							        GameController.Instance.Log(string.Format("count: {0}, ran: {1}", subTypeList.Count, ranFur));

									FurnitureSubType sub = subTypeList[ranFur];
							        uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(sub.type);
							        uBox.ContentId = sub.id;

						        }
						        else
						        {
						            // An empty strict list moves on to the loose list.
						            goto case 1;
						        }
							break;
						
						case 1:
							List<Furniture> fl2 = UserDataService.FurnitureList.Where(
						                x => !IsUserMysteryBoxContain(MysteryBoxTypeEnum.Furniture, x.FurnitureId)
						            && x.GemCost==0
						            && x.UnlockLevel<= UserDataService.UserData.UserLevel 
						            && (!x.IsHidden || UserDataService.HasUserUnlockItem(x)) 
									&& !UserDataService.IsSpecialDealOrVIPItem(UnlockTypeEnum.Furniture, x.FurnitureId)
									&& !UserDataService.IsContestRewarditem(UnlockTypeEnum.Furniture, x.FurnitureId)
									&& x.QuestEventId == 0
						        ).ToList();
								
								
						        // can not be done in one query ?!
						        List<FurnitureSubType> subTypeList2 = new List<FurnitureSubType>();
						        subTypeList2.AddRange(fl2.Select(x => new FurnitureSubType { type = MysteryBoxTypeEnum.Furniture, id = x.FurnitureId }));

						        if (subTypeList2.Count > 0)
						        {

							        int ranFur2 = Random.Next(subTypeList2.Count);

							        GameController.Instance.Log(string.Format("count: {0}, ran: {1}", subTypeList2.Count, ranFur2));

									FurnitureSubType sub2 = subTypeList2[ranFur2];
							        uBox.ContentTypeName = MysteryBoxRewardType.GetRewardTypeName(sub2.type);
							        uBox.ContentId = sub2.id;

						        }
						        else
						        {
							        // ignored reward type
							        _IgnoredRewardType.Add(MysteryBoxTypeEnum.Furniture);
							        GenerateRewardItem(uBox, MysteryBoxTypeEnum.LowGem);
							        UnityEngine.Debug.LogWarning("no furniture found, get low gem instead.");
						        }
							break;
						}

						break;
					case MysteryBoxTypeEnum.LowCash:
					case MysteryBoxTypeEnum.MediumCash:
					case MysteryBoxTypeEnum.HighCash:
					case MysteryBoxTypeEnum.LowGem:
					case MysteryBoxTypeEnum.HighGem:
					case MysteryBoxTypeEnum.Ticket:
					case MysteryBoxTypeEnum.XP:
						// Currency, ticket and XP boxes carry an amount from GetRewardAmount and
						// keep ContentId 0.
						uBox.Amount = GetRewardAmount(type);
						break;
				}
			}

			uBox.Save();
		}

		/// <summary>
		/// Acts only on a box that is not open or shown and only while picks remain. With checkOnly
		/// it stops after generating and counting, so nothing is granted and no pick is spent, but
		/// the generated box has already been saved.
		/// </summary>
		public void OpenMysteryBox(UserMysteryBox uBox, bool checkOnly = false)
		{
			int type = 0;
			int id = 0;
			string name = string.Empty;

			if (uBox.State == UserMysteryBox.BoxState.OPEN || uBox.State == UserMysteryBox.BoxState.SHOW)
			{	
				GameController.Instance.LogWarning(string.Format("Box {0} already Openned.", uBox.UserMysteryBoxId));
				return;
			}
			if (!HasMysteryBoxPickLeft)
			{	
				return;
			}

			// user_mystery_box=>generate type inf
			GenerateRewardItem(uBox, MysteryBoxTypeEnum.None, checkOnly);

			// log count
			if (!TypeCountHistory.ContainsKey(uBox.RewardType))
			{
				TypeCountHistory.Add(uBox.RewardType, 1);
			}
			else
			{
				TypeCountHistory[uBox.RewardType] = TypeCountHistory[uBox.RewardType]+1;
			}
			if (checkOnly)
			{
				return;
			}
			id = uBox.ContentId;

			// mystery box get content item 
			if (!UserDataService.HasUserUnlockItem(uBox.ContentTypeName, uBox.ContentId))
			{
				UserDataService.AddUserUnlockItem(uBox.ContentTypeName, uBox.ContentId);
			}

			// send player type analytics(not item set unlocked)
			var mystery_box_reward_type_id = MysteryBoxRewardTypeList.Where(x => x.RewardType == uBox.RewardType).FirstOrDefault();
			if (mystery_box_reward_type_id != null) {
				type = mystery_box_reward_type_id.MysteryBoxRewardTypeId;
			}

			switch (uBox.RewardType)
			{
				case MysteryBoxTypeEnum.None:
				break;
				case MysteryBoxTypeEnum.Item:
				case MysteryBoxTypeEnum.Pose:
				case MysteryBoxTypeEnum.Expression:
					// content item selected, remove from pool
					bool removedFromPool = false;
					// The same pool removal as AddMysterySetContentItem. Both loops break after
					// the first removal, so enumeration stops once the list has changed.
					foreach(var set in _MysterySetGachaPool)
					{
						int i = 0;
						foreach(var content in set.Value)
						{
							if (content.ContentTypeName == uBox.ContentTypeName && content.ContentId == uBox.ContentId)
							{
								var us = UserMysterySetList.Where(x=>x.MysterySetId == set.Key.MysterySetId).FirstOrDefault();

								// find row
								_MysterySetGachaPool[set.Key].RemoveAt(i);
								if (_MysterySetGachaPool[set.Key].Count>0)
								{
									SetMysterySetState(us, UserMysterySetState.PROGRESS);
								}
								else
								{
									SetMysterySetState(us, UserMysterySetState.FINISH);
								}
								removedFromPool = true;
								break;
							}
							i++;
						}
						if (removedFromPool) break;
					}
				break;
				case MysteryBoxTypeEnum.Furniture:
					var fur = UserDataService.GetFurniture(uBox.ContentId);
					if (fur!= null) UserDataService.IncrementUserFurnitureInventory(fur.FurnitureId);
					id = uBox.ContentId;
				break;
				case MysteryBoxTypeEnum.Wallpaper:
					break;
				case MysteryBoxTypeEnum.FloorTile:
				break;
				case MysteryBoxTypeEnum.LowCash:
				case MysteryBoxTypeEnum.MediumCash:
				case MysteryBoxTypeEnum.HighCash:
					UserDataService.EarnCoin(uBox.Amount, TransactionPlace.MYSTERY_BOX);
					id = uBox.Amount;
				break;
				case MysteryBoxTypeEnum.LowGem:
				case MysteryBoxTypeEnum.HighGem:
					UserDataService.EarnGem(uBox.Amount, TransactionPlace.MYSTERY_BOX);
					id = uBox.Amount;
				break;
				case MysteryBoxTypeEnum.Ticket:
					UserDataService.EarnTicket(uBox.Amount, TransactionPlace.MYSTERY_BOX);
					id = uBox.Amount;
				break;
				case MysteryBoxTypeEnum.XP:
					UserDataService.EarnXp(uBox.Amount);
					id = uBox.Amount;
					break;
			}

			SetBoxState(uBox, UserMysteryBox.BoxState.OPEN);

			// A pick is spent only after the reward has been granted and the box saved as open.
			UserDataService.UserData.MysteryBoxPick -= 1;
			UserDataService.UserData.Save();

			// The event value is the content id for content and furniture boxes and the amount for
			// currency, ticket and XP boxes.
			TenjinService.SendEvent(string.Format("gacha_mystery_box_type_{0}", type), id);
		}

		/// <summary>
		/// Cash amounts are drawn in a level-based range, rounded with midpoints away from zero,
		/// then offset. At level 5, LowCash draws from 60–100: 73 gives 7 × 10 + 25 = 95. At level
		/// 10, HighCash draws from 320–1000: 650 gives 6.5, rounded to 7, so 700 + 70 = 770. Gems
		/// and tickets use small fixed ranges. XP at level 10 draws from 30–70: 45 gives 4.5,
		/// rounded to 5, so 50.
		/// </summary>
		int GetRewardAmount(MysteryBoxTypeEnum boxType)
		{
			int amount = 0;
			int currentUserLevel = UserDataService.UserData.UserLevel;
			double a = 0;
			switch (boxType)
			{
				case MysteryBoxTypeEnum.LowCash:
					a = Convert.ToDouble(Random.Next(20 + currentUserLevel * 8, currentUserLevel * 20 + 1));
					amount = 25 + (int)Math.Round(a/10, MidpointRounding.AwayFromZero)*10;
					break;
					
				case MysteryBoxTypeEnum.MediumCash:
					a = Convert.ToDouble(Random.Next(50 + currentUserLevel * 12, currentUserLevel * 40 + 1));
					amount = 50 + (int)Math.Round(a/50, MidpointRounding.AwayFromZero)*50;
					break;
				case MysteryBoxTypeEnum.HighCash:
					a = Convert.ToDouble(Random.Next(70 + currentUserLevel * 25, currentUserLevel * 100 + 1));
					amount = 70 + (int)Math.Round(a/100, MidpointRounding.AwayFromZero)*100;
					break;
				case MysteryBoxTypeEnum.LowGem:
					amount = Random.Next(1,3);
					break;
					
				case MysteryBoxTypeEnum.HighGem:
					amount = Random.Next(5,11);
					break;
					
				case MysteryBoxTypeEnum.Ticket:
					amount = Random.Next(1,3);
					break;
					
				case MysteryBoxTypeEnum.XP:
					a = Convert.ToDouble(Random.Next(currentUserLevel * 3, currentUserLevel * 7 + 1));
					amount = (int)Math.Round(a/10, MidpointRounding.AwayFromZero)*10;
					break;
			}
			return amount;

		}

		/// <summary>
		/// Returns the first set, in dictionary order, whose contents include the box's type name
		/// and id; returns null if none does.
		/// </summary>
		public MysterySet GetMysterySet(UserMysteryBox box)
		{
			foreach (var set in FullMysterySetDict)
			{
				foreach(MysterySetContent content in set.Value)
				{
					if (content.ContentTypeName==box.ContentTypeName && content.ContentId==box.ContentId)
					{
						return set.Key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Within each set the reward is checked before the contents; returns null when nothing
		/// matches.
		/// </summary>
		public MysterySet GetMysterySet(UnlockTypeEnum type, int id)
		{
			foreach (var set in FullMysterySetDict)
			{
				if (type == UserUnlockItem.GetUnlockTypeEnum(set.Key.RewardContentTypeName) && set.Key.RewardContentId == id)
				{
					return set.Key;
				}
				
				foreach(MysterySetContent content in set.Value)
				{
					if (content.ContentTypeName== UserUnlockItem.GetUnlockType(type) && content.ContentId==id)
					{
						return set.Key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only items are supported; any other type logs a warning and returns false. The array is
		/// filled when FullMysterySetDict is first built, which the constructor triggers.
		/// </summary>
		public bool IsMysteryRewardOrContentItem(UnlockTypeEnum type, int id)
		{
			string itemTypeName = UnlockTypeEnum.Item.ToString().ToLower();
			if (type == UnlockTypeEnum.Item)
			{
				if (ItemTypeContentAndRewardArray.Contains(id))
				{
					return true;
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("Undefined type: "+type.ToString());
			}
			return false;
		}

		/// <summary>
		/// Checks only set rewards, not contents.
		/// </summary>
		public bool IsRewardItem(UnlockTypeEnum type, int id)
		{
			foreach (var set in FullMysterySetDict)
			{
				if (UserUnlockItem.GetUnlockTypeEnum(set.Key.RewardContentTypeName) == type &&
				    id==set.Key.RewardContentId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares each content's type name with the lowercased enum name of Item.
		/// </summary>
		public bool IsMysteryContentItem(int itemId)
		{

			string itemTypeName = UnlockTypeEnum.Item.ToString().ToLower();

			foreach (var set in FullMysterySetDict)
			{
				for (int i=0; i< set.Value.Count; i++)
				{
					if (set.Value[i].ContentTypeName == itemTypeName && set.Value[i].ContentId == itemId)
					{
						return true;
					}
				}
			}
			return false;
		}
		#region currency
		/// <summary>
		/// Only tickets convert: amount × configured gems per ticket, so 3 tickets at 5 gems give
		/// 15. Any other currency logs a warning and returns 0.
		/// </summary>
		public int GetGemAmount(CurrencyType from, int amount)
		{
			int gemAmount = 0;
			switch (from)
			{
				case CurrencyType.CURRENCY_TICKET:
					gemAmount =amount*int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.MysteryBoxGemsPerTicket));
					break;
				default:
					GameController.Instance.LogWarning("Not defined gem convertion from: " + from);
					break;
			}
			return gemAmount;
		}

		/// <summary>
		/// Only gem-to-ticket is handled. The gem cost is computed from the target currency, the
		/// gems are spent, and the tickets are credited only in the success callback. For any other
		/// pair a warning is logged or nothing happens, and callBack is not called.
		/// </summary>
		public void ConvertCurrency(CurrencyType from, CurrencyType to, int amount, System.Action<bool> callBack)
		{
			switch (from)
			{
				case CurrencyType.CURRENCY_GEM:
					switch (to)
					{
						case CurrencyType.CURRENCY_TICKET:
							int gemAmount = GetGemAmount(to, amount);
							GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, gemAmount, (bool success) =>
							                                      {
								if (success){
									UserDataService.EarnTicket(amount, TransactionPlace.GEM_CONVERT);
									callBack(true);
									TenjinService.SendEvent("earn_ticket_by_gem_convert", 1);
								}
								else
								{
									callBack(false);
								}
							}, TransactionPlace.UNLOCK_MYSTERY_CONTENT);
							break;
					}
					break;
				default:
					GameController.Instance.LogWarning("Not defined convertion from: " + from);
					break;
			}
		}
		#endregion

		// DATA save state
		public void SetBoxState(UserMysteryBox box, string state)
		{
			box.State = state;
			box.Save();
		}

		/// <summary>
		/// Saves the new state and keeps NewMysterySetCount in step. The id is removed on outdate,
		/// on new→progress, and when progress, new or finish moves to ready or reward. It is then
		/// added back whenever the new state is progress, new or finish, so new→progress ends with
		/// the id present. Finish and new also send events, and the change is raised on every call.
		/// </summary>
		public void SetMysterySetState(UserMysterySet set, string state)
		{
			if (state == UserMysterySetState.OUTDATE && NewMysterySetCount.Contains(set.MysterySetId))
			{
				NewMysterySetCount.Remove(set.MysterySetId);
			}

			if (set.State == UserMysterySetState.NEWS && state == UserMysterySetState.PROGRESS){
				if(NewMysterySetCount.Contains(set.MysterySetId)) {
					NewMysterySetCount.Remove(set.MysterySetId);
				}
			} else if ((set.State==UserMysterySetState.PROGRESS || set.State == UserMysterySetState.NEWS || set.State==UserMysterySetState.FINISH) && 
				(state == UserMysterySetState.READY || state == UserMysterySetState.REWARD)) {
				if(NewMysterySetCount.Contains(set.MysterySetId)) {
					NewMysterySetCount.Remove(set.MysterySetId);
				}
			} 
			set.State = state;
			set.Save();
			if (state == UserMysterySetState.PROGRESS || state == UserMysterySetState.NEWS || state == UserMysterySetState.FINISH)
			{
				if (!NewMysterySetCount.Contains(set.MysterySetId))
				{
					NewMysterySetCount.Add(set.MysterySetId);
				}
				if(state == UserMysterySetState.FINISH) {
					TenjinService.SendEvent("complete_collection", set.MysterySetId);
				} else if (state == UserMysterySetState.NEWS) {
					TenjinService.SendEvent("unlock_collection", set.MysterySetId);
				}
			}

			RaisePropertyChanged(()=> NewMysterySetCount);
		}
	}
}
