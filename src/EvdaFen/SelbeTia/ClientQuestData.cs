/*
 * Wraps one quest record and its optional state record for display, turning the quest's stored
 * JSON columns into strings, numbers and slide lists. Setting QuestStateId loads the state and,
 * through QuestId, the matching quest from QuestManager; setting QuestId alone loads the quest and
 * reads its has-read flag from Preferences. Most getters call GlobalData.GetJsonData on each
 * access, while the four slide lists are built once and cached. App names and links come from
 * AppsPriorityManager by the quest's belong and target app ids, and the has-read flag lives in
 * Preferences under a per-quest key.
 */
using System.Collections;
using System.Collections.Generic;
using SelbeTia.Models.DB;
using EvdaFen.IO;

namespace EvdaFen.SelbeTia
{
	/// <summary>
	/// User friendly quest obj for client.
	/// </summary>
	public class ClientQuestData
	{
		/// <summary>
		/// Null until QuestId is set to an id QuestManager knows; most getters return a default
		/// while it is null.
		/// </summary>
		private InitialQuest quest = null;
		/// <summary>
		/// Set only through QuestStateId, and cleared again when its quest cannot be found.
		/// </summary>
		private NewQuestStateRecord questState = null;
		/// <summary>
		/// Copy of the Preferences flag for the current quest, forced to false when no quest is
		/// loaded.
		/// </summary>
		private bool hasRead = false;
		/// <summary>
		/// Each slide list stays null until its getter first runs and is then cached, so a later
		/// QuestId change does not rebuild it.
		/// </summary>
		private List<CrossPromoSlide> openingSlideList = null;
		private List<CrossPromoSlide> closingSlideList = null;
		private List<CrossPromoSlide> greetingSlideList = null;
		private List<CrossPromoSlide> farewellSlideList = null;
		
		/// <summary>
		/// A list of Slide: 
		/// Title, Content, FaceAnimationId, BodyAnimationId
		/// </summary>
		/// <value>
		/// The opening slide list.
		/// </value>
		public List<CrossPromoSlide> OpeningSlideList {
			// Builds the list once from OpenJson's slides array; each entry must be a Hashtable,
			// and only the keys present are copied, so missing ones keep CrossPromoSlide's
			// defaults. With no quest or no slides key the cached list is empty, and it stays
			// empty even if a quest is set afterwards.
			get {
				if (openingSlideList == null) {
					openingSlideList = new List<CrossPromoSlide>();
					Hashtable json = OpenJson;
					if (json != null && json.ContainsKey("slides")) {
						var slides = json["slides"] as ArrayList;
						foreach (Hashtable slide in slides) {
							CrossPromoSlide ps = new CrossPromoSlide();
							if (slide.ContainsKey("title"))
								ps.Title = slide["title"] as string;
							if (slide.ContainsKey("content"))
								ps.Content = slide["content"] as string;
							if (slide.ContainsKey("avatar"))
								ps.Avatar = slide["avatar"] as string;
							if (slide.ContainsKey("animation_set"))
								ps.AnimationSet = slide["animation_set"] as ArrayList;
							openingSlideList.Add(ps);
						}
					}
				}
				return openingSlideList;
			}
		}
		
		/// <summary>
		/// A list of Slide: 
		/// Title, Content, FaceAnimationId, BodyAnimationId
		/// </summary>
		/// <value>
		/// The closing slide list.
		/// </value>
		public List<CrossPromoSlide> ClosingSlideList {
			// Same parsing and caching as OpeningSlideList, reading ClosingJson.
			get {
				if (closingSlideList == null) {
					closingSlideList = new List<CrossPromoSlide>();
					Hashtable json = ClosingJson;
					if (json != null && json.ContainsKey("slides")) {
						var slides = json["slides"] as ArrayList;
						foreach (Hashtable slide in slides) {
							CrossPromoSlide ps = new CrossPromoSlide();
							if (slide.ContainsKey("title"))
								ps.Title = slide["title"] as string;
							if (slide.ContainsKey("content"))
								ps.Content = slide["content"] as string;
							if (slide.ContainsKey("avatar"))
								ps.Avatar = slide["avatar"] as string;
							if (slide.ContainsKey("animation_set"))
								ps.AnimationSet = slide["animation_set"] as ArrayList;
							closingSlideList.Add(ps);
						}
					}
				}
				return closingSlideList;
			}
		}
		
		/// <summary>
		/// A list of Slide: 
		/// Title, Content, FaceAnimationId, BodyAnimationId
		/// </summary>
		/// <value>
		/// The greeting slide list.
		/// </value>
		public List<CrossPromoSlide> GreetingSlideList {
			// Same parsing and caching as OpeningSlideList, reading GreetingJson.
			get {
				if (greetingSlideList == null) {
					greetingSlideList = new List<CrossPromoSlide>();
					Hashtable json = GreetingJson;
					if (json != null && json.ContainsKey("slides")) {
						var slides = json["slides"] as ArrayList;
						foreach (Hashtable slide in slides) {
							CrossPromoSlide ps = new CrossPromoSlide();
							if (slide.ContainsKey("title"))
								ps.Title = slide["title"] as string;
							if (slide.ContainsKey("content"))
								ps.Content = slide["content"] as string;
							if (slide.ContainsKey("avatar"))
								ps.Avatar = slide["avatar"] as string;
							if (slide.ContainsKey("animation_set"))
								ps.AnimationSet = slide["animation_set"] as ArrayList;
							greetingSlideList.Add(ps);
						}
					}
				}
				return greetingSlideList;
			}
		}
		
		/// <summary>
		/// Same parsing and caching as OpeningSlideList, reading FarewellJson.
		/// </summary>
		public List<CrossPromoSlide> FarewellSlideList {
			get {
				if (farewellSlideList == null) {
					farewellSlideList = new List<CrossPromoSlide>();
					Hashtable json = FarewellJson;
					if (json != null && json.ContainsKey("slides")) {
						var slides = json["slides"] as ArrayList;
						foreach (Hashtable slide in slides) {
							CrossPromoSlide ps = new CrossPromoSlide();
							if (slide.ContainsKey("title"))
								ps.Title = slide["title"] as string;
							if (slide.ContainsKey("content"))
								ps.Content = slide["content"] as string;
							if (slide.ContainsKey("avatar"))
								ps.Avatar = slide["avatar"] as string;
							if (slide.ContainsKey("animation_set"))
								ps.AnimationSet = slide["animation_set"] as ArrayList;
							farewellSlideList.Add(ps);
						}
					}
				}
				return farewellSlideList;
			}
		}
		
		#region Mutable properties
		public int QuestId {
			get {
				if (quest != null)
					return quest.QuestId;
				return 0;
			}
			// Looks the quest up on every set; the has-read flag is read only for a known quest,
			// where a stored value above 0 means read.
			set {
				int id = value;
				quest = QuestManager.Instance.GetQuest(id);
				if (quest != null) {//server record
					hasRead = Preferences.Instance.GetInt(GetHasReadString(id)) > 0;
				} else {
					hasRead = false;
				}
			}
		}
		
		public int QuestStateId {
			get {
				if (questState != null)
					return questState.QuestStateRecordId;
				return 0;
			}
			// Order matters: the state is stored first, then its QuestId loads the quest, and if
			// QuestId is still 0 the state is dropped. For example, a state pointing at an unknown
			// quest ends with both QuestStateId and QuestId at 0.
			set {
				int id = value;
				questState = QuestManager.Instance.GetQuestState(id);
				if (questState != null)
					QuestId = questState.QuestId;
				if (QuestId == 0)
					questState = null;
			}
		}
		
		public NewQuestStateRecord QuestStateRecord {
			get {
				return questState;
			}
		}

		/// <summary>
		/// This value is the quest id from adversited app's perspective, it is not a unique identification.
		/// </summary>
		/// <value>
		/// The client quest id.
		/// </value>
		public int TargetClientQuestId {
			get {
				if (quest != null)
					return quest.TargetClientQuestId;
				return 0;
			}
		}
		#endregion
		
		/// <summary>
		/// Without a state record the quest reports not_accepted, matching IsNotAccepted.
		/// </summary>
		public string QuestState {
			get {
				if (questState != null)
					return questState.State;
				return "not_accepted";
			}
		}
		
		public bool IsNotAccepted {
			get {
				return (questState == null || questState.State ==  "not_accepted");
			}
		}
		
		/// <summary>
		/// Maps the quest's belong app id to a short form through AppsPriorityManager; it is empty
		/// when there is no quest or no app row.
		/// </summary>
		public string BelongApps {
			get {
				if (quest != null) {
					var appinfo = AppsPriorityManager.Instance.GetAppsInfo(quest.BelongApp);
					if (appinfo != null)
					{
						return appinfo.AppShortForm;
					}
				}
				return string.Empty;
			}
		}
		
		public string TargetApps {
			get {
				if (quest != null) {
					var appinfo = AppsPriorityManager.Instance.GetAppsInfo(quest.TargetApp);
					if (appinfo != null)
					{
						return appinfo.AppShortForm;
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the target app's AndroidPath whatever the platform, and a fixed fallback when
		/// the quest or app row is missing.
		/// </summary>
		public string TargetAppsURL {
			get {
				if (quest != null) {
					var appinfo = AppsPriorityManager.Instance.GetAppsInfo(quest.TargetApp);
					if (appinfo != null)
					{
						return appinfo.AndroidPath;
					}
				}
				return "http://apps.example/";
			}
		}

		public string TargetAppsFullName {
			get {
				if (quest != null) {
					var appinfo = AppsPriorityManager.Instance.GetAppsInfo(quest.TargetApp);
					if (appinfo != null)
					{
						return appinfo.AppName;
					}
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Gets the rewards for quest.
		/// </summary>
		/// <value>
		/// The reward.
		/// </value>
		public Hashtable Reward {
			get {
				if (quest != null) {
					return GlobalData.GetJsonData(quest.RewardJson);
				}
				return null;
			}
		}

		#region json static member
		/// <summary>
		/// Each access calls GlobalData.GetJsonData on the stored column again; this class does not
		/// cache the result.
		/// </summary>
		public Hashtable OpenJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.OpeningSlideJson);
				return null;
			}
		}
		
		public Hashtable GreetingJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.GreetingSlideJson);
				return null;
			}
		}
		
		public Hashtable FarewellJson{
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.FarewellSlideJson);
				return null;
			}
		}
		
		public Hashtable SuccessReqJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.SuccessReqJson);
				return null;
			}
		}
		
		public Hashtable TriggerJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.TriggerJson);
				return null;
			}
		}
		
		public Hashtable ClosingJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.ClosingSlideJson);
				return null;
			}
		}
		
		public Hashtable ButtonJson {
			get {
				if (quest != null)
					return GlobalData.GetJsonData(quest.ButtonJson);
				return null;
			}
		}
		#endregion
		
		#region quest info
		/// <summary>
		/// Prefers quest_info.title from ButtonJson, then OpenJson's title; both tables are read
		/// without null checks, so a loaded quest needs both columns to yield tables.
		/// </summary>
		public string QuestTitle {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("quest_info")) {
						var qinfo = button["quest_info"] as Hashtable;
						if (qinfo.ContainsKey("title")) {
							return qinfo["title"] as string;
						}
					}
					if (OpenJson.ContainsKey("title"))
						return OpenJson["title"] as string;
				}
				return string.Empty;
			}
		}
		
		public string QuestDesc {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("quest_info")) {
						var qinfo = button["quest_info"] as Hashtable;
						if (qinfo.ContainsKey("desc")) {
							return qinfo["desc"] as string;
						}
					}
					if (OpenJson.ContainsKey("desc"))
						return OpenJson["desc"] as string;
				}
				return string.Empty;
			}
		}
		
		public string QuestAvatarIcon {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("quest_info")) {
						var qinfo = button["quest_info"] as Hashtable;
						if (qinfo.ContainsKey("avatar_icon")) {
							return qinfo["avatar_icon"] as string;
						}
					}
					if (OpenJson.ContainsKey("avatar"))
						return OpenJson["avatar"] as string;
				}
				return string.Empty;
			}
		}
		#endregion
		
		#region task info
		/// <summary>
		/// Same lookup as QuestTitle but under task_info, with the same OpenJson fallback, so quest
		/// and task titles match when neither block has a title.
		/// </summary>
		public string TaskTitle {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("task_info")) {
						var tinfo = button["task_info"] as Hashtable;
						if (tinfo.ContainsKey("title")) {
							return tinfo["title"] as string;
						}
					}
					if (OpenJson.ContainsKey("title"))
						return OpenJson["title"] as string;
				}
				return string.Empty;
			}
		}
		
		public string TaskDesc {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("task_info")) {
						var tinfo = button["task_info"] as Hashtable;
						if (tinfo.ContainsKey("desc")) {
							return tinfo["desc"] as string;
						}
					}
					if (OpenJson.ContainsKey("desc"))
						return OpenJson["desc"] as string;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Reads avatar_icon under task_info, but falls back to OpenJson's avatar key rather than
		/// avatar_icon.
		/// </summary>
		public string TaskAvatarIcon {
			get {
				if (quest != null) {
					var button = ButtonJson;
					if (button.ContainsKey("task_info")) {
						var tinfo = button["task_info"] as Hashtable;
						if (tinfo.ContainsKey("avatar_icon")) {
							return tinfo["avatar_icon"] as string;
						}
					}
					if (OpenJson.ContainsKey("avatar"))
						return OpenJson["avatar"] as string;
				}
				return string.Empty;
			}
		}
		#endregion
		
		public int QuestSeq {
			get {
				if (quest != null)
					return quest.QuestSeq;
				return 0;
			}
		}
		
		/// <summary>
		/// Expects coins stored as a string, so "120" gives 120; a missing reward or key gives 0.
		/// </summary>
		public int RewardCoins {
			get {
				var json = Reward;
				if (json != null && json.ContainsKey("coins")) {
					return int.Parse(json["coins"] as string);
				}
				return 0;
			}
		}
		
		public int RewardGems {
			get {
				var json = Reward;
				if (json != null && json.ContainsKey("gems")) {
					return int.Parse(json["gems"] as string);
				}
				return 0;
			}
		}
		
		public bool HasRead {
			get {
				return hasRead;
			}
			// Writes the value to Preferences only for a positive QuestId; without a quest it is
			// reset to false and nothing is written.
			set {
				hasRead = value;
				if (QuestId > 0)
					SetQuestHasRead (QuestId, hasRead);
				else
					hasRead = false;
			}
		}
		
		/// <summary>
		/// Stores 1 or 0 under the quest's key and calls Preferences.Save straight away.
		/// </summary>
		public static void SetQuestHasRead(int questId, bool r) {
			if (r) {
				Preferences.Instance.SetInt(GetHasReadString(questId), 1);
			} else {
				Preferences.Instance.SetInt(GetHasReadString(questId), 0);
			}
			Preferences.Instance.Save();
		}
		
		public override string ToString ()
		{
			return GetType().Name + " " + QuestId + " (" + TargetApps + ")";
		}
		
		/// <summary>
		/// One key format is shared by reading, writing and resetting; quest 12 uses
		/// cross_quest_12.
		/// </summary>
		private static string GetHasReadString(int qid) {
			return "cross_quest_" + qid;
		}
		
		/// <summary>
		/// Deletes flags only for quest ids 0 through 299, so flags for higher ids remain.
		/// </summary>
		public static void ResetQuestHasRead() {
			for (int i = 0; i < 300; i ++) {
				var key = GetHasReadString(i);
				if (Preferences.Instance.HasKey(key))
					Preferences.Instance.DeleteKey(key);
			}
		}
		
		/// <summary>
		/// Slide type. Be as same as server table prefix. For example: opening,greeting,farewell and closing.
		/// </summary>
		public static class SlideType {
			public const string Opening = "opening";
			public const string Closing = "closing";
			public const string Greeting = "greeting";
			public const string Farewell = "farewell";
		}
	}
}
