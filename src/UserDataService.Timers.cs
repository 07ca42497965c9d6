/*
 * Reads static game tables from the SQLite connection and caches most of them lazily in fields, so
 * the first read of a list or dictionary loads it and later reads reuse it. It also scales prices
 * and rewards by VIP level percentages, rolls random assist rewards, stores key/value user config,
 * and looks up boutique expansion levels. The timer part is driven by GameTick with the current
 * game time: it spawns customers and runs online selling on fixed intervals, then refreshes the
 * booster countdowns. Booster end times are absolute game times persisted through
 * UserConfigService, and the remaining-time properties raise change notifications for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using EvdaFen.Data;
using System.ComponentModel;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityExtensions;
using SQLite;
using SellaZo.Models;
using System.Linq.Expressions;
using EvdaFen.IO;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	#region SlideBG
	/// <summary>
	/// Built from the table on first read and then reused; duplicate SlideBGId values would make
	/// ToDictionary throw.
	/// </summary>
	public IDictionary<int,SlideBG> SlideBGList
	{
		get
		{
			if (_SlideBGList == null)
			{
				_SlideBGList = GetSlideBGTable().ToDictionary(x=>x.SlideBGId);
			}
			
			return _SlideBGList;
		}
	}
	#endregion
	
	#region RushSlot

	private ITableQuery<RushSlot> GetRushSlotTable()
	{
		return Connection.Table<RushSlot>();
	}

	public IList<RushSlot> RushSlotList
	{
		get
		{
			if (_rushSlotList == null)
			{
				// Copies the query results into a list once, so later changes to the table are not
				// seen through this property.
				_rushSlotList = new List<RushSlot>(GetRushSlotTable());
			}
			
			return _rushSlotList;
		}
	}
	#endregion

	/// <summary>
	/// Walks RushSlotList in the order the table returned it and returns the gem cost of the first
	/// row whose SecondsLeft exceeds the remaining time. With rows (60s, 1 gem) and (300s, 3 gems),
	/// 120 seconds fails the first row and matches the second, giving 3. When no row matches, the
	/// result is 999.
	/// </summary>
	public int GetRushSlotCost(int remainingSeconds) {
		foreach(var r in RushSlotList) {
			if (remainingSeconds < r.SecondsLeft) {
				return r.RequiredGem;
			}
		}
		return 999;
	}

	#region FloorTile

	public FloorTile GetFloorTile(int floorTileId) {
		// Linear search over the cached list; returns null for an unknown id.
		return FloorTileList.FirstOrDefault(x=>x.FloorTileId==floorTileId);
	}

	public ITableQuery<FloorTile> GetFloorTileTable()
	{
		return Connection.Table<FloorTile>();
	}

	public List<FloorTile> GetFloorTileListByBoutiqueId(int boutiqueId) {
		// Runs against the database on every call instead of using FloorTileList, and returns
		// tiles sorted by tile_order.
		string cmd = "SELECT * FROM floor_tile WHERE boutique_id = ? ORDER BY tile_order ASC";
		return Connection.Query<FloorTile>(cmd, boutiqueId);
	}
	
	public IList<FloorTile> FloorTileList
	{
		get
		{
			if (_floorTileList == null)
			{
				_floorTileList = new List<FloorTile>(GetFloorTileTable());
			}
			return _floorTileList;
		}
	}
	#endregion
	
	#region UserFloorTileInventory
	/// <summary>
	/// Never returns null: when the cached list has no row for the tile, a new row with quantity 0
	/// is made, Create is called on it, and it is added to the cache so the next call finds it.
	/// </summary>
	public UserFloorTileInventory GetUserFloorTileInventory(int floorTileId)
	{
		UserFloorTileInventory ufti = UserFloorTileInventoryList.FirstOrDefault(x => x.FloorTileId == floorTileId);
		if (ufti == null)
		{
			ufti = new UserFloorTileInventory() { FloorTileId = floorTileId, Quantity = 0 };
			ufti.Create();
			UserFloorTileInventoryList.Add(ufti);
		}
		
		return ufti;
	}


	private ITableQuery<UserFloorTileInventory> GetUserFloorTileInventoryTable()
	{
		return Connection.Table<UserFloorTileInventory>();
	}

	private IList<UserFloorTileInventory> UserFloorTileInventoryList
	{
		get
		{
			if (_userFloorTileInventoryList == null)
			{
				_userFloorTileInventoryList = new List<UserFloorTileInventory>(GetUserFloorTileInventoryTable());
			}
			
			return _userFloorTileInventoryList;
		}
	}
	#endregion

	#region FurnitureType
	public FurnitureType GetFurnitureType(int furnitureTypeId)
	{
		return FurnitureTypeList.FirstOrDefault(x=>x.FurnitureTypeId==furnitureTypeId);
	}
	public ITableQuery<FurnitureType> GetFurnitureTypeTable()
	{
		return Connection.Table<FurnitureType>();
	}
	public IList<FurnitureType> FurnitureTypeList
	{
		get
		{
			if (_furnitureTypeList == null)
			{
				// Unlike the other cached lists, this one is filled through ToList, with the same
				// load-once effect.
				_furnitureTypeList = GetFurnitureTypeTable().ToList();
			}
			return _furnitureTypeList;
		}
	}
	#endregion

	#region Contest
	public SQLite.ITableQuery<Contest> GetContestTable()
	{
		return Connection.Table<Contest>();
	}
	public SQLite.ITableQuery<UserContest> GetUserContestTable()
	{
		return Connection.Table<UserContest>();
	}
	public List<Contest> GetContestbyQuery(string query)
	{
		// The query string is run exactly as the caller passes it.
		return Connection.Query<Contest>(query);
	}

	public Contest GetContest(int contestId)
	{
		// Queries the table on every call; contests are not cached.
		return GetContestTable().Where(x => x.ContestId == contestId).FirstOrDefault();
	}
	#endregion
	
	#region Utility
	public bool HasProductInSlot(int productId)
	{
		// Because of the short-circuit, GetSlot is only called for slots holding the product; the
		// result is true when at least one of those slots belongs to the current boutique.
		return UserSlotList.Count(x => x.ProductId == productId && GetSlot(x.SlotId).BoutiqueId == GameController.Instance.CurrentBoutiqueId) > 0;
	}
	#endregion

	#region VIP 

	public bool IsVIPLevelReached(VIPLevelConfig config)
	{
		// A config counts as reached when its level is at or below the user's current VIP level.
		return config.VipLevel <= CurrentVIPLevelConfig.VipLevel;
	}

	public int getVipOrderTime(int vipLevel, int originTime) {
		// Reduces the time by the config's percentage. With originTime 600 and FasterOrderTime 10
		// the result is 600 × 0.9 = 540; 25 × 0.9 = 22.5 rounds away from zero to 23.
		int timeReduced = (int)Math.Round((originTime * ((100d - GetVIPLevelConfig(vipLevel).FasterOrderTime)/100d)), MidpointRounding.AwayFromZero);
		return timeReduced;
	}
	public int getVipIapBonus(int vipLevel, int originGem) {
		// Increases the amount by the config's percentage: 50 gems with IAPCurrencyBought 25 gives
		// 62.5, which rounds to 63.
		int delta = (int)Math.Round((originGem * ((100d + GetVIPLevelConfig(vipLevel).IAPCurrencyBought)/100d)), MidpointRounding.AwayFromZero);
		return delta;
	}
	public int getDesignCost(int vipLevel, int originCost) {
		// Percentage discount on the cost, rounded away from zero.
		return (int)Math.Round(originCost * ((100d - GetVIPLevelConfig(vipLevel).DesignPrice)/100d), MidpointRounding.AwayFromZero);
	}
	public int getLookItemCost(int vipLevel, int originCost) {
		return (int)Math.Round(originCost * ((100d - GetVIPLevelConfig(vipLevel).LookItemPrices)/100d), MidpointRounding.AwayFromZero);
	}
	public int cleaupCoinsBonus(int vipLevel, int originBonus) {
		return (int)Math.Round(originBonus * ((100d + GetVIPLevelConfig(vipLevel).CleanupBonus)/100d), MidpointRounding.AwayFromZero);;
	}

	public float getVipAssistTime(int vipLevel, float originTime) {
		// Not rounded, unlike the other VIP helpers, so the reduced time keeps its fraction.
		float finalTime = (float)(originTime * ((100d - GetVIPLevelConfig(vipLevel).FasterAssist)/100d));
		return finalTime;
	}

	public int getVipAssistCap(int vipLevel, int originCap) {
		int finalCap = (int)Math.Round(originCap * ((100d + GetVIPLevelConfig(vipLevel).MoreAssist)/100d), MidpointRounding.AwayFromZero);
		return finalCap;
	}

	/// <summary>
	/// Rolls a random reward between 0 and the factors times a base that grows with user level: 10
	/// + 80 × level / 60, so level 30 gives 50 and level 60 gives 90. When AssistTask is set, the
	/// roll is multiplied by 0, so that branch ends at the minimum of 1.
	/// </summary>
	public int assistCoinsBonus(OmgCharacter c)
	{
		float baseRatioAtStart = 10f;
		float baseRatio = 80f;
		int originReward;
		
		if (c.AssistTask)
		{
			originReward = (int)Math.Round(0 * UnityEngine.Random.Range(0f, c.AssistMode.OccasionRewardfactor * c.RewardFactor * (baseRatioAtStart + baseRatio * UserData.UserLevel / 60f)), MidpointRounding.AwayFromZero);
		}
		else
		{
			originReward = (int)Math.Round(UnityEngine.Random.Range(0f, c.AssistMode.OccasionRewardfactor * c.RewardFactor * (baseRatioAtStart + baseRatio * UserData.UserLevel / 60f)), MidpointRounding.AwayFromZero);}
		
		// Any roll that rounds to 0 becomes 1, so each assist pays at least one coin.
		if (originReward > 0) { return originReward; }
		return 1;
	}

	public int assistGemBonus(OmgCharacter c)
	{
		float baseRatio = 0.3f;
		float baseRatioAtMaxLevel = 1.2f;
		// Same shape as the coin roll with base 0.3 + 1.2 × level / 60; level 30 gives 0.9 before
		// the character's factors.
		int originReward = (int)Math.Round(UnityEngine.Random.Range(0f, c.AssistMode.OccasionRewardfactor * c.RewardFactor * (baseRatio + baseRatioAtMaxLevel * UserData.UserLevel / 60f)), MidpointRounding.AwayFromZero);
		
		if (originReward > 0) { return originReward; }
		return 1;
	}

	public int assistXPBonus(OmgCharacter c)
	{
		float baseRatio = 2f;
		float baseRatioAtMaxLevel = 10f;
		int originReward = (int)Math.Round(UnityEngine.Random.Range(0f, c.AssistMode.OccasionRewardfactor * c.RewardFactor * (baseRatio + baseRatioAtMaxLevel * UserData.UserLevel / 60f)), MidpointRounding.AwayFromZero);
		
		if (originReward > 0) { return originReward; }
		return 1;
	}

	public int assistTicketBonus(OmgCharacter c)
	{
		float baseRatio = 0.2f;
		float baseRatioAtMaxLevel = .3f;
		// Uses only RewardFactor and leaves out the assist mode's occasion factor, with base 0.2 +
		// 0.3 × level / 60.
		int originReward = (int)Math.Round(UnityEngine.Random.Range(0f, c.RewardFactor * (baseRatio + baseRatioAtMaxLevel * UserData.UserLevel / 60f)), MidpointRounding.AwayFromZero);
		
		if (originReward > 0) { return originReward; }
		return 1;
	}

	public int soldBonus(int vipLevel, int originBonus) {
		// Increases the bonus by the VIP SoldBonus percentage, rounded away from zero.
		int delta = (int)Math.Round(originBonus * ((100d + GetVIPLevelConfig(vipLevel).SoldBonus)/100d), MidpointRounding.AwayFromZero);
		return delta;
	}

	public int getTileWallPrice(int vipLevel, int originCost) {
		return (int)Math.Round(originCost * ((100d - GetVIPLevelConfig(vipLevel).TileWallPrices)/100d), MidpointRounding.AwayFromZero);
	}

	public int getVipFurniturePrice(int vipLevel, int originCost) {
		return (int)Math.Round(originCost * ((100d - GetVIPLevelConfig(vipLevel).FurniturePrices)/100d), MidpointRounding.AwayFromZero);
	}

	public int getVipQuestXP(int vipLevel, int originQuestXP) {
		return (int)Math.Round(originQuestXP * ((100d + GetVIPLevelConfig(vipLevel).QuestReward_XP)/100d), MidpointRounding.AwayFromZero);
	}

	public int getVipUpgradeCapacityCost(int vipLevel, int originCost) {
		return (int)Math.Round(originCost * ((100d - GetVIPLevelConfig(vipLevel).RackTableCapacityPrices)/100d), MidpointRounding.AwayFromZero);
	}
	#endregion

	#region UserConfig
	/// <summary>
	/// Returns null when there is no connection; the two config methods below treat that as no
	/// table.
	/// </summary>
	public ITableQuery<UserConfig> GetUserConfigTable()
	{
		if (Connection != null)
		{
			return Connection.Table<UserConfig>();
		}
		return null;
	}

	/// <summary>
	/// Returns an empty string when the key is missing or there is no connection.
	/// </summary>
	public string GetUserConfigValue(string key)
	{
		string value = string.Empty;
		
		var t = GetUserConfigTable();
		if (t == null) { return string.Empty; }
		
		var config = t.FirstOrDefault(x => x.Key == key);
		if (config != null)
		{
			value = config.Value;
		}
		
		return value;
	}
	
	/// <summary>
	/// Updates the existing row or makes a new one for the key, then saves it; does nothing without
	/// a connection.
	/// </summary>
	public void SetUserConfig(string key, string value)
	{
		var t = GetUserConfigTable();
		if (t == null) { return; }
		
		var config = t.FirstOrDefault(x => x.Key == key);
		if (config == null)
		{
			config = new UserConfig() {Key = key};
		}
		
		config.Value = value;
		config.Save();
	}
	#endregion

	private ITableQuery<CountryBundleLevel> GetCountryBundleLevelTable()
	{
		return Connection.Table<CountryBundleLevel>();
	}

	#region ExpandBoutique
	private ITableQuery<ExpandBoutique> GetExpandBoutiqueTable()
	{
		return Connection.Table<ExpandBoutique>();
	}

	public IDictionary<int, ExpandBoutique> ExpandBoutiqueList
	{
		get
		{
			if (_ExpandBoutiqueList == null)
			{
				// Keyed by ExpandBoutiqueId, loaded once.
				_ExpandBoutiqueList = GetExpandBoutiqueTable().ToDictionary(x=>x.ExpandBoutiqueId);
			}
			
			return _ExpandBoutiqueList;
		}
	}
	
	public List<ExpandBoutique> GetExpandBoutiqueByBoutiqueId(int boutiqueId)
	{
		// Sorted by BoutiqueLevel ascending, so the last entry is the highest level for the
		// boutique.
		return ExpandBoutiqueList.Select(x => x.Value).Where(x => x.BoutiqueId == boutiqueId).OrderBy(x => x.BoutiqueLevel).ToList();
	}

	public ExpandBoutique GetExpandBoutique(int boutiqueId, int boutiqueLevel)
	{
		var matches = ExpandBoutiqueList.Where(x=> x.Value.BoutiqueId == boutiqueId && x.Value.BoutiqueLevel == boutiqueLevel);
		var eb = matches.FirstOrDefault();
		if (!eb.IsTNull()) { return eb.Value; }
		return null;
	}

	/// <summary>
	/// False when the boutique has no expansion rows or the user's boutique is already at the
	/// highest listed level.
	/// </summary>
	public bool HasNextExpandBoutiqueLevel(int boutiqueId)
	{
		var ub = GetUserBoutiqueByBoutiqueId(boutiqueId);
		var data = GetExpandBoutiqueByBoutiqueId(boutiqueId);
		if (data == null || data.Count == 0) { return false; }
		
		var last = data.Last();
		if (last.BoutiqueLevel == ub.BoutiqueLevel) { return false; }
		
		return true;
	}
	
	public ExpandBoutique GetNextLevelBoutiqueByBoutiqueId(int boutiqueId)
	{
		ExpandBoutique expandBoutique = null;
		
		if (HasNextExpandBoutiqueLevel(boutiqueId))
		{
			var ub = GetUserBoutiqueByBoutiqueId(boutiqueId);
			var expandBoutiques = GetExpandBoutiqueByBoutiqueId(boutiqueId);
			
			// The next level is the user's current level + 1; the result stays null when no row
			// has that exact level.
			expandBoutique = expandBoutiques.Where(x => x.BoutiqueLevel == ub.BoutiqueLevel + 1).FirstOrDefault();
		}
		
		return expandBoutique;
	}
	
	public ExpandBoutique GetMaxLevelBoutiqueByBoutiqueId(int boutiqueId)
	{
		ExpandBoutique expandBoutique = null;
		
		var expandBoutiques = GetExpandBoutiqueByBoutiqueId(boutiqueId);
		// Highest level for the boutique, or null when it has no rows.
		expandBoutique = expandBoutiques.LastOrDefault();

		return expandBoutique;
	}

	public bool HasExpandBoutiqueUnlocked(ExpandBoutique eb)
	{
		if (eb == null) { return false; }
		
		// Unlocked once the user's level is at or above the expansion's UnlockLevel.
		if (UserData.UserLevel >= eb.UnlockLevel)
		{
			return true;
		}
		
		return false;
	}

	public int GetCountryCodeBundleLevel(string countryCode)
	{
		// HideAssetLevel is the default when the country code has no row in the table.
		var bundleAhead = HideAssetLevel;
		var cCodeMatch = GetCountryBundleLevelTable().Where (x => x.CountryCode == countryCode).FirstOrDefault ();
		if (cCodeMatch != null) 
		{
			bundleAhead = cCodeMatch.BundleLevelAhead;	
		}
		return bundleAhead;
	}
	#endregion
	#region Timer
	public float GameTime { get; private set; }

	/// <summary>
	/// Turns customers per minute into seconds between spawns: 2 per minute gives 30 seconds. A
	/// rate of 0 gives infinity, so after the first spawn the interval check never passes.
	/// </summary>
	private float _getSpawnInterval()
	{
		float avgRate = GetLevelConfig(UserData.UserLevel).CustomersPerMinute;
		return (60f / avgRate);
	}

	/// <summary>
	/// Online selling runs every 180 seconds of game time.
	/// </summary>
	public float GetOnlineSellTimeInterval() { return 180; }

	public bool IsInitedGameTime { get; private set; }

	public void GameTick(float currentGameTime)
	{
		// Captured before the flag is set so the rest of the method can tell the first tick apart.
		bool iInd = IsInitedGameTime;
		GameTime = currentGameTime;

		if (!iInd) {
			GameController.Instance.Log("Inited GameTime: " + GameTime);
			IsInitedGameTime = true;
		}


		
		// At most one customer is added per tick, even if several intervals have passed since the
		// last spawn.
		if (!LastCustomerSpawnTime.HasValue || GameTime - LastCustomerSpawnTime.Value >= _getSpawnInterval())
		{
			LastCustomerSpawnTime = GameTime;
			GameController.Instance.AddCustomer();
		}
		
		// On the first tick this only records the time, so OnlineRemoveAsset first runs on a later
		// tick once 180 seconds have passed. It is given the interval length.
		if (!LastOnlineSellTime.HasValue || GameTime - LastOnlineSellTime.Value >= GetOnlineSellTimeInterval())
		{
			LastOnlineSellTime = GameTime;
			if (iInd) {
				GameController.Instance.FurnitureService.OnlineRemoveAsset(GetOnlineSellTimeInterval());
			}
			
		}
		
		UpdateBoosterTimer();
	}

	public bool RewardedVideoAvailble
	{
		get{
			// The setter raises PropertyChanged on every assignment, even when the value does not
			// change.
			return _RewardedVideoAvailble;
		}
		set{
			_RewardedVideoAvailble = value;
			this.RaisePropertyChanged("RewardedVideoAvailble", PropertyChanged);
		}
	}

	public int GlobalVideoLimitToday
	{
		get
		{
			// -1 marks the value as not yet read; the first read loads it from Preferences under
			// the key as written. Each set writes and saves Preferences immediately.
			if (_GlobalVideoLimitToday == -1) {
				_GlobalVideoLimitToday = Preferences.Instance.GetInt ("GlobalVideoLimitTody");
			}
			return _GlobalVideoLimitToday;
		}
		set
		{
			_GlobalVideoLimitToday = value;
			Preferences.Instance.SetInt ("GlobalVideoLimitTody", value);
			Preferences.Instance.Save ();
		}
	}

	public int SoldOutBoosterRemainTime {
		get {return _SoldOutBoosterRemainTime; }
		set
		{
			// Skipping equal values means the per-tick updates from UpdateBoosterTimer only notify
			// when the whole-second value changes.
			if (_SoldOutBoosterRemainTime == value) { return; }
			_SoldOutBoosterRemainTime = value;
			this.RaisePropertyChanged("SoldOutBoosterRemainTime", PropertyChanged);
		}
	}

	public int TipsBoosterRemainTime {
		get { return _TipsBoosterRemainTime; }
		set
		{
			if (_TipsBoosterRemainTime == value) { return; }
			_TipsBoosterRemainTime = value;
			this.RaisePropertyChanged("TipsBoosterRemainTime", PropertyChanged);
		}
	}

	public float TipsBoosterTime
	{
		get
		{
			// -1 means not yet loaded. The stored value is the game time at which the booster
			// ends, and each set persists it.
			if (_TipsBoosterTime == -1)
			{
				_TipsBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.TipsBoosterTime);
			}
			return _TipsBoosterTime;
		}
		set
		{
			_TipsBoosterTime = value;
			UserConfigService.Instance.SetFloat(UserConfigKey.TipsBoosterTime, value);
		}
	}

	public float SoldOutBoosterTime
	{
		get
		{
			if (_SoldOutBoosterTime == -1)
			{
				_SoldOutBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.SoldOutBoosterTime);
			}
			return _SoldOutBoosterTime;
		}
		set
		{
			_SoldOutBoosterTime = value;
			UserConfigService.Instance.SetFloat(UserConfigKey.SoldOutBoosterTime, value);
		}
	}

	public float UnuseSoldOutBoosterTime
	{
		get
		{
			// Total of all sold-out booster time ever added; AddSoldOutBoosterTime only adds to
			// it.
			if (_UnuseSoldOutBoosterTime == -1)
			{
				_UnuseSoldOutBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.UnuseSoldOutBoosterTime);
			}
			return _UnuseSoldOutBoosterTime;
		}
		set
		{
			_UnuseSoldOutBoosterTime = value;
			UserConfigService.Instance.SetFloat(UserConfigKey.UnuseSoldOutBoosterTime, value);
		}
	}

	public void UpdateBoosterTimer()
	{
		// Remaining seconds are the end time minus now, truncated and clamped at 0. An end of
		// 1000.7 at GameTime 900.2 gives 100.5, which shows as 100.
		TipsBoosterRemainTime = (int)Math.Max(0, (int)(TipsBoosterTime - GameTime));
		SoldOutBoosterRemainTime = (int)Math.Max(0, (int)(SoldOutBoosterTime - GameTime));
	}

	public void AddTipsBoosterTime(float time)
	{
		// An expired booster restarts from now; an active one is extended. Adding 30 at time 100
		// turns an old end of 50 into 130, and an end of 150 into 180.
		if (TipsBoosterTime <= GameTime)
		{
			TipsBoosterTime = GameTime + time;
		}
		else
		{
			TipsBoosterTime += time;
		}
	}

	public void AddSoldOutBoosterTime(float time)
	{
		if (SoldOutBoosterTime <= GameTime)
		{
			SoldOutBoosterTime = GameTime + time;
		}
		else
		{
			SoldOutBoosterTime += time;
		}

		UnuseSoldOutBoosterTime += time;
	}

	public void SaveGameTime()
	{
		UserData.GameTime = GameTime;
		// Records the game time together with the sign-out moment in UTC, then saves both in one
		// call.
		UserData.SignOutTime = UnbiasedTime.Instance.Now(true).ToUniversalTime();
		UserData.Save();
	}

	/// <summary>
	/// Sets GameTime to the given time and adds the offline seconds to the persisted running total
	/// of boutique offline time.
	/// </summary>
	public void OfflineGameCalculations(float time, float offlineSeconds)
	{
		GameTime = time;
		float boutiqueOfflineTime = UserConfigService.Instance.GetFloat(UserConfigKey.user_boutique_offline);
		UserConfigService.Instance.SetFloat(UserConfigKey.user_boutique_offline, boutiqueOfflineTime + offlineSeconds);

		// Iterates over a copy, so changes that UpdateSlotState makes to UserSlotList do not break
		// the loop.
		foreach (UserSlot us in UserSlotList.ToArray())
		{
			UpdateSlotState(us);
		}

	}
	#endregion Timer

	#region Slideshow
	public List<Slide> GetSlideListBySlideshowId(int sid)
	{
		// Each slideshow is queried once and cached by id, including an empty result.
		if (!_slideShowDictionary.ContainsKey(sid)) 
		{
			_slideShowDictionary[sid] = GetSlideFromDBBySlideshowId(sid);
		}
		return _slideShowDictionary[sid];
	}

	private List<Slide> GetSlideFromDBBySlideshowId(int sid) {
		string cmd = "SELECT * FROM slide WHERE slideshow_id = ? ORDER BY `order` ASC";
		// Slides come back sorted by their order column.
		return Connection.Query<Slide>(cmd, sid);
	}

	//add a slideshow List for CrossPromo
	public void AddSlideListForCrossPromo(int sid, List<Slide> l)
	{
		// Only negative ids are stored; any other id is ignored without notice.
		if (sid < 0) 
		{
			_slideShowDictionary[sid] = l;
		}
	}
	#endregion Slideshow

	#region Quest

	public ITableQuery<Quest> GetQuestTable()
	{
		return Connection.Table<Quest>();
	}
	
	private Dictionary<int, Quest> QuestDictionary
	{
		get
		{
			if (_questDictionary == null)
			{
				// Keyed by QuestId and loaded once; duplicate ids would make ToDictionary throw.
				_questDictionary = GetQuestTable().ToDictionary(x=>x.QuestId);
			}
			return _questDictionary;
		}
	}
	
	public Quest GetQuest(int questId)
	{
		// Returns null for an unknown quest id instead of throwing.
		return !QuestDictionary.ContainsKey(questId)?null:QuestDictionary[questId];
	}
	
	public bool HasQuest(int questId)
	{
		return QuestDictionary.ContainsKey(questId);
	}
	

	#endregion
	
	#region Task
	
	public ITableQuery<Task> GetTaskTable()
	{
		return Connection.Table<Task>();
	}
	
	private Dictionary<int, Task> TaskDictionary
	{
		get
		{
			if (_taskDictionary == null)
			{
				// Keyed by TaskId and loaded once, in the same way as the quest dictionary.
				_taskDictionary = GetTaskTable().ToDictionary(x=>x.TaskId);
			}
			
			return _taskDictionary;
		}
	}
	
	public Task GetTask(int taskId)
	{
		return !TaskDictionary.ContainsKey(taskId)?null:TaskDictionary[taskId];
	}
	
	public bool HasTask(int taskId)
	{
		return TaskDictionary.ContainsKey(taskId);
	}
	
	#endregion
	
	#region QuestPrerequisite

	public ITableQuery<QuestPrerequisite> GetQuestPrerequisiteTable()
	{
		return Connection.Table<QuestPrerequisite>();
	}

	#endregion
}
