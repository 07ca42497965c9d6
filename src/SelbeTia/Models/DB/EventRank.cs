/*
 * Maps one row of the event_rank table, keyed by event_id, so the table holds at most one row per
 * event id. Each row carries win and lost counts, two scores, result_pic, rank_data and
 * last_update.
 */
namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Event rank.
	/// </summary>
	[SQLite.Table("event_rank")]
	public class EventRank : IDataAccessObject
	{
		public EventRank()
		{}

		//一個event通常不同時開兩個,所以這個當key應該是沒問題
		[SQLite.PrimaryKey]
		[SQLite.Column("event_id")]
		public int EventId { get; set; }

        [SQLite.Column("win")]
        public int Win { get; set; }

        [SQLite.Column("lost")]
        public int Lost { get; set; }
        
        [SQLite.Column("rank_score")]
        public int RankScore { get; set; }

		[SQLite.Column("result_score")]
		public int ResultScore { get; set; }

		[SQLite.Column("result_pic")]
		public string ResultPic { get; set; }

		[SQLite.Column("rank_data")]
		public string RankData { get; set; }

		[SQLite.Column("last_update")]
		public int LastUpdate { get; set; }
	}
}
