/*
 * Reads catalog data (products, customizations, items, props, characters, user characters,
 * animations, style tags) from the SQLite connection and keeps most tables in memory as
 * dictionaries or lists. Each cache is built the first time its backing field is null and is
 * reused afterwards. Many lookups build on each other: item-based checks go through ItemList,
 * character item lists join character_item rows with ItemList and CharacterList, and user
 * characters get their Character from CharacterList when first loaded. Worn-item changes are
 * written inside RunInTransaction so each batch of removals and additions is applied as one unit.
 */
using System;
using System.Linq;
using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvdaFen.Data;
using SellaZo.Models.DB;
using System.Linq.Expressions;
using UnityEngine;
using UnityExtensions;

public partial class UserDataService : IDataAccessObject, System.ComponentModel.INotifyPropertyChanged
{
    #region Product

    /// <summary>
    /// Each brand's list is built once from three queries, appended in order: products whose item
    /// matches the item/brand subquery, products in category 70 with this brand_id, and products
    /// whose category lies in the BEAUTY tab group's id range. The results are appended without
    /// removing duplicates. The stored list itself is returned, so callers that change it change
    /// the cache.
    /// </summary>
    public List<Product> GetProductListByBrand(int brandId)
    {
        if (!_productListByBrand.ContainsKey(brandId))
        {
            var conn = this.Connection;
            // These checks only log the condition; they do not leave the method, so the query
            // below still runs.
            if(conn == null) {
                var exp1 = new Exception("NullReferenceException:conn is null GetProductListByBrand(caught)");
                Debug.LogException(exp1);
            }
            if(_productListByBrand == null) {
                var exp2 = new Exception("NullReferenceException:GetProductListByBrand is null GetProductListByBrand(caught)");
                Debug.LogException(exp2);
            }
            _productListByBrand.Add(brandId, conn.Query<Product>(string.Format("SELECT * FROM product WHERE item_id IN (SELECT item.item_id FROM item, brand WHERE item.brand_id = {0});", brandId)));
            _productListByBrand[brandId].AddRange(conn.Query<Product>(string.Format("SELECT * FROM product WHERE category_id = 70 AND brand_id = {0};", brandId)));
            // The BEAUTY ids are reduced to a BETWEEN range, so gaps are included: ids {30, 31,
            // 35} query categories 30 through 35, including 32 to 34 whatever their tab group.
            var categoryIds = CategoryList.Where(x => x.Value.UITabGroupEnum == SellaZo.Models.DB.CategoryUITabGroupEnum.BEAUTY).Select(x => x.Key).ToList();
            // Min() and Max() throw InvalidOperationException on an empty list, so the range query
            // needs at least one BEAUTY category.
            if (categoryIds.Count > 0)
            {
                // If category not exist, product must not be added. 
                _productListByBrand[brandId].AddRange(conn.Query<Product>(string.Format("SELECT * FROM product WHERE category_id BETWEEN {1} AND {2} AND brand_id = {0};", brandId, categoryIds.Min(), categoryIds.Max())));
            }

        }

        return _productListByBrand[brandId];
    }

    /// <summary>
    /// Creates the dictionary on first access, so readers never see null.
    /// </summary>
    private IDictionary<int, List<Product>> ProductListByCategory
	{
		get
		{
			if (_productListByCategory == null)
			{
				_productListByCategory = new Dictionary<int, List<Product>>();
			}

			return _productListByCategory;
		}
	}

	/// <summary>
	/// Products with a minimum VIP level above zero, keyed by item id rather than product id.
	/// Dictionary.Add throws if two such products share an item id.
	/// </summary>
	public IDictionary<int, Product> VipShopProductList
	{
		get {
			if (_vipShopProductList == null)
			{
                _vipShopProductList = new Dictionary<int, Product>();
				foreach (var keyValPair in ProductList)
				{
					if (keyValPair.Value.GetMinVipLevel() > 0)
					{
                        _vipShopProductList.Add(keyValPair.Value.GetItemId(), keyValPair.Value);
					}
				}
			}
			return _vipShopProductList;
		}
	}

	/// <summary>
	/// Gets the product list of. Used in the Closet.
	/// </summary>
	/// <returns>The product list of.</returns>
    public IEnumerable<Product> GetProductListByCategory(int categoryId)
    {
        // A deferred filter over the cached ProductList: it runs again on each enumeration and
        // does not touch the database.
        return ProductList.Values.Where(x => x.CategoryId == categoryId);
    }

   private IDictionary<int, List<YouCustomization>> YouCustomizationListByCategory {
		get {
			if (_youCustomtizationListByCategory == null) {
				_youCustomtizationListByCategory = new Dictionary<int, List<YouCustomization>> ();
			}

			return _youCustomtizationListByCategory;
		}
	}

	/// <summary>
	/// Customizations with a minimum VIP level above zero, taken from YouCustomizationDict and
	/// keyed by item id. A repeated item id makes Add throw.
	/// </summary>
	public IDictionary<int, YouCustomization> VipShopYouCustomizationList {
		get {
			if (_vipShopYouCustomizationList == null) {
				_vipShopYouCustomizationList = new Dictionary<int, YouCustomization> ();
				foreach (var keyValPair in YouCustomizationDict) {
					if (keyValPair.Value.GetMinVipLevel () > 0) {
						_vipShopYouCustomizationList.Add (keyValPair.Value.GetItemId (), keyValPair.Value);
					}
				}
			}
			return _vipShopYouCustomizationList;
		}
	}

	/// <summary>
	/// Gets the you customization list on category.
	/// </summary>
	/// <returns>The you customization list on category.</returns>
	/// <param name="categoryId">Category identifier.</param>
	public IEnumerable<YouCustomization> GetYouCustomizationListByCategory (int categoryId)
	{
        // Queries the database once per category and then serves the stored list. The id is an
        // int, so string.Format inserts plain digits into the SQL.
        if (!YouCustomizationListByCategory.ContainsKey (categoryId)) {
			YouCustomizationListByCategory.Add (categoryId, Connection.Query<YouCustomization> (string.Format (@"SELECT * FROM you_customization WHERE item_id IN " +
				"(SELECT item.item_id FROM item, category WHERE item.category_id = {0} );", categoryId)
            )); 
        }

        return YouCustomizationListByCategory [categoryId];
	}

	public Product GetProductByItemId (int itemId)
	{
        // The item-id index is built once from ProductList and skips products whose ItemId is zero
        // or negative. ToDictionary throws ArgumentException if two products share an item id. The
        // build is wrapped in the controller's profiling calls.
        if (ProductListByItemKey == null)
        {
            GameController.Instance.StartProfile("ProductListByItemKey");
            ProductListByItemKey = ProductList.Values.Where(x => x.ItemId > 0).ToDictionary(x => x.ItemId);
            GameController.Instance.EndProfile("ProductListByItemKey");
        }

        // Any exception during the lookup is swallowed and reported as null, the same result as an
        // unknown id.
        try
        {
            if (ProductListByItemKey.ContainsKey(itemId))
            {
                return ProductListByItemKey[itemId];
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
	}

	public YouCustomization GetYouCustomizationByItemId (int itemId)
	{
		// Returns null for an item id with no customization.
		if (YouCustomizationByIdDict.ContainsKey (itemId)) {
			return YouCustomizationByIdDict [itemId];
		}

		return null;
	}

	public YouCustomization GetYouCustomization (int youCustId)
	{
		// Returns null for an unknown customization id.
		if (!YouCustomizationDict.ContainsKey (youCustId)) {
			return null;
		}

		return YouCustomizationDict [youCustId];
	}

	public IDictionary<int, YouCustomization> YouCustomizationDict {
		get {
			if (_youCustomizationDict == null) {
				// Keyed by customization id. ToDictionary throws if the table contains a repeated
				// id.
				_youCustomizationDict = GetYouCustomizationTable ().ToDictionary (x => x.YouCustomizationId);
			}
			return _youCustomizationDict;
		}
	}

	public IDictionary<int, YouCustomization> YouCustomizationByIdDict {
		get {
			if (_youCustomizationByIdDict == null) {
				// Keyed by item id, over a second read of the same table. A repeated ItemId makes
				// ToDictionary throw.
				_youCustomizationByIdDict = GetYouCustomizationTable ().ToDictionary (x => x.ItemId);
			}
			return _youCustomizationByIdDict;
		}
	}

	public IDictionary<int, Product> ProductList {
		get {
			if (_ProductList == null) {
				// Every product, keyed by ProductId. Several lookups and VIP filters are derived
				// from this dictionary.
				_ProductList = GetProductTable ().ToDictionary (x => x.ProductId);
			}
			return _ProductList;
		}
	}

    public bool IsAccessory(int category)
    {
        // Unknown category ids give null and so return false.
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null)
        {
            // Only the category itself and its direct parent are checked. A category whose
            // grandparent is 20, but not its parent, returns false.
            if (cat.ParentCategoryId == 20 || cat.CategoryId == 20)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsBagOrPurse(int category)
    {
        // Both ids count as bags here. IsPurse accepts only 9.
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null)
        {
            //"Purse": "9", "Small Bag": "6"
            if (cat.CategoryId == 6 || cat.CategoryId == 9)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// PlayerBag is quite similar as Purse.
    /// </summary>
    /// <returns><c>true</c>, if purse was ised, <c>false</c> otherwise.</returns>
    /// <param name="category">Category.</param>
    public bool IsPurse(int category)
    {
        var cat = CategoryList.Where(x => x.Key == category).Select(x => x.Value).FirstOrDefault();
        if (cat != null)
        {
            //"Purse": "9", "Small Bag": "6"
            if (cat.CategoryId == 9)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsAccessory(SellaZo.Models.DB.Item item)
    {
        // This overload tests MetaCategoryId, not CategoryId as the int overloads do, so the two
        // kinds of check are not interchangeable.
        if (item.MetaCategoryId == 6) //Shop_Cat_Accessories = 6;
        {
            return true;
        }

        return false;
    }

    public bool IsAccessory(IDressupObject dObj)
    {
        // Items missing from ItemList count as not accessories rather than raising an error.
        var item = GetItem(dObj.GetItemId());
        if (item == null)
        {
            return false;
        }

        if (item.MetaCategoryId == 6) //Shop_Cat_Accessories = 6;
        {
            return true;
        }

        return false;
    }

    #endregion

    #region ProductBehaviour

    public ITableQuery<ProductBehaviour> GetProductBehaviourTable()
    {
        return Connection.Table<ProductBehaviour>();
    }

    public IDictionary<int, ProductBehaviour> ProductBehaviourList
    {
        get
        {
            if (_ProductBehaviourList == null)
            {
                // Built once, keyed by ProductBehaviourId. ToDictionary throws on repeated ids.
                _ProductBehaviourList = GetProductBehaviourTable().ToDictionary(x => x.ProductBehaviourId);
            }
            return _ProductBehaviourList;
        }
    }

    public ProductBehaviour GetProductBehaviour(int ProductBehaviourId)
    {
        ProductBehaviour value;
        // Missing ids give null instead of throwing KeyNotFoundException.
        return !ProductBehaviourList.TryGetValue(ProductBehaviourId, out value) ? null : value;
    }

    public ProductBehaviour GetProductBehaviour(Product product)
    {
        // A missing behaviour is logged as an error, but null is still returned, so callers must
        // check.
        ProductBehaviour productBehaviour = GetProductBehaviour(product.ProductBehaviourId);
        if (productBehaviour == null)
        {
            UnityEngine.Debug.LogErrorFormat("Product {0} does not have ProductBehaviour", product.ProductId);
        }
        return productBehaviour;
    }

    #endregion

    #region Item

    public ITableQuery<Item> GetItemTable()
    {
        return Connection.Table<Item>();
    }

    public IDictionary<int, Item> ItemList
    {
        get
        {
            if (_ItemList == null)
            {
                // The full item table, loaded once and keyed by ItemId. GetItem and the character
                // item lists read from it.
                _ItemList = GetItemTable().ToDictionary(x => x.ItemId);
            }
            return _ItemList;
        }
    }

    public Item GetItem(int itemId)
    {
        Item value;
        return !ItemList.TryGetValue(itemId, out value) ? null : value;
    }

    #endregion

    #region Props

    public ITableQuery<Props> GetPropsTable()
    {
        return Connection.Table<Props>();
    }

    public IDictionary<int, Props> PropsList
    {
        get
        {
            if (_PropsList == null)
            {
                // Loaded once, keyed by PropsId.
                _PropsList = GetPropsTable().ToDictionary(x => x.PropsId);
            }
            return _PropsList;
        }
    }

    public Props GetProps(int propsId)
    {
        Props value;
        return !PropsList.TryGetValue(propsId, out value) ? null : value;
    }

    #region AppLibrary3DLayerConflict

    public IList<AppLibrary3DLayerConflict> AppLibrary3DLayerConflictList
    {
        get
        {
            if (_AppLibrary3DLayerConflictList == null)
            {
                // The conflict rows are copied into a list on first access and reused afterwards.
                _AppLibrary3DLayerConflictList = GetAppLibrary3DLayerConflictTable().ToList();
            }
            return _AppLibrary3DLayerConflictList;
        }
    }
    #endregion

    #endregion

    #region StyleTag

    public ITableQuery<StyleTag> GetStyleTagTable()
    {
        return Connection.Table<StyleTag>();
    }

    public IEnumerable<StyleTag> GetAssetTagList(StyleTag.ObjectTypeEnum type, int objectId)
    {
        // Maps the enum to the lowercase object_type text used in the table.
        string typeStr = string.Empty;
        switch (type)
        {
            case StyleTag.ObjectTypeEnum.Character:
                typeStr = "character";
                break;
            case StyleTag.ObjectTypeEnum.Product:
                typeStr = "product";
                break;
            case StyleTag.ObjectTypeEnum.Furniture:
                typeStr = "furniture";
                break;
        }

        // Returns a deferred table query that is not cached, so each enumeration queries the
        // database.
        return GetStyleTagTable().Where(x => x.ObjectId == objectId && x.ObjectType == typeStr);
    }

    #endregion

    public IList<Item> GetItemListForCharacter(int characterId)
    {
        // A known character gets the cached list itself. An unknown one gets a new empty list, so
        // the result is never null.
        if (CharacterItemList.ContainsKey(characterId))
        {
            return CharacterItemList[characterId];
        }

        return new List<Item>();
    }

    public ITableQuery<CharacterItem> GetCharacterItemTable()
    {
        return Connection.Table<CharacterItem>();
    }

	/// <summary>
	/// Gets the full character item list.
	/// </summary>
	/// <returns>The full character item list.</returns>
	public List<CharacterItem> GetFullCharacterItemList()
	{
		// The subquery keeps only rows whose character_id still exists in the character table.
		return Connection.Query<CharacterItem>("SELECT * FROM character_item WHERE character_id IN (SELECT character_id FROM character);");
	}

	/// <summary>
	/// Gets the character item list. character_id - item list
	/// </summary>
	/// <value>The character item list.</value>
	public IDictionary<int, IList<Item>> CharacterItemList
    {
        get
        {
            if (_CharacterItemList == null)
            {
                _CharacterItemList = new Dictionary<int, IList<Item>>();

				// Every character id found in the rows gets an entry, even when all of its items
				// are later skipped. Each entry ends up with an empty or partial list.
				foreach (var asset in GetFullCharacterItemList())
                {
                    if (!_CharacterItemList.ContainsKey(asset.CharacterId))
                    {
                        _CharacterItemList.Add(asset.CharacterId, new List<Item>());
                    }
					var item = GetItem(asset.ItemId);
					if (item != null) {
						// Face-shape JSON items are left out for characters of type customer.
						// GetCharacter must find the character here, because its CharacterType is
						// read directly.
						if (item.AssetType == "json" && item.JsonType == "face_shape" && GetCharacter (asset.CharacterId).CharacterType == "customer") {
							continue;
						}
						_CharacterItemList [asset.CharacterId].Add (item);
					}
					else {
						// Rows pointing at items missing from ItemList are logged and skipped.
						Debug.Log ("asset.ItemId is null: " + asset.ItemId);
					}
                }
            }

            return _CharacterItemList;
        }
    }

    #region Animation

    public ITableQuery<SellaZo.Models.DB.Animation> GetAnimationTable()
    {
        return Connection.Table<SellaZo.Models.DB.Animation>();
    }


    public IList<SellaZo.Models.DB.Animation> AnimationList
    {
        get
        {
            if (_animationList == null)
            {
                // The table is read once into a list. Later changes to the table are not seen.
                _animationList = new List<SellaZo.Models.DB.Animation>(GetAnimationTable());
            }
            return _animationList;
        }
    }

    #endregion

    #region Character

    public Character GetCharacter(int characterId)
    {
        // A linear search that returns the first match, or null.
        return CharacterList.FirstOrDefault(x => x.CharacterId == characterId);
    }

    public Character GetCharacterByName(string characterName)
    {
        return CharacterList.FirstOrDefault(x => x.Name == characterName);
    }

    public ITableQuery<Character> GetCharacterTable()
    {
        return Connection.Table<Character>();
    }

    public IList<Character> CharacterList
    {
        get
        {
            if (_CharacterList == null)
            {
                _CharacterList = new List<Character> (GetCharacterTable());
            }
            return _CharacterList;
        }
    }

    #endregion

    #region UserCharacter

    public UserCharacter GetUserCharacter(int userCharacterId)
    {
        return UserCharacterList.FirstOrDefault(x => x.UserCharacterId == userCharacterId);
    }

    public UserCharacter GetUserCharacterByCharacterId(int characterId)
    {
        return UserCharacterList.FirstOrDefault(x => x.CharacterId == characterId);
    }

    private ITableQuery<UserCharacter> GetUserCharacterTable()
    {
        return Connection.Table<UserCharacter>();
    }

    // Note: This doesn't update automatically. Use the add and remove methods!
    public ObservableCollection<UserCharacter> UserCharacterList
    {
        get
        {
            if (_UserCharacterList == null)
            {
                // Each loaded row gets its Character set from CharacterList, so CharacterList is
                // loaded first if needed.
                _UserCharacterList = new ObservableCollection<UserCharacter>(GetUserCharacterTable().Do(x => 
                    {
                        x.Character = GetCharacter(x.CharacterId);
                    }));
            }
            return _UserCharacterList;
        }
    }

    public void SaveUserCharacterWornItems(UserCharacter userCharacter, IEnumerable<Item> newOutfit)
    {
        // The saved outfit is read into an array before any change. Both the removal and addition
        // sets are then worked out against the state before the save.
        var currentSavedOutfit = GetUserCharacterWornItemTable().Where(x => x.UserCharacterId == userCharacter.UserCharacterId).ToArray();

        // Remove the items that aren't in the new outfit
        var removeItems = currentSavedOutfit.Where(x => newOutfit.All(y => x.ItemId != y.ItemId)).ToArray();

        // Removals and additions run in a single transaction, so a partial outfit is not saved.
        // The newOutfit sequence is enumerated more than once, so it should give the same items
        // each time.
        Connection.RunInTransaction(() =>
        {
            foreach (var removeItem in removeItems)
            {
                removeItem.Remove();
            }
            // Add the items of the new outfit that aren't saved yet
            foreach (var addItem in newOutfit.Where(y => currentSavedOutfit.All(x => x.ItemId != y.ItemId)).ToArray())
                AddUserWormItem(userCharacter.UserCharacterId, addItem.ItemId);
        });
    }


    public void RemoveUserCharacterWornBags()
    {
        try
        {
           // Loads the worn-item rows of every user character, not just one, and filters them in
           // memory by item category 6.
           var removeItems = GetUserCharacterWornItemTable().ToArray().Where(x => GetItem(x.ItemId).CategoryId == 6).ToArray();//6 means bags

            // All matching rows are removed in one transaction.
            Connection.RunInTransaction(() =>
            {
                foreach (var removeItem in removeItems)
                {
                    removeItem.Remove();
                }
            });

        }
        catch (Exception exp)
        {
            // Any exception, whether from the item lookups or the transaction, is logged and not
            // rethrown to the caller.
            Debug.LogException(exp);
        }
    }

    #endregion
}
