/*
 * Tracks the player's quests and quest tasks in memory and moves each quest through the states
 * "new_quest", "finished", "rewarded" and "outdated". Preload builds this state from the static
 * quest, task and prerequisite tables and from the stored user quest and user task rows. Game
 * events call the public update methods. Each one walks the task ids filed under one task type in
 * _taskTypeToOmgTask, raises or recomputes FulfillCount, saves it, and passes the touched quest
 * ids to CheckQuestFinishAndAddNewQuest. That step finishes quests whose tasks are all done,
 * queues a reward popup for each, and offers the quests that depend on them to AddQuest, which
 * does its work later on the main thread inside a database transaction. Preload has to run before
 * any other member, since it creates every index they read, and paying out is a separate step
 * through RewardQuest and UnlockQuestReward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using C = UnityEngine.Debug;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Threading;
using UnityEngine;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using EvdaFen.IO;

namespace SellaZo.Services
{
    public class QuestService : MvxNotifyPropertyChanged
    {

        /// <summary>
        /// Preload requests this quest on every start. AddQuest's main-thread step returns at once
        /// when the quest is already loaded, so only a profile that lacks it actually receives it.
        /// AddQuest also never records this id as the new-quest id that GetNewQuestId reports.
        /// </summary>
        public const int FirstQuestId = 4001;
        public const int CustomerFeedbackQuestId = 4075;

        /// <summary>
        /// Source of every static table and every user row read in this class. User rows handed out
        /// by it are changed in place and written back through their own Save, Create and Remove
        /// calls.
        /// </summary>
        private UserDataService _userDataService;

        /// <summary>
        /// First-in, first-out list of ids of quests that have finished and still wait for their
        /// reward popup. CheckQuestFinish, ForceFinishQuest and CheckQuestFinishedAndNotRewardYet
        /// add to the back, and DequeueFinishedQuest takes from the front. Preload leaves it as it
        /// is.
        /// </summary>
        private Queue<int> _finishedQuestIdList = new Queue<int>();
        /// <summary>
        /// Maps a quest id to the ids of its prerequisite rows, which are keys of
        /// _prereqDictionary. A quest with no entry has no prerequisites at all, so
        /// CheckCanAddNewQuest lets it through once the level, VIP and day checks pass.
        /// </summary>
        private Dictionary<int, List<int>> _questToPrereqDictionary;
        /// <summary>
        /// Reverse index built only from quest-type prerequisites. The required quest id (the row's
        /// PreValue) maps to every quest that needs it. For a row with QuestId 12 and PreValue 7,
        /// finishing quest 7 makes CheckAddNewQuest look at quest 12.
        /// </summary>
        private Dictionary<int, List<int>> _questTriggerPrereqQuestDictionary;
        private Dictionary<int, QuestPrerequisite> _prereqDictionary;
        /// <summary>
        /// Maps a quest id to its task ids, in the order the task table returned them. A quest
        /// absent here has no tasks. Such a quest is loaded or added only in cheat mode or in the
        /// editor.
        /// </summary>
        private Dictionary<int, List<int>> _questToTaskDictionary;
        /// <summary>
        /// Static quest rows keyed by QuestId. ToDictionary in Preload throws if two rows share an
        /// id.
        /// </summary>
        private Dictionary<int, Quest> _questDictionary;
        /// <summary>
        /// Static task rows keyed by TaskId. When an id repeats, the last row read wins.
        /// </summary>
        private Dictionary<int, SellaZo.Models.DB.Task> _taskDictionary;
        /// <summary>
        /// Every quest currently known, whatever its state, including finished, rewarded and
        /// outdated ones. Having a key here is what stops AddQuest from adding the same quest
        /// twice.
        /// </summary>
        private Dictionary<int, OmgQuest> _omgQuestDictionary;
        /// <summary>
        /// Live tasks keyed by task id, filled only through AddOmgTaskToDictionary. Finishing a
        /// task leaves its entry in place; only RemoveQuestFromDB deletes entries.
        /// </summary>
        public Dictionary<int, OmgTask> _omgTaskDictionary;
        /// <summary>
        /// Maps a task type number (from GetTaskTypeIntValue) to the ids of tasks the event
        /// handlers still need to check. Each handler reads its own types; StockProduct, for
        /// example, reads types 1, 2 and 31. Handlers drop finished ids through UpdateTaskTypeList
        /// after their loop ends.
        /// </summary>
        private Dictionary<int, List<int>> _taskTypeToOmgTask;
        /// <summary>
        /// Maps a QuestEventId to the quests of that event. A newly added event quest uses it to
        /// take over the deadline and state of a quest of the same event that is already known.
        /// </summary>
        private Dictionary<int, List<OmgQuest>> _questEventDictionary;
        private Dictionary<int, int> _questShopperDictionary;
        /// <summary>
        /// Ids of open quests, kept in insertion order. An id is added when a quest loads or is
        /// added without being outdated, and removed when the quest finishes or is deleted.
        /// GetAvailCharacterThumbnail reads the first entry.
        /// </summary>
        public List<int> _availQuest;
        /// <summary>
        /// 0 means no quest is registered. This class only stores, returns and clears the value.
        /// </summary>
        private int _autoStartQuestId;
        public static bool ShowRewardIcon = false;
        /// <summary>
        /// Raised from AddQuest after the quest is stored, and outdated quests raise it too. It is
        /// invoked without a null check, so a handler has to be attached before any quest is added.
        /// </summary>
        public event Action<OmgQuest> OnQuestAdded;
        /// <summary>
        /// Raised from CheckQuestFinish and ForceFinishQuest after the quest is saved as finished.
        /// Like OnQuestAdded, it needs a handler attached before it fires.
        /// </summary>
        public event Action<OmgQuest> OnQuestCompleted;

        /// <summary>
        /// CheckCanAddNewQuest sets this when it has to turn away a quest with a day window because
        /// the server start time is not known yet. It clears it on a later call once the time is
        /// known. Callers can read it to decide whether to offer quests again.
        /// </summary>
        public bool HasQuestToAddWaitingForServerTime {get; private set;}


        /// <summary>
        /// Only stores the service. The tables are loaded by Preload, which must run before any
        /// other member is used.
        /// </summary>
        public QuestService(UserDataService userDataService)
        {
            this.HasQuestToAddWaitingForServerTime = false;
            this._userDataService = userDataService;
        }

        public UserDataService UserDataService
        {
            get
            {
                return _userDataService;
            }
        }

        /// <summary>
        /// Returns the live list itself, not a copy, so readers see every later add and remove.
        /// </summary>
        public List<int> AvailQuestIdList
        {
            get
            {
                return this._availQuest;
            }
        }

        /// <summary>
        /// The three auto-start members share one field, with 0 standing for none. What acts on the
        /// registered id lies outside this class.
        /// </summary>
        public int GetAutoStartQuestId() {
            return this._autoStartQuestId;
        }

        public void RegisterAutoStartQuestId(int questId) {
            this._autoStartQuestId = questId;
        }

        public void ResetAutoStartQuestId() {
            this._autoStartQuestId = 0;
        }

        #region Debug
        /// <summary>
        /// Builds an unsaved Quest with required level 1 and unlock type "none". Nothing here
        /// touches the database.
        /// </summary>
        private Quest CreateFakeQuest(int questId, string testName)
        {
            Quest q = new Quest();
            q.QuestId = questId;
            q.Title = testName;
            q.RequiredLevel = 1;
            q.UnlockType = "none";
            return q;
        }

        /// <summary>
        /// Builds an unsaved task row. Every numeric filter defaults to 0 and VariableS to "0",
        /// which the matching code in this class reads as "no filter" for that field.
        /// </summary>
        private SellaZo.Models.DB.Task CreateFakeTask(int questId, int taskId, string testName, string type, int c=0, int d=0, int x=0, int y=0, string s="0", int n=0, int z=0)
        {
            SellaZo.Models.DB.Task t = new SellaZo.Models.DB.Task();
            t.QuestId = questId;
            t.Description = testName;
            t.TaskId = taskId;
            t.TaskType = type;
            t.VariableC = c;
            t.VariableD = d;
            t.VariableX = x;
            t.VariableY = y;
            t.VariableS = s;
            t.VariableN = n;
            t.VariableZ=z;
            return t;
        }
        #endregion

        /// <summary>
        /// Preload this instance. used in boot scene
        /// </summary>
        public void Preload()
        {
            {
                // These calls run before any table is read, so the rows they rewrite are the ones
                // the loading loop below sees. They give those rows a new end time, and outdated
                // rows also go back to "new_quest". Each id is processed only once, guarded by a
                // flag stored in UserConfigService, unless force is passed.
                HackRestartQuestEvent(23);
                HackRestartQuestEvent(8);
                HackRestartDurationQuest(6225);
                HackRestartDurationQuest(6364);
            }

            // Every index is created anew here, so calling Preload again rebuilds in-memory state
            // from the database. The finished-quest queue is the one structure this method leaves
            // as it was.
            _questEventDictionary = new Dictionary<int, List<OmgQuest>>();
            _questDictionary = _userDataService.GetQuestTable().ToDictionary(x=>x.QuestId);
            _questTriggerPrereqQuestDictionary = new Dictionary<int, List<int>>();
            _prereqDictionary = new Dictionary<int, QuestPrerequisite>();
            _questToPrereqDictionary = new Dictionary<int, List<int>>();
            // A single pass files each prerequisite row by its own id and also under its quest. A
            // quest with rows 301 and 302 ends up with the list [301, 302] in
            // _questToPrereqDictionary.
            foreach(QuestPrerequisite p in _userDataService.GetQuestPrerequisiteTable().ToList())
            {
                _prereqDictionary[p.QuestPrerequisiteId] = p;
                if(!_questToPrereqDictionary.ContainsKey(p.QuestId))
                {
                    _questToPrereqDictionary[p.QuestId] = new List<int>();
                }
                _questToPrereqDictionary[p.QuestId].Add(p.QuestPrerequisiteId);
                // Only quest-type rows enter the reverse index used to trigger follow-up quests.
                // CheckCanAddNewQuest likewise ignores every other kind of prerequisite row.
                if(p.IsTypeQuest())
                {
                    if(!_questTriggerPrereqQuestDictionary.ContainsKey(p.PreValue))
                    {
                        _questTriggerPrereqQuestDictionary[p.PreValue] = new List<int>();
                    }
                    _questTriggerPrereqQuestDictionary[p.PreValue].Add(p.QuestId);
                }
            }

            // The live task maps start empty and are filled as each open user quest is loaded
            // below.
            _omgTaskDictionary = new Dictionary<int, OmgTask>();
            _taskTypeToOmgTask = new Dictionary<int, List<int>>();
            _taskDictionary = new Dictionary<int, SellaZo.Models.DB.Task>();
            _questToTaskDictionary = new Dictionary<int, List<int>>();
            _questShopperDictionary = new Dictionary<int, int>();
            // Groups task ids by quest. The tasks do not become live objects here; that happens
            // for each open user quest below and in AddQuest.
            foreach(SellaZo.Models.DB.Task t in _userDataService.GetTaskTable().ToList())
            {
                if(!_questToTaskDictionary.ContainsKey(t.QuestId))
                {
                    _questToTaskDictionary[t.QuestId] = new List<int>();
                }
                _questToTaskDictionary[t.QuestId].Add(t.TaskId);
                _taskDictionary[t.TaskId] = t;
            }

            // Stored progress keyed by task id; ToDictionary throws if two user task rows share a
            // TaskId. Rows created in the loop below are added to this map, so a task shared by
            // two quests gets a single row.
            Dictionary<int, UserTask> userTaskDictionary = _userDataService.GetUserTaskTable().ToDictionary(x=>x.TaskId);
            _availQuest = new List<int>();
            _omgQuestDictionary = new Dictionary<int, OmgQuest>();
            // Snapshot taken as an array, so rows can be deleted after the loop through removeList
            // without changing the sequence being walked.
            UserQuest[] userQuests = _userDataService.GetUserQuestTable().ToArray();
            List<UserQuest> removeList = new List<UserQuest>();
            foreach(UserQuest uq in userQuests)
            {
                OmgQuest q = null;
                // A stored quest is kept only if its static row still exists and its StartTime is
                // not ahead of the game clock. Otherwise its row is deleted after the loop. A
                // quest whose start lies in the future therefore loses its row, and AddQuest can
                // create it again later.
                if(_questDictionary.ContainsKey(uq.QuestId) &&  IsTriggerQuestReady(_questDictionary[uq.QuestId]))
                {
                    // Closed quests get no task list. None of their tasks become live,
                    // CheckQuestFinish skips them, and they stay out of the available list.
                    if(uq.State == "finished" || uq.State == "rewarded" || uq.State == "outdated")
                    {
                        q = new OmgQuest(uq, _questDictionary[uq.QuestId], null);
                    }
                    else if(_questToTaskDictionary.ContainsKey(uq.QuestId) && _questToTaskDictionary[uq.QuestId].Count > 0||  (this.UserDataService.UserData.IsCheating || Application.isEditor))
                    {
                        // In cheat mode or the editor a quest may have no task entry, and it then
                        // gets an empty task list.
                        List<int> taskIds = !_questToTaskDictionary.ContainsKey(uq.QuestId) ? new List<int>() : _questToTaskDictionary[uq.QuestId];
                        List<OmgTask> taskList = new List<OmgTask>();
                        foreach(int taskId in taskIds)
                        {
                            if(_taskDictionary.ContainsKey(taskId))
                            {
                                // A task with no stored progress gets a new row in state "started"
                                // with no successful assists. UpdateTaskBeforeCreate may already
                                // count its progress from the current game state, and mark it
                                // finished, before Create writes the row. The task is filed in the
                                // live indexes either way.
                                if(!userTaskDictionary.ContainsKey(taskId))
                                {
                                    UserTask usertask = new UserTask();
                                    usertask.TaskId = taskId;
                                    usertask.State = "started";
                                    usertask.SuccessAssistTaskCount = 0;
                                    bool updated = UpdateTaskBeforeCreate(_taskDictionary[taskId], usertask);
                                    usertask.Create();
                                    userTaskDictionary.Add(usertask.TaskId, usertask);
                                }
                                // Tasks with an existing row are taken exactly as stored. Their
                                // counts are not recomputed here; CheckExistingQuestComplete can
                                // do that later.
                                OmgTask t = new OmgTask(_taskDictionary[taskId], _questDictionary[uq.QuestId], userTaskDictionary[taskId]);
                                taskList.Add(t);

                                //mark ready task
                                AddOmgTaskToDictionary(t);
                            }
                        }
                        q = new OmgQuest(uq, _questDictionary[uq.QuestId], taskList);
                        bool outdated = false;
                        // Time-bound quests (time-limit, duration and event quests) compare the
                        // stored EndTime with the game clock. Once it has passed, the row is saved
                        // as "outdated" and analytics is told. The quest is still kept in memory
                        // below but is not made available.
                        if (q.QuestInfo.IsTimeLimitQuest || q.QuestInfo.IsDurationQuest || q.QuestInfo.IsQuestEvent)
                        {
                            if (this.IsTimeOutdated(uq.EndTime))
                            {
                                OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", q.QuestInfo.Title, "TimeQuestOutdated", 1);
                                q.UserQuest.State = "outdated";
                                q.UserQuest.Save();
                                outdated = true;
                            }
                        }
                        
                        if (!outdated)
                        {
                            // For a time-limit quest the table's EndTime wins over the stored one:
                            // a row storing 18:00 with 20:00 in the table moves to 20:00, and the
                            // quest stays open. The outdated test above runs first on the stored
                            // time. So a quest already past its old end stays outdated even if the
                            // table now gives it a later one.
                            if (q.QuestInfo.IsTimeLimitQuest && q.QuestInfo.EndTime != q.UserQuest.EndTime) {
                                GameController.Instance.LogWarning("update end time to: " + q.QuestInfo.EndTime);
                                q.UserQuest.EndTime = q.QuestInfo.EndTime;
                                q.UserQuest.Save();
                            }
                        
                            _availQuest.Add(uq.QuestId);
                        }
                    }
                    // The first OmgQuest built for a quest id wins. Event quests are filed by
                    // event id in any state, so GetOutdatedOrActiveQuestEventQuest can also see
                    // closed and outdated quests.
                    if (q != null && !_omgQuestDictionary.ContainsKey(uq.QuestId))
                    {
                        _omgQuestDictionary[uq.QuestId] = q;
                        if (q.QuestInfo.IsQuestEvent) {
                            AddQuestEventToDictionary(q);
                        }
                    }
                }
                else
                {
                    removeList.Add(uq);
                }
            }

            // Deletion waits until the loop is over. Removed quests never enter the in-memory
            // indexes.
            foreach(UserQuest uq in removeList)
            {
                uq.Remove();
            }

            // Queued like every AddQuest call. When it runs on the main thread it does nothing if
            // the quest was loaded above.
            AddQuest(FirstQuestId);

            // Checks every stored quest id, including deleted ones, which GetQuest returns as null
            // and CheckQuestFinish skips. Quests whose tasks all came out finished above complete
            // here and get a reward popup, since the popup switch is allowed by default.
            CheckQuestFinishAndAddNewQuest(userQuests.Select(x=>x.QuestId).ToList());
        }

        /// <summary>
        /// Files a task only once. An id already present keeps its first object and is not added to
        /// its type list again, so this path puts each id in a type list at most once. The id must
        /// exist in _taskDictionary, because the type is read from there and a missing key throws.
        /// </summary>
        private void AddOmgTaskToDictionary(OmgTask t)
        {
            if(!_omgTaskDictionary.ContainsKey(t.GetTaskId()))
            {
                _omgTaskDictionary[t.GetTaskId()] = t;
                if(!_taskTypeToOmgTask.ContainsKey(_taskDictionary[t.GetTaskId()].GetTaskTypeIntValue()))
                {
                    _taskTypeToOmgTask[_taskDictionary[t.GetTaskId()].GetTaskTypeIntValue()] = new List<int>();

                }
                _taskTypeToOmgTask[_taskDictionary[t.GetTaskId()].GetTaskTypeIntValue()].Add(t.GetTaskId());
            }
        }

        /// <summary>
        /// Returns null for quests that were never loaded or added, or that RemoveQuestFromDB has
        /// removed.
        /// </summary>
        public OmgQuest GetQuest(int questId)
        {
            if(this._omgQuestDictionary.ContainsKey(questId))
            {
                return this._omgQuestDictionary[questId];
            }
            return null;
        }

        /// <summary>
        /// Collects finished and rewarded quests in dictionary order. Outdated quests are not
        /// included.
        /// </summary>
        public List<OmgQuest> GetCompletedQuest() {
          List<OmgQuest> UserQuestList = new List<OmgQuest>();
          foreach (OmgQuest q in this._omgQuestDictionary.Values) {
            if (q.UserQuest.State == "rewarded" || q.UserQuest.State == "finished") {
              UserQuestList.Add(q);
            }
          }

          return UserQuestList;
        }

        private bool _showNewQuestIndicator;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged, so bound views always refresh.
        /// </summary>
        public bool ShowNewQuestIndicator
        {
            get { return _showNewQuestIndicator; }
            set
            {
                _showNewQuestIndicator = value;
                this.RaisePropertyChanged(() => this.ShowNewQuestIndicator);
            }
        }

		private string _questStateText;
		/// <summary>
		/// Holds "new" or "progress", as set by AddQuest and RefreshNewQuestIndicator.
		/// </summary>
		public string QuestStateText
		{
			get { return _questStateText; }
			set
			{
				_questStateText = value;
				this.RaisePropertyChanged(() => this.ShowNewQuestIndicator);
			}
		}

        /// <summary>
        /// 0 means there is no new quest. AddQuest stores the first quest it adds while this is 0,
        /// FirstQuestId excepted. GetNewQuestId clears it once that quest is no longer available.
        /// </summary>
        private int _newQuestId;
        /// <summary>
        /// Optional callback that receives each quest id as the quest finishes. It is checked for
        /// null before each call.
        /// </summary>
        public System.Action<int> CrossPromoFinishQuest;

        public void SetNewQuestId(int id)
        {
            _newQuestId = id;
        }

        /// <summary>
        /// All the work is queued onto the main thread through UIThreadDispatcher, so the quest is
        /// not in memory when this method returns. Anything that needs the quest has to be queued
        /// after it, as ForceFinishQuest does. forceOutdated lets an outdated quest go on to become
        /// available, and forceTimeTrigger skips the wait for the quest's StartTime.
        /// </summary>
        public void AddQuest(int questId, bool forceOutdated = false, bool forceTimeTrigger = false)
        {
            // Copy captured by the queued delegate. The checks below run against the state at the
            // moment the delegate executes, not when AddQuest was called.
            int tempQuestId = questId;

            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate{
                // A second guard against duplicates. When two adds of one id are queued before
                // either runs, the second one returns here.
                if(_omgQuestDictionary.ContainsKey(tempQuestId))
                {
                    return;
                }

                // While the daily-quest test is on, players whose stored group is "B" never get
                // daily quests through this path.
                if (GameController.Instance.DailyQuestIds.ContainsKey(questId) && GameController.Instance.IsDailyQuestABTest && Preferences.Instance.GetString(UserConfigKey.DailyQuestGroup) == "B")
                {
                    Debug.LogWarning("Dont unlock Daily Quest:" + questId);
                    return;
                }

                // Same rule as in Preload: a quest needs at least one task unless cheat mode or
                // the editor is on. Otherwise nothing happens at all, including no statistics call
                // and no event.
                if((_questToTaskDictionary.ContainsKey(tempQuestId) && _questToTaskDictionary[tempQuestId].Count > 0)||  (this.UserDataService.UserData.IsCheating || Application.isEditor))
                {
                    // This only logs. The add carries on and creates another user quest row.
                    if(_userDataService.GetUserQuestTable().Where(x=> x.QuestId == tempQuestId).FirstOrDefault() != null)
                    {
                        StatisticsService.LogAddQuestAlreadyExist(tempQuestId);
                    }

                    // The user task rows and the new user quest row are written in one SQLite
                    // transaction. A return inside the lambda leaves only the lambda, so the
                    // statistics call and the OnQuestAdded check after it still run.
                    _userDataService.Connection.RunInTransaction(() => 
                    {
                        List<int> taskIds = !_questToTaskDictionary.ContainsKey(tempQuestId) ? new List<int>() : _questToTaskDictionary[tempQuestId];
                        List<OmgTask> taskList = new List<OmgTask>();
                        int newlyCount = 0;
                        foreach(int taskId in taskIds)
                        {
                            if(_taskDictionary.ContainsKey(taskId))
                            {
                                //not exist
                                if(!_omgTaskDictionary.ContainsKey(taskId))
                                {
                                    // A task that is not yet live reuses its stored row, or gets a
                                    // new one. The row is reset to "started" with a count of 0 and
                                    // then recounted from the current game state.
                                    SellaZo.Models.DB.Task taskInfo = _taskDictionary[taskId];
                                    UserTask usertask = _userDataService.GetUserTaskTable().FirstOrDefault(x=>x.TaskId == taskId);
                                    if(usertask == null)
                                    {
                                        usertask = new UserTask();
                                        usertask.TaskId = taskId;
                                        usertask.Create();
                                    }
                                    usertask.State = "started";
                                    usertask.FulfillCount = 0;
                                    // When the recount already reaches the target, the task is
                                    // finished. It is then not filed under its type, since no
                                    // event needs to advance it, but it stays in the quest's task
                                    // list.
                                    bool updated = UpdateTaskBeforeCreate(taskInfo, usertask);
                                    OmgTask t = new OmgTask(_taskDictionary[taskId], _questDictionary[tempQuestId], usertask);
                                    taskList.Add(t);
                                    if(!updated)
                                    {
                                        AddOmgTaskToDictionary(t);
                                    }
                                    else
                                    {
                                        newlyCount++;
                                    }
				                        // Saved whatever the recount gave, so the reset and the
				                        // new count reach the database even if the quest itself is
				                        // not created below.
				                        usertask.Save();
                                }
                                //exist
                                else
                                {
                                    // A task that is already live, for instance one shared with a
                                    // quest loaded earlier, is reused with its current progress.
                                    OmgTask t = _omgTaskDictionary[taskId];
                                    taskList.Add(t);
                                }
                            }
                        }

                        Quest questInfo = _questDictionary[tempQuestId];
                        // A time-triggered quest whose StartTime has not come yet leaves without a
                        // user quest row. The tasks saved and filed above remain. The quest is not
                        // in memory, so a later AddQuest can try again and will reuse those live
                        // tasks.
                        if(!forceTimeTrigger && questInfo.IsTimeTriggeredQuest && !IsTriggerQuestReady(questInfo))
                        {
                            return;
                        }
                            
                        string defaultState = "new_quest";
                        // The default is no deadline (DateTime.MinValue). The branches below pick
                        // state and deadline by quest kind, and the first match wins: an expired
                        // time-limit quest, then a duration quest, then an event quest, then a
                        // time-limit quest still in its window.
                        UserQuest newUserQuest = new UserQuest() {
                                QuestId = tempQuestId,
                                State = defaultState,
                                EndTime = DateTime.MinValue
                            };
                                
                        //for compatible last version          
                        if (questInfo.IsTimeLimitQuest && IsTimeOutdated(questInfo.EndTime))
                        {
                            newUserQuest.State = "outdated";
                        }
                        //start time based
                        else if (questInfo.IsDurationQuest)
                        {
                            // Custom analytics to split quest durations
                            OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", questInfo.Title, "TimeQuestStart", 1); // Split by quest

                            // Apply the scheme
                            newUserQuest.EndTime = GameController.Instance.StartGameTimeInUTC.Add(questInfo.DurationTimeSpan).AddSeconds(GameTime.Time).AddSeconds(GameTime.TotalPausedGameTimeWithinSession);
                        }
                        else if (questInfo.IsQuestEvent) {
                            // All quests of one event share a single deadline. When no quest of
                            // the event is known, the window starts now: 08:00 UTC plus a 3-day
                            // span and 600 s of game time gives 08:10 three days later. Paused
                            // time is not added, unlike the duration branch above, where 08:00
                            // plus 2 hours, 600 s and 60 s paused gives 10:11. When an earlier
                            // quest exists, its EndTime is copied, and if it is outdated the new
                            // quest starts outdated too.
                            OmgQuest quest = GetOutdatedOrActiveQuestEventQuest(questInfo.QuestEventId);
                            if (quest == null) {
                                newUserQuest.EndTime = GameController.Instance.StartGameTimeInUTC.Add(questInfo.QuestEventTimeSpan).AddSeconds(GameTime.Time);
                            } else {
                                newUserQuest.EndTime = quest.UserQuest.EndTime;
                                if (quest.IsOutdated()) {
                                    newUserQuest.State = "outdated";
                                }
                            }
                        }
                        //for compatible last version  
                        else if(questInfo.IsTimeLimitQuest)
                        {
                            // A time-limit quest still inside its window takes the table's EndTime
                            // as its deadline.
                            if (IsTimeOutdated(questInfo.EndTime))
                            {
                                newUserQuest.State = "outdated";
                            }
                            else
                            {
                                // Custom analytics to split quest durations
                                OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", questInfo.Title, "TimeQuestStart", 1); // Split by quest
                                newUserQuest.EndTime = questInfo.EndTime;
                            }
                        }

                        // The row is written before the OmgQuest is built, so its state and
                        // deadline are stored even on the outdated path below.
                        newUserQuest.Create();
                        OmgQuest omgQuest = new OmgQuest(newUserQuest, 
                                _questDictionary[newUserQuest.QuestId],
                        taskList);
                        // IsNew drives RefreshNewQuestIndicator, which shows "new" while any
                        // available quest has this flag set.
                        omgQuest.IsNew = true;
                        omgQuest.UpdateLastUpdateGameTime();
                        // Filed by event before the outdated return below. An outdated event quest
                        // therefore still supplies the deadline and state for later quests of the
                        // same event.
                        if (omgQuest.QuestInfo.IsQuestEvent) {
                            AddQuestEventToDictionary(omgQuest);
                        }
                        // Unless forceOutdated is set, an outdated quest is kept in memory, which
                        // blocks later adds, but it is not made available and shows no indicator.
                        // OnQuestAdded still fires for it after the transaction, because the quest
                        // id is now present.
                        if(!forceOutdated && newUserQuest.State == "outdated")
                        {
                            _omgQuestDictionary[newUserQuest.QuestId] = omgQuest;
                            OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", questInfo.Title, "TimeQuestOutdated", 1); // Split by quest
                            return;
                        }

                        ShowNewQuestIndicator = true;
                        QuestStateText = "new";
                        // The quest becomes available before it is written to the dictionary. Both
                        // steps happen inside the transaction lambda.
                        _availQuest.Add(newUserQuest.QuestId);

                        // Either way the new object ends up under the id. The overwrite path only
                        // matters if the id appeared after the guard at the top of the delegate.
                        if(!_omgQuestDictionary.ContainsKey(newUserQuest.QuestId))
                        {
                            _omgQuestDictionary.Add(newUserQuest.QuestId, omgQuest);
                        }
                        else
                        {
                            _omgQuestDictionary[newUserQuest.QuestId] = omgQuest;
                        }

                        // Only the first added quest is remembered, until GetNewQuestId or
                        // ResetNewQuest clears it.
                        if(tempQuestId != QuestService.FirstQuestId && _newQuestId == 0) {
                            _newQuestId = tempQuestId;
                        }

                        // Checks the new quest at once, without switching to the popup state. If
                        // the recount above already finished every task, the quest completes now
                        // and may queue its own follow-up quests.
                        List<int> idList = new List<int>();
                        idList.Add(tempQuestId);
                        CheckQuestFinishAndAddNewQuest(idList, false); 

                    });
                        // Runs for every quest that passed the task check, including those that
                        // returned early inside the transaction.
                        StatisticsService.LogNewQuestAvailable(tempQuestId);
                    if(_omgQuestDictionary.ContainsKey(tempQuestId))
                    {
                        // Raised once per stored add, outside the transaction.
                        this.OnQuestAdded(_omgQuestDictionary[tempQuestId]);
                    }
                }
            });
        }

        /// <summary>
        /// Recounts every live task still in "started" from the present game state and collects the
        /// quests of tasks that reached their target. Counts that changed without reaching the
        /// target are not saved here. CheckQuestFinish saves the tasks whose count is at or over
        /// target.
        /// </summary>
        public void CheckExistingQuestComplete()
        {
            List<int> QuestIdList = new List<int>();
            foreach(KeyValuePair<int, OmgTask> pair in _omgTaskDictionary)
            {
                if(pair.Value.UserTask.State == "started"){
                    if (UpdateTaskBeforeCreate(pair.Value.TaskInfo, pair.Value.UserTask))
                    {
                        if (!QuestIdList.Contains(pair.Value.QuestInfo.QuestId))
                        {
                            QuestIdList.Add(pair.Value.QuestInfo.QuestId);
                        }
                    }
                }
            }

            if(QuestIdList.Count > 0)
            {
                CheckQuestFinishAndAddNewQuest(QuestIdList);
            }
        }

        /// <summary>
        /// True once the quest's StartTime is not later than the game clock, which here is start
        /// UTC plus elapsed game seconds, with no paused time. StartTime 12:00:00 against a clock
        /// of 11:59:30 leaves 30 s, so false; at 12:00:00 the difference is 0 and the quest is
        /// ready.
        /// </summary>
        public bool IsTriggerQuestReady(Quest quest)
        {
            if(quest.StartTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(GameTime.Time)).TotalSeconds > 0)
            {
                return false;
            }
            return true;
        }

        public bool IsTimeOutdated(DateTime time)
        {
            // outdated when the game time, not the real time, has run out
            DateTime gameTimeLimit = GameController.Instance.StartGameTimeInUTC;
            
            // A time strictly before the clock is outdated: EndTime 10:00:00 against a clock of
            // 10:00:01 gives -1 s, so true, while equal times are not outdated. DateTime.MinValue,
            // the default end time, always counts as outdated.
            if(time.Subtract(gameTimeLimit.AddSeconds(GameTime.Time).AddSeconds(GameTime.TotalPausedGameTimeWithinSession)).TotalSeconds < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether or not there is a time limit quest under a day remaining.
        /// </summary>
        /// <returns><c>true</c>, if time limit quest under one day was hased, <c>false</c> otherwise.</returns>
        public bool HasTimeLimitQuestUnderOneDay()
        {
            // Looks only at open time-bound quests. Remaining time is measured without paused
            // seconds, and anything under one day counts, including deadlines already passed: 20
            // hours left is 0.83 days, so true. Quests in state "finished", "rewarded" or
            // "outdated" are ignored.
            foreach(KeyValuePair<int, OmgQuest> pair in _omgQuestDictionary)
            {
                if(pair.Value.QuestInfo.IsTimeLimitQuest || pair.Value.QuestInfo.IsDurationQuest || pair.Value.QuestInfo.IsQuestEvent)
                {
                    DateTime endTime = pair.Value.UserQuest.EndTime;
                    if (endTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(GameTime.Time)).TotalDays < 1)
                    {
                        if (pair.Value.UserQuest.State != "finished" && pair.Value.UserQuest.State != "rewarded" && pair.Value.UserQuest.State != "outdated")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the stored id first when its quest is no longer available. A finished quest's id
        /// is therefore never returned.
        /// </summary>
        public int GetNewQuestId()
        {
            if(!_availQuest.Contains(_newQuestId))
            {
                ResetNewQuest();
            }
            return _newQuestId;
        }

        public void ResetNewQuest()
        {
            _newQuestId = 0;
        }

        /// <summary>
        /// Recounts one task from the current game state rather than from events. It writes
        /// FulfillCount and, once the count reaches VariableN, sets State to "finished" and returns
        /// true. Nothing is saved; callers save. It returns false for unhandled types, for missing
        /// staff or boutiques, and for unmet targets, and the count may have changed even then.
        /// </summary>
        private bool UpdateTaskBeforeCreate(SellaZo.Models.DB.Task t, UserTask ut)
        {
            // A quest with BoutiqueId 0, or a task whose quest is unknown, is counted across all
            // boutiques. The boutique tests below accept every boutique when this value is 0.
            int questBoutiqueId = 0;
            if(_questDictionary.ContainsKey(t.QuestId))
            {
                questBoutiqueId = _questDictionary[t.QuestId].BoutiqueId;
            }

            // For these three types, VariableY 9 is counted through FloorTileService and VariableY
            // 10 through WallpaperService, with type 32 also passing VariableS and VariableZ. Any
            // other VariableY counts furniture.
            if(t.TaskType == "4" || t.TaskType == "3" || t.TaskType == "32")
            {
                if(t.TaskType == "4" && t.VariableY == 9)
                {
                    ut.FulfillCount = GameController.Instance.FloorTileService.GetFloorTileCount(questBoutiqueId, t.VariableX, 0);
                }
                else if(t.TaskType == "4" && t.VariableY == 10)
                {
                    ut.FulfillCount = GameController.Instance.WallpaperService.GetWallPaperCount(questBoutiqueId, t.VariableX, 0);
                }
                else if(t.TaskType == "32" && t.VariableY == 9)
                {
                    ut.FulfillCount = GameController.Instance.FloorTileService.GetFloorTileCountByTagAndBrand(questBoutiqueId, t.VariableS, t.VariableZ, 0);
                }
                else if(t.TaskType == "32" && t.VariableY == 10)
                {
                    ut.FulfillCount = GameController.Instance.WallpaperService.GetWallPaperCountByTagAndBrand(questBoutiqueId, t.VariableS, t.VariableZ, 0);
                }
                else
                {
                    FurnitureService furnitureService = GameController.Instance.FurnitureService;
                    // For types 3 and 4 the first matching rule wins: a furniture id in VariableX;
                    // then no filters at all, which counts every piece in scope; then VariableY as
                    // manufacturer (type 3) or furniture type (type 4), passing VariableZ along;
                    // then a deal in VariableD. A task with only VariableC set matches none of
                    // these and keeps its previous count.
                    if(t.TaskType == "4" || t.TaskType == "3")
                    {
                        if(t.VariableX > 0)
                        {
                             ut.FulfillCount = furnitureService.GetFurnitureCountByFurnitureId(t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableX == 0 && t.VariableY == 0 && t.VariableC == 0 && t.VariableD == 0)
                        {
                            ut.FulfillCount = furnitureService.FurnitureList.Count(x=> x.UserFurniture.UserBoutiqueId == questBoutiqueId || questBoutiqueId ==0);
                        }
                        else if(t.VariableY > 0 && t.TaskType == "3")
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByManuId(t.VariableY, t.VariableZ, questBoutiqueId);
                        }
                        else if(t.VariableY > 0 && t.TaskType == "4")
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByType(t.VariableY, t.VariableZ, questBoutiqueId);  
                        }
                        else if(t.VariableD > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByDealId(t.VariableD, t.VariableZ, questBoutiqueId);
                        }
                    }
                    //tag
                    else if(t.TaskType == "32")
                    {
                        if(t.VariableS != "0" && t.VariableY == 0 && t.VariableZ == 0 && t.VariableD == 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTag(t.VariableS, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS == "0" && t.VariableY == 0 && t.VariableZ == 0 && t.VariableD == 0)
                        {
                            // With no other filter, a positive VariableX counts distinct furniture
                            // ids rather than pieces: two copies of one sofa plus a chair give 2
                            // instead of 3.
                            if(t.VariableX > 0)
                            {
                                ut.FulfillCount = furnitureService.FurnitureList.Where(x=> x.UserFurniture.UserBoutiqueId == questBoutiqueId || questBoutiqueId ==0).Select(x=> x.FurnitureId).Distinct().Count();
                            }
                            else
                            {
                                ut.FulfillCount = furnitureService.FurnitureList.Count(x=> x.UserFurniture.UserBoutiqueId == questBoutiqueId || questBoutiqueId ==0);
                            }
                        }
                        else if(t.VariableS == "0" && t.VariableY > 0 && t.VariableZ == 0 && t.VariableD == 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByType(t.VariableY, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS == "0" && t.VariableY == 0 && t.VariableZ > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByManuId(t.VariableZ, t.VariableX, questBoutiqueId);
                        }
                         else if(t.VariableS == "0" && t.VariableY == 0  && t.VariableD > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByDealId(t.VariableD, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS != "0" && t.VariableY > 0 && t.VariableZ == 0 && t.VariableD == 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTypeAndTag(t.VariableY, t.VariableS, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS != "0" && t.VariableY == 0 && t.VariableZ >0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByManuAndTag(t.VariableZ, t.VariableS, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS != "0" &&  t.VariableY == 0 && t.VariableD > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByDealAndTag(t.VariableD, t.VariableS, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS == "0" && t.VariableY > 0 && t.VariableZ > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTypeAndManu(t.VariableY, t.VariableZ, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS == "0" && t.VariableY > 0 && t.VariableD > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTypeAndDeal(t.VariableY, t.VariableD, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS != "0" && t.VariableY > 0 && t.VariableZ > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTypeAndManuAndTag(t.VariableY, t.VariableZ, t.VariableS, t.VariableX, questBoutiqueId);
                        }
                        else if(t.VariableS != "0" && t.VariableY > 0 && t.VariableD > 0)
                        {
                            ut.FulfillCount = furnitureService.GetFurnitureCountByTypeAndDealAndTag(t.VariableY, t.VariableD, t.VariableS, t.VariableX, questBoutiqueId);
                        }

                    }
                }

                // Reached whichever counter ran, or when none did. A target VariableN of 0
                // finishes the task at once.
                if(ut.FulfillCount >= t.VariableN)
                {
                    ut.State = "finished";

                    return true;
                }
            }
            else if(t.TaskType == "6" || t.TaskType == "7" || t.TaskType == "30")
            {
                if(t.VariableZ > 0)
                {
                    StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(t.VariableZ);
                    if(staff != null)
                    {
                        Item[] items = staff.EquipmentController.GetEquippedItems();
                        int foundCount =0;
                        foreach(Item i in items)
                        {
                            // Types 6 and 7 with no filters count every equipped item.
                            if(t.TaskType == "6" || t.TaskType == "7")
                            {
                                if(t.VariableX == 0 && t.VariableY == 0 && t.VariableC ==0 && t.VariableD == 0)
                                {
                                    ++foundCount;
                                    continue;
                                }
                            }

                            // Type 30 with VariableS "0" and no brand, collection or deal filter
                            // counts every equipped item.
                            if(t.TaskType == "30" && t.VariableS == "0" && t.VariableY ==0 && t.VariableC ==0 && t.VariableD == 0)
                            {
                                ++foundCount; 
                                continue;
                            }
                            // For types 6 and 7, an item with a product must match every filter
                            // that is set: product (VariableX), collection (VariableC), deal
                            // (VariableD), and then VariableY as brand for type 6 or as the item's
                            // category for type 7. Items without a product fall through to the
                            // next check, which also needs a product, so they are never counted.
                            Product product = _userDataService.GetProductByItemId(i.ItemId);
                            Item itm = _userDataService.GetItem(i.ItemId);
                            if(product != null)
                            {
                                if(t.TaskType == "6" || t.TaskType == "7")
                                {
                                    if(t.VariableX == 0 || product.ProductId == t.VariableX)
                                    {
                                        if(t.VariableC == 0 || itm.CollectionId == t.VariableC)
                                        {
                                            if(t.VariableD == 0 || itm.DealId == t.VariableD)
                                            {  
                                                if(t.VariableY == 0 || (t.TaskType == "6" && product.BrandId == t.VariableY) ||
                                                (t.TaskType == "7" && i.CategoryId == t.VariableY))
                                                {
                                                    ++foundCount;
                                                } 
                                            }
                                        }
                                    }
                                    continue;
                                }
                            }

                            // Only type 30 counts here, and products with CategoryId 6 or 9 are
                            // always skipped.
                            if(itm != null && product != null && product.CategoryId != 6 && product.CategoryId != 9)
                            {
                                if(t.TaskType == "30")
                                {
                                    // VariableS is a tag expression. Groups split on 'a' must all
                                    // match, and within a group the parts split on 'o' are
                                    // alternatives. Each part is a number marked 'c' for a color
                                    // tag or 'f' for a feature tag. With "3co5fa7c" an item needs
                                    // color 3 or feature 5, and also color 7. A part with neither
                                    // letter never matches, and a non-numeric part makes int.Parse
                                    // throw.
                                    bool foundTagSuit = true;
                                    string[] tagListBy   = t.VariableS.Split(new char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                                    for(int  j=0; j < tagListBy.Length; j++ )
                                    {
                                        string[] tagList =  tagListBy[j].Split(new char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                                        if(foundTagSuit)
                                        { 
                                            foreach(string tag in tagList)
                                            {
                                                foundTagSuit =false;
                                                if(tag.Contains("c"))
                                                {
                                                    int colorTag =  int.Parse(tag.Split(new char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                                    if(colorTag == i.ColorTagId1 || colorTag == i.ColorTagId2 || colorTag == i.ColorTagId3) {
                                                        foundTagSuit = true;
                                                        break;
                                                    }
                                                    
                                                }
                                                else if(tag.Contains("f"))
                                                {
                                                    int featureTag = int.Parse(tag.Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                                    if(featureTag == i.FeatureTagId1 || featureTag == i.FeatureTagId2 || featureTag == i.FeatureTagId3 ||
                                                    featureTag == i.FeatureTagId4 || featureTag == i.FeatureTagId5 || featureTag == i.FeatureTagId6) {
                                                        foundTagSuit = true;
                                                        break;
                                                    }
                                                   
                                                }
                                            }
                                        }
                                    }
                                    

                                    // VariableS "0" parses as one part with neither letter, which
                                    // leaves foundTagSuit false, so it is accepted by name here.
                                    // The collection, deal and brand filters must then hold as
                                    // well.
                                    if(t.VariableS == "0" || foundTagSuit)
                                    {  if(t.VariableC == 0 || t.VariableC == itm.CollectionId)
                                        {
                                            if(t.VariableD == 0 || t.VariableD == itm.DealId)
                                            {
                                                if(t.VariableY == 0 || itm.BrandId == t.VariableY)
                                                {
                                                    ++foundCount;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The count is replaced, not added to, so it can drop. The state changes
                        // only when the target is met.
                        ut.FulfillCount = foundCount;
                        if(ut.FulfillCount >= t.VariableN)
                        {
                            ut.State = "finished";
                            return true;
                        }
                    }
                }
            }
            else if(t.TaskType == "17" || t.TaskType == "18")
            {
                if(t.VariableZ > 0)
                {
                    StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(t.VariableZ);
                    if(staff != null)
                    {
                        Item[] items = staff.EquipmentController.GetEquippedItems();
                        int foundCount =0;
                        foreach(Item i in items)
                        {
                            if(t.VariableX == 0 && t.VariableY == 0)
                            {
                                ++foundCount;
                            }
                            else
                            {
                                YouCustomization yc = _userDataService.GetYouCustomizationByItemId(i.ItemId);
                                if(yc != null)
                                {
                                    if(t.VariableX == 0 || yc.YouCustomizationId == t.VariableX)
                                    {
                                        if(t.VariableY == 0 || (t.TaskType == "18" && (i.ParentCategoryId == t.VariableY ||i.CategoryId == t.VariableY)))
                                        {                                        
                                            ++foundCount;
                                        }
                                    }
                                }
                                else
                                {
                                    if(t.VariableX == 0)
                                    {
                                        if(t.VariableY == 0 || (t.TaskType == "18" && (i.ParentCategoryId == t.VariableY ||i.CategoryId == t.VariableY)))
                                        {                                        
                                            ++foundCount;
                                        }
                                    }
                                }
                            }
                        }

                        ut.FulfillCount = foundCount;
                        if(ut.FulfillCount >= t.VariableN)
                        {
                            ut.State = "finished";
                            return true;
                        }
                    }
                }
            }
            else if(t.TaskType == "10" || t.TaskType == "11")
            {
                int targetId = t.VariableX;
                if(targetId>=0)
                {
                    if(this.UserDataService.HasUserDesignedProduct(targetId))
                    {
                        ut.FulfillCount =  1;
                        ut.State = "finished";
                        return true;
                    }
                }
            }
            else if(t.TaskType == "20")
            {
                ut.FulfillCount =  this.UserDataService.UserData.UserLevel;
                if(ut.FulfillCount >= t.VariableN)
                {
                    ut.State = "finished";
                    return true;
                }
            }
            else if(t.TaskType == "16")
            {
                int boutiqueId = t.VariableX;
                if(this.UserDataService.GetUserBoutiqueByBoutiqueId(boutiqueId) != null)
                {
                    ut.State = "finished";
                    ut.FulfillCount = t.VariableN;
                    return true;
                }
            }
            else if(t.TaskType == "21")
            {
                int boutiqueId = t.VariableX;
                UserBoutique ub = this.UserDataService.GetUserBoutiqueByBoutiqueId(boutiqueId);
                if(ub != null)
                {
                    ut.FulfillCount =  ub.BoutiqueLevel;
                    if(ub.BoutiqueLevel >= t.VariableN)
                    {
                        ut.State = "finished";
                        return true;
                    }
                }
            }
            else if(t.TaskType == "15")
            {
                int furnitureId =   t.VariableZ;            
                int itemId =      t.VariableX;
                int brandId =      t.VariableY;
                int dealId =      t.VariableD;
                int collectionId = t.VariableC;
                int itemCount = 0;
                List<int> eligbleUserFurnitureIds = this.UserDataService.UserFurnitureList.Where(x=>
                                (x.UserBoutiqueId == questBoutiqueId || questBoutiqueId ==0) && 
                                ((furnitureId > 0 && x.FurnitureId == furnitureId) ||
                                (furnitureId == 0 && x.Furniture.FurnitureTypeId == 11))).Select(x=>x.UserFurnitureId).ToList();
                if(brandId > 0 && itemId == 0)
                {
                    // The worn-item list for every mannequin is narrowed to the eligible furniture
                    // before matching.
                    List<int> itemIds = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId)).Select(x=> x.ItemId).ToList();

                    foreach(int itemId2 in itemIds)
                    {
                        Product p = this.UserDataService.GetProductByItemId(itemId2);
                        if(p != null && p.BrandId == brandId)
                        {
                            itemCount++;
                        }
                    }
                }
                else if(collectionId > 0 && itemId == 0)
                {
                    List<int> itemIds = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId)).Select(x=> x.ItemId).ToList();
                    foreach(int itemId2 in itemIds)
                    {
                        Item item = this.UserDataService.GetItem(itemId2);
                        if(item != null && item.CollectionId == collectionId)
                        {
                            itemCount++;
                        }
                    }

                }
                else if(dealId > 0 && itemId == 0)
                {
                    List<int> itemIds = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId)).Select(x=> x.ItemId).ToList();
                    foreach(int itemId2 in itemIds)
                    {
                        Item item = this.UserDataService.GetItem(itemId2);
                        if(item != null && item.DealId == dealId)
                        {
                            itemCount++;
                        }
                    }
                }
                else if(itemId > 0)
                {
                    // VariableX is a product id. The count is the number of worn items equal to
                    // that product's item.
                    Product product = this.UserDataService.GetProduct(itemId);
                    itemCount = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId) && x.ItemId == product.ItemId).Count();
                }
                else
                {
                    itemCount = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId)).Count();
                }

                ut.FulfillCount = itemCount;
                if(ut.FulfillCount >= t.VariableN)
                {
                    ut.State = "finished";
                    return true;
                }
            }
            // Both unhandled types and unmet targets end here.
            return false;
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException for an unknown id; that is caught, logged and
        /// turned into null, which every handler skips. Unknown ids appear when RemoveQuestFromDB
        /// drops tasks whose ids are still in the type index.
        /// </summary>
        private OmgTask GetTask(int taskId)
        {
            try
            {
                return _omgTaskDictionary[taskId];
            }
            catch(Exception)
            {
                Debug.LogError("Cannot Get task: "+ taskId);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the type list without the finished ids. Every handler calls this after its
        /// loop, so the list being enumerated is never changed mid-loop. Except also drops repeats:
        /// [4, 7, 9, 7] minus [9] gives [4, 7].
        /// </summary>
        private void UpdateTaskTypeList(int typeId, List<int> removeList)
        {
            if(_taskTypeToOmgTask.ContainsKey(typeId) && removeList.Count > 0)
            {
                List<int> newIds = _taskTypeToOmgTask[typeId].Except(removeList).ToList();
                _taskTypeToOmgTask[typeId] = newIds;
            }
        }
        /// <summary>
        /// Handles type 12 tasks. VariableX picks the contest kind: 0 any, 1 fashion, 2 boutique, 3
        /// makeup, 4 daily. A positive VariableC or VariableD also requires that customization or
        /// product to be worn by character 1. Each qualifying entry adds one to the count.
        /// </summary>
        public void EnterContest(Contest contest)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(12))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[12])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }
                    
                    if(t.VariableX == 0 || (t.VariableX == 1 && contest.IsFashionContest ||
                        t.VariableX == 2 && contest.IsBoutiqueContest || 
                        t.VariableX == 3 && contest.IsMakeupContest ||
                        t.VariableX == 4 && contest.IsDailyContest))
                    {
                        List<int> contestWearItemList = null;
                        bool checkIfWearItemList = true;
                        // The worn list is read only when a requirement needs it. If the row for
                        // character 1 is missing, every requirement fails.
                        if(t.VariableC > 0 || t.VariableD > 0)
                        {
                            UserCharacter userChar = this.UserDataService.GetUserCharacterByCharacterId(1);
                            if(userChar != null)
                            {
                                contestWearItemList = this.UserDataService.GetUserCharacterWornItemList(userChar).Select(x=> x.ItemId).ToList();
                            }
                        }
                        // A required customization counts as met only if it exists and its item is
                        // in the worn list.
                        if(t.VariableC > 0)
                        {
                            YouCustomization yc = this.UserDataService.GetYouCustomization(t.VariableC);
                            if(yc != null)
                            {
                                int ycItemId = yc.GetItemId();
                                if(contestWearItemList != null)
                                {
                                    if(!contestWearItemList.Contains(ycItemId))
                                    {
                                        checkIfWearItemList = false;
                                    }  
                                }
                                else
                                {
                                    checkIfWearItemList = false;
                                }
                            }
                            else
                            {
                                checkIfWearItemList = false;
                            }
                        }

                        // The same test for a required product, made through the product's item
                        // id.
                        if(t.VariableD > 0)
                        {
                            Product p = this.UserDataService.GetProduct(t.VariableD);
                            if(p != null)
                            {
                                int pItemId = p.GetItemId();
                                if(contestWearItemList != null)
                                {
                                    if(!contestWearItemList.Contains(pItemId))
                                    {
                                        checkIfWearItemList = false;
                                    }  
                                }
                                else
                                {
                                    checkIfWearItemList = false;
                                }
                            }
                            else
                            {
                                checkIfWearItemList = false;
                            }
                        }
                        
                        // ProgresssTask adds one and may finish the task. Finished ids are
                        // collected so the type list and the quest check can be updated after the
                        // loop.
                        if(checkIfWearItemList)
                        {
                            ProgresssTask(t);

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(12, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }

        /// <summary>
        /// Type 33 tasks gain one per vote in a contest of the kind given by VariableX, with no
        /// other conditions.
        /// </summary>
        public void VoteContest(Contest contest)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(33))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[33])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }
                    
                    if(t.VariableX == 0 || (t.VariableX == 1 && contest.IsFashionContest ||
                        t.VariableX == 2 && contest.IsBoutiqueContest || 
                        t.VariableX == 3 && contest.IsMakeupContest ||
                        t.VariableX == 4 && contest.IsDailyContest))
                    {
                        {
                            ProgresssTask(t);

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(33, taskRemoveList);
            }
            
            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }

        /// <summary>
        /// Type 13 tasks also filter on score through VariableY: 0 any score, 1 at least
        /// GoodResultPercent, 2 at least GreatResultPercent. A score of 80 against thresholds of 60
        /// and 90 advances a task with VariableY 1 but not one with VariableY 2.
        /// </summary>
        public void GetContestReward(Contest contest, int score)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(13))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[13])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableX == 0 || (t.VariableX == 1 && contest.IsFashionContest ||
                        t.VariableX == 2 && contest.IsBoutiqueContest || 
                        t.VariableX == 3 && contest.IsMakeupContest ||
                        t.VariableX == 4 && contest.IsDailyContest))
                    {
                        if (t.VariableY == 0 || (t.VariableY == 1 && score >= contest.GoodResultPercent ||
                        t.VariableY == 2 && score >= contest.GreatResultPercent))
                        {
                            {
                                ProgresssTask(t);

                                if(t.IsTaskFinish())
                                {
                                    QuestIdList.Add(t.TaskInfo.QuestId);
                                    taskRemoveList.Add(t.GetTaskId());
                                }
                            }
                        }
                    }
                }
                UpdateTaskTypeList(13, taskRemoveList);
            }
            
            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }

        /// <summary>
        /// Type 14 tasks advance when the ranking is positive and no higher than VariableY. Rank 3
        /// counts for a VariableY of 5, rank 0 never counts, and a VariableY of 0 can never be met.
        /// </summary>
        public void GetContestTopResult(Contest contest, int ranking)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(14))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[14])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableX == 0 || (t.VariableX == 1 && contest.IsFashionContest ||
                        t.VariableX == 2 && contest.IsBoutiqueContest || 
                        t.VariableX == 3 && contest.IsMakeupContest ||
                        t.VariableX == 4 && contest.IsDailyContest))
                    {
                        if ( ranking > 0 && 
                            ranking <= t.VariableY)
                        {
                            {
                                ProgresssTask(t);
                                if(t.IsTaskFinish())
                                {
                                    QuestIdList.Add(t.TaskInfo.QuestId);
                                    taskRemoveList.Add(t.GetTaskId());
                                }
                            }
                        }
                    }
                }
                UpdateTaskTypeList(14, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }


        /// <summary>
        /// Type 16 tasks for boutique VariableX are finished outright. Unlike the contest handlers,
        /// this one allows the switch to the popup state.
        /// </summary>
        public void UnlockBoutique(int boutiqueId)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(16))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[16])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableX == boutiqueId)
                    {
                        // The count is set to the target before the task is marked, so saved
                        // progress shows as full.
                        t.UserTask.FulfillCount = t.VariableN;
                        _markTaskFinished(t);
                        t.UserTask.Save();
				        
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(16, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, true);
            
        }

        /// <summary>
        /// Type 35 tasks with VariableY 0 or 2 advance on staff snapshots, limited by VariableZ to
        /// one staff id when it is set. TakeSnapshotBoutique walks the same list for VariableY 0 or
        /// 1, so a task with VariableY 0 advances on either kind.
        /// </summary>
        public void TakeSnapshotStaff(int staffId)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(35))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[35])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableY == 0 || t.VariableY == 2)
                    {
                        if(t.VariableZ == 0 || t.VariableZ == staffId)
                        {
                            ProgresssTask(t);
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }    
                    }
                }
                UpdateTaskTypeList(35, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, true);
            
        }

        /// <summary>
        /// Boutique snapshots advance type 35 tasks with VariableY 0 or 1, limited to boutique
        /// VariableX when it is set.
        /// </summary>
        public void TakeSnapshotBoutique(int boutiqueId)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(35))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[35])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableY == 0 || t.VariableY == 1)
                    {
                        if(t.VariableX == 0 || t.VariableX == boutiqueId)
                        {
                            ProgresssTask(t);
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }    
                    }
                }
                UpdateTaskTypeList(35, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, true);
            
        }

        /// <summary>
        /// Check task progress when user completes the sale
        /// </summary>
        public void BestSalesRecord()
        {
            // Every call adds one to each open type 19 task.
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(19))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[19])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    {
                        ProgresssTask(t);
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(19, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }

        /// <summary>
        /// Reaches the level. check task progress when user achieve certain level
        /// </summary>
        /// <param name="level">Level.</param>
        public void ReachLevel(int level, bool canGoToPopupState=true)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(20))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[20])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(level >= t.VariableN)
                    {
                        t.UserTask.FulfillCount = t.VariableN;
                        _markTaskFinished(t);
                        t.UserTask.Save();
				        
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                    //cannot reach required level, but keep progress
                    else
                    {
                        // Below the target, the level itself is saved as progress.
                        t.UserTask.FulfillCount = level;
                        t.UserTask.Save();
                    }
                }
                UpdateTaskTypeList(20, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, canGoToPopupState);
        }

        /// <summary>
        /// Expands boutique. check task progress after completing boutique expansion
        /// </summary>
        /// <param name="level">Level.</param>
        public void ExpandBoutique(int level)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(21))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[21])
                {
                    OmgTask t = GetTask(taskId);
                    // A task tied to another boutique is skipped; a removed task (null) is skipped below.
                    if ((t != null) && (t.VariableX > 0) && (t.VariableX != GameController.Instance.CurrentBoutiqueId))
                        continue;
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(level >= t.VariableN)
                    {
                        t.UserTask.FulfillCount = t.VariableN;
                        _markTaskFinished(t);
                        t.UserTask.Save();
				        
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                    //cannot reach required level, but keep progress
                    else
                    {
                        t.UserTask.FulfillCount = level;
                        t.UserTask.Save();
                    }
                }
                UpdateTaskTypeList(21, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, true);
        }

        /// <summary>
        /// Performs a stock action. call when closet locker user clicks stock button
        /// </summary>
        /// <param name="p">The product instance.</param>
        /// <param name="UserFurnitureBoutiqueId">User furniture boutique identifier.</param>
        public void StockProduct(Product p, int UserFurnitureBoutiqueId)
        {
            List<int> QuestIdList = new List<int>();


            if(_taskTypeToOmgTask.ContainsKey(1))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[1])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.QuestInfo.BoutiqueId > 0)
                    {
                        if(t.QuestInfo.BoutiqueId !=  UserFurnitureBoutiqueId)
                        {
                            continue;
                        }
                    }

                    // Collection and deal fall back to 0 when the product has no item, so a task
                    // filtering on either cannot match.
                    Item item = this.UserDataService.GetItem(p.GetItemId());
                    int collectionId = 0;
                    int dealId = 0;
                    if(item != null)
                    {
                        collectionId = item.CollectionId;
                        dealId = item.DealId;
                    }

                    if(t.VariableX == 0 || t.VariableX == p.ProductId)
                    {
                        if(t.VariableY == 0 || t.VariableY == p.BrandId)
                        {
                            if(t.VariableC == 0 || t.VariableC == collectionId)
                            {
                                if(t.VariableD == 0 || t.VariableD == dealId)
                                {  
                                    // A positive VariableZ means each distinct item counts only
                                    // once. Stocked item (or props) ids are kept in preferences
                                    // under a per-task key, so the rule holds across sessions.
                                    if(t.VariableZ > 0)
                                    {                                       
                                         List<int> itemList = new List<int>();
                                         ArrayList al =  Preferences.Instance.GetArrayList("stock_list_for_task_"+taskId);
                                         if(al != null)
                                         {
                                            foreach(var i in al)
                                            {
                                                // Stored values come back as plain objects, so each
                                                // one is converted to int before the lookup.
                                                itemList.Add(Convert.ToInt32(i));
                                            }
                                         }
                                
                                        if(!itemList.Contains(p.UnlockId)) //for preventing user stock same item twice
                                        {
                                            ProgresssTask(t);
                                            itemList.Add(p.UnlockId);
                                            // The updated list is written and saved at once, so it
                                            // survives a restart. The key is per task, so two
                                            // tasks keep separate lists.
                                            Preferences.Instance.SetArrayList("stock_list_for_task_"+taskId, new ArrayList(itemList));
                                            Preferences.Instance.Save();
                                        }                                       
                                    }
                                    else
                                    {
                                        ProgresssTask(t);
                                    }

                                    if(t.IsTaskFinish())
                                    {
                                        QuestIdList.Add(t.TaskInfo.QuestId);
                                        taskRemoveList.Add(t.GetTaskId());
                                    }
                                }
                            }
                        }
                    }
                }
                UpdateTaskTypeList(1, taskRemoveList);
            }

            // Type 2 takes its category from the item, or from the props row when there is no
            // item. With neither, the whole type 2 block is skipped.
            if(_taskTypeToOmgTask.ContainsKey(2))
            {
                Item itm = _userDataService.GetItem(p.ItemId);
                Props props = _userDataService.GetProps(p.PropsId);
                int cateId = itm != null ? itm.CategoryId : (props != null ? props.CategoryId : 0);
                if(cateId > 0)
                {
                    List<int> taskRemoveList = new List<int>();
                    foreach(int taskId in _taskTypeToOmgTask[2])
                    {
                        OmgTask t = GetTask(taskId);
                        if(t == null || t.IsTaskFinish())
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  UserFurnitureBoutiqueId)
                            {
                                continue;
                            }
                        }

                        if(t.VariableX == 0 || t.VariableX == p.ProductId)
                        {
                            if(t.VariableY == 0 || t.VariableY == cateId)
                            {
                                // As for type 1, a positive VariableZ makes each unlock id count
                                // only once.
                                if(t.VariableZ > 0)
                                {
                                    List<int> itemList = new List<int>();
                                    ArrayList al =  Preferences.Instance.GetArrayList("stock_list_for_task_"+taskId);
                                    if(al != null)
                                    {
                                        foreach(var i in al)
                                        {
                                            itemList.Add(Convert.ToInt32(i));
                                        }
                                    }

                                    if(!itemList.Contains(p.UnlockId)) //for preventing user stock same item twice
                                    {
                                        ProgresssTask(t);
                                        itemList.Add(p.UnlockId);
                                        Preferences.Instance.SetArrayList("stock_list_for_task_"+taskId, new ArrayList(itemList));
                                        Preferences.Instance.Save();
                                    }                                       
                                }
                                else
                                {
                                    ProgresssTask(t);
                                }

                                if(t.IsTaskFinish())
                                {
                                    QuestIdList.Add(t.TaskInfo.QuestId);
                                    taskRemoveList.Add(t.GetTaskId());
                                }
                            }
                        }
                    }
                    UpdateTaskTypeList(2, taskRemoveList);
                }
            }

            // Type 31 needs an item. Its tag expression in VariableS is read the same way as in
            // UpdateTaskBeforeCreate: groups split on 'a' are all required, alternatives are split
            // on 'o', and 'c' marks a color tag and 'f' a feature tag.
            if(_taskTypeToOmgTask.ContainsKey(31))
            {
                Item item = _userDataService.GetItem(p.ItemId);
                if(item != null)
                {
                    List<int> taskRemoveList = new List<int>();
                    foreach(int taskId in _taskTypeToOmgTask[31])
                    {
                        OmgTask t = GetTask(taskId);
                        if(t == null || t.IsTaskFinish())
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  UserFurnitureBoutiqueId)
                            {
                                continue;
                            }
                        }

                        bool foundTagSuit = true;
                        string[] tagListBy   = t.VariableS.Split(new char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                        for(int  j=0; j < tagListBy.Length; j++ )
                        {
                            string[] tagList =  tagListBy[j].Split(new char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if(foundTagSuit)
                            { 
                                foreach(string tag in tagList)
                                {
                                    foundTagSuit =false;
                                    if(tag.Contains("c"))
                                    {
                                        int colorTag =  int.Parse(tag.Split(new char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if(colorTag == item.ColorTagId1 || colorTag == item.ColorTagId2 || colorTag == item.ColorTagId3) {
                                            foundTagSuit = true;
                                            break;
                                        }
                                        
                                    }
                                    else if(tag.Contains("f"))
                                    {
                                        int featureTag = int.Parse(tag.Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if(featureTag == item.FeatureTagId1 || featureTag == item.FeatureTagId2 || featureTag == item.FeatureTagId3 ||
                                           featureTag == item.FeatureTagId4 || featureTag == item.FeatureTagId5 || featureTag == item.FeatureTagId6) {
                                            foundTagSuit = true;
                                            break;
                                        }
                                       
                                    }
                                }
                            }
                        }

                        // VariableY is matched against the item's category and VariableZ against
                        // the product's brand. A positive VariableX turns on the count-once rule,
                        // keyed here by ItemId rather than by unlock id.
                        if(t.VariableS == "0" || foundTagSuit)
                        {
                            if(t.VariableY == 0 || t.VariableY == item.CategoryId)
                            {
                                if(t.VariableZ == 0 || t.VariableZ == p.BrandId)
                                {  
                                    if(t.VariableC == 0 || t.VariableC == item.CollectionId)
                                    {
                                        if(t.VariableD == 0 || t.VariableD == item.DealId)
                                        {
                                            if(t.VariableX > 0)
                                            {                                       
                                                List<int> itemList = new List<int>();
                                                ArrayList al =  Preferences.Instance.GetArrayList("stock_list_for_task_"+taskId);
                                                if(al != null)
                                                {
                                                    foreach(var i in al)
                                                    {
                                                        itemList.Add(Convert.ToInt32(i));
                                                    }
                                                }

                                                if(!itemList.Contains(item.ItemId)) //for preventing user stock same item twice
                                                {
                                                    ProgresssTask(t);
                                                    itemList.Add(item.ItemId);
                                                    Preferences.Instance.SetArrayList("stock_list_for_task_"+taskId, new ArrayList(itemList));
                                                    Preferences.Instance.Save();
                                                }                                       
                                            }
                                            else
                                            {
                                                ProgresssTask(t);
                                            }
                                            if(t.IsTaskFinish())
                                            {
                                                QuestIdList.Add(t.TaskInfo.QuestId);
                                                taskRemoveList.Add(t.GetTaskId());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    UpdateTaskTypeList(31, taskRemoveList);
                }
            }

            // The popup switch is allowed only when GameController permits it now.
            // CheckQuestFinishAndAddNewQuest asks again before switching.
            CheckQuestFinishAndAddNewQuest(QuestIdList, GameController.Instance.CanGoPopupState()); 
        }

        /// <summary>
        /// Designs the product. call when user duplicates a product
        /// </summary>
        /// <param name="p">product instance.</param>
        public void DesignProduct(Product p, bool goToPopupState = false)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(10))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[10])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null || t.IsTaskFinish())
                    {
                        continue;
                    }

                    if(t.VariableX == 0 || t.VariableX == p.ProductId)
                    {
                        if(t.VariableY == 0 || t.VariableY == p.BrandId)
                        {
                            ProgresssTask(t);
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(10, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(11))
            {
                Item item = _userDataService.GetItem(p.ItemId);
                if(item != null)
                {
                    List<int> taskRemoveList = new List<int>();
                    foreach(int taskId in _taskTypeToOmgTask[11])
                    {
                        OmgTask t = GetTask(taskId);
                        if(t == null || t.IsTaskFinish())
                        {
                            continue;
                        }

                        if(t.VariableX == 0 || t.VariableX == p.ProductId)
                        {
                            if(t.VariableY == 0 || t.VariableY == item.CategoryId)
                            {
                                ProgresssTask(t);
                                if(t.IsTaskFinish())
                                {
                                    QuestIdList.Add(t.TaskInfo.QuestId);
                                    taskRemoveList.Add(t.GetTaskId());
                                }
                            }
                        }
                    }
                    UpdateTaskTypeList(11, taskRemoveList);
                }
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, goToPopupState);

        }

        /// <summary>
        /// Finishes what it can, offers follow-up quests (their adds are queued), queues one
        /// QuestReward popup per finished quest, and then switches to the popup state if allowed.
        /// It returns true only when something finished and goToPopupState is set. With false it
        /// returns false even when quests finished.
        /// </summary>
        private bool CheckQuestFinishAndAddNewQuest(List<int> checkQuestIdList, bool goToPopupState=true)
        {
            List<int> finishedList = CheckQuestFinish(checkQuestIdList);
            if(finishedList.Count > 0)
            {
                CheckAddNewQuest(finishedList);
                foreach(int i in finishedList)
                {
                    Debug.Log("FInished: "+i);
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
                }
                if(goToPopupState)
                {
                    if(GameController.Instance.CanGoPopupState())
                    {
                        Debug.Log("go to popup state");
                        StateService.Instance.GoToPopupState();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Performs a clean up furniture action. call when a furniture is cleaned
        /// </summary>
        /// <param name="f">the furniture instance.</param>
        public void CleanUpFurniture(OmgFurniture f)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(5))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[5])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        int furnitureId = f.FurnitureId;

                        if(t.VariableX == 0| t.VariableX == furnitureId)
                        {
                            if(t.UserTask.FulfillCount < t.VariableN)
                            {
                                ProgresssTask(t);
                                if(t.IsTaskFinish())
                                {
                                    QuestIdList.Add(t.TaskInfo.QuestId);
                                    taskRemoveList.Add(t.GetTaskId());
                                }
                            }
                        }
                    }
                }
                UpdateTaskTypeList(5, taskRemoveList);
            }
            CheckQuestFinishAndAddNewQuest(QuestIdList);
        }

        /// <summary>
        /// Type 34 tasks count assisted shoppers. When set, VariableY must equal the current assist
        /// staff, VariableX the shopper's character and VariableZ the assist occasion.
        /// </summary>
        public void AssistShopper(OmgCharacter c)
        {
            List<int> QuestIdList = new List<int>();
            if(_taskTypeToOmgTask.ContainsKey(34))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[34])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        if(t.VariableY > 0)
                        {
                            if(t.VariableY != GameController.Instance.CharacterService.AssistStaff.CharacterId)
                            {
                                continue;
                            }
                        }

                        int characterId = c.CharacterId;

                        if(t.VariableX == 0| t.VariableX == characterId)
                        {
                            if(t.VariableZ ==0 || t.VariableZ == c.AssistMode.OccasionId)
                            {
                                if(t.UserTask.FulfillCount <  t.VariableN)
                                {
                                    if (c.AssistTask)
                                    {
                                        // Assists flagged AssistTask also raise
                                        // SuccessAssistTaskCount, saved separately before
                                        // ProgresssTask saves the row again.
                                        t.UserTask.SuccessAssistTaskCount += 1; 
                                        t.UserTask.Save();
                                    }
                                    ProgresssTask(t);
                                    if(t.IsTaskFinish())
                                    {
                                        QuestIdList.Add(t.TaskInfo.QuestId);
                                        taskRemoveList.Add(t.GetTaskId());
                                    }
                                }
                            }
                        }
                    }
                }
                UpdateTaskTypeList(34, taskRemoveList);
            }
            CheckQuestFinishAndAddNewQuest(QuestIdList);
        }


        /// <summary>
        /// Performs a place furniture action. 
        /// call when customer on excited state or when user closes FurnitureBuyingSubState and is not getting rating
        /// </summary>
        public void UpdatePlaceFurniture(OmgFurniture f)
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(3))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[3])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                       // The quest's boutique limits the count, and 0 counts every boutique.
                       int qEBId = t.QuestInfo.BoutiqueId;
                        int newCount = t.UserTask.FulfillCount;
                        // For type 3, the placed piece decides the rule: its furniture id,
                        // manufacturer or deal must match the task, or the task must have no
                        // filters. Otherwise the count stays the same and nothing is saved.
                        if(t.VariableX > 0 && t.VariableX == f.FurnitureId)
                        {
                             t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByFurnitureId(f.FurnitureId, qEBId);
                        }
                        else if(t.VariableY > 0 && t.VariableY == f.FurnitureInfo.ManufacturerId)
                        {
                            t.UserTask.FulfillCount =  GameController.Instance.FurnitureService.GetFurnitureCountByManuId(f.FurnitureInfo.ManufacturerId, t.VariableZ, qEBId);
                        }
                        else if(t.VariableD > 0 && t.VariableD == f.FurnitureInfo.DealId)
                        {
                            t.UserTask.FulfillCount =  GameController.Instance.FurnitureService.GetFurnitureCountByDealId(f.FurnitureInfo.DealId, t.VariableZ, qEBId);
                        }
                        else if(t.VariableD == 0 && t.VariableX == 0 && t.VariableY ==0)
                        {
                            t.UserTask.FulfillCount = GameController.Instance.FurnitureService.FurnitureList.Count(x=> x.UserFurniture.UserBoutiqueId == qEBId || qEBId ==0);
                        }

                        // Compares against the count read before the recount. Equal counts skip
                        // both the save and the quest check.
                        if(newCount != t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.TaskInfo.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }
                            t.UserTask.Save();
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(3, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(4))
            { 
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[4])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        int qEBId = t.QuestInfo.BoutiqueId;
                        int newCount = t.UserTask.FulfillCount;
                        // For type 4, the placed piece must match VariableX or the furniture type
                        // in VariableY. With neither filter set, a positive VariableZ counts
                        // distinct furniture ids and 0 counts pieces.
                        if(t.TaskInfo.VariableX > 0 && t.TaskInfo.VariableX == f.FurnitureId)
                        {
                            t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByFurnitureId(f.FurnitureId, qEBId);
                        }
                        else if(t.TaskInfo.VariableY > 0 && t.TaskInfo.VariableY == f.FurnitureTypeId)
                        {
                            t.UserTask.FulfillCount =  GameController.Instance.FurnitureService.GetFurnitureCountByType(f.FurnitureTypeId, t.TaskInfo.VariableZ, qEBId);

                        }
                        else if(t.TaskInfo.VariableX == 0 && t.TaskInfo.VariableY == 0)
                        {
                            if(t.TaskInfo.VariableZ > 0)
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.FurnitureList.Where(x=> x.UserFurniture.UserBoutiqueId == qEBId || qEBId ==0).Select(x=> x.FurnitureId).Distinct().Count();
                            }
                            else
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.FurnitureList.Count(x=> x.UserFurniture.UserBoutiqueId == qEBId || qEBId ==0);
                            }
                        }

                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }
                            t.UserTask.Save();
				    
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(4, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(32))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[32])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        int qEBId = t.QuestInfo.BoutiqueId;
                        int newCount = t.UserTask.FulfillCount;
                        // Type 32 is recounted whatever was placed. VariableS "0" means no tag
                        // filter; after that, deal, type and manufacturer choose the counter, deal
                        // first. With VariableS "0", VariableD 0, VariableY 4 and VariableZ 0, it
                        // counts furniture of type 4 and passes VariableX along.
                        if(t.VariableS != "0")
                        {
                            if(t.VariableD > 0)
                            {
                                if(t.VariableY > 0)
                                {                                   
                                    if(t.VariableZ > 0)
                                    {
                                        t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndManuAndDealAndTag(t.VariableY, t.VariableZ, t.VariableD, t.VariableS, t.VariableX, qEBId);
                                    }
                                    else
                                    {
                                        t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndDealAndTag(t.VariableY, t.VariableD, t.VariableS, t.VariableX,qEBId);
                                    }
                                }
                                else if(t.VariableZ > 0)
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByManuAndDealAndTag(t.VariableZ, t.VariableD, t.VariableS, t.VariableX,qEBId);
                                    
                                }
                                else
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByDealAndTag(t.VariableD, t.VariableS, t.VariableX,qEBId);
                                }
                            }
                            else if(t.VariableY > 0)
                            {
                                if(t.VariableZ > 0)
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndManuAndTag(t.VariableY, t.VariableZ, t.VariableS, t.VariableX,qEBId);
                                }
                                else
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndTag(t.VariableY, t.VariableS, t.VariableX,qEBId);
                                }
                            }
                            else if (t.VariableZ > 0)
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByManuAndTag(t.VariableZ, t.VariableS, t.VariableX,qEBId);
                            }
                            else
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTag (t.VariableS, t.VariableX,qEBId);
                            }
                        }
                        else
                        {
                            if(t.VariableD > 0)
                            {
                                if(t.VariableY > 0)
                                {
                                    if(t.VariableZ > 0)
                                    {
                                        t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndManuAndDeal(t.VariableY, t.VariableZ, t.VariableD, t.VariableX,qEBId);
                                    }
                                    else
                                    {
                                        t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndDeal(t.VariableY, t.VariableD, t.VariableX,qEBId);
                                    }
                                }
                                else if(t.VariableZ > 0)
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByManuAndDeal(t.VariableZ, t.VariableD, t.VariableX,qEBId);
                                }
                                else
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByDealId(t.VariableD, t.VariableX,qEBId);
                                }
                            }
                            else if(t.VariableY > 0)
                            {
                                if(t.VariableZ > 0)
                                {
                                    t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByTypeAndManu(t.VariableY, t.VariableZ, t.VariableX,qEBId);
                                }
                                else
                                {
                                    t.UserTask.FulfillCount  = GameController.Instance.FurnitureService.GetFurnitureCountByType(t.VariableY, t.VariableX,qEBId);
                                }
                            }
                            else if (t.VariableZ > 0)
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.GetFurnitureCountByManuId(t.VariableZ, t.VariableX,qEBId);
                            }
                            else if (t.VariableX > 0)
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.FurnitureList.Where(x=> x.UserFurniture.UserBoutiqueId == qEBId || qEBId ==0).Select(x=> x.FurnitureId).Distinct().Count();
                            }
                            else
                            {
                                t.UserTask.FulfillCount = GameController.Instance.FurnitureService.FurnitureList.Count(x=> x.UserFurniture.UserBoutiqueId == qEBId || qEBId ==0);
                            }
                        }

                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }
                            t.UserTask.Save();
				    
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(32, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList);
        }

        /// <summary>
        /// Recounts only type 3, 4 and 32 tasks with VariableY 10, and only in the quest's boutique
        /// when it has one. Types 3 and 4 count wallpaper VariableX, and type 32 counts by tag and
        /// brand.
        /// </summary>
        public void UpdatePlaceWallpaper()
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(3))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[3])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.VariableY != 10)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        int newCount = t.UserTask.FulfillCount;
                        // Only VariableX is passed here, so the boutique test above is the only
                        // scoping for these tasks.
                        t.UserTask.FulfillCount = GameController.Instance.WallpaperService.GetWallPaperCount(t.VariableX);

                        if(newCount != t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
                                if(t.UserTask.State == "finished")
                                {
                                    t.UserTask.State = "started";
                                }
                            }
                            t.UserTask.Save();
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(3, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(4))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[4])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.VariableY != 10)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }


                        int newCount = t.UserTask.FulfillCount;
                        t.UserTask.FulfillCount =   GameController.Instance.WallpaperService.GetWallPaperCount(t.VariableX);

                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }

                            t.UserTask.Save();

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(4, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(32))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[32])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.VariableY != 10)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }


                        int newCount = t.UserTask.FulfillCount;
                        // Passes the quest's boutique id, where 0 stands for every boutique,
                        // together with the task's tag and brand values.
                        t.UserTask.FulfillCount =   GameController.Instance.WallpaperService.GetWallPaperCountByTagAndBrand(t.QuestInfo.BoutiqueId, t.VariableS, t.VariableZ, 0);

                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            else
                            {
                                if(t.UserTask.State == "finished")
                                {
                                    t.UserTask.State = "started";
                                }
                            }

                            t.UserTask.Save();

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(32, taskRemoveList);
            }
            
            CheckQuestFinishAndAddNewQuest(QuestIdList);
        }


        /// <summary>
        /// Same as UpdatePlaceWallpaper, but for floor tiles and for tasks with VariableY 9.
        /// </summary>
        public void UpdatePlaceFloorTile()
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(3))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[3])
                {
                    OmgTask t = GetTask(taskId);

                    if(t != null)
                    {
                        if(t.VariableY != 9)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        int newCount = t.UserTask.FulfillCount;
                        t.UserTask.FulfillCount = GameController.Instance.FloorTileService.GetFloorTileCount(t.VariableX);
                        
                        if(newCount != t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.TaskInfo.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }
                            t.UserTask.Save();
                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(3, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(4))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[4])
                {
                    OmgTask t = GetTask(taskId);
                    if(t != null)
                    {
                        if(t.VariableY != 9)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        int newCount = t.UserTask.FulfillCount;
                        t.UserTask.FulfillCount = GameController.Instance.FloorTileService.GetFloorTileCount(t.VariableX);
                
                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
				                if(t.UserTask.State == "finished")
				                {
					                t.UserTask.State = "started";
				                }
                            }

                            t.UserTask.Save();

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(4, taskRemoveList);
            }

            if(_taskTypeToOmgTask.ContainsKey(32))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[32])
                {
                    OmgTask t = GetTask(taskId);
                    if(t != null)
                    {
                        if(t.VariableY != 9)
                        {
                            continue;
                        }

                        if(t.QuestInfo.BoutiqueId > 0)
                        {
                            if(t.QuestInfo.BoutiqueId !=  GameController.Instance.CurrentBoutiqueId)
                            {
                                continue;
                            }
                        }

                        int newCount = t.UserTask.FulfillCount;
                        t.UserTask.FulfillCount = GameController.Instance.FloorTileService.GetFloorTileCountByTagAndBrand(t.QuestInfo.BoutiqueId, t.VariableS, t.VariableZ, 0);
                
                        if(newCount !=t.UserTask.FulfillCount)
                        {
                            if(t.UserTask.FulfillCount >= t.VariableN)
                            {
                                _markTaskFinished(t);
                            }
                            //cannot reach required level, but keep progress
                            else
                            {
                                if(t.UserTask.State == "finished")
                                {
                                    t.UserTask.State = "started";
                                }
                            }

                            t.UserTask.Save();

                            if(t.IsTaskFinish())
                            {
                                QuestIdList.Add(t.TaskInfo.QuestId);
                                taskRemoveList.Add(t.GetTaskId());
                            }
                        }
                    }
                }
                UpdateTaskTypeList(32, taskRemoveList);
            }

             CheckQuestFinishAndAddNewQuest(QuestIdList);
        }

        /// <summary>
        /// call when user equips or unequips staff
        /// </summary>
        /// <returns>If checks found stuff</returns>
        public bool UpdateDressUp(OmgCharacter c, IEnumerable<Item> newlyAddedItems)
        {
            List<int> QuestIdList = new List<int>();

            GameController.Instance.StartProfile("EmptyTest");
            GameController.Instance.EndProfile("EmptyTest");

            GameController.Instance.StartProfile("DressupBrand");
            // Read once and shared by every block below.
            Item[] items = c.EquipmentController.GetEquippedItems();
            if(_taskTypeToOmgTask.ContainsKey(6))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[6])
                {
                    OmgTask t = GetTask(taskId);

                    if(t == null)
                    {
                        continue;
                    }

                    if(t.VariableZ > 0 && c.CharacterId != t.VariableZ)
                    {
                        continue;
                    }

                    int foundCount =0;

                    int newCount = t.UserTask.FulfillCount;
                    foreach(Item i in items)
                    {
                        // With no filter every equipped item counts. Otherwise product, brand,
                        // collection and deal must each match when set.
                        if(t.VariableX == 0 && t.VariableY == 0 && t.VariableC == 0 && t.VariableD == 0)
                        {
                            ++foundCount;
                        }
                        else
                        {
                            Product product = _userDataService.GetProductByItemId(i.ItemId);
                            if(product != null && i != null)
                            {
                                if(t.VariableX == 0 || product.ProductId == t.VariableX)
                                {
                                    if(t.VariableY == 0 || product.BrandId == t.VariableY)
                                    {
                                        if(t.VariableC == 0 || i.CollectionId == t.VariableC)
                                        {
                                            if(t.VariableD == 0 || i.DealId == t.VariableD)
                                            {  
                                                ++foundCount;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                            
                    if(newCount != foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            _markTaskFinished(t);
                        }
                        //cannot reach required level, but keep progress
                        else{
                            if(t.UserTask.State == "finished")
                            {
                                t.UserTask.State = "started";
                            }
                        }
                        t.UserTask.Save();
				        
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(6, taskRemoveList);
            }
            GameController.Instance.EndProfile("DressupBrand");

            GameController.Instance.StartProfile("DressupCategory");
            if(_taskTypeToOmgTask.ContainsKey(7))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[7])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null)
                    {
                        continue;
                    }

                    if(t.VariableZ > 0 && c.CharacterId != t.VariableZ)
                    {
                        continue;
                    }

                    int foundCount =0;
                    int newCount = t.UserTask.FulfillCount;
                    foreach(Item i in items)
                    {
                        // Type 7 matches product and category. An item without a product counts
                        // only when VariableX is 0, its item row exists and the category filter
                        // holds.
                        if(t.VariableX == 0 && t.VariableY == 0)
                        {
                            ++foundCount;
                        }
                        else
                        {
                            Product product = _userDataService.GetProductByItemId(i.ItemId);
                            if(product != null)
                            {
                                if(t.VariableX == 0 || product.ProductId == t.VariableX)
                                {
                                    if(t.VariableY == 0 || i.CategoryId == t.VariableY)
                                    {
                                        ++foundCount;
                                    }
                                }
                            }
                            else
                            {
                                Item itm =_userDataService.GetItem(i.ItemId);
                                if(itm!=null)
                                {
                                    if(t.VariableX == 0)
                                    {
                                        if(t.VariableY == 0 || i.CategoryId == t.VariableY)
                                        {
                                            ++foundCount;
                                        }
                                    }
                                }
                            }
                        }
                    }                           

                    if(newCount != foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            _markTaskFinished(t);
                        }
                        //cannot reach required level, but keep progress
                        else{
				            if(t.UserTask.State == "finished")
				            {
                                t.UserTask.State = "started";
				            }
                        }
                        t.UserTask.Save();
				
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(7, taskRemoveList);
            }
            GameController.Instance.EndProfile("DressupCategory");

            GameController.Instance.StartProfile("DressupTag");
            if(_taskTypeToOmgTask.ContainsKey(30))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[30])
                {
                    OmgTask t = GetTask(taskId);
                    if(t == null)
                    {
                        continue;
                    }
                    
                    if(t.VariableZ > 0 && c.CharacterId != t.VariableZ)
                    {
                        continue;
                    }

                    int foundCount =0;
                    int newCount = t.UserTask.FulfillCount;
                    foreach(Item i in items)
                    {
                        // With no filter every item counts. Otherwise the tag expression, read as
                        // in UpdateTaskBeforeCreate, and the brand, collection and deal filters
                        // apply. Items missing a product or item row, or with product category 6
                        // or 9, are not counted.
                        if(t.VariableS == "0" && t.VariableY ==0 && t.VariableC ==0 && t.VariableD == 0)
                        {
                            ++foundCount;
                        }
                        else
                        {
                            Product p = _userDataService.GetProductByItemId(i.ItemId);
                            Item itm = _userDataService.GetItem(i.ItemId);
                            bool foundTagSuit = true;
                            if(itm != null && p != null && p.CategoryId != 6 && p.CategoryId != 9)
                            {
                                string[] tagListBy   = t.VariableS.Split(new char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                                for(int  j=0; j < tagListBy.Length; j++ )
                                {
                                    string[] tagList =  tagListBy[j].Split(new char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                                    if(foundTagSuit)
                                    { 
                                        foreach(string tag in tagList)
                                        {
                                            foundTagSuit =false;
                                            if(tag.Contains("c"))
                                            {
                                                int colorTag =  int.Parse(tag.Split(new char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                                if(colorTag == i.ColorTagId1 || colorTag == i.ColorTagId2 || colorTag == i.ColorTagId3) {
                                                    foundTagSuit = true;
                                                    break;
                                                }
                                                
                                            }
                                            else if(tag.Contains("f"))
                                            {
                                                int featureTag = int.Parse(tag.Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                                if(featureTag == i.FeatureTagId1 || featureTag == i.FeatureTagId2 || featureTag == i.FeatureTagId3 ||
                                                featureTag == i.FeatureTagId4 || featureTag == i.FeatureTagId5 || featureTag == i.FeatureTagId6) {
                                                    foundTagSuit = true;
                                                    break;
                                                }
                                               
                                            }
                                        }
                                    }
                                }

                               

                                if(t.VariableS == "0" || foundTagSuit)
                                {
                                    if(t.VariableY == 0 || itm.BrandId == t.VariableY)
                                    {
                                        if(t.VariableC == 0 || itm.CollectionId == t.VariableC)
                                        {
                                            if(t.VariableD == 0 || itm.DealId == t.VariableD)  
                                            {                                          
                                                ++foundCount;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
    
                    if(newCount != foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            _markTaskFinished(t);
                        }
                        //cannot reach required level, but keep progress
                        else
                        {
                            if(t.UserTask.State == "finished")
                            {
                                t.UserTask.State = "started";
                            }
                        }
                        t.UserTask.Save();
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(30, taskRemoveList);
            }
            GameController.Instance.EndProfile("DressupTag");


            GameController.Instance.StartProfile("WearLookItem");
            if(_taskTypeToOmgTask.ContainsKey(17))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[17])
                {
                    OmgTask t = GetTask(taskId);

                    if(t == null)
                    {
                        continue;
                    }
                    
                    if(t.VariableZ > 0 && c.CharacterId != t.VariableZ)
                    {
                        continue;
                    }

                    int foundCount =0;
                    int newCount = t.UserTask.FulfillCount;
                    // Type 17 matches a customization or product id and the item's own category.
                    // An item with neither a customization nor a product is not counted.
                    foreach(Item i in items)
                    {
                        if(t.VariableX == 0 && t.VariableY == 0)
                        {
                            ++foundCount;
                        }
                        else
                        {
                            YouCustomization yc=_userDataService.GetYouCustomizationByItemId(i.ItemId);
                            if(yc != null)
                            {
                                if(t.VariableX == 0 || yc.YouCustomizationId == t.VariableX)
                                {
                                    if(t.VariableY == 0 || i.CategoryId == t.VariableY)
                                    {
                                        ++foundCount;
                                    }
                                }
                            }
                            else
                            {
                                Product product = _userDataService.GetProductByItemId(i.ItemId);
                                if(product != null)
                                {
                                    if(t.VariableX == 0 || product.ProductId == t.VariableX)
                                    {
                                        if(t.VariableY == 0 || i.CategoryId == t.VariableY)
                                        {
                                            ++foundCount;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if(newCount != foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            _markTaskFinished(t);
                        }
                        //cannot reach required level, but keep progress
                        else
                        {
                            if(t.UserTask.State == "finished")
                            {
                                t.UserTask.State = "started";
                            }
                        }
                        t.UserTask.Save();
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(17, taskRemoveList);
            }
            GameController.Instance.EndProfile("WearLookItem");

            GameController.Instance.StartProfile("WearLookItemCategory");
            if(_taskTypeToOmgTask.ContainsKey(18))
            {
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[18])
                {
                    OmgTask t = GetTask(taskId);

                    if(t == null)
                    {
                        continue;
                    }
                    
                    if(t.VariableZ > 0 && c.CharacterId != t.VariableZ)
                    {
                        continue;
                    }


                    int foundCount =0;
                    int newCount = t.UserTask.FulfillCount;
                    // Type 18 works like type 17 but also accepts a match on the item's parent
                    // category.
                    foreach(Item i in items)
                    {
                        if(t.VariableX == 0 && t.VariableY == 0)
                        {
                            ++foundCount;
                        }
                        else
                        {
                            YouCustomization yc=_userDataService.GetYouCustomizationByItemId(i.ItemId);
                            if(yc != null)
                            {
                                if(t.VariableX == 0 || yc.YouCustomizationId == t.VariableX)
                                {
                                    if(t.VariableY == 0 || i.ParentCategoryId == t.VariableY || i.CategoryId == t.VariableY)
                                    {
                                        ++foundCount;
                                    }
                                }
                            }
                            else
                            {
                                Product product = _userDataService.GetProductByItemId(i.ItemId);
                                if(product != null)
                                {
                                    if(t.VariableX == 0 || product.ProductId == t.VariableX)
                                    {
                                        if(t.VariableY == 0 || i.ParentCategoryId == t.VariableY|| i.CategoryId == t.VariableY)
                                        {
                                            ++foundCount;
                                        }
                                    }
                                }
                            }
                        }
                       
                    }
                         
                    // The count is written only when it did not fall, so this method never lowers
                    // type 18 progress. An unchanged count is saved again.
                    if(newCount <= foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            // for case 15838
                            if(t.VariableY > 0 && t.VariableN == 1 && t.VariableX == 0)
                            {
                                // When a single item is required, a category is set and no product
                                // is named, the task finishes only if one of the newly added items
                                // is in that category. Otherwise the count is saved at target and
                                // the state is left alone.
                                if(newlyAddedItems.Count(x=> x.CategoryId == t.VariableY) > 0)
                                {
                                    _markTaskFinished(t);
                                }
                            }
                            else
                            {
                                _markTaskFinished(t);
                            }
                        }
                        //cannot reach required level, but keep progress
                        else
                        {
                            if(t.UserTask.State == "finished")
                            {
                                t.UserTask.State = "started";
                            }
                        }
                        t.UserTask.Save();

                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(18, taskRemoveList);
            }
            GameController.Instance.EndProfile("WearLookItemCategory");


            GameController.Instance.StartProfile("CheckQuestFinishAndAddNewQuest");
            // Dressing up never switches to the popup state.
            bool finishedChanged = CheckQuestFinishAndAddNewQuest(QuestIdList, false);
            GameController.Instance.EndProfile("CheckQuestFinishAndAddNewQuest");
            return finishedChanged;
        }

        /// <summary>
        /// Recounts type 15 mannequin tasks. Unlike the recount in UpdateTaskBeforeCreate, every
        /// filter that is set must hold together: product, brand, collection and deal. Eligible
        /// furniture is chosen the same way, by VariableZ or FurnitureTypeId 11, within the quest's
        /// boutique when it has one.
        /// </summary>
        public bool UpdateMannequin()
        {
            List<int> QuestIdList = new List<int>();

            if(_taskTypeToOmgTask.ContainsKey(15))
            {
               
                List<int> taskRemoveList = new List<int>();
                foreach(int taskId in _taskTypeToOmgTask[15])
                {
                    OmgTask t = GetTask(taskId);

                    if(t == null)
                    {
                        continue;
                    }
                     int furnitureId =   t.VariableZ;            
                    int itemId =      t.VariableX;
                    int brandId =      t.VariableY;
                    int dealId =      t.VariableD;
                    int collectionId = t.VariableC;
                    int foundCount =0;
                    int newCount = t.UserTask.FulfillCount;
                    List<int> eligbleUserFurnitureIds = this.UserDataService.UserFurnitureList.Where(x=>
                                (t.QuestInfo.BoutiqueId == 0 || t.QuestInfo.BoutiqueId == x.UserBoutiqueId) && 
                                ((furnitureId > 0 && x.FurnitureId == furnitureId) ||
                                (furnitureId == 0 && x.Furniture.FurnitureTypeId == 11))).Select(x=>x.UserFurnitureId).ToList();
                    List<int> itemList = this.UserDataService.GetUserMannequinWornItemList(0).Where(x=> eligbleUserFurnitureIds.Contains(x.UserFurnitureId)).Select(x=> x.ItemId).ToList();

                    foreach(int itemId2 in itemList)
                    {
                        Item item = this.UserDataService.GetItem(itemId2);
                        if(item != null)
                        {
                            bool itemCheck = true;
                            // VariableX names a product. A missing product is logged and excludes
                            // every item.
                            if(itemId != 0)
                            {
                                Product p = this.UserDataService.GetProduct(itemId);
                                if(p != null)
                                {
                                    if(itemId2 != p.ItemId)
                                    {
                                        itemCheck = false;
                                    }
                                }
                                else
                                {
                                    Debug.LogError("Target Product get from task "+taskId+" is null");
                                    itemCheck = false;
                                }
                                
                            }

                            if(brandId != 0 && item.BrandId != brandId)
                            {
                                itemCheck = false;
                            }

                            if(collectionId != 0 && item.CollectionId != collectionId)
                            {
                                itemCheck = false;
                            }

                            if(dealId != 0 && item.DealId != dealId)
                            {
                                itemCheck = false;
                            }


                            if(itemCheck)
                            {
                                foundCount +=1;
                            }
                        }
                        else
                        {
                            Debug.LogError("Item"+itemId2+" is null");
                        }
                    }

                    // The count is replaced only when it changed, so it can fall when a mannequin
                    // is undressed.
                    if(newCount != foundCount)
                    {
                        t.UserTask.FulfillCount = foundCount;
                        if(t.UserTask.FulfillCount >= t.VariableN)
                        {
                            _markTaskFinished(t);
                        }
                        //cannot reach required level, but keep progress
                        else
                        {
                            if(t.UserTask.State == "finished")
                            {
                                t.UserTask.State = "started";
                            }
                        }
                        t.UserTask.Save();
                        if(t.IsTaskFinish())
                        {
                            QuestIdList.Add(t.TaskInfo.QuestId);
                            taskRemoveList.Add(t.GetTaskId());
                        }
                    }
                }
                UpdateTaskTypeList(15, taskRemoveList);
            }

            return CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }


        /// <summary>
        /// Returns the ids of quests finished by this call. It skips unknown quests, quests without
        /// a task list and quests that report finished or rewarded. A quest with an empty task list
        /// never finishes here.
        /// </summary>
        private List<int> CheckQuestFinish(List<int> checkQuestIdList)
        {
            List<int> finishedList = new List<int>();

            foreach(int questId in checkQuestIdList)
            {
                OmgQuest q = GetQuest(questId);
                if(q == null || q.TaskList == null || q.IsFinished() || q.IsRewarded()) continue;
                
                bool finished = true;
                if(q.TaskList.Count == 0)
                {
                    finished = false;
                }
                // Tasks at or over target are saved as finished, except type 9, which only
                // ShowText finishes. The loop stops at the first unfinished task, so tasks after
                // it are not updated on this pass.
                foreach(OmgTask t in q.TaskList)
                {
                     if (t.TaskType != "9" && t.UserTask.FulfillCount >= t.VariableN)
                     {
                        t.UserTask.State = "finished";
                        t.UserTask.Save();
                    }

                    if(!t.IsTaskFinish())
                    {
                        finished = false;
                        break;
                    }
                }
                if(finished)
                {
                    if(q.QuestInfo.IsDurationQuest || q.QuestInfo.IsTimeLimitQuest || q.QuestInfo.IsQuestEvent)
                    {
                        OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", q.QuestInfo.Title, "TimeQuestFinish", 1); // Split by quest
                    }
                    // The finish runs in this order: the state is saved, the quest leaves the
                    // available list and is queued for its popup, and then the callback,
                    // statistics and OnQuestCompleted follow.
                    q.RemoveCache();
                    q.UserQuest.State = "finished";
                    q.UserQuest.Save();
                    _availQuest.Remove(q.UserQuest.QuestId);
                    _finishedQuestIdList.Enqueue(questId);
                    finishedList.Add(questId);
                    if (CrossPromoFinishQuest != null)
                    {
                        CrossPromoFinishQuest(questId);
                    }
                    this.StatisticsService.LogQuestCompleted(questId);
                    // Counts one more finished quest for the user on each finish.
                    _userDataService.UserStatLogger.TotalUserFinishedQuests++;

                    this.OnQuestCompleted(q);
                }
            }
            return finishedList;
                
        }

        /// <summary>
        /// Adds the quest first if it is missing, forced past both the outdated check and the
        /// start-time wait. The finish is queued after that add, so it finds the quest in the
        /// dictionary, unless AddQuest skipped it (no tasks, or a daily quest in group B).
        /// </summary>
        public void ForceFinishQuest(int questId, bool goToPopupState = true)
        {
            if (!_omgQuestDictionary.ContainsKey(questId)) {
                AddQuest(questId, true, true);
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate
            {
            OmgQuest q = GetQuest(questId);
            if (q == null)
                {
                    return;
                }
            // A quest that is already finished or rewarded is refused with a warning, so the steps
            // below run once per quest.
            if (q.IsFinished() || q.IsRewarded())
                {
                    GameController.Instance.LogWarning(string.Format("ForceFinishQuest Quest Id: {0} already finished", questId));
                    return;
                }
                if (q.QuestInfo.IsDurationQuest || q.QuestInfo.IsTimeLimitQuest || q.QuestInfo.IsQuestEvent)
                {
                    OmgGoogleAnalyticsService.Instance.LogEvent("TimeQuest", q.QuestInfo.Title, "TimeQuestFinish", 1); // Split by quest
                }
                q.RemoveCache();
                q.UserQuest.State = "finished";
                q.UserQuest.Save();

                if (_availQuest.Contains(q.UserQuest.QuestId))
                {
                    _availQuest.Remove(q.UserQuest.QuestId);
                }

                _finishedQuestIdList.Enqueue(questId);
                if (CrossPromoFinishQuest != null)
                {
                    CrossPromoFinishQuest(questId);
                }
                this.StatisticsService.LogQuestCompleted(questId);
                _userDataService.UserStatLogger.TotalUserFinishedQuests++;

                this.OnQuestCompleted(q);

                // Queues one popup per forced finish. The switch is skipped while the map is
                // switching, a condition CheckQuestFinishAndAddNewQuest does not test.
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);

                if (goToPopupState && !GameController.Instance.switchingMap && GameController.Instance.CanGoPopupState())
                {
                    StateService.Instance.GoToPopupState();
                }

                List<int> idList = new List<int>();
                idList.Add(q.QuestId);
                // Follow-up quests are offered just as after a normal finish.
                CheckAddNewQuest(idList);
            });
        }

        /// <summary>
        /// Type 8 tasks are finished by paying VariableN coins (VariableY 1) or gems (VariableY 2).
        /// After a successful spend, the payment is logged, GiveFinish completes the task, and
        /// giveAction is called with true.
        /// </summary>
        public void Give(OmgTask t, System.Action<bool> giveAction)
        {
            if (t == null || t.TaskType != "8")
            {
                giveAction(false);
                return;
            }
            // giveAction receives false when the amount cannot be afforded or VariableY names no
            // known currency.
            if ((t.VariableY == 1 && !_userDataService.CanSpendCoin(t.VariableN))
                || (t.VariableY == 2 && !_userDataService.CanSpendGem(t.VariableN)) 
                || (t.VariableY != 1 && t.VariableY != 2)) {
                giveAction(false);
            }

            // An amount of zero or less never spends anything and never finishes the task.
            if (t.VariableY == 1 && _userDataService.CanSpendCoin(t.VariableN) && 0 < t.VariableN)
            {
                GameController.Instance.SpendCurrency( CurrencyType.CURRENCY_COIN, t.VariableN, delegate(bool success) {
                    if (success) {
                        this.StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out,
                            StatisticsService.TransactionSubType.quest_task,
                            StatisticsService.TransactionSubSubType.none,
                            t.VariableN,
                            t.QuestInfo.QuestId,
                            t.QuestInfo.Title,
                            0,
                            string.Empty);

                        // Google Analytics logging stuff
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("QuestTask", _userDataService.UserData.UserLevel, t.VariableN);
                        GiveFinish(t);
                        giveAction(success);
                    }
                }, TransactionPlace.QUEST);
            } else if (t.VariableY == 2 && _userDataService.CanSpendGem(t.VariableN) && 0 < t.VariableN) {
                GameController.Instance.SpendCurrency( CurrencyType.CURRENCY_GEM, t.VariableN, delegate(bool success) {
                    if (success) {
                               this.StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out,
                            StatisticsService.TransactionSubType.quest_task,
                            StatisticsService.TransactionSubSubType.none,
                            t.VariableN,
                            t.QuestInfo.QuestId,
                            t.QuestInfo.Title,
                            0,
                            string.Empty);

                        // Google Analytics logging stuff
                        OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("QuestTask", _userDataService.UserData.UserLevel, t.VariableN);
                        GiveFinish(t);
                        giveAction(success);
                    }
                }, TransactionPlace.QUEST);
            }
        }

        /// <summary>
        /// Sets the count to target, marks and saves the task, removes it from the type 8 list, and
        /// checks its quest without a popup switch.
        /// </summary>
        private void GiveFinish(OmgTask t) {
            t.UserTask.FulfillCount = t.VariableN;
            _markTaskFinished(t);
            t.UserTask.Save();

            List<int> QuestIdList = new List<int>();
            if (t.IsTaskFinish()) {
                QuestIdList.Add(t.TaskInfo.QuestId);
                List<int> taskRemoveList = new List<int>();
                taskRemoveList.Add(t.GetTaskId());
                UpdateTaskTypeList(8, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        }

        /// <summary>
        /// Type 9 tasks finish only through this call, never by count. It returns false for a
        /// missing task or a task of another type.
        /// </summary>
        public bool ShowText(OmgTask t) {
            if (t == null || t.TaskType != "9") return false;

            t.UserTask.State = "finished";
            t.UserTask.Save();

            List<int> QuestIdList = new List<int>();
            if (t.IsTaskFinish()) {
                QuestIdList.Add(t.TaskInfo.QuestId);
                List<int> taskRemoveList = new List<int>();
                taskRemoveList.Add(t.GetTaskId());
                UpdateTaskTypeList(9, taskRemoveList);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);

            return true;
        }

        /// <summary>
        /// Adds one to the count, saves, and marks the task finished once the count reaches the
        /// target in TaskInfo: count 2 with target 3 becomes 3 and finishes. Callers remove the
        /// task from its type list and check its quest.
        /// </summary>
        public void ProgresssTask(OmgTask t)
        {
            int newCount = t.UserTask.FulfillCount + 1;
            t.UserTask.FulfillCount = newCount;
            t.UserTask.Save();

            if(newCount >= t.TaskInfo.VariableN)
            {
                _markTaskFinished(t);
            }

            StatisticsService.LogTaskProgress(t.QuestInfo.QuestId, t.TaskInfo.Description, t.UserTask.FulfillCount, t.GetRequireCount());
        }

        /// <summary>
        /// Finishes any task outright at its required count, then removes it from its type list.
        /// Types without a branch here, such as 20, 21, 33 and 35, keep their ids in the index,
        /// where their handlers skip them as finished.
        /// </summary>
        public bool FinishTask(OmgTask t)
        {
            t.UserTask.FulfillCount = t.GetRequireCount();
            t.UserTask.State = "finished";
            t.UserTask.Save();

            List<int> QuestIdList = new List<int>();
            if(t.IsTaskFinish())
            {
                QuestIdList.Add(t.TaskInfo.QuestId);
                List<int> taskRemoveList = new List<int>();
                taskRemoveList.Add(t.GetTaskId());

                if(t.TaskType == "1")
                {
                    UpdateTaskTypeList(1, taskRemoveList);
                }
                else if(t.TaskType == "2")
                {
                    UpdateTaskTypeList(2, taskRemoveList);
                }
                else if(t.TaskType == "31")
                {
                    UpdateTaskTypeList(31, taskRemoveList);
                }
                else if(t.TaskType == "3")
                {
                    UpdateTaskTypeList(3, taskRemoveList);
                }
                else if(t.TaskType == "4")
                {
                    UpdateTaskTypeList(4, taskRemoveList);
                }
                else if(t.TaskType == "32")
                {
                    UpdateTaskTypeList(32, taskRemoveList);
                }
                else if(t.TaskType == "5")
                {
                    UpdateTaskTypeList(5, taskRemoveList);
                }
                else if(t.TaskType == "6")
                {
                    UpdateTaskTypeList(6, taskRemoveList);
                }
                else if(t.TaskType == "7")
                {
                    UpdateTaskTypeList(7, taskRemoveList);
                }
                else if(t.TaskType == "30")
                {
                    UpdateTaskTypeList(30, taskRemoveList);
                }
                else if(t.TaskType == "8")
                {
                    UpdateTaskTypeList(8, taskRemoveList);
                }
                else if(t.TaskType == "9")
                {
                    UpdateTaskTypeList(9, taskRemoveList);
                }
                else if(t.TaskType == "10")
                {
                    UpdateTaskTypeList(10, taskRemoveList);
                }
                else if(t.TaskType == "11")
                {
                    UpdateTaskTypeList(11, taskRemoveList);
                }
                else if(t.TaskType == "12")
                {
                    UpdateTaskTypeList(12, taskRemoveList);
                }
                else if(t.TaskType == "13")
                {
                    UpdateTaskTypeList(13, taskRemoveList);
                }
                else if(t.TaskType == "14")
                {
                    UpdateTaskTypeList(14, taskRemoveList);
                }
                else if(t.TaskType == "15")
                {
                    UpdateTaskTypeList(15, taskRemoveList);
                }
                else if(t.TaskType == "16")
                {
                    UpdateTaskTypeList(16, taskRemoveList);
                }
                else if(t.TaskType == "17")
                {
                    UpdateTaskTypeList(17, taskRemoveList);
                }
                else if(t.TaskType == "18")
                {
                    UpdateTaskTypeList(18, taskRemoveList);
                }
                else if(t.TaskType == "19")
                {
                    UpdateTaskTypeList(19, taskRemoveList);
                }
                else if(t.TaskType == "34")
                {
                    UpdateTaskTypeList(34, taskRemoveList);
                }
                this.StatisticsService.LogTaskCompleted( t.QuestInfo.QuestId, t.TaskInfo.Description);
            }

            CheckQuestFinishAndAddNewQuest(QuestIdList, false);
        
            return true;
        }


        /// <summary>
        /// Collects the quests that depend on any finished quest and removes repeats, so each is
        /// offered once. Those that pass CheckCanAddNewQuest are added. The adds are queued, so a
        /// quest whose two prerequisites finish in one call is still added only once.
        /// </summary>
        private void CheckAddNewQuest(List<int> finishedList)
        {
            List<int> pendingQuestList = new List<int>();

            foreach(int finishedQuestId in finishedList)
            {
                if(_questTriggerPrereqQuestDictionary.ContainsKey(finishedQuestId))
                {
                    pendingQuestList.AddRange(_questTriggerPrereqQuestDictionary[finishedQuestId]);
                }
            }

            pendingQuestList = pendingQuestList.Distinct().ToList();

            foreach(int questId in pendingQuestList)
            {
                if(CheckCanAddNewQuest(questId))
                {
                    AddQuest(questId);
                }
            }
        }

        /// <summary>
        /// The checks run in order: the listed ids blocked while the expand feature is off, the
        /// quest's existence, required level, VIP range, day window, and finally quest-type
        /// prerequisites.
        /// </summary>
        private bool CheckCanAddNewQuest(int needCheckQuestId)
        {
            #region hacks for a/b test on expand boutique task.

            if (!GameController.Instance.ExpandBoutiqueFeature)
            {
                //if an a/b test variant is active, no expand task for bedroom
                if ((needCheckQuestId == 5405) || (needCheckQuestId == 5406) || (needCheckQuestId == 5407))
                    return false;
            }
            #endregion

            if(!_questDictionary.ContainsKey(needCheckQuestId))
            {
                return false;
            }

            Quest currentQ = _questDictionary[needCheckQuestId];

            if(currentQ.RequiredLevel > _userDataService.UserData.UserLevel)
            {
                return false;
            }

            // The VIP level must lie between MinVipLevel and MaxVipLevel, both bounds included.
            if(_userDataService.UserData.UserVIP_Level < currentQ.MinVipLevel || _userDataService.UserData.UserVIP_Level > currentQ.MaxVipLevel)
            {
                return false;
            }

            //date
            if(currentQ.MinDays > 0 || currentQ.MaxDays <9999)
            {
                if (!GameTime.IsStartGameServerTimeReady)
                {
                    GameController.Instance.Log(string.Format("Quest id: {2}\nServer: {0}\nProfile: {1}", GameTime.IsStartGameServerTimeReady, DynamoDBService.ProfileStatus, currentQ.QuestId));
                    HasQuestToAddWaitingForServerTime = true;
                    return false;
                }
            }
            if(currentQ.MinDays > 0 || currentQ.MaxDays <9999)
            {             
                DateTime firstPlayDate = Preferences.Instance.ApplicationPreferences.FirstInstalledDateTime.Value;
                DateTime d = GameTime.StartGameServerTime.AddSeconds(GameTime.Time);
                // Whole days since install, rounded down: 3.5 days gives 3, which passes MinDays 3
                // and fails MaxDays 2.
                int days = (int) (d - firstPlayDate).TotalDays;
                if(days < currentQ.MinDays || days >currentQ.MaxDays)
                {
                    return false;
                }
            }

            // Reached only by a quest that passed every check so far. The waiting flag is cleared
            // once the server time is ready.
            if (HasQuestToAddWaitingForServerTime && GameTime.IsStartGameServerTimeReady)
            {
                HasQuestToAddWaitingForServerTime = false;
            }

            // Only quest-type prerequisites are checked: each required quest must be loaded and
            // finished or rewarded. Rows missing from _prereqDictionary are skipped.
            if(!_questToPrereqDictionary.ContainsKey(needCheckQuestId))
            {
                return true;
            }

            bool valid = true;
            foreach(int prerequisiteId in _questToPrereqDictionary[needCheckQuestId])
            {
                if(!_prereqDictionary.ContainsKey(prerequisiteId))
                {
                    continue;
                }
                QuestPrerequisite preReq = _prereqDictionary[prerequisiteId];
                if(preReq.IsTypeQuest())
                {
                    OmgQuest q = GetQuest(preReq.PreValue);
                    if(q == null || (!q.IsFinished()  && !q.IsRewarded()))
                    {
                        valid = false;
                        break;
                    }
                }
            }
            return valid;
        }








        /// <summary>
        /// Offers every quest the player now qualifies for, using the current level and VIP level.
        /// </summary>
        public void OnUpgrade()
        {
            addAvailableQuest(_userDataService.UserData.UserLevel, _userDataService.UserData.UserVIP_Level);
        }

        /// <summary>
        /// Levels up user. call when user gets exp on purachasing stuff in shop
        /// </summary>
        public void LevelUp()
        {
            int level = _userDataService.UserData.UserLevel;
            int vipLevel = _userDataService.UserData.UserVIP_Level;
            addAvailableQuest(level, vipLevel);

            IEnumerable<Character> unlockedCharacters = _userDataService.CharacterList.Where(x => level >= x.SpawnLevel
                && (x.CharacterType == "customer" || x.CharacterType == "unique customer") && x.UnlockQuestId == 0)
                ;
            foreach (Character character in unlockedCharacters)
            {
                if (_userDataService.getUserUnlockCharacterByUnlockId(character.CharacterId) == null)
                {
                    _userDataService.AddUserUnlockCharacter(character);

                    // Override the character state if set in the character table
                    if (character.StartDeactivated)
                    {
                        _userDataService.UpdateUnlockedCharacterState(character.CharacterId, 2);
                    }
                    else
                    {
                        _userDataService.UpdateUnlockedCharacterState(character.CharacterId, 1);
                    }
                    _userDataService.UpdateUnlockedCharacterBoutiqueId(character.CharacterId, character.BoutiqueId);
                    _userDataService.UpdateUnlockedCharacterStateEndDate(character.CharacterId, DateTime.MinValue);
                }
            }
        }


        /// <summary>
        /// Adds available quest. This method is called during level up
        /// </summary>
        /// <param name="level">User Level.</param>
        /// <param name="vipLevel">User vip Level.</param>
        private void addAvailableQuest(int level, int vipLevel)
        {
            Quest[] newAvailableQuest = _questDictionary.Values.Where(x=>x.RequiredLevel <= level && x.MinVipLevel<=vipLevel && !(x.MaxVipLevel <vipLevel) ).ToArray();
            foreach(Quest q in newAvailableQuest)
            {
                if(!_omgQuestDictionary.ContainsKey(q.QuestId) && CheckCanAddNewQuest(q.QuestId)) 
                {
                    AddQuest(q.QuestId);
                }
            }
        }

        /// <summary>
        /// Dequeues finished quest.
        /// </summary>
        /// <returns>The finished quest.</returns>
        public OmgQuest DequeueFinishedQuest()
        {
            if(_finishedQuestIdList.Count == 0)
            {
                return null;
            }

            int finishedQuestId = _finishedQuestIdList.Dequeue();
            return GetQuest(finishedQuestId);

        }

        public bool HaveFinishedQuest 
        {
            get { return _finishedQuestIdList.Count > 0; }
        }

        /// <summary>
        /// First reruns ReachLevel with the current level, which can finish quests by itself. Then
        /// every stored "finished" quest not yet queued is queued, and UnlockQuestReward runs again
        /// for each rewarded quest. Returns true only when this method's own loop queued something.
        /// </summary>
        public bool CheckQuestFinishedAndNotRewardYet(bool canGoToPopupState=true)
        {
            bool foundNew = false;
			
			ReachLevel(_userDataService.UserData.UserLevel, canGoToPopupState);
			
            var userQuests = _userDataService.GetUserQuestTable();
            foreach (UserQuest uq in userQuests) {
                if (uq.State == "finished" && !_finishedQuestIdList.Contains(uq.QuestId)) {
                    _finishedQuestIdList.Enqueue(uq.QuestId);
                    foundNew = true;
                }
                if (uq.State == "rewarded") {
                    OmgQuest q = GetQuest(uq.QuestId);
                    // GetQuest can return null here, and UnlockQuestReward then does nothing.
                    UnlockQuestReward(q);
                }
            }

            return foundNew;
        }

        // Unlock the objects given from a quest
        public string UnlockQuestReward(OmgQuest _finishedQuest)
        {
            string sprite = null;
            if (_finishedQuest != null) {
                if (_finishedQuest.HaveUnlockCharacter()) {
                    if (!GameController.Instance.CharacterService.HasUserUnlockStaff(_finishedQuest.UnlockId)) {
                        sprite = UserDataService.GetCharacter(_finishedQuest.UnlockId).CharacterThumbnail;
                        GameController.Instance.CharacterService.CreateStaff(_finishedQuest.UnlockId);
                    }
                }
                else if (_finishedQuest.HaveUnlockProduct()) {
                    Product product = UserDataService.GetProduct(_finishedQuest.UnlockId);
                    if (product != null) {
                        if (!UserDataService.HasUserUnlockItem(product)) {
                            UserDataService.AddUserUnlockItem(product);
                        }
                        sprite = UserDataService.GetProductThumbnail(product.ProductId);
                    }
                }
                else if (_finishedQuest.HaveUnlockFurniture()) {
                    Furniture furniture = UserDataService.GetFurniture(_finishedQuest.UnlockId);
                    if (furniture != null) {
                        if (!UserDataService.HasUserUnlockItem ("furniture", furniture.FurnitureId)) {
                            UserDataService.AddUserUnlockItem(furniture);
                        }
                        sprite = UserDataService.GetFurnitureThumbnail(furniture.FurnitureId);
                    }
                }
                else if (_finishedQuest.HaveUnlockWallpaper()) {
                    Wallpaper wallpaper = UserDataService.GetWallpaper(_finishedQuest.UnlockId);
                    if (wallpaper != null) {
                        sprite = UserDataService.GetWallpaperThumbnail(wallpaper.WallpaperId);
                    }
                    sprite = (wallpaper == null ? null : wallpaper.WallpaperThumbnail);
                    if (wallpaper != null && !UserDataService.HasUserUnlockItem ("wallpaper", wallpaper.WallpaperId)) {
                        UserDataService.AddUserUnlockItem("wallpaper", wallpaper.WallpaperId);
                    }
                }
                else if (_finishedQuest.HaveUnlockFloorTile()) {
                    FloorTile floorTile = UserDataService.GetFloorTile(_finishedQuest.UnlockId);
                    if (floorTile != null) {
                        sprite = UserDataService.GetFloorTileThumbnail(floorTile.FloorTileId);
                    }
                    if (floorTile != null && !UserDataService.HasUserUnlockItem ("floor_tile", floorTile.FloorTileId)) {
                        UserDataService.AddUserUnlockItem("floor_tile", floorTile.FloorTileId);
                    }
                } else if (_finishedQuest.HaveUnlockYouCustomization()) {
                    YouCustomization youcustomization = UserDataService.GetYouCustomization(_finishedQuest.UnlockId);
                    if(youcustomization != null) 
                    {
                        if(!UserDataService.HasUserUnlockItem(youcustomization))
                        {
                            UserDataService.AddUserUnlockItem(youcustomization);
                        }
                        sprite = UserDataService.GetYouCustomizationThumbnail(youcustomization.YouCustomizationId);
                    }
                } else if (_finishedQuest.HaveUnlockPose()) {
                    Pose pose = UserDataService.GetPose(_finishedQuest.UnlockId);
                    if(pose!= null)
                    {
                        if(!UserDataService.HasUserUnlockItem(pose))
                        {
                            UserDataService.AddUserUnlockItem(pose);
                        }

                        sprite = pose.GetThumbnail();
                    }
                } else if (_finishedQuest.HaveUnlockOccasion()) {
                    Occasions occ = UserDataService.GetOccasion(_finishedQuest.UnlockId);
                    if(occ != null)
                    {
                        if(!UserDataService.HasUserUnlockItem(occ))
                        {
                            UserDataService.AddUserUnlockItem(occ);
                        }
                        sprite = UserDataService.GetOccasionThumbnail(_finishedQuest.UnlockId);
                    }
                }
            }
            return sprite;
        }

        public string UnlockQuestRewardForSprite(OmgQuest _finishedQuest)
        {
            string sprite = null;          
            return sprite;
        }

        /// <summary>
        /// Pays out a finished quest. The state is set to "rewarded", then gems, coins, tickets and
        /// XP are granted, each only when positive, and shopper changes follow. User data is saved
        /// before the quest row. A quest that is not finished returns at once.
        /// </summary>
        public void RewardQuest(OmgQuest quest) {

            if (!quest.IsFinished()) {
                return;
            }
            
            quest.UserQuest.State = "rewarded";
            if (quest.RewardGems > 0) {
                _userDataService.EarnGem(quest.RewardGems, TransactionPlace.QUEST);
                Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in,
                    StatisticsService.TransactionSubType.quest,
                    StatisticsService.TransactionSubSubType.none,
                    quest.RewardGems,
                    quest.QuestId,
                    quest.Title,
                    0,
                    string.Empty);

                // Google Analytics logging stuff
                OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("QuestComplete", _userDataService.UserData.UserLevel, quest.RewardGems);
            }
            if (quest.RewardCoins > 0) {
                _userDataService.EarnCoin(quest.RewardCoins, TransactionPlace.QUEST);
                Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in,
                    StatisticsService.TransactionSubType.quest,
                    StatisticsService.TransactionSubSubType.none,
                    quest.RewardCoins,
                    quest.QuestId,
                    quest.Title,
                    0,
                    string.Empty);

                // Google Analytics logging stuff
                OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("QuestComplete", _userDataService.UserData.UserLevel, quest.RewardCoins);
            }
            if (quest.RewardTickets > 0) {
                _userDataService.EarnTicket(quest.RewardTickets, TransactionPlace.QUEST);
            }
            if (quest.RewardXp > 0) {
                _userDataService.EarnXp(quest.RewardXp,
                    StatisticsService.TransactionSubType.quest,
                    StatisticsService.TransactionSubSubType.none,
                    quest.QuestId,
                    quest.Title,
                    0,
                    string.Empty);

            }

            // Apply quest customer changes
            // Unlike unique customer quests, do not apply locked reward for quest customers when completing quest, only when unlocking new quest
            if (quest.HaveShopperAction()) {
                // Unlock the shopper character first
                if (GameController.Instance.UserDataService.getUserUnlockCharacterByUnlockId(quest.ShopperId) == null) {
                    Character character = GameController.Instance.UserDataService.CharacterList.FirstOrDefault(x => x.CharacterId == quest.ShopperId);
                    GameController.Instance.UserDataService.AddUserUnlockCharacter(character);
                }

                if (GameController.Instance.UserDataService.HasUserUnlockCharacter(quest.ShopperId)) {
                    GameController.Instance.UserDataService.UpdateUnlockedCharacterState(quest.ShopperId, quest.ShopperAction);
                    GameController.Instance.UserDataService.UpdateUnlockedCharacterBoutiqueId(quest.ShopperId, quest.ShopperBoutiqueId);

                    if (quest.ShopperAction == 1) {
                        if (quest.ShopperDuration > 0) {
                            GameController.Instance.UserDataService.UpdateUnlockedCharacterStateEndDateByDuration(quest.ShopperId, quest.ShopperDuration);
                        } else if (quest.ShopperEndDate != DateTime.MinValue) {
                            GameController.Instance.UserDataService.UpdateUnlockedCharacterStateEndDate(quest.ShopperId, quest.ShopperEndDate);
                        } else {
                            GameController.Instance.UserDataService.UpdateUnlockedCharacterStateEndDate(quest.ShopperId, DateTime.MinValue);
                        }
                    }
                }
            }

            _userDataService.UserData.Save();

            quest.UserQuest.Save();
        }

        /// <summary>
        /// A task is locked while it has a prerequisite task that is unfinished. An unknown
        /// prerequisite task leaves the task unlocked.
        /// </summary>
        public bool IsTaskLocked(OmgTask t)
        {
            if(t.HavePrereqTask)
            {
                OmgTask pt = GetTask(t.PrereqTaskId);
                if(pt != null)
                {
                    return !pt.IsTaskFinish();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the thumbnail of the owner of the first available quest, or null.
        /// </summary>
        public string GetAvailCharacterThumbnail()
        {
            if(_availQuest.Count > 0)
            {
                OmgQuest q = GetQuest(_availQuest[0]);
                if(q!= null)
                {
                    Character c = _userDataService.GetCharacter(q.OwnerCharacterId);
                    if(c != null)
                    {
                        return c.CharacterThumbnail;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the quest's task and quest rows and drops them from the dictionaries and the
        /// available list. The per-type index is left as it is, and GetTask returns null for the
        /// removed ids.
        /// </summary>
        public void RemoveQuestFromDB(int questId)
        {
            OmgQuest q = GetQuest(questId);
            if(q != null)
            {
                if(q.TaskList != null)
                {
                    foreach(OmgTask t in q.TaskList)
                    {
                        if(_omgTaskDictionary.ContainsKey(t.GetTaskId()))
                        {
                            _omgTaskDictionary.Remove(t.GetTaskId());
                        }
                        t.UserTask.Remove();
                    }
                }
                _omgQuestDictionary.Remove(q.QuestId);
                _availQuest.Remove(q.QuestId);
                q.UserQuest.Remove();
            }
        }

        /// <summary>
        /// Resolved through Mvx on first use and kept after that.
        /// </summary>
        private StatisticsService _statisticsService;
        public StatisticsService StatisticsService
        {
            get
            {
                if (_statisticsService == null)
                {
                    _statisticsService = Mvx.Resolve<StatisticsService>();
                }
                return _statisticsService;
            }
        }

        static QuestService() {
        }

        // Refresh the new quest indicator
        public void RefreshNewQuestIndicator()
        {
            foreach(int q_id in AvailQuestIdList)
            {
                OmgQuest q = GetQuest(q_id);
                if (q.IsNew)
                {
                    ShowNewQuestIndicator = true;
                    QuestStateText = "new";
                    RaisePropertyChanged(() => this.ShowNewQuestIndicator);
                    return;
                }
            }
            foreach(int q_id in AvailQuestIdList)
            {
                OmgQuest q = GetQuest(q_id);
                if (q.IsProgress)
                {
                    ShowNewQuestIndicator = true;
                    QuestStateText = "progress";
                    RaisePropertyChanged(() => this.ShowNewQuestIndicator);
                    return;
                }
            }
            ShowNewQuestIndicator = false;
            RaisePropertyChanged(() => this.ShowNewQuestIndicator);
        }

        /// <summary>
        /// Saves the finished state, flags the quest as progressing for the indicator, and plays a
        /// sound. It does not remove the task from its type list or check the quest.
        /// </summary>
        private void _markTaskFinished(OmgTask t)
        {
            t.UserTask.State = "finished";
            t.UserTask.Save();
            OmgQuest q = GetQuest(t.QuestInfo.QuestId);
            if (q != null) {
                q.IsProgress = true;
                q.UpdateLastUpdateGameTime();
            }
            GameController.Instance.SoundService.PlaySoundEffect("QuestProgress", false);
        }

        /// <summary>
        /// Returns 0 for unknown quests.
        /// </summary>
        public int GetQuestRequiredLevel(int questId)
        {
            if(_questDictionary.ContainsKey(questId))
            {
                return _questDictionary[questId].RequiredLevel;
            }
            return 0;
        }

        /// <summary>
        /// For an unknown quest, logs an error and returns an empty title.
        /// </summary>
        public string GetQuestTitle(int questId)
        {
            if(_questDictionary.ContainsKey(questId))
            {
                return _questDictionary[questId].Title;
            }
            Debug.LogError("Quest not found: "+questId);
            return String.Empty;
        }

        /// <summary>
        /// Returns null when the row is missing or its file is absent, so callers never get a path
        /// to a missing file.
        /// </summary>
        public string GetSlidePath(int slideBGId)
        {
            SlideBG slide = this.UserDataService.GetSlideBG(slideBGId);
            if (slide == null)
                return null;

            if(!FileRequestManager.FileExists(slide.SlideBGPath))
                return null;

            return slide.SlideBGPath;
        }

        /// <summary>
        /// Non-event quests are ignored. Quests are appended without a duplicate check.
        /// </summary>
        public void AddQuestEventToDictionary(OmgQuest oq) {
            if (!oq.QuestInfo.IsQuestEvent) return;
            if (!_questEventDictionary.ContainsKey(oq.QuestInfo.QuestEventId)) {
                _questEventDictionary.Add(oq.QuestInfo.QuestEventId, new List<OmgQuest>());
                _questEventDictionary[oq.QuestInfo.QuestEventId].Add(oq);
            } else {
                _questEventDictionary[oq.QuestInfo.QuestEventId].Add(oq);
            }
        }

        /// <summary>
        /// Picks one quest to stand for an event: the first outdated one, else the last one still
        /// open, else the first in the list. For [rewarded A, open B, open C] it returns C.
        /// </summary>
        public OmgQuest GetOutdatedOrActiveQuestEventQuest(int questEventId) {
            if (_questEventDictionary.ContainsKey(questEventId)) {
                List<OmgQuest> oqList = _questEventDictionary[questEventId];

                OmgQuest activeQ = null;
                foreach (OmgQuest oq in oqList) {
                    if (oq.IsOutdated()) return oq;
                    if (!oq.IsRewarded() && !oq.IsFinished()) {
                        activeQ = oq;
                    }
                }
                if (activeQ != null) {
                    return activeQ;
                }
                if (oqList.Count > 0) {
                    return oqList[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Event 0 is never available. Otherwise the chosen quest decides: the event is available
        /// while its deadline has not passed. If that quest is neither finished nor rewarded and
        /// its deadline has passed, the event still counts as available when any available quest
        /// belongs to it.
        /// </summary>
        public bool IsQuestEventAvaliable(int questEventId) {
            if (questEventId == 0) {
                return false;
            }
            OmgQuest q = GetOutdatedOrActiveQuestEventQuest(questEventId);
            if (q == null) return false;
            if (q.IsRewarded() || q.IsFinished()) {
                if (!IsTimeOutdated(q.UserQuest.EndTime)) {
                    return true;
                } else {
                    return false;
                }
            }
            if (!IsTimeOutdated(q.UserQuest.EndTime)) {
                return true;
            }
            foreach (int q_id in AvailQuestIdList) {
                OmgQuest tempQ = GetQuest(q_id);
                if (tempQ != null && tempQ.QuestInfo.QuestEventId==questEventId) {
                    return true;
                }
            }
            return false;
        }

        /**
         * first_include_finish ensures that we do not infinitely reset the quests if they're finished
         * and the collector viewmodel gets reconstructed.
         */
        public bool HackRestartQuestEvent(int questEventId, bool force = false)
        {
            bool firstIncludeFinish = UserConfigService.Instance.GetBool("restarted_quest_event_first_included_finish" + questEventId);
            if (firstIncludeFinish && !force) 
                return false;

            var allQuests = _userDataService.GetQuestsByQuestEvent(questEventId);
            foreach (var oq in allQuests)
            {
                var userQuest = _userDataService.GetUserQuestTable().Where(x => x.QuestId == oq.QuestId).FirstOrDefault();
                if (userQuest != null)
                {
                    if (userQuest.State == "finished" || userQuest.State == "rewarded")
                    {
                        if (oq.IsQuestEvent)
                        {
                            userQuest.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.QuestEventTimeSpan).AddSeconds(GameTime.Time).AddSeconds(GameTime.TotalPausedGameTimeWithinSession);
                            userQuest.Save();
                        }
                    }
                    else if (userQuest.State == "outdated" && oq.IsQuestEvent)
                    {
                        userQuest.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.QuestEventTimeSpan).AddSeconds(GameTime.Time).AddSeconds(GameTime.TotalPausedGameTimeWithinSession);
                        userQuest.State = "new_quest";
                        userQuest.Save();
                    }
                }
            }
            UserConfigService.Instance.SetBool("restarted_quest_event_first_included_finish" + questEventId, true);
            return true;
        }

        // reset an outdated duration quest so that it gets regenerated
        public bool HackRestartDurationQuest(int questId, bool force = false)
        {
            bool firstIncludeFinish = UserConfigService.Instance.GetBool("restarted_duration_quest_first_" + questId);
            if (firstIncludeFinish && !force)
                return false;

            Quest oq = _userDataService.GetQuest(questId);

            var userQuest = _userDataService.GetUserQuestTable().Where(x => x.QuestId == oq.QuestId).FirstOrDefault();
            if (userQuest != null && userQuest.State == "outdated" && oq.IsDurationQuest)
            {
                userQuest.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.DurationTimeSpan).AddSeconds(GameTime.Time).AddSeconds(GameTime.TotalPausedGameTimeWithinSession);
                userQuest.State = "new_quest";
                userQuest.Save();
            }
            UserConfigService.Instance.SetBool("restarted_duration_quest_first_" + questId, true);
            return true;
        }
    }

}
