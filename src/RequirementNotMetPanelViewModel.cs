/*
 * RequirementNotMetElementViewModel is one list row holding a product name, a brand name and a
 * thumbnail. The panel's constructor loads the contest requirement with id 38 from the database,
 * attaches its condition rows, reads the level config for the user's current level and sets the
 * message. Init fills UnlockList with the visible products that unlock at the user's exact level.
 * SelectOkCommand closes the panel, which publishes a header message, then shows the contest
 * indicator panel.
 */
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using Object = UnityEngine.Object;

public class RequirementNotMetElementViewModel : BaseViewModel
{
	/// <summary>
	/// Each row shares its parent's UserDataService.
	/// </summary>
	public RequirementNotMetElementViewModel(BaseViewModel parent, string productName, string brandName, string thumbnail)
	{
		this.Parent = parent;
		this.UserDataService = parent.UserDataService;
		this.ProductName = productName;
		this.BrandName = brandName;
		this.Thumbnail = thumbnail;
	}
	public string ProductName
	{
		get;
		private set;
	}

	public string BrandName
	{
		get;
		private set;
	}
	
	public string Thumbnail
	{
		get;
		private set;
	}
}
public class RequirementNotMetPanelViewModel : BaseViewModel
{
	ContestRequirement currentRequirement;
	ObservableCollection<RequirementNotMetElementViewModel> _UnlockList;
	string _levelUpMessage;
   
    public RequirementNotMetPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;

		currentRequirement = this.UserDataService.Connection.Table<ContestRequirement>().Where(x => x.ContestRequirementId == 38).FirstOrDefault();

		// The condition rows whose requirement id matches are copied into a new Conditions list,
		// replacing whatever the requirement held before.
		List<ContestRequirementContent> reqCondition = this.UserDataService.Connection.Table<ContestRequirementContent>().Where(x => x.ContestRequirementId == this.currentRequirement.ContestRequirementId).ToList();
		currentRequirement.Conditions = new List<ContestRequirementContent>();
		foreach(ContestRequirementContent condition in reqCondition)
		{
			currentRequirement.Conditions.Add(condition);
		}
        
		// The level config is read for the user's level at the moment the panel is constructed.
		this.LevelConfig = this.UserDataService.GetLevelConfig(this.UserDataService.UserData.UserLevel);
		RequirementNotMetMessage = currentRequirement.Message;
    }
	public LevelConfig LevelConfig
	{
		get;
		private set;
	}
	
	public ObservableCollection<RequirementNotMetElementViewModel> UnlockList
	{
        get{ return _UnlockList;}
        set
        {
            _UnlockList = value;
            RaisePropertyChanged(() => UnlockList);
        }
	}
	public string RequirementNotMetMessage
	{
        get{ return _levelUpMessage;}
        set
        {
            _levelUpMessage = value;
            RaisePropertyChanged(() => RequirementNotMetMessage);
        }
	}
	 //Show Requirements Condition List
    public void Init()
    {
        // The products selected unlock at exactly the user's current level and are not hidden. A
        // product from an earlier level is not listed.
        Product[] newInLevelProds= (
            from g
			in UserDataService.ProductList.Values
			where g.UnlockLevel == UserDataService.UserData.UserLevel && g.IsHidden == false
			select g).ToArray();

        UnlockList = new ObservableCollection<RequirementNotMetElementViewModel>();

        foreach (Product p in newInLevelProds)
        {
            // When no item matches, the thumbnail falls back to an empty string.
            string thumbnail = UserDataService.GetItem(p.ItemId) != null ? UserDataService.GetItem(p.ItemId).Thumbnail : string.Empty;
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(p.UnlockLevel))
            {
                // If the level bundle is not downloaded, null replaces the thumbnail, which is
                // distinct from the empty-string fallback above.
                thumbnail = null;
            }
            UnlockList.Add(new RequirementNotMetElementViewModel(this, p.Name, UserDataService.GetBrand(p.BrandId).DisplayName, thumbnail));
        }

        OmgGoogleAnalyticsService.Instance.LogScreen("LevelUp");
    }
	protected override bool DoClose()
	{
		// Before closing, the panel publishes a header message that turns on the coin/gem display,
		// the XP display and the expandable slot bar.
		var msg = new HeaderUIMessage(this);
            msg.ShowCoinGems = true;
            msg.ShowXP = true;
            msg.CanExpandSlotBar = true;
            Publish(msg);
		return Close(this);	
	}
    ICommand _selectOkCommand;
    public ICommand SelectOkCommand
    {
        get
        {
            return _selectOkCommand = _selectOkCommand ?? new MvxCommand(
                delegate
                {
                    DoClose();
                    // The contest indicator panel opens after this panel closes.
                    GameController.Instance.ShowContestIndicatorPanel();
                });
        }
    }

    //Clean up
    protected override void Dispose(bool disposing)
    {
        // The requester's callback runs with null when the panel is disposed.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack.Invoke(null);
        }

        base.Dispose(disposing);
    }
}
