/*
 * Maps one row of the SQLite table "quest" to an object, filled either through the sqlite-net
 * attributes or through IDataSetter methods keyed by C# property name. Unknown names passed to any
 * setter are ignored. Computed properties classify the row from stored values: a positive Duration
 * or QuestEventId, and a StartTime or EndTime differing from DateTime.MinValue. DurationTimeSpan
 * converts the row's own hours to a TimeSpan. QuestEventTimeSpan reads a QuestEvent's Duration
 * through UserDataService, so that service must be resolvable through Mvx before it is read.
 */
using System;
using System.Globalization;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("quest")]
	public class Quest : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("code")]
		public string Code { get; set; }

		[Column("required_level")]
		public int RequiredLevel { get; set; }

		[Column("min_vip_level")]
		public int MinVipLevel { get; set; }

		[Column("max_vip_level")]
		public int MaxVipLevel { get; set; }

		[Column("min_days")]
		public int MinDays { get; set; }

		[Column("max_days")]
		public int MaxDays { get; set; }

		[Column("reward_gem")]
		public int RewardGem { get; set; }

		[Column("reward_coin")]
		public int RewardCoin { get; set; }

		[Column("reward_ticket")]
		public int RewardTickets { get; set; }

		[Column("reward_xp")]
		public int RewardXp { get; set; }

		[Indexed]
		[Column("unlock_type")]
		public string UnlockType { get; set; }

		[Column("unlock_id")]
		public int UnlockId { get; set; }

		[Column("title")]
		public string Title { get; set; }

		[Column("description")]
		public string Description { get; set; }

		[Column("hashtags")]
		public string Hashtags{ get; set; }

		[Column("open_dialog_id")]
		public int OpenDialogId { get; set; }

		[Column("close_dialog_id")]
		public int CloseDialogId { get; set; }

		[Indexed]
		[Column("quest_owner_id")]
		public int QuestOwnerId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		/// <summary>
		/// StartTime and EndTime left at default(DateTime), which is DateTime.MinValue, make
		/// IsTimeTriggeredQuest and IsTimeLimitQuest false.
		/// </summary>
		[Column("start_time")]
		public DateTime StartTime { get; set; }

		[Column("end_time")]
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Treated as hours, since DurationTimeSpan multiplies it by 3600 to get seconds; zero or a
		/// negative value makes IsDurationQuest false.
		/// </summary>
		[Column("duration")]
		public float Duration { get; set; }

		[Column("show_reward_item")]
		public bool ShowRewardItem { get; set; }

		[Column("shopper_action")]
		public int ShopperAction { get; set; }

		[Column("shopper_id")]
		public int ShopperId { get; set; }

		[Column("shopper_boutique_id")]
		public int ShopperBoutiqueId { get; set; }

		[Column("shopper_duration")]
		public float ShopperDuration { get; set; }

		[Column("shopper_end_date")]
		public DateTime ShopperEndDate { get; set; }

		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		public bool IsDurationQuest {
			get { 
				return Duration > 0;
			}
		}

		public bool IsQuestEvent {
			get {
				return QuestEventId > 0;
			}
		}

		/// <summary>
		/// True unless EndTime prints the same text as DateTime.MinValue in the current culture;
		/// the test compares ToString output, not the DateTime values themselves.
		/// </summary>
		public bool IsTimeLimitQuest {
			get { 
				DateTime emptyDate = DateTime.MinValue;
				return !emptyDate.ToString().Equals(EndTime.ToString());
			}
		}

		/// <summary>
		/// Same text comparison as IsTimeLimitQuest, applied to StartTime.
		/// </summary>
		public bool IsTimeTriggeredQuest {
			get { 
				DateTime emptyDate = DateTime.MinValue;
				return !emptyDate.ToString().Equals(StartTime.ToString());
			}
		}

		public TimeSpan DurationTimeSpan {
			get { 
				TimeSpan ts = new TimeSpan();
				// Hours become whole seconds and the int cast drops the fraction: 1.5 gives 5400
				// s, that is 1h30m, while 0.0001 gives 0.36 and so 0 s.
				ts = new TimeSpan(0, 0, (int)(Duration*3600));
				return ts;
			}
		}

		/// <summary>
		/// Reads the quest event's duration from the UserDataService resolved through Mvx, not from
		/// this row, and turns its text form into hours and minutes. The digits after the dot are
		/// read as a fraction of an hour and multiplied by 60, so "2.5" gives 2h30m and "2.25"
		/// gives 2h15m.
		/// </summary>
		public TimeSpan QuestEventTimeSpan {
			get {
				UserDataService userDataService = Cirrious.CrossCore.Mvx.Resolve<UserDataService>();

				// Only the returned QuestEvent's Duration is used here; this row's own Duration
				// plays no part.
				float playedDuration = userDataService.GetQuestEvent(QuestEventId).Duration;

				// The text is written with the invariant culture, so '.' is the decimal separator.
				string[] splittedDuration = playedDuration.ToString(CultureInfo.InvariantCulture).Split(new char[]{'.'});

				TimeSpan ts = new TimeSpan();

				// A whole number prints with no dot and splits into one part, so 3 gives 3h; any
				// other part count leaves ts at zero.
				if(splittedDuration.Length == 1) {
					ts = new TimeSpan(int.Parse(splittedDuration[0]), 0, 0);
				} else if(splittedDuration.Length == 2) {
					// The digits after the dot are re-read as "0." plus those digits and rounded
					// to the nearest minute: "1.333333" gives 0.333333 × 60 = 19.99998, rounded to
					// 20, so 1h20m.
					ts = new TimeSpan(int.Parse(splittedDuration[0]), (int)Math.Round(float.Parse("0." + splittedDuration[1], CultureInfo.InvariantCulture) * 60), 0);
				}

				return ts;
			}
		}

		public const string None = "none";
		public const string Product = "product";
		public const string Furniture = "furniture";
		public const string Staff = "staff";
		public const string Wallpaper = "wallpaper";
		public const string FloorTile = "floor_tile";
		public const string YouCustomization = "you_customization";
		public const string Pose = "pose";
		public const string Occasion = "occasion";

		#region IDataSetter implementation
		#pragma warning disable 0693
		/// <summary>
		/// Keys are C# property names, not the snake_case column names; names not listed fall to
		/// the default and leave the row unchanged.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch (columnName) {
			case "QuestId": QuestId = value; break;
			case "QuestEventId": QuestEventId = value; break;
			case "RequiredLevel": RequiredLevel = value; break;
			case "MinVipLevel": MinVipLevel = value; break;
			case "MaxVipLevel": MaxVipLevel = value; break;
			case "MinDays": MinDays = value; break;
			case "MaxDays": MaxDays = value; break;
			case "RewardGem": RewardGem = value; break;
			case "RewardCoin": RewardCoin = value; break;
			case "RewardTickets": RewardTickets = value; break;
			case "RewardXp": RewardXp = value; break;
			case "UnlockId": UnlockId = value; break;
			case "OpenDialogId": OpenDialogId = value; break;
			case "CloseDialogId": CloseDialogId = value; break;
			case "QuestOwnerId": QuestOwnerId = value; break;
			case "BoutiqueId": BoutiqueId = value; break;
			case "ShopperAction": ShopperAction = value; break;
			case "ShopperId": ShopperId = value; break;
			case "ShopperBoutiqueId": ShopperBoutiqueId = value; break;

			default: break;
			}
		}

		/// <summary>
		/// Only the two float properties are routed here; each typed setter below likewise handles
		/// only properties of its own type.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
			switch (columnName) {
			case "Duration": Duration = value; break;
			case "ShopperDuration": ShopperDuration = value; break;
			default: break;
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetBool(string columnName, bool value)
		{
			switch (columnName) {
			case "ShowRewardItem": ShowRewardItem = value; break;
			default: break;
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			switch (columnName) {
			case "Code": Code = value; break;
			case "UnlockType": UnlockType = value; break;
			case "Title": Title = value; break;
			case "Description": Description = value; break;
			case "Hashtags": Hashtags = value; break;
			default: break;
			}
		}

		/// <summary>
		/// Values are stored as given; a DateTime never set keeps DateTime.MinValue, so the
		/// matching time test stays false.
		/// </summary>
		public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName) {
			case "StartTime": StartTime = value; break;
			case "EndTime": EndTime = value; break;
			case "ShopperEndDate": ShopperEndDate = value; break;
			default: break;
			}
		}

		public virtual void SetByte(string columnName, byte value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetInt16(string columnName, short value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetUInt16(string columnName, ushort value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetUInt32(string columnName, uint value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetLong(string columnName, long value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
			switch (columnName) {
			default: break;
			}
		}
		#pragma warning restore 0693
		#endregion
	}
}
