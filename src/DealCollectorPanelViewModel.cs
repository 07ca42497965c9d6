/*
 * Builds a paged collector view of the user's purchased special deals, with four deal ids per
 * page, alongside the reward deal sets. Init hides the main menu bar and, if they were selectable,
 * the characters. It then fills UserDealIdList, sizes and builds one DealCollectorElementViewModel
 * per page, scrolls to a chosen page and can flag one stamp corner on it. jumpToPage moves the
 * IsShowing flag from the element for CurrentPageNumber to the target element. DoClose undoes the
 * hiding done in Init, and Dispose hands null to the requester's callback.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using SellaZo.Models.DB;
using System.Linq;
using Cirrious.CrossCore.Platform;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

public class DealCollectorPanelViewModel : BaseViewModel
{
	public class Params
	{
		public int pageNumber { get; set; }
		public bool showStampingAnimation { get; set; }
	}

    private List<int> _UserDealIdList;
    /// <summary>
    /// Created empty on first read, so Init can call AddRange without a null check. After a setter
    /// call with null, the next read starts a fresh empty list.
    /// </summary>
    public List<int> UserDealIdList
    {
        get
        {
            if (_UserDealIdList == null)
            {
                _UserDealIdList = new List<int>();
            }
            return _UserDealIdList;
        }
        set { _UserDealIdList = value; }
    }
		
	private ObservableCollection<DealCollectorElementViewModel> _DealCollectorList = new ObservableCollection<DealCollectorElementViewModel>();
	public ObservableCollection<DealCollectorElementViewModel> DealCollectorList
	{
		get { return _DealCollectorList; }
		set
		{
			_DealCollectorList = value;
			RaisePropertyChanged(() => DealCollectorList);
		}
	}

	private string _dealCollectorBGTexture;
	public string DealCollectorBGTexture
	{
		get { return _dealCollectorBGTexture; }
		set
		{
			_dealCollectorBGTexture = value;
			RaisePropertyChanged(() => DealCollectorBGTexture);
		}
	}
				
	private bool _isLastPage;
	public bool IsLastPage 
	{
		get { return _isLastPage; }
		set 
		{ 
			_isLastPage = value; 
			RaisePropertyChanged(() => IsLastPage);
		}
	}

	private int _maxPageNumber;
	public int MaxPageNumber 
	{
		get { return _maxPageNumber; }
		set 
		{ 
			_maxPageNumber = value; 
			RaisePropertyChanged(() => MaxPageNumber);
		}
	}

	private int _currentPageNumber;
	public int CurrentPageNumber 
	{
		get { return _currentPageNumber; }
		set 
		{ 
			_currentPageNumber = value; 
			RaisePropertyChanged(() => CurrentPageNumber);
		}
	}

    public DealCollectorPanelViewModel()
    {
    }

	private string _toShowDealRewardText;
	public string ToShowDealRewardText
	{
		get { return _toShowDealRewardText; }
		set
		{
			_toShowDealRewardText = value;
			RaisePropertyChanged(() => ToShowDealRewardText);
		}
	}

	private string _dealRewardName;
	public string DealRewardName
	{
		get { return _dealRewardName; }
		set
		{
			_dealRewardName = value;
			RaisePropertyChanged(() => DealRewardName);
		}
	}
		
	private bool _isDealRewardUnlocked;
	public bool IsDealRewardUnlocked
	{
		get { return _isDealRewardUnlocked; }
		set
		{
			_isDealRewardUnlocked = value;
			RaisePropertyChanged(() => IsDealRewardUnlocked);
		}
	}

	private string _toUnlockDealRewardText;
	public string ToUnlockDealRewardText
	{
		get { return _toUnlockDealRewardText; }
		set
		{
			_toUnlockDealRewardText = value;
			RaisePropertyChanged(() => ToUnlockDealRewardText);
		}
	}

	private bool _isShowView;
	public bool IsShowView 
	{
		get { return _isShowView; }
		set 
		{ 
			_isShowView = value; 
			RaisePropertyChanged(() => IsShowView);
		}
	}

	/// <summary>
	/// Set in Init from whether characters could be selected, so DoClose shows characters again
	/// only when Init hid them.
	/// </summary>
	private bool _wasShowingCustomers;

	/// <summary>
	/// Запоминаем состояние окна customers</summary> и запускаем ShowMainMenuBar(false)
	/// Начальная инициализация объектов и их полей
	/// </summary>
	public void Init(Params para)
    {
		// Скрываем кнопку возврата и не даем пользователю случайно в нее нажать
		// пока окно не закроется
		GameController.Instance.MainMenuViewModel.ShowMainMenuBar = false;

		_wasShowingCustomers = GameController.Instance.CharacterService.CanSelectCharacter;
		if(_wasShowingCustomers)
		{
			GameController.Instance.CharacterService.HideCharacters();
		}

        // Ids are appended in the order the service returns them, and that order decides which
        // deal lands on which page and slot.
        UserDealIdList.AddRange(UserDataService.GetUserBoughtSpecialDeals().Select(x => x.SpecialDealId));
		int rewardDealSetListCount = GameController.Instance.MainMenuViewModel.UserDataService.RewardDealSetList.Count;
		// One page per four ids plus one for the remainder or the next page, but never fewer pages
		// than there are reward deal sets. For example, 9 ids and 2 reward sets give max(9/4+1, 2)
		// = 3 pages.
		MaxPageNumber = Math.Max(UserDealIdList.Count()/4 + 1, rewardDealSetListCount);

		// A pageNumber of -1 selects the page holding the last id, and a value at or past the page
		// count is clamped to the last page. For example, 8 ids give 8/4-1 = 1, 6 ids give 6/4 =
		// 1, and 0 or 4 ids give page 0.
		int showPageNumber = 0;
        if (para.pageNumber >= MaxPageNumber)
            showPageNumber = MaxPageNumber - 1;
		else if(para.pageNumber == -1)
		{
			if(UserDealIdList.Count % 4 == 0)
			{
                if (UserDealIdList.Count / 4 - 1 > 0)
                {
                    showPageNumber = UserDealIdList.Count / 4 - 1;
                }
                else
                {
                    showPageNumber = 0;
                }
			}
			else
			{
				showPageNumber = UserDealIdList.Count / 4;
			}
		}
        else
            showPageNumber = para.pageNumber;

		DealCollectorList.Clear();
		for (int i = 0; i < MaxPageNumber; i++)
		{
			// Page i covers ids i*4 to i*4+3. A page fully covered by ids gets four ids, and its
			// flag is true only when i is at or past the reward set count.
			if (i < UserDealIdList.Count () / 4) 
			{
				if (i >= rewardDealSetListCount)
				{
					DealCollectorList.Add(new DealCollectorElementViewModel (
						this, 
						UserDealIdList.GetRange (i * 4, 4), 
						i,
						OnSelectDeal,
						true, 
						-1));
				}
				else
				{
					DealCollectorList.Add(new DealCollectorElementViewModel (
						this, 
						UserDealIdList.GetRange (i * 4, 4), 
						i,
						OnSelectDeal,
						false, 
						-1));
				}
			} 
			else if (i == 0)
			{
				// Reached only when fewer than four ids exist. Page 0 takes the count % 4
				// remainder, which is an empty list when there are no ids, and always passes
				// false.
				DealCollectorList.Add(new DealCollectorElementViewModel (
					this, 
					UserDealIdList.GetRange (i * 4, UserDealIdList.Count () % 4),
					i,
					OnSelectDeal,
					false, 
					-1));
			}
			else if (i >= rewardDealSetListCount)
			{
				// When MaxPageNumber reaches this branch it equals count/4+1, so i here is
				// count/4. The range therefore holds the count % 4 remaining ids, possibly none,
				// with the flag true.
				DealCollectorList.Add(new DealCollectorElementViewModel (
					this, 
					UserDealIdList.GetRange (i * 4, UserDealIdList.Count () % 4),
					i,
					OnSelectDeal,
					true, 
					-1));
			}
			else if (i == UserDealIdList.Count () / 4)
			{
				if (UserDealIdList.Count () % 4 == 0)
				{
					// This is the page right after the full ones but below the reward set count.
					// It passes an empty list and 1 when the ids divide evenly, otherwise the
					// remainder ids with false and -1.
					DealCollectorList.Add(new DealCollectorElementViewModel (
						this, 
						new List<int>(), 
						i,
						OnSelectDeal,
						true, 
						1));
				}
				else
				{
					DealCollectorList.Add(new DealCollectorElementViewModel (
						this, 
						UserDealIdList.GetRange (i * 4, UserDealIdList.Count () % 4),
						i,
						OnSelectDeal,
						false, 
						-1));
				}
			}
			else
			{
				// On a page beyond every id, the last argument is i*4+1 minus the id count. For
				// example, 6 ids on page 3 give (3-1)*4 - 2 + 1 = 7; the same formula yields the 1
				// passed above.
				DealCollectorList.Add(new DealCollectorElementViewModel (
					this, 
					new List<int>(),
					i,
					OnSelectDeal,
					true, 
					(i - UserDealIdList.Count() / 4)*4 - UserDealIdList.Count() % 4 + 1)
				);
			}
		}

		// Must run after the list is built, because jumpToPage looks the page up in
		// DealCollectorList by PageNumber.
		jumpToPage(showPageNumber);

		if (para.showStampingAnimation)
		{
			DealCollectorElementViewModel showPageDealCollectElementVM = null;
			foreach (DealCollectorElementViewModel ele in DealCollectorList)
			{
				if (ele.PageNumber == showPageNumber)
				{
					showPageDealCollectElementVM = ele;
					break;
				}
			}
			if (showPageDealCollectElementVM != null)
			{
				// The stamp goes to a corner chosen by id count % 4: 1 top-left, 2 top-right, 3
				// bottom-left, 0 bottom-right. For example, 6 ids flag the top-right stamp on the
				// shown page.
				if (UserDealIdList.Count () % 4 == 1)
				{
					showPageDealCollectElementVM.ShowTopLeftStamp = true;
				}
				else if (UserDealIdList.Count () % 4 == 2)
				{
					showPageDealCollectElementVM.ShowTopRightStamp = true;
				}
				else if (UserDealIdList.Count () % 4 == 3)
				{
					showPageDealCollectElementVM.ShowBottomLeftStamp = true;
				}
				else if (UserDealIdList.Count () % 4 == 0)
				{
					showPageDealCollectElementVM.ShowBottomRightStamp = true;
				}
			}
		}
    }

	public void OnSelectDeal(bool selectDeal)
	{
		// Handed to every page element. It hides the panel view while the callback reports true
		// and shows it again on false.
		IsShowView = !selectDeal;
	}

	public void jumpToPage(int pageNumber)
	{
		// Does nothing when no element has that page number; otherwise it scrolls to that element.
		DealCollectorElementViewModel desEle = null;
		foreach(DealCollectorElementViewModel ele in DealCollectorList)
		{
			if(ele.PageNumber == pageNumber)
			{
				desEle = ele;
				break;
			}
		}
		if (desEle != null)
		{
			desEle.Scroll();
			// The old page must be cleared before CurrentPageNumber changes, since this search
			// uses the old value. Jumping to the current page clears and then sets the same
			// element.
			foreach(DealCollectorElementViewModel ele in DealCollectorList)
			{
				if(ele.PageNumber == CurrentPageNumber)
				{
					ele.IsShowing = false;
					break;
				}
			}
			CurrentPageNumber = pageNumber;
			foreach(DealCollectorElementViewModel ele in DealCollectorList)
			{
				if(ele.PageNumber == CurrentPageNumber)
				{
					ele.IsShowing = true;
					break;
				}
			}
		}
	}

	public ICommand EmptySlotCommand
	{
		// Each read builds a new command, and both handlers are empty, so executing either has no
		// effect.
		get { return new MvxCommand(OnSelectEmpty); }
	}

	public ICommand DealRewardCommand
	{
		get { return new MvxCommand(OnSelectDealReward); }
	}

	private void OnSelectEmpty()
	{
	}

	private void OnSelectDealReward()
	{
	}

	/// <summary>
	/// Делегирует закрытие окна прослушивателям - выводит окно customers на слой впреди
	/// </summary>
    protected override bool DoClose()
    {
		// Restores the main menu bar and slot panel, and shows characters only if Init hid them,
		// before the base close runs.
		GameController.Instance.MainMenuViewModel.ShowMainMenuBar = true;
		GameController.Instance.MainMenuViewModel.SlotPanel.IsShow = true;
		GameController.Instance.MainMenuViewModel.SlotPanel.CanHide = true;

		if(_wasShowingCustomers)
		{
			GameController.Instance.CharacterService.ShowCharacters(true);
		}

        return base.DoClose();
    }

    protected override void Dispose(bool disposing)
	{
		// Passes null to the opener's callback, if one was registered, before base disposal.
		if(RequestedBy != null && RequestedBy.CallBack != null)
		{
			RequestedBy.CallBack(null);
		}

		base.Dispose(disposing);
	}
}
