/*
 * Keeps per-player counters, flags and timestamps in the Preferences store, one key per statistic,
 * so they persist between runs. Most properties are thin pass-throughs: the getter reads its key
 * from Preferences.Instance, and the setter writes the key and calls Save at once. This means each
 * assignment, including ++ or +=, costs one read plus one write-and-save. The IAP balances clamp
 * at zero. SessionNumber, the camera flags and the rewarded-ad time cache their value in a field
 * after the first read. SlotsTotal and the stopwatches live only in memory.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Cirrious.CrossCore;
using UnityEngine;
using SellaZo.Models.DB;
using EvdaFen.IO;

namespace SellaZo.Services
{
	/// <summary>
	/// Besides a few caches and in-memory fields, an instance holds no state of its own. Separate
	/// instances therefore share persisted values through the same keys, but not their caches or
	/// slot fields.
	/// </summary>
	public class UserStatLogger
	{	
		#region PACKAGES

		/// <summary>
		/// Stored with SetFloat and GetFloat, unlike the other numeric statistics here, which are
		/// ints.
		/// </summary>
		public float TotalIAPUsd {
			get { return Preferences.Instance.GetFloat(TotalIAPUsdPrefTag); }
			set {
				Preferences.Instance.SetFloat(TotalIAPUsdPrefTag, value);
				// Save runs on every set, so a value is persisted immediately rather than batched.
				// Updating several statistics in a row triggers one save per property.
				Preferences.Instance.Save ();
			}
		}

		#endregion

		#region Profits
		/// <summary>
		/// An update such as TotalProfitCoins += 5 reads the stored value, adds 5, then writes and
		/// saves once.
		/// </summary>
		public int TotalProfitCoins {
			
			get { return Preferences.Instance.GetInt(TotalProfitCoinsPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalProfitCoinsPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalProfitGem {

			get { return Preferences.Instance.GetInt(TotalProfitGemPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalProfitGemPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalOrderCount {

			get { return Preferences.Instance.GetInt(TotalOrderCountPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalOrderCountPrefTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region BoughtSlot
		public int TotalBoughtSlot
		{
			get { return Preferences.Instance.GetInt(TotalBoughtSlotPrefTag);}
			set {
				Preferences.Instance.SetInt(TotalBoughtSlotPrefTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Dress Up

		/// <summary>
		/// Each dress-up counter has its own key. TotalYoufDressup and TotalMannequinfDressup read
		/// the keys TotalYouDressup and TotalMannequinDressup, so the property names and stored
		/// names differ.
		/// </summary>
		public int TotalStaffDressup
		{
			get {return Preferences.Instance.GetInt(TotalStaffDressupPrefTag);}
			set{
				Preferences.Instance.SetInt(TotalStaffDressupPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalYoufDressup
		{
			get {return Preferences.Instance.GetInt(TotalYouDressupPrefTag);}
			set{
				Preferences.Instance.SetInt(TotalYouDressupPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalOtherStaffDressup
		{
			get {return Preferences.Instance.GetInt(TotalOtherStaffDressupPrefTag);}
			set{
				Preferences.Instance.SetInt(TotalOtherStaffDressupPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalMannequinfDressup
		{
			get {return Preferences.Instance.GetInt(TotalMannequinDressupPrefTag);}
			set{
				Preferences.Instance.SetInt(TotalMannequinDressupPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Stored under the key TotalDressupPreviewed, not under the property's own name.
		/// </summary>
		public int TotalDressupPreview {
			get {return Preferences.Instance.GetInt(TotalDressupPreviewPreTag);}
			set{
				Preferences.Instance.SetInt(TotalDressupPreviewPreTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Action Sequence
		/// <summary>
		/// The action and purchase sequence values are plain ints that this class never increments
		/// itself. Callers read them and assign the next value.
		/// </summary>
		public int CoinActionSequence {
			get { return Preferences.Instance.GetInt(CoinActionSequencePrefTag); }
			set {
				Preferences.Instance.SetInt(CoinActionSequencePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int GemActionSequence {
			get { return Preferences.Instance.GetInt(GemActionSequencePrefTag); }
			set {
				Preferences.Instance.SetInt(GemActionSequencePrefTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Customer Lifetime Value
		public int CoinPurchaseSequence {
			get { return Preferences.Instance.GetInt(CoinPurchaseSequencePrefTag); }
			set {
				Preferences.Instance.SetInt(CoinPurchaseSequencePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int GemPurchaseSequence {
			get { return Preferences.Instance.GetInt(GemPurchaseSequencePrefTag); }
			set {
				Preferences.Instance.SetInt(GemPurchaseSequencePrefTag, value);
				Preferences.Instance.Save();
			}
		}		
		#endregion

		#region Customer Retention
		/// <summary>
		/// A negative value is never stored: the setter raises anything below zero to 0. For
		/// example, a balance of 30 reduced by 50 is saved as 0, not -20.
		/// </summary>
		public int CoinIapBalance {
			get { return Preferences.Instance.GetInt(CoinIapBalancePrefTag); }
			set {
				var newValue = value;
				if(newValue < 0) newValue = 0;
				Preferences.Instance.SetInt(CoinIapBalancePrefTag, newValue);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Applies the same zero clamp as CoinIapBalance, here to the gem balance.
		/// </summary>
		public int GemIapBalance {
			get { return Preferences.Instance.GetInt(GemIapBalancePrefTag); }
			set {
				var newValue = value;
				if(newValue < 0) newValue = 0;
				Preferences.Instance.SetInt(GemIapBalancePrefTag, newValue);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Surveys
		/// <summary>
		/// Plain persisted counter with the usual write-and-save setter and no bounds check.
		/// </summary>
		public int TotalUserFinishedQuests {
			get { return Preferences.Instance.GetInt(TotalUserFinishedQuestsPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalUserFinishedQuestsPrefTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Sessions
		/// <summary>
		/// Reads Preferences only while _SessionNumber is -1, then serves the cached field on later
		/// gets.
		/// </summary>
		public int SessionNumber {
			get { 
				if(_SessionNumber == -1)
				{
					_SessionNumber = Preferences.Instance.GetInt(SessionNumberPrefTag);
				}
				return _SessionNumber;
			}
			set {
				// Persists first and then refreshes the cache, keeping the two in step. Writing
				// this key through any other path leaves the cached value stale until a new
				// instance is created.
				Preferences.Instance.SetInt(SessionNumberPrefTag, value);
				Preferences.Instance.Save();
				_SessionNumber = value;
			}
		}

		/// <summary>
		/// TotalSessionTimeRunTime adds whole seconds to this value, so the stored total is treated
		/// as seconds.
		/// </summary>
		public int TotalSessionTime {
			get { return Preferences.Instance.GetInt(TotalSessionTimePrefTag); }
			set {
				Preferences.Instance.SetInt(TotalSessionTimePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// A value of -1 marks the SessionNumber cache as not yet loaded.
		/// </summary>
		private int _SessionNumber = -1;
		/// <summary>
		/// The stopwatches are only created here, never started or stopped within this class.
		/// Whoever starts SessionTime controls what TotalSessionTimeRunTime adds.
		/// </summary>
		public Stopwatch SessionTime = new Stopwatch();
		public Stopwatch LoadingTime = new Stopwatch();
		public Stopwatch DownloadingBundleTime = new Stopwatch();

		/// <summary>
		/// Includes the current session time, not calculated yet
		/// </summary>
		public int TotalSessionTimeRunTime {
			// Adds the running stopwatch's elapsed time, truncated to whole seconds, to the stored
			// total without saving. For example, a stored 120 with 45.9 s elapsed gives 165.
			get { return Preferences.Instance.GetInt(TotalSessionTimePrefTag) + (int)SessionTime.Elapsed.TotalSeconds; }
		}

		public int DaysPlayed {
			get { return Preferences.Instance.GetInt(DaysPlayedPrefTag); }
			set {
				Preferences.Instance.SetInt(DaysPlayedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int DaysSinceInstall {
			// This uses its own key, separate from DaysPlayed, so the two properties hold
			// independent values.
			get { return Preferences.Instance.GetInt(DaysSinceInstallPrefTag); }
			set {
				Preferences.Instance.SetInt(DaysSinceInstallPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TransactionSequence {
			get { return Preferences.Instance.GetInt(TransactionSequencePrefTag); }
			set {
				Preferences.Instance.SetInt(TransactionSequencePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Stored as a plain string, so the date format is whatever the caller writes.
		/// </summary>
		public string LastPlayDate {
			get { return Preferences.Instance.GetString(LastPlayDatePrefTag); }
			set {
				Preferences.Instance.SetString(LastPlayDatePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Stored through SetBool, like IsCheatMode below, and read back through GetBool.
		/// </summary>
		public bool IsIapFake {
			get { return Preferences.Instance.GetBool(IsIapFakePrefTag); }
			set {
				Preferences.Instance.SetBool(IsIapFakePrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public bool IsCheatMode {
			get { return Preferences.Instance.GetBool(IsCheatModePrefTag); }
			set {
				Preferences.Instance.SetBool(IsCheatModePrefTag, value);
				Preferences.Instance.Save();
			}
		}


		#endregion

		#region Catwalk Events
		/// <summary>
		/// Each catwalk counter uses its own key and the same write-and-save setter. None is
		/// derived from another.
		/// </summary>
		public int TotalShowsViewed {

			get { return Preferences.Instance.GetInt(TotalShowsViewedPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowsViewedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalShowsEntered {
			
			get { return Preferences.Instance.GetInt(TotalShowsEnteredPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowsEnteredPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalVotingSessions {
			
			get { return Preferences.Instance.GetInt(TotalVotingSessionsPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalVotingSessionsPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalShowsVoted {
			
			get { return Preferences.Instance.GetInt(TotalShowsVotedPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowsVotedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalShowGreat {
			
			get { return Preferences.Instance.GetInt(TotalShowGreatPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowGreatPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalShowGood {
			
			get { return Preferences.Instance.GetInt(TotalShowGoodPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowGoodPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalShowsCollected {
			
			get { return Preferences.Instance.GetInt(TotalShowsCollectedPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalShowsCollectedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		#endregion

		#region Decofits Activities

		/// <summary>
		/// The furniture and design counters follow the same pattern: one key each, with
		/// independent values and no bounds.
		/// </summary>
		public int TotalItemsDesigned {
			
			get { return Preferences.Instance.GetInt(TotalItemsDesignedPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalItemsDesignedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int RackTablesBought {
			
			get { return Preferences.Instance.GetInt(RackTablesBoughtPrefTag); }
			set {
				Preferences.Instance.SetInt(RackTablesBoughtPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TotalRackTablesCapacity {
			
			get { return Preferences.Instance.GetInt(TotalRackTablesCapacityPrefTag); }
			set {
				Preferences.Instance.SetInt(TotalRackTablesCapacityPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int OtherFurniBought {
			
			get { return Preferences.Instance.GetInt(OtherFurniBoughtPrefTag); }
			set {
				Preferences.Instance.SetInt(OtherFurniBoughtPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int RotateFurniTotal {
			
			get { return Preferences.Instance.GetInt(RotateFurniTotalPrefTag); }
			set {
				Preferences.Instance.SetInt(RotateFurniTotalPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int RecoloredTotal {
			
			get { return Preferences.Instance.GetInt(RecoloredTotalPrefTag); }
			set {
				Preferences.Instance.SetInt(RecoloredTotalPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int PutbackTotal {
			
			get { return Preferences.Instance.GetInt(PutbackTotalPrefTag); }
			set {
				Preferences.Instance.SetInt(PutbackTotalPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int FurniMoved {
			
			get { return Preferences.Instance.GetInt(FurniMovedPrefTag); }
			set {
				Preferences.Instance.SetInt(FurniMovedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int WallpaperPainted {
			
			get { return Preferences.Instance.GetInt(WallpaperPaintedPrefTag); }
			set {
				Preferences.Instance.SetInt(WallpaperPaintedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		public int TilePainted {
			
			get { return Preferences.Instance.GetInt(TilePaintedPrefTag); }
			set {
				Preferences.Instance.SetInt(TilePaintedPrefTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Check if this Boolean is null since the
		/// value of the key doesn't exist yet
		/// on that time so it needs to retrieve the
		/// Preferences value first
		/// </summary>
		public bool? _DidCamZoomIn;
		/// <summary>
		/// Reads Preferences only while _DidCamZoomIn has no value, then serves the cached bool.
		/// </summary>
		public bool DidCamZoomIn {
			get {
				if(!_DidCamZoomIn.HasValue)
					_DidCamZoomIn = Preferences.Instance.GetBool(DidCamZoomInPrefTag);
				return _DidCamZoomIn.Value;
			}
			set {
				// The comparison goes through the getter, which loads the stored value first.
				// Setting the value already stored therefore skips both the write and the Save.
				if(DidCamZoomIn != value)
				{
					Preferences.Instance.SetBool(DidCamZoomInPrefTag, value);
					Preferences.Instance.Save();
					// The cache is updated only after the write, so it matches what was stored.
					_DidCamZoomIn = value;
				}
			}
		}

		/// <summary>
		/// Check if this Boolean is null since the
		/// value of the key doesn't exist yet
		/// on that time so it needs to retrieve the
		/// Preferences value first
		/// </summary>
		public bool? _DidCamZoomOut;
		/// <summary>
		/// Cached the same way as DidCamZoomIn, using _DidCamZoomOut.
		/// </summary>
		public bool DidCamZoomOut {
			get {
				if(!_DidCamZoomOut.HasValue)
					_DidCamZoomOut = Preferences.Instance.GetBool(DidCamZoomOutPrefTag);
				return _DidCamZoomOut.Value;
			}
			set {
				// Writes and saves only when the value changes, as in DidCamZoomIn.
				if(DidCamZoomOut != value)
				{
					Preferences.Instance.SetBool(DidCamZoomOutPrefTag, value);
					Preferences.Instance.Save();
					_DidCamZoomOut = value;
				}
			}
		}

		/// <summary>
		/// Check if this Boolean is null since the
		/// value of the key doesn't exist yet
		/// on that time so it needs to retrieve the
		/// Preferences value first
		/// </summary>
		public bool? _DidCamRotate;
		/// <summary>
		/// Cached the same way as DidCamZoomIn, using _DidCamRotate.
		/// </summary>
		public bool DidCamRotate {
			get {
				if(!_DidCamRotate.HasValue)
					_DidCamRotate = Preferences.Instance.GetBool(DidCamRotatePrefTag);
				return _DidCamRotate.Value;
			}
			set {
				// Writes and saves only when the value changes, as in DidCamZoomIn.
				if(DidCamRotate != value)
				{
					Preferences.Instance.SetBool(DidCamRotatePrefTag, value);
					Preferences.Instance.Save();
					_DidCamRotate = value;	
				}
			}
		}

		/// <summary>
		/// Per-boutique slot counts held only in memory. They are plain fields, not Preferences
		/// keys, so they start at 0 in each new instance.
		/// </summary>
		public int SlotsBoutique1;
		public int SlotsBoutique2;
		public int SlotsBoutique3;
		public int SlotsBoutique4;
		public int SlotsBoutique5;
		public int SlotsBoutique6;
		public int SlotsTotal {
			get {
				// Sums the six fields without storing the result. For example, 2, 3, 0, 0, 0 and 1
				// give 6.
				return SlotsBoutique1 + SlotsBoutique2 + SlotsBoutique3 + SlotsBoutique4 + SlotsBoutique5 + SlotsBoutique6;
			}
		}

		#endregion

		#region A/B Testings
		/// <summary>
		/// Stored as a plain string under ABTestGroup, with a save on each set.
		/// </summary>
		public string ABTestGroup {
			get { return Preferences.Instance.GetString(UserStatLogger.ABTestGroupPreTag);}
			set { 
				Preferences.Instance.SetString(UserStatLogger.ABTestGroupPreTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Download Errors
		/// <summary>
		/// Get or set the total disk full popups.
		/// this holds the last count state and applies once the user access the main scene
		/// </summary>
		/// <value>The total disk full popups.</value>
		public int TotalDiskFullPopups {
			get { return Preferences.Instance.GetInt(TotalDiskFullPopupsTag); }
			set {
				Preferences.Instance.SetInt(TotalDiskFullPopupsTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Rewarded Ads
		/// <summary>
		/// The total Rewarded Ads shown
		/// </summary>
		public int RewardedAdsShown {
			// Persisted on each set. The time of the last ad is kept separately in
			// RewardedAdsLastShownDateTime.
			get { return Preferences.Instance.GetInt(UserStatLogger.RewardedAdsShownTag); }
			set { 
				Preferences.Instance.SetInt(UserStatLogger.RewardedAdsShownTag, value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// Holding default(DateTime) marks the cache as not yet loaded.
		/// </summary>
		private DateTime _RewardedAdsLastShownDateTime;

		public DateTime RewardedAdsLastShownDateTime
		{
			get 
			{ 
				DateTime date;
				// Loads from the stored string only while the cache holds default(DateTime). If
				// the string is missing or does not parse, the getter returns default(DateTime)
				// and tries again on the next read.
				if(_RewardedAdsLastShownDateTime == default(DateTime) && DateTime.TryParse(Preferences.Instance.GetString("RewardedAdsLastShown"), out date))
				{
					_RewardedAdsLastShownDateTime = date;
				}
				return _RewardedAdsLastShownDateTime;
			}
			set
			{
				_RewardedAdsLastShownDateTime = value;
				// Written with DateTime.ToString() and read back with DateTime.TryParse, both
				// using the current culture. The round trip therefore depends on the same culture
				// at write and read.
				Preferences.Instance.SetString("RewardedAdsLastShown", _RewardedAdsLastShownDateTime.ToString());
				Preferences.Instance.Save();
			}

		}
		#endregion

		#region Download bundles
		/// <summary>
		/// The current bundles being downloaded.
		/// </summary>
		public ArrayList DownloadingBundles {
			// Passes an empty ArrayList as the fallback for this key. The setter stores the whole
			// list it is given and saves.
			get { return Preferences.Instance.GetArrayList("CurrentDownloadingBundles", new ArrayList()); }
			set {
				Preferences.Instance.SetArrayList("CurrentDownloadingBundles", value);
				Preferences.Instance.Save();
			}
		}

		/// <summary>
		/// The current bundle level, implemented in case if the user terminate the game
		/// </summary>
		public int CurrentBundleLevel {
			get { return Preferences.Instance.GetInt(CurrentBundleLevelPrefTag); }
			set {
				Preferences.Instance.SetInt(CurrentBundleLevelPrefTag, value);
				Preferences.Instance.Save();
			}
		}
		#endregion

		#region Preferences.Instance keyname constant tags

		/// <summary>
		/// These constant values are the stored key names. Changing one leaves any data saved under
		/// the old name unread.
		/// </summary>
		private const string TotalProfitCoinsPrefTag = "TotalProfitCoins";
		private const string TotalProfitGemPrefTag = "TotalProfitGem";
		private const string TotalOrderCountPrefTag = "TotalOrderCount";
		private const string TotalBoughtSlotPrefTag = "TotalBoughtSlot";
		private const string TotalStaffDressupPrefTag = "TotalStaffDressup";
		private const string TotalYouDressupPrefTag = "TotalYouDressup";
		private const string TotalOtherStaffDressupPrefTag = "TotalOtherStaffDressup";
		private const string TotalMannequinDressupPrefTag = "TotalMannequinDressup";
		public const string TotalUserFinishedQuestsPrefTag = "TotalUserFinishedQuests";
		public const string TotalDressupPreviewPreTag = "TotalDressupPreviewed";
		public const string CoinActionSequencePrefTag = "CoinActionSequence";
		public const string GemActionSequencePrefTag = "GemActionSequence";
		public const string CoinPurchaseSequencePrefTag = "CoinPurchaseSequence";
		public const string GemPurchaseSequencePrefTag = "GemPurchaseSequence";
		public const string CoinIapBalancePrefTag = "CoinIapBalance";
		public const string GemIapBalancePrefTag = "GemIapBalance";

		/// <summary>
		/// TotalSessionTimePrefTag is read directly by both TotalSessionTime and
		/// TotalSessionTimeRunTime.
		/// </summary>
		public const string SessionNumberPrefTag = "SessionNumber";
		public const string TotalSessionTimePrefTag = "TotalSessionTime";
		public const string DaysPlayedPrefTag = "DaysPlayed";
		public const string DaysSinceInstallPrefTag = "DaysSinceInstall";
		public const string TransactionSequencePrefTag = "TransactionSequence";
		public const string LastPlayDatePrefTag = "LastPlayDate";
		public const string IsIapFakePrefTag = "IsIapFake";
		public const string IsCheatModePrefTag = "IsCheatMode";

		public const string TotalShowsViewedPrefTag = "TotalShowsViewed";
		public const string TotalShowsEnteredPrefTag = "TotalShowsEntered";
		public const string TotalVotingSessionsPrefTag = "TotalVotingSessions";
		public const string TotalShowsVotedPrefTag = "TotalShowsVoted";
		public const string TotalShowGreatPrefTag = "TotalShowGreat";
		public const string TotalShowGoodPrefTag = "TotalShowGood";
		public const string TotalShowsCollectedPrefTag = "TotalShowsCollected";

		private const string TotalIAPUsdPrefTag = "TotalIAPUsd";

		public const string TotalItemsDesignedPrefTag = "TotalItemsDesigned";
		public const string RackTablesBoughtPrefTag = "RackTablesBought";
		public const string TotalRackTablesCapacityPrefTag = "TotalRackTablesCapacity";
		public const string OtherFurniBoughtPrefTag = "OtherFurniBought";

		public const string RotateFurniTotalPrefTag = "RotateFurniTotal";
		public const string RecoloredTotalPrefTag = "RecoloredTotal";
		public const string PutbackTotalPrefTag = "PutbackTotal";
		public const string FurniMovedPrefTag = "FurniMoved";
		public const string WallpaperPaintedPrefTag = "WallpaperPainted";
		public const string TilePaintedPrefTag = "TilePainted";
		public const string DidCamZoomInPrefTag = "DidCamZoomIn";
		public const string DidCamZoomOutPrefTag = "DidCamZoomOut";
		public const string DidCamRotatePrefTag = "DidCamRotate";

		public const string ABTestGroupPreTag = "ABTestGroup";

		public const string TotalDiskFullPopupsTag = "TotalDiskFullPopups";

		/// <summary>
		/// Refers to the total Rewarded Ads shown
		/// </summary>
		public const string RewardedAdsShownTag = "RewardedAdsShown";
		#endregion

		/// <summary>
		/// The current bundle level
		/// </summary>
		public const string CurrentBundleLevelPrefTag = "CurrentBundleLevel";
	}
}
