/*
 * Builds the reward panel shown for a contest winner from a comma-separated item id list plus a
 * pose id, an expression id and a rank. Init parses and stores these values and shows the unlock
 * button only when the user data is flagged as cheating; the list itself is built later, when the
 * panel tab command calls OnTabChanged. Each id is resolved in turn as a product, a customization
 * or a finished contest's reward item, and then the pose and the expression are added at the end.
 * Every element reports selection back through OnSelectElement, which keeps one SelectedElement.
 * Disposal runs the requester's callback with null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Services;


public class WinnerItemsPanelViewModel : BaseViewModel
{
    public WinnerItemsPanelViewModel( UserDataService userDataService )
    {
        this.UserDataService = userDataService;
    }

    public class Params
    {
        /// <summary>
        /// Comma-separated integer ids; Init parses them into the outer WinnerItemIdList property.
        /// </summary>
        public string WinnerItemIdList { get; set; }
        public int PoseId { get; set; }
        public int ExpressionId { get; set; }
        public string Rank { get; set; }
    }

    private bool _isShowUnlockButton;
    public bool IsShowUnlockButton
    {
        get
        {
            return _isShowUnlockButton;
        }
        set
        {
            _isShowUnlockButton = value;
            RaisePropertyChanged(() => IsShowUnlockButton);
        }
    }

    private List<int> _winnerItemIdList;
    public List<int> WinnerItemIdList
    {
        get
        {
            // Creating the list on demand lets OnTabChanged iterate it even before Init has
            // assigned one.
            if (_winnerItemIdList == null)
            {
                _winnerItemIdList = new List<int>();
            }
            return _winnerItemIdList;
        }
        set
        {
            _winnerItemIdList = value;
        }
    }

    private int _poseId;
    /// <summary>
    /// Zero or below means no pose; OnTabChanged looks the pose up only when the id is positive.
    /// </summary>
    public int PoseId
    {
        get
        {
            return _poseId;
        }
        set
        {
            _poseId = value;
        }
    }

    private int _expressionId;
    /// <summary>
    /// Zero or below means no expression; OnTabChanged looks the expression up only when the id is
    /// positive.
    /// </summary>
    public int ExpressionId
    {
        get
        {
            return _expressionId;
        }
        set
        {
            _expressionId = value;
        }
    }

    private string _rank;
    public string Rank
    {
        get
        {
            return _rank;
        }
        set
        {
            _rank = value;
        }
    }

    private ObservableCollection<WinnerItemsElementViewModel> _ItemList;
    /// <summary>
    /// OnTabChanged replaces the whole collection instead of editing it, so bound views get a
    /// single change notification for ItemList.
    /// </summary>
    public ObservableCollection<WinnerItemsElementViewModel> ItemList
    {
        get
        {
            if (_ItemList == null)
            {
                _ItemList = new ObservableCollection<WinnerItemsElementViewModel>();
            }
            return _ItemList;
        }
        set
        {
            _ItemList = value;
            RaisePropertyChanged(() => ItemList);
        }
    }

    private WinnerItemsElementViewModel _SelectedElement;
    public WinnerItemsElementViewModel SelectedElement
    {
        get
        {
            return _SelectedElement;
        }
        set
        {
            _SelectedElement = value;
            RaisePropertyChanged(() => SelectedElement);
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

    public void Init( Params parm )
    {
        WinnerItemIdList = new List<int>();
        // RemoveEmptyEntries drops empty pieces and TryParse skips any piece that is not an
        // integer, so "12,,x,7" yields [12, 7].
        foreach ( var strId  in parm.WinnerItemIdList.Split( new string[] { "," }, StringSplitOptions.RemoveEmptyEntries ))
        {
            int iId = -1;
            if ( int.TryParse( strId, out iId ) == true )
            {
                WinnerItemIdList.Add( iId );
            }
        }
        PoseId = parm.PoseId;
        ExpressionId = parm.ExpressionId;
        Rank = parm.Rank;

        if (UserDataService.UserData.IsCheating)
        {
            IsShowUnlockButton = true;
        }
        else
        {
            IsShowUnlockButton = false;
        }
    }


    public ICommand PanelTabCommand
    {
        get
        {
            // Each read of this property creates a new MvxCommand, unlike the two commands below,
            // which are created once and cached.
            return new MvxCommand( OnTabChanged );
        }
    }

    /// <summary>
    /// Builds a fresh collection in which index counts only the elements actually added, so indices
    /// run 0, 1, 2 with no gaps.
    /// </summary>
    public void OnTabChanged()
    {
        var newItemList = new ObservableCollection<WinnerItemsElementViewModel>();

        var contestList = GameController.Instance.ContestService.AllFinishContestList;
        
        int index = 0;
        foreach ( var dressupId in WinnerItemIdList )
        {
            // Both lookups run for every id; a product match wins over a customization match, and
            // the finished contests are searched only when neither matches.
            var productItem = UserDataService.GetProductByItemId( dressupId );
            var customizationItem = UserDataService.GetYouCustomizationByItemId( dressupId );
            if ( productItem != null )
            {
                newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, productItem, true, OnSelectElement, Rank ));
                continue;
            }

            if ( customizationItem != null )
            {
                newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, customizationItem, true, OnSelectElement, Rank ));
                continue;
            }

            // Finds a finished contest whose great reward is an item with this id; the first
            // contest that yields a listable reward adds one element and stops the search, and an
            // id that no contest qualifies for produces no element.
            foreach ( var contest in contestList )
            {
                if ( contest.RewardGreatType == "item" )
                {
                    var itemId = contest.RewardGreatValue;
                    if ( itemId != dressupId )
                    {
                        continue;
                    }

                    var rewardItem = contest.GetRewardItem(UserDataService);
                    if (rewardItem != null)
                    {
                        // The element wraps this ContestRewardItem, built from the contest id, the
                        // item id and the reward name, rather than the resolved rewardItem.
                        var crewardItem = new ContestRewardItem( contest.ContestId, itemId, contest.RewardItemName, true );
                        // If IsItemExist returns false for the reward item, it is listed only when
                        // the user has already unlocked it; otherwise it is listed directly.
                        if ( GameController.Instance.OmgBundleUpdateService.IsItemExist( rewardItem ) == false )
                        {
                            if ( UserDataService.HasUserUnlockItem( UserUnlockItem.GetUnlockType( UnlockTypeEnum.Item ), rewardItem.ItemId ) == true )
                            {
                                newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, crewardItem, true, OnSelectElement, Rank ));
                                break;
                            }
                        }
                        else
                        {
                            newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, crewardItem, true, OnSelectElement, Rank ));
                            break;
                        }
                    }
                }
            }
        }
        // Pose and expression are appended after all items, each at most once.
        if (PoseId > 0)
        {
            Pose pose = UserDataService.GetPose( PoseId );
            if ( pose != null )
            {
                newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, pose, true, OnSelectElement, Rank ));
            }
        }
        if (ExpressionId > 0)
        {
            Expression expression = UserDataService.GetExpression( ExpressionId );
            if ( expression != null )
            {
                newItemList.Add( new WinnerItemsElementViewModel( index++, UserDataService, null, expression, true, OnSelectElement, Rank ));
            }
        }

        ItemList = newItemList;
    }

    /// <summary>
    /// When another element is chosen, a previous one whose unlock level exceeds the user's level
    /// and which is marked IsCost but not Locked is set back to locked with IsCost cleared; in
    /// every case the previous element's info is hidden before obj becomes selected, so choosing
    /// the same element again just hides its info.
    /// </summary>
    public void OnSelectElement( WinnerItemsElementViewModel obj)
    {
        if ( SelectedElement != null)  
        {
            if ( SelectedElement != obj )
            {
                if ( SelectedElement.DressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel )
                {
                    if ( SelectedElement.IsCost == true && SelectedElement.Locked == false )
                    {
                        SelectedElement.IsCost = false;
                        SelectedElement.Locked = true;
                    }
                }
            }
        }

        if (SelectedElement != null)
        {
            SelectedElement.IsShowInfo = false;
        }
        SelectedElement = obj;
    }

    
    private ICommand _unlockAllItemsCommand;
    public ICommand UnlockAllItemsCommand
    {
        get
        {
            // Walks ItemList as it stands when the command runs; elements still downloading or
            // already unlocked by the user are skipped.
            return _unlockAllItemsCommand ?? (_unlockAllItemsCommand = new MvxCommand(() =>
            {
                foreach ( var item in ItemList)
                {
                    if( item.isDownloading == true )
                    {
                        continue;
                    }

                    if ( UserDataService.HasUserUnlockItem( (IUnlockableElement)item.DressupObject ) == true )
                    {
                        continue;
                    }

                    // Products go through DesignProduct and every other object through
                    // AddUserUnlockItem; Update then refreshes the element so its state reflects
                    // the change.
                    if ( item.DressupObject.IsProduct() == true )
                    {
                        UserDataService.DesignProduct( (Product)item.DressupObject );
                        item.Update();
                    }
                    else
                    {
                        UserDataService.AddUserUnlockItem( (IUnlockableElement)item.DressupObject );
                        item.Update();
                    }
                }
            }));
        }
    }


    protected override bool DoClose()
    {
        return base.DoClose();
    }

    protected override void Dispose( bool disposing )
    {
        // The requester's callback, when one is set, runs with null before base disposal, whatever
        // the value of disposing.
        if ( this.RequestedBy != null )
        {
            if ( this.RequestedBy.CallBack != null )
            {
                this.RequestedBy.CallBack(null);
            }
        }
        base.Dispose( disposing );
    }
    
    
    private ICommand _RewardEffectFinishCommand;
    public ICommand RewardEffectFinishCommand
    {
        get
        {
            return _RewardEffectFinishCommand ?? (_RewardEffectFinishCommand = new MvxCommand(this._OnRewardEffectFinish));
        }
    }

    /// <summary>
    /// Runs when the reward effect finishes and hands control to the main menu view model's
    /// TryShowSpendGemRewardTicketViewModel.
    /// </summary>
    private void _OnRewardEffectFinish()
    {
        GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
    }
}
