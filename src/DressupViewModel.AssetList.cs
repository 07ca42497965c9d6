/*
 * Builds the dress-up screen's filter lists and its pool of cell view models, and drives the
 * countdown panel shown for items still on cooldown. SetDefaultDressupObjects reads
 * _dressupObjects and fills the FilterBrandList, FilterCategoryList, FilterColorDict,
 * FilterFeatureDict and FilterTattooList properties from the objects the player can see.
 * SetAssetList grows or trims _dressupObjectList to match the object count. Each cell is built
 * with a callback into openCountdownTimerPanel, which sets the panel text and positions.
 * RefreshDressupTimerCommand spends gems to reset the cooldown, and CloseCountdownPanelCommand
 * clears the shared panel state.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
	/// <summary>
	/// Rebuilds every filter list from scratch on each call, so filters from an earlier object set
	/// never carry over. The two flags only gate brand and category collection; color, feature and
	/// tattoo lists are always built.
	/// </summary>
	private void SetDefaultDressupObjects(bool haveCategory, bool haveBrand, bool showVipItems = false)
	{
		#region FilterData

		//Copy default dress up objectst to filter out unavailable ones
		defaultDressupObjects = new List<IDressupObject>();
		// defaultDressupObjects is a shallow copy: a new list holding the same object references.
		foreach(IDressupObject dobj in _dressupObjects)
		{
			defaultDressupObjects.Add(dobj);
		}

		List<IDressupObject> tmpList = new List<IDressupObject>();				
		//Only filter our presented dress up objects
		foreach(IDressupObject dobj in defaultDressupObjects)
		{
			// Unlocked objects are always kept. A locked object is kept only while its unlock
			// level is at or below the fashion hide level and it is not marked hidden, so locked
			// previews above that level never feed the filters.
			if(!UserDataService.IsLocked(dobj))
			{
				tmpList.Add(dobj);	
			}
			else
			{
				if(dobj.GetUnlockLevel() <=UserDataService.GetFashionHideLevel() && !dobj.IsHidden)
					tmpList.Add(dobj);	
			}
		}


			
		//Check if Dressup object has brand
		Dictionary<int, bool> brandMap = new Dictionary<int, bool>();
		
		//Check if Dressup object has category
		Dictionary<int, bool> categoryMap = new Dictionary<int, bool>();

		//Check if Dressup object has color tags
		Dictionary<int, string> colorMap = new Dictionary<int, string>();
		
		//Check if Dressup object has feature tags
		Dictionary<int, string> appearanceMap = new Dictionary<int, string>();
		
		FilterTattooList = new List<string>();
		
		//Retrieve Brand Category and Color tags of this contest
		foreach(IDressupObject dobj in tmpList)
		{
			// Categories 19 and 74 are added as soon as any Pose or any Expression object appears,
			// because those objects may have no matching Item to supply a category.
			if(haveCategory)
			{
				if(!categoryMap.ContainsKey(19) &&
				   dobj.UnlockType == UnlockTypeEnum.Pose)
				{
					categoryMap.Add(19, true);
				}
				else if(!categoryMap.ContainsKey(74) &&
					dobj.UnlockType == UnlockTypeEnum.Expression)
				{
					categoryMap.Add(74, true);
				}
			}
				
			// Objects with no Item record add nothing beyond the Pose/Expression categories above.
			Item item = UserDataService.GetItem(dobj.GetItemId());
			if(item != null)
			{				
				int brandId = item.BrandId;
				int categoryId = item.CategoryId;

				//Add list of brands
				if(haveBrand)
				{
					// Brand id 0 is skipped, so items with that brand id add no entry to the brand
					// filter.
					if(!brandMap.ContainsKey(brandId) && brandId != 0)
					{
						brandMap.Add(brandId, true);
					}
				}
				
				//Add list of categories
				if(haveCategory)
				{
					// A category equal to its own parent is left out. For example, an item with
					// CategoryId 12 and ParentCategoryId 12 adds nothing, while CategoryId 15
					// under parent 12 adds 15.
					if(!categoryMap.ContainsKey(categoryId) && categoryId != item.ParentCategoryId)
					{
						categoryMap.Add(categoryId, true);
					}
				}
				
				//Tattoo Customization					
				if(categoryId == 47)
				{
					// Only category 47 items are checked for a YouCustomization record, and each
					// distinct non-empty TattooUILabel is added once, in first-seen order.
					YouCustomization yc = UserDataService.GetYouCustomizationByItemId(item.ItemId);
					if(yc != null)
					{
						//Retriev tattoo map
						if(!string.IsNullOrEmpty(yc.TattooUILabel) && !FilterTattooList.Contains(yc.TattooUILabel))
						{
							FilterTattooList.Add(yc.TattooUILabel);
						}
					}
				}
				
				//add list of color tags				
				int colorTagId1 = item.ColorTagId1;
				int colorTagId2 = item.ColorTagId2;
				int colorTagId3 = item.ColorTagId3;
							
				// Each of the three color tag slots is checked on its own; 0 means an empty slot,
				// and a repeated id keeps the name looked up when it was first seen.
				if(!colorMap.ContainsKey(colorTagId1) && colorTagId1!=0)
				{
					colorMap.Add(colorTagId1,UserDataService.GetColorTagNamesWithoutSymbol(colorTagId1));
				}
				if(!colorMap.ContainsKey(colorTagId2) && colorTagId2!=0)
				{
					colorMap.Add(colorTagId2,UserDataService.GetColorTagNamesWithoutSymbol(colorTagId2));
				}
				if(!colorMap.ContainsKey(colorTagId3) && colorTagId3!=0)
				{
					colorMap.Add(colorTagId3,UserDataService.GetColorTagNamesWithoutSymbol(colorTagId3));
				}	
								
				//add list of feature tags				
				int featureTagId1 = item.FeatureTagId1;
				int featureTagId2 = item.FeatureTagId2;
				int featureTagId3 = item.FeatureTagId3;
				int featureTagId4 = item.FeatureTagId4;
				int featureTagId5 = item.FeatureTagId5;
				int featureTagId6 = item.FeatureTagId6;
				
				
				// The six feature tag slots follow the same rule as the color slots: 0 is skipped
				// and the first-seen name is kept for a duplicate id.
				if(!appearanceMap.ContainsKey(featureTagId1) && featureTagId1!=0)
				{
					appearanceMap.Add(featureTagId1,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId1));
				}
				if(!appearanceMap.ContainsKey(featureTagId2) && featureTagId2!=0)
				{
					appearanceMap.Add(featureTagId2,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId2));
				}
				if(!appearanceMap.ContainsKey(featureTagId3) && featureTagId3!=0)
				{
					appearanceMap.Add(featureTagId3,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId3));
				}
				if(!appearanceMap.ContainsKey(featureTagId4) && featureTagId4!=0)
				{
					appearanceMap.Add(featureTagId4,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId4));
				}			
				if(!appearanceMap.ContainsKey(featureTagId5) && featureTagId5!=0)
				{
					appearanceMap.Add(featureTagId5,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId5));
				}
				if(!appearanceMap.ContainsKey(featureTagId6) && featureTagId6!=0)
				{
					appearanceMap.Add(featureTagId6,UserDataService.GetFeatureTagNamesWithoutSymbol(featureTagId6));
				}
			}
		}
		
		
		
			
		//Sort brand and category lists numerically
		var keys =  brandMap.Keys.ToList();
		
		// Brand and category ids are sorted by id value, not by name.
		FilterBrandList =  keys.OrderBy(x => x).ToList();

		var ckeys =  categoryMap.Keys.ToList();
		FilterCategoryList = ckeys.OrderBy(x => x).ToList();

		// Colors are ordered by display name, then copied into a new dictionary in that order.
		FilterColorDict =  colorMap.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

		//Alwasy put hair color and length at the top
		Dictionary<int, string> HairColorAndLength = appearanceMap.Where(x => x.Key == 116 || x.Key == 118).ToDictionary(x => x.Key, x => x.Value);
		// The two groups split appearanceMap into disjoint key sets, so the ToDictionary below
		// cannot hit a duplicate key. Example: {3:"Curly", 116:"H", 9:"Bangs"} becomes 116 first,
		// then 9 ("Bangs") and 3 ("Curly").
		Dictionary<int, string> Appearances = appearanceMap.Where(x => !(x.Key == 116 || x.Key == 118)).OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

		FilterFeatureDict = HairColorAndLength.Concat(Appearances).ToDictionary(x => x.Key, x => x.Value);

		#endregion
	}

	/// <summary>
	/// Keeps existing cells and only adds or removes at the end, so each remaining cell keeps its
	/// index.
	/// </summary>
	private void SetAssetList()
	{
		#region SetArray

		// Worked example: 30 objects with ContainerMaxSize 20 gives 20 cells; a list holding 25
		// loses its last 5, and a list holding 12 gains cells for indexes 12 to 19.
		int numberOfCells = Math.Min(_dressupObjects.Count, ContainerMaxSize);

		if(DressupObjectList == null || numberOfCells != _dressupObjectList.Count)
		{
			if(numberOfCells<_dressupObjectList.Count)
			{
				do
				{

					_dressupObjectList.RemoveAt(_dressupObjectList.Count-1);
				} while(_dressupObjectList.Count>numberOfCells);
			}
			else
			{
				for(int i = _dressupObjectList.Count; i < numberOfCells; i++)
				{
					_dressupObjectList.Add(CreateDressupElementViewMode(i));
				}
			}
		}
		
		// Raised even when the cell count did not change, so the view refreshes its content in
		// every case.
		RaisePropertyChanged(() => TriggerContentChanged);

		#endregion
	}

	/// <summary>
	/// Unlike SetAssetList, this discards every existing cell and builds count new ones with
	/// indexes 0 to count - 1.
	/// </summary>
	public void CreateDressupElementViewModelList(int count)
	{
		DressupObjectList.Clear();

		for (var i = 0; i < count; i++)
		{
			_dressupObjectList.Add(CreateDressupElementViewMode(i));
		}

	}
		
	/// <summary>
	/// The fourth constructor argument is a callback that a cell invokes with itself and its screen
	/// positions to open the shared countdown panel.
	/// </summary>
	public DressupElementViewModel CreateDressupElementViewMode(int index)
	{
		return new DressupElementViewModel(index, UserDataService, this, null, 
			(currentPevm, ElementLocalPosition, ForRightArrowGlobalPosition, ForLeftArrowGlobalPosition) => 
				{
					openCountdownTimerPanel(currentPevm, ElementLocalPosition, ForRightArrowGlobalPosition, ForLeftArrowGlobalPosition);
				});
	}

	/// <summary>
	/// These panel properties raise a change notification on every set, even when the value is the
	/// same.
	/// </summary>
	public DressupElementViewModel CurrentCountdownDressupElementViewModel 
	{ 
		get { return _CurrentCountdownDressupElementViewModel; }
		set 
		{ 
			_CurrentCountdownDressupElementViewModel = value;
			RaisePropertyChanged(() => CurrentCountdownDressupElementViewModel);
		}
	}
	
	public Vector3 DressupElementLocalPosition 
	{ 
		get { return _dressupElementLocalPosition; }
		set 
		{ 
			_dressupElementLocalPosition = value;
			RaisePropertyChanged(() => DressupElementLocalPosition);
		}
	}
	
	public Vector3 ForRightArrowGlobalPosition 
	{ 
		get { return _ForRightArrowGlobalPosition; }
		set 
		{ 
			_ForRightArrowGlobalPosition = value;
			RaisePropertyChanged(() => ForRightArrowGlobalPosition);
		}
	}
	
	public Vector3 ForLeftArrowGlobalPosition 
	{ 
		get { return _ForLeftArrowGlobalPosition; }
		set 
		{ 
			_ForLeftArrowGlobalPosition = value;
			RaisePropertyChanged(() => ForLeftArrowGlobalPosition);
		}
	}

	public string RemainingTimeText
	{
		get { return _remainingTimeText; }
		set 
		{ 
			_remainingTimeText = value;
			RaisePropertyChanged(() => RemainingTimeText);
		}
	}

	public ICommand RefreshDressupTimerCommand
	{
		get
		{
			// The command is created on first access and reused afterwards.
			return _RefreshDressupTimerCommand ?? (_RefreshDressupTimerCommand = new MvxCommand(() => 
		    {
				if(CurrentCountdownDressupElementViewModel != null)
				{
					string unlockType;
					var dresupElementObj = CurrentCountdownDressupElementViewModel.DressupObject;
					if(dresupElementObj != null)
					{
						// Pose and Expression objects are looked up under their own unlock type;
						// every other object is looked up as an Item, using its item id.
						if(dresupElementObj.UnlockType == UnlockTypeEnum.Pose ||
						   dresupElementObj.UnlockType == UnlockTypeEnum.Expression)
						{
							unlockType = UserUnlockItem.GetUnlockType(dresupElementObj.UnlockType);
						}
						else
						{
							unlockType = UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item);
						}
					
					var element = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(unlockType, 
							CurrentCountdownDressupElementViewModel.DressupObject.GetItemId());
						if (element != null) 
						{
							// DressupPlaySwipeRightAnimationId is passed as the gem amount.
							// Nothing changes unless the spend reports success.
							GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, DressupPlaySwipeRightAnimationId, (success) => 
							{
								if (success)
								{
									element.ResetSubmitedGameTime();
									GameController.Instance.SoundService.PlaySoundEffect("Order", false);	
									// Checked again because the success callback may run after the
									// panel was closed, which sets this property to null.
									if(CurrentCountdownDressupElementViewModel != null)
									{
										CurrentCountdownDressupElementViewModel.Refresh(0.01f);
									}

									GameController.Instance.ContestRequirementService.OnStaffDressupChanged();
									// Closing last hides the panel and clears the current cell,
									// after the refresh and the contest notification have both
									// used it.
									CloseCountdownPanelCommand.Execute(null);
									
									GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
								}
							}, TransactionPlace.REFRESH_USED_ITEM, false);
						}
					}
				}
			}));
		}	
	}

	public bool ShowCountdownPanel
	{
		get { return _showCountdownPanel; }
		set 
		{ 
			_showCountdownPanel = value;
			RaisePropertyChanged(() => ShowCountdownPanel);
		}
	}
		
	public ICommand CloseCountdownPanelCommand
	{
		get
		{
			return _CloseCountdownPanelCommand ?? (_CloseCountdownPanelCommand = new MvxCommand(() => 
		    {
				ShowCountdownPanel = false;
				CurrentCountdownDressupElementViewModel = null;
			}));
		}	
	}

	public void openCountdownTimerPanel(DressupElementViewModel pevm,
	                                    Vector3 elementLocalPosition,
	                                    Vector3 forRightArrowGlobalPosition,
	                                    Vector3 forLeftArrowGlobalPosition)
	{
		// The cell is stored before the lookup, so it stays current even when no unlock record is
		// found and the panel is not shown.
		CurrentCountdownDressupElementViewModel = pevm;

		if(CurrentCountdownDressupElementViewModel != null)
		{
			// This lookup always uses the Item unlock type and the object's item id.
			var element = UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), 
			                                                          CurrentCountdownDressupElementViewModel.DressupObject.GetItemId());
			if(element != null)
			{
				TimeSpan diff = GameController.Instance.ContestService.DressupObjectTimeRemaining(element);
				// Worked examples: 2 days 5 hours shows "2d5h", 3 hours 12 minutes shows "3h12m",
				// and 45 minutes 30 seconds shows "45m30s".
				if(diff.TotalDays >= 1)
				{
					RemainingTimeText = diff.Days + "d" + diff.Hours + "h";
				}
				else if(diff.TotalMinutes > 60)
				{
					RemainingTimeText = diff.Hours + "h" + diff.Minutes + "m";
				}
				else
				{
					RemainingTimeText = diff.Minutes + "m" + diff.Seconds+"s";
				}	

				
				
				// Positions are set before ShowCountdownPanel becomes true, so the view has them
				// when the panel appears.
				DressupElementLocalPosition = elementLocalPosition;
				ForRightArrowGlobalPosition = forRightArrowGlobalPosition;
				ForLeftArrowGlobalPosition = forLeftArrowGlobalPosition;
				ShowCountdownPanel = true;
			}
		}
	}

	/// <summary>
	/// Returns 1 if the item is a mystery content or reward item, otherwise 0.
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	private int IsMysteryItem(int itemId)
	{
		// The reward check is only reached when the content check fails.
		if (GameController.Instance.MysteryService.IsMysteryContentItem (itemId) ||
		    GameController.Instance.MysteryService.IsRewardItem (UnlockTypeEnum.Item, itemId)) 
		{
			return 1;
		}
		
		return 0;
	}

	/// <summary>
	/// Reports whether an owned object is still counted as submitted or used. Objects with no user
	/// unlock record always give false.
	/// </summary>
	public bool isSubmittedItem(IDressupObject dressupObj)
	{
		if (UserDataService.HasUserUnlockItem(dressupObj))
		{	
			string unlockType = string.Empty;
			if(dressupObj.UnlockType == UnlockTypeEnum.Pose ||
			   	dressupObj.UnlockType == UnlockTypeEnum.Expression)
			{
				unlockType = UserUnlockItem.GetUnlockType (dressupObj.UnlockType); 
				var userUnlockElementId = dressupObj.UnlockId;
				
				var userUnlockElement = UserDataService.getUserUnlockItemByUnlockId (unlockType, userUnlockElementId);
				
				if (userUnlockElement != null) 
				{
					// Pose and Expression objects count as submitted while the time since their
					// last submission is under the maximum countdown. Example: with a three-day
					// maximum, an object submitted 1.5 days ago returns true.
					TimeSpan timeRemaining = DateTime.Now - userUnlockElement.LastSubmitedGameTime;
					if(timeRemaining.TotalDays < GameController.Instance.ContestService.MaxDressupObjCountdownTime.TotalDays)
					{
						return true;						
					}
					return false;
				}
				return false;
			}
			else if (dressupObj is SellaZo.Models.DB.Item)
			{
				// Items report their own IsUsedItem flag; Products and YouCustomizations are
				// resolved to their Item through GetItemId, and give false when no Item is found.
				var item = dressupObj as SellaZo.Models.DB.Item;
				return item.IsUsedItem;
			}
			else if (dressupObj is SellaZo.Models.DB.Product)
			{
				var product = dressupObj as SellaZo.Models.DB.Product;
				var item = UserDataService.GetItem(product.GetItemId());
				return item != null && item.IsUsedItem;
			}
			else if (dressupObj is SellaZo.Models.DB.YouCustomization)
			{
				var item = UserDataService.GetItem(dressupObj.GetItemId());
				return item != null && item.IsUsedItem;
			}
			// Any other object type gives false.
			return false;
				
		}
		else
		{
			return false;
		}
	}
}
