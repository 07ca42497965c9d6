/*
 * Drives a daily-special popup with two tabs. The constructor raises the static IsShowing flag and
 * enables the daily-special tab only when some configured item is for today. PanelTabCommand
 * rebuilds ItemList from the chosen tab's filter and sets the background. Each element reports
 * purchases through OnBuyItem, which fills the target thumbnail, name and object. TryCommand marks
 * a dressup request and closes. Dispose clears IsShowing, passes that request to the requester's
 * callback and then switches to a staff dressup state or the normal state.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using UnityEngine;

using SellaZo.Services;
using SellaZo.Models.DB;

using Cirrious.MvvmCross.ViewModels;

public class DailySpecialPanelViewModel : BaseViewModel
{
	public static readonly string DAILY_SPECIAL_BG = "DailySpecial/daily_special_bg.png";
	
	public static readonly string ON_SALE_BG = "DailySpecial/on_sale_bg.png";
	
	public static readonly string DAILY_SPECIAL_DRESSUP_BG = "DailySpecial/daily_special_dressup_bg.png";
	
	public static readonly string ON_SALE_DRESSUP_BG = "DailySpecial/on_sale_dressup_bg.png";
	
	/// <summary>
	/// Static, so it is shared by all instances; it is true from construction until Dispose.
	/// </summary>
	public static bool IsShowing;
	
	private bool _GotoDressup;
	
	public DailySpecialPanelViewModel(UserDataService userDataService)
	{
		IsShowing = true;
		this.UserDataService = userDataService;

		var configDic = this.UserDataService.DailySpecialItems;
		var items = configDic.Select(x => x.Value).Where(x => this.UserDataService.IsDailyItemForToday(x)).ToList();

		// The tab is enabled when at least one daily item matches today.
		if(items == null || items.Count == 0)
		{
			EnableDailySpecialTab = false;
		}
		else
		{
			EnableDailySpecialTab = true;
		}
	}
	
	public string GetImagePath(string imagePath)
	{
		// Example: DAILY_SPECIAL_BG becomes "Images/2x/DailySpecial/daily_special_bg.png".
		return string.Format("Images/2x/{0}",imagePath);
	}
	
	private DailySpecialPanelTab _DailySpecialTab;
	
	public DailySpecialPanelTab DailySpecialTab
	{
		get
		{
			return _DailySpecialTab;
		}
		set
		{
			_DailySpecialTab = value;
			RaisePropertyChanged(() => DailySpecialTab);
		}
	}
	
	public LevelConfig LevelConfig { get; private set; }
	
	private ObservableCollection<DailySpecialElementViewModel> _ItemList;
	
	public ObservableCollection<DailySpecialElementViewModel> ItemList
	{
		get
		{
			return _ItemList ?? ( _ItemList = new ObservableCollection<DailySpecialElementViewModel>() );
		}
		set
		{
			_ItemList = value;
			RaisePropertyChanged(() => ItemList);
		}
	}
	
	private bool _EnableDailySpecialTab;
	
	public bool EnableDailySpecialTab
	{
		get
		{
			return _EnableDailySpecialTab;
		}
		set
		{
			_EnableDailySpecialTab = value;
			RaisePropertyChanged(() => EnableDailySpecialTab);
		}
	}
	
	private IDressupObject _TargetDressupObject;
	
	public IDressupObject TargetDressupObject
	{
		get
		{
			return _TargetDressupObject;
		}
		set
		{
			_TargetDressupObject = value;
			RaisePropertyChanged(() => TargetDressupObject);
		}
	}
	
	private string _TargetDressupObjectThumbnail;
	
	public string TargetDressupObjectThumbnail
	{
		get
		{
			return _TargetDressupObjectThumbnail;
		}
		set
		{
			_TargetDressupObjectThumbnail = value;
			RaisePropertyChanged(() => TargetDressupObjectThumbnail);
		}
	}
	
	private string _TargetDressupObjectName;
	
	public string TargetDressupObjectName
	{
		get
		{
			return _TargetDressupObjectName;
		}
		set
		{
			_TargetDressupObjectName = value;
			RaisePropertyChanged(() => TargetDressupObjectName);
		}
	}
	
	private string _BackgroundTextureName;
	
	public string BackgroundTextureName
	{
		get
		{
			return _BackgroundTextureName;
		}
		set
		{
			_BackgroundTextureName = value;
			RaisePropertyChanged(() => BackgroundTextureName);
		}
	}
	
	public void Init()
	{
	}
	
	public ICommand PanelTabCommand
	{
		get
		{
			// The getter builds a new command each time it is read. OnTabChanged runs before
			// DailySpecialTab is set, so ItemList and the background are already replaced when the
			// tab change is announced.
			return new MvxCommand<DailySpecialPanelTab>((DailySpecialPanelTab tab) => 
			{
				OnTabChanged(tab);
				DailySpecialTab = tab;
			});
		}
	}
	
	public void OnTabChanged(DailySpecialPanelTab tab)
	{
		// A tab value with no matching case leaves this list empty, which gives an empty ItemList
		// and leaves the background unchanged.
		List<IDressupObject> items = new List<IDressupObject>();
		
		switch(tab)
		{
		case DailySpecialPanelTab.DAILY_SPECIAL:
			var configDic = this.UserDataService.DailySpecialItems;
			items = configDic.Select(x => x.Value).Where(x => this.UserDataService.IsDailyItemForToday(x)).ToList();
			BackgroundTextureName = GetImagePath(DAILY_SPECIAL_BG);
			break;
		case DailySpecialPanelTab.ON_SALE:
			var configDic2 = this.UserDataService.DailySpecialItems;
			// Take(4) caps the on-sale list at four items, taken in the dictionary's enumeration
			// order.
			items = configDic2.Select(x => x.Value).Where(x => this.UserDataService.IsDailyOnSaleItem(x)).Take(4).ToList();
			BackgroundTextureName = GetImagePath(ON_SALE_BG);
			break;
		}
		
		ObservableCollection<DailySpecialElementViewModel> viewmodels = new ObservableCollection<DailySpecialElementViewModel>();
		
		var index = 0;
		
		foreach(var item in items)
		{
			// Each element gets a null parent and its position as index. isTodayOnly is true only
			// on the daily-special tab.
			var model = new DailySpecialElementViewModel(index, this.UserDataService, null, item, tab == DailySpecialPanelTab.DAILY_SPECIAL, OnBuyItem);
			viewmodels.Add(model);
			index++;
		}
		
		ItemList = viewmodels;
	}
	
	public void OnBuyItem(IDressupObject dressupObject)
	{
		TargetDressupObjectThumbnail = dressupObject.GetThumbnail();
		
		var item = this.UserDataService.GetItem(dressupObject.GetItemId());
		
		// The name comes first from a customization with this item id and otherwise from a
		// product. If neither exists, the previous name stays.
		var you = this.UserDataService.GetYouCustomizationByItemId (item.ItemId);
		
		if(you != null)
		{
			TargetDressupObjectName = you.Name;
		}
		else
		{
			var product = this.UserDataService.GetProductByItemId (item.ItemId);
			
			if(product != null)
			{
				TargetDressupObjectName = product.Name;
			}
		}
		
		// Set last, so listeners on this property see the thumbnail and name already updated.
		TargetDressupObject = dressupObject;
	}
	
	protected override bool DoClose()
	{
		return Close(this);
	}
	
	protected override void Dispose(bool disposing)
	{
		IsShowing = false;
		
		if(RequestedBy != null && RequestedBy.CallBack != null)
		{
			// _GotoDressup is boxed to bool?, so the callback receives true or false.
			RequestedBy.CallBack(_GotoDressup as bool?);
		}
		
		base.Dispose(disposing);
		
		if(_GotoDressup)
		{
			// Looks up the staff for character id 1. Without that staff the code falls back to the
			// normal state.
			var staff = GameController.Instance.CharacterService.GetStaffByCharacterId(1);
			
			if(staff != null)
			{
				// The daily dressup state is chosen only when daily items exist and the daily
				// dressup panel is still waiting to be shown today.
				if(GameController.Instance.MainMenuViewModel.UserDataService.DailySpecialItems.Count > 0 && GameController.Instance.MainMenuViewModel.UserDataService.IsWaitingToShowDailyDressupPanelForToday)
				{
					StateService.Instance.GoToDailySpecialDressupStaffState(staff);
				}
				else
				{
					StateService.Instance.GoToFashionDressUpStaffState(staff);
				}
			}
			else
			{
				StateService.Instance.GoToNormalState();
			}
		}
	}
	
	private ICommand _TryCommand;
	
	public ICommand TryCommand
	{
		get
		{
			return _TryCommand ?? (_TryCommand = new MvxCommand(_OnTryItem));
		}
	}
	
	private void _OnTryItem()
	{
		_GotoDressup = true;
		DoClose();
	}
	
	private ICommand _RewardEffectFinishCommand;
	
	public ICommand RewardEffectFinishCommand
	{
		get
		{
			return _RewardEffectFinishCommand ?? (_RewardEffectFinishCommand = new MvxCommand(_OnRewardEffectFinish));
		}
	}
	
	private void _OnRewardEffectFinish()
	{
		// Runs once the view reports that the reward effect has finished.
		GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
	}
}
