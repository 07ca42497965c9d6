/*
 * Runs the dressup screen's selection logic: it rebuilds the item list when a category, brand or
 * customization entry is picked, reacts to taps on item tiles, and provides an undo-style pair
 * that unequips everything and later restores it. The category, brand and customization handlers
 * reset the last-tapped trackers, mark the matching list entry as selected, rebuild
 * _dressupObjects, then pass it through SetDefaultDressupObjects and Filter. OnSelected sends a
 * tap either into a two-tap preview flow for locked or purchasable items, keyed by _lastItemId,
 * _lastPoseName and _lastExpressionName, or into an equip/unequip toggle for owned items.
 * UnequipAllItem pushes a snapshot onto the manager's parallel PreviousWornList and RemovePrevious
 * lists, and EquipAllPreviousItem pops the newest one, so both lists must be changed together.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    /// <summary>
    /// Item currently offered for unlock or preview. OnSelected sets it on the first tap of a
    /// preview and sets it to null when an owned item is chosen. The setter raises a change
    /// notification on every assignment, even when the value is unchanged.
    /// </summary>
    public IDressupObject LockedItemDressupObject
    {
        get { return _lockedItemDressupObject; }
        set
        {
            _lockedItemDressupObject = value;
            this.RaisePropertyChanged(() => this.LockedItemDressupObject);
        }
    }

    /// <summary>
    /// Stores the value and raises a change notification on every assignment, without checking
    /// whether the value changed.
    /// </summary>
    public string LockedItemThumbnail
    {
        get { return _LockedItemThumbnail; }
        set
        {
            _LockedItemThumbnail = value;
            this.RaisePropertyChanged(() => this.LockedItemThumbnail);
        }
    }

    /// <summary>
    /// Records what is worn as a new undo snapshot, then unequips every unrefreshing tile across
    /// the main, today-special and on-sale lists. For character managers it also drops worn items
    /// that do not belong to that character, and finally notifies the contest service and the
    /// snapshot state.
    /// </summary>
    private void UnequipAllItem()
    {

        int count = _dressupManager.PreviousWornList.Count();
        // When exactly three snapshots are stored, the oldest one is cleared and removed from both
        // parallel lists, so the new push keeps the history at three and the lists keep equal
        // length.
        if (count == 3)
        {
            _dressupManager.PreviousWornList[0].Clear();
            _dressupManager.PreviousWornList.RemoveAt(0);
            _dressupManager.RemovePrevious.RemoveAt(0);
        }

        // Each snapshot gets a matching false flag, which tells EquipAllPreviousItem to re-equip
        // the snapshot's contents rather than unequip its first entry.
        _dressupManager.PreviousWornList.Add(_dressupManager.GetCurrentWornList(false));
        _dressupManager.RemovePrevious.Add(false);
        // Count after the push, so currentPreviousIndex - 1 addresses the new snapshot; for
        // example, with two stored snapshots this becomes 3 and index 2 is the newest.
        int currentPreviousIndex = _dressupManager.PreviousWornList.Count();

        List<ObservableCollection<DressupElementViewModel>> objectListToRefresh = new List<ObservableCollection<DressupElementViewModel>>();
        objectListToRefresh.Add(DressupObjectList);
        // The daily-special lists are copied into new collections of the base element type so that
        // all three lists can be walked by the same loop.
        objectListToRefresh.Add(new ObservableCollection<DressupElementViewModel>(TodaySpecialDressupObjectList.Select((DailySpecialElementViewModel x) => { return (DressupElementViewModel)x; })));
        objectListToRefresh.Add(new ObservableCollection<DressupElementViewModel>(OnSaleDressupObjectList.Select((DailySpecialElementViewModel x) => { return (DressupElementViewModel)x; })));

        foreach (ObservableCollection<DressupElementViewModel> objectList in objectListToRefresh)
        {
            foreach (DressupElementViewModel vm in objectList)
            {
                // A null entry returns from the whole method, so the remaining lists, the
                // character cleanup, the contest notification and UpdateCanSnapshot are all
                // skipped.
                if (vm == null)
                {
                    return;
                }

                // Tiles that are mid-refresh are left untouched, neither unequipped nor refreshed.
                if (!vm.IsRefreshing)
                {
                    if (_dressupManager == null)
                    {
                        return;
                    }

                    // The flag passed to Unequip is true when no preview item is active.
                    bool isPreview = _currentPreviewItem == null;

                    if (vm != null)
                    {
                        _didChange = true;

                        // save unequipped item when item is pose, expression
                        if (vm.IsWearing)
                        {
                            if (vm.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose ||
                                vm.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                            {
                                // Worn poses and expressions are appended to the snapshot just
                                // pushed, so EquipAllPreviousItem can put them back together with
                                // the rest.
                                _dressupManager.PreviousWornList[currentPreviousIndex - 1].Add(vm.DressupObject);
                            }
                        }
                        // Every non-refreshing tile is unequipped and redrawn, whether or not it
                        // was worn.
                        _dressupManager.Unequip(vm.DressupObject, isPreview);
                        vm.Refresh(0.01f);
                    }
                }
            }
        }
        // The cast gives null for managers that are not character managers, and the per-character
        // cleanup is then skipped.
        var characterDressupManager = _dressupManager as CharacterDressupManager;
        if (characterDressupManager != null)
        {
            // If the selected item for this character is not in the character's item list then unequip it.
            var itemListForCharacter = UserDataService.GetItemListForCharacter(characterDressupManager.Character.CharacterId);
            foreach (var itemObject in _dressupManager.GetCurrentWornList(false))
            {
                // The worn entry's item id is looked up in the user data and checked against the
                // character's item list; anything not in that list is unequipped and the selection
                // is re-saved.
                if (!itemListForCharacter.Contains(UserDataService.GetItem(itemObject.GetItemId())))
                {
                    _dressupManager.Unequip(itemObject, reSaveSelectedItems: true);
                }
            }
        }
        // The contest service and the snapshot state are updated after all unequips, so they see
        // the final outfit.
        GameController.Instance.ContestRequirementService.OnStaffDressupChanged();
        UpdateCanSnapshot();
    }

    /// <summary>
    /// Pops the newest undo snapshot. An empty snapshot is simply discarded. Otherwise, depending
    /// on its flag, the snapshot is either re-equipped or its first entry is unequipped; the result
    /// is saved, the snapshot is removed, and tiles, the Worn tab and dependent services are
    /// refreshed.
    /// </summary>
    public void EquipAllPreviousItem()
    {
        if (_dressupManager == null)
        {
            return;
        }

        // Taken before any removal; the newest snapshot is at currentPreviousIndex - 1.
        int currentPreviousIndex = _dressupManager.PreviousWornList.Count();

        if (_dressupManager.PreviousWornList.Count <= 0)
        {
            return;
        }
        // An empty newest snapshot is removed together with its flag, and the method returns
        // without saving or refreshing anything.
        if (_dressupManager.PreviousWornList[currentPreviousIndex - 1].Count <= 0)
        {
            _dressupManager.PreviousWornList.RemoveAt(currentPreviousIndex - 1);
            _dressupManager.RemovePrevious.RemoveAt(currentPreviousIndex - 1);
            return;
        }

        // A false flag, which is what UnequipAllItem pushes, means the snapshot's contents are
        // re-equipped.
        if (!_dressupManager.RemovePrevious[currentPreviousIndex - 1])
        {

            foreach (IDressupObject wornObject in _dressupManager.PreviousWornList[currentPreviousIndex - 1])
            {

                // Poses and expressions are equipped with true as the second argument, and every
                // other object with false.
                if (wornObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose ||
                    wornObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                {
                    _dressupManager.Equip(wornObject, true);
                }
                else
                {
                    _dressupManager.Equip(wornObject, false);
                }
            }
        }
        else
        {
            // A true flag reverses the snapshot by unequipping its first entry, without re-saving
            // the selection.
            _dressupManager.Unequip(_dressupManager.PreviousWornList[currentPreviousIndex - 1][0], reSaveSelectedItems: false);
        }

        // Saves the restored outfit before the snapshot is cleared, so the save reflects the
        // equips above.
        _dressupManager.SaveCurrentWornItems();

        // The snapshot list is cleared before it is removed, and its flag is removed at the same
        // index so both lists stay aligned.
        _dressupManager.PreviousWornList[currentPreviousIndex - 1].Clear();
        _dressupManager.PreviousWornList.RemoveAt(currentPreviousIndex - 1);
        _dressupManager.RemovePrevious.RemoveAt(currentPreviousIndex - 1);

        // With one snapshot before the pop, both lists are left empty.
        if (currentPreviousIndex == 1)
        {
            _dressupManager.PreviousWornList.Clear();
            _dressupManager.RemovePrevious.Clear();
        }

        List<ObservableCollection<DressupElementViewModel>> objectListToRefresh = new List<ObservableCollection<DressupElementViewModel>>();
        objectListToRefresh.Add(DressupObjectList);
        objectListToRefresh.Add(new ObservableCollection<DressupElementViewModel>(TodaySpecialDressupObjectList.Select((DailySpecialElementViewModel x) => { return (DressupElementViewModel)x; })));
        objectListToRefresh.Add(new ObservableCollection<DressupElementViewModel>(OnSaleDressupObjectList.Select((DailySpecialElementViewModel x) => { return (DressupElementViewModel)x; })));

        foreach (ObservableCollection<DressupElementViewModel> objectList in objectListToRefresh)
        {
            foreach (DressupElementViewModel vm in objectList)
            {
                // As in UnequipAllItem, a null tile ends the method before the Worn-tab reload and
                // the notifications.
                if (vm == null)
                {
                    return;
                }

                if (!vm.IsRefreshing)
                {
                    if (_dressupManager == null)
                    {
                        return;
                    }

                    if (vm != null)
                    {
                        _didChange = true;
                        vm.Refresh(0.01f);
                    }
                }
            }
        }

        // The Worn tab lists what is currently worn, so it is rebuilt after the restore.
        if (SelectedTab == DressupTabEnum.Worn)
        {
            this._loadCurrentWornItems();
        }
        // Notified after the tiles are refreshed, so the contest service sees the restored outfit.
        GameController.Instance.ContestRequirementService.OnStaffDressupChanged();
        UpdateCanSnapshot();

    }

    /// <summary>
    /// Redraws every tile in the main list after the assets have been reordered.
    /// </summary>
    public void OnAssetsSorted()
    {
        foreach (var item in this.DressupObjectList)
        {
            item.Refresh(0.01f);
        }
    }

    #region UI interaction methods
    /// <summary>
    /// Moves the selection highlight. The previous element is unhighlighted when it differs from
    /// the new one. When the element is null, the previous element is unhighlighted but stays
    /// stored in _selectedElementViewModel.
    /// </summary>
    private void _selectElement(ElementViewModel element)
    {
        if (_selectedElementViewModel != null && _selectedElementViewModel != element)
        {
            _selectedElementViewModel.IsSelected = false;
        }

        if (element != null)
        {
            _selectedElementViewModel = element;
            _selectedElementViewModel.IsSelected = true;
        }
    }

    /// <summary>
    /// Resetting the trackers means the next tap on a locked item counts as a first tap and starts
    /// a preview rather than cancelling one.
    /// </summary>
    private void _onCategorySelected(int categoryid)
    {
        _lastItemId = 0;
        _lastPoseName = string.Empty;
        _lastExpressionName = string.Empty;

        ElementViewModel element = null;

        // The loop does not stop at the first match, so if several entries share the same index,
        // the last one is selected.
        foreach (var item in this.CategoryList)
        {
            if (item.Index == categoryid)
            {
                element = item;
            }
        }

        this._selectElement(element);
        // Any running preview is cancelled before the list is replaced, so no preview outlives its
        // tile.
        this._cancelCurrentPreview(true);

        if (categoryid == 0)
        {


            // The all-categories list is built once and reused on later calls while it is
            // non-null, so later changes to ProductList are not reflected in it.
            if (_FashionCatAllList == null)
            {
                _FashionCatAllList = new List<IDressupObject>();
                IList<IDressupObject> products = this.UserDataService.ProductList.Values.ToArray();

                for (int i = 0; i < products.Count; i++)
                {
                    IDressupObject product = products[i];
                    var item = this.UserDataService.GetItem(product.GetItemId());

                    if (item != null)
                    {
                        // Bags and purses are left out of the all-categories list, and so are
                        // products whose item record is missing or whose category cannot be
                        // dressed up.
                        if (this.UserDataService.IsBagOrPurse(item.CategoryId) == true)
                        {
                            continue;
                        }

                        var cate = this.UserDataService.GetCategory(item.CategoryId);
                        //only keep categories that can be dressed up
                        if (cate.CanDressup)
                        {
                            _FashionCatAllList.Add(product);
                        }
                    }
                }
            }
            // Category 0 passes true as the first argument to SetDefaultDressupObjects, and a
            // specific category passes false; both pass true as the second argument.
            this._dressupObjects = _FashionCatAllList;
            this.SetDefaultDressupObjects(true, true);
        }
        else
        {
            // so to be short, i use GetProductListByCategory to get the product list, for the big category
            this._dressupObjects = UserDataService.GetProductListByCategory(categoryid).ToArray();
            this.SetDefaultDressupObjects(false, true);
        }
        // The stored filter settings are applied again to each new list, so switching categories
        // keeps the user's filter.
        this.Filter(this.UserDataService.DressupFilterParm);
        this._hideUnlockWithGemsButton();

        if (DressupMode == DressupModeEnum.User)
        {
            if (_dressupManager != null)
            {
                // The camera is adjusted only in User mode and only when a manager exists.
                _dressupManager.UpdateDressupCamera(categoryid);
            }
        }
    }

    /// <summary>
    /// Same flow as category selection, but the list is built per brand, and the preview is
    /// cancelled after the list is built rather than before.
    /// </summary>
    private void _onBrandSelected(int brandId)
    {
        _lastItemId = 0;
        _lastPoseName = string.Empty;
        _lastExpressionName = string.Empty;

        ElementViewModel element = null;

        foreach (var item in this.BrandList)
        {
            if (item.Index == brandId)
            {
                element = item;
            }
        }

        this._selectElement(element);

        // Brand 0 keeps every product that has an item record and a dressable category; unlike
        // category 0, bags and purses are not excluded.
        if (brandId == 0) // All brands
        {
            IList<IDressupObject> products = this.UserDataService.ProductList.Values.ToArray();

            IList<IDressupObject> resultList = new List<IDressupObject>();
            foreach (var product in products)
            {
                var item = this.UserDataService.GetItem(product.GetItemId());
                if (item != null)
                {
                    var cate = this.UserDataService.GetCategory(item.CategoryId);

                    if (cate.CanDressup)
                    {
                        resultList.Add(product);
                    }
                }
            }
            this._dressupObjects = resultList;
            this.SetDefaultDressupObjects(true, true);
        }
        else
        {
            // For a specific brand, the dressability check goes through
            // UserDataService.CanDressup, and in Mannequin mode the item's category must also be
            // in _whiteList.
            List<SellaZo.Models.DB.Product> products = this.UserDataService.GetProductListByBrand(brandId).ToList();

            List<IDressupObject> resultList = new List<IDressupObject>();
            foreach (var product in products)
            {
                var item = this.UserDataService.GetItem(product.ItemId);
                if (item != null && this.UserDataService.CanDressup(item.CategoryId))
                {
                    if (DressupMode == DressupModeEnum.Mannequin && !_whiteList.Contains(this.UserDataService.GetCategory(item.CategoryId)))
                    {
                        continue;
                    }
                    resultList.Add(product);
                }
            }
            this._dressupObjects = resultList;
            // The all-brands case passes true for both arguments, while a specific brand passes
            // false as the second argument.
            this.SetDefaultDressupObjects(true, false);
        }
        this._cancelCurrentPreview(true);
        this.Filter(this.UserDataService.DressupFilterParm);
        this._hideUnlockWithGemsButton();

        if (DressupMode == DressupModeEnum.User)
        {
            if (_dressupManager != null)
            {
                // Brand lists are not tied to one category, so the camera gets 0.
                _dressupManager.UpdateDressupCamera(0);
            }
        }
    }

    /// <summary>
    /// Builds the customization list. Id 0 produces a composite list whose contents depend on the
    /// tab and the mode; 19 and 74 load all poses or all expressions; any other id loads that
    /// category's customization items. If no list entry matches the id, the method returns after
    /// resetting only the trackers.
    /// </summary>
    private void _onYouCustomizationSelected(int categoryId)
    {
        _lastItemId = 0;
        _lastPoseName = string.Empty;
        _lastExpressionName = string.Empty;

        ElementViewModel element = null;
        SellaZo.Models.DB.Category category = null;

        if (categoryId != 0)
        {
            category = this.UserDataService.GetCategory(categoryId);
        }

        if (categoryId == 0)
        {
            foreach (var item in this.CategoryList)
            {
                if (item.Index == categoryId)
                {
                    element = item;
                }
            }

            // Nothing is selected, rebuilt or cancelled when no entry has index 0.
            if (element == null)
            {
                return;
            }

            this._selectElement(element);

            // In the Fashion tab outside Mannequin mode, the list combines customization items
            // excluding category 20, bag and purse products, all poses and all expressions, in
            // that order.
            if (SelectedTab == DressupTabEnum.Fashion && DressupMode != DressupModeEnum.Mannequin)
            {
                this._dressupObjects = this.UserDataService.YouCustomizationDict.Values.Where(x => this.UserDataService.GetCategory(x.Item.CategoryId).CategoryId != 20).ToArray();
                // Concat keeps duplicates, unlike the Union used for the mannequin lists below.
                this._dressupObjects = this._dressupObjects.Concat(this.UserDataService.ProductList.Values.Where(x => this.UserDataService.IsBagOrPurse(x.CategoryId)).ToArray()).ToArray();
                this._dressupObjects = this._dressupObjects.Concat(this.UserDataService.PoseDict.Values.ToArray()).ToArray();
                this._dressupObjects = this._dressupObjects.Concat(this.UserDataService.ExpressionDict.Values.ToArray()).ToArray();
            }
            else if (SelectedTab == DressupTabEnum.Accessory && DressupMode == DressupModeEnum.Mannequin)
            {
                // For the mannequin, the list is the union of customization items across
                // white-listed categories. The union starts from an empty list, so earlier
                // contents are not carried over.
                this._dressupObjects = new IDressupObject[0];
                foreach (var item in this._whiteList)
                {
                    this._dressupObjects = this._dressupObjects.Union(this.UserDataService.GetYouCustomizationListByCategory(item.CategoryId).ToArray()).ToArray();
                }
            }
            else if (SelectedTab == DressupTabEnum.Fashion && DressupMode == DressupModeEnum.Mannequin)
            {
                // The Fashion tab in Mannequin mode builds the same white-list union as the
                // Accessory branch; Union drops objects that are equal to ones already added.
                this._dressupObjects = new IDressupObject[0];
                foreach (var item in this._whiteList)
                {
                    this._dressupObjects = this._dressupObjects.Union(this.UserDataService.GetYouCustomizationListByCategory(item.CategoryId).ToArray()).ToArray();
                }
            }
            else
            {
                // Other tab and mode combinations get the customization items alone, again without
                // category 20.
                this._dressupObjects = this.UserDataService.YouCustomizationDict.Values.Where(x => this.UserDataService.GetCategory(x.Item.CategoryId).CategoryId != 20).ToArray();
            }

            // Here Filter runs before the preview is cancelled, the reverse of the order used in
            // the category handler.
            this.SetDefaultDressupObjects(true, false);
            this.Filter(this.UserDataService.DressupFilterParm);
            this._cancelCurrentPreview(true);
            this._hideUnlockWithGemsButton();

            if (DressupMode == DressupModeEnum.User)
            {
                if (_dressupManager != null)
                {
                    _dressupManager.UpdateDressupCamera(categoryId);
                }
            }
        }
        else
        {
            foreach (var item in this.CategoryList)
            {
                if (item.Index == categoryId)
                {
                    element = item;
                }
            }

            if (element == null)
            {
                return;
            }

            this._selectElement(element);

            if (element.Index == 19) //Pose
            {
                // Poses and expressions pass false for both SetDefaultDressupObjects arguments,
                // and ordinary customization categories pass true for the first.
                this._dressupObjects = this.UserDataService.PoseDict.Values.ToArray();
                this.SetDefaultDressupObjects(false, false);
                this.Filter(this.UserDataService.DressupFilterParm);
            }
            else if (element.Index == 74) //Expression
            {
                this._dressupObjects = this.UserDataService.ExpressionDict.Values.ToArray();
                this.SetDefaultDressupObjects(false, false);
                this.Filter(this.UserDataService.DressupFilterParm);
            }
            else {
                // For any other id, the list is the customization items of that category.
                this._dressupObjects = this.UserDataService.GetYouCustomizationListByCategory(categoryId).ToArray();
                this.SetDefaultDressupObjects(true, false);
                this.Filter(this.UserDataService.DressupFilterParm);
            }

            this._cancelCurrentPreview(true);
            this._hideUnlockWithGemsButton();

            if (DressupMode == DressupModeEnum.User)
            {
                if (_dressupManager != null)
                {
                    _dressupManager.UpdateDressupCamera(categoryId);
                }
            }
        }
    }

    /// <summary>
    /// Shows the quest-locked alert only for a positive quest id; 0 or a negative id does nothing.
    /// </summary>
    private void _checkDisplayQuestLockedPopup(int questId)
    {
        if (questId > 0)
        {
            // Tell the player that the item is locked by a quest.
            ShowAlert(AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId)));
        }
    }

    #endregion

    /// <summary>
    /// Exposes the flag that OnSelected sets on a first-tap preview and clears on a second tap or
    /// on an owned-item selection.
    /// </summary>
    public bool getIsPreviewing()
    {
        return this.isPreviewing;
    }

    /// <summary>
    /// Handles a tap on a tile. Hidden tiles only show an alert. Locked or never-stocked items
    /// without a quest lock use a two-tap toggle: the first tap previews and shows unlock buttons,
    /// and a second tap on the same item cancels. Items the user has not unlocked that require
    /// purchase use a simpler version of the same toggle. Everything else is equipped or
    /// unequipped.
    /// </summary>
    public void OnSelected(IDressupObject dressupObject)
    {
        // Taps are ignored while TriggerAutoClose is set.
        if (TriggerAutoClose)
        {
            return;
        }

        var elements = new List<DressupElementViewModel>();

        // The daily-special tab searches its two lists; other tabs search the main list, so a tap
        // on an object not in the current tab's lists does nothing.
        if (SelectedTab == DressupTabEnum.DailySpecial)
        {
            elements.AddRange(TodaySpecialDressupObjectList.Select((x) => { return (DressupElementViewModel)x; }));
            elements.AddRange(OnSaleDressupObjectList.Select((x) => { return (DressupElementViewModel)x; }));
        }
        else
        {
            elements.AddRange(DressupObjectList);
        }

        // The interface operands are compared by reference, so the tile must hold the same object
        // instance.
        var elementVM = elements.Where(x => x.DressupObject == dressupObject).FirstOrDefault();
        if (elementVM == null)
        {
            return;
        }

        // A hidden tile never previews or equips. A reached level with an unready bundle shows the
        // download alert; otherwise the quest popup appears, which needs a positive quest id.
        if (elementVM.ShowHidden) //Special case, hidden mode
        {
            if (GameController.Instance.IsLevelReachedButBundleNotReady(dressupObject.GetUnlockLevel()))
            {
                GameController.Instance.ShowBundleDownloadingAlert();
            }
            else
            {
                _checkDisplayQuestLockedPopup(dressupObject.GetUnlockQuestId());
            }
            return;
        }
        //Task assigned asset unlock
        if (elementVM.DressupObject.GetUnlockQuestId() == 0)
        {
            // Applies only when the item has no quest lock and is locked or was never in stock,
            // and this branch always returns.
            if ((elementVM.Locked == true || elementVM.HasStockedBefore == false))
            {
                // Poses and expressions are matched by name and other objects by item id, so a
                // second tap on the same object toggles the preview off.
                bool isSameItem = false;
                if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose)
                {
                    if (this._lastPoseName != dressupObject.GetName())
                    {
                        isSameItem = false;
                    }
                    else
                    {
                        isSameItem = true;
                    }
                }
                else if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                {
                    if (this._lastExpressionName != dressupObject.GetName())
                    {
                        isSameItem = false;
                    }
                    else
                    {
                        isSameItem = true;
                    }
                }
                else if (this._lastItemId != dressupObject.GetItemId())
                {
                    isSameItem = false;
                }
                else
                {
                    isSameItem = true;
                }

                // First tap, or a tap on a different item: start a preview and show the unlock
                // controls.
                if (isSameItem == false)
                {
                    _previewItem(elementVM);
                    this.isPreviewing = true;

                    // The tile's own preview flag comes from IsPreviewing, checked after
                    // _previewItem has run.
                    elementVM.IsPreviewing = IsPreviewing(elementVM.DressupObject);

                    // For ordinary items, the previous VIP button is hidden and, in the VIP shop,
                    // the old tile's info button is cleared; for poses and expressions, the
                    // previously selected tile's name and unlock buttons are hidden instead.
                    if (elementVM.DressupObject.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Pose
                        && elementVM.DressupObject.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Expression)
                    {
                        _hideVipUnlockButton();

                        if (SelectedTab == DressupTabEnum.VipShop)
                        {
                            if (this._selectedGemUnlock != null)
                            {
                                this._selectedGemUnlock.ShowInfoBtnInVipShop = false;
                                this._selectedGemUnlock = null;
                            }
                        }
                        else
                        {
                            _hideUnlockWithGemsButton();
                        }
                    }
                    else
                    {
                        // The previous tile is refreshed with RefreshNow only when it is still
                        // locked, so its hidden buttons are redrawn.
                        if (this.SelectedGemUnlock != null)
                        {
                            this.SelectedGemUnlock.ShowName = false;

                            if (this.SelectedGemUnlock.Locked)
                            {
                                this.SelectedGemUnlock.ShowUnlockButton = false;
                                this.SelectedGemUnlock.ShowVipUnlockButton = false;
                                this.SelectedGemUnlock.RefreshNow = true;
                            }
                        }
                    }

                    //this step is for displaying ui
                    if (dressupObject.GetMinVipLevel() > 0)
                    {
                        // The VIP button replaces the gem unlock button only when the required VIP
                        // level is above the user's; for example, required 3 with user level 2
                        // shows the VIP button, and user level 3 shows the unlock button.
                        if (dressupObject.GetMinVipLevel() > this.UserDataService.CurrentVIPLevelConfig.VipLevel)
                        {
                            elementVM.ShowVipUnlockButton = true;
                            elementVM.ShowUnlockButton = false;
                        }
                        else
                        {
                            elementVM.ShowVipUnlockButton = false;
                            elementVM.ShowUnlockButton = true;
                        }
                    }
                    else
                    {
                        elementVM.ShowVipUnlockButton = false;
                        elementVM.ShowUnlockButton = true;
                    }

                    // Remembered so the next tap or a tab action can hide this tile's buttons
                    // again.
                    this._selectedGemUnlock = elementVM;

                    this.ShowShareButton = false;

                    // Storing the name or id is what makes the next tap on the same object count
                    // as a second tap.
                    if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose)
                    {
                        this._lastPoseName = dressupObject.GetName();
                    }
                    else if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                    {
                        this._lastExpressionName = dressupObject.GetName();
                    }
                    else
                    {
                        this._lastItemId = dressupObject.GetItemId();
                    }

                    this.LockedItemDressupObject = dressupObject;

                    // Non-products show their name on the tile, while products show the VIP-shop
                    // info button.
                    if (!dressupObject.IsProduct())
                    {
                        elementVM.ShowName = true;
                    }
                    else
                    {
                        elementVM.ShowInfoBtnInVipShop = true;
                    }
                }
                else
                {
                    // Second tap on the same item: cancel the preview, hide the tile's buttons,
                    // show the share button and clear all three trackers, so the next tap previews
                    // again.
                    this._cancelCurrentPreview(true);
                    if (SelectedTab != DressupTabEnum.VipShop)
                    {
                        elementVM.ShowUnlockButton = false;
                    }
                    else
                    {
                        elementVM.ShowInfoBtnInVipShop = false;
                    }

                    elementVM.ShowVipUnlockButton = false;
                    elementVM.ShowName = false;

                    this._selectedGemUnlock = elementVM;
                    this.ShowShareButton = true;

                    this.isPreviewing = false;
                    this._lastItemId = 0;

                    _lastPoseName = string.Empty;
                    _lastExpressionName = string.Empty;
                }

                // Poses and expressions force an immediate redraw of the tile after either branch.
                if (elementVM.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose
                    || elementVM.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                {
                    elementVM.RefreshNow = true;
                }
                return;
            }//Task assigned assets check end
        }

        // A locked object stops here with a log message, unless it is a CurrentlyWornItem.
        if (this.UserDataService.IsLocked(dressupObject))
        {
            if (!(dressupObject is CurrentlyWornItem))
            {

                Debug.Log("C");
                return;
            }
        }

        // Purchasable items the user has not unlocked use the same first-tap/second-tap matching,
        // but without the unlock-button handling.
        if (this.UserDataService.HasUserUnlockItem(dressupObject) == false && dressupObject.RequiresPurchaseInDressup == true)
        {
            bool isSameItem = false;
            if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose)
            {
                if (this._lastPoseName != dressupObject.GetName())
                {
                    isSameItem = false;
                }
                else
                {
                    isSameItem = true;
                }
            }
            else if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
            {
                if (this._lastExpressionName != dressupObject.GetName())
                {
                    isSameItem = false;
                }
                else
                {
                    isSameItem = true;
                }
            }
            else if (this._lastItemId != dressupObject.GetItemId())
            {
                isSameItem = false;
            }
            else
            {
                isSameItem = true;
            }

            if (isSameItem == false)
            {
                this._previewItem(elementVM);
                this.LockedItemDressupObject = dressupObject;

                if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose)
                {
                    this._lastPoseName = dressupObject.GetName();
                    // In this branch _selectedGemUnlock is updated only for poses and expressions.
                    this._selectedGemUnlock = elementVM;
                }
                else if (dressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
                {
                    this._lastExpressionName = dressupObject.GetName();
                    this._selectedGemUnlock = elementVM;
                }
                else
                {
                    this._lastItemId = dressupObject.GetItemId();
                }
            }
            else
            {
                this._cancelCurrentPreview(true);

                this._lastItemId = 0;
                _lastPoseName = string.Empty;
                _lastExpressionName = string.Empty;
            }

            // The tile is redrawn whichever way the toggle went, and pose or expression taps also
            // redraw the whole list.
            elementVM.Refresh(0.01f);
            CheckAndUpdatePoseUIObject(elementVM);
            return;
        }

        // From here the item is usable, so the preview state, the VIP-shop info button, the locked
        // object and the last item id are cleared; the pose and expression names are left
        // unchanged.
        isPreviewing = false;
        if (SelectedTab == DressupTabEnum.VipShop && _selectedGemUnlock != null)
        {
            _selectedGemUnlock.ShowInfoBtnInVipShop = false;
        }
        LockedItemDressupObject = null;
        this._lastItemId = 0;

        if (this.LockedItemDressupObject != null && dressupObject.GetItemId() != this.LockedItemDressupObject.GetItemId())
        {
            LockedItemDressupObject = null;
        }

        // The share button is turned on only outside Mannequin mode and only when CanChangeLook is
        // true; otherwise it keeps its current state.
        if (DressupMode != DressupModeEnum.Mannequin)
        {
            if (CanChangeLook)
            {
                ShowShareButton = true;
            }
        }

        // The preview is cancelled before the equip toggle, so the toggle applies to the real
        // outfit.
        this._cancelCurrentPreview(true);
        this.OnAssetSelectedEquipUnequipItem(elementVM);
        CheckAndUpdatePoseUIObject(elementVM);

}
/// <summary>
/// Equipping a pose or expression can change how other tiles look, so this redraws every tile in
/// the main list; for other object types it does nothing.
/// </summary>
private void CheckAndUpdatePoseUIObject(DressupElementViewModel vm)
    {
        //if equiped pose or expression, should refresh unlock object
        if (vm.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose ||
            vm.DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
        {
            foreach (var item in this.DressupObjectList)
            {
                item.Refresh(0.01f);
            }
        }
    }

}
