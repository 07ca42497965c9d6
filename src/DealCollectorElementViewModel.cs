/*
 * Builds the view model for one page of a deal collector, a page holding four special-deal slots
 * plus one reward. The constructor looks up the page's deals and its reward set through the
 * parent's UserDataService. From the number of deal ids and the locked flag it picks the
 * background colour, the slot contents, the reward icon, the status texts and whether the reward
 * button is enabled. The bound view then reads the change-notifying properties. Its commands
 * either open a DealReviewPanelViewModel for a slot or the reward, or send the user back to the
 * main menu to get more deals.
 */
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

/// <summary>
/// One instance per collector page; every page-specific value is fixed in the constructor.
/// </summary>
public class DealCollectorElementViewModel : BaseViewModel {
    /// <summary>
    /// Set last in the constructor. Each selection handler calls it with true, and the review
    /// panel's close callback calls it with false.
    /// </summary>
    public Action<bool> OnDealSelect;

    // 0: Blue
    // 1: Green
    // 2: Pink 
    // 3: Yellow
    public enum DealCollectorBGColor { blue, green, pink, yellow};

    DealCollectorElementViewModel.DealCollectorBGColor _dealCollectorBGTextureMode;

    string _dealCollectorBGTexture = string.Empty;

    /// <summary>
    /// RemainDealsToUnlockCount is only used in the locked-page text when a reward set exists for
    /// the page. If it is not passed, its default of -1 is shown as is.
    /// </summary>
    public DealCollectorElementViewModel(BaseViewModel parent, 
                                         List<Int32> dealIds, 
                                         Int32 pageNumber, 
                                         Action<bool> OnDealSelect,
                                         Boolean isLockedPage,
                                         Int32 RemainDealsToUnlockCount = -1)
	{
		Parent = parent;
        UserDataService = parent.UserDataService;
		PageNumber = pageNumber;
		// Starts disabled; only a page with exactly four deal ids enables the button further down.
		DisableDealBtn = true;
		// Only the first page starts out showing.
		if (pageNumber == 0) {
			IsShowing = true;
		}

		// Colours cycle every four pages, e.g. page 5 gives 5 % 4 = 1, so blue. A negative page
		// number gives a negative remainder in C#, which falls through to yellow.
		if(pageNumber%4 == 0)
		{
			DealCollectorBGTextureMode = DealCollectorBGColor.pink;
		}
		else if(pageNumber%4 == 1)
		{
			DealCollectorBGTextureMode = DealCollectorBGColor.blue;
		}
		else if(pageNumber%4 == 2)
		{
			DealCollectorBGTextureMode = DealCollectorBGColor.green;
		}
		else
		{
			DealCollectorBGTextureMode = DealCollectorBGColor.yellow;
		}
        
        Deal = new List<SpecialDeal>();
        SpecialDealTexture = new List<String>();
        SpecialDealName = new List<String>();

        // Always fills exactly four entries in each of the three parallel lists, so slot index i
        // lines up across Deal, SpecialDealTexture and SpecialDealName. Ids past the fourth are
        // ignored. A missing id, or an id the service cannot resolve, leaves null in all three
        // lists.
        for (int index = 0; index < 4; index++)
        {
            if (dealIds.Count() > index)
            {
                var specialDeal = UserDataService.GetSpecialDeal(dealIds[index]);
                if(specialDeal != null)
                {
                    Deal.Add(specialDeal);
                    SpecialDealTexture.Add(specialDeal.GetThumbnail());
                    SpecialDealName.Add(specialDeal.DealName); 
                }
                else
                {
                    Deal.Add(null);
                    SpecialDealTexture.Add(null);
                    SpecialDealName.Add(null);
                }
            }
            else
            {
                Deal.Add(null);
                SpecialDealTexture.Add(null);
                SpecialDealName.Add(null);
            }
        }

        RewardDealSet rewardDeal = null;

        // Takes the reward set at position pageNumber. If pageNumber is outside 0..Count-1,
        // rewardDeal stays null.
        for (int index = 0; index < UserDataService.RewardDealSetList.Count; index++)                
        {
            if (index == pageNumber)
            {
                rewardDeal = UserDataService.RewardDealSetList.ElementAt(index);
                break;
            }
        }

        IsLockedPage = isLockedPage;
        if(IsLockedPage)
        {
            // Reads the list through GameController's main menu rather than the parent's service.
            // A page index at or beyond the number of reward sets gets the placeholder text
            // instead of a remaining-count prompt.
            if (pageNumber >= GameController.Instance.MainMenuViewModel.UserDataService.RewardDealSetList.Count)
            {
                ToShowDealRewardText = String.Format("Coming Soon");
            }
            else
            {
                ToShowDealRewardText = String.Format("Collect {0} more deal(s) to show the deal image", RemainDealsToUnlockCount);
            }
        }
        else
        {
            if(rewardDeal != null)
            {
                // Unlocked pages first show the colourless reward icon. The exactly-four branch
                // below runs afterwards and replaces it with the coloured icon.
                DealRewardThumbnail = rewardDeal.ColorlessIconPath;
            }
            else
            {
                Debug.Log("Reward Deal is null");
            }

        }

        if(dealIds.Count() < 4)
        {
            // The count of packs still missing is 4 minus the ids supplied, e.g. 1 id gives
            // "Collect 3 more packs to unlock".
            ToUnlockDealRewardText = String.Format("Collect {0} more packs to unlock", 4-dealIds.Count());
            IsDealRewardUnlocked = false;
        }

        // Runs after the locked/unlocked block, so a full page shows IconPath even when
        // IsLockedPage is true. More than four ids matches neither this nor the branch above, so
        // the button stays disabled and IsDealRewardUnlocked keeps its default of false.
        if (dealIds.Count() == 4)
        {
            DisableDealBtn = false;
            if(rewardDeal != null)
            {
                DealRewardThumbnail = rewardDeal.IconPath;
            }
            else
            {
                Debug.Log("Reward Deal is null");
            }
            IsDealRewardUnlocked = true;
        }
        // The explicit `this` is required because the parameter has the same name as the field.
        this.OnDealSelect = OnDealSelect;
    }
    public String DealCollectorBGTexture
	{
		get{ return _dealCollectorBGTexture;}
		set{ _dealCollectorBGTexture = value;
			RaisePropertyChanged (() => DealCollectorBGTexture); 
		}
	}

	public DealCollectorBGColor DealCollectorBGTextureMode
	{
		get{ return _dealCollectorBGTextureMode;}
		set{ _dealCollectorBGTextureMode = value;
			RaisePropertyChanged (() => DealCollectorBGTextureMode);
		}
	}
        
    List<SpecialDeal> _Deal;
    /// <summary>
    /// Holds the resolved deals for the four slots; null entries mark empty slots and are checked
    /// by OnSelectDeal.
    /// </summary>
    public List<SpecialDeal> Deal
    {
        get { return _Deal; }
        set
        {
            _Deal = value;
            RaisePropertyChanged(() => Deal);
        }
    }

    List<string> _specialDealTexture;
    /// <summary>
    /// Thumbnail for each slot, taken from SpecialDeal.GetThumbnail. It is null wherever Deal is
    /// null.
    /// </summary>
    public List<string> SpecialDealTexture
    {
        get { return _specialDealTexture; }
        set
        {
            _specialDealTexture = value;
            RaisePropertyChanged(() => SpecialDealTexture);
        }
    }

    List<string> _specialDealName;
    public List<string> SpecialDealName
    {
        get { return _specialDealName; }
        set
        {
            _specialDealName = value;
            RaisePropertyChanged(() => SpecialDealName);
        }
    }

    string _dealRewardThumbnail;
    /// <summary>
    /// Takes the colourless or the coloured reward icon depending on the constructor branch, and
    /// stays null when no reward set was found.
    /// </summary>
    public string DealRewardThumbnail
	{
        get{ return _dealRewardThumbnail; }
        set
        {
            _dealRewardThumbnail = value;
            RaisePropertyChanged(() => DealRewardThumbnail);
        }
	}

	Boolean _isDealRewardUnlocked;
	public Boolean IsDealRewardUnlocked
	{
		get { return _isDealRewardUnlocked; }
		set
		{
			_isDealRewardUnlocked = value; 
			RaisePropertyChanged(() => IsDealRewardUnlocked);
		}
	}


    Boolean _isLockedPage;
    public Boolean IsLockedPage
    {
        get { return _isLockedPage; }
        set
        {
            _isLockedPage = value; 
            RaisePropertyChanged(() => IsLockedPage);
        }
    }
    

	String _toShowDealRewardText;
	public String ToShowDealRewardText
	{
		get { return _toShowDealRewardText; }
		set
		{
			_toShowDealRewardText = value; 
			RaisePropertyChanged(() => ToShowDealRewardText);
		}
	}


	String _toUnlockDealRewardText;
	public String ToUnlockDealRewardText
	{
		get { return _toUnlockDealRewardText; }
		set
		{
			_toUnlockDealRewardText = value; 
			RaisePropertyChanged(() => ToUnlockDealRewardText);
		}
	}

	Boolean _disableDealBtn;
	public Boolean DisableDealBtn
	{
		get { return _disableDealBtn; }
		set
		{
			_disableDealBtn = value; 
			RaisePropertyChanged(() => DisableDealBtn);
		}
	}

    Boolean _showTopLeftStamp;
    public Boolean ShowTopLeftStamp
    {
        get { return _showTopLeftStamp; }
        set
        {
            _showTopLeftStamp = value;
            RaisePropertyChanged(() => ShowTopLeftStamp);
        }
    }

    Boolean _showTopRightStamp;
    public Boolean ShowTopRightStamp
    {
        get { return _showTopRightStamp; }
        set
        {
            _showTopRightStamp = value;
            RaisePropertyChanged(() => ShowTopRightStamp);
        }
    }

    Boolean _showBottomLeftStamp;
    public Boolean ShowBottomLeftStamp
    {
        get { return _showBottomLeftStamp; }
        set
        {
            _showBottomLeftStamp = value;
            RaisePropertyChanged(() => ShowBottomLeftStamp);
        }
    }

    Boolean _showBottomRightStamp;
    public Boolean ShowBottomRightStamp
    {
        get { return _showBottomRightStamp; }
        set
        {
            _showBottomRightStamp = value;
            RaisePropertyChanged(() => ShowBottomRightStamp);
        }
    }

    Boolean _showRewardStamp;
    public Boolean ShowRewardStamp
    {
        get { return _showRewardStamp; }
        set
        {
            _showRewardStamp = value;
            RaisePropertyChanged(() => ShowRewardStamp);
        }
    }


    private Boolean _isDisabled;
	/// <summary>
	/// Unlike the other properties, it raises no change notification, so a bound view is not told
	/// when it changes.
	/// </summary>
	public Boolean IsDisabled
	{
		get {  return _isDisabled;}
		set {  _isDisabled  = value;}
	}

	private Boolean _isShowing;
	public Boolean IsShowing
	{
		get {  return _isShowing;}
		set {  _isShowing  = value;
			RaisePropertyChanged (() => IsShowing);}
	}

	private Int32 _pageNumber;
	public Int32 PageNumber
	{
		get {  return _pageNumber;}
		set {  _pageNumber  = value;
			RaisePropertyChanged (() => PageNumber);}
	}


	private Boolean _onScroll;
	public Boolean OnScroll
	{
		get { return _onScroll; }
		set { 
			_onScroll = value;

			// The notification is queued onto the main thread, so OnScroll can be set from any
			// thread while the binding update still happens on the UI thread.
			EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
				delegate
				{
					RaisePropertyChanged (() => OnScroll);
				});
		}
	}

	public void Scroll()
	{
		// Each call flips the value, so every call produces a change notification whatever the
		// current state.
		OnScroll = !OnScroll;
	}
    public ICommand EmptySlotCommand
    {
        get
        {
            // Each read of the property builds a new command.
            return new MvxCommand(OnSelectEmpty);
        }
    }

    /// <summary>
    /// Shared by all four slot commands. Each getter overwrites it, so it only ever holds the
    /// command most recently read.
    /// </summary>
    ICommand _dealCommand;
    public ICommand DealCommand1
    {
        get
        {
            // Slot commands 1 to 4 map to indexes 0 to 3 of Deal.
            _dealCommand = new MvxCommand(() =>
            {
                OnSelectDeal(0);
            });
            return _dealCommand;
        }
    }

    public ICommand DealCommand2
    {
        get
        {
            _dealCommand = new MvxCommand(() =>
            {
                OnSelectDeal(1);
            });
            return _dealCommand;
        }
    }

    public ICommand DealCommand3
    {
        get
        {
            _dealCommand = new MvxCommand(() =>
            {
                OnSelectDeal(2);
            });
            return _dealCommand;
        }
    }
    public ICommand DealCommand4
    {
        get
        {
            _dealCommand = new MvxCommand(() =>
            {
                OnSelectDeal(3);
            });
            return _dealCommand;
        }
    }
    public ICommand DealRewardCommand
    {
        get
        {
            return new MvxCommand(OnSelectDealReward);
        }
    }
    void OnSelectEmpty()
    {
        // With active deals available, the menu bar, slot panel and characters are shown again and
        // this view is closed. The special-deal popup is then queued before the switch to popup
        // state, so that state has a popup to open. With none, an alert is shown with a do-nothing
        // callback.
        if (GameController.Instance.SpecialDealService.ActiveDeals.Count() > 0)
        {
            GameController.Instance.MainMenuViewModel.ShowMainMenuBar = true;
            GameController.Instance.MainMenuViewModel.SlotPanel.IsShow = true;
            GameController.Instance.MainMenuViewModel.SlotPanel.CanHide = true;
            GameController.Instance.CharacterService.ShowCharacters(true);
           
            DoClose();  
            // To make sure special deal popup opens once user selects
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
            StateService.Instance.GoToPopupState();
        }
        else
        {
            GameController.Instance.MainMenuViewModel.ShowAlert(AlertFactory.CreateNoMoreSpecialDealAvailableAlert(),
                                                                () => { },
                                                                null);
        }
    }
    void OnSelectDeal(int index)
    {
        // Fires with true before the null check, so an empty slot still reports true. Only the
        // review panel's close callback sends false.
        OnDealSelect(true);

        Debug.Log("SpecialDeal: " + (Deal[index] != null ? Deal[index].DealName : "null"));
        if (Deal[index] != null)
        {

            DealReviewPanelViewModel.Params args = new DealReviewPanelViewModel.Params();
            args.SpecialDealId = Deal[index].SpecialDealId;
            // The review panel receives both ids. Here the reward id is 0 and the special deal id
            // is set; OnSelectDealReward does the reverse.
            args.RewardDealId = 0;
            args.pageNumber = PageNumber;

            ShowViewModel<DealReviewPanelViewModel>(args, null, delegate (object temp)
            {
                OnDealSelect(false);
            });

            // The event name has the page and the user level appended, e.g. page 2 at level 7
            // gives "view_deal_collector_small_banner_page2_lv7".
            TenjinService.SendEvent("view_deal_collector_small_banner_page" + PageNumber + "_lv" + UserDataService.UserData.UserLevel, 1);
        }
    }

    void OnSelectDealReward()
    {
        OnDealSelect(true);

        // Picks the PageNumber-th key in the dictionary's enumeration order. Enumerable.ElementAt
        // throws ArgumentOutOfRangeException when PageNumber is not below the dictionary's count.
        var reward = UserDataService.FullRewardDealSetDict.ElementAt(PageNumber).Key;
        Debug.Log("RewardDealSet: " + (reward != null ? reward.DisplayName : "null"));
        if (reward != null)
        {

            DealReviewPanelViewModel.Params args = new DealReviewPanelViewModel.Params();
            args.SpecialDealId = 0;
            args.RewardDealId = reward.RewardDealSetId;
            args.pageNumber = PageNumber;


            // The special deal id is 0 and the reward set id is filled in. On close, the callback
            // reports false through OnDealSelect.
            ShowViewModel<DealReviewPanelViewModel>(args, null, delegate (object temp)
            {
                OnDealSelect(false);
            });

            // Tracked as a separate reward-banner event, named with the same page and level suffix
            // as the slot event.
            TenjinService.SendEvent("view_deal_collector_reward_banner_page" + PageNumber + "_lv" + UserDataService.UserData.UserLevel, 1);
        }
    }



}
