/*
 * Drives the dressup screen's lifecycle, item previews, filter panel and outfit sharing. OnEnter
 * hooks the status bar popup event, sets up the advice-sharing panel and builds the today-special
 * and on-sale lists. OnLeave undoes that hook, saves the outfit and executes CloseCommand, and
 * DoClose tears down the dressup manager and logs analytics. _previewItem and
 * _cancelCurrentPreview share _currentPreviewItem, try items on the character and refresh the
 * tiles of every affected item. DoShareOutfit captures SnapshotTex, ShareSnapshotCommand then
 * enables the advice panel, and OnSendAdvice uploads and shares that texture.
 */
using EvdaFen.Solvavo;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using SellaZo.Services;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{

    /// <summary>
    /// Sets starting defaults: the Fashion tab, the dialog light mode, and AskForAdvice taken from
    /// the main menu view model, which OnEnter then configures.
    /// </summary>
    public void Init()
    {
        SelectedTab = DressupTabEnum.Fashion;
        LightMode = GameController.Instance.DialogLightMode;
        AskForAdvice = GameController.Instance.MainMenuViewModel.AskForAdvice;
        MinSwipeValue = 50;
    }

    /// <summary>
    /// Wired into AskForAdvice.OnSendAdvice by OnEnter, so the advice panel's send action passes
    /// its text straight to ShareOutfit.
    /// </summary>
    private void OnSendAdvice(string text)
    {
        ShareOutfit(text);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Clears IsCalledCloseCommand, which OnLeave sets. The OnOpenPopup subscription must be
    /// matched by the removal in OnLeave, or each re-entry would add another handler and
    /// DoneCommand would run once per handler.
    /// </summary>
    public void OnEnter()
    {
        IsCalledCloseCommand = false;
        GameController.Instance.StatusBarViewModel.OnOpenPopup += OnOpenPopup;
        GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Half);

        // The advice panel starts hidden. ShareSnapshotCommand enables it once a snapshot texture
        // exists.
        AskForAdvice.Enabled = false;
        AskForAdvice.OnSendAdvice = OnSendAdvice;
        AskForAdvice.DefaultText = "Like this look?";
        // The button label is built from the player's club name, so ClubService.MyClubInfo must be
        // set before entering.
        AskForAdvice.DefaultBtnText = String.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);
        DownloadAsTransparent = false;

        // Each list is built in a local collection and assigned once at the end, so the bound
        // property is replaced whole rather than changed item by item.
        ObservableCollection<DailySpecialElementViewModel> tempList = new ObservableCollection<DailySpecialElementViewModel>();
        // DailySpecialItems is enumerated as key/value pairs and only the values are used. Items
        // passing IsDailyItemForToday go to the today list, flagged true.
        foreach (var item in UserDataService.DailySpecialItems.Select(x =>
        {
            return x.Value;
        }))
        {
            if (UserDataService.IsDailyItemForToday(item))
            {
                tempList.Add(new DailySpecialElementViewModel(0, UserDataService, this, item, true, (obj) => { OnBuyDailyItem(obj); }));
            }
        }

        TodaySpecialDressupObjectList = tempList;

        // A second pass over the same items keeps those passing IsDailyOnSaleItem, flagged false.
        // An item accepted by both checks appears in both lists.
        tempList = new ObservableCollection<DailySpecialElementViewModel>();
        foreach (var item in UserDataService.DailySpecialItems.Select(x =>
        {
            return x.Value;
        }))
        {
            if (UserDataService.IsDailyOnSaleItem(item))
            {
                tempList.Add(new DailySpecialElementViewModel(0, UserDataService, this, item, false, (obj) => { OnBuyDailyItem(obj); }));
            }
        }

        OnSaleDressupObjectList = tempList;


        // Bare texture names are passed because both setters add the "Images/2x/" prefix
        // themselves.
        DailySpecialBackgroundTextureName = DailySpecialPanelViewModel.DAILY_SPECIAL_DRESSUP_BG;
        OnSaleBackgroundTextureName = DailySpecialPanelViewModel.ON_SALE_DRESSUP_BG;

    }

    private void OnBuyDailyItem(IDressupObject obj)
    {

    }


    /// <summary>
    /// Status bar handler: opening a popup from the status bar finishes this screen through
    /// DoneCommand.
    /// </summary>
    public void OnOpenPopup()
    {
        DoneCommand.Execute(null);
    }

    /// <summary>
    /// Tears the screen down in order: it resets UI state, detaches event handlers, updates the
    /// profile, saves, hides the gem unlock button and then executes CloseCommand.
    /// </summary>
    public void OnLeave()
    {
        DressupBg = string.Empty;
        IsCalledCloseCommand = true;

        // Hides any info overlay on each element's object so it is not still showing on the next
        // visit.
        foreach (DressupElementViewModel item in DressupObjectList)
        {
            if (item.DressupObject != null)
                item.DressupObject.IsShowingInfo = false;
        }

        // Contest-only UI is reset only when a contest is attached.
        if (DressupMode == DressupModeEnum.Contest && _contest != null)
        {
            ShowSubmitYesNoPanel = false;
            ContestBgTexture = null;
        }

        RemoveSnapshotTex();
        GameController.Instance.StatusBarViewModel.OnOpenPopup -= OnOpenPopup;
        GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Normal);
        // The chat-window handler is detached only while DisplayMannequin is true, so this check
        // must run before anything resets DisplayMannequin for this session.
        if (DisplayMannequin)
        {
            GameController.Instance.StatusBarViewModel.OnOpenningChatWindow -= OnOpenningChatWindow;
        }
        // The wearing profile is updated only when the camera's dialog character is the player.
        // Exceptions are swallowed so a failure here cannot stop SaveDressup and the close below.
        try
        {
            if (_dressupManager != null && _dressupManager.DressupCameraImpl != null)
            {
                DialogCharacter dialogCharacter = _dressupManager.DressupCameraImpl.GetDialogCharacter();
                if (dialogCharacter != null && dialogCharacter.IsYou())
                {
                    UpdateUserWearingProfile();
                }
            }
        }
        catch (Exception)
        {
        }
        // Runs before CloseCommand is executed, while _dressupManager and the equipped state are
        // still in place.
        SaveDressup();

        _hideUnlockWithGemsButton();

        CloseCommand.Execute(null);
        // Clears the entered flag and the remembered category, so the next OnEnter starts without
        // a previous tab selection.
        _isEntered = false;
        _LastSelectedCat = DressupTabEnum.None;
    }

    /// <summary>
    /// Clears the locked item and shows the characters again. If a manager exists, it resets
    /// character rotation only when the contest set a nonzero rotation angle, then calls OnClose
    /// and nulls the manager. After that, _previewItem and UpdateDressupCamera do nothing.
    /// </summary>
    protected override bool DoClose()
    {
        LockedItemDressupObject = null;
        GameController.Instance.CharacterService.ShowCharacters(true);

        if (_dressupManager != null)
        {
            if (_contest != null && _contest.OptionalRotateAngle != 0)
            {
                _dressupManager.ResetCharacterRotation();
            }
            _dressupManager.OnClose();
            _dressupManager = null;
        }

        DisplayMannequin = false;
        UserFurnitureId = 0;
        _productCategoryLevelReqDict = null;

        // Analytics are sent only when the outfit changed. Staff logs a game action plus a
        // retention event, Mannequin logs a game action, and other modes log nothing.
        if (_didChange)
        {
            switch (DressupMode)
            {
                case DressupModeEnum.Staff:
                    {
                        OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Dressup_Staff", UserDataService.UserData.UserLevel);
                        //Retention log code
                        OmgGoogleAnalyticsService.Instance.LogRetentionModel("Dressuped_Avatar");
                    }
                    break;
                case DressupModeEnum.Mannequin:
                    OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Dressup_Mannequin", UserDataService.UserData.UserLevel);
                    break;
                default:
                    break;
            }
        }
        // The contest requirement service is told the player left whether or not anything changed.
        if (DressupMode == DressupModeEnum.Contest)
        {
            GameController.Instance.ContestRequirementService.OnLeaveFashionContest();
        }
        return Close(this);
    }

    public bool ShowItemLockedPopup
    {
        get
        {
            return _showItemLockedPopup;
        }
        set
        {
            _showItemLockedPopup = value;
            RaisePropertyChanged(() => ShowItemLockedPopup);
        }
    }

    /// <summary>
    /// Does nothing when no dressup manager exists, for example after DoClose has nulled it.
    /// </summary>
    public void UpdateDressupCamera(int cat)
    {
        if (_dressupManager != null)
            _dressupManager.UpdateDressupCamera(cat);
    }

    /// <summary>
    /// Backed by _canDressup. The property and field names differ.
    /// </summary>
    public bool CanChangeLook
    {
        get
        {
            return _canDressup;
        }
        set
        {
            _canDressup = value;
            RaisePropertyChanged(() => CanChangeLook);
        }
    }

    /// <summary>
    /// Computed on every read, with no change notification raised from here. The config value is
    /// parsed with Int32.Parse, which throws if it is not an integer string. For example, user
    /// level 12 and config "10" gives true, and level 9 gives false.
    /// </summary>
    public bool CanJoinClub
    {
        get { return UserDataService.UserData.UserLevel >= Int32.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)); }
    }

    public bool CanContestSnapshot
    {
        get
        {
            return _canContestSnapshot;
        }
        set
        {
            _canContestSnapshot = value;
            RaisePropertyChanged(() => CanContestSnapshot);
        }
    }

    public ContestIndicatorViewModel ContestIndicatorViewModel { get; private set; }

    public string ContestIcon
    {
        get
        {
            return _contestIcon;
        }
        set
        {
            _contestIcon = value;
            RaisePropertyChanged(() => ContestIcon);
        }
    }

    #region Daily Special
    public string DailySpecialBackgroundTextureName
    {
        get
        {
            return _DailySpecialBackgroundTextureName;
        }
        set
        {
            // The stored value is prefixed. Setting "bg" makes the getter return "Images/2x/bg",
            // so assigning the getter's result back would add the prefix twice.
            _DailySpecialBackgroundTextureName = string.Format("Images/2x/{0}", value);
            RaisePropertyChanged(() => DailySpecialBackgroundTextureName);
        }
    }

    public string OnSaleBackgroundTextureName
    {
        get
        {
            return _OnSaleBackgroundTextureName;
        }
        set
        {
            // Same prefixing as the daily special texture: the getter returns "Images/2x/"
            // followed by the assigned name.
            _OnSaleBackgroundTextureName = string.Format("Images/2x/{0}", value);
            RaisePropertyChanged(() => OnSaleBackgroundTextureName);
        }
    }
    #endregion

    /// <summary>
    /// OnLeave clears this to an empty string.
    /// </summary>
    public string DressupBg
    {
        get
        {
            return _DressupBg;
        }
        set
        {
            _DressupBg = value;
            RaisePropertyChanged(() => DressupBg);
        }       
    }

    #region Preview
    /// <summary>
    /// Tries an item on the character without buying it. It returns early if no manager exists or
    /// the item is already being previewed. The old preview is cancelled first, and materials are
    /// refreshed only when the new item's cosmetic part differs from the old one's.
    /// </summary>
    private void _previewItem(DressupElementViewModel element)
    {
        try
        {
            if (_dressupManager == null)
            {
                return;
            }

            if (_currentPreviewItem == element.DressupObject)
            {
                return;
            }

            CosmeticPart currentPart = CosmeticPart.None;
            if (_currentPreviewItem != null)
            {
                currentPart = _dressupManager.GetCosmeticsPart(_currentPreviewItem);
            }
            CosmeticPart elementPart = _dressupManager.GetCosmeticsPart(element.DressupObject);

            if (elementPart == currentPart)
            {
                _cancelCurrentPreview(false);
            }
            else
            {
                _cancelCurrentPreview();
            }

            _currentPreviewItem = element.DressupObject;

            // The worn list is captured before equipping, so items displaced by the equip can
            // still be found and their tiles refreshed.
            var tempList = _dressupManager.GetCurrentWornList(false);

            _dressupManager.Equip(_currentPreviewItem, false);

            //Solution of Special Deal: Pose could not be packed, and it is disabled after equip, so just to skip the step.
            if (_currentPreviewItem.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Pose && _currentPreviewItem.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Expression)
            {
                // Merges item ids worn after the equip with those worn before, without duplicates.
                // For example, before {3,7}, previewing 9 that replaces 7 gives after {3,9} and
                // merged {3,9,7}. Every matching tile except the previewed item's own is
                // refreshed.
                List<IDressupObject> templist3 = _dressupManager.GetCurrentWornList(false);
                List<int> temp = templist3.Select((x) => x.GetItemId()).ToList();
                for (int i = 0; i < tempList.Count; i++)
                {
                    int templeId = tempList[i].GetItemId();
                    if (!temp.Contains(templeId))
                    {
                        temp.Add(templeId);
                    }
                }

                // Collects the regular, today-special and on-sale tiles into one list so all three
                // are checked against the merged ids.
                List<DressupElementViewModel> tempDressupLIst = new List<DressupElementViewModel>();
                tempDressupLIst.AddRange(DressupObjectList);
                tempDressupLIst.AddRange(TodaySpecialDressupObjectList.Select((x) => x));
                tempDressupLIst.AddRange(OnSaleDressupObjectList.Select((x) => x));

                for (int i = 0; i < tempDressupLIst.Count; i++)
                {
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] == tempDressupLIst[i].DressupObject.GetItemId() && element.DressupObject.GetItemId() != tempDressupLIst[i].DressupObject.GetItemId())
                        {
                            tempDressupLIst[i].Refresh(.01f);
                        }
                    }
                }
            }

            // The camera moves to the previewed item's category only when the selected element
            // view model has the same Index as the first category.
            var categoryVM = CategoryList.FirstOrDefault();
            if (categoryVM != null)
            {
                if (SelectedElementViewModel.Index == categoryVM.Index)
                {
                    _dressupManager.UpdateDressupCamera(UserDataService.GetItem(element.DressupObject.GetItemId()).CategoryId);
                }
            }
            // The preview counter is incremented only after a preview completes. Early returns and
            // exceptions skip it.
            UserDataService.UserStatLogger.TotalDressupPreview++;
        }
        catch (Exception e)
        {
            // A failed preview is logged to the Unity console and not rethrown to the caller.
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Reloads the equipped items, which removes the previewed item, and refreshes affected tiles.
    /// It then clears _currentPreviewItem and LockedItemDressupObject. If a preview is active but
    /// the manager is null, it returns before clearing, so _currentPreviewItem stays set.
    /// </summary>
    private void _cancelCurrentPreview(bool RefreshMaterials = true)
    {
        if (_currentPreviewItem != null)
        {
            if (_dressupManager == null)
            {
                return;
            }

            // Worn list taken before the reload, so items only present during the preview are
            // included in the refresh.
            var tempList = _dressupManager.GetCurrentWornList(false);

            if (_dressupManager != null)
            {
                _dressupManager.ReloadEquippedItems(RefreshMaterials);
            }

            //Solution of Special Deal: Pose could not be packed, and it is disabled after equip, so just to skip the step.
            if (_currentPreviewItem.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Pose && _currentPreviewItem.UnlockType != SellaZo.Models.DB.UnlockTypeEnum.Expression)
            {
                List<IDressupObject> templist2 = _dressupManager.GetCurrentWornList(false);
                List<int> temp = templist2.Select((x) => x.GetItemId()).ToList();

                // Unlike in _previewItem, the previewed item's own id is added, so its tile is
                // refreshed too.
                if (!temp.Contains(_currentPreviewItem.GetItemId()))
                {
                    temp.Add(_currentPreviewItem.GetItemId());
                }

                for (int i = 0; i < tempList.Count; i++)
                {
                    int templeId = tempList[i].GetItemId();
                    if (!temp.Contains(templeId))
                    {
                        temp.Add(templeId);
                    }
                }

                List<DressupElementViewModel> tempDressupLIst = new List<DressupElementViewModel>();
                tempDressupLIst.AddRange(DressupObjectList);
                tempDressupLIst.AddRange(TodaySpecialDressupObjectList.Select((x) => x));
                tempDressupLIst.AddRange(OnSaleDressupObjectList.Select((x) => x));

                for (int i = 0; i < tempDressupLIst.Count; i++)
                {
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] == tempDressupLIst[i].DressupObject.GetItemId())
                        {
                            tempDressupLIst[i].Refresh(.01f);
                        }
                    }
                }
            }
        }

        _currentPreviewItem = null;
        LockedItemDressupObject = null;
    }
    #endregion

    public DressupTabTypeEnum DressupTabType
    {
        get
        {
            return _dressupTabType;
        }
        set
        {
            _dressupTabType = value;
            RaisePropertyChanged(() => DressupTabType);
        }
    }

    public AssetSortOrder AssetSortOrder
    {
        get
        {
            return _assetSortOrder;
        }
        set
        {
            _assetSortOrder = value;
            RaisePropertyChanged(() => AssetSortOrder);
        }
    }

    public AssetSortOrder LastAssetSortOrder
    {
        get
        {
            return _lastAssetSortOrder;
        }
        set
        {
            _lastAssetSortOrder = value;
            RaisePropertyChanged(() => LastAssetSortOrder);
        }
    }

    public bool FilterEnabled
    {
        get
        {
            return _filterEnabled;
        }
        set
        {
            _filterEnabled = value;
            RaisePropertyChanged(() => FilterEnabled);
        }
    }

    public bool ShowFilter
    {
        get
        {
            return _ShowFilter;
        }
        set
        {
            _ShowFilter = value;
            RaisePropertyChanged(() => ShowFilter);
        }
    }

    public bool ShowRemoveAll
    {
        get
        {
            return _ShowRemoveAll;
        }
        set
        {
            _ShowRemoveAll = value;
            RaisePropertyChanged(() => ShowRemoveAll);
        }
    }

    /// <summary>
    /// Returns the backing list itself, so callers see and can change the same instance.
    /// </summary>
    public IList<IDressupObject> DressupObjects
    {
        get
        {
            return _dressupObjects;
        }
    }

    public DressupElementViewModel SelectedGemUnlock
    {
        get
        {
            return _selectedGemUnlock;
        }
    }

    public ElementViewModel SelectedElementViewModel
    {
        get
        {
            return _selectedElementViewModel;
        }
    }

    public DressupTabEnum SelectedTab
    {
        get
        {
            return _selectedTab;
        }
        set
        {
            _selectedTab = value;
            RaisePropertyChanged(() => SelectedTab);
        }
    }

    public bool ShowShareButton
    {
        get
        {
            return _ShowShareButton;
        }
        set
        {
            _ShowShareButton = value;
            RaisePropertyChanged(() => ShowShareButton);
        }
    }

    public bool DisplayMannequin
    {
        get
        {
            return _displayMannequin;
        }
        set
        {
            _displayMannequin = value;
            RaisePropertyChanged(() => DisplayMannequin);
        }
    }

    public bool RefreshMannequin
    {
        get
        {
            return _refreshMannequin;
        }
        set
        {
            _refreshMannequin = value;
            RaisePropertyChanged(() => RefreshMannequin);
        }
    }

    public int UserFurnitureId
    {
        get
        {
            return _userFurnitureId;
        }
        set
        {
            _userFurnitureId = value;
            RaisePropertyChanged(() => UserFurnitureId);
        }
    }

    #region FilterButton
    /// <summary>
    /// A new command is created on every read, unlike ShareSnapshotCommand, which caches its
    /// instance.
    /// </summary>
    public ICommand FilterButtonCommand
    {
        get
        {
            return new MvxCommand(OpenFilterView);
        }
    }

    /// <summary>
    /// Chooses the filter list by tab. Brand, Contest and VipShop map directly. Fashion uses
    /// AllLook when the first category is selected and Look otherwise. For other tabs, a selected
    /// first category gives AllFashion, any category in the list with Index 47, selected or not,
    /// gives Tattoo, and everything else gives Other.
    /// </summary>
    void OpenFilterView()
    {
        if (SelectedTab == DressupTabEnum.Brand)
        {
            var param = new FilterViewModel.Parameters();
            param.PositionType = FilterPosition.Dressup;
            param.ListType = FilterListType.Brand;
            ShowViewModel<FilterViewModel>(param);
            return;
        }
        else if (SelectedTab == DressupTabEnum.Fashion)
        {
            if (CategoryList.Count > 0 && CategoryList.First().IsSelected)
            {
                var param = new FilterViewModel.Parameters();
                param.PositionType = FilterPosition.Dressup;
                param.ListType = FilterListType.AllLook;
                ShowViewModel<FilterViewModel>(param);
            }
            else
            {
                var param = new FilterViewModel.Parameters();
                param.PositionType = FilterPosition.Dressup;
                param.ListType = FilterListType.Look;
                ShowViewModel<FilterViewModel>(param);
            }
            return;
        }
        else if (SelectedTab == DressupTabEnum.Contest)
        {
            var param = new FilterViewModel.Parameters();
            param.PositionType = FilterPosition.Dressup;
            param.ListType = FilterListType.Award;
            ShowViewModel<FilterViewModel>(param);
            return;
        }
        else if (SelectedTab == DressupTabEnum.VipShop)
        {
            var param = new FilterViewModel.Parameters();
            param.PositionType = FilterPosition.Dressup;
            param.ListType = FilterListType.VipShop;
            ShowViewModel<FilterViewModel>(param);
            return;
        }
        else if (CategoryList.Count > 0 && CategoryList.First().IsSelected)
        {
            var param = new FilterViewModel.Parameters();
            param.PositionType = FilterPosition.Dressup;
            param.ListType = FilterListType.AllFashion;
            ShowViewModel<FilterViewModel>(param);
        }
        else
        {
            bool isTuttooProperty = false;
            foreach (var item in CategoryList)
            {
                if (item.Index == 47)
                {
                    isTuttooProperty = true;
                }
            }
            if (isTuttooProperty)
            {
                var param = new FilterViewModel.Parameters();
                param.PositionType = FilterPosition.Dressup;
                param.ListType = FilterListType.Tattoo;
                ShowViewModel<FilterViewModel>(param);
            }
            else
            {
                var param = new FilterViewModel.Parameters();
                param.PositionType = FilterPosition.Dressup;
                param.ListType = FilterListType.Other;
                ShowViewModel<FilterViewModel>(param);
            }           
        }
    }
    #endregion

    /// <summary>
    /// Names the upload after UnbiasedTime's current time string. On success it shares the returned
    /// url with ContestBgTexture, and on failure it shows a network alert. SnapshotTex is cleared
    /// after UploadImage has been given the texture, so another send needs a new snapshot.
    /// </summary>
    private void ShareOutfit(string msg)
    {
        string imageName = UnbiasedTime.Instance.Now(false).ToString();
        GameController.Instance.ContestService.UploadImage(SnapshotTex, imageName, true, (success, url) =>
        {
            if (success)
            {
                GameController.Instance.StatusBarViewModel.DoShareOutfit(msg, ContestBgTexture, url);
            }
            else
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () => { }, null);
            }
        });
        AskForAdvice.Enabled = false;
        SnapshotTex = null;
    }

    /// <summary>
    /// Cached after the first read. It enables the advice panel only when both a snapshot texture
    /// and the AskForAdvice object exist.
    /// </summary>
    public ICommand ShareSnapshotCommand
    {
        get
        {
            return _shareSnapshotCommand ??
                   (_shareSnapshotCommand = new MvxCommand(() =>
                   {
                       if (SnapshotTex != null && AskForAdvice != null)
                           AskForAdvice.Enabled = true;
                   }));
        }
    }

    public ICommand ShareOutfitCommand
    {
        get
        {
            return new MvxCommand(DoShareOutfit);
        }
    }

    /// <summary>
    /// Does nothing for players without a club. It discards any previous snapshot before capturing
    /// and calls RestoreAfterSnapshot whether capture succeeds or fails, so the scene prepared by
    /// PrepareSnapShot is put back.
    /// </summary>
    private void DoShareOutfit()
    {
        if (!DynamoDBService.MyUserProfile.HasClub)
        {
            return;
        }

        ForShareClub = true;        
        PrepareSnapShot();
        RemoveSnapshotTex();

        float height = UnityEngine.Screen.height;
        // The width follows the snapshot aspect ratio at full screen height. For example, a height
        // of 1920 with a FashionSnapshotSize of (3,4) gives a width of 1440. The contest rect is
        // centred horizontally and starts at y 0.
        float width = height * ContestService.FashionSnapshotSize.x / ContestService.FashionSnapshotSize.y;
        if (IsContest)
        {
            GameController.Instance.OthographicScreenCapturer.CaptureScreen(new Rect((UnityEngine.Screen.width - width) / 2, (UnityEngine.Screen.height - height) / 2, width, height), 
                                                                    (tex) =>
                                                                    {
                                                                        SnapshotTex = tex;
                                                                        RestoreAfterSnapshot();
                                                                    }, () =>
                                                                    {
                                                                        RestoreAfterSnapshot();
                                                                    });
        }
        else
        {
            // Non-contest captures render two textures, and only the white-background one is kept
            // as SnapshotTex.
            GameController.Instance.OrthographicCameraSetup.TakeSnapShotWith2Textures((int)width, (int)height,
                                                                    (whiteBg, blackBg) =>
                                                                    {
                                                                        SnapshotTex = whiteBg;
                                                                        RestoreAfterSnapshot();
                                                                    }, () =>
                                                                    {
                                                                        RestoreAfterSnapshot();
                                                                    });
        }
    }

    #region Remove All
    public ICommand RemoveAllButtonCommand
    {
        get
        {
            return new MvxCommand(RemoveAll);
        }
    }

    /// <summary>
    /// Clears the preview and locked-item state and resets _lastItemId. The share button appears
    /// only outside Mannequin mode when the look can be changed. The preview is cancelled before
    /// UnequipAllItem so no preview state remains when the items are removed.
    /// </summary>
    void RemoveAll()
    {
        isPreviewing = false;
        LockedItemDressupObject = null;
        _lastItemId = 0;
        if (DressupMode != DressupModeEnum.Mannequin && CanChangeLook)
        {
            ShowShareButton = true;
        }
        _cancelCurrentPreview();
        UnequipAllItem();
    }

    #endregion

    #region PreviousWorm
    /// <summary>
    /// Runs UndoWorn, with a new command created on every read.
    /// </summary>
    public ICommand PreviousWornCommand
    {
        get
        {
            return new MvxCommand(UndoWorn);
        }
    }

    #endregion
}
