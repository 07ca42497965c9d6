/*
 * View model for the decorate screen: it turns user data into brand and furniture-category lists,
 * works out which entries are locked, and hands the chosen list to a BuildViewModel through
 * OnShow. Init must run before any command or selection, because it creates BuildViewModel, the
 * two element collections and the capacity view model that the later methods use without null
 * checks. State and CurrentSubview together record whether the category level or an item list is
 * showing, and which list. It also captures a boutique snapshot for the advice-sharing panel and
 * routes contest shortcut requests to the matching list.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using UnityEngine;
using System.Collections.Generic;
using Cirrious.CrossCore.WeakSubscription;
using Object = UnityEngine.Object;
using System.ComponentModel;
using Cirrious.CrossCore;
using SellaZo.Services;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Cirrious.MvvmCross;
using EvdaFen.Threading;
using SellaZo.Models;


public class DecorateViewModel : BaseNetworkViewModel
{
	/// <summary>
	/// Only stores the service; collections, BuildViewModel and subscriptions are not built until
	/// Init runs.
	/// </summary>
	public DecorateViewModel(UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}

	private DecorateSubviewEnum _currentSubview;
	public DecorateSubviewEnum CurrentSubview
	{
		get
		{
			return this._currentSubview;
		}
		set
		{
			this._currentSubview = value;
			// The change notification is raised on every assignment, even when the value is
			// unchanged.
			base.RaisePropertyChanged<DecorateSubviewEnum>(() => this.CurrentSubview);
		}
	}

	private FurnitureCapacityViewModel _furnitureCapacityViewModel;

	public FurnitureCapacityViewModel FurnitureCapacityViewModel
	{
		get
		{
			return this._furnitureCapacityViewModel;
		}
		set
		{
			this._furnitureCapacityViewModel = value;
			base.RaisePropertyChanged<FurnitureCapacityViewModel>(() => this.FurnitureCapacityViewModel);
		}
	}

	/// <summary>
	/// Created in Init and passed this view model, so the two refer to each other.
	/// </summary>
	public BuildViewModel BuildViewModel { get; protected set; }

	private UIState _state;

	public UIState State
	{
		get
		{
			return this._state;
		}
		set
		{
			if (this._state != value)
			{
				this._state = value;
			}

			// Raised outside the inequality check, so bindings are notified even when the same
			// state is assigned again.
			base.RaisePropertyChanged<UIState>(() => this.State);
		}
	}
		
	public AskForAdviceViewModel AskForAdvice { get; set; }

	private bool _CanRemoveButtonMoveDown = true;

	/// <summary>
	/// Tracks the capacity panel: the callback in OnFurnitureTypeSelected sets it to the inverse of
	/// the panel's enabled flag, and every hide path sets it back to true.
	/// </summary>
	public bool CanRemoveButtonMoveDown
	{
		get
		{
			return this._CanRemoveButtonMoveDown;
		}
		set
		{
			this._CanRemoveButtonMoveDown = value;
			base.RaisePropertyChanged<bool> (() => this.CanRemoveButtonMoveDown);
		}
	}
	private bool _filterEnabled;
	/// <summary>
	/// Set only through OnAssetsFiltered, which BuildViewModel invokes via its OnAssetsFiltered
	/// event.
	/// </summary>
	public bool FilterEnabled
	{
		get
		{
			return this._filterEnabled;
		}
		set
		{
			this._filterEnabled = value;
			base.RaisePropertyChanged<bool> (() => this.FilterEnabled);
		}
	}

	private bool _IsSnapShot;

	public bool IsSnapShot
	{
		get
		{
			return this._IsSnapShot;
		}
		set
		{
			this._IsSnapShot = value;
			base.RaisePropertyChanged<bool> (() => this.IsSnapShot);
		}
	}

	private bool _RemoveAllBtnEnabled = true;
	public bool RemoveAllBtnEnabled
	{
		get
		{
			return this._RemoveAllBtnEnabled;
		}
		set
		{
			this._RemoveAllBtnEnabled = value;
			base.RaisePropertyChanged<bool> (() => this.RemoveAllBtnEnabled);
		}
	}

	private bool _isShowSortFilter;
	public bool IsShowSortFilter
	{
		get
		{
			return this._isShowSortFilter;
		}
		set
		{
			this._isShowSortFilter = value;
			base.RaisePropertyChanged<bool> (() => this.IsShowSortFilter);
		}
	}
	ICommand _expandSortFilterCommand;
	/// <summary>
	/// Built lazily and cached, so bindings always get the same command instance.
	/// </summary>
	public ICommand ExpandSortFilterCommand
	{
		get
		{
			return this._expandSortFilterCommand ??
			(this._expandSortFilterCommand = new MvxCommand(() => this._expandSortFilter()));
		}
	}
	void _expandSortFilter()
	{
		IsShowSortFilter = !IsShowSortFilter;
	}
	ICommand _openFilterCommand;
	public ICommand OpenFilterCommand
	{
		get
		{
			return this._openFilterCommand ??
				(this._openFilterCommand = new MvxCommand(() => this._openFilter()));
		}
	}
	void _openFilter()
	{
		// Collapses the sort/filter panel first, so it is not left expanded while the filter view
		// is open.
		CloseSortFilter();
		//filter
		if(CurrentSubview == DecorateSubviewEnum.BuildFurnitureByManufacturer)
		{
			// Every branch opens the filter at the decorate position; only the list type differs.
			// BuildFurnitureByType, BuildExpand and None all fall into the Other list.
			FilterViewModel.Parameters param = new FilterViewModel.Parameters();
			param.PositionType = FilterPosition.DecorateView;
			param.ListType = FilterListType.Brand;
			ShowViewModel<FilterViewModel>(param);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildWallpaper || CurrentSubview == DecorateSubviewEnum.BuildFloorTile)
		{
			FilterViewModel.Parameters param = new FilterViewModel.Parameters();
			param.PositionType = FilterPosition.DecorateView;
			param.ListType = FilterListType.WallandTile;
			ShowViewModel<FilterViewModel>(param);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildAllFurniture)
		{
			FilterViewModel.Parameters param = new FilterViewModel.Parameters();
			param.PositionType = FilterPosition.DecorateView;
			param.ListType = FilterListType.AllFurniture;
			ShowViewModel<FilterViewModel>(param);
		}
		else
		{
			FilterViewModel.Parameters param = new FilterViewModel.Parameters();
			param.PositionType = FilterPosition.DecorateView;
			param.ListType = FilterListType.Other;
			ShowViewModel<FilterViewModel>(param);
		}
	}
	ICommand _closeSortFilterCommand;
	public ICommand CloseSortFilterCommand
	{
		get
		{
			return this._closeSortFilterCommand ??
			(this._closeSortFilterCommand = new MvxCommand(() => this.CloseSortFilter()));
		}
	}
	public void CloseSortFilter()
	{
		// The check avoids raising a property change when the panel is already closed.
		if(IsShowSortFilter)
		{
			IsShowSortFilter = false;
		}
	}
	public Rect BoutiqueSnapshotRect 
	{ 
		get
		{
			// The rect keeps the snapshot size's aspect ratio, is 700/800 of the screen height, is
			// centred horizontally and starts 89/800 down. With an 800-pixel screen height, a
			// 1280-pixel width and a 1.5 ratio: height 700, width 1050, x = (1280 - 1050) / 2 =
			// 115, y = 89.
			float width = ContestService.BoutiqueSnapshotSize.x;
			float height = ContestService.BoutiqueSnapshotSize.y;
			float resHeight = 700f;
			float ratio = width / height;
			float imageSizeY = Screen.height * (resHeight / 800f);
			float imageSizeX = imageSizeY * ratio;
			float x = (Screen.width - imageSizeX) / 2.0f;
			// Screen.height * 89 is integer multiplication before the float division; for screen
			// sizes this cannot overflow.
			float y = Screen.height * 89/800f;
			return new Rect(x, y, imageSizeX, imageSizeY);
		}
	}



	/// <summary>
	/// Rebuilds FurnitureTypes from scratch. Modes 0, 1 and 2 select UI tab groups 1, 2 and 3, and
	/// any other value selects top-level types (parent id 0); each list is ordered by Order.
	/// </summary>
	public void InitFurnitureType(int mode = 0)
	{
		// A new collection replaces the old one, so views rebind through the property change and
		// do not see per-item adds.
		FurnitureTypes = new ObservableCollection<ElementViewModel>();
		List<FurnitureType> furnitureTypeList;
		if(mode == 0)
		{
			furnitureTypeList = this.UserDataService.FurnitureTypeList.Where(x => x.UITabGroup == 1).OrderBy(x => x.Order).ToList();
		}
		else if(mode == 1)
		{
			furnitureTypeList = this.UserDataService.FurnitureTypeList.Where(x => x.UITabGroup == 2).OrderBy(x => x.Order).ToList();
		}
		else if(mode == 2)
		{
			furnitureTypeList = this.UserDataService.FurnitureTypeList.Where(x => x.UITabGroup == 3).OrderBy(x => x.Order).ToList();
		}
		else
		{
			furnitureTypeList = this.UserDataService.FurnitureTypeList.Where(x => x.ParentFurnitureTypeId == 0).OrderBy(x=>x.Order).ToList();
		}
		if(mode == 0)
		{
			// Only mode 0 gets the synthetic entries: index 0 opens all furniture, and index -1
			// opens boutique expansion, added only when expansion is not locked and a next level
			// exists.
			FurnitureTypes.Add(new ElementViewModel(0, OnFurnitureTypeSelected, "category_all", null, false));
			if(!GameController.Instance.IsExpandBoutiqueLocked && UserDataService.HasNextExpandBoutiqueLevel(GameController.Instance.CurrentBoutiqueId)) {
				FurnitureTypes.Add(new ElementViewModel(-1, OnFurnitureTypeSelected, FurnitureType.ExpandImagePath, GameController.Instance.ExpandBoutiqueName, false));
			}
		}
		foreach (var type in furnitureTypeList)
		{
			// Types with Order 0 are left out of the list in every mode.
			if(type.Order == 0)
				continue;
			if(mode == 0)
			{
				if(type.UITabGroup == 1)
				{
					FurnitureTypes.Add(new ElementViewModel(type.FurnitureTypeId, OnFurnitureTypeSelected, type.FurnitureImagePath, type.DisplayName, false));
				}
			}
			else
			{
				FurnitureTypes.Add(new ElementViewModel(type.FurnitureTypeId, OnFurnitureTypeSelected, type.FurnitureImagePath, type.DisplayName, false));
			}
		}
	}

	public void ResetUIState()
	{
		State = UIState.FurnitureGroups;
		// Runs the same hide logic as the command, which also resets the subview and capacity
		// panel and tells BuildViewModel to hide.
		HideFurnitureCommand.Execute(null);
	}


	/// <summary>
	/// Order matters: BuildViewModel is subscribed before its own Init so no filter event is
	/// missed, and both collections exist before UpdateLockedGroupStates iterates them.
	/// </summary>
	public void Init()
	{
		BuildViewModel = new BuildViewModel(this.UserDataService, this);
		BuildViewModel.OnAssetsFiltered += OnAssetsFiltered;
		BuildViewModel.Init();

		InitFurnitureType(0);
		Manufacturers = new ObservableCollection<ElementViewModel>();
		// Index 0 is the all-brands entry; OnManufacturerSelected redirects it to the
		// all-furniture list.
		Manufacturers.Add(new ElementViewModel(0, OnManufacturerSelected, "category_all", null));
		Manufacturers.ElementAt(0).ChangeColor(Color.black);
		foreach(Manufacturer manu in UserDataService.ManufacturerList)
		{
			// These two manufacturer ids are left out whatever their Order; the others are listed
			// only when Order is positive.
			if(manu.ManufacturerId == 5 || manu.ManufacturerId == 6)
				continue;
			if(manu.Order > 0)
			{
				Manufacturers.Add(new ElementViewModel(manu.ManufacturerId, OnManufacturerSelected, manu.ManufacturerImagePath, null));
			}
		}
		UpdateLockedGroupStates();

		State = UIState.FurnitureGroups;

		// A starting value of -1 ensures the first real selection, including 0, differs from the
		// stored id.
		SelectedManufacturerId = -1;


		// Recomputes lock states whenever the user's level changes; the subscription is kept
		// through AddDisposable so it is released with the view model.
		AddDisposable(UserDataService.UserData.WeakSubscribe(() => (UserDataService.UserData.UserLevel), _updateManufacturerLockedState));

		// Assigned to the field, so no property change is raised for this first instance.
		_furnitureCapacityViewModel = new FurnitureCapacityViewModel(UserDataService);
		CanRemoveButtonMoveDown = true;

		// Shares the main menu's advice panel instead of creating one; OnEnter configures it every
		// time the screen is entered.
		AskForAdvice = GameController.Instance.MainMenuViewModel.AskForAdvice;
		IsShowSortFilter = false;
	}
		

	/// <summary>
	/// Disables the advice panel and uploads the current snapshot texture, keyed by the
	/// unbiased-clock timestamp. Success continues in OnSendAdviceFinish with an empty thumbnail
	/// path; failure only shows a network alert.
	/// </summary>
	void OnSendAdvice(string adviceText)
	{
		AskForAdvice.Enabled = false;
		string timeStamp = UnbiasedTime.Instance.Now().ToString();
		GameController.Instance.ContestService.UploadImage(BoutiqueSnapshotTexture, timeStamp, false, (success, url) =>
		{
			if (success)
			{
				OnSendAdviceFinish(LoadingStatus.SUCCESS, url, string.Empty);
			}
			else
			{
				ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
				{
					return;
				});
			}
		});
	}


	void OnSendAdviceFinish(LoadingStatus status, string orgPath, string thumbPath)
	{
		// The loading status is reset before either outcome is handled.
		LoadStatus = LoadingStatus.IDLE;
		if (status == LoadingStatus.SUCCESS)
		{
			// The share payload joins the final text, the image path and the thumbnail path with
			// ";;" separators, e.g. "Nice;;path;;" when the thumbnail path is empty.
			GameController.Instance.StatusBarViewModel.ShareBoutiqueCommand.Execute(AskForAdvice.FinalText + ";;" + orgPath + ";;" + thumbPath);

			ShowAlert(AlertFactory.CreateCustomAlert("SUBMITTED", string.Empty));
		}
		else
		{
			ShowAlert(AlertFactory.CreateCustomAlert("Upload failed", "Pleade try again later..."));
		}
	}

	private ObservableCollection<ElementViewModel> _manufacturers;
	public ObservableCollection<ElementViewModel> Manufacturers
	{
		get
		{
			return this._manufacturers;
		}
		set
		{
			this._manufacturers = value;
			base.RaisePropertyChanged<ObservableCollection<ElementViewModel>> (() => this.Manufacturers);
		}
	}
	private ObservableCollection<ElementViewModel> _furnitureTypes;
	public ObservableCollection<ElementViewModel> FurnitureTypes
	{
		get
		{
			return this._furnitureTypes;
		}
		set
		{
			this._furnitureTypes = value;
			base.RaisePropertyChanged<ObservableCollection<ElementViewModel>> (() => this.FurnitureTypes);
		}
	}

	ICommand _hideFurnitureCommand;
	public ICommand HideFurnitureCommand
	{
		get
		{
			return this._hideFurnitureCommand ??
				(this._hideFurnitureCommand = new MvxCommand(() => this._hideFurniture()));
		}
	}
	/// <summary>
	/// Returns the screen to the group level. BuildViewModel is told to hide before CurrentSubview
	/// is cleared, and the capacity panel is hidden with its move-down flag restored.
	/// </summary>
	private void _hideFurniture()
	{
		State = UIState.FurnitureGroups;
		BuildViewModel.OnHide();
		CurrentSubview = DecorateSubviewEnum.None;

		CanRemoveButtonMoveDown = true;
		_furnitureCapacityViewModel.Hide();
	}
		
	public void OnAssetsFiltered(bool filterEnabled)
	{
		FilterEnabled = filterEnabled;

	}
	/// <summary>
	/// Re-shows the current list in search mode with the search text. Only the manufacturer list,
	/// wallpaper, floor tile and by-type lists respond; the all-furniture, expand and None subviews
	/// ignore searches.
	/// </summary>
	public void OnSearch(string searchStr)
	{
		if(CurrentSubview == DecorateSubviewEnum.BuildFurnitureByManufacturer)
		{
			// The manufacturer list passes the selected manufacturer id, and the by-type list
			// passes BuildViewModel's own selected type index.
			BuildViewModel.OnShow(CurrentSubview, _selectedManufacturerIndex, 0, true, searchStr);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildWallpaper)
		{
			BuildViewModel.OnShow(CurrentSubview, 0, 0, true, searchStr);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildFloorTile)
		{
			BuildViewModel.OnShow(CurrentSubview, 0, 0, true, searchStr);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildFurnitureByType)
		{
			BuildViewModel.OnShow(CurrentSubview, BuildViewModel.SelectedFurnitureTypeIndex, 0, true, searchStr);
		}
	}
	/// <summary>
	/// Mirrors OnSearch for the same subviews, re-showing each list with search turned off and an
	/// empty string.
	/// </summary>
	public void ResetSearch()
	{
		if(CurrentSubview == DecorateSubviewEnum.BuildFurnitureByManufacturer)
		{
			BuildViewModel.OnShow(CurrentSubview, _selectedManufacturerIndex, 0, false, string.Empty);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildWallpaper)
		{
			BuildViewModel.OnShow(CurrentSubview, 0, 0, false, string.Empty);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildFloorTile)
		{
			BuildViewModel.OnShow(CurrentSubview, 0, 0, false, string.Empty);
		}
		else if(CurrentSubview == DecorateSubviewEnum.BuildFurnitureByType)
		{
			BuildViewModel.OnShow(CurrentSubview, BuildViewModel.SelectedFurnitureTypeIndex, 0, false, string.Empty);
		}
	}

	public void OnManufacturerSelected(int manufacturerId)
	{
		// SelectedManufacturerId reads the same field, so this writes the new id directly without
		// raising a change notification.
		if(manufacturerId != SelectedManufacturerId)
		{
			_selectedManufacturerIndex = manufacturerId;
		}
		State = UIState.Furniture;
			
		CurrentSubview = DecorateSubviewEnum.BuildFurnitureByManufacturer;
		// Id 0 is the all-brands entry: it switches the subview to BuildAllFurniture, so the
		// manufacturer subview set just above does not persist.
		if(_selectedManufacturerIndex != 0)
		{
			BuildViewModel.OnShow(CurrentSubview, _selectedManufacturerIndex, 0, false, string.Empty);
		}
		else
		{
			CurrentSubview = DecorateSubviewEnum.BuildAllFurniture;
			BuildViewModel.OnShow(DecorateSubviewEnum.BuildAllFurniture, 0, 0, false, string.Empty);
		}
	}

	/// <summary>
	/// Routes a category id to a list. The wallpaper and floor-tile ids are looked up by type name
	/// on every call, and First throws if either name is missing. Then -1 opens expansion, 0 opens
	/// all furniture, and any other id opens that type's list.
	/// </summary>
	public void OnFurnitureTypeSelected(int type)
	{
		if(type == UserDataService.FurnitureTypeList.Where(x => x.Name == "wallpaper").First().FurnitureTypeId)
		{
			CurrentSubview = DecorateSubviewEnum.BuildWallpaper;
			BuildViewModel.OnShow(CurrentSubview, 0, 0, false, string.Empty);
		}
		else if(type == UserDataService.FurnitureTypeList.Where(x => x.Name == "floor_tile").First().FurnitureTypeId)
		{
			CurrentSubview = DecorateSubviewEnum.BuildFloorTile;
			BuildViewModel.OnShow(CurrentSubview, 0, 0, false, string.Empty);
		}
		else if(type < 0)
		{
			// Negative ids other than -1 change no subview; they still fall through to the state
			// change and capacity panel below.
			if(type == -1)
			{
				CurrentSubview = DecorateSubviewEnum.BuildExpand;
				BuildViewModel.OnShow(CurrentSubview, 0, 0, false, string.Empty);
			}
		}
		else if(type == 0)// allfurniture
		{
			CurrentSubview = DecorateSubviewEnum.BuildAllFurniture;
			BuildViewModel.OnShow (CurrentSubview, 0, 0, false, string.Empty);
		}
		else
		{
			CurrentSubview = DecorateSubviewEnum.BuildFurnitureByType;
			BuildViewModel.OnShow(CurrentSubview, type, 0, false, string.Empty);
		}
			
		// Runs for every branch, so the capacity panel is shown for the raw type id, including 0
		// and -1.
		State = UIState.Furniture;
		_furnitureCapacityViewModel.Show(type, (enabled) => {
			CanRemoveButtonMoveDown = !enabled;
		});
	}


	/// <summary>
	/// The backing field is named as an index but holds the manufacturer id chosen in
	/// OnManufacturerSelected.
	/// </summary>
	private int _selectedManufacturerIndex;
	public int SelectedManufacturerId
	{
		get
		{
			return this._selectedManufacturerIndex;
		}
		set
		{
			this._selectedManufacturerIndex = value;
			base.RaisePropertyChanged<int>(() => this.SelectedManufacturerId);
		}
	}

	ICommand _backCommand;
	public ICommand BackCommand
	{
		get
		{
			return this._backCommand ??
				(this._backCommand = new MvxCommand(()=>{
					CanRemoveButtonMoveDown = true;
					_furnitureCapacityViewModel.Hide();
					CancelBuild();
				}));
		}
	}

	public void CancelBuild()
	{

	}

	public void UpdateFurnitureStates()
	{

	}
		
	/// <summary>
	/// Closing tears down the item list first, if one is showing, then always resets the capacity
	/// panel and collapses sort/filter before the base close.
	/// </summary>
	protected override bool DoClose()
	{
		if(State == UIState.Furniture)
		{
			_hideFurniture();
		}

		CanRemoveButtonMoveDown = true;
		_furnitureCapacityViewModel.Hide();
		if(IsShowSortFilter)
		{
			IsShowSortFilter = false;
		}

		return base.DoClose();
	}

	public void OnLeave()
	{
		//share
		GameController.Instance.StatusBarViewModel.SetShareBoutiqueBtn(false);

		// The share button is switched off before the view is closed.
		CloseCommand.Execute(null);
	}

	public void OnEnter()
	{
		// Points the shared advice panel's send action at this screen and refreshes lock states,
		// which may have changed while the screen was away.
		AskForAdvice.OnSendAdvice = OnSendAdvice;
		AskForAdvice.DefaultText = "Like this boutique?";
		AskForAdvice.DefaultBtnText = string.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);
		_updateManufacturerLockedState();
	}

	ICommand _doneCommand;
	public ICommand DoneCommand
	{
		get
		{
			return this._doneCommand ??
			(this._doneCommand = new MvxCommand(() =>{
					Mvx.Resolve<StateService>().GoToNormalState();
			}));
		}
	}

	private void _checkDisplayQuestLockedPopup(int questId)
	{
		// Zero or negative quest ids mean the item has no unlock quest, so no popup is shown.
		if(questId <= 0)
			return;
		
		ShowAlert(AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId)));
	}

	/// <summary>
	/// Shows a quest-locked popup when the user has not unlocked the target item, but does not stop
	/// there: the target element id is still set and the category is still opened.
	/// </summary>
	public void ChooseFurnitureType(int typeId, int id)
	{
		// calc unlock quest
		Furniture newFurniture = null;
		Wallpaper newWallpaper = null;
		FloorTile newFloor = null;
		// The kind of item is decided by matching typeId against the wallpaper and floor-tile type
		// ids; anything else is looked up as furniture.
		if(typeId == UserDataService.FurnitureTypeList.Where(x => x.Name == "wallpaper").First().FurnitureTypeId)
		{
			newWallpaper = UserDataService.GetWallpaper(id);
			if(newWallpaper != null && !GameController.Instance.UserDataService.HasUserUnlockItem(newWallpaper))
			{
				_checkDisplayQuestLockedPopup(newWallpaper.UnlockQuestId);
			}
		}
		else if(typeId == UserDataService.FurnitureTypeList.Where(x => x.Name == "floor_tile").First().FurnitureTypeId)
		{
			newFloor = UserDataService.GetFloorTile(id);
			if(newFloor != null && !GameController.Instance.UserDataService.HasUserUnlockItem(newFloor))
			{
				_checkDisplayQuestLockedPopup(newFloor.UnlockQuestId);
			}
		}
		else
		{
			newFurniture = UserDataService.GetFurniture(id);
			if(newFurniture != null && !GameController.Instance.UserDataService.HasUserUnlockItem(newFurniture))
			{
				_checkDisplayQuestLockedPopup(newFurniture.UnlockQuestId);
			}
		}


		// The target id is set before OnFurnitureTypeSelected, so BuildViewModel already has it
		// when OnShow runs.
		BuildViewModel.TargetDecorateElementId = id;
		OnFurnitureTypeSelected(typeId);
	}

	public void ChooseManufacturer(int manuId, int id)
	{
		// Sets the target before selecting, as in ChooseFurnitureType.
		BuildViewModel.TargetDecorateElementId = id;
		OnManufacturerSelected(manuId);
	}

	/// <summary>
	/// The optional parameters let this serve both as the WeakSubscribe handler and as a plain call
	/// from OnEnter.
	/// </summary>
	private void _updateManufacturerLockedState(object sender = null, PropertyChangedEventArgs args = null)
	{
		UpdateLockedGroupStates();
	}

	/// <summary>
	/// Manufacturers are all unlocked. Each category is unlocked when the user level meets its
	/// minimum, or when the user has unlocked furniture in it; otherwise it shows "Lv. N". Index 0
	/// (all) is always unlocked in the end.
	/// </summary>
	public void UpdateLockedGroupStates()
	{
		var boutiqueId = GameController.Instance.CurrentBoutiqueId;
		foreach(var element in Manufacturers) {
			element.IsLocked = false;
		}
		Dictionary<int, int> typeLvReqDict = UserDataService.GetFurnitureTypeMinLevelRequirementDict();
		foreach(var element in FurnitureTypes) {
			int typeIndex = element.Index;
			// Categories missing from the requirement dictionary fall back to level 70. Example:
			// requirement 12, user level 10 and no unlocked furniture gives a locked entry
			// labelled "Lv. 12".
			int reqMinLv = (typeLvReqDict.ContainsKey(typeIndex)) ? 
				typeLvReqDict[typeIndex] : 70;// default for fail read
			// Negative indexes skip the level check. Only an entry whose text contains the
			// expansion name is updated: it is unlocked once the next boutique level is unlocked,
			// or labelled "MAX LEVEL." when there is no next level.
			if(element.Index < 0)
			{
				if(element.DisplayText.Contains(GameController.Instance.ExpandBoutiqueName))
				{
					var nextExpandBoutique = UserDataService.GetNextLevelBoutiqueByBoutiqueId(GameController.Instance.CurrentBoutiqueId);
					if(nextExpandBoutique != null)
					{
						if(UserDataService.HasExpandBoutiqueUnlocked(nextExpandBoutique))
						{
							element.IsLocked = false;
						}
						else
						{
							element.IsLocked = true;
							element.LockText = string.Format("Lv. {0}", nextExpandBoutique.UnlockLevel);
						}
					}
					else
					{
						element.IsLocked = true;
						element.LockText = string.Format("MAX LEVEL.");
					}
				}
			}
			else if(UserDataService.UserData.UserLevel >= reqMinLv)
				element.IsLocked = false;
			else if(UserDataService.HasUnlockedFurnitureInCategory(element.Index))
				element.IsLocked = false;
			else
			{
				element.IsLocked = true;
				element.LockText = string.Format("Lv. {0}", reqMinLv);
			}

			// Applied after the rules above so the all-furniture entry can never end up locked.
			if(element.Index == 0)
			{
				element.IsLocked = false;
			}
		}
	}

	private Texture2D _boutiqueSnapshotTexture;
	public Texture2D BoutiqueSnapshotTexture
	{
		get
		{
			return _boutiqueSnapshotTexture;
		}
		set
		{
			_boutiqueSnapshotTexture = value;
			RaisePropertyChanged(() => BoutiqueSnapshotTexture);
		}
	}

	/// <summary>
	/// Unlike the cached commands above, this getter and the two below build a new command on each
	/// access.
	/// </summary>
	public ICommand SnapshotBackCommand
	{
		get
		{
			return new MvxCommand(()=>{
				IsSnapShot = false;
			});
		}
	}

	public ICommand SnapshotSnapCommand
	{
		get
		{
			return new MvxCommand(()=>{
				// Other cameras are hidden before capture, and the restore action runs in both the
				// success and failure callbacks, so the scene is put back either way.
				Action restoreCameras = HideAllOtherCameras();

				GameController.Instance.ScreenCapturer.CaptureScreen(BoutiqueSnapshotRect, 
					tex => { 
						restoreCameras();
						// A successful capture stores the texture and opens the advice panel with
						// it.
						BoutiqueSnapshotTexture = tex;
						AskForAdvice.Texture = tex;
						AskForAdvice.Enabled = true;
					},
					() =>
					{
						restoreCameras();
						ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail"));
					});
			});
		}
	}

	public ICommand RemoveAllCommand
	{
		get
		{
			return new MvxCommand(()=>{
				// The confirmation shows the idle furniture count; only on confirm are both
				// collection views switched to normal mode, before all furniture is removed.
				ShowAlert(AlertFactory.CreateRemoveAllFurnitureAlert(GameController.Instance.FurnitureService.getIdleFurnitureNumber()), cb_confirmed:()=>{
					Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
					Publish (CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
					GameController.Instance.FurnitureService.RemoveAllFurniture();
				});
			});
		}
	}

	/// <summary>
	/// Disables every camera except the screen capturer's, and gives the capturer's camera a
	/// transparent black solid background. It returns an action that undoes exactly these changes
	/// from the recorded values.
	/// </summary>
	private Action HideAllOtherCameras()
	{
		var currentCamera = GameController.Instance.ScreenCapturer.GetComponent<Camera>();
		var enableStates = new Dictionary<Camera, bool>();
		// These defaults are used only when the capturer's camera is not among Camera.allCameras;
		// in that case it is also absent from the dictionary, so the restore action never touches
		// it.
		var clearFlags = CameraClearFlags.SolidColor;
		var backgroundColor = new Color(0, 0, 0, 1);

		foreach(var camera in Camera.allCameras)
		{
			if(camera != currentCamera)
			{
				enableStates[camera] = camera.enabled;
				camera.enabled = false;
			}
			else
			{
				enableStates[camera] = camera.enabled;
				clearFlags = camera.clearFlags;
				backgroundColor = camera.backgroundColor;

				camera.clearFlags = CameraClearFlags.SolidColor;
				// Alpha 0 makes the background transparent in the captured image, not the opaque
				// black of the default.
				camera.backgroundColor = new Color(0, 0, 0, 0);
			}
		}

		return () =>
		{
			foreach(var camera in enableStates)
			{
				var c = camera.Key;
				// The capturer's camera was never disabled, so only its clear flags and background
				// colour are restored.
				if(c != currentCamera)
				{
					c.enabled = camera.Value;
				}
				else
				{
					c.clearFlags = clearFlags;
					c.backgroundColor = backgroundColor;
				}
			}
		};
	}

	/// <summary>
	/// The cast throws for an argument of another type; null returns at once. The decorate tab is
	/// opened if closed, or an open item list is backed out of, and then the shortcut is queued on
	/// the main thread.
	/// </summary>
	public void OnContestRequirementGoCallback(object goParameter)
	{
		ContestRequirementGoParameter param = (ContestRequirementGoParameter)goParameter;
		if(param == null)
			return;
		if(param.ShortcutCondition != null)
		{
			if(!GameController.Instance.IsDecorateTabOpen)
			{
				StateService.Instance.GoToDecorateState(0, 0, 0, false, false);
			}
			else if(_state != UIState.FurnitureGroups)
			{
				BuildViewModel.BackCommand.Execute(null);
			}

			UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>_contestRequirementGoHandling(param.ShortcutCondition));
		}
	}

	private void _contestRequirementGoHandling(ContestRequirementContent condition)
	{
		// A zero or negative IntValue falls back to IntValueOr. For example, IntValue 0 and
		// IntValueOr 42 give 42.
		int intValue = condition.IntValue <= 0 ? condition.IntValueOr : condition.IntValue;
		string lable = condition.Label;
		if(string.IsNullOrEmpty(lable))
			return;
		// Each label opens the matching list only when its target exists. "Color", "feature" and
		// any unknown label do nothing.
		switch (lable) {
		case "Furniture":
			Furniture targetFurniture = UserDataService.GetFurniture (intValue);
			if (targetFurniture != null) {
				ChooseFurnitureType (targetFurniture.FurnitureTypeId, targetFurniture.FurnitureId);
			}
			break;
		case "Wallpaper":
			Wallpaper targetWallpaper = UserDataService.GetWallpaper (intValue);
			if (targetWallpaper != null) {
				// The literal type ids here are routed by ChooseFurnitureType, which compares them
				// with the looked-up wallpaper and floor-tile ids.
				ChooseFurnitureType (10, targetWallpaper.WallpaperId);
			}
			break;
		case "FloorTile":
			FloorTile targetFloorTile = UserDataService.GetFloorTile (intValue);
			if (targetFloorTile != null) {
				ChooseFurnitureType (9, targetFloorTile.FloorTileId);
			}
			break;
		case "Brand":
			Manufacturer targetManu = UserDataService.GetManufacturer (intValue);
			if (targetManu != null) {
				ChooseManufacturer (targetManu.ManufacturerId, 0);
			}
			break;
		case "Collection":
			MysterySet targetCollection = GameController.Instance.MysteryService.GetMysterySetById (intValue);
			if (targetCollection != null) {
				// A set that is not yet unlocked opens its mystery panel; an unlocked set opens
				// the all-furniture list.
				if (!GameController.Instance.MysteryService.UnlockedMysterySet.ContainsKey (targetCollection)) {
					GameController.Instance.MainMenuViewModel.ShowMysteryPanel (targetCollection.MysterySetId);
				} else {
					ChooseFurnitureType (0, 0);
				}
			}
			break;
		case "Deal":
			// A special deal leaves decorate mode, queues the deal popup and then enters the popup
			// state; otherwise the all-furniture list is shown.
			if (UserDataService.IsUserSpecialDeal (intValue)) {
				StateService.Instance.GoToNormalState ();
				//hack
				GameController.Instance.QueuePopupService.EnqueuePopupState (QueuePopupService.QueuePopupState.SpecialDeal);
				StateService.Instance.GoToPopupState ();
			} else {
				ChooseFurnitureType (0, 0);
			}
			break;
		case "Type":
			FurnitureType targetType = UserDataService.GetFurnitureType (intValue);
			if (targetType != null) {
				ChooseFurnitureType(targetType.FurnitureTypeId, 0);
			}
			break;
		case "Color":
			break;
		case "feature":
			break;
		}
	}


	/// <summary>
	/// Which list BuildViewModel is showing; None is set whenever the item list is hidden.
	/// </summary>
	public enum DecorateSubviewEnum
	{
		None,
		BuildFurnitureByType,
		BuildFurnitureByManufacturer,
		BuildWallpaper,
		BuildFloorTile,
		BuildExpand,
		BuildAllFurniture
	}
		
	/// <summary>
	/// FurnitureGroups is the category and brand level; Furniture means an item list opened by a
	/// selection.
	/// </summary>
	public enum UIState
	{
		FurnitureGroups, Furniture
	}

}
