/*
 * Backs one cell of a dressup item list with bindable state, where each property setter stores its
 * value and raises a change notification for the bound view. The owner builds the cell with an
 * index, the user data service, the parent dressup view model, a dressup object and a countdown
 * callback, then calls UpdateElement or Refresh whenever the shown object changes. Refresh resets
 * the display flags and then, after a delay, recomputes lock, stock, badge, thumbnail, cost and
 * button state from the user data service, the parent and game-wide services. When that pass ends
 * it raises RefreshNow. The three commands forward taps to the parent (select, design or
 * unlock/buy), to a VIP alert and panel, or to the countdown callback.
 */
using System;
using System.Windows.Input;
using SellaZo.Models.DB;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
/// <summary>
/// Inherits RaisePropertyChanged, ShowAlert and ShowViewModel through BaseViewModel; every bindable
/// property below relies on RaisePropertyChanged.
/// </summary>
public class DressupElementViewModel : BaseViewModel
{
    private IDressupObject _dressupObject;
    /// <summary>
    /// Holds -1 until the constructor stores the caller's index; nothing in this class reads it.
    /// </summary>
    public int Index = -1;

    private String _cheatInfo = string.Empty;
    private String _TagText = string.Empty;
    /// <summary>
    /// Scratch slot for the thumbnail worked out during a refresh pass. It reaches Thumbnail only
    /// at the very end of the pass, and when the object is null the previous value is shown again.
    /// </summary>
    private String _TempThumnail = string.Empty;

    /// <summary>
    /// Only stores dependencies and sets no display state, so the cell shows defaults until Refresh
    /// or UpdateElement runs.
    /// </summary>
    public DressupElementViewModel (
			int index,
			UserDataService userDataService,
			IDressupViewModel parent,
			IDressupObject dressupObject,
			Action<DressupElementViewModel, Vector3, Vector3, Vector3> callback
			)
	{
		Index = index;

        UserDataService = userDataService;
        _dressupViewModel = parent;

        DressupObject = dressupObject;
        
        // May be null; the countdown button handler checks for that before invoking it.
        OpenCountTimePanel = callback;
    }

    public IDressupObject DressupObject
    {
        get { return _dressupObject; }
        // The setter is protected; outside code swaps the object through UpdateElement, which also
        // refreshes.
        protected set
        {
            _dressupObject = value;
        }
    }

    /// <summary>
    /// Looks the Item up through the user data service on every read, so repeated reads repeat the
    /// lookup; it yields null when there is no dressup object.
    /// </summary>
    public Item DressupItem
    {
        get
        {
            if (DressupObject == null)
            {
                return null;
            }

            Item i = this.UserDataService.GetItem(DressupObject.GetItemId());

            return i;
        }
    }
    private IDressupViewModel _dressupViewModel;

    /// <summary>
    /// The cast yields null when the parent is some other IDressupViewModel. Refresh reads
    /// SelectedTab from this result without a check, so refreshing expects a DressupViewModel
    /// parent.
    /// </summary>
    public DressupViewModel getDressupViewModel()
    {
        return _dressupViewModel as DressupViewModel;
    }

    public Action<DressupElementViewModel, Vector3, Vector3, Vector3> OpenCountTimePanel { get; private set; }

    private bool _RefreshNow = false;
    /// <summary>
    /// Set true at the end of every refresh pass, including the null-object path. The setter raises
    /// unconditionally, so the view is notified on each pass even when the value was already true.
    /// </summary>
    public bool RefreshNow
    {
        get
        {
            return _RefreshNow;
        }
        set
        {
            _RefreshNow = value;
            RaisePropertyChanged(() => RefreshNow);
        }
    }

    private bool IsDailySpecialPopup = false;

    private bool _isProduct = false;
    /// <summary>
    /// Like most flag setters here, it raises the notification on every assignment, changed or not,
    /// so each refresh pass re-announces the value.
    /// </summary>
    public bool IsProduct
    {
        get
        {
            return _isProduct;
        }
        set
        {
            if (value != _isProduct)
            {
                _isProduct = value;
            }
            RaisePropertyChanged(() => IsProduct);
        }
    }

	private bool _locked = false;
    /// <summary>
    /// Also re-announces DisplayNeverOrdered, which reads _locked.
    /// </summary>
    public bool Locked
    {
        get
        {
            return _locked;
        }
        set
        {
            if (value != _locked)
            {
                _locked = value;
            }
            RaisePropertyChanged(() => Locked);
            RaisePropertyChanged(() => DisplayNeverOrdered);
        }
    }

	private bool _isVipShop = false;
	/// <summary>
	/// Refresh sets this from the parent's selected tab, and announcing DisplayNeverOrdered here
	/// lets the view re-read that tab-dependent value.
	/// </summary>
	public bool IsVipShop
	{
		get
		{
			return _isVipShop;
		}
		set
		{
			if (value != _isVipShop) {
				_isVipShop = value;
			}
			RaisePropertyChanged(() => IsVipShop);
			RaisePropertyChanged(() => DisplayNeverOrdered);
		}
	}

    private bool _showName = false;
	public bool ShowName
	{
		get
		{
            return _showName;
		}
		set
		{
            if (value != _showName)
            {
                _showName = value;
            }
			RaisePropertyChanged(() => ShowName);
		}
	}

	private int _unlockLevel = 0;
	public int UnlockLevel
	{
		get
		{
            return _unlockLevel;
		}
		set
		{
            if (value != _unlockLevel)
            {
                _unlockLevel = value;
            }
			RaisePropertyChanged(() => UnlockLevel);
		}
	}

	private string _lockMessage;
	public string LockMessage
	{
		get
		{
			return _lockMessage;
		}
		set
		{
			if (value != _lockMessage) {
				_lockMessage = value;
			}
			RaisePropertyChanged(() => LockMessage);
		}
	}

	private bool _hasStockedBefore = false;
	/// <summary>
	/// DisplayNeverOrdered reads the backing field directly, so it is re-announced with every
	/// assignment.
	/// </summary>
	public bool HasStockedBefore
	{
		get
		{
			return _hasStockedBefore;
		}
		set
		{
			if (value != _hasStockedBefore) {
				_hasStockedBefore = value;
			}
			RaisePropertyChanged(() => HasStockedBefore);
			RaisePropertyChanged(() => DisplayNeverOrdered);
		}
	}

    private bool _IsUsedItem = false;
    /// <summary>
    /// Backed by _IsUsedItem and copied from Item.IsUsedItem during a refresh. When the item lookup
    /// returns null, it keeps its last value.
    /// </summary>
    public bool IsSubmittedItem
    {
        get
        {
            return _IsUsedItem;
        }
        set
        {
            _IsUsedItem = value;
            RaisePropertyChanged(() => IsSubmittedItem);
        }
    }

    private bool _IsNewItem = false;
    public bool IsNewItem
    {
        get
        {
            return _IsNewItem;
        }
        set
        {
            _IsNewItem = value;
            RaisePropertyChanged(() => IsNewItem);
        }
    }
    
    private bool _IsDesignNewItem = false;
    public bool IsDesignNewItem
    {
        get
        {
            return _IsDesignNewItem;
        }
        set
        {
            _IsDesignNewItem = value;
            RaisePropertyChanged(() => IsDesignNewItem);
        }
    }

    private bool _IsTimeLimited = false;
    public bool IsTimeLimited
    {
        get
        {
            return _IsTimeLimited;
        }
        set
        {
            _IsTimeLimited = value;
            RaisePropertyChanged(() => IsTimeLimited);
        }
    }
    
    private bool _IsDesignTimeLimited = false;
    public bool IsDesignTimeLimited
    {
        get
        {
            return _IsDesignTimeLimited;
        }
        set
        {
            _IsDesignTimeLimited = value;
            RaisePropertyChanged(() => IsDesignTimeLimited);
        }
    }
    
    private bool _IsDailyOnSaleItem = false;
    public bool IsDailyOnSaleItem
    {
        get
        {
            return _IsDailyOnSaleItem;
        }
        set
        {
            _IsDailyOnSaleItem = value;
            RaisePropertyChanged(() => IsDailyOnSaleItem);
        }
    }
    
    private String _DiscountPercent;
    /// <summary>
    /// Filled by UpdateDiscountItem as the service's discount fraction times 100, turned into a
    /// string. For example, 0.25 gives "25".
    /// </summary>
    public String DiscountPercent
    {
        get
        {
            return _DiscountPercent;
        }
        set
        {
            _DiscountPercent = value;
            RaisePropertyChanged(() => DiscountPercent);
        }
    }

	/// <summary>
	/// Always false on the VipShop tab. Otherwise it is true for a locked object, or for a product
	/// never stocked. For example, an unlocked product with no stock history gives true, and an
	/// unlocked non-product gives false. The else branch computes the same expression for a cell
	/// without a parent.
	/// </summary>
	public bool DisplayNeverOrdered
	{
		get
		{
            if (_dressupViewModel != null)
            {
                if ((_dressupViewModel as DressupViewModel).SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
                {
                    return false;
                }

                return ((IsProduct && !_hasStockedBefore) || _locked);
            }
            else
                return ((IsProduct && !_hasStockedBefore) || _locked);
		}
	}

	private bool _isWearing = false;
	public bool IsWearing
	{
		get
		{
			return _isWearing;
		}
		set
		{
            if (value != _isWearing)
            {
                _isWearing = value;
            }
			RaisePropertyChanged(() => IsWearing);
		}
	}

	private bool _onSelected = false;
	public bool OnSelected
	{
		get
		{
			return _onSelected;
		}
        set
        {
            if (value != _onSelected)
            {
                _onSelected = value;
            }
            RaisePropertyChanged(() => OnSelected);
        }
	}

    private bool _hasDesigned = false;
    public bool ShowDesignHeader
    {
        get
        {
            return _hasDesigned;
        }
        set
        {
            _hasDesigned = value;
            RaisePropertyChanged(() => ShowDesignHeader);
        }
    }
    private bool _showHidden = false;
    public bool ShowHidden
    {
        get
        {
            return _showHidden;
        }
        set
        {
            _showHidden = value;
            RaisePropertyChanged(() => ShowHidden);
        }
    }
	
    private bool _isDownloading = false;
	public bool isDownloading
	{
		get
		{
			return _isDownloading;
		}
		set
		{
			_isDownloading = value;
			RaisePropertyChanged(() => isDownloading);
		}
	}

    private bool _IsPreviewing = false;
    public bool IsPreviewing
    {
        get
        {
            return _IsPreviewing;
        }
        set
        {
            _IsPreviewing = value;
            RaisePropertyChanged(() => IsPreviewing);
        }
    }

    private bool _IsQuestEventLimited = false;
    public bool IsQuestEventLimited
    {
        get
        {
            return _IsQuestEventLimited;
        }
        set
        {
            _IsQuestEventLimited = value;
            RaisePropertyChanged(() => IsQuestEventLimited);
        }
    }

    /// <summary>
    /// Written only when UpdateQuestEventUI marks the cell as quest-event limited; otherwise it
    /// keeps whatever it last held.
    /// </summary>
    public DateTime QuestEventEndTime;


    private ICommand _selectProductCommand;
	public ICommand SelectProductCommand
	{
		get
		{
			// Builds the command lazily on first read and caches it, so bindings always get the
			// same instance.
			return _selectProductCommand ?? (_selectProductCommand = new MvxCommand(_onProductSelected));
		}
	}

	/// <summary>
	/// Outside a refresh pass, tells the parent about the selection and then asks the parent
	/// whether the item is now worn. During a refresh, or with no parent, the parent is not told
	/// and IsWearing becomes the inverse of the object's IsShowingInfo.
	/// </summary>
	private void _onProductSelected()
	{
        if (!IsRefreshing && _dressupViewModel != null)
        {
            _dressupViewModel.OnSelected(_dressupObject);
            IsWearing = _dressupViewModel.IsWearing(DressupItem, _dressupObject.UnlockType, _dressupObject.UnlockId);
        }
        else
            IsWearing = !DressupObject.IsShowingInfo;
	}

	private String _name;
	public String Name
	{
		get
		{
            return _name;
		}
		set
		{
			_name = value;
			RaisePropertyChanged(() => Name);
		}
	}
    private String _thumbnail;
    public String Thumbnail
    {
        get
        {
            return _thumbnail;
        }
        set
        {
            _thumbnail = value;
            RaisePropertyChanged(() => Thumbnail);
        }
    }

    public String CheatInfo
    {
        get
        {
            return _cheatInfo;
        }
        set
        {
            _cheatInfo = value;
            RaisePropertyChanged(() => CheatInfo);
        }
    }

    public String TagText
    {
        get
        {
            return _TagText;
        }
        set
        {
            _TagText = value;
            RaisePropertyChanged(() => TagText);
        }
    }

    /// <summary>
    /// The checks run in order: cheat flag, then user unlock, then non-product all return true.
    /// Only a product the user has not unlocked falls through to its stock history. For example, a
    /// locked-out product with stockBefore false returns false.
    /// </summary>
    private Boolean GetStockedBefore(IDressupObject dressupObject, bool userUnlocked, bool stockBefore)
    {
        if (UserDataService.UserData.IsCheating)
        {
            return true;
        }

        if (userUnlocked)
        {
            return true;
        }

        if (dressupObject.IsProduct())
        {
            return stockBefore;
        }
        else
        {
            return true;
        }
    }

    private bool _IsRefreshing;            
    /// <summary>
    /// True from the start of Refresh until its delayed pass finishes, so a tap in that window
    /// skips notifying the parent.
    /// </summary>
    public bool IsRefreshing
    {
        get
        {
            return _IsRefreshing;
        }
        set
        {
            _IsRefreshing = value;
            RaisePropertyChanged(() => IsRefreshing);
        }
    }
    /// <summary>
    /// Starts at 0 and records the item id seen by the last refresh. A different id clears the
    /// thumbnail and sprite and recomputes the countdown.
    /// </summary>
    private int LastItemId;

    /// <summary>
    /// A null object or a quest event id of 0 means the cell is not quest-event limited. An
    /// unlocked object is never limited either. Otherwise the end time is read from the quest
    /// service's user quest for that event, and the limit flag is set.
    /// </summary>
    private void UpdateQuestEventUI( bool unlocked )
    {
        if (DressupObject == null || DressupObject.GetQuestEventId() == 0)
        {
            IsQuestEventLimited = false;
            return;
        }

        if (!GameController.Instance.QuestService.IsQuestEventAvaliable(DressupObject.GetQuestEventId()))
        {
        }

        if (unlocked)
        {
            IsQuestEventLimited = false;
            return;
        }
        else
        {
            QuestEventEndTime = GameController.Instance.QuestService.GetOutdatedOrActiveQuestEventQuest(DressupObject.GetQuestEventId()).UserQuest.EndTime;
            IsQuestEventLimited = true;
        }
    }
    

    /// <summary>
    /// Runs in two phases. The synchronous part handles an item change and the VIP tab flag. The
    /// rest runs after the delay through GameController.Delay. The default delay is 0.01;
    /// UpdateElement passes its caller's delay and the unlock callbacks pass 0.
    /// </summary>
    public void Refresh(float delay = 0.01f)
    {
        IsRefreshing = true;

        // Skipped when the object is null or has the same item id, so the thumbnail of an
        // unchanged item stays visible while the delayed pass runs.
        if (DressupObject != null && LastItemId != DressupObject.GetItemId())
        {
            Thumbnail = null;
            CollectionSpriteName = "none";
            LastItemId = DressupObject.GetItemId();

            CheckForResetCountdownTime();
        }
        IsVipShop = (getDressupViewModel().SelectedTab == DressupViewModel.DressupTabEnum.VipShop);

        // Every pass first puts the cell back to locked, hidden, not worn and not stocked. A later
        // early return therefore leaves that default state.
        GameController.Instance.Delay(delay, delegate 
        {
            isDownloading = false;

            HasStockedBefore = false;
            Locked = true;
            IsWearing = false;
            ShowDesignHeader = false;
            IsNewItem = false;
            ShowHidden = true;


            // With no object the pass ends here. It signals completion and shows the last computed
            // thumbnail again.
            if (_dressupObject == null)
            {
                RefreshNow = true;
                IsRefreshing = false;

                Thumbnail = _TempThumnail;
                return;
            }

            TagText = String.Empty;

            Name = _dressupObject.GetName();
            IsProduct = _dressupObject.IsProduct();
            UnlockLevel = _dressupObject.GetUnlockLevel();

            // These inputs are read once and reused by the lock, header, hidden, button and cost
            // decisions below.
            bool isMysteryContentItem = GameController.Instance.MysteryService.IsMysteryContentItem(_dressupObject.GetItemId());
            bool isRewardItem = GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, _dressupObject.GetItemId());

            bool UserStockUnlocked = UserDataService.HasUserUnlockItem(_dressupObject);
            bool stockedBefore = UserDataService.HasStockedBefore(_dressupObject.GetProductId());
            bool isVIPItem = _dressupObject.GetMinVipLevel() > 0;
            Item item = this.UserDataService.GetItem(_dressupObject.GetItemId());

            UpdateQuestEventUI(UserStockUnlocked);

            if(item != null)
            {
                IsSubmittedItem = item.IsUsedItem;
            }

            // LockMessage follows "last assignment wins": a collection or quest label is
            // overwritten by a level label, which is overwritten by a VIP label. For example, at
            // user level 10 and VIP 1, an object needing level 12 and VIP 3 ends with "VIP3". When
            // no case applies, the message keeps its previous value.
            if (isMysteryContentItem || isRewardItem)
            {
                LockMessage = "Collection";
            }
            else if (_dressupObject.GetUnlockQuestId() > 0)
            {
                LockMessage = "Quest";
            }

            if (_dressupObject.GetUnlockLevel() > this.UserDataService.UserData.UserLevel )
            {
                LockMessage = "Lv." + UnlockLevel;
            }

            if (isVIPItem && _dressupObject.GetMinVipLevel() > this.UserDataService.UserData.UserVIP_Level)
            {
                LockMessage = "VIP" + _dressupObject.GetMinVipLevel();
            }

            // A currently worn item is always shown unlocked and already stocked, whatever the
            // services say.
            if (_dressupObject is DressupViewModel.CurrentlyWornItem )
            {
                Locked = false;
                HasStockedBefore = true;
            }
            else
            {
                // A user unlock beats everything. Mystery-content and reward items stay locked
                // without asking the service. Only the remaining objects use
                // UserDataService.IsLocked.
                if (UserStockUnlocked)
                {
                    Locked = false;
                }
                else if (isMysteryContentItem || isRewardItem)
                {
                    Locked = true;
                }
                else
                {
                    Locked = this.UserDataService.IsLocked(_dressupObject);
                }

              // The user's stock history is passed as stockBefore. This line can be true through
              // cheating, a user unlock, a non-product or that history, and never while Locked.
              HasStockedBefore = GetStockedBefore(_dressupObject, UserStockUnlocked, stockedBefore) && !Locked ;
            }

            if (_dressupObject is DressupViewModel.CurrentlyWornItem)
            {
                ShowDesignHeader = false;
            }
            else
            {
                // The design header shows only for an unlocked product that the user has neither
                // stocked nor unlocked, and never on the VipShop tab.
                ShowDesignHeader = IsProduct && !Locked && !stockedBefore && !UserStockUnlocked && !((_dressupViewModel as DressupViewModel).SelectedTab == DressupViewModel.DressupTabEnum.VipShop);
            }
            
            // Hiding needs the cell to be locked and one more reason: an unlock quest, a fashion
            // hide level below the unlock level, or a mystery or reward item. For example, a
            // locked object with unlock level 8 and hide level 5 is hidden.
            ShowHidden = Locked && (_dressupObject.GetUnlockQuestId() > 0 || this.UserDataService.GetFashionHideLevel() < UnlockLevel || isMysteryContentItem || isRewardItem);
            
            this.IsPreviewing = _dressupViewModel.IsPreviewing(_dressupObject);
            
            // Only non-products that the parent reports as previewing show their name.
            ShowName = !IsProduct && IsPreviewing; 

            // The download check is keyed by the object's unlock level, not by its item id.
            bool isDownloaded = GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(DressupObject.GetUnlockLevel());
            
            // An undownloaded object is hidden and loses its design header. It is marked as
            // downloading only when the user has reached its level or unlocked it, so a
            // higher-level object stays hidden without a download flag.
            if (!isDownloaded)
            {
                ShowDesignHeader = false;
                ShowHidden = true;
                if( UnlockLevel <= this.UserDataService.UserData.UserLevel || UserStockUnlocked)
                {
                    isDownloading = true;
                }
            }
            
            // A contest reward item replaces the flag set above with its own IsDownloaded state,
            // which can clear a downloading flag set just before.
            if(_dressupObject is ContestRewardItem)
            {
                isDownloading = !((ContestRewardItem)_dressupObject).IsDownloaded;
                if(isDownloading)
                {
                    ShowDesignHeader = false;
                    ShowHidden = true;
                }
            }
            
            
            
            // Picks the thumbnail. Hidden cells get none. Poses and expressions use their own
            // record's thumbnail, or null if the lookup fails. These branches clear both
            // time-limited flags but leave the new-item flags as they stand.
            if (ShowHidden)
            {
                _TempThumnail = null;
                IsTimeLimited = false;
                IsDesignTimeLimited = false;
            }
            else if (_dressupObject.UnlockType == UnlockTypeEnum.Pose)
            {
                Pose p = this.UserDataService.GetPose(_dressupObject.UnlockId);

                if (p != null)
                {
                    _TempThumnail = p.GetThumbnail();
                }
                else
                {
                    _TempThumnail = null;
                }

                IsTimeLimited = false;
                IsDesignTimeLimited = false;
            }
            else if (_dressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                Expression e = this.UserDataService.GetExpression(_dressupObject.UnlockId);

                if (e != null)
                {
                    _TempThumnail = e.GetThumbnail();
                }
                else
                {
                    _TempThumnail = null;
                }

                IsTimeLimited = false;
                IsDesignTimeLimited = false;
            }
            else
            {
                // An undownloaded item gets no thumbnail and tag 0, which falls to the default
                // case below.
                _TempThumnail = isDownloaded ? this.UserDataService.GetItemThumbnail(item) : null;
                
                int isNew = isDownloaded ? this.UserDataService.GetItemUiDisplayTag(item) : 0;

                // Tag 116 sets one of the two new-item flags and tag 118 one of the two
                // time-limited flags, with ShowDesignHeader choosing the design variant. Any other
                // tag clears all four.
                switch (isNew)
                {
                    case 116:
                        if (ShowDesignHeader)
                        {
                            IsDesignTimeLimited = false;
                            IsTimeLimited = false;

                            IsNewItem = false;
                            IsDesignNewItem = true;
                        }
                        else
                        {
                            IsDesignTimeLimited = false;
                            IsTimeLimited = false;
                            
                            IsNewItem = true;
                            IsDesignNewItem = false;
                        }
                        break;
                    case 118:
                        if (ShowDesignHeader)
                        {
                            IsDesignTimeLimited = true;
                            IsTimeLimited = false;

                            IsNewItem = false;
                            IsDesignNewItem = false;
                        }
                        else
                        {
                            IsDesignTimeLimited = false;
                            IsTimeLimited = true;

                            IsNewItem = false;
                            IsDesignNewItem = false;
                        }
                        break;
                    default:
                        IsDesignTimeLimited = false;
                        IsTimeLimited = false;
                        IsNewItem = false;
                        IsDesignNewItem = false;
                        break;
                }
            }

            // The item may be null here; the parent receives it together with the unlock type and
            // id.
            IsWearing = _dressupViewModel.IsWearing(item, _dressupObject.UnlockType, _dressupObject.UnlockId);

            // Button rules: a worn item shows no buttons. An Item, Pose or Expression not yet
            // unlocked may show the buy button. Every other unlock type shows none and reads
            // "Unlock".
            if (_dressupObject is DressupViewModel.CurrentlyWornItem)
            {
                ShowVipUnlockButton = false;
                ShowUnlockButton = false;
            }
            else if (_dressupObject.UnlockType == UnlockTypeEnum.Item || _dressupObject.UnlockType == UnlockTypeEnum.Pose || _dressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                if (!UserStockUnlocked)
                {
                    // On the VipShop tab a Product's button depends only on being unlocked.
                    // Elsewhere the object must also require purchase in dressup.
                    if (DressupObject is Product && _dressupViewModel != null)
                    {
                        if ((_dressupViewModel as DressupViewModel).SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
                        {
                            ShowUnlockButton = !Locked;
                        }
                        else
                        {
                            ShowUnlockButton = _dressupObject.RequiresPurchaseInDressup && !Locked;
                        }
                    }
                    else
                    {
                        ShowUnlockButton = _dressupObject.RequiresPurchaseInDressup && !Locked;
                    }

                    // The label follows the button state computed just above. The design branch
                    // further down can still replace it with "Design".
                    UnlockButtonText = ShowUnlockButton ? "Buy" : "Unlock";
                    
                    ShowVipUnlockButton = false;

                    // If it is displayed as a daily special, we would allow it to buy
                    if (IsDailySpecialPopup)
                    {
                        ShowUnlockButton = true;
                    }
                }
                else
                {
                    ShowUnlockButton = false;
                    ShowVipUnlockButton = false;
                }
            }
            else
            {
                UnlockButtonText = "Unlock";
                ShowUnlockButton = false;
                ShowVipUnlockButton = false;
            }

            // The design path applies when the user has reached the object's level and it is a
            // product that is neither unlocked nor stocked before. This overrides the button label
            // and cost chosen above.
            if ( _dressupObject.GetUnlockLevel() <= this.UserDataService.UserData.UserLevel  && _dressupObject.IsProduct() && !UserStockUnlocked && !stockedBefore)
            {
                // The value passed on to getDesignCost is the current VIP level, despite the
                // local's name.
                int designDiscountPercent = UserDataService.CurrentVIPLevelConfig.VipLevel;

                UnlockButtonText = "Design";

                if (_dressupObject is Product)
                {
                    Product prod = (Product)_dressupObject;
                    // A positive gem design cost is charged in gems; otherwise the coin design
                    // cost is used. Either one is first passed through getDesignCost. For example,
                    // GemDesignCost 0 and DesignCost 500 give currency "coin" and
                    // getDesignCost(level, 500).
                    UnlockCost = ((prod.GemDesignCost <= 0) ? UserDataService.getDesignCost(designDiscountPercent, prod.DesignCost) : UserDataService.getDesignCost(designDiscountPercent, prod.GemDesignCost)).ToString();
                    UnlockCostCurrency = (prod.GemDesignCost <= 0 ? "coin" : "gem");
                }
                else if (_dressupObject is DressupViewModel.CurrentlyWornItem)
                {
                    DressupViewModel.CurrentlyWornItem cwi = (DressupViewModel.CurrentlyWornItem)_dressupObject;
                    UnlockCost = ((cwi.Product.GemDesignCost <= 0) ? UserDataService.getDesignCost(designDiscountPercent, cwi.Product.DesignCost) : UserDataService.getDesignCost(designDiscountPercent, cwi.Product.GemDesignCost)).ToString();
                    UnlockCostCurrency = (cwi.Product.GemDesignCost <= 0 ? "coin" : "gem");
                }
                UpdateDiscountItem();
            }
            else
            {
                bool isGemCost;
                // Other objects take their cost and currency from the service; isGemCost selects
                // "gem" over "coin".
                int cost = this.UserDataService.GetUnlockItemCost(DressupObject, out isGemCost);
                UnlockCostCurrency = (isGemCost ? "gem" : "coin");
                UnlockCost = cost.ToString();
                UpdateDiscountItem();
            }

            // The sprite name stays "none" unless the item's brand image path contains no "main",
            // checked case-insensitively. Customization objects never get a brand sprite.
            CollectionSpriteName = "none";
            if (item != null && !(_dressupObject is YouCustomization))
            {
                Brand brand = this.UserDataService.GetBrand(item.BrandId);
                if (brand != null && !brand.BrandImagePath.ToLower().Contains("main"))
                {
                    CollectionSpriteName = string.Format("{0}", brand.BrandSmallImagePath);
                }
            }

            // For category 47, a customization object puts its TattooUILabel into TagText, which
            // was cleared earlier in the pass.
            if (item != null && item.CategoryId == 47 && _dressupObject is SellaZo.Models.DB.YouCustomization)
            {
                TagText = (_dressupObject as SellaZo.Models.DB.YouCustomization).TattooUILabel;
            }

            // With the cheat flag on, builds a debug line such as "Lv: 12 Name 345". The id is
            // replaced by the body or face animation asset id for poses and expressions, and by
            // AppLibraryJsonAssetId for an item whose item id is 0.
            if (UserDataService.UserData.IsCheating)
            {
                String name = String.Empty;
                int unlockLevel = 0;
                int itemId = 0;

                if (DressupObject != null)
                {
                    name = DressupObject.GetName();
                }

                if (DressupObject != null)
                {
                    unlockLevel = DressupObject.GetUnlockLevel();
                }

                if (DressupObject != null)
                {
                    itemId = DressupObject.GetItemId();
                }

                if (DressupObject.UnlockType == UnlockTypeEnum.Pose)
                {
                    itemId = (DressupObject as Pose).BodyAnimationAssetId;
                }

                if (DressupObject.UnlockType == UnlockTypeEnum.Expression)
                {
                    itemId = (DressupObject as Expression).FaceAnimationAssetId;
                }

                if (DressupObject.UnlockType == UnlockTypeEnum.Item && DressupObject.GetItemId() == 0)
                {
                    itemId = (DressupObject as Item).AppLibraryJsonAssetId;
                }

                CheatInfo = "Lv: " + unlockLevel + " " + name + " " + itemId + "";
            }


            // The finishing order matters: RefreshNow and IsRefreshing are announced before the
            // thumbnail, which is assigned last so the image appears after the other state.
            RefreshNow = true;

            IsRefreshing = false;

            Thumbnail = _TempThumnail;
        });
	}
    
    /// <summary>
    /// UnlockCost must already hold an integer string, because Int32.Parse throws on anything else.
    /// The format "{1}" emits only the second argument, so a daily-sale cell shows the service's
    /// special cost. For example, a normal cost of 200 and a special cost of 150 display "150".
    /// </summary>
    public void UpdateDiscountItem()
    {
        bool tempIsDailyOnSaleItem = this.UserDataService.IsDailyOnSaleItem(DressupObject);
        IsDailyOnSaleItem = tempIsDailyOnSaleItem;
        if (tempIsDailyOnSaleItem)
        {
            DiscountPercent = (this.UserDataService.GetDiscountPercent(DressupObject) * 100.0f).ToString();
            int normalCost = Int32.Parse(UnlockCost);
            UnlockCost = String.Format("{1}", normalCost, this.UserDataService.GetDailySpecialCost(DressupObject, normalCost));
        }
    }
    
    /// <summary>
    /// The public way to reuse this cell for another object. It swaps the object, then runs a full
    /// refresh after the given delay.
    /// </summary>
    public void UpdateElement (IDressupObject dressupObject, float delay)
    {
        DressupObject = dressupObject;
        Refresh(delay);
    }


    private bool _showInfoBtnInVipShop;
    public bool ShowInfoBtnInVipShop
    {
        get
        {
            return _showInfoBtnInVipShop;
        }
        set
        {
            if (value != _showInfoBtnInVipShop)
            {
                _showInfoBtnInVipShop = value;
            }
            RaisePropertyChanged(() => ShowInfoBtnInVipShop);
        }
    }

    private String _unlockWithGemsCost;
    /// <summary>
    /// Holds the cost as text, in whatever currency UnlockCostCurrency names. UpdateDiscountItem
    /// reads it back and parses it.
    /// </summary>
    public String UnlockCost
    {
        get
        {
            return _unlockWithGemsCost;
        }
        set
        {
            _unlockWithGemsCost = value;
            RaisePropertyChanged(() => UnlockCost);
        }
    }

    private bool _showUnlockWithGemsButton;
    public bool ShowUnlockButton
    {
        get
        {
            return _showUnlockWithGemsButton;
        }
        set
        {
            if (value != _showUnlockWithGemsButton)
            {
                _showUnlockWithGemsButton = value;
            }
            RaisePropertyChanged(() => ShowUnlockButton);
        }
    }

    private bool _showVipUnlockButton;
    public bool ShowVipUnlockButton
    {
        get
        {
            return _showVipUnlockButton;
        }
        set
        {
            if (value != _showVipUnlockButton)
            {
                _showVipUnlockButton = value;
            }
            RaisePropertyChanged(() => ShowVipUnlockButton);
        }
    }

    private ICommand _showVipAlertCommand;
    public ICommand ShowVipAlertCommand
    {
        get
        {
            return _showVipAlertCommand ?? (_showVipAlertCommand = new MvxCommand(_onVipBuyClicked));
        }
    }

    /// <summary>
    /// Shows an alert built for the object's minimum VIP level and passes _showVipPanel as that
    /// alert's callback.
    /// </summary>
    private void _onVipBuyClicked()
    {
        if (_dressupObject != null)
        {
            this.ShowAlert(AlertFactory.CreateUnlockInVipAlert(_dressupObject.GetMinVipLevel()), _showVipPanel, null);
        }
    }

    /// <summary>
    /// Configures a VIP panel for the object's minimum VIP level and marks the panel as showing on
    /// the game controller. The callbackOnTop handler clears that mark again.
    /// </summary>
    private void _showVipPanel()
    {
        if (_dressupObject != null)
        {
            VIPPanelViewModel jumpPopup = new VIPPanelViewModel(UserDataService);

            jumpPopup.SelectedVIPLevelConfig = UserDataService.GetVIPLevelConfig(_dressupObject.GetMinVipLevel());
            // Jump to VIP tab
            jumpPopup.CanJump = true;

            GameController.Instance.IsVipPanelShowing = true;

            base.ShowViewModel<VIPPanelViewModel>(callbackOnTop: (object temp) =>
            {
                GameController.Instance.IsVipPanelShowing = false;
            });
        }
    }


    private ICommand _unlockCommand;
	public ICommand UnlockCommand
	{
		get
		{
			return _unlockCommand ?? (_unlockCommand = new MvxCommand(_onUnlockClicked));
		}
	}

	/// <summary>
	/// A product the user has not designed, at a level the user has reached, goes to the parent's
	/// Design with a cast to Product. Everything else goes to UnlockOrBuy. Either path runs Refresh
	/// with no delay on success, so the cell re-reads its state.
	/// </summary>
	private void _onUnlockClicked()
	{
        // Shop供搭配
        if (_dressupObject.IsProduct() && !this.UserDataService.HasUserDesignedProduct(_dressupObject.GetProductId()) && this.UserDataService.UserData.UserLevel >= _dressupObject.GetUnlockLevel() )
        {
            _dressupViewModel.Design((Product)(DressupObject), delegate(bool success)
            {
                if (success)
                {
                    
                    Refresh(0f);
                }
            }, TransactionPlace.DRESSUP);
        }
        else // 集合
        {
             _dressupViewModel.UnlockOrBuy(DressupObject, delegate(bool success)
             {
                 if (success) Refresh(0f);
             }, TransactionPlace.DRESSUP);
        }
	}

    private string _unlockButtonText;
    public string UnlockButtonText
    {
        get
        {
            return _unlockButtonText;
        }
        set
        {
            _unlockButtonText = value;
            RaisePropertyChanged(() => UnlockButtonText);
        }
    }

    private String _unlockCostCurrency;
    public String UnlockCostCurrency
    {
        get
        {
            return _unlockCostCurrency;
        }
        set
        {
            _unlockCostCurrency = value;
            RaisePropertyChanged(() => UnlockCostCurrency);
        }
    }

    /// <summary>
    /// These three positions are sent to the countdown callback, which uses them to place its
    /// panel.
    /// </summary>
    private UnityEngine.Vector3 _dressupElementViewLocalPosition;

    public UnityEngine.Vector3 DressupElementViewLocalPosition
    {
        get { return _dressupElementViewLocalPosition; }
        set 
        {
            _dressupElementViewLocalPosition = value;
            RaisePropertyChanged(() => DressupElementViewLocalPosition); 
        }
    }
    private UnityEngine.Vector3 _leftArrowGlobalPosition;

    /// <summary>
    /// Backed by _leftArrowGlobalPosition; the callback receives the property values, so set the
    /// properties rather than the fields.
    /// </summary>
    public UnityEngine.Vector3 ForRightArrowGlobalPosition
    {
        get { return _leftArrowGlobalPosition; }
        set 
        {
            _leftArrowGlobalPosition = value;
            RaisePropertyChanged(() => ForRightArrowGlobalPosition); 
        }
    }
    private UnityEngine.Vector3 _rightArrowGlobalPosition;

    /// <summary>
    /// Backed by _rightArrowGlobalPosition and passed as the last callback argument.
    /// </summary>
    public UnityEngine.Vector3 ForLeftArrowGlobalPosition
    {
        get { return _rightArrowGlobalPosition; }
        set { 
            _rightArrowGlobalPosition = value;
            RaisePropertyChanged(() => ForLeftArrowGlobalPosition); 
        }
    }

    private String _collectionSpriteName;
    /// <summary>
    /// Refresh uses "none" as the no-sprite value, both on an item change and at the start of the
    /// brand check.
    /// </summary>
    public String CollectionSpriteName
    {
        get
        {
            return _collectionSpriteName;
        }
        set
        {
            _collectionSpriteName = value;
            RaisePropertyChanged(() => CollectionSpriteName);
        }
    }
    
    private TimeSpan _timeForResetCountdownTimer;
    /// <summary>
    /// Recomputed only when Refresh sees a new item id, not on every pass.
    /// </summary>
    public TimeSpan TimeForResetCountdownTimer
    {
        get
        {
            return _timeForResetCountdownTimer;
        }
        set
        {
            _timeForResetCountdownTimer = value;
            RaisePropertyChanged(() => TimeForResetCountdownTimer);
        }
    }

    private ICommand _openCountdownPanelCommand;
	public ICommand OpenCountdownPanelCommand
	{
		get
		{
            return _openCountdownPanelCommand ?? (_openCountdownPanelCommand = new MvxCommand(_onCountdownPanelBtnClicked));
		}
	}

	/// <summary>
	/// Passes this cell and its local, right and left positions, in that order; does nothing when
	/// no callback was given.
	/// </summary>
	private void _onCountdownPanelBtnClicked()
	{
        if (OpenCountTimePanel != null)
            OpenCountTimePanel(this, DressupElementViewLocalPosition, ForRightArrowGlobalPosition, ForLeftArrowGlobalPosition);
	}

    /// <summary>
    /// Poses and expressions use their own unlock type string, and every other unlock type is
    /// treated as an item. The unlock record is looked up by item id and handed to the contest
    /// service for the time remaining. DressupObject must be non-null, which Refresh ensures before
    /// calling this.
    /// </summary>
    public void CheckForResetCountdownTime()
    {
        String unlockType;
        if(DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Pose)
        {
            unlockType = SellaZo.Models.DB.UserUnlockItem.GetUnlockType(DressupObject.UnlockType);
        }
        else if (DressupObject.UnlockType == SellaZo.Models.DB.UnlockTypeEnum.Expression)
        {
            unlockType = SellaZo.Models.DB.UserUnlockItem.GetUnlockType(DressupObject.UnlockType);
        }
        else
        {
            unlockType = SellaZo.Models.DB.UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item);
        }
        
        UserUnlockItem unlockItem = this.UserDataService.getUserUnlockItemByUnlockId(unlockType, DressupObject.GetItemId());
        
        TimeForResetCountdownTimer = GameController.Instance.ContestService.DressupObjectTimeRemaining(unlockItem);
    }
}
