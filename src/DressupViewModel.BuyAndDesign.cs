/*
 * Handles spending coins or gems to unlock dressup items, spending currency to design products,
 * virtual-scroll paging of the item grid, category lock state, scrolling to brands or categories,
 * and contest snapshot submission. UnlockOrBuy and Design each work out a price, apply any
 * daily-sale discount, and call GameController.SpendCurrency. The spend callback records the
 * unlock or design, sends statistics, and calls the caller's callback. It then refreshes the
 * matching list entry and shows the unlock popup. Throughout, _dressupManager.PendingQuestComplete
 * suppresses popups and list refreshes, and IsContest and _contest send statistics to the contest
 * channels instead of the caller's TransactionPlace.
 */
using Cirrious.MvvmCross.ViewModels;

using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;

using System;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

public partial class DressupViewModel: BaseViewModel, IDressupViewModel
{
	#region Buy Item
	/// <summary>
	/// Chooses gem or coin from the isGemItem flag that GetUnlockItemCost returns. It checks the
	/// discounted cost against the balance before spending. The optional callback receives the
	/// spend result, but it is not invoked when the balance is too low.
	/// </summary>
	public void UnlockOrBuy(IDressupObject dressupObject, Action<bool> callback = null, TransactionPlace tp = TransactionPlace.DRESSUP)
    {
        Action<bool> tempCallback = callback;
        bool isBulkBuy = false;
        bool isGemItem;
        int cost = UserDataService.GetUnlockItemCost(dressupObject, out isGemItem);
        // Keeps the undiscounted price because _commitBuyGemLookItem applies the daily discount
        // itself. Passing the already discounted cost would discount it twice.
        int baseCost = cost;
        Item item = UserDataService.GetItem(dressupObject.GetItemId());
		
		// trans is only the place reported to SpendCurrency. The statistics calls further down
		// still use the caller's tp, or CHALLENGE in a contest.
		TransactionPlace trans = tp;
		
		// The sale check comes first, so an item that is both on sale and today's new item is
		// reported as DAILY_DISCOUNT. Only the sale branch changes the price.
		if(UserDataService.IsDailyOnSaleItem(dressupObject))
		{
			cost = UserDataService.GetDailySpecialCost(dressupObject, cost);
			trans = TransactionPlace.DAILY_DISCOUNT;
		}
		else if(UserDataService.IsDailyItemForToday(dressupObject))
		{
			trans = TransactionPlace.DAILY_NEW_ITEM;
		}
		
		if (isGemItem)
		{
			if (UserDataService.CanSpendGem(cost))
			{
				// An item above the player's level is passed to _unlockOrBuy with the discounted
				// cost and a fixed DRESSUP place. An item at or below the player's level is bought
				// directly.
				if(dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel)
				{
					_unlockOrBuy(dressupObject, item, cost, isGemItem, isBulkBuy, tempCallback,TransactionPlace.DRESSUP);
				}
				else
				{
					// Receives baseCost. If GetDailySpecialCost turns 100 into 50, the balance
					// check above used 50, and the commit works 50 out again from 100.
					_commitBuyGemLookItem(dressupObject, isGemItem, baseCost, item, tempCallback, tp);
				}
				
			}
			else
			{
				// While a quest completion is pending, nothing is shown and the method returns
				// without calling the callback.
				if (_dressupManager != null && _dressupManager.PendingQuestComplete)
					return;
				
				GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_GEM, cost);
			}
		}
		else
		{
			if (UserDataService.CanSpendCoin(cost))
			{
				// Coins are deducted inside SpendCurrency. Everything below runs only in its
				// callback, and successs reports whether the spend went through.
				GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, cost, delegate(bool successs)
				{
					if (successs)
					{
						// The cast throws if dressupObject does not also implement
						// IUnlockableElement. The unlock is recorded before any logging.
						UserDataService.AddUserUnlockItem((IUnlockableElement)dressupObject);

                        // A missing Item record skips only the statistics. The unlock, the
                        // callback and the finish step still run.
                        if (item != null)
						{
							StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.look_item, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, item.ItemId, item.ItemName, 0, string.Empty);
							
							OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Look", UserDataService.UserData.UserLevel);

							OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("BuyLookItem", UserDataService.UserData.UserLevel, cost);
							OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyLook", dressupObject.GetName(), 1);
							
							
							// Contest reward items report under their own Tenjin event prefix and
							// use the object's item id. Every other item uses the looked-up Item's
							// ItemId.
							if(dressupObject is ContestRewardItem)
							{
								// The category display name is trimmed and passed through
								// RemoveWhitespace before it is appended to the event name.
								string catName = UserDataService.GetCategory(item.CategoryId).DisplayName;
								catName = catName.Trim();
								catName = catName.RemoveWhitespace();
								TenjinService.SendEvent("Buy_ContestItem_cash_" + catName, dressupObject.GetItemId());	
								
								// In a contest the UI statistic always uses CHALLENGE instead of
								// tp. The contest-specific statistic is sent only when a _contest
								// is set. The final false marks the spend as coins.
								if(IsContest)
								{
									GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE,catName,false);
									
									if(_contest!=null)
									{
										int contestId = _contest.ContestId;
										string contestType = _contest.ContestType;
										GameController.Instance.SendContestUnlockStatistics(contestType,contestId,catName,false);
									}
								}
								else
								{
									GameController.Instance.SendUIUnlockStatistics(tp,catName,false);
								}
							}
							else
							{
								string catName = UserDataService.GetCategory(item.CategoryId).DisplayName;
								catName = catName.Trim();
								catName = catName.RemoveWhitespace();
								TenjinService.SendEvent("Buy_Look_cash_" + catName, item.ItemId);	
								
								if(IsContest)
								{
									GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE,catName,false);
									
									if(_contest!=null)
									{
										int contestId = _contest.ContestId;
										string contestType = _contest.ContestType;
										GameController.Instance.SendContestUnlockStatistics(contestType,contestId,catName,false);
									}
								}
								else
								{
									GameController.Instance.SendUIUnlockStatistics(tp,catName,false);
								}
							}
							
							
	
                        }
					}

					// The callback runs on success and failure alike, and before
					// _onUnlockOrBuyFinish, so the caller sees the result before the unlock popup
					// appears.
					if (tempCallback != null)
                    {
                        tempCallback(successs);
                    }
                    _onUnlockOrBuyFinish(dressupObject, successs, isGemItem, cost);
				}, trans, false);
				
			}
			else
			{
				if (_dressupManager != null && _dressupManager.PendingQuestComplete)
					return;
				
                GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_COIN, cost);
			}			
		}
        
    }
	
	/// <summary>
	/// Performs the gem spend for an item the player's level already allows. cost arrives
	/// undiscounted and is replaced by the daily special price when one applies. That discounted
	/// value is what gets spent, logged and passed to the finish step.
	/// </summary>
	private void _commitBuyGemLookItem(IDressupObject dressupObject, bool isGemItem, int cost, Item item, Action<bool> callback = null, TransactionPlace tp = TransactionPlace.DRESSUP)
	{
		TransactionPlace trans = tp;
		
		if(UserDataService.IsDailyOnSaleItem(dressupObject))
		{
			cost = UserDataService.GetDailySpecialCost(dressupObject, cost);
			trans = TransactionPlace.DAILY_DISCOUNT;
		}
		else if(UserDataService.IsDailyItemForToday(dressupObject))
		{
			trans = TransactionPlace.DAILY_NEW_ITEM;
		}
		
		GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, delegate(bool success)
        {
            if (success)
            {
                UserDataService.AddUserUnlockItem((IUnlockableElement)dressupObject);



                if (item != null)
                {
                    StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.look_item, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, item.ItemId, item.ItemName, 0, string.Empty);
					// Contest reward items log under BuyContestItem names. Other items log as
					// BuyLook. Both pass true to the unlock statistics to mark a gem purchase.
					if(dressupObject is ContestRewardItem)
					{
						OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Contest_Item", UserDataService.UserData.UserLevel);
						OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyContestItem", UserDataService.UserData.UserLevel, cost);
						OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyContestItem", dressupObject.GetName(),1);
						
						string catName = UserDataService.GetCategory(item.CategoryId).DisplayName;
						
						catName = catName.Trim();
						catName = catName.RemoveWhitespace();
						TenjinService.SendEvent("Buy_ContestItem_gem_" + catName, dressupObject.GetItemId());	
						if(IsContest)
						{
							GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE,catName,true);
							if(_contest!=null)
							{
								int contestId = _contest.ContestId;
								string contestType = _contest.ContestType;
								GameController.Instance.SendContestUnlockStatistics(contestType,contestId,catName,true);
							}
						}
						else
						{
							GameController.Instance.SendUIUnlockStatistics(tp,catName,true);
						}

					}
					else
					{
                    OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Look", UserDataService.UserData.UserLevel);

                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyLookItem", UserDataService.UserData.UserLevel, cost);
                    OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyLook", dressupObject.GetName(),1);
					
					string catName = UserDataService.GetCategory(item.CategoryId).DisplayName;
					
					catName = catName.Trim();
					catName = catName.RemoveWhitespace();
					TenjinService.SendEvent("Buy_Look_gem_" + catName, item.ItemId);	
					if(IsContest)
					{
						GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE,catName,true);
						if(_contest!=null)
						{
							int contestId = _contest.ContestId;
							string contestType = _contest.ContestType;
							GameController.Instance.SendContestUnlockStatistics(contestType,contestId,catName,true);
						}
					}
					else
					{
						GameController.Instance.SendUIUnlockStatistics(tp,catName,true);
					}

					}					
                }
            }

			// As in the coin path, the callback receives the spend result whether or not it
			// succeeded, and before the popup logic runs.
			if (callback != null)
            {
                callback(success);
            }
			
			_onUnlockOrBuyFinish(dressupObject, success, isGemItem, cost);
			
		}, trans, false);
	}
	
	/// <summary>
	/// Clears ShowItemLockedPopup on every outcome. The list refresh and popup happen only after a
	/// successful spend and when no quest completion is pending.
	/// </summary>
	private void _onUnlockOrBuyFinish(IDressupObject dressupObject,bool success,bool isGemItem,int cost)
	{
        ShowItemLockedPopup = false;

        if (success)
        {
			if(_dressupManager!=null && _dressupManager.PendingQuestComplete)
				return;
			
            _refreshAfterBuyOrUnlocked(dressupObject);
		
            // The locked-item reference is dropped once the item is owned, so the locked state no
            // longer points at it.
            if (LockedItemDressupObject != null)
            {
                LockedItemDressupObject = null;
            }
            // The flag stays true until the popup's close delegate clears it.
            ShowingUnlockDressupItemPopup = true;
            // show popup
            GameController.Instance.ShowUnlockDressupItemPopup(dressupObject, delegate
            {	
                ShowingUnlockDressupItemPopup = false;
				
                bool showingGemReward = false;
				
				// The gem reward ticket is tried only for gem purchases. A pending popup queue is
				// opened only if no ticket view was shown, so two popups do not stack.
				if (isGemItem)
				{
					showingGemReward = GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
				}
				
                if(!showingGemReward && GameController.Instance.QueuePopupService.QueueCount>0)
				{
                     Debug.Log("queue count > 0 ");
                    StateService.Instance.GoToPopupState();
				}

                // Selecting the item waits until the popup closes. _cancelCurrentPreview below
                // runs right after the popup is requested, not after it closes.
                OnSelected(dressupObject); 
            });
		
			_cancelCurrentPreview(true);
        }		
	}
	
	/// <summary>
	/// Matches by reference, since == on an interface type compares references. An object whose
	/// element is not among the pooled DressupObjectList entries gets no list update.
	/// </summary>
	private void _refreshAfterBuyOrUnlocked(IDressupObject dressupObject)
	{
		_hideUnlockWithGemsButton();
		
        DressupElementViewModel dressupInList = DressupObjectList.Where(x => x.DressupObject == dressupObject).FirstOrDefault();
        if(dressupInList!=null)
        {
			dressupInList.ShowUnlockButton = false;
			
			// Refreshes with a 0.01 delay, then executes the element's select command so the newly
			// owned item is applied.
			dressupInList.Refresh(0.01f);
			
			dressupInList.SelectProductCommand.Execute(null);
		}
	}
    #endregion

    #region Design
	/// <summary>
	/// Sends the statistics, analytics and Tenjin events for a designed product. Gem and coin
	/// designs differ only in transaction type, economy event and Tenjin prefix. Nothing is sent
	/// when the product's Item is not found.
	/// </summary>
	public void _sendDesignLog(Product product, int cost, bool IsGem, TransactionPlace tp = TransactionPlace.DRESSUP)
    {
		Item item = UserDataService.GetItem(product.GetItemId());
		if(item!=null)
		{
			string catName = UserDataService.GetCategory(item.CategoryId).DisplayName;
			catName = catName.Trim();
			catName = catName.RemoveWhitespace();
			
			if(IsGem)
			{
				StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, product.ProductId, product.Name, 0, "dressup");
				
				OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Design", UserDataService.UserData.UserLevel);
				OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Design", UserDataService.UserData.UserLevel, cost);
				OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", product.Name,1);
				
				TenjinService.SendEvent("Buy_Product_gem_" + catName, product.ProductId);	
			}
			else
			{
				StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, product.ProductId, product.Name, 0, "dressup");
				
				OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Design", UserDataService.UserData.UserLevel);
				OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("Design", UserDataService.UserData.UserLevel, cost);
				OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", product.Name,1);
				
				TenjinService.SendEvent("Buy_Product_cash_" + catName, product.ProductId);	
			}
			
			// Uses the same routing as the buy path: CHALLENGE plus contest statistics inside a
			// contest, otherwise the caller's tp.
			if(IsContest)
			{
				 GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE,catName,IsGem);
				 if(_contest!=null)
				{
					int contestId = _contest.ContestId;
					string contestType = _contest.ContestType;
					GameController.Instance.SendContestUnlockStatistics(contestType,contestId,catName,IsGem);
				}
			}
			else
			{
				GameController.Instance.SendUIUnlockStatistics(tp,catName,IsGem);
			}
		}
    }
    /// <summary>
    /// A product with any positive GemDesignCost is designed with gems. Otherwise its DesignCost in
    /// coins is used. Both prices go through getDesignCost with the current VIP level before the
    /// daily-sale discount is applied.
    /// </summary>
    public void Design(Product product, Action<bool> callBack = null, TransactionPlace tp = TransactionPlace.DRESSUP)
    {
        bool isGemCost = product.GemDesignCost > 0;
		int cost = !isGemCost?UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, product.DesignCost):UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, product.GemDesignCost);
		
		TransactionPlace trans = tp;
		
		if(UserDataService.IsDailyOnSaleItem(product))
		{
			cost = UserDataService.GetDailySpecialCost(product, cost);
			trans = TransactionPlace.DAILY_DISCOUNT;
		}
		else if(UserDataService.IsDailyItemForToday(product))
		{
			trans = TransactionPlace.DAILY_NEW_ITEM;
		}

        // No balance check is made here. Whether the spend succeeded arrives only through the
        // SpendCurrency callback.
        ShowItemLockedPopup = false;
        if (isGemCost)
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, delegate(bool success)
			{
				if (success)
				{
					// The design is recorded and its UI updated before logging. The log receives
					// the discounted cost and the caller's tp, not trans.
					_onDesignSuccess(product);
                    _sendDesignLog(product, cost, isGemCost, tp);
                }

                if (callBack != null)
                {
                    callBack(success);
                }
			}, trans, false);
        }
        else
        {
			GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, cost, delegate(bool success)
			{
				if (success)
				{
					_onDesignSuccess(product);
                    _sendDesignLog(product, cost, isGemCost, tp);
                }
				if (callBack != null)
				{
					callBack(success);
				}
				}, trans, false);
        }
    }
	
    /// <summary>
    /// Records the design in user data and quest progress before the pending-quest check. A design
    /// made while a quest completion is pending still counts, but it gets no list refresh or popup.
    /// </summary>
    private void _onDesignSuccess(Product product)
    {
        UserDataService.DesignProduct(product);
        GameController.Instance.QuestService.DesignProduct(product);
		
		Item item = UserDataService.GetItem(product.ItemId);
		string catname = product.Name;
		
		if(_dressupManager!=null && _dressupManager.PendingQuestComplete)
			return;
		
        // Unlike the buy path, the element is only refreshed and its select command is not
        // executed. Selection happens through OnSelected when the popup closes.
        DressupElementViewModel dressupInList = DressupObjectList.Where(x => x.DressupObject == product).FirstOrDefault();
        if(dressupInList!=null)
        {
			dressupInList.ShowUnlockButton = false;
			
			dressupInList.Refresh(0.01f);
		}			
		
		
		if (LockedItemDressupObject != null)
        {
            LockedItemDressupObject = null;
        }
		
		
		
		
        ShowingUnlockDressupItemPopup = true;
        // show popup
		
		
		
        GameController.Instance.ShowUnlockDressupItemPopup(product, delegate { 
			
			ShowingUnlockDressupItemPopup = false;
				
            bool showingGemReward = false;
			
			// check for gem reward
            if(product.GemDesignCost > 0)
			{
				showingGemReward = GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
			}
			
            if(!showingGemReward && GameController.Instance.QueuePopupService.QueueCount>0)
			{
                StateService.Instance.GoToPopupState();
            }

		     OnSelected(product);  
		});
    }
	#endregion

	#region Other
	/// <summary>
	/// Maps an object's runtime type to a statistics target type. The checks run in order, and any
	/// type not listed falls through to product.
	/// </summary>
	private StatisticsService.PlayerActionTargetType _getPlayerActionTargetType(IDressupObject dressupObject)
	{
		if(dressupObject is Pose)
		{
			return StatisticsService.PlayerActionTargetType.pose;
		}
		else if(dressupObject is YouCustomization)
		{
			return StatisticsService.PlayerActionTargetType.you_customization;
		}
		else if(dressupObject is ContestRewardItem)
		{
			return StatisticsService.PlayerActionTargetType.contest_reward_item;
		}
		else
		{
			return StatisticsService.PlayerActionTargetType.product;
		}		
	}
	#endregion
	
    #region virtual scroll
	
	/// <summary>
	/// Raises a change notification on every set, even when the value is unchanged, so a binding
	/// can scroll to the same index again.
	/// </summary>
	public int SetContentIndex 
	{ 
		get
		{
			return _SetContentIndex;
		}
		set 
		{ 
			_SetContentIndex = value; 
			RaisePropertyChanged(() => SetContentIndex);
		} 
	}
	
	public int StartIndex 
	{ 
		get
		{
			return _startIndex;
		}
		set 
		{ 
			_startIndex = value; 
			RaisePropertyChanged(() => StartIndex);
		} 
	}
	
	public int ContentLength 
	{ 
		get
		{
			return _ContentLength;
		}		
		set 
		{ 
			_ContentLength = value; 
			RaisePropertyChanged(() => ContentLength);
		} 
	}
	
	/// <summary>
	/// Maps a recycled list slot (wrapIndex) to a data position (realIndex) and rebinds that slot.
	/// It does nothing while DressupObjects is null.
	/// </summary>
	public void OnInitItem(int wrapIndex, int realIndex, float delay)
	{
		if(DressupObjects!=null)
		{
			DressupElementViewModel listitem = DressupObjectList[wrapIndex];
			IDressupObject target = DressupObjects[realIndex];
			listitem.UpdateElement(target, delay);
		}
	}
	
	/// <summary>
	/// Rebinds slot i to object i with a staggered delay, for example 0.5 + 10 × 0.015 = 0.65 for
	/// slot 10. This assumes DressupObjects has at least as many entries as the pooled list.
	/// </summary>
	public void ReInitAllItems()
	{
		for(int i=0; i < DressupObjectList.Count; i++)
		{
			OnInitItem(i, i, 0.5f+i*0.015f);
			
		}
		
		this.ContentLength = DressupObjects.Count;	
	}
	
	/// <summary>
	/// Aligns the start index to a four-item row. It also pulls jumps near the end back, so that
	/// half the pool still has items to show.
	/// </summary>
	public void jumpTo(int index)
	{
		this.ContentLength = DressupObjects.Count;	
		
		int numberOfItemsPerRow = 4;
		
		// The backing field is reset without a notification. The StartIndex setter below raises
		// the notification.
		_startIndex=0;
		
		// With 50 objects and a pool of 20, index 45 leaves 5, which is less than 10, so index
		// becomes 40. Index 13 leaves 37 and is unchanged.
		if(ContentLength-index < DressupObjectList.Count/2)
		{
			index = ContentLength - DressupObjectList.Count/2;
		}
		
		// Both branches give the same row start for multiples of four. Index 13 becomes (13 / 4) ×
		// 4 = 12, using integer division.
		if(index%numberOfItemsPerRow==0)
		{
			StartIndex = index;
		}
		else
		{
			StartIndex = (index/numberOfItemsPerRow)*numberOfItemsPerRow;
		}
		
		SetContentIndex = StartIndex;
	}
	#endregion
	
	private void _refreshMiscUI()
	{
		RaisePropertyChanged(() => ShowNoExtraAssetWornLabel);
		RaisePropertyChanged(() => NoItemsOnScreenText);
	}
	
	/// <summary>
	/// Recomputes IsLocked and LockText for every category tab. The requirement dictionary is
	/// fetched once, then overwritten per category from live Category data.
	/// </summary>
	private void _updateCategoryLock()
	{
		if(_productCategoryLevelReqDict is null)
        {
            _productCategoryLevelReqDict = UserDataService.GetProductCategoryMinLevelRequirementDict();
        }

        foreach (ElementViewModel elementVm in CategoryList)
        {
            int categoryId = elementVm.Index;

            // Id 0 is the "All" tab and is never locked.
            if (categoryId == 0) // "All" category
            {
                elementVm.IsLocked = false;
            }
            else
            {
                Category cat = UserDataService.GetCategory(categoryId);
                if (cat != null)
                {
                    // A positive DressupUnlockLevel takes precedence. When it is zero or below,
                    // the category's general UnlockLevel is used.
                    _productCategoryLevelReqDict[categoryId] = cat.DressupUnlockLevel <= 0 ? cat.UnlockLevel : cat.DressupUnlockLevel;
                }

                // 70 applies only when neither the Category nor the dictionary gives a
                // requirement.
                int unlockLevel = 70;
                if (_productCategoryLevelReqDict.ContainsKey(categoryId))
                {
                    unlockLevel = _productCategoryLevelReqDict[categoryId];
                }

                // Owning any item in the category also unlocks it. With a requirement of 12, a
                // level-10 player who owns nothing there sees "Lv. 12".
                if (UserDataService.UserData.UserLevel >= unlockLevel)
                {
                    elementVm.IsLocked = false;
                }
                else if (UserDataService.HasUnlockedItemInCategory(elementVm.Index))
                {
                    elementVm.IsLocked = false;
                }
                else
                {
                    elementVm.IsLocked = true;
                    elementVm.LockText = string.Format("Lv. {0}", unlockLevel);
                }
            }
        }
	}
	#region BrandStrip
	/// <summary>
	/// Scrolls to the first brand whose Index equals brandId. An unknown id only logs an error.
	/// </summary>
	public void jumpToBrand(int brandId)
	{
        ElementViewModel brand = null;

        foreach(var element in BrandList)
		{
			if(element.Index == brandId)
			{
				brand = element;
				break;
			}
		}
		
		if(brand!=null)
		{
			brand.Scroll();
		}	
		else
		{
			Debug.LogError("brandId for Scroll not found :"+brandId);
		}			
	}
	
	/// <summary>
	/// Same search as jumpToBrand, but a null list or an unknown id returns silently.
	/// </summary>
	public void jumpToCategory(int categoryId)
	{
		ElementViewModel category = null;

        if (CategoryList is null)
		{
			return;
		}

        foreach(var element in CategoryList)
		{
			if(element.Index == categoryId)
			{
				category = element;
				break;
			}
		}
		
		if(category!=null)
		{
			category.Scroll();
		}
	}
	#endregion
	
	#region minimumreset
    public int MinSwipeValue
    {
        get
        {
            return _minSwipeValue;
        }
        set
        {
            _minSwipeValue = value;
            RaisePropertyChanged(() => MinSwipeValue);
        }
    }
	#endregion
	
    #region contest Snapshot
    public string ContestBgTexture
    {
        get { return _contestBgTexture; }
        set
        {
            _contestBgTexture = value;
            RaisePropertyChanged(() => ContestBgTexture);
        }
    }

    public string SnapshotBgTexture
    {
        get { return _snapshotBgTexture; }
        set
        {
            _snapshotBgTexture = value;
            RaisePropertyChanged(() => SnapshotBgTexture);
        }
    }

    public Texture2D SnapshotTex
    {
        get { return _snapshotTex; }
        set
        {
            _snapshotTex = value;
            RaisePropertyChanged(() => SnapshotTex);
        }
    }

    public bool ForShareClub
    {
        get { return _forShareClub; }
		set
		{
			_forShareClub = value;
			RaisePropertyChanged(() => ForShareClub);
		}
    }

    public int ContestSubmissionCost
    {

        get { return _contestSubmissionCost; }
        set
        {
            _contestSubmissionCost = value;
            RaisePropertyChanged(() => ContestSubmissionCost);
        }
    }

    public bool ShowLoading
    {
        get { return _showLoading; }
        set
        {
            _showLoading = value;
            RaisePropertyChanged(() => ShowLoading);
        }
    }

    /// <summary>
    /// Built once and cached. It encodes the current SnapshotTex as PNG, so SnapshotTex must be
    /// set. On success it shows the submitted alert but does not run DoneCommand.
    /// </summary>
    public ICommand ContestCheatSubmitCommand
    {
        get
        {
            if (_contestCheatSubmitCommand == null)
            {
                _contestCheatSubmitCommand = new MvxCommand(() =>
                {
                    ShowLoading = true;
                    GameController.Instance.ContestService.CheatSubmitSnapshot(_contest, SnapshotTex.EncodeToPNG(),
                        (success, errorCode) =>
                        {
                            ShowLoading = false;
                            if (success)
                            {
                                ShowAlert(AlertFactory.CreateContestSubmitedAlert(GameController.Instance.ContestService.GetContestEnterRemainingTime(_contest), GameController.Instance.ContestService.GetContestVotingHours(_contest)));
                            }
                            else
                            {
                                ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                                {
                                });
                            }
                        });
                });
            }
            return _contestCheatSubmitCommand;
        }
    }

    /// <summary>
    /// Built once and cached. It checks, in order, for a contest, enough keys for ReqKey, and a
    /// snapshot. Each failed check returns before any loading state or network call.
    /// </summary>
    public ICommand ContestSubmitCommand
    {
        get
        {
            if (_contestSubmitCommand == null)
            {
                _contestSubmitCommand = new MvxCommand(() =>
                {
                    if (_contest == null)
                    {
                        return;
                    }

                    // enough key?
                    if (!UserDataService.CanSpendKey(_contest.ReqKey))
                    {
                        ShowAlert(AlertFactory.CreateContestKeyNotEnoughAlert());
                        return;
                    }

                    if (SnapshotTex == null)
                    {
                        // alert: snapshot failed
                        ShowAlert(AlertFactory.CreateContestNoSnapShotAlert());
                        return;
                    }

                    ShowLoading = true;
                    ShowSubmitYesNoPanel = false;
                    // The quest service is told about the entry before the upload result is known,
                    // so it runs whether or not the submission succeeds.
                    GameController.Instance.QuestService.EnterContest(_contest);
                    GameController.Instance.ContestService.SubmitSnapshot(_contest, SnapshotTex, true,
                      (success, errorCode) =>
                      {
                          // The gallery copy is encoded here, ahead of RemoveSnapshotTex, on
                          // success and failure alike.
                          GameController.Instance.ContestService.SaveToGallery(_contest, SnapshotTex.EncodeToJPG());

						  RemoveSnapshotTex();
						  
                          ShowLoading = false;
                          if (success)
                          {
                              UserDataService.UserStatLogger.TotalShowsEntered++;

                              // seenTime subtracts the current game time from the contest's
                              // first-view game time. remainTime counts seconds from
                              // UnbiasedTime's UTC now to EndTime. showTotalTime counts seconds
                              // across the whole contest, for example 86400 for a one-day contest.
                              int seenTime = _contest.FirstViewGameTime - (int)UserDataService.UserData.GameTime;
                              int remainTime = (int)(_contest.EndTime - UnbiasedTime.Instance.Now(true).ToUniversalTime()).TotalSeconds;
                              int showTotalTime = (int)(_contest.EndTime - _contest.StartTime).TotalSeconds;
                              // DoneCommand runs only when the player dismisses the submitted
                              // alert.
                              ShowAlert(AlertFactory.CreateContestSubmitedAlert(GameController.Instance.ContestService.GetContestEnterRemainingTime(_contest), GameController.Instance.ContestService.GetContestVotingHours(_contest)), () =>
                              {
                                  DoneCommand.Execute(null);
                              });
                              // The stored contest count is refreshed from the service after a
                              // successful entry.
                              UserDataService.UserData.UserContestCount = GameController.Instance.ContestService.GetCanEnterCount();
                              StatisticsService.LogEnterShow(seenTime, remainTime, showTotalTime);

                              // Only the first matching check sends a Tenjin event, so a daily
                              // contest whose type is sn_fashion is reported as a fashion
                              // submission.
                              if (_contest.ContestType == "sn_fashion")
                              {
                                  TenjinService.SendEvent("Submit_Fashion_Challenge", _contest.ContestId);
                              }
                              else if (_contest.ContestType == "sn_makeup")
                              {
                                  TenjinService.SendEvent("Submit_Makeup_Challenge", _contest.ContestId);
                              }
                              else if (_contest.IsDailyContest)
                              {
                                  TenjinService.SendEvent("Submit_Daily_Challenge", _contest.ContestId);
                              }

                              OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Enter_Fashion_Challange", UserDataService.UserData.UserLevel);
                              OmgGoogleAnalyticsService.Instance.LogRetentionModel("Entered_Fashion_Challange");
                              OmgGoogleAnalyticsService.Instance.LogEventLevel("Entered_Fashion_Challange", "Challange_" + _contest.ContestId + "_" + _contest.Title);
                              OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Enter_Fashion", _contest.Title, 1);

                          }
                          else
                          {
                              // Error codes 0, -1 and -2 each get their own alert. Any other code
                              // shows the network alert and is also logged to analytics with the
                              // code.
                              if (errorCode == 0)
                              {
                                  ShowAlert(AlertFactory.CreateContestTimeoverAlert(), () =>
                                  {
                                  });
                              }
                              else if (errorCode == -1)
                              {
                                  ShowAlert(AlertFactory.CreateContestKeyNotEnoughAlert(), () =>
                                  {
                                  });
                              }
                              else if (errorCode == -2)
                              {
                                  ShowAlert(AlertFactory.CreateContestServerExpectionAlert(), () =>
                                  {
                                  });
                              }
                              else
                              {
                                  ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                                  {
                                  });
                                  OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("SubmitionNetworkProblem", errorCode);
                              }
                          }
                      }
                    );

                });
            }
            return _contestSubmitCommand;
        }
    }

    /// <summary>
    /// Built once. It sets the confirmation message and opens the yes/no panel, which
    /// ContestSubmitCommand closes when submission starts.
    /// </summary>
    public ICommand ShowSubmitPanelCommand
    {
        get
        {
            if (_showSubmitPanelCommand == null)
            {
                _showSubmitPanelCommand = new MvxCommand(() =>
                {
                    ContestSubmitMessage = "Ready to submit your final entry";
                    ShowSubmitYesNoPanel = true;
                });
            }
            return _showSubmitPanelCommand;
        }
    }
    #endregion
}
