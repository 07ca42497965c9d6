/*
 * Wraps one player quest record together with its quest definition and an optional list of task
 * wrappers, and exposes their values with defaults (0, empty string or DateTime.MinValue) where
 * the definition or task record is missing. The new and in-progress flags are read once from
 * Preferences, under keys built from the quest id, and kept in nullable fields. LastUpdateGameTime
 * may refresh or save the player record as a side effect, and SortOrder builds on it. OmgTask does
 * the same for a single task definition and the player's task record.
 */
using System;
using System.Collections.Generic;
using EvdaFen.Data;
using EvdaFen.IO;
using SellaZo.Models.DB;
using Cirrious.CrossCore;

namespace SellaZo.Services
{
	public class OmgQuest
	{
		private List<OmgTask> _taskList;
		private Quest _questInfo;
		private UserQuest _userQuest;
		/// <summary>
		/// Left null until the UserDataService property first resolves it.
		/// </summary>
		private UserDataService _UserDataService;	
		private DateTime _lastUpdateGameTime = DateTime.MinValue;
		/// <summary>
		/// Null means the flag has not yet been read from Preferences; after the first read, the
		/// cached value is returned instead of reading Preferences again.
		/// </summary>
		private bool? _isNew;
		private bool? _isProgress;

		public OmgQuest(UserQuest uq, Quest qInfo, List<OmgTask> tList = null)
		{
			_userQuest = uq;
			_questInfo = qInfo;
			_taskList = tList;
		}
		
		public Quest QuestInfo
		{
			get {
				return _questInfo;
			}
		}
		
		public UserQuest UserQuest
		{
			get {
				return _userQuest;
			}
		}
		
		public UserDataService UserDataService
		{
			get{
				// Resolves the service from the MvvmCross container on first use and reuses it
				// afterwards.
				return _UserDataService ?? ( _UserDataService = Mvx.Resolve<UserDataService>());
			}	
		}

		public string BoutiqueName {
			get {
				string afterlocalizeText = string.Empty;
				// Returns an empty string when there is no quest definition, the boutique id is
				// zero or negative, or the boutique lookup returns null.
				if(QuestInfo != null && QuestInfo.BoutiqueId > 0) {
					var boutique = UserDataService.GetBoutique(QuestInfo.BoutiqueId);
					if(boutique != null) {
						afterlocalizeText = boutique.BoutiqueName;
					}
				}
				
				return afterlocalizeText;
			}
		}
		
		public int RequiredLevel
		{
			get {
				return _questInfo.RequiredLevel;
			}
		}

		public string Code
		{
			get {
				return _questInfo.Code;
			}
		}
		
		public bool IsFinished()
		{
			// States are compared as exact, case-sensitive strings, so a record matches at most
			// one of these three checks.
			return _userQuest.State == "finished";
		}
		
		public bool IsRewarded()
		{
			return _userQuest.State == "rewarded";
		}
		
		public bool IsOutdated()
		{
			return _userQuest.State == "outdated";
		}

		public List<OmgTask> TaskList
		{
			get {
				return _taskList;
			}
		}
		
		public int GetTotalTask()
		{
			if(_taskList != null){
				return _taskList.Count;
			}
			return 0;
		}
		
		/// <summary>
		/// Counts only tasks whose IsTaskFinish is true. For example, three tasks with two finished
		/// give 2, and a null list gives 0.
		/// </summary>
		public int GetFinishedTask()
		{
			var count = 0;
			if(_taskList != null){
				foreach(var t in _taskList){
					if(t.IsTaskFinish()){
						count++;
					}
				}
                return count;
			}
			return 0;
		}
		
		public int RewardCoins
		{
			get {
				if(_questInfo != null){
					return _questInfo.RewardCoin;
				}
				return 0;
			}
		}
		
		public int RewardGems
		{
			get {
				if(_questInfo != null){
					return _questInfo.RewardGem;
				}
				return 0;
			}
		}
		
		public int RewardTickets
		{
			get {
				if(_questInfo != null){
					return _questInfo.RewardTickets;
				}
				return 0;
			}
		}
		
		public int RewardXp
		{
			get {
				if(_questInfo != null){
					// Passes the base XP from the definition and the current VIP level to
					// getVipQuestXP, so the value shown depends on the player's VIP level when it
					// is read.
					return UserDataService.getVipQuestXP(UserDataService.CurrentVIPLevelConfig.VipLevel, _questInfo.RewardXp);
				}
				return 0;
			}
		}
		
		public string Title
		{
			get {
				if(_questInfo != null){
					return _questInfo.Title;
				}
				return string.Empty;
			}
		}
		
		public string Description
		{
			get {
				if(_questInfo != null){
					return _questInfo.Description;
				}
			    return string.Empty;
			}
		}
		
		public string Tag
		{
			get {
				if(_questInfo != null){
					return _questInfo.Hashtags;
				}
				return string.Empty;
			}
		}

		public int OpenDialogId
		{
			get {
				if(_questInfo != null){
					return _questInfo.OpenDialogId;
				}
				return 0;
			}
		}
		
		public int CloseDialogId
		{
			get {
				if(_questInfo != null){
					return _questInfo.CloseDialogId;
				}
				return 0;
			}
		}

		public bool IsNew{
			get
			{
				if(!_isNew.HasValue)
				{
					// A missing key counts as false. The key uses the definition's QuestId
					// directly, not the guarded QuestId property.
					if(Preferences.Instance.HasKey( "is_new_quest_" + _questInfo.QuestId ))
					{
						_isNew =  Preferences.Instance.GetBool( "is_new_quest_" + _questInfo.QuestId );
					}
					else
					{
						_isNew = false;
					}		
				}
				return _isNew.Value;
			}
			set{
				_isNew = value;
				// Updates the cache first, then writes the value and saves Preferences at once, so
				// it survives a restart.
				Preferences.Instance.SetBool( "is_new_quest_" + _questInfo.QuestId , value);
				Preferences.Instance.Save();
			}
		}

		public bool IsProgress{
			get{
				if(!_isProgress.HasValue)
				{
					if(Preferences.Instance.HasKey( "is_progress_quest_" + _questInfo.QuestId ))
					{
						_isProgress =  Preferences.Instance.GetBool( "is_progress_quest_" + _questInfo.QuestId );
					}
					else
					{
						_isProgress = false;
					}		
				}
				
				return _isProgress.Value;
			}
			set{
				_isProgress = value;
				Preferences.Instance.SetBool( "is_progress_quest_" + _questInfo.QuestId , value);
				Preferences.Instance.Save();
			}
		}

		public void UpdateLastUpdateGameTime()
		{
			UserQuest.UpdateLastUpdateGameTime();
		}

		public DateTime LastUpdateGameTime {
			get {
				// A stored time later than UtcNow is refreshed through UpdateLastUpdateGameTime
				// before it is used, so the comparison treats the stored value as UTC.
				if(UserQuest.LastUpdateGameTime > DateTime.UtcNow)
				{
					UserQuest.UpdateLastUpdateGameTime();
				}
				// MinValue means the record has never been stamped.
				if(UserQuest.LastUpdateGameTime == DateTime.MinValue)
				{
					if(IsNew || IsProgress)
					{
						// จะ update ให้เด้งไปด้านบนเป็น Quest ใหม่
						UserQuest.UpdateLastUpdateGameTime();
					}
					else
					{
						// Quests that are neither new nor in progress are stamped one second after
						// MinValue and saved. Later reads then skip this branch while the quest
						// still sorts at the earliest time.
						UserQuest.LastUpdateGameTime = DateTime.MinValue.AddSeconds(1);
						UserQuest.Save();
					}
				}
				return UserQuest.LastUpdateGameTime;
			}
		}

		/// <summary>
		/// Changing the sort key changes how quests are ordered wherever this value is used.
		/// </summary>
		public DateTime SortOrder {
			get {
				if(QuestInfo != null)
				{
					// Time-limited, duration and event quests sort by their end time. Every other
					// quest, including one with no definition, sorts by LastUpdateGameTime, which
					// may write to the player record.
					if(QuestInfo.IsTimeLimitQuest || QuestInfo.IsDurationQuest || QuestInfo.IsQuestEvent)
					{
						return UserQuest.EndTime;
					}
				}
				return LastUpdateGameTime;
			}
		}

		/// <summary>
		/// Deletes the three stored keys for this quest and saves. The cached _isNew and
		/// _isProgress values are left as they are, so this instance keeps returning them, while a
		/// new instance would read false.
		/// </summary>
		public void RemoveCache(){
			Preferences.Instance.DeleteKey( "is_new_quest_" + _questInfo.QuestId );
			Preferences.Instance.DeleteKey( "is_progress_quest_" + _questInfo.QuestId );
			Preferences.Instance.DeleteKey( "last_update_time_quest_" + _questInfo.QuestId );
			Preferences.Instance.Save();
		}
	
		public bool HaveUnlockReward(){
			// True for any UnlockType other than "none", including types that none of the
			// HaveUnlock checks below match.
			return _questInfo != null && _questInfo.UnlockType != "none";
		}

		public bool HaveShopperAction(){
			// Only a positive ShopperAction counts as a shopper action.
			return _questInfo != null && _questInfo.ShopperAction > 0;
		}

		public int UnlockId {
			get{
				if(_questInfo != null){
					return _questInfo.UnlockId;
				}
				return 0;
			}
		}

		public int ShopperAction{
			get{
				if(_questInfo != null){
					return _questInfo.ShopperAction;
				}
				return 0;
			}
		}
		
		public int ShopperId{
			get{
				if(_questInfo != null){
					return _questInfo.ShopperId;
				}
				return 0;
			}
		}
		
		public int ShopperBoutiqueId{
			get{
				if(_questInfo != null){
					return _questInfo.ShopperBoutiqueId;
				}
				return 0;
			}
		}
		
		public float ShopperDuration{
			get{
				if(_questInfo != null){
					return _questInfo.ShopperDuration;
				}
				return 0f;
			}
		}
		
		public DateTime ShopperEndDate{
			get{
				if(_questInfo != null){
					return _questInfo.ShopperEndDate;
				}
				return DateTime.MinValue;
			}
		}

		public bool HaveUnlockCharacter(){
			return _questInfo != null && _questInfo.UnlockType == "staff";
		}
		
		public bool HaveUnlockProduct()
		{
			return _questInfo != null && _questInfo.UnlockType == "product";
		}
		
		public bool HaveUnlockFurniture()
		{
			return _questInfo != null && _questInfo.UnlockType == "furniture";
		}
		
		public bool HaveUnlockWallpaper()
		{
			return _questInfo != null && _questInfo.UnlockType == "wallpaper";
		}
		
		public bool HaveUnlockFloorTile()
		{
			return _questInfo != null && _questInfo.UnlockType == "floor_tile";
		}
		
		public bool HaveUnlockYouCustomization()
		{
			return _questInfo != null && _questInfo.UnlockType == "you_customization";
		}
		
		public bool HaveUnlockPose()
		{
			return _questInfo != null && _questInfo.UnlockType == "pose";
		}
		
		public bool HaveUnlockOccasion()
		{
			return _questInfo != null && _questInfo.UnlockType == "occasion";
		}

		public int OwnerCharacterId {
			get{
				if(_questInfo != null){
					return _questInfo.QuestOwnerId;
				}
				return 0;
			}
		}

		public int QuestId
		{
			get {
				if(_questInfo != null)
				{
					return _questInfo.QuestId;
				}
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Pairs a task definition with its quest definition and the player's record for that task.
	/// Each value falls back to a default when the definition or record is null.
	/// </summary>
	public class OmgTask
	{
		private Task _taskInfo;		
		private UserTask _userTask;
		private Quest _questInfo;
		
		public OmgTask(Task tinfo, Quest questInfo, UserTask ut)
		{
			_taskInfo = tinfo;
			_questInfo = questInfo;
			_userTask = ut;
		}
		
		public Task TaskInfo {
			get {
				return _taskInfo;
			}
		}
		
		public Quest QuestInfo {
			get {
				return _questInfo;
			}
		}
		
		public UserTask UserTask {
			get {
				return _userTask;
			}
		}
		
		public int GetTaskId()
		{
			if(_userTask != null){
				// Taken from the player record, while TaskId below comes from the definition. Both
				// give 0 when their source is null.
				return _userTask.TaskId;
			}
			return 0;
		}
		
		public bool IsTaskFinish()
		{
			// Needs both the definition and the player record. A record marked "finished" without
			// a definition still counts as unfinished.
			return _taskInfo != null && _userTask != null && _userTask.State == "finished";
		}
		
		public int GetFulFill()
		{
			if(_userTask != null){
				return _userTask.FulfillCount;
			}
			return 0;
		}
		
		public int GetRequireCount()
		{
			if(_taskInfo != null){
				// Returns the same value as the VariableN property.
				return _taskInfo.VariableN;
			}
			return 0;
		}

		public int VariableC {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableC;
				}
				return 0;
			}
		}

		public int VariableD {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableD;
				}
				return 0;
			}
		}

		public int VariableX {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableX;
				}
				return 0;
			}
		}

		public int VariableY {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableY;
				}
				return 0;
			}
		}
		
		public string VariableS {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableS;
				}
				// Falls back to the string "0", not to an empty string.
				return "0";
			}
		}

		public int VariableZ {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableZ;
				}
				return 0;
			}
		}

		public int VariableN {
			get{
				if(_taskInfo != null){
					return _taskInfo.VariableN;
				}
				return 0;
			}
		}

		public string TaskType {
			get{
				if(_taskInfo != null){
					return _taskInfo.TaskType;
				}
                return string.Empty;
			}
		}

		public int SkipGems {
			get{
				if(_taskInfo != null){
					return _taskInfo.SkipCostGem;
				}
				return 0;
			}
		}

		public bool CanSkipByGems {
			get{
				// Returns true whatever the definition holds. SkipGems gives the gem cost
				// separately.
				return true;
			}
		}

		public int PrereqTaskId {
			get{
				if(_taskInfo != null){
					return _taskInfo.PrereqTaskId;
				}
				return 0;
			}
		}

		public bool HavePrereqTask {
			get {
				// With no definition, PrereqTaskId is 0, so this is false.
				return PrereqTaskId > 0;
			}
		}

		public int TaskId {
			get{
				if(_taskInfo != null)
				{
					return _taskInfo.TaskId;
				}
				return 0;
			}
		}
	}
}
