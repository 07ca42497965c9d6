/*
 * Backs the mystery panel screen. Init hides the main menu bar and any visible characters. It
 * waits for server time before building the box list and watching the pick count, and it orders
 * the collection sets with live time-limited sets first. Selecting a set fills its content list in
 * a shuffle fixed per device and lets CheckSetFinish settle a finished set's reward; selecting
 * content and then calling BuySelectedMysterySetContent spends gems or tickets, unlocks the item
 * and shows it through RewardUserMysteryBox. Closing, through DoClose or a PauseGameMessage,
 * restores the menu bar and any characters that Init hid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

public class MysteryPanelViewModel : BaseViewModel
{
    /// <summary>
    /// Within this class it is only written, by Init.
    /// </summary>
    public MysteryPanelViewModel.Parameters Para;

    private bool _IsServerTimeReady;
    private MysteryPanelTab _MysteryPanelTab;
    private string _RewardThumbnail;
    private string _CollectionImage;
    private string _CollectionRewardImage;
    private string _CollectionThumbnail;
    private UserMysterySet _SelectedUserMysterySet;
	private UserMysteryBox _InnerRewardUserMysteryBox;
    private MysterySet _SelectedRewardMysterySet;
    /// <summary>
    /// Content whose ticket purchase failed for lack of tickets; OnNotEnoughCurrencyBuyCLicked buys
    /// it again once gems have been converted into the missing tickets.
    /// </summary>
    private MysteryContentElementViewModel _ContentForRemainingTicket;
    private MysteryContentElementViewModel _SelectedMysterySetContent;
    private int _RemainingTicket;
    /// <summary>
    /// True when Init found characters selectable and hid them, so DoClose knows to show them
    /// again.
    /// </summary>
    private bool _wasShowingCustomers;
    /// <summary>
    /// Subscription to PauseGameMessage made in Init and released in ResumeGame.
    /// </summary>
    private MvxSubscriptionToken _Token;
    private ObservableCollection<MysterySetElementViewModel> _MysterySetList = new ObservableCollection<MysterySetElementViewModel>();
    private ObservableCollection<MysteryBoxElementViewModel> _MysteryBoxList = new ObservableCollection<MysteryBoxElementViewModel>();
    private ObservableCollection<MysteryContentElementViewModel> _MysterySetContentList = new ObservableCollection<MysteryContentElementViewModel>();

    #region - Field Properties

    /// <summary>
    /// Read from GameController on each get. Content selection and the box refresh offer are both
    /// refused when gems are at or above this cap.
    /// </summary>
    public int MaxGemAmount
    {
        get { return GameController.Instance.MaxGemAmount; }
    }

    public ObservableCollection<MysterySetElementViewModel> MysterySetList
    {
        get { return _MysterySetList; }
        set
        {
            _MysterySetList = value;
            RaisePropertyChanged(() => MysterySetList);
        }
    }

    public ObservableCollection<MysteryBoxElementViewModel> MysteryBoxList
    {
        get { return _MysteryBoxList; }
        set
        {
            _MysteryBoxList = value;
            RaisePropertyChanged(() => MysteryBoxList);
        }
    }

    public ObservableCollection<MysteryContentElementViewModel> MysterySetContentList
    {
        get { return _MysterySetContentList; }
        set
        {
            _MysterySetContentList = value;
            RaisePropertyChanged(() => MysterySetContentList);
        }
    }

    public bool IsServerTimeReady
    {
        get { return _IsServerTimeReady; }
        set
        {
            _IsServerTimeReady = value;
            RaisePropertyChanged(() => IsServerTimeReady);
        }
    }

    public MysteryPanelTab MysteryPanelTab
    {
        get { return _MysteryPanelTab; }
        set
        {
            _MysteryPanelTab = value;
            RaisePropertyChanged(() => MysteryPanelTab);
        }
    }

    public string RewardThumbnail
    {
        get { return _RewardThumbnail; }
        set
        {
            _RewardThumbnail = value;
            RaisePropertyChanged(() => RewardThumbnail);
        }
    }

    public string CollectionImage
    {
        get { return _CollectionImage; }
        set
        {
            _CollectionImage = value;
            RaisePropertyChanged(() => CollectionImage);
        }
    }

    public string CollectionRewardImage
    {
        get { return _CollectionRewardImage; }
        set
        {
            _CollectionRewardImage = value;
            RaisePropertyChanged(() => CollectionRewardImage);
        }
    }

    /// <summary>
    /// Exposed under a different name than its field. The _RewardUserMysteryBox setter fills it
    /// with the reward set's icon path, or with an empty string when the box belongs to no set.
    /// </summary>
    public string AssetRewardCollectionThumbnail
    {
        get { return _CollectionThumbnail; }
        set
        {
            _CollectionThumbnail = value;
            RaisePropertyChanged(() => AssetRewardCollectionThumbnail);
        }
    }

    public UserMysterySet SelectedUserMysterySet
    {
        get { return _SelectedUserMysterySet; }
        set
        {
            _SelectedUserMysterySet = value;
            RaisePropertyChanged(() => SelectedUserMysterySet);
        }
    }

    /// <summary>
    /// The set holding the current reward box, looked up by the _RewardUserMysteryBox setter and
    /// not announced to the view. When it is null, OnFinishRewardItemUICommand does nothing.
    /// </summary>
    public MysterySet RewardAssetSet{ get; private set;}

	/// <summary>
	/// Position passed by the box view when a closed box is opened with a pick left.
	/// </summary>
	public Vector3 OpenBoxPosition{get; private set;}

	/// <summary>
	/// Public despite the underscore. Setting it stores the box and recomputes RewardThumbnail,
	/// RewardAssetSet and AssetRewardCollectionThumbnail, of which the two thumbnails raise their
	/// own changes, but it raises no change for RewardUserMysteryBox itself;
	/// OnRewardBoxChangeCommand relies on that to swap the box quietly.
	/// </summary>
	public UserMysteryBox _RewardUserMysteryBox
	{
		get
		{
			return _InnerRewardUserMysteryBox;
		}
		set
		{
			_InnerRewardUserMysteryBox = value;
			RewardThumbnail = value.GetThumbnail (UserDataService);
			RewardAssetSet = GameController.Instance.MysteryService.GetMysterySet(value);
			if(RewardAssetSet != null)
			{
				AssetRewardCollectionThumbnail = RewardAssetSet.FullIconPath;
			}
			else
			{
				AssetRewardCollectionThumbnail = string.Empty;
			}
		}
	}

	/// <summary>
	/// Shares its backing field with _RewardUserMysteryBox. The setter runs that derivation and
	/// then tells the view that a reward box is to be shown.
	/// </summary>
	public UserMysteryBox RewardUserMysteryBox
	{
		get
		{
			return _InnerRewardUserMysteryBox;
		}
		set
		{
			_RewardUserMysteryBox = value;
			RaisePropertyChanged (() => RewardUserMysteryBox);
		}
	}

	public MysterySet SelectedRewardMysterySet
    {
        get { return _SelectedRewardMysterySet; }
        set
        {
            _SelectedRewardMysterySet = value;
            RaisePropertyChanged(() => SelectedRewardMysterySet);
        }
    }

    public MysteryContentElementViewModel SelectedMysterySetContentVM
    {
        get { return _SelectedMysterySetContent; }
        set
        {
            _SelectedMysterySetContent = value;
            RaisePropertyChanged(() => SelectedMysterySetContentVM);
        }
    }

    /// <summary>
    /// Tickets still missing after a failed ticket purchase, for example cost 10 with 4 held gives
    /// 6. It is reset to 0 once the gem conversion succeeds.
    /// </summary>
    public int RemainingTicket
    {
        get { return _RemainingTicket; }
        set
        {
            _RemainingTicket = value;
            RaisePropertyChanged(() => RemainingTicket);
        }
    }

    #endregion

    #region - Field Commands
    /// <summary>
    /// Each get builds a new command object. This one simply stores the tab it is passed so the
    /// view can switch pages.
    /// </summary>
    public ICommand MysteryPanelTabCommand
    {
        get
        {
            return new MvxCommand<MysteryPanelTab>((MysteryPanelTab tab) =>
            {
                MysteryPanelTab = tab;
            });
        }
    }

    public ICommand InfoCommand
    {
        get
        {
            return new MvxCommand(OnInfoClicked);
        }
    }

    public ICommand RefreshCommand
    {
        get
        {
            return new MvxCommand(OnRefreshCLicked);
        }
    }

    public ICommand NotEnoughCurrencyBuyCommand
    {
        get
        {
            return new MvxCommand(OnNotEnoughCurrencyBuyCLicked);
        }
    }

    public ICommand FinishRewardItemUICommand
    {
        get
        {
            return new MvxCommand(OnFinishRewardItemUICommand);
        }
    }

    public ICommand TopTicketButtonClickedCommand
    {
        get
        {
            return new MvxCommand(OnTopTicketButtonClickedCommand);
        }
    }

    public ICommand SetContentChangeCommand
    {
        get
        {
            return new MvxCommand(OnSetContentChangeCommand);
        }
    }

	public ICommand RewardBoxChangeCommand
	{
		get
		{
			return new MvxCommand(OnRewardBoxChangeCommand);
		}
	}

    public ICommand UnlockPressedCommand
    {
        get
        {
            return new MvxCommand(OnUnlockPressedCommand);
        }
    }
    #endregion

    /// <summary>
    /// Unlocks every content item of the selected set in one pass without spending currency. After
    /// each item, the returned user set is moved to READY if it was PROGRESS or NEWS. The content
    /// list is the dictionary value whose key shares the set's id.
    /// </summary>
    private void OnUnlockPressedCommand()
    {
        MysterySet set = GameController.Instance.MysteryService.GetMysterySet(SelectedUserMysterySet);
        var contentList = GameController.Instance.MysteryService.FullMysterySetDict.Where(x => x.Key.MysterySetId == set.MysterySetId).FirstOrDefault().Value;
        foreach(var content in contentList)
        {
            var uset = GameController.Instance.MysteryService.AddMysterySetContentItem (content);
			if(uset != null)
			{
				if(uset.State == MysteryService.UserMysterySetState.PROGRESS || uset.State == MysteryService.UserMysterySetState.NEWS)
				{
					GameController.Instance.MysteryService.SetMysterySetState(uset, MysteryService.UserMysterySetState.READY);
				}
			}
        }
    }

	/// <summary>
	/// Finds the listed box whose id matches the current reward box and asks MysteryService to open
	/// it with false as the second argument. It then stores that box back through
	/// _RewardUserMysteryBox, so the thumbnails are recomputed without raising RewardUserMysteryBox
	/// again.
	/// </summary>
	private void OnRewardBoxChangeCommand()
	{
		foreach(var item in MysteryBoxList)
		{
			if(item.UserMysteryBox.UserMysteryBoxId == RewardUserMysteryBox.UserMysteryBoxId)
			{
				GameController.Instance.MysteryService.OpenMysteryBox(item.UserMysteryBox, false);
				_RewardUserMysteryBox = item.UserMysteryBox;
			}
		}
	}

    /// <summary>
    /// Raises MysterySetContent on every content element so each re-reads its content, without
    /// rebuilding the list or changing its shuffled order.
    /// </summary>
    private void OnSetContentChangeCommand()
    {
        foreach(var contentVM in MysterySetContentList)
        {
            contentVM.RaisePropertyChanged(() => contentVM.MysterySetContent);
        }
    }

    /// <summary>
    /// Grants five tickets only when the user data is flagged as cheating; otherwise this button
    /// does nothing here.
    /// </summary>
    private void OnTopTicketButtonClickedCommand()
    {
        if(UserDataService.UserData.IsCheating)
        {
            UserDataService.EarnTicket(5, TransactionPlace.CHEAT);
        }
    }
    /// <summary>
    /// Reopens the collection that the reward box belongs to, by finding the user's set with the
    /// same id and passing it to OnSetSelected.
    /// </summary>
    private void OnFinishRewardItemUICommand()
    {
        if(RewardAssetSet != null)
        {
            var uset = GameController.Instance.MysteryService.UserMysterySetList.Where(x => x.MysterySetId == RewardAssetSet.MysterySetId).FirstOrDefault();
            OnSetSelected(uset);
        }
    }

    /// <summary>
    /// Converts gems into exactly the missing ticket count. On success it clears the shortfall and
    /// repeats the purchase with tickets for the remembered content; on failure nothing changes.
    /// </summary>
    private void OnNotEnoughCurrencyBuyCLicked()
    {
        GameController.Instance.MysteryService.ConvertCurrency(CurrencyType.CURRENCY_GEM, CurrencyType.CURRENCY_TICKET, RemainingTicket, (bool success) =>
        {
            if(success)
            {
                RemainingTicket = 0;
                BuyMysterySetContent(CurrencyType.CURRENCY_TICKET, _ContentForRemainingTicket);     
            }
        });
    }

    private void OnInfoClicked()
    {
    }

    /// <summary>
    /// Spends the refresh gem cost that MysteryService reports. Only when that spend succeeds are
    /// picks refilled, boxes regenerated and a reset event sent.
    /// </summary>
    private void OnRefreshCLicked()
    {
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, GameController.Instance.MysteryService.MysteryBoxRefreshGemCost, (bool success) =>
        {
            if(success)
            {
                UserDataService.RefillMysteryPicks(true);
                // Nine is the same box count that Init uses when no picks remain.
                GameController.Instance.MysteryService.RefreshBoxes(9);
                TenjinService.SendEvent("reset_mystery_box", 1);
            }
        }, TransactionPlace.MYSTERY_BOX, false);
    }

    /// <summary>
    /// Must run before the panel is used: it subscribes to pause, hides the menu bar and
    /// characters, and builds both lists. The box list is built only inside the server-time
    /// callback, so MysteryBoxList stays empty and IsServerTimeReady stays false until the server
    /// date check answers.
    /// </summary>
    public void Init(Parameters para)
    {
        _Token =  this.Subscribe<PauseGameMessage>(ResumeGame);
        GameController.Instance.MainMenuViewModel.ShowMainMenuBar = false;

        // With no picks left on entry, the boxes are regenerated before any list is built.
        if(UserDataService.UserData.MysteryBoxPick == 0)
        {
            GameController.Instance.MysteryService.RefreshBoxes(9);
        }

        // Captured before hiding, so that closing restores only what was visible.
        _wasShowingCustomers = GameController.Instance.CharacterService.CanSelectCharacter;
        if(_wasShowingCustomers)
        {
            GameController.Instance.CharacterService.HideCharacters();
        }

        Para = para;
        IsServerTimeReady = false;
        UserDataService.CheckAndUpdateNextGachaDate((DateTime dt) =>
        {
            GameController.Instance.Log("Server time ready");
            IsServerTimeReady = true;
            GameController.Instance.CanAutoShowMysteryPenal = false;

            MysteryBoxList = new ObservableCollection<MysteryBoxElementViewModel>(GameController.Instance.MysteryService.UserMysteryBoxList.Select(x => CreateMysteryBoxElementViewModel(x)));
            // Watches MysteryBoxPick so that spending the last pick reveals the remaining boxes;
            // the weak subscription is registered through AddDisposable.
            AddDisposable(UserDataService.UserData.WeakSubscribe(() => UserDataService.UserData.MysteryBoxPick, (s, e) =>
                                                                 {
                OnMysteryBoxPickChanged();
            }));
        });

        // Live time-limited or duration sets go into the first list, and every other set,
        // including ordinary sets with no time limit, goes into the second. The second list is
        // appended after the first, so a live limited set at level 5 comes before an ordinary set
        // at level 1, and each group keeps its unlock-level order.
        List<MysterySetElementViewModel> tempSetList = new List<MysterySetElementViewModel>();
        List<MysterySetElementViewModel> tempOutDateSetList = new List<MysterySetElementViewModel>();

        // User sets with no matching set are dropped before ordering by unlock level, as the loop
        // below skips them anyway.
        var allSets = GameController.Instance.MysteryService.UserMysterySetList.Where(x => x.State != MysteryService.UserMysterySetState.OUTDATE && x.State != MysteryService.UserMysterySetState.HIDDEN && x.State != MysteryService.UserMysterySetState.NONE).Where(x => GameController.Instance.MysteryService.GetMysterySet(x) != null).OrderBy(x => GameController.Instance.MysteryService.GetMysterySet(x).UnlockLevel).ToList();
        foreach(var uset in allSets)
        {
            var set = GameController.Instance.MysteryService.GetMysterySet(uset);
            if(set != null)
            {
                var setElementVM = CreateMysterySetElementViewModel(uset);
                if(set.IsTimeLimitSet || set.IsDurationSet)
                {
                    if(!GameController.Instance.MysteryService.IsLimitSetOutdated(set))
                    {
                        tempSetList.Add(setElementVM);
                        continue;
                    }
                }
                tempOutDateSetList.Add(setElementVM);
            }
        }

        tempSetList.AddRange(tempOutDateSetList);
        MysterySetList = new ObservableCollection<MysterySetElementViewModel>(tempSetList);
    }

    /// <summary>
    /// Stops the panel's tick action keyed by MysteryPanelView.TIME_KEY and drops the subscription
    /// so the handler fires once. It then closes through DoClose, which restores the menu bar and
    /// characters.
    /// </summary>
    private void ResumeGame(PauseGameMessage obj)
    {
        GameController.Instance.RemoveGameTickAction(MysteryPanelView.TIME_KEY);
        Unsubscribe(_Token);
        DoClose();
    }

    /// <summary>
    /// When the last pick is spent, every box still closed gets a generated reward and is set to
    /// SHOW. The boxes are visited in an order shuffled with MysteryService.Random, so the sequence
    /// of GenerateRewardItem calls differs from the list order.
    /// </summary>
    private void OnMysteryBoxPickChanged()
    {
        if(UserDataService.UserData.MysteryBoxPick == 0)
        {
            foreach(var item in MysteryBoxList.OrderBy(item => GameController.Instance.MysteryService.Random.Next()))
            {
                if(item.UserMysteryBox.State == UserMysteryBox.BoxState.CLOSE)
                {
                    GameController.Instance.MysteryService.GenerateRewardItem(item.UserMysteryBox, MysteryBoxTypeEnum.None, true);
                    GameController.Instance.MysteryService.SetBoxState(item.UserMysteryBox, UserMysteryBox.BoxState.SHOW);
                }
            }
        }
    }

    /// <summary>
    /// Wires each set element back to OnSetSelected.
    /// </summary>
    private MysterySetElementViewModel CreateMysterySetElementViewModel(UserMysterySet set)
    {
        MysterySetElementViewModel vm = new MysterySetElementViewModel();
        vm.UserMysterySet = set;
        vm.OnSelectedCallback = OnSetSelected;
        return vm;
    }

    /// <summary>
    /// Unless the user is cheating, a set whose level or quest is locked is ignored, and a set
    /// whose level bundle is not downloaded is ignored even when cheating. Otherwise the set is
    /// marked READY if it was PROGRESS or NEWS, and a view event is sent whose failure is only
    /// logged. Then the images are set, the content list is rebuilt, and CheckSetFinish is called.
    /// </summary>
    public void OnSetSelected(UserMysterySet uset)
    {
        MysterySet set = GameController.Instance.MysteryService.GetMysterySet(uset);

        if(!UserDataService.UserData.IsCheating)
        {
            if(!set.IsLevelUnlocked(UserDataService) || !set.IsQuestUnlocked(GameController.Instance.QuestService))
            {
                return;
            }
        }

        if(!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(set.UnlockLevel))
        {
            return;
        }

        if(uset.State == MysteryService.UserMysterySetState.PROGRESS || uset.State == MysteryService.UserMysterySetState.NEWS)
        {
            GameController.Instance.MysteryService.SetMysterySetState(uset, MysteryService.UserMysterySetState.READY);
        }

        try
        {
            TenjinService.SendEvent("view_collection", set.MysterySetId);
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }

        CollectionRewardImage = UserDataService.GetThumbnail(UserUnlockItem.GetUnlockTypeEnum(set.RewardContentTypeName), set.RewardContentId);

        CollectionImage = set.FullImagePath;

        // The content list is the dictionary value whose key has the same set id. It is shuffled
        // per device before each item is wrapped in an element with OnMysteryContentSelected as
        // its callback.
        var contentList = GameController.Instance.MysteryService.FullMysterySetDict.Where(x => x.Key.MysterySetId == set.MysterySetId).FirstOrDefault().Value;
        MysterySetContentList = new ObservableCollection<MysteryContentElementViewModel>(GetRandomMysterySetContent(contentList).Select(x => CreateMysteryContentElementViewModel(x)));

        CheckSetFinish(uset);
    }

    /// <summary>
    /// A FINISH set is moved to REWARD before the unlock item and reward gems are granted, so a
    /// later call with the same set grants nothing more. SelectedRewardMysterySet is set only in
    /// that case, while SelectedUserMysterySet is set on every call.
    /// </summary>
    public void CheckSetFinish(UserMysterySet uset)
    {
        MysterySet set = GameController.Instance.MysteryService.GetMysterySet(uset);
        if(uset.State == MysteryService.UserMysterySetState.FINISH)
        {   
            GameController.Instance.MysteryService.SetMysterySetState(uset, MysteryService.UserMysterySetState.REWARD);
            UserDataService.AddUserUnlockItem(set.RewardContentTypeName, set.RewardContentId);
            UserDataService.EarnGem(set.RewardGem, TransactionPlace.MYSTERY_SET_REWARD);
            SelectedRewardMysterySet = set;
            TenjinService.SendEvent("get_collection_final_reward", set.MysterySetId);
        }

        SelectedUserMysterySet = uset;
    }

    /// <summary>
    /// Draws items one at a time, without replacement, from a copy, leaving the input unchanged;
    /// with three items the index is taken from 0 to 2, then 0 to 1, then 0. The generator is
    /// seeded with the device id number, so the same list always comes out in the same order on one
    /// device. An empty input gives an empty list.
    /// </summary>
    private List<MysterySetContent> GetRandomMysterySetContent(List<MysterySetContent> mysterySetContentList)
    {
        List<MysterySetContent> randomeSetContentList = new List<MysterySetContent>();
        List<MysterySetContent> tempList = new List<MysterySetContent>(mysterySetContentList);
        System.Random random = new System.Random(GameController.Instance.DeviceIdNum);
        while(tempList.Count > 0)
        {
            int index = random.Next(0, tempList.Count);
            randomeSetContentList.Add(tempList[index]);
            tempList.RemoveAt(index);
        }
        return randomeSetContentList;
    }

    private MysteryContentElementViewModel CreateMysteryContentElementViewModel(MysterySetContent content)
    {
        MysteryContentElementViewModel vm = new MysteryContentElementViewModel();
        vm.MysterySetContent = content;
        vm.OnSelectedCallback = OnMysteryContentSelected;
        return vm;
    }

    /// <summary>
    /// Ignores content the user already owns, and all content while gems are at or above the cap.
    /// Otherwise the content becomes the selection that BuySelectedMysterySetContent buys.
    /// </summary>
    private void OnMysteryContentSelected(MysteryContentElementViewModel vm)
    {
        if(UserDataService.HasUserUnlockItem(vm.MysterySetContent))
        {
            return;
        }

        if(UserDataService.UserData.UserGem >= MaxGemAmount)
        {
            return;
        }

        SelectedMysterySetContentVM = vm;
    }

    public void BuySelectedMysterySetContent(CurrencyType type)
    {
        BuyMysterySetContent(type, SelectedMysterySetContentVM);
    }

    /// <summary>
    /// The gem price is the ticket cost converted by MysteryService.GetGemAmount, and the ticket
    /// price is the ticket cost itself. Any other currency leaves the amount at 0 and the event
    /// label empty.
    /// </summary>
    private void BuyMysterySetContent(CurrencyType type, MysteryContentElementViewModel contentVM)
    {
		MysteryContentElementViewModel temp = contentVM;

        int amount = 0;
        string currencyType = string.Empty;
        switch(type)
        {
            case CurrencyType.CURRENCY_GEM:
            amount = GameController.Instance.MysteryService.GetGemAmount(CurrencyType.CURRENCY_TICKET, temp.MysterySetContent.TicketCost);
            currencyType = "gem";
            break;
            case CurrencyType.CURRENCY_TICKET:
            amount = temp.MysterySetContent.TicketCost;
            currencyType = "ticket";
            break;
        }       


        GameController.Instance.SpendCurrency(type, amount, (bool success) =>
        {        
            if(success)
            {
                GameController.Instance.Log("temp");
                GameController.Instance.Log("MysterySetContentId: " + temp.MysterySetContent.MysterySetContentId);
                GameController.Instance.Log("MysterySetId: " + temp.MysterySetContent.MysterySetId);
                var uset = GameController.Instance.MysteryService.AddMysterySetContentItem(temp.MysterySetContent);
                SelectedMysterySetContentVM = null;

                // The box with id 99 carries the bought content's type and id, and assigning it to
                // RewardUserMysteryBox makes the reward view show that item.
                var mb = new UserMysteryBox();
				mb.UserMysteryBoxId = 99;
				mb.ContentTypeName = temp.MysterySetContent.ContentTypeName;
                mb.ContentId = temp.MysterySetContent.ContentId;

                RewardUserMysteryBox = mb;
                if(uset != null)
                {
                    if(uset.State == MysteryService.UserMysterySetState.PROGRESS || uset.State == MysteryService.UserMysterySetState.NEWS)
                    {
                        GameController.Instance.MysteryService.SetMysterySetState(uset, MysteryService.UserMysterySetState.READY);
                    }
                }
                // The event name ends with the currency label, for example
                // unlock_collection_item_by_ticket.
                TenjinService.SendEvent(string.Format("unlock_collection_item_by_{0}", currencyType), temp.MysterySetContent.MysterySetId);
            }
            else
            {
                // Only a failed ticket purchase records a shortfall: cost 12 with 5 tickets held
                // sets RemainingTicket to 7 and remembers the content for
                // OnNotEnoughCurrencyBuyCLicked. A failed gem purchase changes nothing here.
                if(type != CurrencyType.CURRENCY_GEM)
                {
                    RemainingTicket = amount - UserDataService.UserData.UserTicket;
                    _ContentForRemainingTicket = temp;
                    SelectedMysterySetContentVM = null;
                }
            }
        }, TransactionPlace.UNLOCK_MYSTERY_CONTENT, false);
    }

    private MysteryBoxElementViewModel CreateMysteryBoxElementViewModel(UserMysteryBox box)
    {
        MysteryBoxElementViewModel vm = new MysteryBoxElementViewModel();
        vm.UserMysteryBox = box;
        vm.OnOpenCallback = OnBoxOpen;
        return vm;
    }

    /// <summary>
    /// A closed box with picks left becomes the reward box at the tapped position. A closed box
    /// with no picks left, while gems are under the cap, shows a refresh alert with the remaining
    /// time and gem cost, whose confirm action calls OnRefreshCLicked after half a second. Boxes
    /// that are not CLOSE are ignored.
    /// </summary>
    private void OnBoxOpen(UserMysteryBox box, Vector3 position)
    {
        if(GameController.Instance.MysteryService.HasMysteryBoxPickLeft && box.State == UserMysteryBox.BoxState.CLOSE)
        {
            try
            {
                TenjinService.SendEvent("open_mystery_box", 1);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            OpenBoxPosition = position;
            RewardUserMysteryBox = box;
        }
        else if(box.State == UserMysteryBox.BoxState.CLOSE && UserDataService.UserData.UserGem < MaxGemAmount)
        {
            ShowAlert(AlertFactory.CreateMysteryBoxRefreshAlert(GetTimeString(GameController.Instance.MysteryService.RefreshRemainTime), GameController.Instance.MysteryService.MysteryBoxRefreshGemCost), () =>
            {        
                GameController.Instance.Delay(0.5f, () =>
                {
                OnRefreshCLicked();
                });
            });
        }
    }

    /// <summary>
    /// Reverses Init's UI changes before the base close: the menu bar is turned back on, and
    /// characters are shown only if Init hid them.
    /// </summary>
    protected override bool DoClose()
    {
        GameController.Instance.MainMenuViewModel.ShowMainMenuBar = true;
        if(_wasShowingCustomers)
        {
            GameController.Instance.CharacterService.ShowCharacters(true);
        }

        return base.DoClose();
    }

    /// <summary>
    /// When a requester with a callback exists, it is answered with null before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Passed to Init, which keeps it in Para.
    /// </summary>
    public class Parameters
    {
        public int SelectedSetId { get; set; }
    }
}
