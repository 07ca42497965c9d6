/*
 * Keeps every stored initial quest and quest-state record in memory, sorts their ids by how they
 * relate to the running app, and builds from them the quest entries the client shows. The
 * singleton loads both tables once. UpdateInitQuest and the quest-state updates merge server rows
 * into records and dictionaries, and ResetInTarList rebuilds the per-app id lists from scratch.
 * Initial quests must be sorted before states, because a state is placed by whether its QuestId is
 * in iqList or tqList. GetQuestList then picks, for each app, the newest active state or the next
 * quest in a chain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelbeTia.Models.DB;

namespace EvdaFen.SelbeTia
{
	internal class QuestManager 
	{
		#region QuestId Define
		/// <summary>
		/// All initial quests keyed by QuestId; the id lists below only hold keys into this
		/// dictionary.
		/// </summary>
		private Dictionary<int, InitialQuest> initQuestList = new Dictionary<int, InitialQuest> ();
		/// <summary>
		/// Quests whose BelongApp is the running app; tqList holds those whose TargetApp is the
		/// running app.
		/// </summary>
		private List<int> iqList = new List<int>();
		private List<int> tqList = new List<int>();
		/// <summary>
		/// Highest LastUpdate seen over all initial quests, readable and writable through
		/// InitQuestLastestUpdate.
		/// </summary>
		private int initQLastestUpdate = 0;

		private Dictionary<int, NewQuestStateRecord> questStateList = new Dictionary<int, NewQuestStateRecord>();
		/// <summary>
		/// Non-rewarded state ids, split by whether their quest is in iqList or tqList; the
		/// completed lists below hold the "rewarded" ones, split the same way.
		/// </summary>
		private List<int> iquestStateList = new List<int>();
		private List<int> tquestStateList = new List<int>(); 
		private List<int> iqsCompletedList = new List<int>();
		private List<int> tqsCompletedList = new List<int>(); 
		private int questStateLastestUpdate = 0;

		/// <summary>
		/// QuestIds whose state changed during the last state update, consumed by
		/// ResetQuestHasRead.
		/// </summary>
		private List<int> resetList = new List<int>();

		private static readonly QuestManager instance;

		static QuestManager ()
		{
			instance = new QuestManager ();
		}

		/// <summary>
		/// Loads both tables once and tracks the highest LastUpdate of each; the per-app lists stay
		/// empty until ResetInTarList runs.
		/// </summary>
		private QuestManager ()
		{
			SQLite.ISQLiteConnection db = GlobalData.GetDB ();
			{
				var datas = db.Table<InitialQuest> ().ToList();
				foreach (var q in datas) {
					if (this.initQLastestUpdate < q.LastUpdate) {
						this.initQLastestUpdate = q.LastUpdate;
					}
					// QuestId is taken as unique here: Dictionary.Add throws on a repeated key,
					// whereas the state loop below keeps the first record for an id.
					this.initQuestList.Add(q.QuestId, q);
				}
			}
			{
				var datas = db.Table<NewQuestStateRecord> ().ToList();
				foreach (var qs in datas) {
					if (this.questStateLastestUpdate < qs.LastUpdate) {
						this.questStateLastestUpdate = qs.LastUpdate;
					}
					if (questStateList.ContainsKey (qs.QuestStateRecordId) == false) {
						this.questStateList.Add(qs.QuestStateRecordId, qs);
					} 
				}
			}
		}

		/// <summary>
		/// Calls Remove on every state record and forgets them; the derived id lists are rebuilt
		/// only by ResetInTarList.
		/// </summary>
		public void ResetAllData() {
			foreach (var kv in this.questStateList) {
				kv.Value.Remove ();
			}
			this.questStateList.Clear ();
			this.questStateLastestUpdate = 0;
		}

		public static QuestManager Instance {
			get {
				return instance;
			}
		}

		public int InitQuestLastestUpdate {
			get {
				return this.initQLastestUpdate;
			}
			set {
				this.initQLastestUpdate = value;
			}
		}

		public int QuestStateLastestUpdate {
			get {
				return this.questStateLastestUpdate;
			}
			set {
				this.questStateLastestUpdate = value;
			}
		}

		/// <summary>
		/// Rebuilds all six id lists from the dictionaries; initial quests go first so that
		/// AddAndUpdateQuestState can look up iqList and tqList.
		/// </summary>
		public void ResetInTarList() {
			this.iqList.Clear ();
			this.tqList.Clear ();

			this.iquestStateList.Clear ();
			this.tquestStateList.Clear ();
			this.iqsCompletedList.Clear ();
			this.tqsCompletedList.Clear ();

			foreach (var kv in this.initQuestList) {
				this.AddAndUpdateInitialQuestToList (kv.Value);
			}

			foreach (var kv in this.questStateList) {
				this.AddAndUpdateQuestState(kv.Value);
			}
		}

		/// <summary>
		/// BelongApp is tested first, so a quest that both belongs to and targets the running app
		/// lands only in iqList.
		/// </summary>
		private void AddAndUpdateInitialQuestToList(InitialQuest iq) {
			if (iq.BelongApp == AppsPriorityManager.Instance.AppId) {
				if (this.iqList.Contains (iq.QuestId) == false) {
					this.iqList.Add(iq.QuestId);
				}
			} else if (iq.TargetApp == AppsPriorityManager.Instance.AppId) {
				if (this.tqList.Contains (iq.QuestId) == false) {
					this.tqList.Add (iq.QuestId);
				}
			}
			if (this.initQLastestUpdate < iq.LastUpdate) {
				this.initQLastestUpdate = iq.LastUpdate;
			}
			if (this.initQuestList.ContainsKey (iq.QuestId) == false) {
				this.initQuestList.Add(iq.QuestId, iq);
			}
		}

		private void AddAndUpdateQuestState(NewQuestStateRecord qs) {
			// Only the exact string "rewarded" counts as completed; any other state, including
			// null, goes to the active lists.
			if (qs.State != "rewarded") {
				if (this.iqList.Contains (qs.QuestId) == true && this.iquestStateList.Contains (qs.QuestStateRecordId) == false) {
					this.iquestStateList.Add (qs.QuestStateRecordId);
				} else if (this.tqList.Contains (qs.QuestId) == true && this.tquestStateList.Contains (qs.QuestStateRecordId) == false) {
					this.tquestStateList.Add(qs.QuestStateRecordId);
				}
			} else {
				if (this.iqsCompletedList.Contains(qs.QuestStateRecordId) == false && this.iqList.Contains(qs.QuestId) == true) {
					this.iqsCompletedList.Add(qs.QuestStateRecordId);
				} else if (this.tqsCompletedList.Contains(qs.QuestStateRecordId) == false && this.tqList.Contains(qs.QuestId) == true) {
					this.tqsCompletedList.Add(qs.QuestStateRecordId);
				}
			}

			if (this.questStateLastestUpdate < qs.LastUpdate) {
				this.questStateLastestUpdate = qs.LastUpdate;
			}
			if (this.questStateList.ContainsKey (qs.QuestStateRecordId) == false) {
				this.questStateList.Add(qs.QuestStateRecordId, qs);
			}
		}

		/// <summary>
		/// data["title"] holds column names and data["data"] holds rows of strings in the same
		/// column order; column 0 of each row must parse as the quest id.
		/// </summary>
		public void UpdateInitQuest(Hashtable data, bool onlyDoTheFirstOne = false) {
			if (data == null || data.ContainsKey("data") == false || data.ContainsKey("title") == false) {
				return;
			}

			ArrayList datas = data["data"] as ArrayList;
			ArrayList titles = data["title"] as ArrayList;
			int maxTitle = 0;
			// With onlyDoTheFirstOne set, only the first row is merged.
			foreach (ArrayList d in datas) {
				maxTitle = d.Count;
				int questId = int.Parse(d[0] as string);
				InitialQuest iq = this.GetQuest(questId);

				bool isCreate = false;
				if (iq == null) {
					iq = new InitialQuest();
					iq.QuestId = questId;
					isCreate = true;
				}
				for (int i = 0; i < maxTitle; i++) {
					string value = d[i] as string;
					string ti = titles[i] as string;
					if (ti == null) {
						continue;
					}
					switch (ti) {
						case "quest_id":								// (int) Auto-increment PK
						iq.QuestId = int.Parse(value);
						break;

						case "belong_app":						// (int) 屬於開啟遊戲的 app
						int belongApp = int.Parse(value);
						if (iq.BelongApp != belongApp) {
							// Dropping the id here lets AddAndUpdateInitialQuestToList sort it
							// again: quest 7 in iqList whose belong_app moves to another app and
							// whose target_app becomes this app ends up in tqList.
							if (this.iqList.Contains(iq.QuestId)) {
								this.iqList.Remove(iq.QuestId);
							}
							iq.BelongApp = (int)belongApp;
						}
						break;

						case "target_app":						// (int) 此 app 欲推廣另外的 app
						int targetApp = int.Parse(value);
						if (iq.TargetApp != targetApp) {
							if (this.tqList.Contains(iq.QuestId)) {
								this.tqList.Remove(iq.QuestId);
							}
							iq.TargetApp = (int)targetApp;
						}
						break;

						// Stored as the raw string; it is not parsed here.
						case "can_download":					// (varchar) 無此字串或此字串為 “true” 代表可下載
						iq.CanDownload = (string)value;
						break;

						case "target_client_quest_id":				// (int) 判斷 need targer client quest exist
						iq.TargetClientQuestId = int.Parse(value);
						break;

						case "next_quest_id": 					// (int) 若此任務已完成,下個任務為何.
						iq.NextQuestId = int.Parse(value);
						break;
						
						case "quest_seq":						// (int) 任務順序 (如果是接近 0 的數字,代表該任務是最先做的任務)
						iq.QuestSeq = int.Parse(value);
						break;

						case "button_json":						// {"type":”single_button”, “url”:”https:/ …} 任務按鈕的種類及連結
						iq.ButtonJson = value;
						break;

						case "opening_slide_json":					// {“image”:”http://…”, “text”:”Yeah! 有人推...”}
						iq.OpeningSlideJson = value;
						break;

						case "closing_slide_json":					// {“image”:”http://…”, “text”:”Yeah! 有人推...”}
						iq.ClosingSlideJson = value;
						break;
						
						case "greeting_slide_json":					// {“image”:”http://”, “text”:”Hi! 請依照下面的指示喔!….”}
						iq.GreetingSlideJson = value;
						break;
						
						case "farewell_slide_json":					// {“image”:”http://…”, “text”:”謝謝您喔~再見了!”}
						iq.FarewellSlideJson = value;
						break;
						
						case "reward_json": 					// {type:”items”, content:”適當的格式”}
						iq.RewardJson = value;
						break;

						case "success_req_json":					// {level: 70}
						iq.SuccessReqJson = value;
						break;

						case "trigger_json":					// {type:”open_publisher_list”, “scene”:”scene_name”} 有打開 publisher list 的行為才啟動任務
						iq.TriggerJson = value;
						break;

						case "last_update":						// (int) 與 device_quest_state 的 last_update 類似
						iq.LastUpdate = int.Parse(value);
						break;
					}
				}
				// A quest not yet in the dictionary gets Create, a known one gets Save, then it is
				// merged into the lists and the max timestamp.
				if (isCreate) {
					iq.Create();
				} else {
					iq.Save();
				}
				this.AddAndUpdateInitialQuestToList(iq);

				if (onlyDoTheFirstOne) {
					break;
				}
			}
		}

		public InitialQuest GetQuest(int questId) {

			if (this.initQuestList.ContainsKey (questId)) {
				return this.initQuestList [questId];
			}

			return null;
		}

		/// <summary>
		/// Same row format as UpdateInitQuest; column 0 is the record id, so the field loop starts
		/// at 1.
		/// </summary>
		private void UpdateQuestStateGen(Hashtable data, bool onlyDoTheFirstOne = false) {
			if (data == null || data.ContainsKey("data") == false || data.ContainsKey("title") == false) {
				return;
			}

			ArrayList datas = data["data"] as ArrayList;
			ArrayList titles = data["title"] as ArrayList;

			// Cleared on every call, so entries left by an earlier threaded update are dropped
			// unless ResetQuestHasRead ran in between.
			this.resetList.Clear ();
			int maxTitle = 0;
			foreach (ArrayList d in datas) {
				maxTitle = d.Count;
				int qsId = int.Parse(d[0] as string);
				NewQuestStateRecord qs = this.GetQuestState(qsId);

				bool isCreate = false;
				if (qs == null) {
					qs = new NewQuestStateRecord();
					qs.QuestStateRecordId = qsId;
					isCreate = true;
				}
				for (int i = 1; i < maxTitle; i++) {
					string value = d[i] as string;
					string ti = titles[i] as string;
					if (ti == null) {
						continue;
					}
					switch (ti) {
						case "device_id":						// (int) key to device_info table
						qs.DeviceId = int.Parse(value);
						break;

						case "selbetia_user_id":					// (int) server side, user data 
						qs.SelbeTiaUserId = int.Parse(value);
						break;

						case "quest_id": 						// (int) key to initial_quest table
						qs.QuestId = int.Parse(value);
						break;
						
						case "state":					// (String) quest state 
						// A changed state takes the id out of whichever list holds it (the first
						// match only) so AddAndUpdateQuestState can place it again, and queues the
						// quest for the unread reset.
						if (qs.State != value) {
							if (this.iquestStateList.Contains(qs.QuestStateRecordId)) {
								this.iquestStateList.Remove(qs.QuestStateRecordId);
							} else if (this.tquestStateList.Contains(qs.QuestStateRecordId)) {
								this.tquestStateList.Remove(qs.QuestStateRecordId);
							} else if (this.iqsCompletedList.Contains(qs.QuestStateRecordId)) {
								this.iqsCompletedList.Remove(qs.QuestStateRecordId);
							} else if (this.tqsCompletedList.Contains(qs.QuestStateRecordId)) {
								this.tqsCompletedList.Remove(qs.QuestStateRecordId);
							}
							qs.State = (string)value;
							this.resetList.Add(qs.QuestId);
						}	
						break;
						case "is_completed_by_right_iq":				// (int)
						qs.IsCompletedByRightIq = int.Parse(value);
						break;									
						
						case "last_update":						// (int)
						qs.LastUpdate = int.Parse(value);
						break;
					}
				}
				if (isCreate) {
					qs.Create();
				} else {
					qs.Save();
				}
				this.AddAndUpdateQuestState(qs);

				if (onlyDoTheFirstOne) {
					break;
				}
			}
		}

		/// <summary>
		/// Unlike UpdateQuestState, leaves resetList filled; the caller is expected to call
		/// ResetQuestHasRead afterwards.
		/// </summary>
		public void UpdateQuestStateInThread(Hashtable data, bool onlyDoTheFirstOne = false) {
			this.UpdateQuestStateGen (data, onlyDoTheFirstOne);
		}

		public void UpdateQuestState(Hashtable data) {
			this.UpdateQuestStateGen (data);
			this.ResetQuestHasRead ();
		}

		/// <summary>
		/// Marks each quest whose state changed as unread through ClientQuestData, then empties the
		/// list.
		/// </summary>
		public void ResetQuestHasRead() {
			foreach (var i in this.resetList) {
				ClientQuestData.SetQuestHasRead(i, false);
			}
			this.resetList.Clear ();
		}

		public NewQuestStateRecord GetQuestState(int questStateId) {
			if (this.questStateList.ContainsKey (questStateId)) {
				return this.questStateList[questStateId];
			}
			return null;
		}
		
		/// <summary>
		/// Returns an empty list when the target app is unknown, "inactive", has an empty
		/// AndroidPath, or when the running app is missing or its State differs from the target's.
		/// </summary>
		private List<int> GetQuestListByTargetApp(int targetAppId) {
			List<int> list = new List<int> ();
			NewAppsPriority targetApp = AppsPriorityManager.Instance.GetAppsInfo (targetAppId);
			if (targetApp == null || targetApp.State == "inactive") {
				return list;
			}
			if (targetApp.AndroidPath.Length == 0) {
				return list;
			}
			NewAppsPriority selfApp = AppsPriorityManager.Instance.GetAppsInfo (AppsPriorityManager.Instance.AppId);
			if (selfApp == null || selfApp.State != targetApp.State) {
				return list;
			}
			// For another app, the candidates are this app's own quests that promote it; for the
			// running app, the quests other apps aim at it.
			if (targetAppId != AppsPriorityManager.Instance.AppId) {
				foreach (var id in this.iqList) {
					InitialQuest iq = this.GetQuest(id);
					if (iq != null && iq.TargetApp == targetAppId) {
						list.Add(id);
					}
				}
			} else {
				foreach (var id in this.tqList) {
					InitialQuest iq = this.GetQuest(id);
					if (iq != null && iq.TargetApp == targetAppId) {
						list.Add(id);
					}
				}
			}

			return list;
		}
		
		private ClientQuestData GetUserQuestByQuestState(int qsid) {
			ClientQuestData data = new ClientQuestData();
			data.QuestStateId = qsid;
			return data;
		}
		
		private ClientQuestData GetUserQuestByInitialQuest(int qid) {
			ClientQuestData data = new ClientQuestData();
			data.QuestId = qid;
			return data;
		}
		
		/// <summary>
		/// Returns null when the app has no candidate quests, and for the running app when it has
		/// no active state.
		/// </summary>
		private ClientQuestData GetClientQuestByApp(int appId) {
			List<int> qList = this.GetQuestListByTargetApp (appId);
			if (qList.Count == 0) {
				return null;
			}
			
			List<int> qsList = new List<int>();
			if (appId == AppsPriorityManager.Instance.AppId) {
				foreach (var id in this.tquestStateList) {
					NewQuestStateRecord sr = this.GetQuestState(id);
					if (qList.Contains(sr.QuestId)) {
						qsList.Add(id);
					}
				}
			} else {
				foreach (var id in this.iquestStateList) {
					NewQuestStateRecord sr = this.GetQuestState(id);
					if (qList.Contains(sr.QuestId)) {
						qsList.Add(id);
					}
				}
			}

			// Picks the active state with the largest LastUpdate; states 11 (100) and 12 (250)
			// give 12, and on a tie the earlier one stays.
			if (qsList.Count > 0) {
				int target = 0;
				int tLastUpdate = 0;
				foreach (var tline in qsList) {
					NewQuestStateRecord srTemp = this.GetQuestState (tline);
					if (tLastUpdate < srTemp.LastUpdate) {
						target = tline;
						tLastUpdate = srTemp.LastUpdate;
					}
				}
				ClientQuestData cUis = this.GetUserQuestByQuestState(target);
				return cUis;
			}

			// 判斷是否為上一關通過, 顯示適當的任務
			if (appId != AppsPriorityManager.Instance.AppId) {
				// With no active state, the completed quest with the highest QuestSeq is found and
				// its NextQuestId is offered; questSeq starts at 0, so quests with QuestSeq of 0
				// or less are never chosen.
				int target = 0;
				int questSeq = 0;
				foreach (var tline in this.iqsCompletedList) {
					NewQuestStateRecord srTemp = this.GetQuestState (tline);
					if (qList.Contains(srTemp.QuestId)) {
						InitialQuest iqTemp = this.GetQuest(srTemp.QuestId);
						if (questSeq < iqTemp.QuestSeq) {
							questSeq = iqTemp.QuestSeq;
							target = iqTemp.QuestId;
						}
					}
				}
				InitialQuest iq = this.GetQuest(target);
				PlayerStateManager tpsm = PlayerStateManager.Instance;
				PlayerStateRecord psr = tpsm.GetPlayerStateRecordByAppId(appId);
				if (iq != null) {
					return this.GetSuitableClientQuestDataByQuestId(iq.NextQuestId, psr);
				} else {
					// With nothing completed, the first quest with QuestSeq 1 in iqList order is
					// offered.
					foreach (var id in this.iqList) {
						if (qList.Contains(id)) {
							InitialQuest iqTemp = this.GetQuest(id);
							if (iqTemp != null && iqTemp.QuestSeq == 1) {
								return this.GetSuitableClientQuestDataByQuestId(id, psr);
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Walks the NextQuestId chain and returns the first quest the player has not already
		/// satisfied; returns null at id 0, at an unknown id, or after 50 steps.
		/// </summary>
		private ClientQuestData GetSuitableClientQuestDataByQuestId(int questId, PlayerStateRecord psr) {
			int questForClient = questId;
			int safeLoop = 50;
			while (questForClient != 0 && safeLoop > 0) {
				safeLoop--;
				InitialQuest nowQuest = this.GetQuest(questForClient);
				if (nowQuest == null) {
					break;
				}
				if (psr != null) {
					// The level requirement is checked only when FinishedQuest is empty; a null
					// psr returns the first quest as it is.
					if (psr.FinishedQuest.Count > 0) {
						if (psr.FinishedQuest.Contains(nowQuest.TargetClientQuestId)) {
							questForClient = nowQuest.NextQuestId;
							continue;
						}
					} else if (nowQuest.SuccessReqJson != null && nowQuest.SuccessReqJson.Length > 0) {
						Hashtable ht = GlobalData.GetJsonData (nowQuest.SuccessReqJson);
						if (ht != null && ht.ContainsKey ("level")) {
							int level = int.Parse (ht ["level"] as string);
							// Example: SuccessReqJson {level: 70} with psr.Level 72 skips to the
							// next quest; if that one needs 80, it is returned.
							if (level <= psr.Level) {
								questForClient = nowQuest.NextQuestId;
								continue;
							}
						}
					}
				}
				ClientQuestData cUis = this.GetUserQuestByInitialQuest(questForClient);
				return cUis;
			}

			return null;
		}

		#endregion
		
		#region Public Action
		
		public List<ClientQuestData> GetInitialClientQuestDataList() {
			return this.GetQuestList(false);
		}
		
		/// <summary>
		/// Builds at most one entry for the priority-zero app, one for the running app and up to
		/// two rotating slots; the slots persist in GlobalData between calls.
		/// </summary>
		public List<ClientQuestData> GetQuestList(bool withMyTargetQuest = true) {
			List<ClientQuestData> listResult = new List<ClientQuestData>();

			if (GlobalData.CrossPromoEnable == false) {
				return listResult;
			}

			// Must do Zero
			ClientQuestData cqdZero;
			if (AppsPriorityManager.Instance.GetPriorityZeroAppId () != AppsPriorityManager.Instance.AppId) {
				cqdZero = this.GetClientQuestByApp (AppsPriorityManager.Instance.GetPriorityZeroAppId ());
				if (cqdZero != null) {
					listResult.Add(cqdZero);
				}
			}

			// Free rotating slots; a shown quest for the running app uses one, and only slot 1 is
			// filled then.
			int showNumber = 2;

			ClientQuestData cqdMy;
			if (withMyTargetQuest == true) {
				cqdMy = this.GetClientQuestByApp (AppsPriorityManager.Instance.AppId);
				if (cqdMy != null) {
					listResult.Add(cqdMy);
					showNumber--;

					// 重新計算要換一個 App
					GlobalData.CrossPromoAppSlot2 = 0;
					GlobalData.CrossPromoAppSlot2AssignTime = 0;
				}
			}

			if (AppsPriorityManager.Instance.GetAppsCount () == 0) {
				return listResult;
			}

			int slot1 = GlobalData.CrossPromoAppSlot1;
			int slot2 = GlobalData.CrossPromoAppSlot2;

			List<int> wasPick = new List<int> ();
			// Must do zero
			if (AppsPriorityManager.Instance.HavePriorityZero ()) {
				wasPick.Add(AppsPriorityManager.Instance.GetPriorityZeroAppId());
				if (slot1 == AppsPriorityManager.Instance.GetPriorityZeroAppId()) {
					slot1 = 0;
				}
				if (slot2 == AppsPriorityManager.Instance.GetPriorityZeroAppId()) {
					slot2 = 0;
				}
			}

			if (slot1 > 0) {
				wasPick.Add(slot1);
			}
			if (slot2 > 0) {
				wasPick.Add (slot2);
			}

			// 換下一個 app slot
			int slot1Time = GlobalData.CrossPromoAppSlot1AssignTime;
			int slot2Time = GlobalData.CrossPromoAppSlot2AssignTime;

			// Others
			for (int j = 0; j < showNumber; j++) {
				int appId = 0;
				int appAssignTime = 0;
				if (j == 0) {
					appId = slot1;
					appAssignTime = slot1Time;
				} else if (j == 1) {
					appId = slot2;
					appAssignTime = slot2Time;
				}

				ClientQuestData cqd = null;

				// A slot keeps its app while the assign time plus AppsLiftTimeValueInSecond is
				// after ServerTime: assigned at 1000 with a lifetime of 600, it is kept at 1500
				// and replaced at 1700.
				if (appId != 0 && appAssignTime != 0 && (appAssignTime + GlobalData.AppsLiftTimeValueInSecond) > GlobalData.ServerTime) {
					// 依然可以顯示舊的
					cqd = this.GetClientQuestByApp(appId);
				}

				if (cqd != null) {
					listResult.Add (cqd);
				} else {
					int lastIndex = GlobalData.NextAppPriorityIndex;
					// Tries at most GetAppsCount apps, resuming at the saved priority index; every
					// id tried goes into wasPick, so one app fills at most one slot per call.
					for (int i = 0; i < AppsPriorityManager.Instance.GetAppsCount(); i++) {
						Hashtable ht = AppsPriorityManager.Instance.GetNextPriorityAppId (lastIndex, wasPick);
						// An empty result means no app is left to pick, so the remaining slots
						// stay empty.
						if (ht.Count == 0) {
							// All done
							return listResult;
						}
						int nowId = (int)ht ["appId"];
						lastIndex = (int)ht ["nextPriorityIndex"];
						wasPick.Add (nowId);
						
						cqd = this.GetClientQuestByApp(nowId);
						if (cqd != null) {
							listResult.Add (cqd);
							// The first app with a quest is written into the slot with the current
							// ServerTime, and the index is saved so the next rotation carries on
							// from there.
							if (j == 0) {
								GlobalData.CrossPromoAppSlot1 = nowId;
								GlobalData.CrossPromoAppSlot1AssignTime = GlobalData.ServerTime;
							} else if (j == 1) {
								GlobalData.CrossPromoAppSlot2 = nowId;
								GlobalData.CrossPromoAppSlot2AssignTime = GlobalData.ServerTime;
							}
							GlobalData.NextAppPriorityIndex = lastIndex;
							break;
						}
					}
				}
			}

			return listResult;
		}
		
		/// <summary>
		/// The true flag makes any call a compile error.
		/// </summary>
		[System.Obsolete("Please use GetAcceptedQuestList instead", true)]
		public List<int> GetAcceptedQuestStateList() {
			return this.tquestStateList;
		}

		/// <summary>
		/// Gathers "accepted" states from tquestStateList, grouped by ClientQuestData.QuestSeq; ids
		/// that do not read as positive are skipped.
		/// </summary>
		public List<ClientQuestData> GetAcceptedQuestList(bool needFilter = true) {
			List<ClientQuestData> list = new List<ClientQuestData> ();
			
			if (GlobalData.CrossPromoEnable == false) {
				return list;
			}
			
			Dictionary<int, List<ClientQuestData>> cqdDict = new Dictionary<int, List<ClientQuestData>> ();
			
			foreach (var qs in this.tquestStateList) {
				NewQuestStateRecord srTemp = this.GetQuestState(qs);
				if (srTemp != null && srTemp.State == "accepted") {
					ClientQuestData cqd = new ClientQuestData();
					cqd.QuestStateId = qs;
					if (cqd.QuestStateId > 0) {
						if (cqdDict.ContainsKey(cqd.QuestSeq) == false) {
							cqdDict[cqd.QuestSeq] = new List<ClientQuestData>();
						}
						cqdDict[cqd.QuestSeq].Add(cqd);
					}
				}
			}

			if (needFilter) {
				foreach (var kv in cqdDict) {
					int lsatUpdate = 0;
					int qsId = 0;
					ClientQuestData filter = null;
					foreach (var cqd in kv.Value) {
						// A candidate replaces the current pick only when it is no older and has a
						// larger id: (id 3, 100) then (id 5, 200) gives 5.
						if (cqd.QuestStateRecord != null && lsatUpdate <= cqd.QuestStateRecord.LastUpdate && qsId < cqd.QuestStateId) {
							// 取最近寫入, 且 QsId 最大的
							filter = cqd;
							lsatUpdate = cqd.QuestStateRecord.LastUpdate;
							qsId = cqd.QuestStateId;
						}
					}
					if (filter != null) {
						list.Add(filter);
					}
				}
			} else {
				foreach (var kv in cqdDict) {
					list.AddRange(kv.Value);
				}
			}
			return list;
		}

		/// <summary>
		/// Lists "completed" states of quests that belong to the running app, in iquestStateList
		/// order.
		/// </summary>
		public List<ClientQuestData> GetCompletedQuestList() {
			List<ClientQuestData> list = new List<ClientQuestData> ();

			if (GlobalData.CrossPromoEnable == false) {
				return list;
			}

			foreach (var qs in this.iquestStateList) {
				NewQuestStateRecord srTemp = this.GetQuestState(qs);
				if (srTemp != null && srTemp.State == "completed") {
					ClientQuestData cqd = new ClientQuestData();
					cqd.QuestStateId = qs;
					if (cqd.QuestStateId > 0) {
						list.Add(cqd);
					}
				}
			}

			return list;
		}
			
		/// <summary>
		/// Returns the first accepted state for that quest in list order, or -1 when there is none.
		/// </summary>
		public int GetAcceptedQuestStateIdByInitialQuestId(int iqid) {
			foreach (var qs in this.tquestStateList) {
				NewQuestStateRecord srTemp = this.GetQuestState(qs);
				if (srTemp != null && srTemp.QuestId == iqid && srTemp.State == "accepted") {
					return srTemp.QuestStateRecordId;
				}
			}
			return -1;
		}

		/// <summary>
		/// Same as above for completed states of the running app's quests.
		/// </summary>
		public int GetCompletedQuestStateIdByInitialQuestId(int iqid) {
			foreach (var qs in this.iquestStateList) {
				NewQuestStateRecord srTemp = this.GetQuestState(qs);
				if (srTemp != null && srTemp.QuestId == iqid && srTemp.State == "completed") {
					return srTemp.QuestStateRecordId;
				}
			}
			return -1;
		}

		public enum QuestState {
			QUEST_ACCEPT,
			QUEST_COMPLETE,
			QUEST_REWARD
		}
		
		#endregion
	}
}
