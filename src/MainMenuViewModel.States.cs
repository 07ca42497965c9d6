/*
 * Enter and leave handlers for each main-menu state (Normal, Order, Decorate, DressUp, Popup,
 * Contest, BoostTips, BoostSoldOut, Map) set GameController flags, the selected tab index and slot
 * panel visibility. Most enter handlers save SlotPanel.IsShow into _slotBarIsActive, and the
 * matching leave handlers put it back. The Popup state drains QueuePopupService one entry at a
 * time: DoPopup dequeues one entry and shows its panel, and that panel's close callback calls
 * DoPopup again, until an empty queue returns the menu to Normal. Helpers at the end open the
 * mystery, IAP and full-screen loading panels, and OnTapScreen returns to Normal when that is
 * allowed.
 */
using System;
using System.Collections;
using Cirrious.CrossCore;
using EvdaFen;
using EvdaFen.Threading;
using SellaZo.Services;
using SellaZo.Models.DB;
using UnityEngine;

public partial class MainMenuViewModel : BaseViewModel
{
	/// <summary>
	/// Set from QuestService on each entry into Normal state. Change notification is raised only
	/// when the name differs, so entering again with the same thumbnail does not refresh bindings.
	/// </summary>
	public string TextureQuestCharacterIconName
	{
		get { return _textureQuestCharacterIconName; }
		set
		{
			if (_textureQuestCharacterIconName != value)
			{
				_textureQuestCharacterIconName = value;
				RaisePropertyChanged(() => TextureQuestCharacterIconName);
			}
		}
	}

	/// <summary>
	/// Resolved lazily from the Mvx container on first use and cached. If the container cannot
	/// resolve the service, the getter returns null and tries again on the next access.
	/// </summary>
	public OmgCrossPromoService CrossPromoService
	{
		get
		{
			if (_crossPromoService == null && Mvx.CanResolve<OmgCrossPromoService>())
			{
				_crossPromoService = Mvx.Resolve<OmgCrossPromoService>();
			}
			return _crossPromoService;
		}
	}

	#region Normal State
	/// <summary>
	/// Re-enables normal furniture and character actions and refreshes quest and slot data. It then
	/// takes exactly one of three paths: auto-show the mystery panel, jump to Popup state after a
	/// Contest that finished a quest, or log the screen and check for queued level-up and contest
	/// popups.
	/// </summary>
	private void OnEnterNormalState(ChangeStateBaseParameter param)
	{
		GameController.Instance.FurnitureService.CanDoNormalAction = true;
		GameController.Instance.CharacterService.CanDoNormalAction = true;
		GameController.Instance.ResetIdleTimer();
		TextureQuestCharacterIconName = GameController.Instance.QuestService.GetAvailCharacterThumbnail();
		GameController.Instance.QuestService.RefreshNewQuestIndicator();
		// Characters are shown again only when CanSelectCharacter reports false.
		if (!GameController.Instance.CharacterService.CanSelectCharacter)
		{
			GameController.Instance.CharacterService.ShowCharacters(true);
		}

		MultiBoutiquesPanelViewModel.CheckForReadyOrders();

		// refresh timer
		SlotPanel.UpdateSlotsTime();
		RefreshReadyContestCount();

		// All five checks must pass: mystery not locked, first item unlocked, auto-show allowed,
		// server time ready and at least one box pick left. The panel opens through a coroutine
		// queued on the main thread.
		if (!GameController.Instance.IsMysteryLocked && GameController.Instance.MysteryService.IsUnlockFirstItem && GameController.Instance.CanAutoShowMysteryPenal && GameTime.IsStartGameServerTimeReady && UserDataService.UserData.MysteryBoxPick > 0) {
			UIThreadDispatcher.Instance.EnqueueOnMainThread (CheckAndShowMysteryPanel ());
		} else if (_preState == MainState.Contest && GameController.Instance.QuestService.HaveFinishedQuest) {
			StateService.Instance.GoToPopupState ();
		} else {
			//  GA Screen Tracking
			if (GameController.Instance.QueuePopupService.QueueCount == 0) {
				OmgGoogleAnalyticsService.Instance.LogScreen ("MainMenu");
			}
			// A queued level-up starts the popup chain. Contest popups are still considered below,
			// but _triggerContestPopups needs an empty queue.
			if (GameController.Instance.QueuePopupService.HaveLevelUpPopupInQueue ()) {
				StateService.Instance.GoToPopupState ();
			}
			// Contest popups are not triggered on the first launch.
			if (!isFirstLaunch)
				_triggerContestPopups ();
		}
		StatusBar.ContestIndicatorViewModel.Refresh();
	}

	/// <summary>
	/// Acts only after returning from Order or Decorate, and only with an empty popup queue and no
	/// finished quest. If the player cannot join a contest, the winner panel is tried; otherwise
	/// the result panel is tried.
	/// </summary>
	private void _triggerContestPopups()
	{
		if (_preState == MainState.Order || _preState == MainState.Decorate)
		{
			if (GameController.Instance.QueuePopupService.QueueCount == 0 && !GameController.Instance.QuestService.HaveFinishedQuest)
			{
				if (!GameController.Instance.ContestService.CanJoinContest)
				{
					TryShowContestWinner();
				}
				else
				{
					TryShowContestResult();
				}
			}
		}
	}

	/// <summary>
	/// The parameters match a PropertyChanged handler, so this can be subscribed to change events.
	/// It can also be called directly with no arguments. Either way it copies UserContestCount into
	/// ReadyContestCount.
	/// </summary>
	public void RefreshReadyContestCount(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
	{
		ReadyContestCount = UserDataService.UserData.UserContestCount;
	}

	/// <summary>
	/// Undoes the Normal-state permissions, so furniture and characters ignore normal actions while
	/// another state is active.
	/// </summary>
	private void OnLeaveNormalState()
	{
		GameController.Instance.FurnitureService.CanDoNormalAction = false;
		GameController.Instance.CharacterService.CanDoNormalAction = false;
	}
	#endregion

	#region Order State
	/// <summary>
	/// Selects tab 0 and keeps the slot panel visible, non-hideable and shortened. The panel's
	/// previous visibility is saved for OnLeaveOrderState. The parameter is cast without a check,
	/// so it must be a ChangeToOrderStateParameter.
	/// </summary>
	private void OnEnterOrderState(ChangeStateBaseParameter param)
	{
		GameController.Instance.IsOrderTabOpen = true;
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		ChangeToOrderStateParameter orderParam = (ChangeToOrderStateParameter)param;

		SelectedIndex = 0;
		_slotBarIsActive = SlotPanel.IsShow;
		SlotPanel.IsShow = true;
		SlotPanel.CanHide = false;
		SlotPanel.ShortenList = true;
		RaisePropertyChanged(() => OrderViewModel);
		// Only positive ids count. A product takes priority, and its tab is Brand when BrandId is
		// set, else Catogory, else None. Without a product, brand wins over category. Example:
		// ProductId 5, BrandId 2, CategoryId 3 gives ChooseProduct(5, Brand). All zeros preselect
		// nothing.
		if (orderParam.ProductId > 0 || orderParam.CategoryId > 0 || orderParam.BrandId > 0)
		{
			if (orderParam.ProductId > 0)
			{
				if (orderParam.BrandId > 0)
				{
					this.OrderViewModel.ChooseProduct(orderParam.ProductId, OrderViewModel.OrderTab.Brand);
				}
				else if (orderParam.CategoryId > 0)
				{
					this.OrderViewModel.ChooseProduct(orderParam.ProductId, OrderViewModel.OrderTab.Catogory);
				}
				else
				{
					this.OrderViewModel.ChooseProduct(orderParam.ProductId, OrderViewModel.OrderTab.None);
				}
			}
			else if (orderParam.BrandId > 0)
			{
				this.OrderViewModel.ChooseBrand(orderParam.BrandId);
			}
			else if (orderParam.CategoryId > 0)
			{
				this.OrderViewModel.ChooseCategory(orderParam.CategoryId);
			}
		}
		OrderViewModel.OnEnter();

		//  GA Screen Tracking
		OmgGoogleAnalyticsService.Instance.LogScreen("Order");
	}

	/// <summary>
	/// Restores the slot panel visibility saved on entry and shows coins, XP and slot-bar expansion
	/// in the header again.
	/// </summary>
	private void OnLeaveOrderState()
	{
		GameController.Instance.IsOrderTabOpen = false;
		SlotPanel.IsShow = _slotBarIsActive;
		UpdateHeaderUI(new HeaderUIMessage(this){ShowCoinGems = true, ShowXP = true, CanExpandSlotBar = true});
		OrderViewModel.OnLeave();
	}
	#endregion

	#region Decorate State
	/// <summary>
	/// Selects tab 1, saves and then hides the slot panel, and hides characters. The parameter is
	/// kept in _decorateStateParam because the ShowDecorateShortCut coroutine and the delayed
	/// contest callbacks read it later.
	/// </summary>
	private void OnEnterDecorateState(ChangeStateBaseParameter param)
	{
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		SelectedIndex = 1;
		_slotBarIsActive = SlotPanel.IsShow;
		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;
		GameController.Instance.CharacterService.HideCharacters();
		GameController.Instance.IsDecorateTabOpen = true;
		_decorateStateParam = (ChangeToDecorateStateParameter)param;
		// This time ShowDecorateShortCut will run on change decoration mode. so add some waitTime
		UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowDecorateShortCut());

		// The contest comes from the indicator's active contest id. With a tip requested and a
		// contest found, the tip shows after 10 frames with Duration 3, and closing it opens
		// contest details if ShowContestIndicator is set. Without a tip, or with no contest,
		// details open after 10 frames when requested.
		Contest contest = UserDataService.GetContest(StatusBar.ContestIndicatorViewModel.ActiveContestId);
		if(_decorateStateParam.ShowContestTip && contest != null){
			GameController.Instance.DelayFrame(10, () =>{
				ContestTipViewModel.Parameters p = new ContestTipViewModel.Parameters();
				p.Title = contest.Title;
				p.TipImagePath = contest.TipImagePath;
				p.Duration = 3;
		 
				ShowViewModel<ContestTipViewModel>(p, null, a => {
					if(_decorateStateParam.ShowContestIndicator){
						UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
							StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute(null);
						});
					}
				});
			});
		}else if(_decorateStateParam.ShowContestIndicator){
			GameController.Instance.DelayFrame(10, () =>{
				StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute(null);
			});
		}
	}

	/// <summary>
	/// Waits for the end of the frame, then picks the first match. A positive ManuId selects a
	/// manufacturer. Any nonzero TypeId, negative included, selects a furniture type. A positive
	/// FurnitureId on its own is looked up to find its type. DecorateViewModel.OnEnter runs in
	/// every case.
	/// </summary>
	private IEnumerator ShowDecorateShortCut()
	{
		// wait one frame to make sure Decorate State are activating
		yield return new WaitForEndOfFrame();

		if (_decorateStateParam.ManuId > 0)
		{
			DecorateViewModel.ChooseManufacturer(_decorateStateParam.ManuId, _decorateStateParam.FurnitureId);
		}
		else if (_decorateStateParam.TypeId > 0 || _decorateStateParam.TypeId < 0)
		{
			DecorateViewModel.ChooseFurnitureType(_decorateStateParam.TypeId, _decorateStateParam.FurnitureId);
		}
		else if (_decorateStateParam.FurnitureId > 0)
		{
			// A fresh DECO filter replaces the current decoration filter before the furniture's
			// type is chosen.
			UserDataService.DecoFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DECO);
			var furniture = UserDataService.GetFurniture(_decorateStateParam.FurnitureId);
			if (furniture != null)
			{
				DecorateViewModel.ChooseFurnitureType(furniture.FurnitureTypeId, furniture.FurnitureId);
			}
			else
			{
				Debug.Log("Attempt ShowDecorateShortCut but invalid params");
			}
		}
		DecorateViewModel.OnEnter();

		//  GA Screen Tracking
		OmgGoogleAnalyticsService.Instance.LogScreen("Decorate");
	}

	/// <summary>
	/// Reverses the Decorate entry. It restores the saved slot visibility and the header,
	/// re-enables tap-to-close, shows characters and clears the decorate flag.
	/// </summary>
	private void OnLeaveDecorateState()
	{
		SlotPanel.IsShow = _slotBarIsActive;
		UpdateHeaderUI(new HeaderUIMessage(this){ShowCoinGems = true, ShowXP = true, CanExpandSlotBar = true});
		DecorateViewModel.OnLeave();

		GameController.Instance.CanClickToClose = true;
		GameController.Instance.CharacterService.ShowCharacters(true);
		GameController.Instance.IsDecorateTabOpen = false;
	}
	#endregion

	#region DressUp State
	/// <summary>
	/// Selects tab 2 and calls DressupViewModel.OnEnter before the sub-state view is chosen. The
	/// header then hides coins and XP and forces the slot bar hidden. A sub-state that matches no
	/// case opens no extra view.
	/// </summary>
	private void OnEnterDressUpStaffState(ChangeStateBaseParameter param)
	{
		GameController.Instance.IsDressupTabOpen = true;
		SelectedIndex = 2;
		ChangeToDressUpStateParameter dressupParam = (ChangeToDressUpStateParameter)param;
		DressupViewModel.OnEnter();
		switch (dressupParam.SubState)
		{
			case ChangeToDressUpStateParameter.DressupSubState.Staff:
				DressupViewModel.ShowStaff(dressupParam);
				break;
			case ChangeToDressUpStateParameter.DressupSubState.Mannequin:
				DressupViewModel.ShowMannequin(dressupParam);
				break;
			case ChangeToDressUpStateParameter.DressupSubState.Contest:
				Contest contest = UserDataService.GetContest(StatusBar.ContestIndicatorViewModel.ActiveContestId);
					DressupViewModel.ShowContestWithStaff(dressupParam.Character, dressupParam.ContestId, showContestTip: dressupParam.ShowContestTip);
				break;
		}
		UpdateHeaderUI(new HeaderUIMessage(this){ShowCoinGems = false, ShowXP = false, CanExpandSlotBar = false, ForceHideSlotBar = true});
	}

	private void OnLeaveDressUpStaffState()
	{
		GameController.Instance.IsDressupTabOpen = false;
		UpdateHeaderUI(new HeaderUIMessage(this){ShowCoinGems = true, ShowXP = true, CanExpandSlotBar = true});
		DressupViewModel.OnLeave();
	}
	#endregion

	#region Popup State
	/// <summary>
	/// Entering Popup state starts the chain with one immediate step.
	/// </summary>
	private void OnEnterPopupState(ChangeStateBaseParameter param)
	{
		DoPopup();
	}

	/// <summary>
	/// Both report panels are opened together, and the popup chain resumes once both are closed.
	/// </summary>
	public void Show()
	{
		// Both close callbacks share this captured counter. The first close takes it from 2 to 1
		// and does nothing; the second takes it to 0 and resumes, in either closing order.
		int openReports = 2;
		Action<object> reportClosed = t =>
		{
			if (--openReports == 0) {
				DoPopup();
			}
		};
		ShowViewModel<ReturningSalesReportPanelViewModel>(null, null, reportClosed);

		ShowViewModel<SalesReportPanelViewModel>(null, null, reportClosed);
	}

	/// <summary>
	/// A delay of zero or less runs the chain step at once with an empty previousState. Otherwise
	/// characters are hidden when the delay ends, and then the step runs.
	/// </summary>
	public void DoPopup(float delay = 0f){
		if(delay <= 0f){
			DoPopup(string.Empty);
		}
		else{
			GameController.Instance.Delay(delay, ()=>{
				GameController.Instance.CharacterService.HideCharacters();
				DoPopup(string.Empty);
			});
		}
	}

	/// <summary>
	/// One step of the popup chain. It returns early when paused or when GameController is gone. It
	/// hides the slot panel and characters and dequeues a single entry. Most branches show one
	/// panel whose close callback calls DoPopup again; branches that show nothing call it directly.
	/// previousState is forwarded to the social panels.
	/// </summary>
	public void DoPopup(string previousState)
	{
		if (IsPaused) {
			return;
		}
		// Unity's bool conversion makes this true when the controller is null or destroyed.
		if (!GameController.Instance) {
			return;
		}
		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;
		GameController.Instance.CharacterService.HideCharacters();
		var item = GameController.Instance.QueuePopupService.DequeuePopupState();
		// None means the queue is empty. Only then does the menu go back to Normal state, and
		// any interstitial flagged by an earlier level-up or quest reward is shown once and the
		// flag cleared.
		if (item == QueuePopupService.QueuePopupState.None)
		{
			// If the state is already Normal, nothing happens and ShowAdsAfterGoNormalState stays
			// set for a later pass.
			if (_state != MainState.Normal)
			{
				StateService.Instance.GoToNormalState();
				if (ShowAdsAfterGoNormalState) {
					GameController.Instance.TryWaitAndShowInterstitalAds ();
					ShowAdsAfterGoNormalState = false;
				}
			}
		}
		else if (item == QueuePopupService.QueuePopupState.Levelup)
		{
			// The level-up panel appears only when the level is above lastLevelUp, which is
			// updated on close. Example: lastLevelUp 4 and level 5 show the panel and set it to 5.
			// A second Levelup entry at level 5 then just moves on.
			CurrentLevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
			if (lastLevelUp < UserDataService.UserData.UserLevel) {
				RaisePropertyChanged(() => XpBarLabelText);
				RaisePropertyChanged(() => XpBarProgress);
				ShowViewModel<LevelUpPanelViewModel>(null, null, (t)=>{
					ShowAdsAfterGoNormalState = true;
					lastLevelUp = UserDataService.UserData.UserLevel;
					DoPopup();
				});
				GameController.Instance.SoundService.PlaySoundEffect("LevelUp");
			} else if (UserDataService.UserData.UserLevel == int.Parse (UserDataService.GetGeneralConfigValue (GeneralConfigType.SocialJoinClubLevel))) {
				DoPopup ();
			} else {
				DoPopup ();
			}
		}
		else if (item == QueuePopupService.QueuePopupState.QuestReward)
		{
			// Any AlertView found in the scene is closed before the reward panel opens.
			var alertView = GameObject.FindObjectOfType<AlertView>();
			if (alertView != null)
			{
				alertView.DoClose();
			}
			ShowViewModel<QuestRewardViewModel>(null, null, (t)=>{
				ShowAdsAfterGoNormalState = true;
				DoPopup();
			});
		}
		else if (item == QueuePopupService.QueuePopupState.QuestAutoStart)
		{
			// The pending quest id is read and then reset, and the quest is marked not new. If its
			// opening dialog cannot play, the chain moves on. Otherwise the dialog is shown and
			// the quest is registered as auto-started. The quest-opened statistic is logged in
			// both cases.
			var questId = GameController.Instance.QuestService.GetNewQuestId();
			GameController.Instance.QuestService.ResetNewQuest();
			var quest = GameController.Instance.QuestService.GetQuest(questId);
			if (quest != null)
			{
				quest.IsNew = false;
				if (!UserDataService.CanPlayDialog(quest.OpenDialogId))
				{
					DoPopup ();
				}
				else{
				var dialogVmParam = new SingleAvatarDialogViewModel.Parameters();
				dialogVmParam.SlideShowId = quest.OpenDialogId;
				ShowViewModel<SingleAvatarDialogViewModel>(dialogVmParam, null, (t)=>{
					DoPopup();
				});
				GameController.Instance.QuestService.RegisterAutoStartQuestId(questId);
				// Enqueued right after the dialog opens. When the dialog closes and DoPopup runs
				// again, the task panel comes next.
				GameController.Instance.QueuePopupService.EnqueuePopupState(
					QueuePopupService.QueuePopupState.TaskPanelShow);
				}
				StatisticsService.LogNewQuestOpened(quest.QuestId);
			}
		}
		else if (item == QueuePopupService.QueuePopupState.QuestPanelShow)
		{
			ShowViewModel<QuestPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if (item == QueuePopupService.QueuePopupState.CrossPromoGreeting)
		{
			var dialogVmParam = new SingleAvatarDialogViewModel.Parameters();
			dialogVmParam.SlideShowId = -1;
			ShowViewModel<SingleAvatarDialogViewModel>(dialogVmParam, null, (t)=>{
				// The chain resumes only from the callback of CheckHaveFinishData, after the
				// greeting dialog closes.
				CrossPromoService.CheckHaveFinishData(()=>{
					DoPopup();
				});
			});
		}
		else if (item == QueuePopupService.QueuePopupState.CrossPromoFarewell)
		{
			var dialogVmParam = new SingleAvatarDialogViewModel.Parameters();
			dialogVmParam.SlideShowId = -1;
			ShowViewModel<SingleAvatarDialogViewModel>(dialogVmParam, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.TaskPanelShow){
			ShowViewModel<QuestPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.SmartAds){
			ShowViewModel<SmartAdsPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.SpecialDeal){
			ShowViewModel<SpecialDealViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.SalesReport){
			ShowViewModel<SalesReportPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ReturningSalesReport){
			ShowViewModel<ReturningSalesReportPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ContestWinner){
			ShowViewModel<ContestWinnerPanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ContestResult){
			// Skipped straight to the next entry when no contest result data is waiting.
			if(GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0){
				ShowViewModel<ContestResultPanelViewModel>(null, null, (t)=>{
					DoPopup();
				});
			}else{
				DoPopup();
			}
		}
		else if(item == QueuePopupService.QueuePopupState.ContestStarted){
			// The close result is cast to bool. When it is true, the chain is not resumed here;
			// TryShowContestStartedPopup runs either way.
			ShowViewModel<ContestStartedPanelViewModel>(null, null, (IsGoContest)=>{
				TryShowContestStartedPopup();
				if(!(bool)IsGoContest){
					DoPopup();
				}
			});
		}
		else if(item == QueuePopupService.QueuePopupState.Profile){
			// The social media service is registered again when chat is not connected or the club
			// is disconnected.
			if (!ChatService.IsConnected || ClubService.ClubStatus == ClubStatus.DISCONNECTED) {
				Setup.RegisterSocialMediaService();
			} 
			ProfilePanelViewModel.Params p = new ProfilePanelViewModel.Params();
			p.PreviousState = previousState;
			ShowViewModel<ProfilePanelViewModel> (p, null, (t) => {
				// A non-null close result is passed as previousState, so it becomes the next
				// social panel's PreviousState.
				if (t != null) {
					DoPopup (t.ToString ());
				} else {
					DoPopup ();
				}
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ClubInfoEdit){
			ClubInfoEditViewModel.Params p = new ClubInfoEditViewModel.Params ();
			p.PreviousState = previousState;
			ShowViewModel<ClubInfoEditViewModel>(p, null, 
				(t)=>{if (t != null) {
						DoPopup (t.ToString ());
					} else {
						DoPopup ();
					}
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ClubFind){
			ClubFindPanelViewModel.Params p = new ClubFindPanelViewModel.Params();
			p.PreviousState = previousState;
			ShowViewModel<ClubFindPanelViewModel> (p, null, (t) => {
				if (t != null) {
					DoPopup (t.ToString ());
				} else {
					DoPopup ();
				}
			});
		}
		else if(item == QueuePopupService.QueuePopupState.ClubCreate){
			ClubCreatePanelViewModel.Params p = new ClubCreatePanelViewModel.Params ();
			// This panel takes the previous state through FROM rather than PreviousState.
			p.FROM = previousState;
			ShowViewModel<ClubCreatePanelViewModel>(p, null, (t)=>{
				if (t != null) {
					DoPopup (t.ToString ());
				} else {
					DoPopup ();
				}
				});
		}
		else if(item == QueuePopupService.QueuePopupState.ClubInfo){
			GameController.Instance.LogError("ClubService.SelectedClubId: "+ClubService.SelectedClubId);
			ClubInfoPanelViewModel.Params p = new ClubInfoPanelViewModel.Params();
			// Opens the info panel for ClubService.SelectedClubId, which is logged just before.
			p.clubId = ClubService.SelectedClubId;
			p.PreviousState = previousState;
			ShowViewModel<ClubInfoPanelViewModel>(p, null, 
				(t)=>{ 
					if (t != null) {
						DoPopup (t.ToString ());
					} else {
						DoPopup ();
					}
				});
		}
		else if (item == QueuePopupService.QueuePopupState.GooglePanelShow)
		{
			ShowViewModel<GooglePanelViewModel>(null, null, (t)=>{
				DoPopup();
			});
		}
		else if (item == QueuePopupService.QueuePopupState.JoinClub)
		{
			//Send GA Join Club
			OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Join_Club",int.Parse(DynamoDBService.MyUserProfile.user_level));
			GameController.Instance.StatusBarViewModel.IsOpenChat = false;
			GameController.Instance.StatusBarViewModel.OnOpenPopup();
			SimplePopupViewModel.Parameter p = new SimplePopupViewModel.Parameter();
			p.Title = "Joined Club!";
			p.Message = string.Format("Congratulations! You were accepted into {0}!",ClubService.MyClubInfo.ClubDisplayName);
			p.Done = "Okay";
			// The popup's text goes through the static SimplePopupViewModel.Params, so
			// ShowViewModel is called with null parameters.
			SimplePopupViewModel.Params = p;
			ShowViewModel<SimplePopupViewModel>(null, null, t =>
				{
					DoPopup();
				});
		}
		else if (item == QueuePopupService.QueuePopupState.ChangeLeader)
		{
			GameController.Instance.StatusBarViewModel.OnOpenPopup();
			SimplePopupViewModel.Parameter p = new SimplePopupViewModel.Parameter();
			p.Title = "Leader Change!";
			p.SubTitle = "Congratulations";
			p.Message = string.Format("you are now the leader of {0}!",ClubService.MyClubInfo.ClubDisplayName);
			p.Done = "Okay";
			SimplePopupViewModel.Params = p;
			ShowViewModel<SimplePopupViewModel>(null, null, t =>
				{
					DoPopup();
				});
		}
		else if (item == QueuePopupService.QueuePopupState.MysteryBox)
		{
			// Passing a close callback makes ShowMysteryPanel take its callback path instead of
			// choosing the next state on its own.
			ShowMysteryPanel(0, ()=>{
				DoPopup();
			});
		}
		else if (item == QueuePopupService.QueuePopupState.DailySpecial)
		{
			ShowDailySpecial(()=>{
				DoPopup();
			});
		}
	}

	/// <summary>
	/// Makes the slot panel hideable again, restores the last saved visibility and shows
	/// characters.
	/// </summary>
	private void OnLeavePopupState()
	{
		SlotPanel.CanHide = true;
		SlotPanel.IsShow = _slotBarIsActive;
		GameController.Instance.CharacterService.ShowCharacters(true);
	}
	#endregion

	#region Contest State
	/// <summary>
	/// Selects tab 3 and saves and hides the slot panel. CanClickToClose is set to false, so
	/// OnTapScreen cannot leave the contest, and the contest indicator is hidden.
	/// </summary>
	private void OnEnterContestState(ChangeStateBaseParameter param)
	{
		ChangeToContestStateParameter contestParam = (ChangeToContestStateParameter)param;
		
		_slotBarIsActive = SlotPanel.IsShow;

		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;

		SelectedIndex = 3;
		GameController.Instance.CharacterService.HideCharacters();
		ContestViewModel.OnEnter(contestParam.ContestId, contestParam.IsSnapshot);
		GameController.Instance.CanClickToClose = false;
		StatusBar.ContestIndicatorViewModel.OnCanShowChanged(false);
	}

	/// <summary>
	/// Restores slot visibility and tap-to-close and shows characters again.
	/// </summary>
	private void OnLeaveContestState()
	{
		SlotPanel.IsShow = _slotBarIsActive;
		SlotPanel.CanHide = true;

		ContestViewModel.OnLeave();
		GameController.Instance.CharacterService.ShowCharacters(true);
		GameController.Instance.CanClickToClose = true;
	}
	#endregion

	#region BoostTips State
	/// <summary>
	/// Switches the boost panel to tips mode and selects index 5.
	/// </summary>
	private void OnEnterBoostTipsState(ChangeStateBaseParameter param)
	{
		BoostUpPanelViewModel.ChnageToTipsBoostMode();
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		SelectedIndex = 5;
	}

	private void OnLeaverBoostTipsState()
	{
		// Unlike the Order, Decorate, DressUp and Contest leave handlers, this resets
		// SelectedIndex to -1.
		SelectedIndex = -1;
	}
	#endregion

	#region BoostSoldOut State
	/// <summary>
	/// Switches the boost panel to sold-out mode and selects index 6; leaving resets the index to
	/// -1.
	/// </summary>
	private void OnEnterBoostSoldOutState(ChangeStateBaseParameter param)
	{
		BoostUpPanelViewModel.ChnageToSoldOutBoostMode();
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		SelectedIndex = 6;
	}

	private void OnLeaverBoostSoldOutState()
	{
		SelectedIndex = -1;
	}
	#endregion

	#region Map State
	private void OnEnterMapState(ChangeStateBaseParameter param)
	{
		// switchingMap stays true for as long as the Map state is active and is cleared on leave.
		GameController.Instance.switchingMap = true;
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		SelectedIndex = 4;
	}

	private void OnLeaveMapState()
	{
		GameController.Instance.switchingMap = false;
		SelectedIndex = -1;
	}
	#endregion

	/// <summary>
	/// Always closes status bar popups and clears EnableBoostToggle. It returns to Normal only when
	/// tap-to-close is allowed, the state is neither Popup nor Normal, no decorate snapshot is in
	/// progress, and the boutiques panel exists and is not loading.
	/// </summary>
	public void OnTapScreen()
	{
		StatusBar.CloseStatusBarPopups(false);
		if (GameController.Instance.CanClickToClose && _state != MainState.Popup 
			&& GameController.Instance.MainMenuViewModel.DecorateViewModel.IsSnapShot == false 
			&& MultiBoutiquesPanelViewModel != null && !MultiBoutiquesPanelViewModel.IsLoading
			&& _state != MainState.Normal)
		{
			StateService.Instance.GoToNormalState();
		}
		EnableBoostToggle = false;
	}

	/// <summary>
	/// The callback is passed inside the panel's parameters, not as a close callback.
	/// </summary>
	public void ShowFullScreenLoadingPanel(FullScreenLoadingPanelViewModel.LoadType loadType, int id, Action callBack = null)
	{
		FullScreenLoadingPanelViewModel.Parameters p = new FullScreenLoadingPanelViewModel.Parameters();
		p.LoadType = loadType;
		p.Id = id;
		p.Callback = callBack;
		ShowViewModel<FullScreenLoadingPanelViewModel>(p);
	}

	/// <summary>
	/// Hides the slot panel, sets the mystery flag and hides the close-up asset. On close it
	/// returns early if paused or if the controller is gone. Otherwise it restores the asset and
	/// clears the flag, then runs the given callback. Without a callback it enters Popup state if
	/// allowed, else Normal, and shows characters.
	/// </summary>
	public void ShowMysteryPanel(int setId = 0, Action closeCallBack = null)
	{
		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;

		GameController.Instance.Log("Show Mystery: " + setId);
		GameController.Instance.IsMysteryPanelShowing = true;
		OrderViewModel.HideCloseUpAsset();
		Action tempCallBack = closeCallBack;
		MysteryPanelViewModel.Parameters p = new MysteryPanelViewModel.Parameters();
		p.SelectedSetId = setId;
		ShowViewModel<MysteryPanelViewModel>(p, null, (object temp)=>{
			if(IsPaused){
				return;
			}
			if(!GameController.Instance){
				return;
			}
			OrderViewModel.ShowCloseUpAsset();
			GameController.Instance.IsMysteryPanelShowing = false;

			if (tempCallBack != null)
			{
				tempCallBack();
			}
			else if (GameController.Instance.CanGoPopupState())
			{
				StateService.Instance.GoToPopupState();
			}
			else
			{
				if (CurrentState != MainState.Normal)
				{
					StateService.Instance.GoToNormalState();
				}
				GameController.Instance.CharacterService.ShowCharacters(true);
			}
		});
	}

	public void ShowIapPanel(CurrencyType Currency, int requiredAmount = 0, Action callback = null)
	{
		GameController.Instance.IsIapPanelShowing = true;
		OrderViewModel.HideCloseUpAsset();

		// The callback is kept in a field and read when the panel closes, so a second call before
		// then replaces the first callback. IsIapPanelShowing is cleared only after the callback
		// has run.
		_onIapPanelClosedCallback = callback;
		IapPanelViewModel.Parameters p = new IapPanelViewModel.Parameters();
		p.CurrencyType = Currency;
		p.RequiredAmount = requiredAmount;
		ShowViewModel<IapPanelViewModel>(p, null, temp=>{
			OrderViewModel.ShowCloseUpAsset();

			if (_onIapPanelClosedCallback != null)
			{
				_onIapPanelClosedCallback();
			}

			GameController.Instance.IsIapPanelShowing = false;
		});
	}
}
