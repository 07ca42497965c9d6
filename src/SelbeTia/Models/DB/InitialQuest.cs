/*
 * Maps one row of the initial_quest table, keyed by quest_id, with belong_app, target_app and
 * can_download indexed so queries can filter on them. The other columns hold integer ids and
 * sequence values plus several text columns.
 */
namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Initial quest.
	/// </summary>
	[SQLite.Table("initial_quest")]
	public class InitialQuest : IDataAccessObject
	{
		public InitialQuest()
		{}

		[SQLite.PrimaryKey]
		[SQLite.Column("quest_id")]
		public int QuestId { get; set; }

		[SQLite.Indexed]
		[SQLite.Column("belong_app")]
		public int BelongApp { get; set; }

		[SQLite.Indexed]
		[SQLite.Column("target_app")]
		public int TargetApp { get; set; }

		[SQLite.Column("target_client_quest_id")]
		public int TargetClientQuestId { get; set; }

		[SQLite.Column ("next_quest_id")]
		public int NextQuestId { get; set; }

		[SQLite.Column ("quest_seq")]
		public int QuestSeq { get; set; }

		/// <summary>
		/// The json-named columns are kept as raw strings; nothing in this class parses them, so
		/// callers decode them themselves.
		/// </summary>
		[SQLite.Column("button_json")]
		public string ButtonJson { get; set; }

		[SQLite.Column("opening_slide_json")]
		public string OpeningSlideJson { get; set; }

		[SQLite.Column("closing_slide_json")]
		public string ClosingSlideJson { get; set; }

		[SQLite.Column("greeting_slide_json")]
		public string GreetingSlideJson { get; set; }

		[SQLite.Column("farewell_slide_json")]
		public string FarewellSlideJson { get; set; }

		[SQLite.Column("reward_json")]
		public string RewardJson { get; set; }

		[SQLite.Column("success_req_json")]
		public string SuccessReqJson { get; set; }

		[SQLite.Column("trigger_json")]
		public string TriggerJson { get; set; }

		[SQLite.Column("last_update")]
		public int LastUpdate { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("can_download")]
		public string CanDownload { get; set; }
	}
}
