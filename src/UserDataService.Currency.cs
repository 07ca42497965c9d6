/*
 * Keeps the player's saved progress and the game's config tables, reading both through the SQLite
 * Connection. UserData loads the first UserData row once and caches it. Every XP, VIP, coin, gem,
 * key and ticket change edits that cached object and then calls Save. Config lists (levels, VIP
 * levels, categories, brands, manufacturers, furniture level limits) and the per-product records
 * are read on first access and kept in backing fields, so later reads reuse them. Coin and gem
 * changes also send a Tenjin event and append a CSV line to a transaction log after the new
 * balance is saved.
 */
using Cirrious.CrossCore;
using EvdaFen.Data;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

public partial class UserDataService : IDataAccessObject
{
	/// <summary>
	/// Clears the purchase flag and saves the slot before UpdateSlotState runs. It then raises the
	/// total bought count and the counter for the slot's boutique; a BoutiqueId outside 1–6 raises
	/// only the total.
	/// </summary>
	public void UnlockSlot(UserSlot userSlot)
	{
		userSlot.RequiresPurchasing = false;
		userSlot.Save<UserSlot>();
		UpdateSlotState(userSlot);
		this.UserStatLogger.TotalBoughtSlot++;
		if (userSlot.Slot.BoutiqueId == 1)
		{
			this.UserStatLogger.SlotsBoutique1++;
		}
		if (userSlot.Slot.BoutiqueId == 2)
		{
			this.UserStatLogger.SlotsBoutique2++;
		}
		if (userSlot.Slot.BoutiqueId == 3)
		{
			this.UserStatLogger.SlotsBoutique3++;
		}
		if (userSlot.Slot.BoutiqueId == 4)
		{
			this.UserStatLogger.SlotsBoutique4++;
		}
		if (userSlot.Slot.BoutiqueId == 5)
		{
			this.UserStatLogger.SlotsBoutique5++;
		}
		if (userSlot.Slot.BoutiqueId == 6)
		{
			this.UserStatLogger.SlotsBoutique6++;
		}
		OmgGoogleAnalyticsService.Instance.LogRetentionModel("UnlockSlot");
	}

	/// <summary>
	/// Inserts a UserProduct row whose FirstRackTime of 0 marks it as never stocked, then caches it
	/// under AssetId. Dictionary.Add throws if AssetId is already a key, and by then the row has
	/// been inserted.
	/// </summary>
	public void CreateUserAsset(int AssetId, float firstOrderTime)
	{
		UserProduct userProduct = new UserProduct
		{
			ProductId = AssetId,
			FirstOrderTime = firstOrderTime,
			FirstRackTime = 0f
		};
		userProduct.Create<UserProduct>();
		this.UserAssetDict.Add(AssetId, userProduct);
	}

	/// <summary>
	/// Returns null when the player has no record for assetId, because TryGetValue leaves result at
	/// its default.
	/// </summary>
	public UserProduct GetUserAsset(int assetId)
	{
		UserProduct result = null;
		this.UserAssetDict.TryGetValue(assetId, out result);
		return result;
	}

	private ITableQuery<UserProduct> GetUserAssetTable()
	{
		return this.Connection.Table<UserProduct>();
	}

	public IDictionary<int, UserProduct> UserAssetDict
	{
		get
		{
			if (this._UserAssetDict == null)
			{
				// Built once from the whole UserProduct table. Do runs CheckUserProduct on each
				// row as it is read, and the rows are then keyed by ProductId; ToDictionary throws
				// if two rows share a ProductId.
				this._UserAssetDict = (from x in this.GetUserAssetTable().Do(delegate(UserProduct x)
				{
					this.CheckUserProduct(x);
				})
				select x).ToDictionary((UserProduct x) => x.ProductId);
			}
			return this._UserAssetDict;
		}
	}

	/// <summary>
	/// Only positive ProductIds are checked. A row whose product no longer resolves through
	/// GetProduct is deleted from the database.
	/// </summary>
	private void CheckUserProduct(UserProduct userProduct)
	{
		if (userProduct.ProductId > 0)
		{
			Product product = this.GetProduct(userProduct.ProductId);
			if (product == null)
			{
				userProduct.Remove<UserProduct>();
			}
		}
	}

	/// <summary>
	/// Writes GameTime only on the first stocking, so later calls keep the earliest time. If
	/// GameTime is exactly 0, the write leaves the record reading as never stocked.
	/// </summary>
	public void UpdateFirstStockTime(int assetId)
	{
		UserProduct userAsset = this.GetUserAsset(assetId);
		if (userAsset == null)
		{
			Debug.LogError("userAsset is null. Should not happen.");
			return;
		}
		if (userAsset.FirstRackTime == 0f)
		{
			userAsset.FirstRackTime = this.GameTime;
			userAsset.Update<UserProduct>();
		}
	}

	/// <summary>
	/// False both for an asset with no record and for one whose FirstRackTime is still the 0
	/// sentinel.
	/// </summary>
	public bool HasStockedBefore(int assetId)
	{
		UserProduct userAsset = this.GetUserAsset(assetId);
		return userAsset != null && userAsset.FirstRackTime != 0f;
	}

	private UserData GetUserData()
	{
		// Expects the UserData table to hold a row and uses only the first one.
		return this.Connection.Table<UserData>().First<UserData>();
	}

	/// <summary>
	/// Every method here that changes the player's data works on this single cached instance and
	/// persists it with Save.
	/// </summary>
	public UserData UserData
	{
		get
		{
			if (this._UserData == null)
			{
				this._UserData = this.GetUserData();
			}
			return this._UserData;
		}
	}

	public bool IsAssetTagInfoUnlocked
	{
		get
		{
			// Level 4 is a fixed threshold here, while the contest check reads ContestUnlockLevel.
			return this.UserData.UserLevel >= 4;
		}
	}

	public bool IsContestUnlocked
	{
		get
		{
			return this.UserData.UserLevel >= this.ContestUnlockLevel;
		}
	}

	/// <summary>
	/// Applies the XP first, including any level-ups and their rewards, and only then logs the
	/// xp_in transaction with the caller's context.
	/// </summary>
	public void EarnXp(int xpGainAmount, StatisticsService.TransactionSubType subType, StatisticsService.TransactionSubSubType subSubType, int assetId = 0, string assetName = "", int qty = 0, string location = "")
	{
		this.EarnXp(xpGainAmount);
		Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.xp_in, subType, subSubType, xpGainAmount, assetId, assetName, qty, location);
	}

	/// <summary>
	/// Adds XP, then levels up while XP meets the current level's RequireXp, carrying the remainder
	/// over. Example: at level 3 with RequireXp 100 and 90 XP, earning 250 gives 340, then level 4
	/// with 240 left; if level 4 needs 200, the result is level 5 with 40. A LevelConfig must exist
	/// for the current level, or reading RequireXp throws.
	/// </summary>
	public void EarnXp(int amount)
	{
		this.UserData.UserXp += amount;
		LevelConfig levelConfig = this.GetLevelConfig(this.UserData.UserLevel);
		while (this.UserData.UserXp >= levelConfig.RequireXp)
		{
			int userLevel = this.UserData.UserLevel;
			LevelConfig levelConfig2 = this.GetLevelConfig(this.UserData.UserLevel + 1);
			// Stops at the last configured level or at CurrentMaxLevelCap. XP is pinned to exactly
			// the current requirement, so the surplus is discarded and the bar stays full.
			if (levelConfig2 == null || this.UserData.UserLevel == CurrentMaxLevelCap)
			{
				this.UserData.UserXp = levelConfig.RequireXp;
				break;
			}
			// Subtracts the requirement of the level being left before the level increases, so the
			// carry-over is measured against the old level.
			this.UserData.UserXp -= levelConfig.RequireXp;
			UserData userData = this.UserData;
			int newUserLevel = userData.UserLevel = userData.UserLevel + 1;
			// Rewards come from the config of the level just reached. EarnCoin and EarnGem save
			// UserData themselves partway through the loop.
			if (levelConfig2.RewardCoin > 0)
			{
				this.EarnCoin(levelConfig2.RewardCoin, TransactionPlace.LEVEL_UP);
				Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.level_up, StatisticsService.TransactionSubSubType.none, levelConfig2.RewardCoin, 0, string.Empty, 0, string.Empty);
				OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("LevelUp", this.UserData.UserLevel, levelConfig2.RewardCoin);
			}
			if (levelConfig2.RewardGem > 0)
			{
				this.EarnGem(levelConfig2.RewardGem, TransactionPlace.LEVEL_UP);
				Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.level_up, StatisticsService.TransactionSubSubType.none, levelConfig2.RewardGem, 0, string.Empty, 0, string.Empty);
				OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("LevelUp", this.UserData.UserLevel, levelConfig2.RewardGem);
			}
			int count = this.UserSlotList.Count + 1;
			// Creates any slots granted by the new level.
			this.CreateUserSlotsByLevel(this.UserData.UserLevel);
			Mvx.Resolve<StatisticsService>().LogLevelUp();
			// Reloads the requirement for the new level so the while condition tests the next
			// threshold.
			levelConfig = this.GetLevelConfig(this.UserData.UserLevel);
			// Closes the timing interval named after the level just left; the matching interval
			// for the new level opens below.
			OmgGoogleAnalyticsService.Instance.FinishTimingInterval(string.Format("Level_{0}", userLevel), this.GameTime, false);
			if (levelConfig2 != null)
			{
				GameController.Instance.OmgGooglePlayGameServices.UnlockLevelUpAchievement(newUserLevel);
				OmgGoogleAnalyticsService.Instance.StartTimingInterval(string.Format("Level_{0}", levelConfig2.UserLevel), this.GameTime, false);
			}
			// Sends the new level to the remote user profile as a string.
			DynamoDBService.MyUserProfile.user_level = newUserLevel.ToString();
			DynamoDBService.UpdateUserLevel();
			OmgGoogleAnalyticsService.Instance.LogTimingInterval("LevelUp", string.Format("Level_{0}", userLevel), string.Format("Level_{0}", userLevel), false);
			OmgGoogleAnalyticsService.Instance.LogRetentionModel("Level_Reach");
			// The callback fires once per level gained, so a large XP gain can raise it several
			// times in one call.
			if (this.OnLevelUpAction != null)
			{
				this.OnLevelUpAction(this.UserData.UserLevel);
			}
		}
		// A single save covers the final XP and level after all level-ups.
		this.UserData.Save<UserData>();
	}

	/// <summary>
	/// Adds points and looks up the VIP config they reach. The stored VIP level only rises, so a
	/// negative amount lowers points but never the level. Max keys and VIP content are refreshed on
	/// every call, and the log line is written only for positive amounts.
	/// </summary>
	public void EarnVIP_Pt(int amount, TransactionPlace transactionPlace = TransactionPlace.IAP)
	{
		this.UserData.UserVIP_Pt += amount;
		VIPLevelConfig vipLevelConfigByPoint = this.GetVIP_LevelConfigByPoint(this.UserData.UserVIP_Pt);
		if (this.CurrentVIPLevelConfig.VipLevel < vipLevelConfigByPoint.VipLevel)
		{
			this.UserData.UserVIP_Level = vipLevelConfigByPoint.VipLevel;
			OmgGoogleAnalyticsService.Instance.LogRetentionModel("VIP_Reach");
			OmgGoogleAnalyticsService.Instance.LogEventLevel("VIP_Levelup", "VIP_LEVEL_" + vipLevelConfigByPoint.VipLevel);
			TenjinService.SendEvent("VIP_Levelup", this.UserData.UserVIP_Level);
		}
		this.UpdateUserMaxKeys();
		this.CheckAndUnlockVIPContents();
		this.UserData.Save<UserData>();
		if (amount > 0)
		{
			AppDelegate.VipPointLog.LogToTransactionFile(string.Join(",", new string[]
			{
				amount.ToString(),
				transactionPlace.ToString(),
				this.UserData.UserVIP_Pt.ToString(),
				this.CurrentVIPLevelConfig.VipLevel.ToString()
			}), true);
		}
	}

	public void UpdateUserMaxKeys()
	{
		// Sets only the cap; the current key count is not reduced here, and EarnKey is where the
		// cap is enforced.
		this.UserData.UserMaxKey = this.BASE_MAX_KEY + this.CurrentVIPLevelConfig.UserExtraMaxKeys;
	}

	/// <summary>
	/// Unlike BuyCoin, this also adds the amount to TotalProfitCoins. The event name joins the enum
	/// name and level, for example "coin_in_LEVEL_UP_lv5".
	/// </summary>
	public void EarnCoin(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		this.UserData.UserCoin += amount;
		this.UserStatLogger.TotalProfitCoins += amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("coin_in_" + tp + "_lv" + this.UserData.UserLevel, amount);
		// The CSV line is type, direction, amount, place and the balance after the change.
		AppDelegate.CoinLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"coin",
			"in",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserCoin.ToString()
		}), true);
	}

	/// <summary>
	/// Unlike BuyGem, this also adds the amount to TotalProfitGem.
	/// </summary>
	public void EarnGem(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		this.UserData.UserGem += amount;
		this.UserStatLogger.TotalProfitGem += amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("gem_in_" + tp + "_lv" + this.UserData.UserLevel, amount);
		AppDelegate.GemLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"gem",
			"in",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserGem.ToString()
		}), true);
	}

	/// <summary>
	/// Same as EarnCoin except that purchased coins are not counted in the profit statistics.
	/// </summary>
	public void BuyCoin(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		this.UserData.UserCoin += amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("coin_in_" + tp + "_lv" + this.UserData.UserLevel, amount);
		AppDelegate.CoinLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"coin",
			"in",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserCoin.ToString()
		}), true);
	}

	/// <summary>
	/// Same as EarnGem except that purchased gems are not counted in the profit statistics.
	/// </summary>
	public void BuyGem(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		this.UserData.UserGem += amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("gem_in_" + tp + "_lv" + this.UserData.UserLevel, amount);
		AppDelegate.GemLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"gem",
			"in",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserGem.ToString()
		}), true);
	}

	[Obsolete("Use GameController.SpendCurrency instead")]
	public void SpendCoin(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		// No balance check is made here, so the balance can drop below zero unless CanSpendCoin
		// was checked first.
		this.UserData.UserCoin -= amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("coin_out_" + tp + "_lv" + this.UserData.UserLevel, amount);
		AppDelegate.CoinLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"coin",
			"out",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserCoin.ToString()
		}), true);
	}

	[Obsolete("Use GameController.SpendCurrency instead")]
	public void SpendGem(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		// No balance check is made here, so the balance can drop below zero unless CanSpendGem was
		// checked first.
		this.UserData.UserGem -= amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("gem_out_" + tp + "_lv" + this.UserData.UserLevel, amount);
		AppDelegate.GemLog.LogToTransactionFile(string.Join(",", new string[]
		{
			"gem",
			"out",
			amount.ToString(),
			tp.ToString(),
			this.UserData.UserGem.ToString()
		}), true);
	}

	public bool CanSpendCoin(int amount)
	{
		// Spending the whole balance is allowed, and any zero or negative amount passes.
		return amount <= this.UserData.UserCoin;
	}

	public bool CanSpendGem(int amount)
	{
		return amount <= this.UserData.UserGem;
	}

	public bool CanSpendKey(int amount)
	{
		return amount <= this.UserData.UserKey;
	}

	public bool CanSpendTicket(int amount)
	{
		return amount <= this.UserData.UserTicket;
	}

	/// <summary>
	/// Clamps at zero and sends no analytics or log line.
	/// </summary>
	public void SpendKey(int amount)
	{
		this.UserData.UserKey -= amount;
		if (this.UserData.UserKey < 0)
		{
			this.UserData.UserKey = 0;
		}
		this.UserData.Save<UserData>();
	}

	/// <summary>
	/// Clamps at UserMaxKey, so any excess is lost. Example: a cap of 5 with 4 keys, earning 3,
	/// leaves 5.
	/// </summary>
	public void EarnKey(int amount)
	{
		this.UserData.UserKey += amount;
		if (this.UserData.UserKey > this.UserData.UserMaxKey)
		{
			this.UserData.UserKey = this.UserData.UserMaxKey;
		}
		this.UserData.Save<UserData>();
	}

	/// <summary>
	/// Tickets have no upper bound and no CSV log line.
	/// </summary>
	public void EarnTicket(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		this.UserData.UserTicket += amount;
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("ticket_in_" + tp + "_lv" + this.UserData.UserLevel, amount);
	}

	public void SpendTicket(int amount, TransactionPlace tp = TransactionPlace.NONE)
	{
		// Clamps at zero, but the event below still reports the requested amount rather than the
		// amount actually removed.
		this.UserData.UserTicket -= amount;
		if (this.UserData.UserTicket < 0)
		{
			this.UserData.UserTicket = 0;
		}
		this.UserData.Save<UserData>();
		TenjinService.SendEvent("ticket_out_" + tp + "_lv" + this.UserData.UserLevel, amount);
	}

	/// <summary>
	/// Each set raises PropertyChanged, even when the new value equals the old one.
	/// </summary>
	public SortParm SortingParm
	{
		get
		{
			return this._SortingParm;
		}
		set
		{
			this._SortingParm = value;
			this.RaisePropertyChanged(() => this.SortingParm, PropertyChanged);
		}
	}

	public FilterParm DressupFilterParm
	{
		get
		{
			return this._DressupFilterParm;
		}
		set
		{
			this._DressupFilterParm = value;
			this.RaisePropertyChanged(() => this.DressupFilterParm, PropertyChanged);
		}
	}

	public FilterParm OrderFilterParm
	{
		get
		{
			return this._OrderFilterParm;
		}
		set
		{
			this._OrderFilterParm = value;
			this.RaisePropertyChanged(() => this.OrderFilterParm, PropertyChanged);
		}
	}

	public FilterParm DecoFilterParm
	{
		get
		{
			return this._DecoFilterParm;
		}
		set
		{
			this._DecoFilterParm = value;
			this.RaisePropertyChanged(() => this.DecoFilterParm, PropertyChanged);
		}
	}

	/// <summary>
	/// Recomputed on every read from the cached level list; null if the current level has no
	/// config.
	/// </summary>
	public LevelConfig CurrentLevelConfig
	{
		get
		{
			return this.GetLevelConfig(this.UserData.UserLevel);
		}
	}

	public VIPLevelConfig CurrentVIPLevelConfig
	{
		get
		{
			return this.GetVIPLevelConfig(this.UserData.UserVIP_Level);
		}
	}

	public LevelConfig GetLevelConfig(int userLevel)
	{
		// A linear search that returns null for a level missing from the table.
		return Enumerable.FirstOrDefault<LevelConfig>(this.LevelConfigList, (LevelConfig x) => x.UserLevel == userLevel);
	}

	public VIPLevelConfig GetVIPLevelConfig(int userVIPLevel)
	{
		// When there is no exact match for a level above 0, falls back to the config with the
		// highest VipLevel, so asking for 12 with rows 0–10 returns row 10. Level 0 with no row
		// returns null.
		VIPLevelConfig vipLevelConfig = Enumerable.FirstOrDefault<VIPLevelConfig>(this.VIPLevelConfigList, (VIPLevelConfig x) => x.VipLevel == userVIPLevel);
		if (vipLevelConfig == null && userVIPLevel > 0)
		{
			vipLevelConfig = Enumerable.LastOrDefault<VIPLevelConfig>(Enumerable.OrderBy<VIPLevelConfig, int>(this.VIPLevelConfigList, (VIPLevelConfig x) => x.VipLevel));
		}
		return vipLevelConfig;
	}

	/// <summary>
	/// Walks unlocked configs in RequirePoints order and picks a config once the points reach the
	/// RequirePoints of the config before it. Example: A(0), B(100), C(250) with 150 points picks B
	/// because A's 0 is met, then C because B's 100 is met, so the result is C; 50 points gives B.
	/// With fewer than two unlocked configs, the level 0 config is returned.
	/// </summary>
	public VIPLevelConfig GetVIP_LevelConfigByPoint(int userVIPPoint)
	{
		VIPLevelConfig resultConfig = this.GetVIPLevelConfig(0);
		VIPLevelConfig previousConfig = null;
		using (IEnumerator<VIPLevelConfig> enumerator = (from x in this.VIPLevelConfigList
		where x.Unlocked == true
		orderby x.RequirePoints
		select x).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				VIPLevelConfig currentConfig = enumerator.Current;
				if (previousConfig != null && userVIPPoint >= previousConfig.RequirePoints)
				{
					resultConfig = currentConfig;
				}
				previousConfig = currentConfig;
			}
		}
		return resultConfig;
	}

	private ITableQuery<LevelConfig> GetLevelConfigTable()
	{
		return this.Connection.Table<LevelConfig>();
	}

	private ITableQuery<VIPLevelConfig> GetVIP_LevelConfigTable()
	{
		return this.Connection.Table<VIPLevelConfig>();
	}

	public IList<LevelConfig> LevelConfigList
	{
		get
		{
			if (this._LevelConfigList == null)
			{
				// Read from the table once; later edits to the table are not seen through this
				// list.
				this._LevelConfigList = new List<LevelConfig>(this.GetLevelConfigTable());
			}
			return this._LevelConfigList;
		}
	}

	public IList<VIPLevelConfig> VIPLevelConfigList
	{
		get
		{
			if (this._VIP_LevelConfigList == null)
			{
				this._VIP_LevelConfigList = new List<VIPLevelConfig>(this.GetVIP_LevelConfigTable());
			}
			return this._VIP_LevelConfigList;
		}
	}

	private ITableQuery<MetaCategory> GetMetaCategoryTable()
	{
		return this.Connection.Table<MetaCategory>();
	}

	public MetaCategory GetMetaCategory(int metaCategoryId)
	{
		MetaCategory result = null;
		return (!this.MetaCategoryList.TryGetValue(metaCategoryId, out result)) ? null : result;
	}

	public IDictionary<int, MetaCategory> MetaCategoryList
	{
		get
		{
			if (this._MetaCategoryList == null)
			{
				// Keyed by MetaCategoryId; ToDictionary throws if two rows share an id.
				this._MetaCategoryList = (from x in this.GetMetaCategoryTable().OrderBy((MetaCategory x) => x.MetaCategoryId)
				select x).ToDictionary((MetaCategory x) => x.MetaCategoryId);
			}
			return this._MetaCategoryList;
		}
	}

	private ITableQuery<Category> GetCategoryTable()
	{
		return this.Connection.Table<Category>();
	}

	public Category GetCategory(int categoryId)
	{
		Category result = null;
		return (!this.CategoryList.TryGetValue(categoryId, out result)) ? null : result;
	}

	public IDictionary<int, Category> CategoryList
	{
		get
		{
			if (this._CategoryList == null)
			{
				// Keyed by CategoryId after sorting by Order; a duplicate CategoryId makes
				// ToDictionary throw.
				this._CategoryList = (from x in this.GetCategoryTable().OrderBy((Category x) => x.Order)
				select x).ToDictionary((Category x) => x.CategoryId);
			}
			return this._CategoryList;
		}
	}

	private ITableQuery<Brand> GetBrandTable()
	{
		// Sorted by Order in the query, so BrandList keeps that order.
		return this.Connection.Table<Brand>().OrderBy((Brand x) => x.Order);
	}

	public Brand GetBrand(int brandId)
	{
		// A linear search over the cached list; null when no brand has that id.
		return (from x in this.BrandList
		where x.BrandId == brandId
		select x).FirstOrDefault<Brand>();
	}

	public IList<Brand> BrandList
	{
		get
		{
			if (this._BrandList == null)
			{
				this._BrandList = new List<Brand>(this.GetBrandTable());
			}
			return this._BrandList;
		}
	}

	private ITableQuery<Manufacturer> GetManufacturerTable()
	{
		return this.Connection.Table<Manufacturer>();
	}

	public Manufacturer GetManufacturer(int manufacturerId)
	{
		// A linear search over the cached list; null when no manufacturer has that id.
		return (from x in this.ManufacturerList
		where x.ManufacturerId == manufacturerId
		select x).FirstOrDefault<Manufacturer>();
	}

	public IList<Manufacturer> ManufacturerList
	{
		get
		{
			if (this._manufacturerList == null)
			{
				this._manufacturerList = new List<Manufacturer>(this.GetManufacturerTable());
			}
			return this._manufacturerList;
		}
	}

	public FurnitureLevelLimit GetFurnitureLevelLimit(Furniture furniture)
	{
		return this.GetFurnitureLevelLimit(furniture, this.UserData.UserLevel);
	}

	public FurnitureLevelLimit GetFurnitureLevelLimit(Furniture furniture, int userLevel)
	{
		// Prefers the row for this exact level. Otherwise it takes the furniture's row with the
		// highest UserLevel, whether that is above or below userLevel. Example: rows for levels 5
		// and 10 with userLevel 7 give the level 10 row. Null when the furniture has no rows.
		FurnitureLevelLimit furnitureLevelLimit = Enumerable.FirstOrDefault<FurnitureLevelLimit>(this.FurnitureLevelLimitList, (FurnitureLevelLimit x) => x.FurnitureId == furniture.FurnitureId && x.UserLevel == userLevel);
		if (furnitureLevelLimit == null)
		{
			using (IEnumerator<FurnitureLevelLimit> enumerator = this.FurnitureLevelLimitList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FurnitureLevelLimit current = enumerator.Current;
					// The strict greater-than keeps the first row met among rows that tie on
					// UserLevel.
					if (current.FurnitureId == furniture.FurnitureId && (furnitureLevelLimit == null || current.UserLevel > furnitureLevelLimit.UserLevel))
					{
						furnitureLevelLimit = current;
					}
				}
			}
		}
		return furnitureLevelLimit;
	}

	public bool HasFurnitureLevelLimit(Furniture furniture)
	{
		// True if any row exists for this furniture, whatever its level.
		return Enumerable.Any<FurnitureLevelLimit>(this.FurnitureLevelLimitList, (FurnitureLevelLimit x) => x.FurnitureId == furniture.FurnitureId);
	}

	private ITableQuery<FurnitureLevelLimit> GetFurnitureLevelLimitTable()
	{
		return this.Connection.Table<FurnitureLevelLimit>();
	}

	public IList<FurnitureLevelLimit> FurnitureLevelLimitList
	{
		get
		{
			if (this._FurnitureLevelLimitList == null)
			{
				this._FurnitureLevelLimitList = new List<FurnitureLevelLimit>(this.GetFurnitureLevelLimitTable());
			}
			return this._FurnitureLevelLimitList;
		}
	}

	private ITableQuery<SlideBG> GetSlideBGTable()
	{
		return this.Connection.Table<SlideBG>();
	}

	public SlideBG GetSlideBG(int slideBGId)
	{
		SlideBG result = null;
		// Returns null when slideBGId is not in SlideBGList.
		return (!this.SlideBGList.TryGetValue(slideBGId, out result)) ? null : result;
	}
}
