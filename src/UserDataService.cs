/*
 * Holds the game's cached static tables and the player's saved state, read through a SQLite
 * connection and loaded into lists and dictionaries. The Connection property falls back to an
 * in-memory FakeConnection while no real connection is set. When a real connection is assigned,
 * any actions collected in the fake's CallBackList are replayed on it, each in its own
 * transaction. Init seeds the player's unlocked customers, resets assist-task counters, runs the
 * first-launch setup and fills in the device id, and sets IsInited only as its last step.
 * GetPreloadAssetList gathers the distinct solvavo file names from placed furniture, filled slots
 * and worn items.
 */
using System.Collections.Generic;
using UnityEngine;
using SQLite;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Services;
using System.Linq;
using SellaZo;
using SellaZo.Models.DB;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using SellaZo.Services;
using System.Collections;
public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
    private ISQLiteConnection _Connection = null;

    public int INIT_KEY;
    public int BASE_MAX_KEY = 12;
    private int MaxCustomerCount = 10;

    IList<GeneralConfig> _GeneralConfigList = null;
    List<BundleDownloadInfo> _BundleDownloadInfoList = null;
    private IDictionary<int, List<Product>> _productListByCategory;
    private IDictionary<int, Product> _vipShopProductList;
    private IDictionary<int, List<YouCustomization>> _youCustomtizationListByCategory;
    private IDictionary<int, YouCustomization> _vipShopYouCustomizationList;
    
    public Dictionary<int, Product> ProductListByItemKey;
    
    private Dictionary<int, List<Product>> _productListByBrand = new Dictionary<int, List<Product>>();
    private IDictionary<int, YouCustomization> _youCustomizationDict;
    private IDictionary<int, YouCustomization> _youCustomizationByIdDict;
    public int NUXLevel = 5;
    public int PolljoyLevel = 3;
    public int PushNotificationLevel = 4;
    public int ContestUnlockLevel = 5;
    public int MapUnlockLevel = 11;
    public int VIPUnlockLevel = 4;

    private IDictionary<int, Product> _ProductList;
    private IDictionary<int, ProductBehaviour> _ProductBehaviourList;
    private IDictionary<int, Item> _ItemList;
    private IDictionary<int, Props> _PropsList;
    private IList<AppLibrary3DLayerConflict> _AppLibrary3DLayerConflictList;
    private IDictionary<int, IList<Item>> _CharacterItemList;
    private IList<SellaZo.Models.DB.Animation> _animationList;
    private IList<Character> _CharacterList;
    private ObservableCollection<UserCharacter> _UserCharacterList;
    private IList<CustomerName> _CustomerNameList;

    #region Asset Related

    private IDictionary<int, UserUnlockCharacter> _userUnlockCharacterDict;
    private AssetTagListGenerator _AssetTagListGenerator;

    private Dictionary<int, Occasions> _occasionDictionary;
    private IList<Occasions> _OccasionList;

    private IList<Furniture> _FurnitureList;
    private IList<Wallpaper> _WallpaperList;
    private IList<Boutique> _BoutiqueList;
    private IList<UserBoutique> _UserBoutiqueList;
    private List<UserFurniture> _UserFurnitureList;
    private Dictionary<int, UserFurnitureInventory> _userInventoryDictionary;
    private IList<FurnitureColor> _FurnitureColorList;

    private IList<Slot> _SlotList;
    private ObservableCollection<UserSlot> _UserSlotList;
    
    private IDictionary<int, UserProduct> _UserAssetDict;
    #endregion

    public bool ChartboostAdsShown;
    private UserData _UserData;
    public Action<int> OnLevelUpAction;
    private IList<LevelConfig> _LevelConfigList;
    private IList<VIPLevelConfig> _VIP_LevelConfigList;
    private IDictionary<int, MetaCategory> _MetaCategoryList;
    private IDictionary<int, Category> _CategoryList;
    private IList<Brand> _BrandList;
    private IList<Manufacturer> _manufacturerList;
    private IList<FurnitureLevelLimit> _FurnitureLevelLimitList;
    private IDictionary<int, SlideBG> _SlideBGList;
    private IList<RushSlot> _rushSlotList;
    private IList<FloorTile> _floorTileList;
    private IList<UserFloorTileInventory> _userFloorTileInventoryList;
    private IList<FurnitureType> _furnitureTypeList;
    private IDictionary<int, ExpandBoutique> _ExpandBoutiqueList;
    private float? LastCustomerSpawnTime;
    private float? LastOnlineSellTime;
    private bool _RewardedVideoAvailble;
    private int _SoldOutBoosterRemainTime;
    private int _TipsBoosterRemainTime;

    private SortParm _SortingParm = new SortParm();
    private FilterParm _DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
    private FilterParm _OrderFilterParm = new FilterParm(FilterParm.FilterTypeEnum.ORDER);
    private FilterParm _DecoFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DECO);
    private int _GlobalVideoLimitToday = -1;
    private float _TipsBoosterTime = -1f;
    private float _SoldOutBoosterTime = -1f;
    private float _UnuseSoldOutBoosterTime = -1f;
    public Queue<Action> IapQueue = new Queue<Action>();
    private Dictionary<int, List<Slide>> _slideShowDictionary = new Dictionary<int, List<Slide>>();
    private int _mysteryBoxPickBase = -1;
    private int _mysteryBoxExtraForWeek = -1;
    /// <summary>
    /// Two-digit day, two-digit month and four-digit year with no separators between them.
    /// </summary>
    private string dailySpecialDateFormat = "ddMMyyyy";
        
    public UserDataService()
    {
    }
    /// <summary>
    /// Created with the object, so the Connection getter has a non-null fallback from the start.
    /// </summary>
    private FakeConnection _FakeConnection = new FakeConnection();
    public ISQLiteConnection Connection {
        get {
            // The log line is written on every read made while no connection has been assigned.
            // After a null assignment, _Connection already holds the fake, so reads return it
            // without logging.
            if (_Connection == null) {
                AppDelegate.DebugLog.LogToTransactionFile("\n" + string.Join(",", new string[] { "FakeConnection", string.Format("{0}\n{1}", "Using FakeConnection", string.Empty) + "\n======end=====\n\n" }), true);
                return _FakeConnection;
            } else {
                return _Connection;
            }
        }
        set {
            // Assigning null stores the fake itself, so no queued callbacks are replayed in that
            // case.
            if (value == null) {
                _Connection = _FakeConnection;
            } else {
                _Connection = value;

                // Replays run in list order, one RunInTransaction per action. The list is then
                // replaced with an empty one, so a later assignment does not run the same actions
                // again.
                if (_FakeConnection.CallBackList.Count > 0) {
                    foreach (Action callback in _FakeConnection.CallBackList) {
                        Action c = callback;
                        _Connection.RunInTransaction(c);
                    }

                    _FakeConnection.CallBackList = new List<Action>();
                }
            }
        }
    }


    /// <summary>
    /// Stays false if Init throws before its final line, because the flag is set only after every
    /// step has finished.
    /// </summary>
    public bool IsInited { get; private set; }
    public void Init()
    {
        // Seeding happens only when the player has no unlock records at all. A character qualifies
        // when the player's level has reached its SpawnLevel and its type is "customer" or "unique
        // customer". For example, at UserLevel 3 a character with SpawnLevel 3 is added, and one
        // with SpawnLevel 4 is not.
        if (UserUnlockCharacterDict.Count() == 0) {
            foreach (Character customer in CharacterList.Where(x => UserData.UserLevel >= x.SpawnLevel && (x.CharacterType == "customer" || x.CharacterType == "unique customer"))) {
                int customerId = customer.CharacterId;
                // Customers that already have an unlock record are skipped, so none is added
                // twice.
                if (getUserUnlockCharacterByUnlockId(customerId) == null) {
                    AddUserUnlockCharacter(customer);
                    // A new record starts deactivated or activated according to the character's
                    // StartDeactivated flag. It also takes the character's BoutiqueId and
                    // DateTime.MinValue as its state end date.
                    if (customer.StartDeactivated) {
            			UpdateUnlockedCharacterState(customerId, UserUnlockCharacter.STATE_DEACTIVATED);
                    } else {
            			UpdateUnlockedCharacterState(customerId, UserUnlockCharacter.STATE_ACTIVATED);
                    }
            			UpdateUnlockedCharacterBoutiqueId(customerId, customer.BoutiqueId);
            			UpdateUnlockedCharacterStateEndDate(customerId, DateTime.MinValue);
                 
                }
            }
        }

        // The reset runs only when no task already has a zero count. That covers a table where
        // every task's count is non-zero, and also an empty table, where the loop does nothing.
        if (GetUserTaskTable().Where(x => x.SuccessAssistTaskCount == 0).Count() == 0) {
            // The query is copied to an array before the loop, so the saves are made against a
            // fixed snapshot of the rows.
            UserTask[] userTasks = GetUserTaskTable().ToArray();
            for (int i = 0; i < userTasks.Length; i++) {
                UserTask userTask = userTasks[i];
                if (userTask == null) { continue; }

                userTask.SuccessAssistTaskCount = 0;
                userTask.Save();
            }
        }

        // IsFirstLaunch is cleared only by TimeDependentFirstLaunchSetup. Until then, every call
        // to Init repeats the time-independent setup.
        if (this.UserData.IsFirstLaunch) {
            TimeIndependentFirstLaunchSetup();
        }

        // An existing device id is kept. The system identifier is used only when the stored one is
        // null or empty.
        if (string.IsNullOrEmpty(UserData.DeviceId)) {
            UserData.DeviceId = EvdaFen.SystemInfo.DeviceUniqueIdentifier;
        }

        IsInited = true;
    }
    private void TimeIndependentFirstLaunchSetup() {
        // SetupInitialUserData runs inside one transaction. The first-install version is written
        // to user config afterwards, outside that transaction.
        Connection.RunInTransaction(delegate {
            SetupInitialUserData();
        });
        UserConfigService.Instance.SetString(UserConfigKey.first_install_version, EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion);
    }
    /// <summary>
    /// Call this method when you get the UTC time from the server.
    /// </summary>
    public void TimeDependentFirstLaunchSetup() {
        // Clearing and saving the flag means later Init calls skip
        // TimeIndependentFirstLaunchSetup.
        UserData.IsFirstLaunch = false;
        UserData.Save();
    }
    public void SetupInitialUserSlots() {
    }

    public static string TimeLimitedLabel {
        get {
            string retrievedLabel = EvdaFen.IO.Preferences.Instance.GetString(UserConfigKey.AssetIconLabel);
            // A null or empty stored preference falls back to the built-in default label.
            if (string.IsNullOrEmpty(retrievedLabel)) {
                return "Going/nSoon";
            } else {
                return retrievedLabel;
            }
        }
    }

    IList<GeneralConfig> GeneralConfigList {
        get {
            // The table is read on first access only. Later changes to the table are not seen
            // while _GeneralConfigList holds a list.
            if (_GeneralConfigList == null) {
                _GeneralConfigList = GetGeneralConfigTable().ToList();
            }

            return _GeneralConfigList;
        }
    }

    
	public string GetGeneralConfigValue(GeneralConfigType type)
	{
        // Rows are matched by comparing their Key with the enum member's name. If several rows
        // share a key, the first one wins.
        GeneralConfig config = GeneralConfigList.Where(y => y.Key.Equals(type.ToString())).FirstOrDefault();
        // A missing key is logged as an error and returns String.Empty rather than null, so
        // callers must treat an empty string as "not configured".
        if (config == null)
		{
			Debug.LogError("Cannot Get Config: " + type.ToString());
			return String.Empty;
		}
		
		return config.Value;
	}

    public List<BundleDownloadInfo> BundleDownloadInfoList {
        get {
            // The list is cached from whichever connection is current on first access. It is not
            // reloaded when a real connection is assigned later.
            if (_BundleDownloadInfoList == null) {
                _BundleDownloadInfoList = Connection.Table<BundleDownloadInfo>().ToList();
            }

            return _BundleDownloadInfoList;
        }
    }
    //get list of all the unique solvavo file
    public List<string> GetPreloadAssetList() {
        // A HashSet keeps each file name only once across the three sources, but the order of the
        // returned list is not defined.
        var uniqueSolvavo = new HashSet<string>();
        //retrieve the furniture table
        foreach (UserFurniture userFurniture in this.UserFurnitureList) {
            // Furniture without a Product, and products whose item cannot be found, add nothing.
            if (userFurniture.Product != null) {
                Item item = this.GetItem(userFurniture.Product.ItemId);
                if (item == null) { continue; }

                string solvavoFileName = item.SolvavoFileName;
                if (uniqueSolvavo.Contains(solvavoFileName)) { continue; }

                uniqueSolvavo.Add(solvavoFileName);
            }
        }

        //retrieve all the slot list
        foreach (UserSlot userSlot in UserSlotList) {
            // Slots with ProductId 0 are skipped before any product lookup.
            if (userSlot.ProductId == 0) { continue; }
            Product product = GetProduct(userSlot.ProductId);
            if (product == null) { continue; }

            Item item = this.GetItem(product.ItemId);
            if (item == null) { continue; }

            string solvavoFileName = item.SolvavoFileName;
            if (uniqueSolvavo.Contains(solvavoFileName)) { continue; }

            uniqueSolvavo.Add(solvavoFileName);
        }


        //get the wornitem table
        List<UserCharacterWornItem> userWornItemList = GetUserCharacterWornItemTable().ToList();
        foreach (UserCharacterWornItem wornItem in userWornItemList) {
            Item item = this.GetItem(wornItem.ItemId);
            // Worn items are included only when their asset type is "solvavo", and items in category
            // 13 are left out.
            if (item == null || item.AssetType != "solvavo" || item.CategoryId == 13) { continue; }

            string solvavoFileName = item.SolvavoFileName;
            if (uniqueSolvavo.Contains(solvavoFileName)) { continue; }

            uniqueSolvavo.Add(solvavoFileName);
        }

        return uniqueSolvavo.ToList();
    }

    public ITableQuery<YouCustomization> GetYouCustomizationTable() {
        return Connection.Table<YouCustomization>();
    }
    public Product GetProduct(int productId) {
        Product result;
        // Returns null for an unknown id instead of throwing, so callers must check the result.
        return ProductList.TryGetValue(productId, out result) == false ? null : result;
    }

    public ITableQuery<Product> GetProductTable() {
        return Connection.Table<Product>();
    }
    #region instance variable
    public const int CurrentMaxLevelCap = 70;
    public const int CurrentMaxVIPLevelCap = 10;
    #endregion
    #region boutique quest

    // User State
    private Dictionary<int, Quest> _questDictionary;
    private Dictionary<int, Task> _taskDictionary;
    
    // tracking helpers
    private UserStatLogger _userStatLogger;
    #endregion

    #region VIP Reward
    IDictionary<string, UserVIPRewardItem> _UserVIPRewardItemDict;

    #endregion

    #region UserUnlockItem

    private IDictionary<string, UserUnlockItem> _userUnlockItemDict;

    #endregion

    // new for sell item in booth
    private IList<QuickSell> _QuickSellList;

    #region mannequin 
    private List<UserMannequinWornItem> _userMannequinWornItemList;
    #endregion

    #region content
    Dictionary<int, Pose> _poseDict;
    Dictionary<int, Expression> _expressionDict;
    public const int HideAssetLevel = 15;
    #endregion

    #region special deal
    List<SpecialDealContent> _SpecialDealContentList;

    // cache for user bought deal -> key : deal id
    Dictionary<int, SpecialDeal> _userBoughtSpecialDealDict;
    Dictionary<int, UserSpecialDeal> _userSpecialDealDict;
    #endregion

    #region reward deal
    Dictionary<RewardDealSet, List<RewardDealSetContent>> _FullRewardDealSetDict;
    List<RewardDealSet> _RewardDealSetList;
    List<int> _userRewardDealList;
    #endregion

    #region stat
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    private Dictionary<int, ColorTag> _colorTagDict;
    private Dictionary<int, FeatureTag> _featureTagDict;
    private System.Random _Random;

    #region timing logic
    public bool RandomDailyNewItemIfNoItemToday = false;
    #endregion

    public Dictionary<int, SellaZo.Models.DB.QuestEvent> _QuestEvent;
    Dictionary<int, IDressupObject> _DailySpecialItems;
}
