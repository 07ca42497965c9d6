/*
 * Holds the first-run setup part of the user data service together with a few helpers.
 * SetupInitialUserData seeds a new player from the level 1 config, then creates slots, the first
 * boutique, its default furniture with matching inventory, and a first character with its default
 * outfit, writing each record through the model's Create or Save methods. Reward is a value struct
 * that collects the separate coin, gem and XP amounts from one round of game actions and sums them
 * into totals. FakeConnection stands in for an SQLite connection. It records transaction callbacks
 * instead of running them, returns empty query results, reports zero rows for updates, builds
 * table queries over the real connection from the Mvx container, and throws NotSupportedException
 * for every other member.
 */
using Cirrious.CrossCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvdaFen.Data;
using SellaZo.Models.DB;
using SQLite;
using UnityEngine;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
    /// <summary>
    /// Because this is a struct, copies are independent, so gains added to a copy do not reach the
    /// original.
    /// </summary>
    public struct Reward
    {
        /// <summary>
        /// Reward for collecting the offline coin shop
        /// </summary>
        public int OfflineCoinGain; // Cash Register Offline

        /// <summary>
        /// Reward for anything that's against store assets
        /// </summary>
        public int StockXpGain;

        public int AssetCleanUpGemGain;

        public int AssetCleanUpCoinGain;
        public int AssetCleanUpXpGain;

        public int FurnitureCleanUpCoinGain;
        public int FurnitureCleanUpXpGain;

        public int BuyFurnitureCoinCost;
        public int BuyFurnitureGemCost;
        public int BuyFurnitureXpGain;

        public int ShopperAssistGemGain;
        public int ShopperAssistCoinGain;
        public int ShopperAssistXpGain;

        /// <summary>
        /// Only furniture purchases count as spending; TotalGemCost works the same way with gems.
        /// </summary>
        public int TotalCoinCost
        {
            get { return BuyFurnitureCoinCost; }
        }

        public int TotalGemCost
        {
            get
            {
                return BuyFurnitureGemCost;
            }
        }

        /// <summary>
        /// Worked example: offline 100 + asset clean-up 20 + furniture clean-up 5 + shopper assist
        /// 10 gives 135 coins. AssetCleanUpGemGain is part of TotalGemGain.
        /// </summary>
        public int TotalCoinGain
        {
            get
            {
                return OfflineCoinGain + AssetCleanUpCoinGain + FurnitureCleanUpCoinGain + ShopperAssistCoinGain;
            }
        }

        public int TotalGemGain
        {
            get
            {
                return AssetCleanUpGemGain + ShopperAssistGemGain;
            }
        }

        /// <summary>
        /// For example, stock 3, asset clean-up 2, furniture clean-up 1, furniture purchase 4 and
        /// shopper assist 5 give 15 XP.
        /// </summary>
        public int TotalXpGain
        {
            get
            {
                return StockXpGain + AssetCleanUpXpGain + FurnitureCleanUpXpGain + BuyFurnitureXpGain + ShopperAssistXpGain;
            }
        }

        public bool IsBonus { get; set; }

    }

    /// <summary>
    /// A character qualifies once the user level reaches its SpawnLevel: SpawnLevel 5 is eligible
    /// at level 5. Its type must also exactly match "customer" or "unique customer"; the comparison
    /// is case-sensitive.
    /// </summary>
    private bool IsSpawnableCustomer(SellaZo.Models.DB.Character x)
    {
        return UserData.UserLevel >= x.SpawnLevel && (x.CharacterType == "customer" || x.CharacterType == "unique customer");
    }

    /// <summary>
    /// Seeds the starting records for a new player. Many of these records are created without
    /// checking for existing ones, so calling it on an existing profile would add duplicate
    /// boutique, furniture and character rows.
    /// </summary>
    private void SetupInitialUserData()
    {
        // Starting coins and gems come from the level 1 reward values.
        LevelConfig levelConfig = GetLevelConfig(1);

        UserData.UserCoin = levelConfig.RewardCoin;
        UserData.UserGem = levelConfig.RewardGem;
        UserData.UserKey = INIT_KEY;
        UserData.UserMaxKey = BASE_MAX_KEY;

        // The user record is saved before slots are created from UserData.UserLevel.
        UserData.Save();

        //Add user slots
        CreateUserSlotsByLevel(UserData.UserLevel);

        SetupInitialUserSlots();

        //Setup initial user boutique
        int boutiqueId = 1; //only single boutique for now
        var boutique = GetBoutique(boutiqueId);

        // The floor and wallpaper grids and both capacities are copied from the boutique's
        // defaults.
        UserBoutique userBoutique = new UserBoutique
            {
                UserBoutiqueId = 1,
                BoutiqueId = boutiqueId,
                BoutiqueLevel = 1,
                FloorTileIdGrid = boutique.DefaultFloorTileIdGrid,
                WallpaperIdGrid = boutique.DefaultWallpaperIdGrid,
                RackCapacity = boutique.StartingCapacity,
                TableCapacity = boutique.StartingCapacity
            };

        userBoutique.Create();

        // Both capacities start at StartingCapacity, so a starting capacity of 10 records a total
        // of 20.
        UserStatLogger.TotalRackTablesCapacity = userBoutique.RackCapacity + userBoutique.TableCapacity;

        //Give user the initial furniture defined in BoutiqueDefaultFurniture table
        foreach (var df in Connection.Table<BoutiqueDefaultFurniture>().Where(x => x.BoutiqueId == boutiqueId).ToList())
        {
            //Add furniture at user boutique with its original settings
            new UserFurniture
            {
                // UserBoutiqueId is taken from df.BoutiqueId. This matches the new boutique only
                // because both ids are 1 here.
                FurnitureId = df.FurnitureId,
                PositionX = df.PositionX,
                PositionZ = df.PositionZ,
                RotationY = df.RotationY,
                FurnitureColorId = df.FurnitureColorId, //default color for initial furniture
                UserBoutiqueId = df.BoutiqueId
            }.Create();

            //Reflect to user inventory as well (i.e., the initial stock)
            var userFurnitureInventory = Connection.Table<UserFurnitureInventory>().Where(x => x.FurnitureId == df.FurnitureId).FirstOrDefault();

            // The inventory lookup matches on FurnitureId alone. If the default list holds the
            // same furniture twice, the first pass creates a quantity of 1 and the second raises
            // it to 2.
            if (userFurnitureInventory == null)
            {
                //Create new stock
                new UserFurnitureInventory
                {
                    FurnitureId = df.FurnitureId,
                    Quantity = 1
                }.Create();
            }
            else
            {
                //Increase stock if we have it
                userFurnitureInventory.Quantity += 1;
                userFurnitureInventory.Save();
            }
        }

        //Set initial mannequin with default outfit
        var character = GetCharacter(1); //female

        var userCharacter = new UserCharacter
        {
            CharacterId = character.CharacterId
        };

        // Create() runs before the worn items are built, because each worn item references
        // userCharacter.UserCharacterId.
        userCharacter.Create();

        var outfits = GetItemListForCharacter(character.CharacterId);
        // Every item returned for the character becomes a worn item; an empty list leaves the
        // character with no outfit.
        foreach (var item in outfits)
        {
            new UserCharacterWornItem
            {
                UserCharacterId = userCharacter.UserCharacterId,
                ItemId = item.ItemId
            }.Create();
        }
    }

    /// <summary>
    /// Simple key selectors that return the id of a MetaCategory or a Category.
    /// </summary>
    private static int GetMetaCategoryId(MetaCategory x)
    {
        return x.MetaCategoryId;
    }

    private static int GetCategoryId(Category x)
    {
        return x.CategoryId;
    }

    /// <summary>
    /// Only the members that return values, RunInTransaction and Table work. Every other member
    /// throws NotSupportedException, including Dispose and Close, so this object must not be
    /// wrapped in a using block.
    /// </summary>
    private class FakeConnection : ISQLiteConnection, IDisposable
    {
        public List<Action> CallBackList = new List<Action>();
        public FakeConnection()
        {
        }

        /// <summary>
        /// The callback is queued, not run; it takes effect only if code holding this object later
        /// invokes the entries in CallBackList.
        /// </summary>
        public void RunInTransaction(Action callBack)
        {
            CallBackList.Add(callBack);
        }

        public string DatabasePath { get { throw new NotSupportedException(); } }
        public IntPtr Handle { get { throw new NotSupportedException(); } }
        public bool IsInTransaction { get { throw new NotSupportedException(); } }
        public bool StoreDateTimeAsTicks { get { throw new NotSupportedException(); } }
        public bool TimeExecution { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool Trace { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int TransactionDepth { get { throw new NotSupportedException(); } }
        public void BeginTransaction()
        {
            throw new NotSupportedException();
        }
        public void Close()
        {
            throw new NotSupportedException();
        }
        public void Commit()
        {
            throw new NotSupportedException();
        }
        public ISQLiteCommand CreateCommand(string cmdText, params object[] ps)
        {
            throw new NotSupportedException();
        }
        public int CreateTable<T>()
        {
            throw new NotSupportedException();
        }
        public IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args)
        {
            throw new NotSupportedException();
        }
        public IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new()
        {
            throw new NotSupportedException();
        }
        public int Delete(object objectToDelete)
        {
            throw new NotSupportedException();
        }
        public int Delete<T>(object primaryKey)
        {
            throw new NotSupportedException();
        }
        public int DeleteAll<T>()
        {
            throw new NotSupportedException();
        }
        public void Dispose()
        {
            throw new NotSupportedException();
        }
        public int DropTable<T>()
        {
            throw new NotSupportedException();
        }

        public int Execute(string query, params object[] args)
        {
            throw new NotSupportedException();
        }
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            throw new NotSupportedException();
        }
        public object Find(object pk, ITableMapping map)
        {
            throw new NotSupportedException();
        }
        public T Find<T>(object pk) where T : new()
        {
            throw new NotSupportedException();
        }
        public T Get<T>(object pk) where T : new()
        {
            throw new NotSupportedException();
        }
        public ITableMapping GetMapping(Type type)
        {
            throw new NotSupportedException();
        }
        public int Insert(object obj)
        {
            throw new NotSupportedException();
        }
        public int Insert(object obj, string extra)
        {
            throw new NotSupportedException();
        }
        public int Insert(object obj, Type objType)
        {
            throw new NotSupportedException();
        }
        public int Insert(object obj, string extra, Type objType)
        {
            throw new NotSupportedException();
        }
        public int InsertAll(System.Collections.IEnumerable objects, bool beginTransaction = true)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Every Query overload returns a new empty list, whatever the SQL text.
        /// </summary>
        public List<object[]> Query(string query, params object[] args)
        {
            return new List<object[]>();
        }
        public List<object> Query(ITableMapping map, string query, params object[] args)
        {
            return new List<object>();
        }
        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            return new List<T>();
        }
        public void Rollback()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Reads go to the real connection from the Mvx-resolved DatabaseManager, so table queries
        /// see live data even though writes through this object do nothing.
        /// </summary>
        public ITableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>((SQLite.SQLiteConnection)Mvx.Resolve<DatabaseManager>().Connection);
        }

        /// <summary>
        /// Both Update overloads write nothing and report 0 rows changed.
        /// </summary>
        public int Update(object obj)
        {
            return 0;
        }

        public int Update(object obj, Type objType)
        {
            return 0;
        }
    }
}
