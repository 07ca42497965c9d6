/*
 * Reads the game's fixed tables and the player's saved rows through Connection, keeping most of
 * them in lists or dictionaries that load on first access and are then reused. Code that creates
 * or removes user boutiques, user furniture, inventory records or user slots updates both the
 * database row and the matching cached collection, so later lookups see the change. Buying
 * furniture first raises the inventory count for that furniture and then stores the placed piece.
 * Each slot's state is derived from its lock flag, its product id and how its receive time
 * compares with GameTime, and it is recomputed after every change to the slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SellaZo.Models.DB;
using EvdaFen.Data;
using UnityEngine;
using UnityExtensions;

public partial class UserDataService : IDataAccessObject
{
    // Returns true if you removed an existing userWorndItem. Return false if there was no userWornItem to begin with.
    public bool RemoveUserWornItem(int itemId)
    {
        // Queries the table directly rather than a cache, and matches on item id alone, so the
        // worn rows with this item are removed for every character. Each row is removed and then
        // saved.
        var userWornItems = GetUserCharacterWornItemTable().Where(x => x.ItemId == itemId).ToList();
        if (userWornItems != null  && userWornItems.Count > 0) {
            foreach (UserCharacterWornItem ucwi in userWornItems)
            {
                ucwi.Remove();
                ucwi.Save();
            }
            return true;
        } else return false;
    }

    public void AddUserWormItem(int userCharacterId, int itemId)
    {
        // No duplicate check is made. Worn items are always read straight from the table, so there
        // is no cached list to update here.
        var userWornItem = new UserCharacterWornItem();
        userWornItem.UserCharacterId = userCharacterId;
        userWornItem.ItemId = itemId;
        userWornItem.Create();
    }

    private SQLite.ITableQuery<UserCharacterWornItem> GetUserCharacterWornItemTable()
    {
        return Connection.Table<UserCharacterWornItem>();
    }

    public IEnumerable<UserCharacterWornItem> GetUserCharacterWornItemList(UserCharacter userCharacter)
    {
        // The query is lazy and runs again on each enumeration, so rows added or removed by the
        // two methods above are seen.
        return GetUserCharacterWornItemTable().Where(x => x.UserCharacterId == userCharacter.UserCharacterId);
    }

    // customer names
    public IList<CustomerName> CustomerNameList
    {
        get
        {
            if (_CustomerNameList == null)
            {
                // Loaded once. Rows added to the table later are not seen until _CustomerNameList
                // is reset.
                _CustomerNameList = new List<CustomerName>(Connection.Table<CustomerName>());
            }
            return _CustomerNameList;
        }
    }
    public string GetRandomCustomerName()
    {
        return CustomerNameList.GetRandomElement().Name;
    }

    // style tags
    protected AssetTagListGenerator AssetTagListGenerator
    {
        get
        {
            if (_AssetTagListGenerator == null)
            {
                // Built once, lazily, with this service passed in, and reused for every call to
                // GetRandomAssetTags.
                _AssetTagListGenerator = new AssetTagListGenerator(this);
            }
            return _AssetTagListGenerator;
        }
    }

    public virtual IEnumerable<StyleTag> GetRandomAssetTags()
    {
        return this.AssetTagListGenerator.GenerateAssetTagList();
    }

    // character count
    public int GetMaxCharacter()
    {
        // The level config caps the memory-based value. For example, 3000 MB gives 15, and if
        // CustomersPerMinute is 10 the result is 10. If there is no config for the user's level,
        // the memory value is returned unchanged.
        LevelConfig levelConfig = GetLevelConfig(UserData.UserLevel);
        int maxCharacter = 18;
        // The checks go from the highest memory threshold to the lowest, so the smallest threshold
        // that still applies wins. For example, 2000 MB gives 12 and 1000 MB gives 9. Devices with
        // 4500 MB or more keep the starting value of 18, the same as the band below them.
        if (SystemInfo.systemMemorySize < 4500)
        {
            maxCharacter = 18;
        }
        if (SystemInfo.systemMemorySize < 3500)
        {
            maxCharacter = 15;
        }
        if (SystemInfo.systemMemorySize < 2500)
        {
            maxCharacter = 12;
        }
        if (SystemInfo.systemMemorySize < 1500)
        {
            maxCharacter = 9;
        }
        if (SystemInfo.systemMemorySize < 600)
        {
            maxCharacter = 6;
        }
        if (levelConfig != null)
        {
            maxCharacter = Math.Min(maxCharacter, levelConfig.CustomersPerMinute);
        }
        return maxCharacter;
    }

    // occasions
    SQLite.ITableQuery<Occasions> GetOccasionTable()
    {
        return Connection.Table<Occasions>();
    }
    Dictionary<int, Occasions> OccasionDictionary
    {
        get
        {
            if (_occasionDictionary == null)
            {
                // ToDictionary throws if two rows share an OccasionId, and GetOccasion's indexer
                // throws KeyNotFoundException for an id that is not present.
                _occasionDictionary = GetOccasionTable().ToDictionary(x => x.OccasionId);
            }
            return _occasionDictionary;
        }
    }


    public Occasions GetOccasion(int occasionId)
    {
        return OccasionDictionary[occasionId];
    }
    public IList<Occasions> OccasionList
    {
        get
        {
            if (_OccasionList == null)
            {
                // Loaded from its own query, separately from OccasionDictionary.
                _OccasionList = new List<Occasions>(GetOccasionTable());
            }
            return _OccasionList;
        }
    }

    // furniture
    public Furniture GetFurniture(int furnitureId)
    {
        Furniture furniture = FurnitureList.FirstOrDefault(x => x.FurnitureId == furnitureId);
        // An unknown id is logged and returns null, so callers such as RemoveFurniture must check
        // the result. GetFurnitureByName below throws instead.
        if (furniture == null) {
            Debug.LogError($"Could not find Furniture Id {furnitureId}.");
        }
        return furniture;
    }

    public Furniture GetFurnitureByName(string furnitureName)
    {
        Furniture furniture = FurnitureList.FirstOrDefault(x => x.FurnitureName == furnitureName); 
        if (furniture == null) {
            // The exception is logged before it is thrown, so the failure appears in the Unity log
            // even if a caller catches it.
            string errorMessage = string.Format("Couldn't find Furniture object with FurnitureName = {0}", furnitureName);
            var exception = new System.InvalidOperationException(errorMessage);
            Debug.LogException(exception);
            throw exception;
        }

        return furniture;
    }

    public SQLite.ITableQuery<Furniture> GetFurnitureTable()
    {
        return Connection.Table<Furniture>();
    }

    public IList<Furniture> FurnitureList
    {
        get
        {
            if (_FurnitureList == null)
            {
                _FurnitureList = new List<Furniture>(GetFurnitureTable());
                // Each cached Furniture gets its colors attached here. This loads
                // FurnitureColorList on first use, and ToList fixes the colors known at that
                // moment.
                foreach (Furniture furniture in _FurnitureList) 
                {
                    furniture.FurnitureColorList = GetFurnitureColorList(furniture).ToList();
                }
            }
            return _FurnitureList;
        }
    }

    public SQLite.ITableQuery<Furniture> GetFurnitureByType(int furnitureTypeId)
    {

        // Bypasses FurnitureList, so the results do not get the FurnitureColorList that the cached
        // getter fills in.
        return GetFurnitureTable().Where(x => x.FurnitureTypeId == furnitureTypeId);
    }

    // user furniture
    public UserFurniture GetUserFurniture(int userFurnitureId)
    {
        return UserFurnitureList.FirstOrDefault(x => x.UserFurnitureId == userFurnitureId);
    }

    SQLite.ITableQuery<UserFurniture> GetUserFurnitureTable()
    {
        return Connection.Table<UserFurniture>();
    }

    public List<UserFurniture> UserFurnitureList
    {
        get
        {
            if (_UserFurnitureList == null)
            {
                // As each saved row is loaded, its Furniture and Product are resolved. An unknown
                // FurnitureId leaves Furniture null and logs an error.
                _UserFurnitureList = new List<UserFurniture>(GetUserFurnitureTable().Do(x =>
                {
                    x.Furniture = GetFurniture(x.FurnitureId);
                    x.Product = GetProduct(x.ProductId);
                }));
            }
            return _UserFurnitureList;
        }
    }

    // User BoutiqueId does not always match the In game boutiqueId.(UserBoutiqueId != BoutiqueId)
    public List<UserFurniture> GetUserFurnitureListByBoutiqueId(int BoutiqueId)
    {
		// CreateUserBoutique stores UserBoutiqueId as the boutique id, so the default furniture of
		// a boutique created there is found by that id.
		return UserFurnitureList.Where(x => x.UserBoutiqueId == BoutiqueId).ToList();
    }

    public Reward GetFurnitureReward(Furniture furniture)
    {
        bool usesGems;
        // The price goes into exactly one currency and the other cost is 0. For example, a price
        // of 500 with usesGems false gives a coin cost of 500 and a gem cost of 0.
        int price = GetFurniturePrice(furniture.FurnitureId, out usesGems);
        
        return new Reward
        {
            BuyFurnitureCoinCost = !usesGems ? price : 0,
            BuyFurnitureGemCost = !usesGems ? 0 : price,
            BuyFurnitureXpGain = furniture.XpGain,
        };
    }

    public void BuyFurniture(UserFurniture userFurniture)
    {
        // userFurniture.Furniture must already be set, because the inventory is keyed by its
        // FurnitureId. The inventory count rises before the placed row is created.
        Furniture f = userFurniture.Furniture;

        IncrementUserFurnitureInventory(f.FurnitureId);
        this.AddFurniture(userFurniture);
    }

    public void AddFurniture(UserFurniture userFurniture)
    {
        // Create runs on every call. The Contains check only keeps the cached list free of a
        // repeated entry.
        userFurniture.Create();

        if (!UserFurnitureList.Contains(userFurniture))
        {
            UserFurnitureList.Add(userFurniture);
        }
    }

    public void RemoveFurniture(UserFurniture userFurniture)
    {
        // The ids are read before the row is removed, because the worn-item lookup below needs the
        // old UserFurnitureId. The inventory quantity is not lowered here.
        int userFurnitureId = userFurniture.UserFurnitureId;
        int furnitureId = userFurniture.FurnitureId;

        UserFurnitureList.Remove(userFurniture);
        userFurniture.Remove();

        Furniture furniture = GetFurniture(furnitureId);
        // When the removed piece's furniture has FurnitureTypeId 11, the mannequin worn-item rows
        // keyed by the old UserFurnitureId are removed as well.
        if (furniture != null && furniture.FurnitureTypeId == 11)
        {
            List<UserMannequinWornItem> userWornItemList = GetUserMannequinWornItemList(userFurnitureId).ToList();
            foreach (UserMannequinWornItem wornItem in userWornItemList)
            {
                wornItem.Remove();
            }
        }
    }

    // wallpaper
    public Wallpaper GetWallpaper(int wallpaperId)
    {
        return WallpaperList.FirstOrDefault(x => x.WallpaperId == wallpaperId);
    }

    public IList<Wallpaper> WallpaperList
    {
        get
        {
            if (_WallpaperList == null)
            {
                _WallpaperList = new List<Wallpaper>(GetWallpaperTable());
            }
            return _WallpaperList;
        }
    }

    public SQLite.ITableQuery<Wallpaper> GetWallpaperTable()
    {
        return Connection.Table<Wallpaper>();
    }

    public List<Wallpaper> GetWallpaperTableByBoutiqueId(int boutiqueId)
    {
        // Rows with BoutiqueId 0 are returned for every boutique. For example, boutiqueId 3
        // returns rows whose BoutiqueId is 0 or 3.
        return GetWallpaperTable().Where(x => x.BoutiqueId == 0 || x.BoutiqueId == boutiqueId).ToList();
    }

    public UserWallpaperInventory GetUserWallpaperInventory(int wallpaperId)
    {
        // Reads the table on each call and returns null when there is no record. Unlike the
        // furniture inventory, no record is created here.
        return GetUserWallpaperInventoryTable().FirstOrDefault(x => x.WallpaperId == wallpaperId);
    }

    public SQLite.ITableQuery<UserWallpaperInventory> GetUserWallpaperInventoryTable()
    {
        return Connection.Table<UserWallpaperInventory>();
    }

    // boutique and user boutique

    public Boutique GetBoutique(int boutiqueId)
    {
        return BoutiqueList.FirstOrDefault(x => x.BoutiqueId == boutiqueId);
    }

    public UserBoutique GetUserBoutiqueByBoutiqueId(int boutiqueId)
    {
        UserBoutique userBoutique = UserBoutiqueList.FirstOrDefault(x => x.BoutiqueId == boutiqueId);
        return userBoutique;
    }

    public void CreateUserBoutique(int boutiqueId)
    {
        // Returns early if the boutique already exists, so repeat calls do nothing. The boutiqueId
        // must exist in BoutiqueList, because its defaults are read from that entry.
        if(GetUserBoutiqueByBoutiqueId(boutiqueId)!=null){
            return;
        }
        Boutique boutique = GetBoutique(boutiqueId);

        var userBoutique = new UserBoutique
        {
            BoutiqueId = boutiqueId,
            BoutiqueLevel =1,
            FloorTileIdGrid = boutique.DefaultFloorTileIdGrid,
            WallpaperIdGrid = boutique.DefaultWallpaperIdGrid,
            RackCapacity = boutique.StartingCapacity,
            TableCapacity = boutique.StartingCapacity
        };

        // The new row is saved and cached before the capacity stat is updated. For example, a
        // StartingCapacity of 4 adds 8, covering both racks and tables.
        userBoutique.Create();
        UserBoutiqueList.Add(userBoutique);
        UserStatLogger.TotalRackTablesCapacity += userBoutique.RackCapacity + userBoutique.TableCapacity;

        // The boutique starts with its default furniture, in the user's inventory as well, as the
        // first boutique does.
        foreach (var df in Connection.Table<BoutiqueDefaultFurniture>().Where(x => x.BoutiqueId == boutiqueId).ToList())
            BuyFurniture(new UserFurniture { FurnitureId = df.FurnitureId, Furniture = GetFurniture(df.FurnitureId), PositionX = df.PositionX,
                PositionZ = df.PositionZ, RotationY = df.RotationY, FurnitureColorId = df.FurnitureColorId, UserBoutiqueId = boutiqueId });
    }

    public void BoutiqueLevelUp(int boutiqueId, int to = 0)
    {
        // The user boutique must already exist. With to at 0, level 2 becomes 3; with to set to 5,
        // the level becomes 5 whatever it was before.
        UserBoutique userboutique = GetUserBoutiqueByBoutiqueId(boutiqueId);
        if (to == 0)
        {
            userboutique.BoutiqueLevel += 1;
        }
        else
        {
            userboutique.BoutiqueLevel = to;
        }
        userboutique.Save();
    }

    public IList<Boutique> BoutiqueList
    {
        get
        {
            if (_BoutiqueList == null)
            {
                _BoutiqueList = new List<Boutique>(GetBoutiqueTable());
            }
            return _BoutiqueList;
        }
    }

    public IList<UserBoutique> UserBoutiqueList
    {
        get
        {
            if (_UserBoutiqueList == null)
            {
                // Holds the player's boutiques. CreateUserBoutique adds new ones here, so this
                // list stays in step without being reloaded.
                _UserBoutiqueList = new List<UserBoutique>(GetUserBoutiqueTable());
            }
            return _UserBoutiqueList;
        }
    }

    public SQLite.ITableQuery<Boutique> GetBoutiqueTable()
    {
        return Connection.Table<Boutique>();
    }

    public SQLite.ITableQuery<UserBoutique> GetUserBoutiqueTable()
    {
        return Connection.Table<UserBoutique>();
    }

    // user furniture inventory
    public UserFurnitureInventory GetUserFurnitureInventory(int furnitureId)
    {
        // Asking for a missing record creates and saves one with Quantity 0. Even a read can
        // therefore add a row, and every later call returns that same cached object.
        if (!UserInventoryDictionary.ContainsKey(furnitureId))
        {
            UserFurnitureInventory record = new UserFurnitureInventory() { FurnitureId = furnitureId, Quantity = 0 };
            record.Create();
            UserInventoryDictionary.Add(furnitureId, record);
        }
        return UserInventoryDictionary[furnitureId];
    }

    public void IncrementUserFurnitureInventory(int furnitureId)
    {
        UserFurnitureInventory record = GetUserFurnitureInventory(furnitureId);
        // Changes the cached record in place and saves it, so the dictionary and the table agree.
        record.Quantity += 1;
        record.Save();
    }

    SQLite.ITableQuery<UserFurnitureInventory> GetUserFurnitureInventoryTable()
    {
        return Connection.Table<UserFurnitureInventory>();
    }

    Dictionary<int, UserFurnitureInventory> UserInventoryDictionary
    {
        get
        {
            if (_userInventoryDictionary == null)
            {
                // ToDictionary throws if two inventory rows share a FurnitureId.
                // GetUserFurnitureInventory relies on this to keep one record per furniture.
                _userInventoryDictionary = GetUserFurnitureInventoryTable().ToDictionary(x => x.FurnitureId);
            }
            return _userInventoryDictionary;
        }
    }
    // furniture color

    public IEnumerable<FurnitureColor> GetFurnitureColorList(Furniture furniture)
    {
        // Lazy filter over the cached colors. FurnitureList calls ToList on it to keep a fixed
        // copy.
        return FurnitureColorList.Where(x => x.FurnitureId == furniture.FurnitureId);
    }

    public SQLite.ITableQuery<FurnitureColor> GetFurnitureColorTable()
    {
        return Connection.Table<FurnitureColor>();
    }

    public IList<FurnitureColor> FurnitureColorList
    {
        get
        {
            if (_FurnitureColorList == null)
            {
                _FurnitureColorList = new List<FurnitureColor>(GetFurnitureColorTable());
            }
            return _FurnitureColorList;
        }
    }

    public FurnitureColor GetFurnitureColor(int furnitureColorId)
    {
        return FurnitureColorList.FirstOrDefault(x => x.FurnitureColorId == furnitureColorId);
    }
    public FurnitureColor GetDefaultFurnitureColor(int furnitureId)
    {
        // The default color is the first color listed for that furniture in table order, or null
        // if it has none.
        return FurnitureColorList.FirstOrDefault(x => x.FurnitureId == furnitureId);
    }

    // slots
    public Slot GetSlot(int slotId)
    {
        return SlotList.FirstOrDefault(x => x.SlotId == slotId);
    }

    public SQLite.ITableQuery<Slot> GetSlotTable()
    {
        return Connection.Table<Slot>();
    }

    public IList<Slot> SlotList
    {
        get
        {
            if (_SlotList == null)
            {
                _SlotList = new List<Slot>(GetSlotTable());
            }
            return _SlotList;
        }
    }

    public void CreateUserSlotsByLevel(int level)
    {
        // Uses UserData.UserLevel to choose slots, taking those with UnlockLevel at or below it.
        // For example, at user level 5 a slot with UnlockLevel 3 and a coin cost of 100 is created
        // locked, while one with no gem or coin cost is created unlocked.
        var slots = SlotList.Where(x => x.UnlockLevel <= UserData.UserLevel).ToList();

        foreach (Slot slot in slots)
        {
            bool defaultUnLocked = (slot.UnlockGemCost == 0 && slot.UnlockCoinCost == 0);

            CreateUserSlot(slot.SlotId, !defaultUnLocked);
        }
    }

    void CreateUserSlot(int slotId, bool isLocked)
    {
        // Slots the player already has are skipped, so calling again after a level-up adds only
        // the newly reached slots.
        if (GetUserSlot(slotId) != null)
        {
            return;
        }

        Slot slot = GetSlot(slotId);
        if (slot != null)
        {
            // The new slot is added to the cache before it is saved, and its state is set
            // afterwards from its lock flag.
            var userSlot = new UserSlot { SlotId = slotId, ProductId = 0, ReceiveTime = 0, RequiresPurchasing = isLocked, Slot = slot };
            UserSlotList.Add(userSlot);
            userSlot.Create();
            this.UpdateSlotState(userSlot);
        }
    }

    public UserSlot GetUserSlot(int slotId)
    {
        return UserSlotList.FirstOrDefault(x => x.SlotId == slotId);
    }

    private SQLite.ITableQuery<UserSlot> GetUserSlotTable()
    {
        return Connection.Table<UserSlot>();
    }

    public ObservableCollection<UserSlot> UserSlotList
    {
        get
        {
            if (_UserSlotList == null)
            {
                // Loading each saved slot attaches its Slot, sets its state, and clears its
                // product if that product no longer resolves. The clearing saves the row, so
                // merely reading this list can write to the database.
                _UserSlotList = new ObservableCollection<UserSlot>(
                    GetUserSlotTable()
                    .Do(x => x.Slot = GetSlot(x.SlotId))
                    .Do(x => UpdateSlotState(x))
                    .Do(x => CheckSlotProduct(x))
                    );
            }
            return _UserSlotList;
        }
    }

    public Boutique GetBoutiqueBySlotId(int slotId)
    
    {
		var slots = SlotList.Where(x => x.SlotId == slotId).ToList();
		var slot = slots.FirstOrDefault();
		// The slot id must exist in SlotList, because the BoutiqueId of the first match is used
		// without a null check.
		return GetBoutique(slot.BoutiqueId);
    }

	public List<UserSlot> GetSlotListByBoutiqueId(int boutiqueId)
    {
        // Relies on every UserSlot having its Slot attached, which both the loader and
        // CreateUserSlot do.
        return UserSlotList.Where(x => x.Slot.BoutiqueId == boutiqueId).ToList();
    }

    void CheckSlotProduct(UserSlot userSlot)
    {
        // A slot whose product id no longer resolves to a Product is emptied through RemoveAsset.
        if (userSlot.ProductId > 0)
        {
            Product asset = GetProduct(userSlot.ProductId);
            if (asset == null)
            {
                RemoveAsset(userSlot);
            }
        }
    }

    public void UpdateSlotState(UserSlot userSlot)
    {
        userSlot.SlotState = GetSlotState(userSlot);
    }

    public void AddAsset(UserSlot userSlot, Product asset)
    {
        // The receive time is GameTime plus the order time adjusted for the current VIP level. For
        // example, a GameTime of 1000 and an adjusted time of 300 give 1300. The first order of a
        // product also creates its user asset record.
        userSlot.ReceiveTime = GameTime + getVipOrderTime(CurrentVIPLevelConfig.VipLevel, asset.OrderTime);
        userSlot.ProductId = asset.ProductId;
        userSlot.Save();
        UpdateSlotState(userSlot);
        UserStatLogger.TotalOrderCount += 1;

        if (GetUserAsset(asset.ProductId) == null)
        {
            this.CreateUserAsset(asset.ProductId, this.GameTime);
        }
    }

    public void RemoveAsset(UserSlot userSlot)
    {
        // Clearing the product and time makes the slot Empty, unless it still requires purchasing.
        userSlot.ReceiveTime = 0;
        userSlot.ProductId = 0;
        userSlot.Save();
        UpdateSlotState(userSlot);
    }

    SlotState GetSlotState(UserSlot userSlot)
    {
        // The checks run in priority order: a locked slot always reports RequiresPurchasing. A
        // slot that has a product and whose time has come is IsReady, but one already marked
        // IsStocking keeps that state. A slot that is still waiting is IsFilled. For example, with
        // ProductId 7 and ReceiveTime 1300, a GameTime of 1200 gives IsFilled and a GameTime of
        // 1300 gives IsReady.
        if (userSlot.RequiresPurchasing)
        {
            return SlotState.RequiresPurchasing;
        }
        else if (userSlot.ProductId > 0 && userSlot.ReceiveTime <= GameTime)
        {
            if (userSlot.SlotState == SlotState.IsStocking)
            {
                return SlotState.IsStocking;
            }
            return SlotState.IsReady;
        }
        else if (userSlot.ProductId > 0)
        {
            return SlotState.IsFilled;
        }
        else
        {
            return SlotState.Empty;
        }
    }

    public float GetSlotRemainingTime(UserSlot userSlot)
    {
        // Clamped at zero. For example, 1300 minus 1200 gives 100, and any GameTime past 1300
        // gives 0.
        return Math.Max(0, userSlot.ReceiveTime - GameTime);
    }

    public int RushSlotGemCost(UserSlot userSlot)
    {
        // The remaining time is truncated to an int before it is priced, so a ready slot is priced
        // at 0 remaining.
        return GetRushSlotCost((int)GetSlotRemainingTime(userSlot));
    }

    public void RushSlot(UserSlot userSlot)
    {
        // Setting the receive time to now makes a slot that holds a product IsReady, or keeps it
        // IsStocking.
        userSlot.ReceiveTime = GameTime;
        userSlot.Save();
        UpdateSlotState(userSlot);
    }
    public void SpeedUpSlot(UserSlot userSlot,int Second)
    {
        // Can move ReceiveTime below GameTime, which is harmless because the remaining time clamps
        // to 0 and the state becomes ready.
        userSlot.ReceiveTime -= Second;
        userSlot.Save();
        UpdateSlotState(userSlot);
    }
}
