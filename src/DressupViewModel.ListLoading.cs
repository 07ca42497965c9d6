/*
 * Fills the dressup screen's selection panel for the current tab and runs the gem-based early
 * unlock. Category and brand tabs build icon strips, with separate builders for character and
 * mannequin modes. The worn, contest, VIP shop and daily special tabs hide the strip and load item
 * lists directly. Each item loader sets _dressupObjects, calls SetDefaultDressupObjects, then
 * calls Filter with UserDataService.DressupFilterParm. The Worn tab saves the active filter into
 * LastFilterParm and installs a fresh DRESS_UP filter. Other tabs put back a saved filter before
 * loading, so Filter sees the user's previous choices again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RAIN.Core;
using SellaZo.Models.DB;
using SellaZo.Services;



    public partial class DressupViewModel : BaseViewModel, IDressupViewModel
    {
        /// <summary>
        /// Returns FirstRackTime from the user's asset record for product objects. It returns 0 for
        /// non-products and for products with no asset record, so 0 means "no record" rather than a
        /// real time.
        /// </summary>
        private float _getFirstStockTime(IDressupObject dressupObject)
        {
            if (dressupObject.IsProduct())
            {
                UserProduct userProduct = UserDataService.GetUserAsset(dressupObject.GetProductId());
                if (userProduct != null)
                    return userProduct.FirstRackTime;
            }

            return 0;
        }

        /// <summary>
        /// Character-mode builder. For Fashion, Beauty, Look and Accessory, the category strip is
        /// rebuilt only when _LastSelectedCat differs from the tab. Reselecting the same tab keeps
        /// the existing CategoryList. In every strip, the entry with id 0 and image "category_all"
        /// sits at index 0. That is why the "select first" option opens index 1, the first real
        /// category, and needs Count &gt; 1.
        /// </summary>
        private void _loadSubcategoryElements(bool selectFirstCategory = false)
        {
            // catList is narrowed below with Where and OrderBy. These LINQ queries stay lazy and
            // are only evaluated when the foreach enumerates them.
            IEnumerable<KeyValuePair<int, Category>> catList = UserDataService.CategoryList;
            var clist = new ObservableCollection<ElementViewModel>();

            switch (SelectedTab)
            {
                case DressupTabEnum.Fashion:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = true;
                    // Puts back the filter saved when the Worn tab was entered. LastFilterParm is
                    // then cleared so the filter is restored only once.
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    // Fashion categories are those with MetaCategoryId 1. The rebuild is skipped
                    // when the Fashion strip is already the cached one.
                    if (_LastSelectedCat != DressupTabEnum.Fashion)
                    {                        
                        clist.Add(new ElementViewModel(0, _onCategorySelected, "category_all"));
                        foreach (KeyValuePair<int, Category> cat in catList.Where(x => x.Value.MetaCategoryId == 1))
                        {
                            // Categories that can't be dressed are skipped. OnlyForYou categories
                            // are also skipped, because the Beauty, Look and Accessory tabs list
                            // those.
                            if (!cat.Value.CanDressup || cat.Value.OnlyForYou)
                                continue;

                            clist.Add(new ElementViewModel(cat.Value.CategoryId, _onCategorySelected, cat.Value.CategoryImagePath));
                        }

                        CategoryList = clist;
                        _LastSelectedCat = DressupTabEnum.Fashion;
                    }
                    DressupTabType = DressupTabTypeEnum.Category;

                    // CategoryList may be the cached strip from an earlier build. Count > 1
                    // guarantees at least one real entry after the "all" entry.
                    if (selectFirstCategory && CategoryList.Count > 1)
                        _onCategorySelected(CategoryList[1].Index);

                    break;

                case DressupTabEnum.Beauty:
                case DressupTabEnum.Look:
                case DressupTabEnum.Accessory:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = true;

                    // The three tabs share one cache key, and the comparison is against
                    // SelectedTab itself. Moving between Beauty, Look and Accessory therefore
                    // always rebuilds the strip.
                    if (_LastSelectedCat != SelectedTab)
                    {
                        GameController.Instance.Log ("SelectedTab: " + SelectedTab);
                        clist.Add(new ElementViewModel(0, _onYouCustomizationSelected, "category_all"));

                        // Accessory keeps purse categories and accessory categories except key 20.
                        // Beauty keeps MetaCategoryId 2. Look keeps MetaCategoryId 2 or 6,
                        // excluding CategoryId 20.
                        if (SelectedTab == DressupTabEnum.Accessory)
                            catList = catList.Where(x => UserDataService.IsPurse(x.Key) || (UserDataService.IsAccessory(x.Key) && x.Key != 20));
                        else if (SelectedTab == DressupTabEnum.Beauty)
                            catList = catList.Where(x => x.Value.MetaCategoryId == 2);
                        else if (SelectedTab == DressupTabEnum.Look)
                            catList = catList.Where(x => (x.Value.MetaCategoryId == 2 || x.Value.MetaCategoryId == 6) && x.Value.CategoryId != 20);

                        // Here the saved filter is put back inside the rebuild block. It is only
                        // restored when the strip is actually rebuilt, unlike the Fashion case,
                        // which restores on every call.
                        if (LastFilterParm != null)
                        {
                            UserDataService.DressupFilterParm = LastFilterParm;
                            LastFilterParm = null;
                        }

                        // Ordering is applied after the tab filter, so entries appear by
                        // Category.Order within the chosen subset.
                        catList = catList.OrderBy(x => x.Value.Order);

                        foreach (KeyValuePair<int, Category> cat in catList)
                        {
                            // Keeps only bag or purse categories and OnlyForYou categories. For
                            // example, a Beauty category with OnlyForYou false that is not a bag
                            // or purse is dropped.
                            if (!UserDataService.IsBagOrPurse(cat.Key) && !cat.Value.OnlyForYou) //This condition skip non bag/purse + other category which are not marked as only for you 
                                continue;

                            // When the look can't be changed, categories 15 and 16 are left out of
                            // the strip.
                            if (!CanChangeLook)
                            {
                                if (cat.Value.CategoryId == 16 || cat.Value.CategoryId == 15)
									continue;
                            }

                            // Each entry carries its own click handler. Bag and purse categories
                            // go to _onCategorySelected, and every other category goes to
                            // _onYouCustomizationSelected.
                            Action<int> selectedAction = _onYouCustomizationSelected;

                            if (UserDataService.IsBagOrPurse(cat.Key))
                                selectedAction = _onCategorySelected;

                            clist.Add(new ElementViewModel(cat.Value.CategoryId, selectedAction, cat.Value.CategoryImagePath));
                        }

                        CategoryList = clist;
                        _LastSelectedCat = SelectedTab;
                    }

                    DressupTabType = DressupTabTypeEnum.Category;

                    // The first real entry is opened through _onYouCustomizationSelected directly,
                    // not through the action stored on that entry.
                    if (selectFirstCategory && CategoryList.Count > 1)
                        _onYouCustomizationSelected(CategoryList[1].Index);

                    break;

                case DressupTabEnum.Brand:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = true;
                    // Unlike the category tabs, the brand strip has no cache. It is rebuilt into a
                    // new collection on every call and then assigned to BrandList.
                    var bList = new ObservableCollection<ElementViewModel>();
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    bList.Add(new ElementViewModel(0, _onBrandSelected, "category_all"));
                    foreach (Brand brand in UserDataService.BrandList)
                    {
                        // Only brands flagged CanDressup get an icon. Their BrandId is passed to
                        // _onBrandSelected when the icon is clicked.
                        if (brand.CanDressup)
                            bList.Add(new ElementViewModel(brand.BrandId, _onBrandSelected, brand.BrandImagePath));
                    }
                    BrandList = bList;
                    DressupTabType = DressupTabTypeEnum.Brand;

                    if (selectFirstCategory && BrandList.Count > 1)
                        _onBrandSelected(BrandList[1].Index);

                    break;

                // The Worn tab hides the strip and shows worn items under a fresh DRESS_UP filter.
                // The current filter is saved first so other tabs can restore it. The swap must
                // happen before _loadCurrentWornItems, because that loader filters with
                // UserDataService.DressupFilterParm.
                case DressupTabEnum.Worn:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = false;
                    ShowRemoveAll = true;
                    ShowSeparateLine = false;
                    LastFilterParm = UserDataService.DressupFilterParm;
                    UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
                    _loadCurrentWornItems();
                    // The camera is only updated in character mode, and only when a dressup
                    // manager exists.
                    if (DressupMode == DressupModeEnum.Character && _dressupManager != null)
                    {
                        _dressupManager.UpdateDressupCamera(0); 
                    }
                    break;

                // The Contest, VipShop and DailySpecial tabs follow the same pattern. Each hides
                // the strip, restores any saved filter, loads its own item list, and in character
                // mode updates the camera.
                case DressupTabEnum.Contest:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    _loadContestItems();
                    if (DressupMode == DressupModeEnum.Character && _dressupManager != null)
                    {
                        _dressupManager.UpdateDressupCamera(0); 
                    }
                    break;

                case DressupTabEnum.VipShop:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    _loadVipShopItems();
                    if (DressupMode == DressupModeEnum.Character && _dressupManager != null)
                    {
                        _dressupManager.UpdateDressupCamera(0);
                    }
                    break;

                case DressupTabEnum.DailySpecial:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    _loadDailySpecialItems();
                    if (DressupMode == DressupModeEnum.Character && _dressupManager != null)
                    {
                        _dressupManager.UpdateDressupCamera(0);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mannequin-mode builder. It empties CategoryList and BrandList in place, so both must
        /// already exist. It rebuilds on every call with no _LastSelectedCat cache. Categories are
        /// kept only if whiteList contains them, tested with List.Contains on the Category objects.
        /// </summary>
        private void _loadMannequinSubcategoryElements(List<Category> whiteList, bool selectFirstCategory = false)
        {
            CategoryList.Clear();
            BrandList.Clear();

            IEnumerable<KeyValuePair<int, Category>> catList = UserDataService.CategoryList;

            switch (SelectedTab)
            {
                case DressupTabEnum.Fashion:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }

                    CategoryList.Add(new ElementViewModel(0, _onCategorySelected, "category_all"));
                    // Fashion here applies no MetaCategoryId test. The whitelist, together with
                    // the CanDressup and OnlyForYou checks, decides which categories appear.
                    foreach (KeyValuePair<int, Category> cat in catList)
                    {
                        if (!cat.Value.CanDressup || cat.Value.OnlyForYou || !whiteList.Contains(cat.Value))
                            continue;

                        CategoryList.Add(new ElementViewModel(cat.Value.CategoryId, _onCategorySelected, cat.Value.CategoryImagePath));
                    }
                    DressupTabType = DressupTabTypeEnum.Category;

                    if (selectFirstCategory && CategoryList.Count > 1)
                        _onCategorySelected(CategoryList[1].Index);

                    break;

                case DressupTabEnum.Beauty:
                case DressupTabEnum.Look:
                case DressupTabEnum.Accessory:
                    
                    // The tab filters match character mode, but no ordering by Order is applied
                    // and ShowSeparateLine is left unchanged.
                    if (SelectedTab == DressupTabEnum.Accessory)
                        catList = catList.Where(x => UserDataService.IsPurse(x.Key) || (UserDataService.IsAccessory(x.Key) && x.Key != 20));
                    else if (SelectedTab == DressupTabEnum.Beauty)
                        catList = catList.Where(x => x.Value.MetaCategoryId == 2);
                    else if (SelectedTab == DressupTabEnum.Look)
                        catList = catList.Where(x => (x.Value.MetaCategoryId == 2 || x.Value.MetaCategoryId == 6) && x.Value.CategoryId != 20);

                    ShowFilter = true;
                    ShowRemoveAll = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }

                    // The "all" entry is added only once a matching category is found. If nothing
                    // matches, CategoryList stays empty and the else branch below clears the item
                    // list.
                    bool isAllCategoryWasAdded = false;
                    foreach (KeyValuePair<int, Category> cat in catList)
                    {
                        // Only OnlyForYou categories in the whitelist are kept, so bag and purse
                        // categories without OnlyForYou are excluded here. Every entry uses
                        // _onYouCustomizationSelected.
                        if (!cat.Value.OnlyForYou || !whiteList.Contains(cat.Value))
                            continue;
                        else if (!isAllCategoryWasAdded)
                        {
                            isAllCategoryWasAdded = true;
                            CategoryList.Add(new ElementViewModel(0, _onYouCustomizationSelected, "category_all"));
                        }

                        CategoryList.Add(new ElementViewModel(cat.Value.CategoryId, _onYouCustomizationSelected, cat.Value.CategoryImagePath));
                    }

                    DressupTabType = DressupTabTypeEnum.Category;

                    // The else branch runs whenever no first category is opened: either selection
                    // wasn't requested or the strip is empty. It then sets DressupObjectList to
                    // null and calls ReInitAllItems.
                    if (selectFirstCategory && CategoryList.Count > 1)
                        _onYouCustomizationSelected(CategoryList[1].Index);
                    else
                    {
                        DressupObjectList = null;
                        ReInitAllItems();
                    }
                    break;

                case DressupTabEnum.Brand:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    BrandList.Add(new ElementViewModel(0, _onBrandSelected, "category_all"));
                    foreach (Brand brand in UserDataService.BrandList)
                    {
                        // Brands 22 to 25 are excluded by id. Unlike character mode, no CanDressup
                        // check is applied.
                        if (brand.BrandId == 22 ||
                            brand.BrandId == 23 ||
                            brand.BrandId == 24 ||
                            brand.BrandId == 25)
                            continue;

                        BrandList.Add(new ElementViewModel(brand.BrandId, _onBrandSelected, brand.BrandImagePath));
                    }
                    DressupTabType = DressupTabTypeEnum.Brand;

                    if (selectFirstCategory && BrandList.Count > 1)
                        _onBrandSelected(BrandList[1].Index);

                    break;

                // This saves and replaces the filter exactly as the character-mode Worn case does,
                // before loading worn items.
                case DressupTabEnum.Worn:
                    ShowFilter = false;
                    ShowRemoveAll = true;
                    LastFilterParm = UserDataService.DressupFilterParm;
                    UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    _loadCurrentWornItems();
                    break;

                case DressupTabEnum.Contest:
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    _loadContestItems();
                    break;

                case DressupTabEnum.VipShop:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    _loadVipShopItems();
                    break;

                case DressupTabEnum.DailySpecial:
                    DressupTabType = DressupTabTypeEnum.Hidden;
                    ShowFilter = true;
                    ShowRemoveAll = false;
                    ShowSeparateLine = false;
                    if (LastFilterParm != null)
                    {
                        UserDataService.DressupFilterParm = LastFilterParm;
                        LastFilterParm = null;
                    }
                    _loadDailySpecialItems();
                    // This builder can run outside character mode, so the camera update still
                    // depends on DressupMode being Character.
                    if (DressupMode == DressupModeEnum.Character && _dressupManager != null)
                    {
                        _dressupManager.UpdateDressupCamera(0);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Requires _dressupManager to be set, since it is dereferenced directly. The list comes
        /// from GetCurrentWornList and may be extended in place.
        /// </summary>
        private void _loadCurrentWornItems()
        {
            List<IDressupObject> currentWornList = _dressupManager.GetCurrentWornList(false);

            // For staff characters, the equipped pose and expression are added to the worn list.
            // They are looked up through the matching user character record.
            if(_dressupManager is CharacterDressupManager
                && (_dressupManager as CharacterDressupManager).Character.IsStaff())
            {
                var userCharacter = UserDataService.GetUserCharacterByCharacterId((_dressupManager as CharacterDressupManager).Character.CharacterId);

                // Only the first equipped pose entry is used. If nothing is equipped or the pose
                // id has no Pose, nothing is added. The expression lookup below follows the same
                // rule.
                var userEquippedPose = UserDataService.GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Pose)
                                                        .FirstOrDefault();
                if (userEquippedPose != null)
                {
                    var pose = UserDataService.GetPose(userEquippedPose.EquipId);
                    if (pose != null)
                        currentWornList.Add(pose);
                }

                var userEquippedExpression = UserDataService.GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Expression)
                                                            .FirstOrDefault();
                if (userEquippedExpression != null)
                {
                    var expression = UserDataService.GetExpression(userEquippedExpression.EquipId);
                    if (expression != null)
                        currentWornList.Add(expression);
                }
            }

            // The worn list replaces the loaded items, and then the current filter is applied.
            // Here that filter is the fresh DRESS_UP filter set by the Worn tab.
            _dressupObjects = currentWornList;
            SetDefaultDressupObjects(true, true, false);

            Filter(UserDataService.DressupFilterParm);
        }

        /// <summary>
        /// Lists the great-reward items of every contest returned by GetCheatAllContestList. Each
        /// item is looked up by id and deduplicated, so only the first contest that rewards a given
        /// item id keeps an entry.
        /// </summary>
        private void _loadCheatAllContestItems()
        {
            List<Contest> contestList = GameController.Instance.ContestService.GetCheatAllContestList();
            List<IDressupObject> dressupObjects = new List<IDressupObject>();
            List<int> existingItemIdList = new List<int>();

            foreach (Contest contest in contestList)
            {
                if (contest.RewardGreatType == "item")
                {
                    int itemId = contest.RewardGreatValue;
                    Item item = UserDataService.GetItem(itemId);
                    if (item != null)
                    {
                        // In mannequin mode, items whose category can't be dressed are skipped
                        // before deduplication.
                        if (DressupMode == DressupModeEnum.Mannequin
                            && !UserDataService.CanDressup(item.CategoryId))
                            continue;

                        if (!existingItemIdList.Contains(itemId))
                        {
                            dressupObjects.Add(new ContestRewardItem(contest.ContestId, itemId, contest.RewardItemName, true));
                            existingItemIdList.Add(itemId);
                        }
                    }
                }
            }

            _dressupObjects = dressupObjects;
            SetDefaultDressupObjects(true, true, false);

            Filter(UserDataService.DressupFilterParm);
        }

        /// <summary>
        /// Lists items from finished contests whose great reward is an item. If two contests reward
        /// item 500, only the ContestRewardItem for the first contest is kept.
        /// </summary>
        private void _loadContestItems()
        {
            List<Contest> contestList = GameController.Instance.ContestService.AllFinishContestList;
            List<IDressupObject> dressupObjects = new List<IDressupObject>();
            Dictionary<int, Item> dressupObjectsDict = new Dictionary<int, Item>();

            foreach (Contest contest in contestList)
            {
                if (contest.RewardGreatType == "item")
                {
                    int itemId = contest.RewardGreatValue;
                    // The item is resolved through the contest, while itemId is taken from
                    // RewardGreatValue. itemId is the key used for deduplication and the id stored
                    // on the reward entry.
                    Item item = contest.GetRewardItem(UserDataService);
                    if (item != null)
                    {
                        if (DressupMode == DressupModeEnum.Mannequin
                            && !UserDataService.CanDressup(item.CategoryId))
                            continue;

                        // Items that IsItemExist reports missing are listed only if the user has
                        // unlocked them, with the last constructor argument false. These entries
                        // bypass the dictionary, so such an item is added once per contest that
                        // rewards it.
                        if (!GameController.Instance.OmgBundleUpdateService.IsItemExist(item))
                        {
                            if (UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), item.ItemId))
                            {
                                ContestRewardItem contestRewardItem = new ContestRewardItem(contest.ContestId, itemId, contest.RewardItemName, false);
                                dressupObjects.Add(contestRewardItem);
                            }

                            continue;
                        }


                        // Available items are deduplicated by item id. The last constructor
                        // argument is true for these.
                        if (!dressupObjectsDict.ContainsKey(itemId))
                        {
                            ContestRewardItem contestRewardItem = new ContestRewardItem(contest.ContestId, itemId, contest.RewardItemName, true);
                            dressupObjects.Add(contestRewardItem);
                            dressupObjectsDict.Add(itemId, item);
                        }
                    }
                }
            }

            _dressupObjects = dressupObjects;
            SetDefaultDressupObjects(true, true, false);

            Filter(UserDataService.DressupFilterParm);
        }

        /// <summary>
        /// Merges visible VIP shop products and you-customizations into one dictionary keyed by
        /// their source keys. Dictionary.Add throws ArgumentException if the same key appears in
        /// both lists or in neither list twice.
        /// </summary>
        private void _loadVipShopItems()
        {
            IDictionary<int, IDressupObject> vipShopDressupObjects = new Dictionary<int, IDressupObject>();
            foreach (var pair in UserDataService.VipShopProductList)
                if (!pair.Value.IsHidden)
                    vipShopDressupObjects.Add(pair.Key, pair.Value);

            foreach (var pair in UserDataService.VipShopYouCustomizationList)
                if (!pair.Value.IsHidden)
                    vipShopDressupObjects.Add(pair.Key, pair.Value);

            List<IDressupObject> dressupObjects = vipShopDressupObjects.Values.ToList();
            _dressupObjects = dressupObjects;
            // The VIP shop and daily special loaders pass true as the third argument, where the
            // worn and contest loaders pass false.
            SetDefaultDressupObjects(true, true, true);

            Filter(UserDataService.DressupFilterParm);
        }

        private void _loadDailySpecialItems()
        {
            // Takes the values of UserDataService.DailySpecialItems as the list, then sets
            // defaults and filters as the other loaders do.
            List<IDressupObject> dressupObjects = UserDataService.DailySpecialItems.Select(x => x.Value).ToList();

            _dressupObjects = dressupObjects;
            SetDefaultDressupObjects(true, true, true);

            Filter(UserDataService.DressupFilterParm);
        }

        /// <summary>
        /// Hides the gem unlock button and drops the _selectedGemUnlock reference.
        /// _showUnlockWithGemsButton also drops it, while _hideVipUnlockButton keeps it. Calling
        /// the VIP hide after either of the other two has no effect.
        /// </summary>
        private void _hideUnlockWithGemsButton()
        {
            if (_selectedGemUnlock != null)
            {
                _selectedGemUnlock.ShowUnlockButton = false;
                _selectedGemUnlock = null;
            }
        }

        private void _showUnlockWithGemsButton()
        {
            if (_selectedGemUnlock != null)
            {
                _selectedGemUnlock.ShowUnlockButton = true;
                _selectedGemUnlock.ShowName = true;
                _selectedGemUnlock = null;
            }
        }

        private void _hideVipUnlockButton()
        {
            if (_selectedGemUnlock != null)
            {
                _selectedGemUnlock.ShowVipUnlockButton = false;
            }
        }

        /// <summary>
        /// Returns true in cheat mode, for objects the user has unlocked, for any non-product, and
        /// for products stocked before. It returns false only for a product that is neither
        /// unlocked nor previously stocked.
        /// </summary>
        public bool HasStockedBefore(IDressupObject dressupObject)
        {
            if (UserDataService.UserData.IsCheating)
                return true;
            if (UserDataService.HasUserUnlockItem(dressupObject))
                return true;
            else if (!dressupObject.IsProduct() || UserDataService.HasStockedBefore(dressupObject.GetProductId()))
                return true;

            return false;
        }

        /// <summary>
        /// An object counts as VIP shop when its minimum VIP level is above 0. A level of 0 or
        /// below means it is not.
        /// </summary>
        public bool IsVipShopDressupObject(IDressupObject dressupObject)
        {
            return dressupObject.GetMinVipLevel() > 0;
        }

        /// <summary>
        /// Both IsWearing overloads return false when no dressup manager is set, instead of
        /// dereferencing null.
        /// </summary>
        public bool IsWearing(IDressupObject dressupObject)
        {
            return _dressupManager != null && _dressupManager.IsWearing(dressupObject);
        }

        public bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId)
        {
            return _dressupManager != null && _dressupManager.IsWearing(item, unlockType, unlockId);
        }

        /// <summary>
        /// Spends cost gems through GameController, always reporting EARLY_UNLOCK_DRESS as the
        /// spend place. On a successful spend, the unlock is recorded, analytics run when item is
        /// non-null, and _onUnlockOrBuyFinish is called with success set to true. On a failed
        /// spend, only the callback runs, receiving false.
        /// </summary>
        void _unlockOrBuy(IDressupObject dressupObject, Item item, int cost, bool isGemItem, bool success, Action<bool> callback, TransactionPlace tp = TransactionPlace.DRESSUP)
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, (bool successs) => {
                    if (successs)
                    {
                        // The unlock is recorded before any logging. It happens even when item is
                        // null, in which case all statistics are skipped.
                        UserDataService.AddUserUnlockItem(dressupObject);
                        success = true;
                        if (item != null)
                        {
                            // Non-product objects are logged as look unlocks. Products take the
                            // else branch, which casts the object to Product, so anything
                            // reporting IsProduct must be a Product.
                            if (!dressupObject.IsProduct())
                            {
                                StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.gems_out,
                                    SellaZo.Services.StatisticsService.TransactionSubType.unlock_look,
                                    StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId),
                                    cost, item.ItemId, item.ItemName);
                                OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_Look", UserDataService.UserData.UserLevel, cost);
                                OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "Look", dressupObject.GetName(), 1);

                                // GetCategory must find the item's category, since DisplayName is
                                // read without a null check. The name is trimmed, has
                                // RemoveWhitespace applied, and is appended to the Tenjin event
                                // key.
                                string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;
                                categoryName = categoryName.Trim();
                                categoryName = categoryName.RemoveWhitespace();
                                TenjinService.SendEvent("EarlyUnlock_Look_gem_" + categoryName, item.ItemId);

                                // Inside a contest, the UI statistic uses the CHALLENGE place
                                // instead of tp. Contest-specific statistics are sent only when
                                // _contest is set.
                                if (IsContest)
                                {
                                    GameController.Instance.SendUIEarlyUnlockStatistics(TransactionPlace.CHALLENGE, categoryName,true);

                                    if (_contest != null)
                                    {
                                        int contestId = _contest.ContestId;
                                        string contestType = _contest.ContestType;

                                        GameController.Instance.SendContestEarlyUnlockStatistics(contestType, contestId, categoryName, true);
                                    }
                                }
                                else
                                {
                                    GameController.Instance.SendUIEarlyUnlockStatistics(tp, categoryName, true);
                                }
                            }
                            else
                            {
                                StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.gems_out,
                                    SellaZo.Services.StatisticsService.TransactionSubType.unlock_product,
                                    StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId),
                                    cost, dressupObject.GetProductId(), dressupObject.GetName());

                                // A product unlock also reports the product to
                                // QuestService.DesignProduct before the economy and event logs.
                                GameController.Instance.QuestService.DesignProduct((Product)dressupObject, false);
                                OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_Product", UserDataService.UserData.UserLevel, cost);
                                OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "Product", dressupObject.GetName(), 1);

                                string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;
                                categoryName = categoryName.Trim();
                                categoryName = categoryName.RemoveWhitespace();
                                TenjinService.SendEvent("EarlyUnlock_Product_gem_" + categoryName, dressupObject.GetProductId());

                                if (IsContest)
                                {
                                    GameController.Instance.SendUIEarlyUnlockStatistics(TransactionPlace.CHALLENGE, categoryName, true);

                                    if (_contest != null)
                                    {
                                        int contestId = _contest.ContestId;
                                        string contestType = _contest.ContestType;

                                        GameController.Instance.SendContestEarlyUnlockStatistics(contestType, contestId, categoryName, true);
                                    }
                                }
                                else
                                {
                                    GameController.Instance.SendUIEarlyUnlockStatistics(tp, categoryName, true);
                                }
                            }
                        }
                        // Reached only after a successful spend, so the finish handler always
                        // receives true for success here.
                        _onUnlockOrBuyFinish(dressupObject, success, isGemItem, cost);
                    }
                    // The callback gets the raw spend result on both success and failure. On
                    // success, it runs after _onUnlockOrBuyFinish.
                    if (callback != null)
                        callback(successs);
                }, TransactionPlace.EARLY_UNLOCK_DRESS);
        }
    }
