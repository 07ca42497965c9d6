/*
 * Runs the dress-up screen for three targets: a staff character, a staff character entered for a
 * contest, and a mannequin piece of furniture. Each Show method resets the backgrounds, the VIP
 * sort order and the _didChange flag. It then picks a tab, loads the subcategory elements, builds
 * a fresh dressup manager (character or mannequin) and reloads its equipped items. Finally it sets
 * _isEntered, which DoneCommand needs before it will save or leave. The tab command, undo and the
 * equip handler all work through that shared _dressupManager. Each equip or unequip also pushes an
 * entry onto the manager's undo history, a list capped at three entries, together with a matching
 * flag list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Cirrious.CrossCore.Converters;
using Newtonsoft.Json;
using SellaZo;
#pragma warning disable 618
public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    /// <summary>
    /// Ends a preview and brings back the items worn before it. The preview flags and the locked
    /// item are cleared first. The share button comes back only outside mannequin mode and only
    /// when the look may be changed. The current preview is cancelled before the previous items are
    /// equipped again.
    /// </summary>
    private void UndoWorn()
    {
        isPreviewing = false;
		LockedItemDressupObject = null;
        _lastItemId = 0;
		if (DressupMode != DressupModeEnum.Mannequin && this.CanChangeLook) {
			ShowShareButton = true;
        }

        _cancelCurrentPreview(true);

        EquipAllPreviousItem();
    }


    public ICommand OnTabSelectedCommand
    {
        get
        {
             // The command is created lazily and cached, so every binding shares one instance. The
             // int it receives is cast to DressupTabEnum. Any exception thrown while switching is
             // logged and swallowed, so a failure can leave the tab half switched.
             return _onTabSelected ?? (_onTabSelected = new MvxCommand<int>(tabIntValue =>

                {
                    try
                    {
                        DressupTabEnum tab = (DressupTabEnum)tabIntValue;
                            // Selecting the tab that is already active does nothing, so the
                            // preview and the worn items are left untouched.
                            if (SelectedTab == tab)
                                return;

                            
                            // The preview is cancelled and the worn items are saved before
                            // SelectedTab changes, so whatever is on the character carries over
                            // into the new tab.
                            _cancelCurrentPreview(true);
                                _dressupManager.SaveCurrentWornItems();

                                SelectedTab = tab;


						    // Daily Special and VIP Shop use their own backgrounds, but only
						    // outside contests. Outside a contest, the shared DressupBg is emptied
						    // so that the matching special background shows instead.
						    if (tab == DressupTabEnum.DailySpecial || tab == DressupTabEnum.VipShop) {
								if (tab == DressupTabEnum.DailySpecial && !this.IsContest) {
									this.DressupBg = String.Empty;
									this.ShowDailyDressupBg = true;
									this.ShowVipShopDressupBg = false;

                                }

                                if (tab == DressupTabEnum.VipShop) {
                                    // Users below level 3 get an alert, but the VIP tab still
                                    // opens.
                                    if (this.UserDataService.UserData.UserLevel < 3) {
                                        ShowAlert(AlertFactory.CreateNoVipShopItemsAlert(), null, null);
                                    }
                                    if (!this.IsContest) {
                                        this.DressupBg = String.Empty;
                                        this.ShowVipShopDressupBg = true;
                                        this.ShowDailyDressupBg = false;
                                        // This flag and UpdateSortButtons are flipped rather than
                                        // set. Every switch therefore changes their value and
                                        // raises a change for whoever observes them.
                                        ChangeIconsInVipShop = !ChangeIconsInVipShop;
                                    }
                                    // The sort order in use is remembered before the VIP-level
                                    // sort is forced, so leaving the VIP tab can restore it.
                                    LastAssetSortOrder = this.AssetSortOrder;
                                    this.AssetSortOrder = AssetSortOrder.VipLevelAscending;
                                    UpdateSortButtons = !UpdateSortButtons;
                                    
                                }

                            } else {
								if (!IsContest) {
									// Switching to the Worn tab keeps whatever background is
									// already showing. The icon flag is still flipped.
									if (tab != DressupTabEnum.Worn) {
										this.ShowVipShopDressupBg = false;
										this.ShowDailyDressupBg = false;
										this.DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
                                    }
                                    ChangeIconsInVipShop = !ChangeIconsInVipShop;
								}
								// The remembered order is put back only while a VIP-level sort is
								// active. For example, moving from VIP Shop (VipLevelAscending) to
								// Fashion restores the order saved on entry to VIP Shop.
								if (this.AssetSortOrder == AssetSortOrder.VipLevelDescending || this.AssetSortOrder == AssetSortOrder.VipLevelAscending) {
                                    this.AssetSortOrder = LastAssetSortOrder;
                                    UpdateSortButtons = !UpdateSortButtons;
                                }
							}

							// In mannequin mode the element list is limited to the whitelisted
							// categories built in ShowMannequin.
							if (_dressupMode == DressupModeEnum.Mannequin)
                                _loadMannequinSubcategoryElements (_whiteList, true);
							else
								_loadSubcategoryElements (true);

                            _hideUnlockWithGemsButton();
						    _updateCategoryLock();
                            _refreshMiscUI();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }

				}));
		}
	}

	/// <summary>
	/// Leaves the dress-up screen, saving first if anything changed. The undo history is emptied
	/// whether or not the screen was entered.
	/// </summary>
	public ICommand DoneCommand
	{
		get {
			return _doneCommand ?? (_doneCommand = new MvxCommand(() =>
				{

						if (_dressupManager != null)
						{
							if (_dressupManager.PreviousWornList != null)
							{
								if (_dressupManager.PreviousWornList.Count() > 0)
								{
									_dressupManager.PreviousWornList.Clear();
								}
							}
						}




					// Nothing further happens unless a Show method has completed and set
					// _isEntered.
					if (_isEntered) {


						var isSuccess = true;

						if (_didChange) {

							// isSuccess is the negation of SaveDressup's result. It stays true
							// when _didChange is false, so an unchanged screen always navigates
							// away.
							isSuccess = !SaveDressup();

						}

						if (isSuccess) {


							// Contest mode returns to the contest screen for the current contest.
							// Every other mode, and contest mode without a loaded contest, returns
							// to the normal state.
							if (this.DressupMode == DressupModeEnum.Contest && _contest != null) {
								StateService.Instance.GoToContestState (_contest.ContestId, false);
							} else {
								StateService.Instance.GoToNormalState(null);
							}

						} else if (_dressupManager.PendingQuestComplete) {
	                        // When the screen does not navigate away and a quest has just
	                        // completed, the popup state is entered. This happens only if no
	                        // unlock popup is already showing and at least one popup is queued.
	                        if (!ShowingUnlockDressupItemPopup)
	                        {
	                            if (GameController.Instance.QueuePopupService.QueueCount > 0) {

	                                StateService.Instance.GoToPopupState();
	                            }
	                        }
						}

						if(_FurnitureView != null)
						{
							// The mannequin's art model is returned to unit scale on exit.
							_FurnitureView.ArtModel.localScale = Vector3.one;
						}
						TriggerAutoClose = false;
					}
					
				}));
		}
	}




	public ICommand ChangeLightModeCommand
	{
		get {
			return _ChangeLightModeCommand ?? (_ChangeLightModeCommand = new MvxCommand(() =>
				{
				}));
		}
	}


    /// <summary>
    /// Opens the dress-up screen for a staff character from a navigation parameter. A brand id
    /// hands off to ShowStaffWithBrand. Otherwise the parameter picks one of three routes: a
    /// product or category target, the Daily Special tab, or a "You" customization or plain
    /// category.
    /// </summary>
    public void ShowStaff(ChangeToDressUpStateParameter p)
    {

        var ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

        var wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();

        TriggerAutoClose = false;
		this.ShowVipShopDressupBg=false;
		this.ShowDailyDressupBg = false;
		this.DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
        this.ShowDownloadPanel = UserDataService.CurrentLevelConfig.UserLevel <= 3 ? false : true;
        // A VIP-level sort is meaningful only on the VIP tab, so it is replaced with
        // LevelAscending when the screen opens.
        if (AssetSortOrder == AssetSortOrder.VipLevelAscending || AssetSortOrder == AssetSortOrder.VipLevelDescending)
        {
            AssetSortOrder = AssetSortOrder.LevelAscending;
        }

        // A product or customization target gets a fresh DRESS_UP filter, so that a filter left
        // from an earlier visit does not hide the target.
        if (p.ProductId > 0 || p.YouCustomizationId > 0)
            UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);


        if (p.BrandId > 0)
        {
            ShowStaffWithBrand(p.Character, p.BrandId);
            return;
        }

		OmgCharacter character = p.Character;
        // Only the character with id 1 is allowed to change look.
        this.CanChangeLook = p.Character.CharacterId == 1;

		DressupMode = DressupModeEnum.Staff;
        this.ShowZoomButton = true;
        _didChange = false;
		TitleBarText = character.DisplayName;
        this.IsContest = false;
        this.ContestIcon = null;

        ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

        wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();

        // The manager is created with false as its last argument here; the other staff and contest
        // entry points pass true.
        _dressupManager = new CharacterDressupManager(UserDataService, character, this, false);



        ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

        wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();

        _dressupManager.ReloadEquippedItems(true);

		// A category id of 6 sends the product route to the Look tab, while other products start
		// on Fashion. Separately, a product whose item is an accessory is moved to Look.
		if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product || p.CategoryId == 6) {
			if(p.CategoryId == 6){
                SelectedTab = DressupTabEnum.Look;
			}else
            SelectedTab = DressupTabEnum.Fashion;


			Product product = UserDataService.GetProduct(p.ProductId);

			// The product's item category wins over p.CategoryId. p.CategoryId is used only when
			// the product does not resolve. Default selection is loaded only when no category is
			// known (categoryId == 0).
			int categoryId = 0;
			if (product != null) {
				Item item = UserDataService.GetItem(product.ItemId);
                if (UserDataService.IsAccessory(item))
                {
                    SelectedTab = DressupTabEnum.Look;
                }
				if (item != null) 
					categoryId = item.CategoryId;

			} else {
				categoryId = p.CategoryId;
			}
			_loadSubcategoryElements(categoryId == 0);
			if (categoryId > 0) {
				_onCategorySelected (categoryId);
				jumpToCategory (categoryId);
			}

            // The list is scrolled to the first object with the requested product id. If that
            // object is not yet unlocked, the popup check for its unlock quest runs.
            IDressupObject targetDressupObject = (from x in DressupObjects where x.GetProductId () == p.ProductId select x).FirstOrDefault ();
            if (targetDressupObject != null) {
                int index = DressupObjects.IndexOf (targetDressupObject);
                this.jumpTo (index);
                if (!GameController.Instance.UserDataService.HasUserUnlockItem (targetDressupObject))
                {
                    this._checkDisplayQuestLockedPopup(targetDressupObject.GetUnlockQuestId());
                }
                Debug.Log ("Selected index: " + index);
            }
		} 
        else if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.DailySpecial)
        {
            // The tab command expects an int, and the enum value is converted from the box it is
            // passed in. The daily dressup panel flag is then cleared, so it will not be shown
            // again later for today.
            this.OnTabSelectedCommand.Execute(DressupTabEnum.DailySpecial);
            UserDataService.IsWaitingToShowDailyDressupPanelForToday = false;
        }
        else
        {
            // Customization route: the customization's item category is preferred, and
            // p.CategoryId is the fallback. Both cases open the Look tab.
            int categoryId = 0;
            YouCustomization youCustomization = UserDataService.GetYouCustomization(p.YouCustomizationId);
            if (youCustomization != null)
            {
                Item item = UserDataService.GetItem(youCustomization.ItemId);
                if (item != null)
                    categoryId = item.CategoryId;
                SelectedTab = DressupTabEnum.Look;
            }
            else
            {
                categoryId = p.CategoryId;
                SelectedTab = DressupTabEnum.Look;
            }
            _loadSubcategoryElements(categoryId == 0);

            if (categoryId > 0)
            {
                this._onYouCustomizationSelected(categoryId);
            }

            if (youCustomization != null)
            {
                // Scans the loaded objects for the customization's item id. It jumps to the first
                // match, raises the locked-quest popup if the item is not unlocked, and stops.
                foreach (var x in this._dressupObjects)
                {
                    if (x.GetItemId() == youCustomization.GetItemId())
                    {
                        int index = DressupObjects.IndexOf(x);
                        this.jumpTo(index);
                        if (!GameController.Instance.UserDataService.HasUserUnlockItem(x))
                        {
                            this._checkDisplayQuestLockedPopup(x.GetUnlockQuestId());
                        }
                        break;
                    }
                }
            }
            else
            {
                ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

                wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();

                UnityEngine.Debug.Log("Show staff:Before reinit all reload Wearing:" + wornItemData.Count);

                // With no customization target, every item is reinitialised instead of jumping to
                // one.
                this.ReInitAllItems();

                ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

                wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();

                UnityEngine.Debug.Log("Show staff:Before reinit all reload Wearing:" + wornItemData.Count);
            }
        }
        _updateCategoryLock();

        _refreshMiscUI();

        // Setting _isEntered here enables DoneCommand. Pan is reset to 0 and announced explicitly.
        _isEntered = true;

		this.PanLevel = 0;
		RaisePropertyChanged(() => this.PanLevel);

        OmgGoogleAnalyticsService.Instance.LogScreen("DressupStaff");

        ucs = UserDataService.GetUserCharacterByCharacterId (p.Character.CharacterId);

        wornItemData = UserDataService.GetUserCharacterWornItemList (ucs).ToList();
    }

	     /// <summary>
	     /// Opens a staff character without a navigation parameter. When selectDefault is false,
	     /// the caller has already chosen the tab and loaded its elements. In that case the Fashion
	     /// defaults, ReInitAllItems and the miscellaneous UI refresh are all skipped.
	     /// </summary>
	     public void ShowStaff(OmgCharacter character, bool selectDefault = true)
    {
        TriggerAutoClose = false;
		this.ShowVipShopDressupBg=false;
		this.ShowDailyDressupBg = false;
		this.DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
        DressupMode = DressupModeEnum.Staff;
        _didChange = false;
        if (AssetSortOrder == AssetSortOrder.VipLevelAscending || AssetSortOrder == AssetSortOrder.VipLevelDescending)
        {
            AssetSortOrder = AssetSortOrder.LevelAscending;
        }
        if (selectDefault)
        {
            SelectedTab = DressupTabEnum.Fashion;
            _loadSubcategoryElements(true);
        }

        TitleBarText = character.DisplayName;
        this.IsContest = false;
        this.ContestIcon = null;

       // A new manager replaces any earlier one, so worn state always comes from a reload rather
       // than from a previous screen.
       _dressupManager = new CharacterDressupManager(UserDataService, character, this, true);

        _dressupManager.ReloadEquippedItems(true);
        _updateCategoryLock();
        if(selectDefault)
        {
            ReInitAllItems();
            _refreshMiscUI();
        }

        _isEntered = true;
        OmgGoogleAnalyticsService.Instance.LogScreen("DressupStaff");
    }

	/// <summary>
	/// Selects the Brand tab, loads the elements without default selection, and selects and scrolls
	/// to the brand. Only after that does it run ShowStaff with selectDefault false, so the brand
	/// choice is not overwritten by the Fashion defaults.
	/// </summary>
	public void ShowStaffWithBrand(OmgCharacter character, int brandId){
        TriggerAutoClose = false;
        Brand brand = UserDataService.GetBrand (brandId);

        SelectedTab = DressupTabEnum.Brand;
        _loadSubcategoryElements(false);

		this._onBrandSelected (brandId);
		jumpToBrand (brandId);

		ShowStaff (character,false);

	}

    /// <summary>
    /// Opens the dress-up screen for a staff character entered in a contest. Background, filter,
    /// mode and look permission are set before the contest lookup. If the contest id does not
    /// resolve, the method returns with those already applied and no manager built.
    /// </summary>
    public void ShowContestWithStaff(OmgCharacter character, int contestId, bool selectDefault = true, bool showContestTip = false)
    {
        UnityEngine.Debug.Log ("Show contest staff");
		this.ShowVipShopDressupBg=false;
		this.ShowDailyDressupBg = false;
		// Contests use the contest background texture instead of the boutique's dressup screen.
		this.DressupBg = "";
        this.UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
        DressupMode = DressupModeEnum.Contest;
        _didChange = false;

        this.CanChangeLook = (character.CharacterId == 1);

        _contest = GameController.Instance.ContestService.GetContest(contestId);
		if (_contest == null)
			return;

        // The default advice text is built from the contest title, e.g. a contest titled "Gala"
        // gives "Like this look for Gala?".
        AskForAdvice.DefaultText =  string.Format("Like this look for {0}?", _contest.Title);

        if (selectDefault)
        {
            SelectedTab = DressupTabEnum.Fashion;
            _loadSubcategoryElements(true);
        }

		TitleBarText = _contest.Title;
        this.IsContest = true;
		this.ContestIcon = _contest.MoodboardIconPath;
		this.ContestBgTexture = _contest.FashionPath;
		// The submission cost shown is the contest's ReqKey value.
		this.ContestSubmissionCost = _contest.ReqKey;
      _dressupManager = new CharacterDressupManager(UserDataService, character, this, true);

         _dressupManager.ReloadEquippedItems(true);

        _updateCategoryLock();
        ReInitAllItems();
        _refreshMiscUI();

        _isEntered = true;

       
        this.ShowDownloadPanel = UserDataService.CurrentLevelConfig.UserLevel <= 3 ? false : true;

		
        // A contest may fix the zoom level. A level of 0 means no fixed zoom, so the zoom button
        // is offered; any other level hides it.
        this.ZoomLevel = _contest.OptionalZoomLevel;
		RaisePropertyChanged(() => this.ZoomLevel);
        UnityEngine.Debug.Log ("ZoomLevel: " + this.ZoomLevel);

        this.PanLevel = 0;

        if (this.ZoomLevel == 0)
        {
            this.ShowZoomButton = true;
        }
        else
        {
            this.ShowZoomButton = false;
        }

        // A rotation angle of 0 leaves the character as loaded; any other angle turns it by that
        // amount.
        if (_contest.OptionalRotateAngle != 0) {
            _dressupManager.rotateCharacter(_contest.OptionalRotateAngle);
        }

        CanContestSnapshot = true;
        
        OmgGoogleAnalyticsService.Instance.LogScreen("ContestDressupSnapshot");

        var activeContest = UserDataService.GetContest(ContestIndicatorViewModel.ActiveContestId);

        GameController.Instance.DelayFrame (DressupPlaySwipeRightAnimationId, delegate {
        });
    }


    /// <summary>
    /// Opens the dress-up screen for a mannequin. It resolves the user furniture, its furniture
    /// record and its view, and returns early with an error log if any of them is missing. The
    /// mannequin camera is configured before those checks, so it stays configured even on failure.
    /// </summary>
    public void ShowMannequin(ChangeToDressUpStateParameter p)
    {
        
		this.ShowVipShopDressupBg=false;
		this.ShowDailyDressupBg = false;
		this.DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
		DressupMode = DressupModeEnum.Mannequin;

		this.ShowZoomButton = false;
        this.ShowDownloadPanel = false;
        _didChange = false;

        if (AssetSortOrder == AssetSortOrder.VipLevelAscending || AssetSortOrder == AssetSortOrder.VipLevelDescending)
        {
            AssetSortOrder = AssetSortOrder.LevelAscending;
        }

		// The dialog camera's clip range is narrowed to 2.9–3.7 units, so it renders only what
		// sits in that depth band.
		GameController.Instance.DialogCamera.depth = 2;
        GameController.Instance.DialogCamera.nearClipPlane = 2.9f;
        GameController.Instance.DialogCamera.farClipPlane = 3.7f;

        
		int userFurnitureId = p.UserFurnitureId;

		UserFurniture puf =  UserDataService.GetUserFurniture(userFurnitureId);


		if (puf == null)
        {

			Debug.LogError("Failed to setup Mannequin Dressup View: UserFurniutre is null");
            return;
        }


		Furniture pf = UserDataService.GetFurniture(puf.FurnitureId);

		_FurnitureView = GameController.Instance.FurnitureService.GetFurnitureView(userFurnitureId);

		if (pf == null || _FurnitureView == null) {
			Debug.LogError("Failed to setup Mannequin Dressup View: Furniture or FurnitureView is null");
			return;
		}


		// Builds the whitelist of categories the mannequin may wear. Only settings whose ListType
		// is "white" and whose DefinitionType is "category" count, and ids that do not resolve to
		// a category are skipped. If nothing qualifies, the list is empty.
		_whiteList = new List<Category>();

		List<SellaZo.Models.DB.MannequinSetting> mannequinSettings = UserDataService.GetMannequinSettingList (pf.FurnitureId);

		foreach (var x in mannequinSettings) {
			if(x.ListType == "white" && x.DefinitionType == "category")
			{
				Category category = UserDataService.GetCategory(x.DefinitionId);
				if(category != null)
				{
					_whiteList.Add(category);
				}
			}
		}


		if(p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product)
		{
			// A product target with a brand opens the Brand tab. Otherwise the product's item
			// category is preferred over p.CategoryId, as in the staff route.
			if(p.BrandId >0){
				SelectedTab = DressupTabEnum.Brand;
				_loadMannequinSubcategoryElements(_whiteList, false);
                _onBrandSelected(p.BrandId);
			}else
			{
	            SelectedTab = DressupTabEnum.Fashion;

	            int categoryId = p.CategoryId;


	            SellaZo.Models.DB.Product product = UserDataService.GetProduct(p.ProductId);

	            if (product != null)
	            {
	                SellaZo.Models.DB.Item item = UserDataService.GetItem(product.ItemId);
	                if (item != null)
						categoryId = item.CategoryId;
	            }
	            _loadMannequinSubcategoryElements(_whiteList, categoryId == 0);

	            if (categoryId > 0)
	                this._onCategorySelected(categoryId);
            }
		}
		else
		{
			SelectedTab = DressupTabEnum.Fashion;
			_loadMannequinSubcategoryElements(_whiteList, true);
		}





        TitleBarText = pf.DisplayName;
        this.IsContest = false;
        this.ContestIcon = null;

        // The mannequin manager works on the furniture's own object rather than on a character. It
        // is created after the tab is loaded but before the category lock update, which relies on
        // it.
        _dressupManager = new MannequinDressupManager(UserDataService, _FurnitureView.FurnitureNew, this);
		_dressupManager.ReloadEquippedItems (true);

		EvdaFen.Solvavo.CharacterComponent mannequinComponent = _FurnitureView.MannequinComponent;

		this._updateCategoryLock();

		// Jumping to a product is only tried for product targets without a brand. Here the match
		// is by item id, not by product id as on staff. If the product cannot be found, all items
		// are reinitialised instead.
		if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product && p.BrandId <= 0)
		{
			SellaZo.Models.DB.Product product = UserDataService.GetProduct(p.ProductId); 
            if(product != null)
            {
                IDressupObject targetDressupObject = (from x in _dressupObjects where x.GetItemId() == product.ItemId select x).FirstOrDefault();
                if (targetDressupObject != null)
                {
                    int index = DressupObjects.IndexOf(targetDressupObject);
                    this.jumpTo(index);
                    if (!GameController.Instance.UserDataService.HasUserUnlockItem(targetDressupObject))
                    {
                        this._checkDisplayQuestLockedPopup(targetDressupObject.GetUnlockQuestId());
                    }
                }
            }
            else
            {
                this.ReInitAllItems();
            }
		}
		else
		{
			this.ReInitAllItems();
		}

        UserFurnitureId = _FurnitureView.UserFurniture.UserFurnitureId;
        DisplayMannequin = true;

		_refreshMiscUI();

        _isEntered = true;

		// The placed mannequin's body object is looked up by name: the furniture name followed by
		// "_L01.Body".
		string bodyName = pf.FurnitureName + "_L01.Body";
		GameObject bodyGo = GameObject.Find(bodyName);

		if (bodyGo != null) {

			// This is the y component of the rotation quaternion, not an angle, so it is below 1
			// unless the body is turned exactly 180° about y.
			float y = bodyGo.transform.rotation.y;
			if (y < 1) {
				Vector3 euler = bodyGo.transform.localEulerAngles;
				// Unless the body's yaw rounds up to 90°, the dress-up copy gets the negated yaw.
				// For example, a placed yaw of 45° gives the dress-up body (0, -45, 0).
				if (Math.Ceiling (euler.y) != 90) {
					mannequinComponent.Body.transform.localEulerAngles = new Vector3 (0, bodyGo.transform.localEulerAngles.y * -1);
				}
			}
		}

		// A handler is added on every mannequin entry so the mannequin's art model hides while
		// chat is open.
		GameController.Instance.StatusBarViewModel.OnOpenningChatWindow += new Action<bool> (this.OnOpenningChatWindow);

		OmgGoogleAnalyticsService.Instance.LogScreen("DressupMannequin");
    }

	/// <summary>
	/// Hides the mannequin's art model while the chat window is open and shows it again when chat
	/// closes. It does nothing if no mannequin view is set.
	/// </summary>
	void OnOpenningChatWindow(bool opened){
		if(_FurnitureView == null)
		{
			return;
			}

		if (opened == true) {
			_FurnitureView.ArtModel.gameObject.SetActive (false);
		} else {
			_FurnitureView.ArtModel.gameObject.SetActive (true);
		}
	}

    /// <summary>
    /// Returns the manager's save result, or false if there is no manager. When a preview item is
    /// set, the equipped items are reloaded before the save.
    /// </summary>
    private bool SaveDressup()
    {
        if (_dressupManager != null)
        {
			
            if (_currentPreviewItem != null)
            {
                _dressupManager.ReloadEquippedItems(true);
            }

            var IsSuc = false;

            IsSuc = _dressupManager.SaveDressup ();

            return IsSuc;
        }
	    
        return false;
    }

    /// <summary>
    /// Refreshes every element in the main, daily special and on-sale lists so their worn markers
    /// follow the manager. It does nothing if there is no manager.
    /// </summary>
    private void UpdateAssetListWornStatus()
    {
        if (_dressupManager != null)
        {
            foreach (DressupElementViewModel viewModel in DressupObjectList)
            {
                viewModel.Refresh();
            }

            foreach (var viewModel in TodaySpecialDressupObjectList)
            {
                viewModel.Refresh();
            }

            foreach (var viewModel in OnSaleDressupObjectList)
            {
                viewModel.Refresh();
            }
        }
    }

    /// <summary>
    /// Equips or unequips the tapped element. Each tap records one undo entry and refreshes every
    /// list element whose item changed. The undo entry holds the items that left the worn set, or
    /// the tapped item if nothing left.
    /// </summary>
    private void OnAssetSelectedEquipUnequipItem(DressupElementViewModel element)
    {
        if (_dressupManager == null)
        {
            return;
        }

        // With no preview running, changes are permanent (staticPose true). Only then do equips
        // update quest status and contest requirements.
        var staticPose = _currentPreviewItem == null;

        _dressupManager.ResetPose();

        DressupElementViewModel removeDressupElement = null;
        // A character wears at most one pose and one expression. This finds the worn element of
        // the same kind as the tapped one, keeping the last match, so it can be recorded as
        // displaced.
        if (element.DressupObject.UnlockType == UnlockTypeEnum.Pose || element.DressupObject.UnlockType == UnlockTypeEnum.Expression)
        {
            foreach (var viewModel in this.DressupObjectList)
            {
                if (viewModel.IsWearing)
                {
                    if ((viewModel.DressupObject.UnlockType == UnlockTypeEnum.Pose && element.DressupObject.UnlockType == UnlockTypeEnum.Pose)
                        || (viewModel.DressupObject.UnlockType == UnlockTypeEnum.Expression && element.DressupObject.UnlockType == UnlockTypeEnum.Expression))
                    {
                        removeDressupElement = viewModel;
                    }
                }
            }
        }

        var overrideIds = new List<int>();

        if (element != null)
        {
            _didChange = true;

            // The worn list is captured before the change so it can be compared afterwards.
            var previousWornDressupObjects = _dressupManager.GetCurrentWornList();

            var prevWornCount = _dressupManager.PreviousWornList.Count();
            // The history holds at most three entries. At three, the oldest is cleared and dropped
            // before the new one is added, so index is then 3 and the new entry sits at index - 1
            // = 2. With one entry beforehand, index becomes 2 and the new entry is at 1.
            if (prevWornCount == 3)
            {
                _dressupManager.PreviousWornList[0].Clear();
                _dressupManager.PreviousWornList.RemoveAt(0);
            }
            _dressupManager.PreviousWornList.Add(new List<IDressupObject>());
            int index = _dressupManager.PreviousWornList.Count();

            if (!element.IsWearing)
            {
                _dressupManager.Equip(element.DressupObject, staticPose);

                if (staticPose == true)
                {
                    // Returns whether a quest step was started. In that case the view is told to
                    // close automatically.
                    bool started = _dressupManager.UpdateQuestStatus ();
                    if (started) {
                        TriggerAutoClose = true;
                        RaisePropertyChanged (() => TriggerAutoClose);
                    }

                   
                    if (this.DressupMode == DressupModeEnum.Mannequin)
                    {
                        GameController.Instance.ContestRequirementService.OnMannequinDressupChanged();
                    }
                    else
                    {
                        GameController.Instance.ContestRequirementService.OnStaffDressupChanged();
                    }
                    UpdateCanSnapshot();
                    
                }

                // Equipping an unlocked item stamps its last-used game time.
                var userUnlockItem = this.UserDataService.getUserUnlockItemByUnlockId(element.DressupObject);
                if (userUnlockItem != null)
                {
                    userUnlockItem.UpdateDressupLastUpdateGameTime();
                }
            }
            else
            {
                _dressupManager.Unequip(element.DressupObject, staticPose);

                // Unequipping always notifies the staff requirement check, in mannequin mode as
                // well, and regardless of staticPose.
                GameController.Instance.ContestRequirementService.OnStaffDressupChanged();
                UpdateCanSnapshot();
            }

            var currentWornDressupObjects = _dressupManager.GetCurrentWornList();
            // overrideIds starts with every item now worn. Each previously worn item not in that
            // set was removed by this change, so it is added to both the refresh set and the new
            // undo entry.
            overrideIds = currentWornDressupObjects.Select(x => x.GetItemId()).ToList();

            for (int i = 0;i < previousWornDressupObjects.Count; i++)
            {
                var ItemID = previousWornDressupObjects[i].GetItemId();
                if (!overrideIds.Contains(ItemID))
                {
                    overrideIds.Add(ItemID);
                    _dressupManager.PreviousWornList[index - 1].Add(previousWornDressupObjects.FirstOrDefault(x=>x.GetItemId() == ItemID));
                }
            }

            //Old item Need to be try on previous list
            if (element.DressupObject.UnlockType == UnlockTypeEnum.Pose || element.DressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                if(removeDressupElement != null)
                {
                    _dressupManager.PreviousWornList[index - 1].Add(removeDressupElement.DressupObject);
                }
            }

            // The RemovePrevious flag list is kept the same length as the history: it drops its
            // oldest flag exactly when the history dropped its oldest entry. The flag is false
            // when the entry holds displaced items.
            if (_dressupManager.PreviousWornList[index - 1].Count > 0)
            {
                if (prevWornCount == 3)
                {
                    _dressupManager.RemovePrevious.RemoveAt(0);
                }
                _dressupManager.RemovePrevious.Add(false);
            }
            else
            {
                // When no item left the worn set (a plain addition), the entry holds the tapped
                // item itself and is flagged true.
                _dressupManager.PreviousWornList[index - 1].Add(element.DressupObject);

                if (prevWornCount == 3)
                {
                    _dressupManager.RemovePrevious.RemoveAt(0);
                }
                _dressupManager.RemovePrevious.Add(true);
            }
        }

        //So same items in rest place also will changed
        //Example item a and item aa both are hoodie
        List<ObservableCollection<DressupElementViewModel>> elements = new List<ObservableCollection<DressupElementViewModel>>();
        // The daily special and on-sale lists are copied into new collections of the element type.
        // Those copies still hold the same element objects, so refreshing them updates the
        // originals.
        elements.Add(this.DressupObjectList);
        elements.Add(new ObservableCollection<DressupElementViewModel>(TodaySpecialDressupObjectList.Select(x => (DressupElementViewModel)x)));
        elements.Add(new ObservableCollection<DressupElementViewModel>(OnSaleDressupObjectList.Select(x => (DressupElementViewModel)x)));

        foreach (var items in elements)
        {
            for (int i = 0; i < items.Count; i++)
            {
                for (int j = 0; j < overrideIds.Count; j++)
                {
                    // Every element in any list whose item id is in overrideIds is refreshed,
                    // covering both newly worn and removed items.
                    if (overrideIds[j] == items[i].DressupObject.GetItemId())
                    {
                        items[i].Refresh();
                    }
                }
            }
        }
    }
}
