/*
 * Builds and maintains the slot bar for the current boutique. Slots come from UserDataService and
 * are wrapped in SlotElementViewModel items. A main-thread coroutine refreshes their remaining
 * times and the ready count every second. Selecting a slot opens the options view and prices a
 * rush, and clearing the selection closes it; the rush, speed-up, discard and hide actions all end
 * by clearing it. The constructor subscribes to boutique changes and Init starts the timer;
 * Dispose undoes both. Init loads SlotList before starting the timer, because each tick enumerates
 * SlotList.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Services;
using EvdaFen.Threading;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Net;

public class SlotPanelViewModel : BaseViewModel
{
    /// <summary>
    /// Handle of the repeating coroutine that Init enqueues, kept so Dispose can remove it from the
    /// dispatcher.
    /// </summary>
    private UIThreadDispatcher.TaskNode tickTimer;
    
    private bool _isShow;
    private bool _canHide;
    private bool _shortenList;
    private int _scrollToSlotNumber;
    private ObservableCollection<SlotElementViewModel> _slotList;
    private SlotElementViewModel _SelectedSlot;

    public SlotPanelViewModel(UserDataService userDataService)
    {
        this.UserDataService = userDataService;

        // Subscribes only when a GameController instance is present; Dispose unsubscribes under
        // the same test.
        if (GameController.Instance)
        {
            GameController.Instance.CurrentBoutiqueChanged.AddListener(UpdateCurrentBoutiqueId);
        }
    }

    public bool IsShow
    {
        get
        {
            return _isShow;
        }
        set
        {
            _isShow = value;

            // Hiding the panel also clears the selection, which in turn hides the slot options and
            // zeroes the rush cost.
            if (!_isShow)
            {
                SelectedSlot = null;
            }

            RaisePropertyChanged(() => IsShow);
        }
    }

    public bool CanHide
    {
        get
        {
            return _canHide;
        }
        set
        {
            _canHide = value;
            RaisePropertyChanged(() => CanHide);
        }
    }

    public bool ShortenList
    {
        get
        {
            return _shortenList;
        }
        set
        {
            _shortenList = value;
            RaisePropertyChanged(() => ShortenList);
        }
    }

    public int ScrollToSlotNumber
    {
        get
        {
            return _scrollToSlotNumber;
        }
        set
        {
            _scrollToSlotNumber = value;
            RaisePropertyChanged(() => ScrollToSlotNumber);
        }
    }

	/// <summary>
	/// The class never reads this value; ReloadSlotList raises its change notification after a
	/// boutique switch to tell bound views the content was replaced.
	/// </summary>
	public bool TriggerContentChanged { get; set; }

	
    /// <summary>
    /// Runs on CurrentBoutiqueChanged and reloads in boutique-change mode, so stocking slots are
    /// handled before the new list is shown.
    /// </summary>
    private void UpdateCurrentBoutiqueId()
    {		
		ReloadSlotList(true);
    }

    public void Init()
    {        
		ReloadSlotList();
		this.Subscribe<FurnitureCollectionViewChangeModeMessage>(OnChangeMode);        
		// Passing 1000 gives a tick of 1000 * 0.001 = 1 second in the coroutine below.
		tickTimer = UIThreadDispatcher.Instance.EnqueueOnMainThread(UpdateSlotsTime(1000));
        
		// Sets the backing fields directly, so no change notification is raised for this initial
		// state.
		_isShow = true;
        _canHide = true;
    }

    /// <summary>
    /// Lists slots in a fixed order: stocking, then ready, then filled (oldest ReceiveTime first),
    /// then empty, then slots needing purchase (cheapest UnlockGemCost first). Slots in any other
    /// state are left out. The whole collection is replaced on every call, so element view models
    /// are recreated.
    /// </summary>
    public void ReloadSlotList(bool isChangeBoutique = false)
    {
        // change slot status stockingup to ready
		if(isChangeBoutique && SlotList != null)
        {
            foreach(var item in SlotList)
            {
				if(item.UserSlot.SlotState == SlotState.IsStocking)
                {
                    item.UserSlot.SlotState = SlotState.IsReady;
                }
            }        
        }
        
		// Fill slot list
		var slotList = new List<UserSlot>();
                
        var userSlotList = UserDataService.GetSlotListByBoutiqueId(GameController.Instance.CurrentBoutiqueId);
        
        slotList.AddRange(userSlotList.Where(x => x.SlotState == SlotState.IsStocking));

        slotList.AddRange(userSlotList.Where(x => x.SlotState == SlotState.IsReady));
        
        slotList.AddRange(userSlotList.Where(x => x.SlotState == SlotState.IsFilled).OrderBy(x=>x.ReceiveTime));
        
		slotList.AddRange(userSlotList.Where(x => x.SlotState == SlotState.Empty));

        slotList.AddRange(userSlotList.Where(x => x.SlotState == SlotState.RequiresPurchasing).OrderBy(x => x.Slot.UnlockGemCost));

        // After a switch, slots in the new list that are still stocking have their state written
        // through UpdateSlotState.
        if (isChangeBoutique)
		{
            foreach (var item in slotList)
            {
                // update to database
                if (item.SlotState == SlotState.IsStocking)
                {
                    UserDataService.UpdateSlotState(item);
                }
            }
		}

		// Each element is given this panel and the slot id; assigning SlotList raises its change
		// notification.
		SlotList = new ObservableCollection<SlotElementViewModel>(slotList.Select(x => new SlotElementViewModel(this, x.SlotId)));

		if(isChangeBoutique)
		{
			RaisePropertyChanged(() => TriggerContentChanged);
		}
        
	}

	protected override void Dispose(bool disposing)
	{
		if (GameController.Instance)
		{
			GameController.Instance.CurrentBoutiqueChanged.RemoveListener(UpdateCurrentBoutiqueId);
		}

		// The task is removed only while the dispatcher singleton still exists, and the handle is
		// cleared either way.
		if (tickTimer != null && UIThreadDispatcher.Instantiated)
		{
			UIThreadDispatcher.Instance.RemoveTaskFromMainThread(tickTimer);
		}

		tickTimer = null;
		
		base.Dispose(disposing);
	}

	/// <summary>
	/// Loops until the dispatcher drops the task: one update, then a wait of milliseconds * 0.001
	/// seconds.
	/// </summary>
	private IEnumerator UpdateSlotsTime(float milliseconds)
    {
        while (true)
        {
            UpdateSlotsTime();            
            yield return new ContinueAfterSeconds(milliseconds * 0.001f);
        }
    }

    public void UpdateSlotsTime()
    {
        // Iterates a copy, so changes to the collection during the updates cannot break the
        // enumeration.
        foreach (var slot in SlotList.ToArray())
        {
            slot.UpdateRemainingTime();
        }

		// The ready count is recounted on every tick from the current slot states.
		ReadySlotCount = GetReadySlotCount();
    }

	private int GetReadySlotCount()
	{
		// Counts the elements whose UserSlot state is IsReady; an empty list gives 0.
		return SlotList.ToArray().Where(x => x.UserSlot.SlotState == SlotState.IsReady).Count();

	}

    public ObservableCollection<SlotElementViewModel> SlotList
    {
        get
        {
            return _slotList;
        }
        set
        {
            _slotList = value;
            RaisePropertyChanged(() => SlotList);
        }
    }

    public SlotElementViewModel SelectedSlot
    {
        get
        {
            return _SelectedSlot;
        }
        set
        {
            _SelectedSlot = value;
            RaisePropertyChanged(() => SelectedSlot);

            // Clearing the selection closes the options view and zeroes the cost. Setting a slot
            // opens the options, closes asset details and prices the rush for that slot.
            if (_SelectedSlot == null)
            {
                IsShowSlotOptions = false;
                RushGemCost = 0;
            }
            else
            {
                IsShowSlotOptions = true;
                IsShowAssetDetails = false;
                RushGemCost = UserDataService.RushSlotGemCost(_SelectedSlot.UserSlot);
            }
            
        }
    }

	
    //Asset Details    
	private bool _IsShowAssetDetails;    
	public bool IsShowAssetDetails
	{
		get
		{
            return _IsShowAssetDetails;
		}
		set
		{
            _IsShowAssetDetails = value;
			RaisePropertyChanged(() => IsShowAssetDetails);
		}
	}

    private ICommand _AssetDetailsCloseCommand = null;

    public ICommand AssetDetailsCloseCommand
    {
        get
        {
            // Created on first access and cached, so bindings always receive the same command
            // instance; the other commands follow the same pattern.
            return _AssetDetailsCloseCommand ?? (_AssetDetailsCloseCommand = new MvxCommand(AssetDetailsClose));
        }
    }

    private void AssetDetailsClose()
    {
        IsShowAssetDetails = false;
    }

    //Slot options
    private bool _IsShowSlotOptions;
    public bool IsShowSlotOptions
    {
        get
        {
            return _IsShowSlotOptions;
        }
        set
        {
            _IsShowSlotOptions = value;
            RaisePropertyChanged(() => IsShowSlotOptions);
        }
    }
    
    private ICommand _SlotOptionsCloseCommand = null;

    public ICommand SlotOptionsCloseCommand
    {
        get
        {
            return _SlotOptionsCloseCommand ?? (_SlotOptionsCloseCommand = new MvxCommand(SlotOptionsClose));
        }
    }

    private void SlotOptionsClose()
    {
        SelectedSlot = null;
    }

    private int _RushGemCost;
    public int RushGemCost
    {
        get
        {
            return _RushGemCost;
        }
        set
        {
            _RushGemCost = value;
            RaisePropertyChanged(() => RushGemCost);
        }
    }

    private int _ReadySlotCount;

    public int ReadySlotCount
    {
        get
        {
            return _ReadySlotCount;
        }
        set
        {
            _ReadySlotCount = value;
            RaisePropertyChanged(()=>ReadySlotCount);
        }
    }

    private ICommand _rushCommand = null;
    public ICommand RushCommand
    {
        get
        {
            return _rushCommand ?? (_rushCommand = new MvxCommand(_rush));
        }
    }

    /// <summary>
    /// Copies the cost and the selection first, because SpendCurrency reports through a callback
    /// and SelectedSlot is cleared inside it. On success, item, product, remaining time and product
    /// id are read before RushSlot, so the logged remaining time is the value before the rush.
    /// Analytics run only when the item is found, and the selection is cleared whether or not the
    /// spend succeeded.
    /// </summary>
    private void _rush()
    {
        var rushGemCost = RushGemCost;
        var temp = SelectedSlot;
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, rushGemCost
             , delegate (bool success)
           {
               if (success)
               {
                   var item = UserDataService.GetItem(temp.Product.GetItemId());
                   var product = temp.Product;
                   float remainingTime = UserDataService.GetSlotRemainingTime(temp.UserSlot);
                   int productId = temp.UserSlot.ProductId;
                   UserDataService.RushSlot(temp.UserSlot);
                   ReadySlotCount = GetReadySlotCount();
                   if (item != null)
                   {
                       StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out
                          , StatisticsService.TransactionSubType.rush_slot
                          , StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId)
                          , rushGemCost, productId, product.Name, 0
                          , remainingTime.ToString());

                       OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Rush", UserDataService.UserData.UserLevel);
                       OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Rush", UserDataService.UserData.UserLevel, rushGemCost);
                       
                        // The category display name goes through Trim and RemoveWhitespace before
                        // it is appended to the "Rush_" event name.
                        var category = UserDataService.GetCategory(item.CategoryId).DisplayName;
                        category = category.Trim();
                        category = category.RemoveWhitespace();
                        TenjinService.SendEvent("Rush_" + category, temp.Product.ProductId);
                   }

               }

               SelectedSlot = null;
           }, TransactionPlace.RUSH);
    }

    private ICommand _speedUpCommand = null;
    public ICommand SpeedUpCommand
    {
        get
        {
            return _speedUpCommand ?? (_speedUpCommand = new MvxCommand(_speedUp));
        }
    }

    /// <summary>
    /// Guards the reward-event subscription so this panel adds its handler once, however often
    /// speed-up is used; the lambda is not stored and cannot be removed later.
    /// </summary>
    private bool V4VCEventRegistered = false;
    /// <summary>
    /// The slot waiting for an ad reward: set by _speedUp and cleared after every reward result.
    /// </summary>
    public SlotElementViewModel SpeedUpSlot = null;

    /// <summary>
    /// The reward event is shared, so the boost applies only while the reward mode is SlotSpeedUp
    /// and a target slot with a product exists. The reduction is the remaining time times
    /// SpeedUpSlotsPercentReduced; for example, 60000 with a factor of 0.25 gives 15000, truncated
    /// to int. The pre-boost remaining time is stored as FakeRemainingTime. SpeedUpSlot is cleared
    /// on every call.
    /// </summary>
    private void OnV4VCResult(bool success, string name, int amount)
    {
        if (success &&
            GameController.Instance.CurrentRewardAdsMode == GameController.RewardAdsMode.SlotSpeedUp && SpeedUpSlot != null && SpeedUpSlot.Product != null)
        {
            var item = UserDataService.GetItem(SpeedUpSlot.Product.GetItemId());
            var product = SpeedUpSlot.Product;
            float remainingTime = UserDataService.GetSlotRemainingTime(SpeedUpSlot.UserSlot);
            int productId = SpeedUpSlot.UserSlot.ProductId;
            float reducedMilliseconds = remainingTime * GameController.Instance.SpeedUpSlotsPercentReduced;
            float oldRemainingTime = SpeedUpSlot.RemainingTime;
            UserDataService.SpeedUpSlot(SpeedUpSlot.UserSlot, (int)reducedMilliseconds);
            ReadySlotCount = GetReadySlotCount();
            SpeedUpSlot.FakeRemainingTime = oldRemainingTime;
            GameController.Instance.SoundService.PlaySoundEffect("BoostAction", false);
            GameController.Instance.ReduceGlobalVideoLimitToday();
            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelSpeedupSlots", UserDataService.UserData.UserLevel);
            TenjinService.SendEvent("LevelSpeedupSlots_video", 1);
        }

        SpeedUpSlot = null;
    }


    /// <summary>
    /// Records the target slot before the selection is cleared at the end, because the reward
    /// arrives later through OnV4VCResult.
    /// </summary>
    private void _speedUp()
    {
        SpeedUpSlot = SelectedSlot;
        if(!V4VCEventRegistered)
        {
            Prime31.AdMob.rewardBasedAdRewardedUserEvent += (currency, amount) => OnV4VCResult(true, "Booster", 1);
            V4VCEventRegistered = true;
        }

		var available = UserDataService.RewardedVideoAvailble;
		Debug.LogWarning("SpeedUp->Is Vedio Available: " + available);

        OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelSpeedupSlotsTry", UserDataService.UserData.UserLevel);
		// The ad is shown only if a video is available and the daily limit is above zero.
		// Otherwise an alert explains the cause: limit reached, video not ready, or no internet.
		if (available)
		{
            if (UserDataService.GlobalVideoLimitToday > 0)
            {			
                GameController.Instance.CurrentRewardAdsMode = GameController.RewardAdsMode.SlotSpeedUp;
                Prime31.AdMob.showRewardBasedAd();
            }
            else
            {
                ShowAlert(AlertFactory.CreateVedioAdsLimitReachedAlert());
            }
		}
		else
		{
			if (HttpRequest.UnityIsInternetReachable)
			{
				ShowAlert(AlertFactory.CreateVedioAdsNotReadyAlert());
			}
			else
			{
				ShowAlert(AlertFactory.CreateVedioAdsNotInterntAlert());
			}
		}        

        SelectedSlot = null;        
    }

    private ICommand _removeCommand = null;

    public ICommand RemoveCommand
    {
        get
        {
            return _removeCommand ?? (_removeCommand = new MvxCommand(_remove));
        }
    }

    /// <summary>
    /// Requires a selected slot. Its product and category are looked up before RemoveAsset so the
    /// discard event can be sent, and the list is then reloaded without the removed asset.
    /// </summary>
    private void _remove()
    {
        var product = UserDataService.GetProduct(SelectedSlot.UserSlot.ProductId);                
        var category = UserDataService.GetCategory(product.CategoryId).DisplayName;
        category = category.Trim();
        category = category.RemoveWhitespace();
        TenjinService.SendEvent("Discard_" + category, product.ProductId);

        UserDataService.RemoveAsset(SelectedSlot.UserSlot);        
        ReadySlotCount = GetReadySlotCount();
        SelectedSlot = null;
        ReloadSlotList();

        OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Discard", UserDataService.UserData.UserLevel);        
    }

    /// <summary>
    /// Any furniture collection mode change closes the asset details view.
    /// </summary>
    void OnChangeMode(FurnitureCollectionViewChangeModeMessage message)
    {
        IsShowAssetDetails = false;
    }

    
    private ICommand _showHideSlotBarCommand = null;

    public ICommand ShowHideSlotBarCommand
    {
        get
        {
            return _showHideSlotBarCommand ?? (_showHideSlotBarCommand = new MvxCommand(ShowHideSlotBar));
        }
    }

    /// <summary>
    /// Toggles visibility through IsShow, whose setter raises the notification.
    /// </summary>
    public void ShowHideSlotBar()
    {
        IsShow = !IsShow;
		if (!IsShow)
		{
			SelectedSlot = null;
		}
	}

    /// <summary>
    /// Passes the flag to Show on every element in the current list.
    /// </summary>
    public void RefreshSlotText(bool show)
    {
        foreach (var x in SlotList)
        {            
            x.Show(show);
        }        
    }
}
