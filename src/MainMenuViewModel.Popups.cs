/*
 * Handles the main menu's popups, commands and state switching, plus developer test panels for
 * spawning staff and previewing dialog animations. Commands are built lazily and mostly add an
 * entry to QueuePopupService, then ask StateService for the Popup state. StateService's requests
 * come back as ChangeStateMessage and are handled by ChangeState, which runs the leave handler for
 * the old MainState and then the enter handler for the new one. The return-to-game path
 * (ShowReturnPopups, ViewDidLoad) uses several coroutines that wait a frame or a few seconds.
 * Fields such as _state, the Contest*Shown flags and _checkedCrossPromo make these run at most
 * once per instance.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.Net;
using EvdaFen.Services.Chartboost;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class MainMenuViewModel : BaseViewModel
{
	/// <summary>
	/// Draws one button per staff character. The staff list is filtered by CharacterType "staff" on
	/// the first call and cached in the staffList field, so later changes to CharacterList are not
	/// picked up.
	/// </summary>
	[DevGUICallBack("Staff Tester", 500f, 500f, 0f, 0f)]
	public void StaffTester()
	{
		// Returns at once outside play mode, so nothing is drawn or spawned from the editor.
		if (!UnityEngine.Application.isPlaying) return;

		if (staffList == null)
		{
			staffList = this.UserDataService.CharacterList.Where(x => x.CharacterType == "staff").ToList();
		}
		foreach (var staff in staffList)
		{
			if (CreateGUIButton(string.Format("ID: {0}, {1} ( Req lv: {2} in shop {3})", staff.CharacterId, staff.DisplayName, staff.UnlockLevel, staff.BoutiqueId)))
			{
				// A staff is created only when OmgBundleUpdateService reports the item for its
				// UnlockLevel as downloaded; otherwise only a warning is logged.
				if (GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(staff.UnlockLevel))
				{
					GameController.Instance.CharacterService.CreateStaff(staff.CharacterId);
				}
				else
				{
					Debug.LogWarning("Item not Downloaded for character: " + staff.DisplayName);
				}
			}
		}
	}

	/// <summary>
	/// Previews dialog animations by spawning or reusing one orthographic character on the left
	/// dialog position.
	/// </summary>
	[DevGUICallBack("Dialog Tester", 500f, 500f, 0f, 0f)]
	public void DialogTester()
	{
		if (CreateGUIButton(string.Format("TurnOffOrthographicCamera")))
		{
			GameController.Instance.TurnOffOrthographicCamera();
		}
		GUILayout.Label("Face Animation Id");
		// The field accepts at most 3 characters. On a parse failure the previous id is kept, so
		// typing "ab" leaves faceAnimationId as it was.
		var tempFA = GUILayout.TextField(faceAnimationId.ToString(), 3);
		int i;
		if (int.TryParse(tempFA, out i)) faceAnimationId = i;
		GUILayout.Label("Body Animation Id");
		tempFA = GUILayout.TextField(bodyAnimationId.ToString(), 3);
		if (int.TryParse(tempFA, out i)) bodyAnimationId = i;

		// This local list shadows the staffList field, is rebuilt on every draw, and includes
		// every character type, not only staff.
		var staffList = this.UserDataService.CharacterList.ToList();
		System.Random rand = new System.Random();

		foreach (var staff in staffList)
		{
			if (CreateGUIButton(string.Format("ID: {0}, {1} ( Req lv: {2} in shop {3})", staff.CharacterId, staff.DisplayName, staff.UnlockLevel, staff.BoutiqueId)))
			{
				GameController.Instance.TurnOnOrthographicCamera();
				// The character in c is created once and reused afterwards through
				// ChangeCharacter, so repeated clicks swap the model instead of stacking new ones.
				if (c == null)
				{
					c = GameController.Instance.CharacterService.CreateOthographicCharacter(staff.CharacterId, DialogCharacter.DialogPosition.Left);
				}
				else
				{
					c.ChangeCharacter(staff.CharacterId, DialogCharacter.DialogPosition.Left);
				}
				GameController.Instance.OrthographicCameraSetup.ChangeToDialogMode();
				// Both animation paths come from the current text-field ids, so edits to the
				// fields take effect on the next button click.
				c.PlayIdleAnimation(AssetSolvavoService.GetAnimationPath(faceAnimationId),
									AssetSolvavoService.GetAnimationPath(bodyAnimationId));
			}
		}
	}

	#region ShowProfile
	public System.Windows.Input.ICommand ShowProfileCommand
	{
		get
		{
			// Built on first access and cached, so bindings always receive the same command
			// instance.
			return _ShowProfileCommand ?? (_ShowProfileCommand = new MvxCommand(_DoShowProfile));
		}
	}
	/// <summary>
	/// The checks run in order: a confirmed cheat blocks the profile first, then a missing network.
	/// Only after both pass is the Profile popup queued, chat closed and the Popup state requested.
	/// </summary>
	private void _DoShowProfile()
	{
		if (GameController.Instance.IsConfirmedCheat)
		{
			this.ShowAlert(AlertFactory.CreateCheatRestrictionAlert());
		}
		else if (!NetworkStatus.HaveNetwork)
		{
			this.ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty));
		}
		else
		{
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
			GameController.Instance.StatusBarViewModel.ChatCloseCommand.Execute(true);

			StateService.Instance.GoToPopupState();
		}
	}
	#endregion

	#region ShowSettings
	public System.Windows.Input.ICommand ShowSettingsCommand
	{
		get
		{
			return _showSettingsCommand ?? (_showSettingsCommand = new MvxCommand(_showSettings));
		}
	}
	/// <summary>
	/// Hides the slot panel and characters and raises IsSettingPanelShowing before the settings
	/// view model opens.
	/// </summary>
	private void _showSettings()
	{
		SlotPanel.IsShow = false;
		GameController.Instance.IsSettingPanelShowing = true;
		GameController.Instance.CharacterService.HideCharacters();

		this.ShowViewModel<SettingsViewModel>();
	}
	#endregion

	#region HireStaff
	public System.Windows.Input.ICommand ShowHireStaffCommand
	{
		get
		{
			return _showHireStaffCommand ?? (_showHireStaffCommand = new MvxCommand(_showHireStaff));
		}
	}
	private void _showHireStaff()
	{
		this.ShowAlert(AlertFactory.CreateComingSoonAlert());
	}
	#endregion

	#region Reset CrossPromo
	public System.Windows.Input.ICommand ResetCrossPromoCommand
	{
		get
		{
			return _resetCrossPromoCommand ?? (_resetCrossPromoCommand = new MvxCommand(() =>
			{
				// The reset-confirmation alert is shown from the completion callback, so it
				// appears only after ResetCrossPromo calls back.
				this.CrossPromoService.ResetCrossPromo(() =>
				{
					this.ShowAlert(AlertFactory.CreateCrossPromoteResetedAlert());
				});
			}));
		}
	}
	#endregion

	#region Quest
	public System.Windows.Input.ICommand ShowQuestCommand
	{
		get
		{
			return _showQuestCommand ?? (_showQuestCommand = new MvxCommand(() =>
			{
				// Clears the new-quest indicator as soon as the player opens quests.
				GameController.Instance.QuestService.ShowNewQuestIndicator = false;

				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestPanelShow);
				// When the menu is already in Popup state, no transition is requested and the
				// QuestPanelShow entry is only added to the queue.
				if (_state != MainState.Popup) StateService.Instance.GoToPopupState();
			}));
		}
	}
	#endregion

	#region ShowGoogle
	public System.Windows.Input.ICommand ShowGoogleCommand
	{
		get
		{
			return _showGoogleCommand ?? (_showGoogleCommand = new MvxCommand(() =>
			{
				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.GooglePanelShow);
				if (_state != MainState.Popup) StateService.Instance.GoToPopupState();
			}));
		}
	}
	#endregion

	#region Tab
	public System.Windows.Input.ICommand TabCommand
	{
		get
		{
			// Index 2 and any value not listed fall through every branch and do nothing. Each
			// handled branch skips the transition when that state is already current.
			return _tabCommand ?? (_tabCommand = new MvxCommand<int>((int tabIndex) =>
			{
				// 0 order, 1 decorate, 3 contest, 4 goto map, 5 boost tips, 6 boost sold out
				if (tabIndex == 0)
				{
					if (_state != MainState.Order) StateService.Instance.GoToOrderState();
				}
				else if (tabIndex == 1)
				{
					if (_state != MainState.Decorate) StateService.Instance.GoToDecorateState();
				}
				else if (tabIndex == 3)
				{
					if (_state != MainState.Contest) StateService.Instance.GoToContestState();
				}
				else if (tabIndex == 4)
				{
					if (_state != MainState.Map) StateService.Instance.GoToMapState();
				}
				else if (tabIndex == 5)
				{
					if (_state != MainState.BoostTips)
					{
						// The boost toggle is disabled before entering either boost state.
						EnableBoostToggle = false;
						StateService.Instance.GoToBoostTipsState();
					}
				}
				else if (tabIndex == 6)
				{
					if (_state != MainState.BoostSoldOut)
					{
						EnableBoostToggle = false;
						StateService.Instance.GoToBoostSoldOutState();
					}
				}
			}));
		}
	}
	#endregion

	#region State

	/// <summary>
	/// Read-only view of _state; it changes only inside ChangeState.
	/// </summary>
	public MainState CurrentState
	{
		get { return _state; }
	}

	private void RegChangeStateMessage()
	{
		// Keeps the subscription token in _changeStateToken, which is needed to unsubscribe later.
		_changeStateToken = this.Subscribe<ChangeStateMessage>(OnChangeStateMessage, null);
	}

	void OnChangeStateMessage(ChangeStateMessage message)
	{
		this.ChangeState(message.Param, message.CallBack);
	}

	/// <summary>
	/// Applies a state change in this order: close status-bar popups, run the leave handler for the
	/// old state, run the contest guards, record _preState, set _state, then run the enter handler.
	/// For example, going from Order to Decorate calls OnLeaveOrderState, sets _preState to Order
	/// and _state to Decorate, and calls OnEnterDecorateState(param). callBack then runs.
	/// </summary>
	void ChangeState(ChangeStateBaseParameter param, Action callBack)
	{
		// Runs on every message, including ones that target the current state.
		StatusBar.CloseStatusBarPopups(true);

		// When the requested state equals the current one, no leave or enter handler runs; only
		// callBack is invoked.
		if (param.State != _state)
		{
			switch (_state)
			{
				case MainState.Normal:
					OnLeaveNormalState();
					break;
				case MainState.Order:
					OnLeaveOrderState();
					break;
				case MainState.Decorate:
					OnLeaveDecorateState();
					break;
				case MainState.DressUpStaff:
					OnLeaveDressUpStaffState();
					break;
				case MainState.Popup:
					OnLeavePopupState();
					break;
				case MainState.Contest:
					OnLeaveContestState();
					break;
				case MainState.Map:
					OnLeaveMapState();
					break;
				case MainState.Profile:
					OnLeaveMapState();
					break;
				case MainState.BoostSoldOut:
					OnLeaverBoostSoldOutState();
					break;
				case MainState.BoostTips:
					OnLeaverBoostTipsState();
					break;

			}

			// The leave handler for the old state has already run here. This path returns before
			// _state is updated and before callBack is invoked, and requests Normal state instead.
			if (param.State == MainState.Contest && !NetworkStatus.HaveNetwork)
			{
				ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty));
				StateService.Instance.GoToNormalState();
				return;
			}

			// A confirmed cheat is refused entry to Contest. It returns with _state unchanged and
			// callBack not invoked, and no other state is requested.
			if (GameController.Instance.IsConfirmedCheat && param.State == MainState.Contest)
			{
				ShowAlert(AlertFactory.CreateCheatRestrictionAlert(), null);
				return;
			}

			// _preState keeps the state being left, so enter handlers can tell where the change
			// came from.
			_preState = _state;
			_state = param.State;
			switch (_state)
			{
				case MainState.Normal:
					OnEnterNormalState(param);
					break;
				case MainState.Order:
					OnEnterOrderState(param);
					break;
				case MainState.Decorate:
					OnEnterDecorateState(param);
					break;
				case MainState.DressUpStaff:
					OnEnterDressUpStaffState(param);
					break;
				case MainState.Popup:
					OnEnterPopupState(param);
					break;
				case MainState.Contest:
					OnEnterContestState(param);
					break;
				case MainState.Map:
					OnEnterMapState(param);
					break;
				case MainState.Profile:
					OnEnterMapState(param);
					break;
				case MainState.BoostSoldOut:
					OnEnterBoostSoldOutState(param);
					break;
				case MainState.BoostTips:
					OnEnterBoostTipsState(param);
					break;
			}
		}
		if (callBack != null)
		{
			callBack();
		}
	}

	#endregion

	#region Nag Button
	/// <summary>
	/// ShowNagButton is true only when all three hold: the user level has reached NUXLevel, an
	/// IChartboostService resolves, and an interstitial is cached for location "None".
	/// </summary>
	private void UpdateNagButtonState()
	{
		var chartboostService = Cirrious.CrossCore.Mvx.Resolve<IChartboostService>();
		var userData = this.UserDataService.UserData;
		if (userData.UserLevel >= this.UserDataService.NUXLevel && chartboostService != null && chartboostService.HasCachedInterstitial("None"))
		{
			ShowNagButton = true;
		}
		else
		{
			ShowNagButton = false;
		}
	}
	#endregion

	/// <summary>
	/// Runs startup work when the main view loads. The _checkedCrossPromo flag lets the cross-promo
	/// check be scheduled only once per instance. Quest 4001 is auto-started when it is available.
	/// Analytics then record game entry and stop the load timer.
	/// </summary>
	public void ViewDidLoad()
	{
		if (!_checkedCrossPromo)
		{
			_checkedCrossPromo = true;
			UIThreadDispatcher.Instance.ExecuteOnMainThread(CheckCrossPromo());
		}

		if (GameController.Instance.QuestService.AvailQuestIdList.Contains(4001))
		{
			UIThreadDispatcher.Instance.EnqueueOnMainThread(AutoStartFirstQuest());
		}

		if (this.UserDataService.UserData.UserLevel > 1)
		{
			// For users above level 1, bundle downloads use one of two paths. The older service
			// downloads here, before IsEnteredGame is set; the new service downloads at the end,
			// after it is set.
			if (!GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
			{
				GameController.Instance.OmgBundleUpdateService.DownloadLevelBundleStartGame(this.UserDataService.UserData.UserLevel);
				GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority(this.UserDataService.UserData.UserLevel);
			}
		}

		// SpecialDealService is null-checked here, although TryShowSpecialDeal uses it without a
		// check.
		if (GameController.Instance.SpecialDealService != null)
		{
			GameController.Instance.SpecialDealService.OnStartSession();
		}

		OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Enter Game", "1", 1L);
		OmgGoogleAnalyticsService.Instance.StopLoadTimer();
		OmgGoogleAnalyticsService.Instance.LogLoadTiming(isFirstLaunch);

		GameController.Instance.IsEnteredGame = true;
		if (this.UserDataService.UserData.UserLevel > 1)
		{
			if (GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
			{
				GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority_new(this.UserDataService.UserData.UserLevel);
			}
		}
	}

	/// <summary>
	/// Waits 5 seconds before checking whether a cross-promo target quest has come in.
	/// </summary>
	IEnumerator CheckCrossPromo()
	{
		yield return new ContinueAfterSeconds(5);
		this.CrossPromoService.CheckTargetQuestComeIn(GameController.Instance.QuestService);
	}

	#region Show Quest & GooglePanel

	/// <summary>
	/// Unlike the other triggers, this requests the Popup state without checking CanGoPopupState.
	/// </summary>
	IEnumerator AutoStartFirstQuest()
	{
		yield return new WaitForEndOfFrame();
		GameController.Instance.QuestService.SetNewQuestId(4001);
		GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStart);
		StateService.Instance.GoToPopupState();
	}

	IEnumerator ShowSorryResetAlert(Action cb)
	{
		yield return new WaitForEndOfFrame();
		this.ShowAlert(AlertFactory.CreateSorryResetAlert(), cb);
	}

	IEnumerator AutoSignInGooglePlay()
	{
		yield return new WaitForEndOfFrame();
		if (GameController.Instance.CanTryGoogleLogin)
		{
			GameController.Instance.OmgGooglePlayGameServices.AutoSignInGooglePlay();
		}
	}
	#endregion

	#region Mystery Box
	/// <summary>
	/// With canShowPanel false, the stored start-game server time is reset to DateTime.MinValue and
	/// the next-gacha date is refreshed, provided the mystery box is unlocked.
	/// </summary>
	IEnumerator CheckAndShowMysteryPanel(bool canShowPanel = true)
	{
		yield return new WaitForEndOfFrame();
		if (!canShowPanel)
		{
			EvdaFen.GameTime.StartGameServerTime = DateTime.MinValue;
		}
		if (!GameController.Instance.IsMysteryLocked)
		{
			if (canShowPanel && !GameController.Instance.IsMysteryPanelShowing)
			{
				// Auto-shows only when server time is ready and at least one pick remains. For
				// example, with 2 picks the popup is queued, CanAutoShowMysteryPenal becomes false
				// and AutoShowMysteryPenalCount goes from 0 to 1.
				if (EvdaFen.GameTime.IsStartGameServerTimeReady && this.UserDataService.UserData.MysteryBoxPick > 0)
				{
					GameController.Instance.CanAutoShowMysteryPenal = false;
					GameController.Instance.AutoShowMysteryPenalCount++;
					GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.MysteryBox);
					if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
					TenjinService.SendEvent("mystery_box_auto_popup", 1);
				}
				else if (GameController.Instance.AutoShowMysteryPenalCount == 0)
				{
					GameController.Instance.CanAutoShowMysteryPenal = true;
				}
			}
			else
			{
				this.UserDataService.CheckAndUpdateNextGachaDate();
			}
		}
	}
	#endregion

	#region TryShow ReturnPoups

	/// <summary>
	/// After one frame, tries each return popup in this order: sales report, special deal, daily
	/// special, then contest popups. Each Try method queues its own entry, and the order sets the
	/// queue order.
	/// </summary>
	IEnumerator ShowReturnPopups(int totalCoinsGained, int totalOfflineSeconds, bool isStartGame = true)
	{
		yield return new WaitForEndOfFrame();
		// Show Returning Sales Report panel
		TryShowSaleReport(totalCoinsGained, totalOfflineSeconds);
		TryShowSpecialDeal(totalOfflineSeconds);
		TryShowDailySpecial();
		// Contest popups are skipped entirely for confirmed cheaters. When the player cannot join
		// a contest, only the winner popup is tried; otherwise the result popup and then the
		// started popup are tried.
		if (!GameController.Instance.IsConfirmedCheat)
		{
			if (!GameController.Instance.ContestService.CanJoinContest)
			{
				TryShowContestWinner();
			}
			else
			{
				TryShowContestResult();
				TryShowContestStartedPopup();
			}
		}
	}
	#endregion

	#region Try Show Voucher Reward

	/// <summary>
	/// Grants the vote ticket bonus and shows the collect panel without changing state.
	/// IsCollectCurrencyPanelShowing stays true until the panel closes.
	/// </summary>
	public void TryShowVoteRewardTicketViewModel()
	{
		var bonus = this.UserDataService.GetTicketFromVote();
		if (bonus > 0)
		{
			this.UserDataService.EarnTicket(bonus, TransactionPlace.CONTEST_VOTE);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			CollectCurrencyViewModel.Params parameters = new CollectCurrencyViewModel.Params();
			parameters.CurrencyType = CurrencyType.CURRENCY_TICKET.ToString();
			parameters.Amount = bonus;
			this.ShowViewModel<CollectCurrencyViewModel>(parameters, null, (temp) =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
			});
		}
	}

	/// <summary>
	/// Unlike the vote reward, this moves to Normal state before the collect panel opens and
	/// requests the Popup state again when it closes.
	/// </summary>
	public void TryShowCleanupRewardTicketViewModel()
	{
		var bonus = this.UserDataService.GetTicketFromCleanup();
		if (bonus > 0)
		{
			this.UserDataService.EarnTicket(bonus, TransactionPlace.CLEAN_UP);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			StateService.Instance.GoToNormalState();
			CollectCurrencyViewModel.Params parameters = new CollectCurrencyViewModel.Params();
			parameters.CurrencyType = CurrencyType.CURRENCY_TICKET.ToString();
			parameters.Amount = bonus;
			this.ShowViewModel<CollectCurrencyViewModel>(parameters, null, (temp) =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});
		}
	}

	public void TryShowAssistRewardTicketViewModel(OmgCharacter shopper)
	{
		var bonus = this.UserDataService.GetTicketFromAssist(shopper);
		if (bonus > 0)
		{
			this.UserDataService.EarnTicket(bonus, TransactionPlace.ASSIST);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			StateService.Instance.GoToNormalState();
			CollectCurrencyViewModel.Params parameters = new CollectCurrencyViewModel.Params();
			parameters.CurrencyType = CurrencyType.CURRENCY_TICKET.ToString();
			parameters.Amount = bonus;
			this.ShowViewModel<CollectCurrencyViewModel>(parameters, null, (temp) =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});

			// The analytics event is sent only when both the assist staff and the shopper exist.
			// The reward above has already been granted either way.
			if (GameController.Instance.CharacterService.AssistStaff != null && shopper != null)
			{
				// The event name packs the reward kind and ids. For example, staff 12, shopper 34,
				// occasion 5 at level 7 gives
				// "assist_shopper_reward_ticket_staff12_shopper34_occasion5_<boutique>_lv7", with
				// the bonus as its value.
				TenjinService.SendEvent(string.Format("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}", "ticket", GameController.Instance.CharacterService.AssistStaff.CharacterId, shopper.CharacterId, shopper.AssistMode.OccasionId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, this.UserDataService.UserData.UserLevel), bonus);
			}
			else
			{
				UnityEngine.Debug.LogWarning("AssistStaff or Shopper are null");
			}
		}
	}

	public void TryShowAssistRewardGemViewModel(OmgCharacter shopper)
	{
		var bonus = this.UserDataService.assistGemBonus(shopper);
		if (bonus > 0)
		{

			// The gem reward is also logged to StatisticsService and Google Analytics before the
			// collect panel is shown.
			this.UserDataService.EarnGem(bonus, TransactionPlace.ASSIST);

			StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.assist_shopper, StatisticsService.TransactionSubSubType.customer, bonus, 0, string.Empty, 0);
			OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("AssistShopper", this.UserDataService.UserData.UserLevel, bonus);

			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			StateService.Instance.GoToNormalState();
			CollectCurrencyViewModel.Params parameters = new CollectCurrencyViewModel.Params();
			parameters.CurrencyType = CurrencyType.CURRENCY_GEM.ToString();
			parameters.Amount = bonus;
			this.ShowViewModel<CollectCurrencyViewModel>(parameters, null, (temp) =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});

			if (GameController.Instance.CharacterService.AssistStaff != null && shopper != null)
			{
				TenjinService.SendEvent(string.Format("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}", "gem", GameController.Instance.CharacterService.AssistStaff.CharacterId, shopper.CharacterId, shopper.AssistMode.OccasionId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, this.UserDataService.UserData.UserLevel), bonus);
			}
			else
			{
				UnityEngine.Debug.LogWarning("AssistStaff or Shopper are null");
			}
		}
	}

	/// <summary>
	/// Returns true only when a ticket panel was actually shown. It returns false while the daily
	/// special panel is open or when the bonus is 0 or less.
	/// </summary>
	public bool TryShowSpendGemRewardTicketViewModel()
	{
		if (DailySpecialPanelViewModel.IsShowing)
		{
			return false;
		}
		var bonus = this.UserDataService.GetTicketFromSpendGem();
		if (bonus > 0)
		{
			this.UserDataService.EarnTicket(bonus, TransactionPlace.SPEND_GEM);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			CollectCurrencyViewModel.Params parameters = new CollectCurrencyViewModel.Params();
			parameters.CurrencyType = CurrencyType.CURRENCY_TICKET.ToString();
			parameters.Amount = bonus;
			this.ShowViewModel<CollectCurrencyViewModel>(parameters, null, (temp) =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				// The Popup state is requested on close only if the menu is still in Normal state.
				if (CurrentState == MainState.Normal)
				{
					StateService.Instance.GoToPopupState();
				}
			});
			return true;
		}
		return false;
	}

	IEnumerator ShowReutrnGameAds()
	{
		yield return new WaitForEndOfFrame();
		// When neither the furniture nor the character service can do a normal action, the ad is
		// deferred by setting ShowAdsAfterGoNormalState. Otherwise the interstitial is attempted
		// right away.
		if (!GameController.Instance.FurnitureService.CanDoNormalAction && !GameController.Instance.CharacterService.CanDoNormalAction)
		{
			ShowAdsAfterGoNormalState = true;
		}
		else
		{
			GameController.Instance.TryWaitAndShowInterstitalAds();
		}
	}

	#endregion

	#region Daily Special
	public void TryShowDailySpecial(bool forceShow = false, bool cheatAddRandomItems = false, bool refreshNewItems = false)
	{
		// lock and still in current state eg popup, no show (state change may have stop on locking)
		if (GameController.Instance.IsDailySpecialLocked) return;
		if (!GameTime.IsStartGameServerTimeReady) return;


		// With refreshNewItems, the stored daily items are cleared before the server-time callback
		// reads them.
		if (refreshNewItems) this.UserDataService.DailySpecialItems = null;
		if (cheatAddRandomItems)
		{
			// The cheat option empties the saved last-sale list and sets the flag for random new
			// items to be picked if none exist today.
			UserConfigService.Instance.SetArrayList(UserConfigKey.LastSaleItemList, new System.Collections.ArrayList());
			this.UserDataService.RandomDailyNewItemIfNoItemToday = true;
		}
		if (forceShow)
		{
			// Writing DateTime.MinValue in the daily format makes sure the stored date cannot
			// equal today, so the same-day guard below will not block the popup.
			UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemAutoPopupDate, DateTime.MinValue.ToString(this.UserDataService.DailySpecialDateFormat));
		}

		GameTime.GetServerTime("DailySpecial", (date) =>
		 {
			 var todayDateString = date.ToString(this.UserDataService.DailySpecialDateFormat);
			 var autoPopupDateString = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemAutoPopupDate, string.Empty);
			 var dailySpecialItemList = this.UserDataService.DailySpecialItems.Select(x => x.Value).ToList();
			 // At most one auto popup per server day: it stops when today's formatted date equals
			 // the stored auto-popup date, or when the user data is not waiting to show today's
			 // panel.
			 if (todayDateString == autoPopupDateString || !this.UserDataService.IsWaitingToShowDailyPanelForToday)
			 {
				 return;
			 }
			 if (dailySpecialItemList != null && dailySpecialItemList.Count > 0)
			 {
				 GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.DailySpecial);
				 if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
			 }
		 }, false);
	}

	/// <summary>
	/// Opens the daily special panel once server time arrives, then immediately stores today's date
	/// as the auto-popup date, which blocks TryShowDailySpecial for the rest of that day.
	/// </summary>
	private void ShowDailySpecial(Action closeCallback = null)
	{
		var tempCallback = closeCallback;
		GameTime.GetServerTime("DailySpecial", (date) =>
		{
			var todayDateString = date.ToString(this.UserDataService.DailySpecialDateFormat);
			this.ShowViewModel<DailySpecialPanelViewModel>(null, null, (p) =>
			 {
				 // The close result is cast to bool, so the panel must return a bool. The
				 // follow-up runs only when it is false.
				 var isShow = (bool)p;
				 GameController.Instance.Log("dressup: " + isShow);

				 if (!isShow)
				 {
					 // The order of fallbacks is: the caller's callback, then the Popup state if
					 // allowed, then Normal state with the characters shown again.
					 if (tempCallback != null)
					 {
						 tempCallback();
					 }
					 else if (GameController.Instance.CanGoPopupState())
					 {
						 StateService.Instance.GoToPopupState();
					 }
					 else
					 {
						 if (CurrentState != MainState.Normal) StateService.Instance.GoToNormalState();
						 GameController.Instance.CharacterService.ShowCharacters(true);
					 }
				 }
			 });
			UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemAutoPopupDate, todayDateString);
		}, false);
	}
	#endregion

	private void TryShowSaleReport(int totalCoinsGained, int totalOfflineSeconds)
	{
		// A negative coin total skips both the report and the collection.
		if (totalCoinsGained >= 0)
		{
			// 1800 seconds is 30 minutes. For example, 3600 offline seconds with boutique coins
			// {A: 0, B: 50} queues the report because B is above 0. If every value is 0, or the
			// dictionary is null, nothing happens.
			if (totalOfflineSeconds >= 1800)
			{
				var sltDicts = GameController.Instance.FurnitureService.OfflineSellBoutiqueCoins;
				if (sltDicts != null)
				{
					if (sltDicts.Where(x => x.Value > 0).Count() > 0)
					{
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ReturningSalesReport);
						if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
					}
				}
			}
			else
			{
				// less than 30 mins case not popup report and collect all
				GameController.Instance.FurnitureService.CollectAllOfflineSellBoutiqueCoins();
			}
		}
	}

	private void TryShowSpecialDeal(int totalOfflineSeconds)
	{
		// Uses the same 30-minute threshold as the sales report, and also requires at least one
		// active deal.
		if (totalOfflineSeconds < 1800) // 30 mins
		{
			return;
		}

		if (GameController.Instance.SpecialDealService.ActiveDealCount <= 0)
		{
			return;
		}

		GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
		if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
	}

	private void TryShowContestWinner()
	{
		// ContestWinnerShown is set even when CanGoPopupState refuses the transition, so the entry
		// stays queued and is never added a second time by this instance.
		if ((!ContestWinnerShown)
			&& (GameController.Instance.ContestService.ContestWinneropupDataQueue.Count > 0))
		{
			// Show Contest Winner panel
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestWinner);
			ContestWinnerShown = true;
			if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
		}
	}

	private void TryShowContestResult()
	{
		// Follows the same once-per-instance rule as the winner popup, keyed on a non-empty result
		// queue.
		if ((!ContestResultShown) && (GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0))
		{
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
			ContestResultShown = true;
			if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
		}
	}

	private void TryShowContestStartedPopup()
	{
		if (!ContestStartedShown)
		{
			// The flag is set before the maintenance check, so the started popup is attempted at
			// most once per instance, even when maintenance blocks it or the update fails.
			ContestStartedShown = true;
			if (!GameController.Instance.IsChallengeMaintain)
			{
				GameController.Instance.ContestService.InitUpdate((successfully, errorCode) =>
				{
					if (successfully)
					{
						// The InitUpdate callback may arrive off the main thread. In that case the
						// same check-and-queue step is marshalled through UIThreadDispatcher
						// before the UI is touched.
						if (ThreadService.IsMainThread)
						{
							// Nothing is queued when there is no newest enterable contest.
							var contest = GameController.Instance.ContestService.NewestEnterableContest;
							if (contest != null)
							{
								EvdaFenCrashReporter.StaticLogBreadCrumbs("MainMenuViewModel::TryShowContestStartedPopup::InitUpdate callback::ShowNewestEnterableContest");
								GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
								if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
							}
						}
						else
						{
							UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
							{
									var contest = GameController.Instance.ContestService.NewestEnterableContest;
									if (contest != null)
									{
										GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
										if (GameController.Instance.CanGoPopupState()) StateService.Instance.GoToPopupState();
									}
								});
						}
					}
				});
			}
		}
	}
}
