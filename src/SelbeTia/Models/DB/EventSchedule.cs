using System;

namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Event schedule.
	/// </summary>
	[SQLite.Table("event_schedule")]
	public class EventSchedule : IDataAccessObject
	{
		public EventSchedule()
		{}

		[SQLite.PrimaryKey]
		[SQLite.Column("es_id")]
		public int EsId { get; set; }

		/// <summary>
		/// Indexed so all schedules of one event can be fetched by e_id.
		/// </summary>
		[SQLite.Indexed]
		[SQLite.Column("e_id")]
		public int EId { get; set; }

		/// <summary>
		/// start time must be UTC time.
		/// </summary>
		/// <value>StartDate</value>
		[SQLite.Column("start_date")]
		public DateTime StartDate { get; set; }

		/// <summary>
		/// end time must be UTC time.
		/// </summary>
		/// <value>EndDate</value>
		[SQLite.Column("end_date")]
		public DateTime EndDate { get; set; }

		[SQLite.Indexed]
		[SQLite.Column("enable")]
		public string Enable { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("period_type")]
		public string PeriodType { get; set; }

		/// <summary>
		/// For "continue" it needs start_hour and end_hour. For the weekly types it also needs
		/// start_week and end_week, as strings.
		/// </summary>
		[SQLite.Column("period_info")]
		public string PeriodInfo { get; set; }

		[SQLite.Indexed]
		[SQLite.Column ("reset_type")]
		public string ResetType { get; set; }

		[SQLite.Column ("last_update")]
		public int LastUpdate { get; set; }
	}
}
