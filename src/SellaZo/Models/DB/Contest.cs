/*
 * Maps one row of the "contest" SQLite table onto an object, either through the SQLite attributes
 * on each property or through the IDataAccessObject Set* methods, which take C# property names as
 * keys. Asset paths, image names and a top-ten key are derived from MoodboardBgId, FashionBgId and
 * ContestId rather than stored. Per-contest view and tip state lives in EvdaFen Preferences under
 * keys that embed ContestId, so it survives reloads of the row. Voting-hour rules depend only on
 * whether ContestType equals the daily constant. Flags marked [Ignore] exist only in memory on
 * each instance.
 */
using System;
using EvdaFen.Data;
using EvdaFen.IO;
using SQLite;
using UnityEngine;

namespace SellaZo.Models.DB
{
	[Table("contest")]
	public class Contest : IDataAccessObject
	{
		/// <summary>
		/// Values stored in ContestType. The IsFashionContest, IsBoutiqueContest, IsMakeupContest
		/// and IsDailyContest properties compare against these with exact string equality, so a
		/// value that differs in case or spacing matches none of them.
		/// </summary>
		public const string FashionContest = "sn_fashion";
		public const string BoutiqueContest = "sn_boutique";
		public const string MakeupContest = "sn_makeup";
		public const string DailyContest = "sn_daily";

		public const string RewardItemText = "item";
		public const string RewardCoinText = "coin";
		public const string RewardeGemText = "gem";

		/// <summary>
		/// This key is not AutoIncrement, so the id must come from the source data. The preference
		/// keys, TipImage and ContestTopTenKey below all embed it, so changing an id detaches that
		/// contest from its saved view and tip state.
		/// </summary>
		[PrimaryKey, Column("contest_id")]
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

		[Column("vote_description")]
		public string VoteDescription {
			get;
			set;
		}

		[Column("image_keywords")]
		public string ImageKeywords {
			get;
			set;
		}

		/// <summary>
		/// Indexed tells SQLite to build an index on this column. The Is*Contest properties and the
		/// voting-hour properties read this value.
		/// </summary>
		[Indexed, Column("contest_type")]
		public string ContestType {
			get;
			set;
		}

		[Column("classification")]
		public string Classification {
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

		[Column("participant_result_percent")]
		public int ParticipantResultPercent {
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

		[Column("top_low_value")]
		public int TopLowValue {
			get;
			set;
		}

		[Column("top_mid_value")]
		public int TopMidValue {
			get;
			set;
		}

		[Column("top_high_value")]
		public int TopHighValue {
			get;
			set;
		}

		[Column("top_low_gems")]
		public int TopLowGems {
			get;
			set;
		}

		[Column("top_mid_gems")]
		public int TopMidGems {
			get;
			set;
		}

		[Column("top_high_gems")]
		public int TopHighGems {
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
		/// Relative image name built from the id. For example, MoodboardBgId 7 gives
		/// Contest/moodboard/7.png, and MoodboardIcon uses the same id under an icon subfolder.
		/// </summary>
		public string MoodboardBg { 
			get { return string.Format("Contest/moodboard/{0}.png", MoodboardBgId); }
		} 

		public string FashionBg { 
			get { return string.Format("Contest/fashion/{0}.png", FashionBgId); }
		}

		[Column("bundle_id")]
		public int BundleId {
			get;
			set;
		}

		[Column("reward_item_bg")]
		public string RewardItemBg {
			get;
			set;
		}

		public string MoodboardIcon {
			get { return string.Format("Contest/moodboard/icon/{0}.png", MoodboardBgId); }
		}

		/// <summary>
		/// Keyed by ContestId rather than by a background id, so each contest has its own tip
		/// image.
		/// </summary>
		public string TipImage {
			get { return string.Format("Contest/tip/{0}.png", ContestId); }
		}

		public bool IsFashionContest {
			get { return ContestType == Contest.FashionContest; }
		}

		public bool IsBoutiqueContest {
			get { return ContestType == Contest.BoutiqueContest; }
		}

		public bool IsMakeupContest {
			get { return ContestType == Contest.MakeupContest; }
		}

		public bool IsDailyContest {
			get { return ContestType == Contest.DailyContest; }
		}

		[Column("optional_zoom_level")]
		public int OptionalZoomLevel {
			get;
			set;
		}

		[Column("optional_rotate_angle")]
		public int OptionalRotateAngle {
			get;
			set;
		}

		[Column("max_vote_level")]
		public int MaxVoteLevel {
			get;
			set;
		}

		[Column("max_level")]
		public int MaxLevel {
			get;
			set;
		}


		#region Asset Helper properties

		/// <summary>
		/// Prefixes Images/2x/ onto the relative names above. For example, MoodboardBgId 7 gives
		/// Images/2x/Contest/moodboard/7.png.
		/// </summary>
		public string MoodboardPath
		{
			get{ return "Images/2x/" + MoodboardBg; }
		}
		public string MoodboardIconPath
		{
			get{ return "Images/2x/" + MoodboardIcon; }
		}
		public string FashionPath
		{
			get{ return "Images/2x/" + FashionBg; }
		}

		/// <summary>
		/// For contest 42 this yields contest_42_top_ten, so each contest id has its own key.
		/// </summary>
		public string ContestTopTenKey
		{
			get { return string.Format ("contest_{0}_top_ten", ContestId); }
		}

		public string RewardItemBgPath
		{
			// Uses the stored RewardItemBg text as is. String concatenation turns a null
			// RewardItemBg into an empty string, so the result is just ExtraTextures/.
			get{ return "ExtraTextures/" + RewardItemBg; }
		}

		public string TipImagePath
		{
			get{ return "Images/2x/" + TipImage; }
		}

		#endregion

		#region User Preferences

		/// <summary>
		/// [Ignore] keeps this value out of the table; it lives in Preferences under
		/// contest_viewed_{ContestId}. A read that throws is logged and returned as 0, which
		/// IsViewed treats as not viewed. Each set writes the value and saves immediately.
		/// </summary>
		[Ignore]
		public int FirstViewGameTime {
			get {
				try {
					return EvdaFen.IO.Preferences.Instance.GetInt ("contest_viewed_" + ContestId);
				} catch (Exception ex) {
					Debug.LogException(ex);
					return 0;
				}
			}
			set {
				EvdaFen.IO.Preferences.Instance.SetInt ("contest_viewed_" + ContestId, value);
				EvdaFen.IO.Preferences.Instance.Save ();
			}
		}

		/// <summary>
		/// Reads the same key as FirstViewGameTime, and any nonzero value counts as viewed. Unlike
		/// that getter, it has no try/catch, so an exception from Preferences reaches the caller.
		/// </summary>
		public bool IsViewed {
			get {
				return EvdaFen.IO.Preferences.Instance.GetInt ("contest_viewed_" + ContestId) != 0;
			}
		}

		/// <summary>
		/// Reading this property increments the counter stored under contest_entered_{ContestId},
		/// so it is true only on the first read. With no key, the count becomes 1 and the property
		/// returns true; the next read makes it 2 and returns false. Any stray read uses up the
		/// tip.
		/// </summary>
		public bool CanShowEnterTip {
			get {
				int count = 0;
				if (EvdaFen.IO.Preferences.Instance.HasKey ("contest_entered_" + ContestId)) {
					count = EvdaFen.IO.Preferences.Instance.GetInt ("contest_entered_" + ContestId);
				}
				count++;
				EvdaFen.IO.Preferences.Instance.SetInt ("contest_entered_" + ContestId, count);

				return count <= 1;
			}
		}

		/// <summary>
		/// Uses the same one-shot counter as CanShowEnterTip, but under its own key,
		/// contest_entered_vote_{ContestId}, so the enter tip and the vote tip are tracked
		/// separately.
		/// </summary>
		public bool CanShowVoteTip {
			get {
				int count = 0;
				if (EvdaFen.IO.Preferences.Instance.HasKey ("contest_entered_vote_" + ContestId)) {
					count = EvdaFen.IO.Preferences.Instance.GetInt ("contest_entered_vote_" + ContestId);
				}
				count++;
				EvdaFen.IO.Preferences.Instance.SetInt ("contest_entered_vote_" + ContestId, count);

				return count <= 1;
			}
		}

		#endregion

		#region VotingItem

		Item _RewardItem;

		/// <summary>
		/// Looks up the item whose id is RewardGreatValue through uds on the first call and returns
		/// the cached item afterwards. A null result is not cached, so the lookup repeats until it
		/// returns an item. Once cached, the item is not refreshed if RewardGreatValue changes.
		/// </summary>
		public Item GetRewardItem(UserDataService uds)
		{
			if(_RewardItem != null)
			{
				return _RewardItem;
			}

			_RewardItem = uds.GetItem(RewardGreatValue);
			return _RewardItem;
		}

		/// <summary>
		/// Daily contests allow 18 voting hours and every other type allows 48; MinVotingHours is a
		/// flat 12 for every type.
		/// </summary>
		[Ignore]
		public int MaxVotingHours
		{
			get { return IsDailyContest ? 18 : 48; }
		}

		[Ignore]
		public int MinVotingHours
		{
			get { return 12; }
		}

		/// <summary>
		/// Daily contests use an early round of 2 hours and a final round of 6 hours, against 8 and
		/// 12 hours for every other type.
		/// </summary>
		[Ignore]
		public int EarlyRoundHours
		{
			get { return IsDailyContest ? 2 : 8; }
		}

		[Ignore]
		public int FinalRoundHours
		{
			get { return IsDailyContest ? 6 : 12; }
		}

		/// <summary>
		/// In-memory flag only; [Ignore] keeps it out of the table, so each newly loaded instance
		/// starts at false.
		/// </summary>
		bool _FinalRoundStarted = false;

		[Ignore]
		public bool FinalRoundStarted {
			get { return _FinalRoundStarted; }
			set { _FinalRoundStarted = value; }
		}

		#endregion

		// Use a very high number at first
		float _AverageVotedCount = 9999999f;

		/// <summary>
		/// Not stored in the table, so each new instance starts at the sentinel above until a
		/// caller assigns a real average.
		/// </summary>
		[Ignore]
		public float AverageVotedCount {
			get { return _AverageVotedCount; }
			set { _AverageVotedCount = value; }
		}

		/// <summary>
		/// In-memory flag kept out of the table; it resets to false on each new instance.
		/// </summary>
		bool _IsBlackListed = false;

		[Ignore]
		public bool IsBlackListed {
			get { return _IsBlackListed; }
			set { _IsBlackListed = value; }
		}

		/// <summary>
		/// Fills integer properties during IDataAccessObject loading. The keys are C# property
		/// names, not the snake_case column names in the attributes, and an unknown name is ignored
		/// without error. A new int column needs a case here, or it stays 0 when loaded this way.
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
				case "ParticipantResultPercent": ParticipantResultPercent = value; break;
				case "GoodResultPercent": GoodResultPercent = value; break;
				case "GreatResultPercent": GreatResultPercent = value; break;
				case "BasePercent": BasePercent = value; break;
				case "ReqKey": ReqKey = value; break;
				case "RewardKey": RewardKey = value; break;
				case "RewardCoins": RewardCoins = value; break;
				case "UnlockCoins": UnlockCoins = value; break;
				case "UnlockGems": UnlockGems = value; break;
				case "UnlockLevel": UnlockLevel = value; break;
				case "MoodboardBgId": MoodboardBgId = value; break;
				case "FashionBgId": FashionBgId = value; break;
				case "BundleId": BundleId = value; break;
				case "OptionalZoomLevel": OptionalZoomLevel = value; break;
				case "OptionalRotateAngle": OptionalRotateAngle = value; break;
				case "MaxLevel": MaxLevel = value; break;
				case "TopLowValue": TopLowValue = value; break;
				case "TopMidValue": TopMidValue = value; break;
				case "TopHighValue": TopHighValue = value; break;
				case "TopLowGems": TopLowGems = value; break;
				case "TopMidGems": TopMidGems = value; break;
				case "TopHighGems": TopHighGems = value; break;
				case "MaxVoteLevel": MaxVoteLevel = value; break;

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
		/// String counterpart of SetInt, using the same property-name keys. An unmatched name
		/// leaves its property unchanged, which is null on a new instance.
		/// </summary>
		public void SetString(string columnName, string value)
		{
			switch (columnName)
			{
				case "Classification": Classification = value; break;
				case "Title": Title = value; break;
				case "Detail": Detail = value; break;
				case "VoteDescription": VoteDescription = value; break;
				case "ImageKeywords": ImageKeywords = value; break;
				case "ContestType": ContestType = value; break;
				case "RewardParticipantType": RewardParticipantType = value; break;
				case "RewardGoodType": RewardGoodType = value; break;
				case "RewardGreatType": RewardGreatType = value; break;
				case "RewardExtra": RewardExtra = value; break;
				case "TableName": TableName = value; break;
				case "RewardItemName": RewardItemName = value; break;
				case "Brand": Brand = value; break;
				case "RewardItemBg": RewardItemBg = value; break;

			}
		}

		/// <summary>
		/// Only StartTime and EndTime take DateTime values; the integer StartTimestamp and
		/// EndTimestamp arrive through SetInt.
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
