/*
 * Shows the contents of one deal, either a purchased special deal or a reward deal set, as
 * DealElementViewModel rows under the deal's name and image. Init picks the source, fills DealName
 * and DealTexture when the deal record exists, and replaces DisplayItemList with a freshly built
 * collection. Back closes the panel, and Dispose hands null to the requester's callback.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using SellaZo.Models.DB;
using Cirrious.CrossCore.Platform;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

public class DealReviewPanelViewModel : BaseViewModel
{
    private ObservableCollection<DealElementViewModel> _DisplayItemList;
    public ObservableCollection<DealElementViewModel> DisplayItemList
    {
        get { return _DisplayItemList; }
        set
        {
            _DisplayItemList = value;
            RaisePropertyChanged(() => DisplayItemList);
        }
    }

    private string _dealName;
    public string DealName
    {
        get { return _dealName; }
        set
        {
            _dealName = value;
            RaisePropertyChanged(() => DealName);
        }
    }

    private string _dealTexture;
    public string DealTexture
    {
        get { return _dealTexture; }
        set
        {
            _dealTexture = value;
            RaisePropertyChanged(() => DealTexture);
        }
    }

	private int _pageNumber;
	public int PageNumber
	{
		get { return _pageNumber; }
		set 
		{ 
			_pageNumber = value; 
			RaisePropertyChanged(() => PageNumber);
		}
	}

    public DealReviewPanelViewModel()
    {
    }

	public class Params
	{
		public int SpecialDealId { get; set; }
		public int RewardDealId { get; set; }
		public int pageNumber { get; set; }
	}

	public void Init(Params para)
    {
		//Скрываем кнопки слотов и настроек и ордера
		GameController.Instance.MainMenuViewModel.ShowMainMenuBar = false;

		PageNumber = para.pageNumber;
		// A SpecialDealId above zero selects the special deal path; zero or below falls through to
		// RewardDealId.
		if (para.SpecialDealId > 0) 
		{
			SpecialDeal specialDeal = UserDataService.GetSpecialDeal(para.SpecialDealId);
			// A missing deal record only leaves the name and image unset; the content list is
			// still loaded.
			if (specialDeal != null)
			{
				DealName = specialDeal.DealName;
				DealTexture = specialDeal.GetDealImage();
			}

			// Rows are collected locally and assigned once, so bindings see a single
			// DisplayItemList change instead of one per row.
			ObservableCollection<DealElementViewModel> dealElementVMList = new ObservableCollection<DealElementViewModel>();

			IList<SpecialDealContent> specialDealContentList = UserDataService.GetSpecialDealContent (para.SpecialDealId);
			// Without a content list the method returns early. DisplayItemList keeps its previous
			// value, which is null on a first Init.
			if (specialDealContentList == null)
			{
				UnityEngine.Debug.LogError ("Special Deal Contents not found, deal id: " + para.SpecialDealId);
				return;
			}

			foreach(SpecialDealContent specialDealContent in specialDealContentList)
			{
				DealElementViewModel dealElementVM = new DealElementViewModel(0, 
					UserDataService, specialDealContent, null);
				dealElementVMList.Add(dealElementVM);
			}

			DisplayItemList = dealElementVMList;
		}
		else
		{
			RewardDealSet rewardDeal = UserDataService.GetRewardDealSet(para.RewardDealId);
			if (rewardDeal != null)
			{
				DealName = rewardDeal.DisplayName;
				DealTexture = rewardDeal.ImagePath;
			}

			ObservableCollection<DealElementViewModel> dealElementVMList = new ObservableCollection<DealElementViewModel>();

			IList<RewardDealSetContent> rewardDealContentList = UserDataService.GetRewardDealContent (para.RewardDealId);
			// Same early return as the special deal path, leaving DisplayItemList untouched.
			if (rewardDealContentList == null)
			{
				UnityEngine.Debug.LogError ("Reward Deal Contents not found, deal id: " + para.RewardDealId);
				return;
			}

			foreach(RewardDealSetContent rewardDealContent in rewardDealContentList)
			{
				DealElementViewModel dealElementVM = new DealElementViewModel(0, 
					UserDataService, null, rewardDealContent);
				dealElementVMList.Add(dealElementVM);
			}

			DisplayItemList = dealElementVMList;
		}
    }

    public ICommand BackCommand
    {
        get { return new MvxCommand(Back); }
    }

    public ICommand InfoCommand
    {
        get { return new MvxCommand(OnSelectInfo); }
    }

    private void Back()
    {
        // Back goes through DoClose, so any cleanup added to DoClose also runs for Back.
        DoClose();
    }

    private void OnSelectInfo()
    {
    }

    protected override bool DoClose()
    {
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
