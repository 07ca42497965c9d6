/*
 * Maps one row of the event_info SQLite table through the SQLite attributes, keyed by e_id, with
 * enable, platform and version_type indexed for filtering.
 */
namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Event info.
	/// </summary>
	[SQLite.Table("event_info")]
	public class EventInfo : IDataAccessObject
	{
		public EventInfo()
		{}

		[SQLite.PrimaryKey]
		[SQLite.Column("e_id")]
		public int EId { get; set; }

		[SQLite.Column("e_title")]
		public string ETitle { get; set; }

		[SQLite.Column("e_content")]
		public string EContent { get; set; }

		[SQLite.Column("e_desc")]
		public string EDesc { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("enable")]
		public string Enable { get; set; }

		[SQLite.Column ("app")]
		public string App { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("platform")]
		public string Platform { get; set; }

		/// <summary>
		/// EventObject decodes e_info, condition and prize as JSON objects. From the prize object
		/// it reads the "prize" entry as a list.
		/// </summary>
		[SQLite.Column("e_info")]
		public string EInfo { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("version_type")]
		public string VersionType { get; set; }

		[SQLite.Column ("version_info")]
		public string VersionInfo { get; set; }

		[SQLite.Column ("challenge_function")]
		public string ChallengeFunction { get; set; }

		[SQLite.Column ("condition")]
		public string Condition { get; set; }

		[SQLite.Column ("prize")]
		public string Prize { get; set; }

		[SQLite.Column ("last_update")]
		public int LastUpdate { get; set; }
	}
}
