/*
 * Holds the fields and bindable properties of a dressup view model, which is one part of a partial
 * class. Most properties wrap a private field and call RaisePropertyChanged in their setter so
 * that bound views refresh. The collection properties create an empty ObservableCollection the
 * first time they are read. A few read-only properties are computed from other state on every
 * read. The constructor stores the user data service and then builds a contest indicator that uses
 * it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using SellaZo.Models.DB;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
	#region Const Values
	/// <summary>
	/// Because these are public const values, code in other assemblies that compiles against this
	/// class copies them into its own compiled output. Changing a value here therefore has no
	/// effect on those callers until they are rebuilt.
	/// </summary>
	public const int DressupHackAnimationAssetId = 337;
	public const int DressupIdleFaceAnimationAssetId = 633;
	public const int DressupPlayZoomSwipeLeftAnimationId = 639;
	public const int DressupPlayZoomSwipeRightAnimationId = 640;
	public const int DressupPlaySwipeLeftAnimationId = 9;
	public const int DressupPlaySwipeRightAnimationId = 10;
	public const float ZoomSwipeAnimationLength = 3f;
	public const float SwipeAnimationLength = 3.3333f;
	
	#endregion Const Values
	#region Fields
	#region Dressup Update and Mode
		
	/// <summary>
	/// Backing field for UpdateSortButtons. That setter raises a change notification even when the
	/// value is unchanged, so assigning true while it is already true still signals bound views.
	/// </summary>
	private bool _updateSortButtons;
	
	private bool _changeIconsInVipShop;
	
	private bool _showVipShopDressupBg;
	
	private bool _ShowDailyDressupBg;
	
	#endregion Dressup Update and Mode
	#region Dressup Title
	
	private string _titleBarText;
	
	#endregion Dressup Title
	#region Dressup Candidates
	
	private ObservableCollection<ElementViewModel> _dressupSubcategoryList;
	
	private ObservableCollection<ElementViewModel> _brandList;
	
	private ObservableCollection<DressupElementViewModel> _dressupObjectList;
	
	private ObservableCollection<DailySpecialElementViewModel> _TodaySpecialDressupObjectList;
	
	private ObservableCollection<DailySpecialElementViewModel> _OnSaleDressupObjectList;
	
	/// <summary>
	/// Unlike the fields around it, this is public. Code can read or write it directly, and doing
	/// so raises no change notification.
	/// </summary>
	public string _contestIcon;
	
	/// <summary>
	/// This command field has no initializer, so it stays null until something assigns it. The same
	/// holds for the other ICommand fields in this class.
	/// </summary>
	private System.Windows.Input.ICommand _shareSnapshotCommand;
	
	private string _DailySpecialBackgroundTextureName;
	
	private string _OnSaleBackgroundTextureName;
	
	#endregion Dressup Candidates
	#region MallPlayer Dressup Settings
	
	private int _LightMode;
	
	/// <summary>
	/// manager class for dressup
	/// </summary>
	private DressupManager _dressupManager;
	
	/// <summary>
	/// indicate whether the viewmodel state has been changed from the last refreshdata
	/// </summary>
	private bool _didChange = false;
	
	/// <summary>
	/// Flag to check correctly this mall player has entered or not
	/// </summary>
	private bool _isEntered = false;

	#endregion MallPlayer Dressup Settings
	#region Dressup Params
	
	/// <summary>
	/// Flag for dressup by contest
	/// </summary>
	private bool _isContest;
	
	/// <summary>
	/// Flag for transparent background when snapshot with transparent background visible
	/// </summary>
	private bool _transparentBackgroundVisible;
	
	/// <summary>
	/// Flag for use second snapshot camera for transparent background
	/// </summary>
	private bool _enableSecondSnapshotCamera;
	
	/// <summary>
	/// main background for intent - life of viewmodel is limited
	/// </summary>
	private string _DressupBg = string.Empty;
	
	/// <summary>
	/// flag for item (Page View) is scrolling
	/// </summary>
	private bool _scrollChange;
	
	/// <summary>
	/// True: the Zoom In / Zoom Out indicator shows, false: it doesn't
	/// </summary>
	private bool _ShowZoomButton;
	
	/// <summary>
	/// Dressup mode - dressup or mannequin
	/// </summary>
	private DressupViewModel.DressupModeEnum _dressupMode;
	
	/// <summary>
	/// Dressup tab type - normal or extra
	/// </summary>
	private DressupViewModel.DressupTabTypeEnum _dressupTabType;

	#endregion Dressup Params
	#region Filter 

	/// <summary>
	/// Filter - filtering is applied, regardless of filtering list
	/// </summary>
	private bool _filterEnabled = false;
	
	/// <summary>
	/// Filter - Enable/Disable FilterSelectionList UI object
	/// </summary>
	private bool _ShowFilter;
	
	/// <summary>
	/// Filter - Enable/Disable Remove All button
	/// </summary>
	private bool _ShowRemoveAll;

	/// <summary>
	/// The filter dictionaries and lists have no initializers and stay null until assigned. Code
	/// that reads them must handle null.
	/// </summary>
	public Dictionary<int, string> FilterColorDict;
	
	public Dictionary<int, string> FilterFeatureDict;

	public List<string> FilterTattooList;
	
	public List<int> FilterCategoryList;

	public List<int> FilterBrandList;
	
	/// <summary>
	/// This field has no access modifier, so C# makes it private. The same default applies to the
	/// other unmarked fields below.
	/// </summary>
	FilterParm					LastFilterParm;

	#endregion Filter
	#region Kill time while download
	
	/// <summary>
	/// The ShowNoExtraAssetWornLabel property reads this list. Both a null list and an empty list
	/// make that label visible.
	/// </summary>
	private IList<IDressupObject> _dressupObjects;

	/// <summary>
	/// Param to hide unclosed popup
	/// </summary>
	private DressupElementViewModel _selectedGemUnlock;

	/// <summary>
	/// Param to hide unclosed popup
	/// </summary>
	private ElementViewModel _selectedElementViewModel;

	/// <summary>
	/// selected tap preview style
	/// </summary>
	private DressupTabEnum _selectedTab;

	/// <summary>
	/// True: the share button appears, false: it doesn't
	/// </summary>
	private bool _ShowShareButton;
	
	private bool _displayMannequin;
	
	/// <summary>
	/// refresh mannequim
	/// </summary>
	private bool _refreshMannequin;
	
	private int _userFurnitureId;
	
	#endregion Kill time while download
	
	#region Category level
	
	private List<Category> _whiteList;
	
	#endregion Category level
	
	#region Dressup candidates nav
	
	private IDressupObject _currentPreviewItem;
	
	#endregion Dressup candidates nav

	#region locked popup
	
	/// <summary>
	/// Flag to show a popup that indicates current dressup item is locked and user can unlock it.
	/// </summary>
	private bool _showItemLockedPopup = false;
	
	private IDressupObject _lockedItemDressupObject;
	
	private string _LockedItemThumbnail;
	
	System.Windows.Input.ICommand _closeItemLockedPopupCommand;
	System.Windows.Input.ICommand _unlockOrDesignCommand;
	
	public bool ShowingUnlockDressupItemPopup = false;
	
	#endregion locked popup

	/// <summary>
	/// Flag to check whether the item is dressupped, for purchased items
	/// </summary>
	private bool _canDressup;
	
	/// <summary>
	/// Flag to check whether the item is dressupped, for contest
	/// </summary>
	private bool _canContestSnapshot;

	#region Setup And Display UI

	System.Windows.Input.ICommand _onTabSelected;

	System.Windows.Input.ICommand _doneCommand;

	System.Windows.Input.ICommand _ChangeLightModeCommand;

	System.Windows.Input.ICommand _sortAssetsCommand;

	#endregion Setup And Display UI
	
	/// <summary>
	/// The contest is a public field. Outside code can replace it without any notification, unlike
	/// the IsContest property.
	/// </summary>
	public SellaZo.Models.DB.Contest _contest;
	FurnitureView _FurnitureView;
	IList<IDressupObject> _FashionCatAllList;

	#region Preview

	private bool isPreviewing;

	private int _lastItemId;

	public IList<IDressupObject> defaultDressupObjects;

	private string _lastPoseName = string.Empty;

	private string _lastExpressionName = string.Empty;

	#endregion Preview

	#region Countdown

	private DressupElementViewModel _CurrentCountdownDressupElementViewModel;

	/// <summary>
	/// These Vector3 fields start as the zero vector, (0, 0, 0), until they are assigned.
	/// </summary>
	private Vector3 _dressupElementLocalPosition;

	private Vector3 _ForRightArrowGlobalPosition;

	private Vector3 _ForLeftArrowGlobalPosition;

	private string _remainingTimeText;

	System.Windows.Input.ICommand _RefreshDressupTimerCommand;

	private bool _showCountdownPanel;

	System.Windows.Input.ICommand _CloseCountdownPanelCommand;

	#endregion Countdown

	#region Memory

	/// <summary>
	/// Three counters that start at 0. Nothing in this part of the class changes them.
	/// </summary>
	private int _SetContentIndex = 0;
	private int _startIndex = 0;
	private int _ContentLength = 0;
	
	/// <summary>
	/// This dictionary has no initializer and stays null until it is created elsewhere in the
	/// class.
	/// </summary>
	Dictionary<int, int> _productCategoryLevelReqDict;

	#endregion Memory

	#region Snapshot

	private Texture2D _snapshotTex;

	bool _forShareClub = false;

	int _contestSubmissionCost = 0;

	bool _showLoading;

	System.Windows.Input.ICommand _contestCheatSubmitCommand;
	System.Windows.Input.ICommand _contestSubmitCommand;
	System.Windows.Input.ICommand _showSubmitPanelCommand;
	System.Windows.Input.ICommand _cancelSubmitPanelCommand;
	System.Windows.Input.ICommand _contestCancelSubmitCommand;

	bool _showSubmitYesNoPanel;
	string _contestSubmitMessage;
	
	bool _showDownloadPanel;
	bool _downloadAsTransparent;
	bool _showSeparateLine;
	public Texture2D SnapshotWithBlackBg;
	
	System.Windows.Input.ICommand _downloadCommand;
	System.Windows.Input.ICommand _saveImageCommand;

	System.Windows.Input.ICommand _contestSnapshotCommand;

	private string _contestBgTexture = string.Empty;

	private string _snapshotBgTexture = string.Empty;

	#endregion Snapshot

	#region Steps
	
	private int _minSwipeValue;

	/// <summary>
	/// Public DOTween tweener. It is null until a tween is assigned to it.
	/// </summary>
	public DG.Tweening.Tweener rotateTween;

	bool _triggerAutoClose = false;
	
	DG.Tweening.Sequence _swipeSeq;
	
	bool _isPlayingSwipeAnimation = false;

	#endregion Steps

	/// <summary>
	/// The global:: prefix makes the compiler resolve AssetSortOrder as the top-level type, even if
	/// a member in scope has the same name. The current and last sort orders both start at
	/// LevelDescending, so they begin equal.
	/// </summary>
	private AssetSortOrder _assetSortOrder = global::AssetSortOrder.LevelDescending;
	private bool _isSnapshotDownload = true;

	private AssetSortOrder _lastAssetSortOrder = global::AssetSortOrder.LevelDescending;
	private DressupTabEnum _LastSelectedCat = DressupTabEnum.None;

	//---------------------------------------------------
	//Don't change this value to const.
	//This will be changed on the wardrobe.
	public int ContainerMaxSize = 20;
	//---------------------------------------------------

	#endregion Fields
	#region Properties
	#region Properties(Getters - Setters)

	public bool IsCalledCloseCommand { get; private set; }

	public AskForAdviceViewModel AskForAdvice { get; set; }

	/// <summary>
	/// The guarded assignment only skips a redundant write. The notification below it runs on every
	/// set. The same pattern is used by ChangeIconsInVipShop, ShowVipShopDressupBg and
	/// ShowDailyDressupBg.
	/// </summary>
	public bool UpdateSortButtons {
		get {
			return _updateSortButtons;
		}
		set {
			if (_updateSortButtons != value){
				_updateSortButtons = value;
			}
			this.RaisePropertyChanged( () => UpdateSortButtons);
		}
	}

	public bool ChangeIconsInVipShop {
		get {
			return _changeIconsInVipShop;
		}
		set {
			if (_changeIconsInVipShop != value){
				_changeIconsInVipShop = value;
			}
			this.RaisePropertyChanged(() => ChangeIconsInVipShop);
		}
	}

	public bool ShowVipShopDressupBg {
		get {
			return _showVipShopDressupBg;
		}
		set {
			if (_showVipShopDressupBg != value){
				_showVipShopDressupBg = value;
			}
			this.RaisePropertyChanged(() => ShowVipShopDressupBg);
		}
	}

	public bool ShowDailyDressupBg
	{
		get
		{
			return _ShowDailyDressupBg;
		}
		set
		{
			if (_ShowDailyDressupBg != value){
				_ShowDailyDressupBg = value;
			}
			this.RaisePropertyChanged(() => ShowDailyDressupBg);
		}
	}

	/// <summary>
	/// Assigns without comparing to the old value and always notifies, so setting the same title
	/// twice raises two notifications.
	/// </summary>
	public string TitleBarText {
		get {
			return _titleBarText;
		}
		set {
			_titleBarText = value;
			this.RaisePropertyChanged( () => TitleBarText);
		}
	}

	/// <summary>
	/// Never returns null. If the setter stores null, the next read quietly creates a new empty
	/// collection, and that creation raises no change notification. The other collection properties
	/// below behave the same way.
	/// </summary>
	public ObservableCollection<ElementViewModel> CategoryList {
		get {
			if (_dressupSubcategoryList == null){
				_dressupSubcategoryList = new ObservableCollection<ElementViewModel>();
			}
			return _dressupSubcategoryList;
		}
		set {
			_dressupSubcategoryList = value;
			this.RaisePropertyChanged(() => CategoryList);
		}
	}
	
	public ObservableCollection<ElementViewModel> BrandList {
		get {
			if (_brandList == null){
				_brandList = new ObservableCollection<ElementViewModel>();
			}
			return _brandList;
		}
		set {
			_brandList = value;
			this.RaisePropertyChanged(() => BrandList);
		}
	}

	/// <summary>
	/// Views that bind to this collection see a change notification when the whole collection is
	/// replaced. Adding or removing items is reported by ObservableCollection's own events instead.
	/// </summary>
	public ObservableCollection<DressupElementViewModel> DressupObjectList {
		get {
			if (_dressupObjectList == null){
				_dressupObjectList = new ObservableCollection<DressupElementViewModel>();
			}
			return _dressupObjectList;
		}
		set {
			_dressupObjectList = value;
			this.RaisePropertyChanged(() => DressupObjectList);
		}
	}
	
	public ObservableCollection<DailySpecialElementViewModel> TodaySpecialDressupObjectList {
		get {
			if (_TodaySpecialDressupObjectList == null){
				_TodaySpecialDressupObjectList = new ObservableCollection<DailySpecialElementViewModel>();
			}
			return _TodaySpecialDressupObjectList;
		}
		set {
			_TodaySpecialDressupObjectList = value;
			this.RaisePropertyChanged(() => TodaySpecialDressupObjectList);
		}
	}
	
	public ObservableCollection<DailySpecialElementViewModel> OnSaleDressupObjectList {
		get {
			if (_OnSaleDressupObjectList == null){
				_OnSaleDressupObjectList = new ObservableCollection<DailySpecialElementViewModel>();
			}
			return _OnSaleDressupObjectList;
		}
		set {
			_OnSaleDressupObjectList = value;
			this.RaisePropertyChanged(() => OnSaleDressupObjectList);
		}
	}

	/// <summary>
	/// Computed on every read, and no setter raises a notification for it. For example, a null list
	/// gives true, an empty list gives true, and a list with one item gives false.
	/// </summary>
	public bool ShowNoExtraAssetWornLabel {
		get {
			return _dressupObjects != null ? _dressupObjects.Count == 0 : true;
		}
	}

	/// <summary>
	/// Computed on every read from SelectedTab. The Worn tab gives "No extra items worn" and every
	/// other tab gives "No items available".
	/// </summary>
	public string NoItemsOnScreenText {
		get {
			return SelectedTab == DressupTabEnum.Worn ? "No extra items worn" : "No items available";
		}
	}

	/// <summary>
	/// Stores any integer with no range check and always raises a notification.
	/// </summary>
	public int LightMode {
		get {
			return _LightMode;
		}
		set {
			_LightMode = value;
			this.RaisePropertyChanged(() => LightMode);
		}
	}
	
	public bool IsContest {
		get {
			return _isContest;
		}
		set {
			_isContest = value;
			this.RaisePropertyChanged( () => IsContest);
		}
	}
	
	public bool IsSnapshotDownload {
		get {
			return _isSnapshotDownload;
		}
		set {
			_isSnapshotDownload = value;
			this.RaisePropertyChanged( () => IsSnapshotDownload);	
		}
	}
	
	public bool TransparentBackgroundVisible {
		get {
			return _transparentBackgroundVisible;
		}
		set {
			_transparentBackgroundVisible = value;
			this.RaisePropertyChanged( () => TransparentBackgroundVisible);
		}
	}
	
	public bool EnableSecondSnapshotCamera {
		get {
			return _enableSecondSnapshotCamera;
		}
		set {
			_enableSecondSnapshotCamera = value;
			this.RaisePropertyChanged( () => EnableSecondSnapshotCamera);
		}
	}
	
	public bool ScrollChange {
		get {
			return _scrollChange;
		}
		set {
			_scrollChange = value;
			this.RaisePropertyChanged( () => ScrollChange);
		}
	}

	/// <summary>
	/// Combines the stored flag with the current mode. If the flag is true but DressupMode is
	/// Mannequin, the property returns false. The DressupMode setter notifies only DressupMode, so
	/// views bound to ShowZoomButton are not told when the mode changes.
	/// </summary>
	public bool ShowZoomButton {
		get {
			return _ShowZoomButton && DressupMode != DressupModeEnum.Mannequin;
		}
		set {
			_ShowZoomButton = value;
			this.RaisePropertyChanged( () => ShowZoomButton);
		}
	}

	/// <summary>
	/// Always notifies, even when the mode is unchanged.
	/// </summary>
	public DressupModeEnum DressupMode {
		get {
			return _dressupMode;
		}
		set {
			_dressupMode = value;
			this.RaisePropertyChanged( () => DressupMode);
		}
	}
	#endregion Properties(Getters - Setters)
	#endregion Properties
	#region Methods
	#region Constructor
	/// <summary>
	/// The service must be stored first, because the contest indicator is built from the
	/// UserDataService property. The callback is assigned only after Init returns, so it is not yet
	/// set while Init is running.
	/// </summary>
	public DressupViewModel(UserDataService userDataService) {
		this.UserDataService = userDataService;
		ContestIndicatorViewModel = new ContestIndicatorViewModel(UserDataService, ContestIndicatorPosition.Dressup);
		ContestIndicatorViewModel.Init();
		ContestIndicatorViewModel.Callback = OnContestRequirementGoCallback;
	}
	#endregion Constructor
	#endregion Methods
}
