/*
 * Maps one row of the "contest_beta" SQLite table, the same way Contest does: SQLite attributes on
 * each property, plus IDataAccessObject setters keyed by C# property name. It carries a smaller
 * set of contest columns plus LastUpdate, and SQLite assigns its primary key on insert. Image
 * names come from the background ids. Unlike Contest, it has no Preferences state, voting-hour
 * rules, reward-item cache or in-memory flags.
 */
using System;
using EvdaFen.Data;
using EvdaFen.IO;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("contest_beta")]
	public class ContestBeta : IDataAccessObject
	{	
		/// <summary>
		/// AutoIncrement lets SQLite assign the id when a row is inserted, whereas Contest requires
		/// the id to be supplied.
		/// </summary>
		[AutoIncrement, PrimaryKey, Column("contest_id")]
		public int ContestId {
			get;
			set;
		}

		[Column("title")]
		public string Title {
			get;
			set;
		}

		[Column("detail")]
		public string Detail {
			get;
			set;
		}

		/// <summary>
		/// Indexed tells SQLite to build an index on this column. This class has no Is*Contest
		/// helpers or voting-hour rules that read it.
		/// </summary>
		[Indexed, Column("contest_type")]
		public string ContestType {
			get;
			set;
		}

		[Column("start_time")]
		public DateTime StartTime {
			get;
			set;
		}

		[Column("end_time")]
		public DateTime EndTime {
			get;
			set;
		}

		[Column("start_timestamp")]
		public int StartTimestamp {
			get;
			set;
		}

		[Column("end_timestamp")]
		public int EndTimestamp {
			get;
			set;
		}

		[Column("max_voting")]
		public int MaxVoting {
			get;
			set;
		}

		[Column("max_voting_per_player")]
		public int MaxVotingPerPlayer {
			get;
			set;
		}

		[Column("already_voted")]
		public int AlreadyVoted {
			get;
			set;
		}

		[Indexed, Column("reward_participant_type")]
		public string RewardParticipantType {
			get;
			set;
		}

		[Column("reward_participant_value")]
		public int RewardParticipantValue {
			get;
			set;
		}

		[Indexed, Column("reward_good_type")]
		public string RewardGoodType {
			get;
			set;
		}

		[Column("reward_good_value")]
		public int RewardGoodValue {
			get;
			set;
		}

		[Indexed, Column("reward_great_type")]
		public string RewardGreatType {
			get;
			set;
		}

		[Column("reward_great_value")]
		public int RewardGreatValue {
			get;
			set;
		}

		[Column("reward_extra")]
		public string RewardExtra {
			get;
			set;
		}

		[Column("good_result_percent")]
		public int GoodResultPercent {
			get;
			set;
		}

		[Column("great_result_percent")]
		public int GreatResultPercent {
			get;
			set;
		}

		[Column("table_name")]
		public string TableName {
			get;
			set;
		}

		[Column("base_percent")]
		public int BasePercent {
			get;
			set;
		}

		/// <summary>
		/// A column with no counterpart in Contest, filled through SetInt under the key LastUpdate.
		/// </summary>
		[Column("last_update")]
		public int LastUpdate {
			get;
			set;
		}

		[Column("req_key")]
		public int ReqKey {
			get;
			set;
		}

		[Column("reward_key")]
		public int RewardKey {
			get;
			set;
		}

		[Column("reward_coins")]
		public int RewardCoins {
			get;
			set;
		}

		[Column("unlock_coins")]
		public int UnlockCoins {
			get;
			set;
		}

		[Column("unlock_gems")]
		public int UnlockGems {
			get;
			set;
		}

		[Column("reward_item_name")]
		public string RewardItemName {
			get;
			set;
		}

		[Column("unlock_level")]
		public int UnlockLevel {
			get;
			set;
		}

		[Indexed, Column("brand")]
		public string Brand {
			get;
			set;
		}

		[Column("moodboard_bg_id")]
		public int MoodboardBgId {
			get;
			set;
		}

		[Column("fashion_bg_id")]
		public int FashionBgId {
			get;
			set;
		}

		/// <summary>
		/// Same derivation as in Contest: MoodboardBgId 7 gives Contest/moodboard/7.png, and
		/// FashionBg does the same with FashionBgId under Contest/fashion/.
		/// </summary>
		public string MoodboardBg { 
			get { return string.Format("Contest/moodboard/{0}.png", MoodboardBgId); }
		} 

		public string FashionBg { 
			get { return string.Format("Contest/fashion/{0}.png", FashionBgId); }
		}

		/// <summary>
		/// Uses the same property-name keys as Contest.SetInt, but over this class's smaller column
		/// set. Names that Contest accepts but this class lacks, such as ParticipantResultPercent
		/// or MaxLevel, fall through here without effect. Any unmatched int property stays 0.
		/// </summary>
		public void SetInt(string columnName, int value)
		{
			switch (columnName)
			{
				case "ContestId": ContestId = value; break;
				case "StartTimestamp": StartTimestamp = value; break;
				case "EndTimestamp": EndTimestamp = value; break;
				case "MaxVoting": MaxVoting = value; break;
				case "MaxVotingPerPlayer": MaxVotingPerPlayer = value; break;
				case "AlreadyVoted": AlreadyVoted = value; break;
				case "RewardParticipantValue": RewardParticipantValue = value; break;
				case "RewardGoodValue": RewardGoodValue = value; break;
				case "RewardGreatValue": RewardGreatValue = value; break;
				case "GoodResultPercent": GoodResultPercent = value; break;
				case "GreatResultPercent": GreatResultPercent = value; break;
				case "BasePercent": BasePercent = value; break;
				case "LastUpdate": LastUpdate = value; break;
				case "ReqKey": ReqKey = value; break;
				case "RewardKey": RewardKey = value; break;
				case "RewardCoins": RewardCoins = value; break;
				case "UnlockCoins": UnlockCoins = value; break;
				case "UnlockGems": UnlockGems = value; break;
				case "UnlockLevel": UnlockLevel = value; break;
				case "MoodboardBgId": MoodboardBgId = value; break;
                case "FashionBgId": FashionBgId = value; break;

			}
		}

		public void SetFloat(string columnName, float value)
		{

		}

		public void SetDouble(string columnName, double value)
		{

		}

		public void SetBool(string columnName, bool value)
		{

		}

		/// <summary>
		/// Maps string columns by property name. Classification, VoteDescription, ImageKeywords and
		/// RewardItemBg exist only on Contest, so here they match no case and are ignored.
		/// </summary>
		public void SetString(string columnName, string value)
		{
			switch (columnName)
			{
				case "Title": Title = value; break;
				case "Detail": Detail = value; break;
				case "ContestType": ContestType = value; break;
				case "RewardParticipantType": RewardParticipantType = value; break;
				case "RewardGoodType": RewardGoodType = value; break;
				case "RewardGreatType": RewardGreatType = value; break;
				case "RewardExtra": RewardExtra = value; break;
				case "TableName": TableName = value; break;
				case "RewardItemName": RewardItemName = value; break;
				case "Brand": Brand = value; break;

			}
		}

		/// <summary>
		/// Sets StartTime or EndTime; any other name is ignored, leaving the property at its
		/// default DateTime value on a new instance.
		/// </summary>
		public void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName)
			{
				case "StartTime": StartTime = value; break;
				case "EndTime": EndTime = value; break;
			}
		}

		public void SetByte(string columnName, byte value)
		{

		}

		public void SetSByte(string columnName, sbyte value)
		{

		}

		public void SetInt16(string columnName, short value)
		{

		}

		public void SetUInt16(string columnName, ushort value)
		{

		}

		public void SetUInt32(string columnName, uint value)
		{

		}

		public void SetLong(string columnName, long value)
		{

		}

		public void SetDecimal(string columnName, decimal value)
		{

		}

		public void SetByteArray(string columnName, byte[] value)
		{

		}
	}
}
