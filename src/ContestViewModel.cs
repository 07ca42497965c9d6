/*
 * Drives the contest screen as a view model with five view states (main menu, voting, results,
 * loading and boutique snapshot), and the state changes only through ChangeState, which runs the
 * leave hook of the old state and then the enter hook of the new one. OnEnter asks the contest
 * service for an initial update and, once that succeeds on the main thread, lands in the main
 * menu, where UpdateMainMenuTag builds the Enter or Vote list and a coroutine refreshes its timers
 * while the menu stays open. The selected row, held in _selectedCev, feeds most bound properties
 * and the commands that enter a contest, run a voting session, show results or submit a boutique
 * snapshot. Voting fetches pairs until MaxVotedCount is reached and then pays coins and keys;
 * results rebuild a pooled list from TotalResultContests and load the top-ten or own entry image.
 * Service failures report through alerts that mostly return the screen to the main menu.
 */
using System;
using UnityEngine;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using EvdaFen.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvdaFen;
using EvdaFen.IO;
using SellaZo;
using SellaZo.Services;


/// <summary>
/// Most bindable properties here raise a change notification on every set, even when the value is
/// unchanged, so views can use them as triggers; the texture-name and entry-view properties are the
/// exceptions and notify only on a real change.
/// </summary>
public class ContestViewModel : BaseNetworkViewModel
{
	/// <summary>
	/// Upper bound on the pooled rows that SetupWrapResultContestList sizes from: with 25 finished
	/// contests the pool size is Math.Min(25, 10) = 10, and OnInitItem recycles those rows across
	/// all 25 entries.
	/// </summary>
	public int ContainerMaxSize = 10;
	
    /// <summary>
    /// Taken from GameController in the constructor; several methods also reach the same service
    /// through GameController.Instance.ContestService directly.
    /// </summary>
    private ContestService _contestService;
    private int _SetContentIndex;
    private int _ContentLength;

    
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

    /// <summary>
    /// Total number of rows the recycling result list scrolls over; ReInitAllItems sets it to
    /// TotalResultContests.Count, which can be larger than the pooled ResultContestList.
    /// </summary>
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

    private ObservableCollection<GlobalGroupElementViewModel> _globalGroupList;

    /// <summary>
    /// Recycles a pooled row: the element at wrapIndex in ResultContestList takes the data of the
    /// element at realIndex in TotalResultContests through ChangeElement. Before any result list
    /// has been built TotalResultContests is null and the call does nothing.
    /// </summary>
    public void OnInitItem(int wrapIndex, int realIndex)
    {
        if (TotalResultContests != null)
        {
            var cev = ResultContestList[wrapIndex];
            var shouldCev = TotalResultContests[realIndex];
            cev.ChangeElement(shouldCev);
        }
    }

    /// <summary>
    /// Refills every pooled row with the result at the same index, so pooled row i shows
    /// TotalResultContests[i] after a rebuild. It reads TotalResultContests.Count directly, so it
    /// must run after TotalResultContests is assigned, which is the order
    /// SetupWrapResultContestList keeps.
    /// </summary>
    public void ReInitAllItems()
    {
        for (var i = 0; i < ResultContestList.Count; ++i)
        {
            OnInitItem(i, i);
        }
        ContentLength = TotalResultContests.Count;
    }

    /// <summary>
    /// Acts only as a change signal: UpdateMainMenuTag raises its notification after rebuilding the
    /// menu list, and this class never assigns the value.
    /// </summary>
    public bool TriggerContentChanged { get; set; }

    /// <summary>
    /// Change signal for the result list, raised by both ShowResultContest overloads after
    /// TotalResultContests and the pool are rebuilt; the value itself is never assigned here.
    /// </summary>
    public bool TriggerResultContentChanged { get; set; }

    /// <summary>
    /// Copied from OnEnter's isSnapshot argument and cleared at the end of OnEnterMainMenu, so it
    /// only affects the first main-menu entry after OnEnter.
    /// </summary>
    public bool DirectGoToSnapshot { get; protected set; }

    public ObservableCollection<GlobalGroupElementViewModel> GlobalGroupList
    {
        get { return _globalGroupList; }
        set
        { 
            _globalGroupList = value;
            RaisePropertyChanged(() => GlobalGroupList);
        }
    }

    private int _triggerResultContentScrollToIndex;
    /// <summary>
    /// Set by the contest-specific ShowResultContest overload to the position of the chosen row in
    /// TotalResultContests, and only when that row was found.
    /// </summary>
    public int TriggerResultContentScrollToIndex
    {
        get { return _triggerResultContentScrollToIndex; }
        set
        {
            _triggerResultContentScrollToIndex = value;
            RaisePropertyChanged(() => TriggerResultContentScrollToIndex);
        }
    }

    private bool _showGlobalPanel;
    public bool ShowGlobalPanel
    {
        get { return _showGlobalPanel; }
        set
        {
            _showGlobalPanel = value;
            RaisePropertyChanged(() => ShowGlobalPanel);
        }
    }

    /// <summary>
    /// Builds GlobalGroupList once from the service's group types. It also pulls ContestService
    /// from GameController, so the controller and its service must exist before this view model is
    /// created.
    /// </summary>
    public ContestViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
        _contestService = GameController.Instance.ContestService;
        var countryGroupList = GameController.Instance.ContestService.GlobalGroupTypeList;
        // Sorting by GlobalGroupId fixes the panel order regardless of how the service stores the
        // groups; for ids 3, 1, 2 the panel lists 1, 2, 3.
        countryGroupList = countryGroupList.OrderBy(x => x.GlobalGroupId).ToList();

        var globalGroupList = new List<GlobalGroupElementViewModel>();
        foreach (var country in countryGroupList)
        {
            // One element per group, copying title, url, the four country fields and the browser
            // flag; the list is wrapped in an ObservableCollection below so the panel binds to a
            // single collection instance.
            var groupViewModel = new GlobalGroupElementViewModel(country.Title, country.Url, country.Country1, country.Country2, country.Country3, country.Country4, country.GameBrowser);
            globalGroupList.Add(groupViewModel);
        }

        GlobalGroupList = new ObservableCollection<GlobalGroupElementViewModel>(globalGroupList);

        ShowNotEnoughKeysAlert = false;
    }

    public void Init()
    {
    }

    /// <summary>
    /// Starts at -1; OnEnterMainMenu sets it to the row of the shortcut contest, or to 0, and the
    /// view scrolls to it on the change notification.
    /// </summary>
    private int _GotoIndex = -1;

    public int GotoIndex
    {
        get { return _GotoIndex; }
        set
        {
            _GotoIndex = value;
            RaisePropertyChanged(() => GotoIndex);
        }
    }

    /// <summary>
    /// Filled by _getContestRequirements from the selected contest's keywords, falling back to an
    /// empty string when the contest or its keywords are absent.
    /// </summary>
    private string _ImageKeywords = string.Empty;

    public string ImageKeywords
    {
        get { return _ImageKeywords; }
        set
        {
            _ImageKeywords = value;
            RaisePropertyChanged(() => ImageKeywords);
        }
    }

    /// <summary>
    /// Guards the InitUpdate callback so it is handled at most once per OnEnter;
    /// CancelLoadingCommand also sets it, which makes a callback that arrives after the user
    /// cancelled do nothing.
    /// </summary>
    private bool loadingFinish;

    /// <summary>
    /// Contest to open directly in the Enter tab. It is stored only after a successful InitUpdate
    /// and cleared by OnEnterMainMenu once used; 0 means no shortcut.
    /// </summary>
    private int _shortCutContestId;
    /// <summary>
    /// Entry point for the screen. contestId selects a contest in the Enter tab once loading ends,
    /// and isSnapshot also moves straight into SnapshotBoutique for it. The screen sits in Loading
    /// until the service calls back.
    /// </summary>
    public void OnEnter(int contestId = 0, bool isSnapshot = false)
    {
        loadingFinish = false;
        DirectGoToSnapshot = isSnapshot;
        // Clears any selection left from a previous visit, so UpdateMainMenuTag does not try to
        // reselect a stale contest id.
        _selectedCev = null;
        _loadingType = LoadingType.InitUpdate;
        ChangeState(ContestViewState.Loading);
		// When challenges are under maintenance no network call is made; the alert's confirm
		// action leaves to the normal state and the screen never gets past Loading.
		if(!GameController.Instance.IsChallengeMaintain){
            _contestService.InitUpdate((success, errorCode) =>
            {
                // The service callback may run off the main thread, so the UI work below is queued
                // through UIThreadDispatcher; the loadingFinish check happens here first so a
                // second or late callback is dropped.
                if(!loadingFinish)
                {
                    loadingFinish = true;
                    if (success)
                    {
                        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                        {
                            // Must be set before ChangeState(MainMenu), because OnEnterMainMenu
                            // reads it to choose the Enter tab and the contest to preselect.
                            _shortCutContestId = contestId;
                            ChangeState(ContestViewState.MainMenu);
                            GameController.Instance.ContestService.IsContestServiceReady = true;
                        });
                    }
                    else
                    {
                        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                        {
                            // Both alert callbacks leave the contest screen, so closing the
                            // network alert by either button ends up in the same place.
                            ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                            {
                                StateService.Instance.GoToNormalState();
                            }, () =>
                            {
                                StateService.Instance.GoToNormalState();
                            });
                            // The error code from InitUpdate is forwarded only to analytics; the
                            // alert shown to the player carries an empty detail string.
                            OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("EnterChallengeNetworkProblem",errorCode);
                        });
                    }
                }
            });
		}else{
			// Shows the maintenance message from GameController; only the confirm action is wired,
			// and it returns to the normal state.
			ShowAlert (AlertFactory.CreateCustomAlert ("Sorry...", GameController.Instance.ChallengeMaintainMsg), () => {
				StateService.Instance.GoToNormalState ();
			}, null);
		}
    }

    /// <summary>
    /// Tears the screen down: clears the selection, runs the leave hook of the current state
    /// through ChangeState(None), hides the requirement panel, runs CloseCommand and detaches from
    /// the status bar.
    /// </summary>
    public void OnLeave()
    {
        _selectedCev = null;
        ChangeState(ContestViewState.None);
        showRequirementPreviewPan = false;
        CloseCommand.Execute(null);
        // Pairs with the subscription in OnEnterMainMenu; without it a later popup from the status
        // bar would still run this screen's BackCommand.
        GameController.Instance.StatusBarViewModel.OnOpenPopup -= OnOpenPopup;
        GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Normal);
    }

    /// <summary>
    /// Any popup opened from the status bar while the contest main menu is active makes the contest
    /// screen leave via BackCommand.
    /// </summary>
    void OnOpenPopup()
    {
        BackCommand.Execute(null);
    }

    private ICommand _btnKeyCommand;
    private ICommand _addKeyCommand;
    private ICommand _updateKeyCommand;
    private ICommand _closeNotEnoughKeysCommand;
    private ICommand _VoteInNotEnoughKeysCommand;
    private ICommand _ShowIapKeysPanelCommand;
    private ICommand _BuyKeysAndCloseNotEnoughKeysCommand;
    private ICommand _resetKeyCommand;
    /// <summary>
    /// With the cheat flag set, a tap adds one key directly through AddKeyCommand; otherwise it
    /// opens the key purchase panel for the current shortfall.
    /// </summary>
    public ICommand BtnKeyCommand
    {
        get
        {
            return _btnKeyCommand ?? (_btnKeyCommand = new MvxCommand(() =>
            {
                if (this.UserDataService.UserData.IsCheating)
                {
                    AddKeyCommand.Execute(null);
                }
                else
                {
                    ShowIapKeysPanelCommand.Execute(null);
                }
            }));
        }
    }

    /// <summary>
    /// Grants one key and then refreshes the KeyRemain label through UpdateKeyCommand so the
    /// display matches the stored count.
    /// </summary>
    public ICommand AddKeyCommand
    {
        get
        {
            return _addKeyCommand ?? (_addKeyCommand = new MvxCommand(() =>
            {
                this.UserDataService.EarnKey(1);
                UpdateKeyCommand.Execute(null);
            }));
        }
    }

    /// <summary>
    /// Formats the count as have/max, so 3 keys of a 10-key cap shows "3/10"; ResetKey,
    /// UpdateMainMenuTag and CheatCommand build the same string inline.
    /// </summary>
    public ICommand UpdateKeyCommand
    {
        get
        {
            return _updateKeyCommand ?? (_updateKeyCommand = new MvxCommand(() =>
            {
                KeyRemain = this.UserDataService.UserData.UserKey + "/" + this.UserDataService.UserData.UserMaxKey;
            }));
        }
    }

    public ICommand CloseNotEnoughKeysCommand
    {
        get
        {
            return _closeNotEnoughKeysCommand ?? (_closeNotEnoughKeysCommand = new MvxCommand(() =>
            {
                ShowNotEnoughKeysAlert = false;
            }));
        }
    }

    /// <summary>
    /// Closes the not-enough-keys alert and switches the main menu to the Vote tab through
    /// VoteCommand.
    /// </summary>
    public ICommand VoteInNotEnoughKeysCommand
    {
        get
        {
            return _VoteInNotEnoughKeysCommand ?? (_VoteInNotEnoughKeysCommand = new MvxCommand(() =>
            {
                CloseNotEnoughKeysCommand.Execute(null);
                VoteCommand.Execute(null);
            }));
        }
    }

    /// <summary>
    /// Initial text only; EnterContestCommand rewrites it with the real shortfall before setting
    /// ShowNotEnoughKeysAlert.
    /// </summary>
    private string _notEnoughKeysMessage = "You need 4 more keys to enter";

    public string NotEnoughKeysMessage
    {
        get
        {
            return _notEnoughKeysMessage;
        }
        set
        {
            _notEnoughKeysMessage = value;
            RaisePropertyChanged(() => NotEnoughKeysMessage);
        }
    }

    /// <summary>
    /// Holds the gem price for the shortfall as text, set in EnterContestCommand with the same rate
    /// of 5 gems per key that BuyKeysAndCloseNotEnoughKeysCommand charges.
    /// </summary>
    private string _gemNeedForKeysMessage = string.Empty;

    public string GemNeedForKeysMessage
    {
        get
        {
            return _gemNeedForKeysMessage;
        }
        set
        {
            _gemNeedForKeysMessage = value;
            RaisePropertyChanged(() => GemNeedForKeysMessage);
        }
    }  

    /// <summary>
    /// Initial text only; UpdateMainMenuTag and the key commands overwrite it from the user's
    /// stored key count and cap.
    /// </summary>
    private string _keyRemain = "4/10";

    public string KeyRemain
    {
        get
        {
            return _keyRemain;
        }
        set
        {
            _keyRemain = value;
            RaisePropertyChanged(() => KeyRemain);
        }
    }

    /// <summary>
    /// Closes the not-enough-keys alert if it is open and opens the key purchase panel for the
    /// shortfall; with ReqKey 6 and 2 keys held it asks for 4.
    /// </summary>
    public ICommand ShowIapKeysPanelCommand
    {
        get
        {
            return _ShowIapKeysPanelCommand ?? (_ShowIapKeysPanelCommand = new MvxCommand(() =>
            {
                if (ShowNotEnoughKeysAlert)
                {
                    ShowNotEnoughKeysAlert = false;
                }
                GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_KEY, ReqKey - this.UserDataService.UserData.UserKey);
            }));
        }
    }

    public ICommand BuyKeysAndCloseNotEnoughKeysCommand
    {
        get
        {
            return _BuyKeysAndCloseNotEnoughKeysCommand ?? (_BuyKeysAndCloseNotEnoughKeysCommand = new MvxCommand(() =>
            {
                // Charges 5 gems per missing key: ReqKey 6 with 2 keys held costs (6 - 2) * 5 = 20
                // gems.
                var gemCost = (ReqKey - this.UserDataService.UserData.UserKey) * 5;
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, gemCost, (success) =>
                {
                    if (success)
                    {
                        // The shortfall is computed again inside the callback from the values
                        // current at that time, and only on success are the keys granted and the
                        // alert closed.
                        this.UserDataService.EarnKey(ReqKey - this.UserDataService.UserData.UserKey);
                        ShowNotEnoughKeysAlert = false;
                        UpdateKeyCommand.Execute(null);
                    }
                }, TransactionPlace.DIRECT_BUY_KEYS, false);
            }));
        }
    }

    

    /// <summary>
    /// Wraps ResetKey so the cheat-only key reset can be bound from the view.
    /// </summary>
    public ICommand ResetKeyCommand
    {
        get
        {
            return _resetKeyCommand ?? (_resetKeyCommand = new MvxCommand(() =>
            {
                ResetKey();
            }));
        }
    }

    /// <summary>
    /// Only when the cheat flag is set: spends the whole current key balance, leaving 0 keys, and
    /// refreshes KeyRemain. Without the flag nothing happens.
    /// </summary>
    public void ResetKey()
    {
        if (this.UserDataService.UserData.IsCheating)
        {
            this.UserDataService.SpendKey(this.UserDataService.UserData.UserKey);
            KeyRemain = this.UserDataService.UserData.UserKey + "/" + this.UserDataService.UserData.UserMaxKey;
        }
    }

    private ICommand _backCommand;
    /// <summary>
    /// Leaves the contest screen for the normal state; OnOpenPopup and the reward-collection and
    /// submission alerts reuse it after a finished quest.
    /// </summary>
    public ICommand BackCommand
    {
        get
        {
            return _backCommand ?? (_backCommand = new MvxCommand(() =>
            {
                StateService.Instance.GoToNormalState();
            }));
        }
    }

    private ICommand _cancelLoadingCommand;
    /// <summary>
    /// Marks loading as finished before leaving, so an InitUpdate response that arrives afterwards
    /// is ignored by OnEnter's callback.
    /// </summary>
    public ICommand CancelLoadingCommand
    {
        get
        {
            return _cancelLoadingCommand ?? (_cancelLoadingCommand = new MvxCommand(() =>
            {
                loadingFinish = true;
                StateService.Instance.GoToNormalState();
            }));
        }
    }

    private ICommand _showGlobalGroupsCommand;

    public ICommand ShowGlobalGroupsCommand
    {
        get
        {
            return _showGlobalGroupsCommand ?? (_showGlobalGroupsCommand = new MvxCommand(() =>
            {
                // Only flips the flag; the group list itself was built once in the constructor.
                ShowGlobalPanel = true;
            }));
        }
    }

    private ICommand _closeGlobalGroupsCommand;

    public ICommand CloseGlobalGroupsCommand
    {
        get
        {
            return _closeGlobalGroupsCommand ?? (_closeGlobalGroupsCommand = new MvxCommand(() =>
            {
                ShowGlobalPanel = false;
            }));
        }
    }
    
    private ICommand _showRequirementPreviewPanel;
    /// <summary>
    /// Toggles the requirement preview panel and logs an analytics event only when it opens.
    /// </summary>
    public ICommand ShowRequirementPreviewPanel
    {
        get
        {
            return _showRequirementPreviewPanel ?? (_showRequirementPreviewPanel = new MvxCommand(()=>
            {
                if (showRequirementPreviewPan)
                {
                    showRequirementPreviewPan = false;
                }
                else
                {
                    showRequirementPreviewPan = true;
                    // The flag is already set before logging, so an exception thrown while
                    // building the event (for example with no contest selected, where _selectedCev
                    // is null) is swallowed and the panel still opens.
                    try
                    {
                        OmgGoogleAnalyticsService.Instance.LogChallengeEvent("View_i_button", _selectedCev.Contest.Title);
                    }
                    catch (Exception)
                    {

                    }
                }
            }));
        }
    }

    /// <summary>
    /// Creates a new command on every read instead of caching one. It opens the tip view with
    /// Duration 0 for the contest held in _contest, which _getContestRequirements sets, and logs
    /// the view, writing any logging exception to the Unity log.
    /// </summary>
    public ICommand VoteRewardShowWebSearch
    {
        get
        {
            return new MvxCommand(() =>
                {
                    var parameters = new ContestTipViewModel.Parameters();
                    parameters.Title = _contest.Title;
                    parameters.TipImagePath = _contest.TipImagePath;
                    parameters.Duration = 0;
                    ShowViewModel<ContestTipViewModel>(parameters);
                    try
                    {
                        OmgGoogleAnalyticsService.Instance.LogChallengeEvent("View_Vote_Reward_webview", _selectedCev.Contest.Title);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                });
        }
    }

    /// <summary>
    /// Creates a new command on every read. It does nothing until _getContestRequirements has
    /// loaded a contest into _contest, then opens its tip with Duration 0 and logs the vote-tab
    /// view.
    /// </summary>
    public ICommand VoteShowWebSearch
    {
        get
        {
            return new MvxCommand(() =>
            {
                if (_contest != null)
                {
                    var parameters = new ContestTipViewModel.Parameters();
                    parameters.Title = _contest.Title;
                    parameters.TipImagePath = _contest.TipImagePath;
                    parameters.Duration = 0;
                    ShowViewModel<ContestTipViewModel>(parameters);
                    OmgGoogleAnalyticsService.Instance.LogChallengeEvent("View_Vote_webview", _contest.Title);
                }
            });
        }
    }

    /// <summary>
    /// Same as VoteShowWebSearch, but logs the view under the enter-tab event name.
    /// </summary>
    public ICommand EnterShowWebSearch
    {
        get
        {
            return new MvxCommand(() =>
            {
                if (_contest != null)
                {
                    var parameters = new ContestTipViewModel.Parameters();
                    parameters.Title = _contest.Title;
                    parameters.TipImagePath = _contest.TipImagePath;
                    parameters.Duration = 0;
                    ShowViewModel<ContestTipViewModel>(parameters);
                    OmgGoogleAnalyticsService.Instance.LogChallengeEvent("View_Enter_webview", _contest.Title);
                }
            });
        }
    }

    /// <summary>
    /// Switches the main menu to the Enter tab; UpdateMainMenuTag rebuilds the list and keeps the
    /// current selection when that contest is still present.
    /// </summary>
    private ICommand _enterCommand;
    public ICommand EnterCommand
    {
        get
        {
            return _enterCommand ?? (_enterCommand = new MvxCommand(() =>
            {
                UpdateMainMenuTag(MainMenuTag.Enter);
            }));
        }
    }

    private ICommand _enterContestCommand;
    /// <summary>
    /// Starts an entry for the selected contest. It checks the contest phase, then whether the held
    /// keys cover ReqKey, and routes boutique contests to decorating and the rest to dress-up. No
    /// keys are spent here; SubmitCommand checks keys again when the snapshot is submitted.
    /// </summary>
    public ICommand EnterContestCommand
    {
        get
        {
            return _enterContestCommand ?? (_enterContestCommand = new MvxCommand(() =>
            {
                if (_selectedCev == null) return;
                // CanEnterContest is true both for a first entry and for AlreadySubmit, so a
                // contest already entered can be entered again while it is in process.
                if(!CanEnterContest)
                {
                    ShowAlert(AlertFactory.CreateContestTimeoverAlert());
                }
                else
                {
                    // Example: ReqKey 4 with 5 keys held passes; with 3 held the else branch below
                    // reports a shortfall of 1.
                    if (ReqKey <= this.UserDataService.UserData.UserKey)
                    {
                        // Marks the contest as active in the requirement service before the state
                        // change, so the decorate or dress-up screen can look up its requirements.
                        GameController.Instance.ContestRequirementService.SetActiveContest(_selectedCev.Contest.ContestId);
                        // Writes the stored view counter for this contest to the game log; it
                        // reads the counter and does not change it.
                        GameController.Instance.Log("View: " + Preferences.Instance.GetInt("contest_viewed_" + _selectedCev.Contest.ContestId));
                        if (_selectedCev.IsBoutiqueType)
                        {
                            //Tenjin
                            TenjinService.SendEvent("Enter_Boutique_Challenge", _selectedCev.Contest.ContestId);
                            // CanShowEnterTip is passed through so the next screen decides whether
                            // to show the entry tip.
                            var haveSeenDecorateTip = _selectedCev.Contest.CanShowEnterTip;
                            StateService.Instance.GoToDecorateState(0, 0, 0, true, haveSeenDecorateTip);
                        }
                        else
                        {
                            if (_selectedCev.Contest.ContestType == "sn_fashion")
                            {
                                TenjinService.SendEvent("Enter_Fashion_Challenge", _selectedCev.Contest.ContestId);
                            }
                            else if (_selectedCev.Contest.ContestType == "sn_makeup")
                            {
                                TenjinService.SendEvent("Enter_Makeup_Challenge", _selectedCev.Contest.ContestId);
                            }
                            else if (_selectedCev.IsDailyType)
                            {
                                TenjinService.SendEvent("Enter_Daily_Challenge", _selectedCev.Contest.ContestId);
                            }

                            var haveSeenDressUpTip = _selectedCev.Contest.CanShowEnterTip;
                            // Dress-up contests always use the staff returned for character id 1
                            // as the model.
                            StateService.Instance.GoToDressUpContestState(GameController.Instance.CharacterService.GetStaffByCharacterId(1), _selectedCev.Contest.ContestId, haveSeenDressUpTip);
                        }
                    }
                    else
                    {
                        // Fills the not-enough-keys alert: need 6 and hold 2 gives "You need 4
                        // more keys to enter" and a gem price of 20.
                        var keyNeeded = ReqKey - this.UserDataService.UserData.UserKey;
                        NotEnoughKeysMessage = "You need " + keyNeeded + " more keys to enter";
                        GemNeedForKeysMessage = (keyNeeded * 5) + string.Empty;
                        ShowNotEnoughKeysAlert = true;
                    }
                }
            }));
        }
    }

    private ICommand _ShowContestTipCommand;
    /// <summary>
    /// Opens the contest tip for 3 seconds, and only when the loaded contest allows a vote tip; it
    /// reads _contest, so _getContestRequirements must have run first.
    /// </summary>
    public ICommand ShowContestTipCommand
    {
        get
        {
            return _ShowContestTipCommand ?? (_ShowContestTipCommand = new MvxCommand(() =>
            {
                if (_contest.CanShowVoteTip)
                {
                    var parameters = new ContestTipViewModel.Parameters();
                    parameters.Title = _contest.Title;
                    parameters.TipImagePath = _contest.TipImagePath;
                    parameters.Duration = 3;
                    ShowViewModel<ContestTipViewModel>(parameters);
                }
            }));
        }
    }

    /// <summary>
    /// Switches the main menu to the Vote tab; when nothing can be voted on, UpdateMainMenuTag also
    /// shows an alert.
    /// </summary>
    private ICommand _voteCommand;
    public ICommand VoteCommand
    {
        get
        {
            return _voteCommand ?? (_voteCommand = new MvxCommand(() =>
            {
                UpdateMainMenuTag(MainMenuTag.Vote);
            }));
        }
    }

    private ICommand _beginVoteCommand;
    /// <summary>
    /// A normal voting session: the cheat flag is cleared first so the service calls made in this
    /// session are not flagged as cheat votes.
    /// </summary>
    public ICommand BeginVoteCommand
    {
        get
        {
            return _beginVoteCommand ?? (_beginVoteCommand = new MvxCommand(() =>
            {
                _votByCheat = false;
                BeginVote();
            }));
        }
    }

    private ICommand _vot1Command;
    /// <summary>
    /// Votes for the left image, so _vot1Id is the winner and _vot2Id the loser.
    /// </summary>
    public ICommand Vot1Command
    {
        get
        {
            return _vot1Command ?? (_vot1Command = new MvxCommand(() =>
            {
                DoVote(_vot1Id, _vot2Id);
            }));
        }
    }

    private ICommand _vot2Command;
    /// <summary>
    /// Votes for the right image, the reverse of Vot1Command.
    /// </summary>
    public ICommand Vot2Command
    {
        get
        {
            return _vot2Command ?? (_vot2Command = new MvxCommand(() =>
            {
                DoVote(_vot2Id, _vot1Id);
            }));
        }
    }

    private ICommand _skipVoteCommand;
    /// <summary>
    /// Skips the current pair; both ids go to the service in the same order Vot2Command uses.
    /// </summary>
    public ICommand SkipVoteCommand
    {
        get
        {
            return _skipVoteCommand ?? (_skipVoteCommand = new MvxCommand(() =>
            {
                SkipVote(_vot2Id, _vot1Id);
            }));
        }
    }

    private ICommand _resultCommand;
    /// <summary>
    /// Moves to the Result state, whose enter hook clears the selection and shows all finished
    /// contests.
    /// </summary>
    public ICommand ResultCommand
    {
        get
        {
            return _resultCommand ?? (_resultCommand = new MvxCommand(() =>
            {
                ChangeState(ContestViewState.Result);
            }));
        }
    }

    private ICommand _backFromResultCommand;
    /// <summary>
    /// Returns from results to the main menu, whose enter hook rebuilds the list for the Vote tab
    /// unless a shortcut contest is pending.
    /// </summary>
    public ICommand BackFromResultCommand
    {
        get
        {
            return _backFromResultCommand ?? (_backFromResultCommand = new MvxCommand(() =>
            {
                ChangeState(ContestViewState.MainMenu);
            }));
        }
    }

    private ICommand _allResultCommand;
    /// <summary>
    /// Shows every finished contest and selects the first one through the optional-parameter
    /// ShowResultContest overload.
    /// </summary>
    public ICommand AllResultCommand
    {
        get
        {
            return _allResultCommand ?? (_allResultCommand = new MvxCommand(() =>
            {
                ShowResultContest(ResultTag.All);
            }));
        }
    }

    private ICommand _joinedResultCommand;
    /// <summary>
    /// Shows only finished contests the player joined; when there are none an alert is shown and
    /// the list is left as it was.
    /// </summary>
    public ICommand JoinedResultCommand
    {
        get
        {
            return _joinedResultCommand ?? (_joinedResultCommand = new MvxCommand(() =>
            {
                if (_contestService.JoinedFinishContest.Count == 0)
                {
                    ShowAlert(AlertFactory.CreateContestResultNoneJoinedAlert());
                }
                else
                {              
                    ShowResultContest(ResultTag.Joined);
                }
            }));
        }
    }

    private ICommand _collectCommand;
    public ICommand CollectCommand
    {
        get
        {
            return _collectCommand ?? (_collectCommand = new MvxCommand(() =>
            {
                CollectReward();
            }));
        }
    }

    private ICommand _winnerCommand;

    /// <summary>
    /// The conditional expression has type Contest even when it yields null, so this always calls
    /// the overload that takes a Contest; with null it selects the first result row.
    /// </summary>
    public ICommand WinnerCommand
    {
        get
        {
            return _winnerCommand ?? (_winnerCommand = new MvxCommand(() =>
            {
                ShowResultContest(ResultTag.All,_selectedCev == null ? null:_selectedCev.Contest);
            }));
        }
    }

    private ICommand _yourEntryCommand;
    /// <summary>
    /// Like WinnerCommand but on the Joined tab, which loads the player's own entry instead of the
    /// top ten.
    /// </summary>
    public ICommand YourEntryCommand
    {
        get
        {
            return _yourEntryCommand ?? (_yourEntryCommand = new MvxCommand(() =>
            {
                ShowResultContest(ResultTag.Joined,_selectedCev == null ? null:_selectedCev.Contest);
            }));
        }
    }

    private ICommand _showWinnerItemsPanelCommand;

    /// <summary>
    /// Sends an event whose name embeds the rank text and level: with _rankStr "Rank 3" at level 12
    /// it is "open_view_contest_winner_items_rankRank 3_lv12". ItemList, PoseId and ExpressionId
    /// come from the entry last shown by ShowTopTen.
    /// </summary>
    public ICommand ShowWinnerItemsPanelCommand
    {
        get
        {
            return _showWinnerItemsPanelCommand ?? (_showWinnerItemsPanelCommand = new MvxCommand(() =>
            {
                TenjinService.SendEvent("open_view_contest_winner_items_rank" + _rankStr + "_lv" + this.UserDataService.UserData.UserLevel, 1);

                var param = new WinnerItemsPanelViewModel.Params();
                param.WinnerItemIdList = ItemList;
                param.PoseId = PoseId;
                param.ExpressionId = ExpressionId;
                param.Rank = _rankStr;
                ShowViewModel<WinnerItemsPanelViewModel>(param);
            }));
        }
    }

    private ICommand _saveToCommand;
    /// <summary>
    /// Takes the tab index as its parameter; only SaveTo.Device (0) does anything, saving the raw
    /// result image to the gallery and confirming with an alert.
    /// </summary>
    public ICommand SaveToCommand
    {
        get
        {
            return _saveToCommand ?? (_saveToCommand = new MvxCommand<int>((tabIndex) =>
            {
                if (tabIndex == (int)SaveTo.Device)
                {
                    _contestService.SaveToGallery(_selectedCev.Contest, ResultImageRawData);
                    ShowAlert(AlertFactory.CreateContestResultSavedAlert());
                }
            }));
        }
    }

    private ICommand _topLeftCommand;
    /// <summary>
    /// Steps back one entry in the top-ten list; at index 0 nothing happens.
    /// </summary>
    public ICommand TopLeftCommand
    {
        get
        {
            return _topLeftCommand ?? (_topLeftCommand = new MvxCommand(() =>
            {
                if (_showIndex > 0)
                {
                    _showIndex--;
                    ShowTopTen(_showIndex);
                }
            }));
        }
    }

    private ICommand _topRightCommand;
    /// <summary>
    /// Steps forward one entry, stopping at the last index of the service's top-ten list for the
    /// selected contest.
    /// </summary>
    public ICommand TopRightCommand
    {
        get
        {
            return _topRightCommand ?? (_topRightCommand = new MvxCommand(() =>
            {
                var topList = _contestService.GetTopTenList(_selectedCev.Contest);
                if (_showIndex < topList.Count - 1)
                {
                    _showIndex++;
                    ShowTopTen(_showIndex);
                }
            }));
        }
    }

    /// <summary>
    /// Screen rectangle captured for a boutique snapshot: its height is 700/800 of the screen
    /// height, its width follows the snapshot aspect ratio, it is centered horizontally and starts
    /// 89/800 of the screen height from the origin. On a 1600x1200 screen with a 1.5 ratio: height
    /// 1050, width 1575, x 12.5, y 133.5.
    /// </summary>
    public Rect BoutiqueSnapshotRect
    {
        get
        {
            float snapshowWidth = ContestService.BoutiqueSnapshotSize.x;
            float snapshowHeight = ContestService.BoutiqueSnapshotSize.y;

            var usingContainerHeight = 700f;
            var ratio = snapshowWidth/snapshowHeight;
            var newSnapshotRectHeight = Screen.height*(usingContainerHeight/800f);
            var newSnapshotRectWidth = newSnapshotRectHeight*ratio;
            var newSnapshotRectX = (Screen.width - newSnapshotRectWidth)/2f;
            var newSnapshotRectY = Screen.height*89f/800f;
            

            return new Rect(newSnapshotRectX, newSnapshotRectY, newSnapshotRectWidth,newSnapshotRectHeight);
        }
    }

    private ICommand _snapCommand;
    public ICommand SnapCommand
    {
        get
        {
            return _snapCommand ?? (_snapCommand = new MvxCommand(() =>
            {
                // Set only when the capture succeeds, so SubmitCommand treats a snapshot as taken
                // only if a texture exists.
                // Other cameras are turned off for the capture; restoreCameras must run on both
                // the success and the failure path, or the scene stays hidden.
                var restoreCameras = HideAllOtherCameras();
                // The capture is asynchronous; exactly one of the two callbacks is expected to
                // run, and each restores the cameras first.
                GameController.Instance.ScreenCapturer.CaptureScreen(BoutiqueSnapshotRect, (tex) =>
                {
                    restoreCameras();
                    TakenSnapshot(tex);
                    _snapshoted = true;
                }, () =>
                {
                    restoreCameras();
                    ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay"));
                });
            }));
        }
    }

    /// <summary>
    /// Prepares the scene for a capture and returns the undo action. Every other enabled camera is
    /// switched off, and the capturer's own camera clears to fully transparent black so only what
    /// it renders ends up in the image.
    /// </summary>
    Action HideAllOtherCameras()
    {
        var currentCamera = GameController.Instance.ScreenCapturer.GetComponent<Camera>();

        var enableStates = new Dictionary<Camera, bool>();
        CameraClearFlags prevClearFlag = CameraClearFlags.SolidColor;
        Color prevBackgroundColor = new Color(0, 0, 0, 1);

        // Camera.allCameras lists only enabled cameras, so cameras that were already off are
        // neither recorded nor touched by the restore action.
        var cameras = Camera.allCameras;
        foreach (var camera in cameras)
        {
            if (camera != currentCamera)
            {
                // The prior enabled flag is recorded so the restore puts back exactly what was on,
                // rather than enabling every camera.
                enableStates[camera] = camera.enabled;
                camera.enabled = false;
            }
            else
            {
                enableStates[camera] = camera.enabled;
                prevClearFlag = camera.clearFlags;
                prevBackgroundColor = camera.backgroundColor;
                camera.clearFlags = CameraClearFlags.SolidColor;
                camera.backgroundColor = new Color(0, 0, 0, 0);
            }
        }

        // The closure captures enableStates and the capturer's previous clear settings; calling it
        // more than once just reapplies the same values.
        Action restoreCameras = delegate
        {
            foreach (var pair in enableStates)
            {
                var camera = pair.Key;
                if (camera != currentCamera)
                {
                    camera.enabled = pair.Value;
                }
                else
                {
                    camera.clearFlags = prevClearFlag;
                    camera.backgroundColor = prevBackgroundColor;
                }
            }
        };

        return restoreCameras;
    }

    /// <summary>
    /// Discards the current snapshot; RemoveSnapshotTexture also clears _snapshoted, so
    /// SubmitCommand will refuse until a new capture succeeds.
    /// </summary>
    private ICommand _snapCancelCommand;
    public ICommand SnapCancelCommand
    {
        get
        {
            return _snapCancelCommand ?? (_snapCancelCommand = new MvxCommand(() =>
            {
                RemoveSnapshotTexture();
            }));
        }
    }

    private ICommand _submitCommand;
    public ICommand SubmitCommand
    {
        get
        {
            return _submitCommand ?? (_submitCommand = new MvxCommand(() =>
            {
                // Needs a snapshot taken in this boutique session; the flag is reset in
                // OnEnterSnapshotBoutique and when the snapshot texture is removed.
                if (!_snapshoted)
                {
                    ShowAlert(AlertFactory.CreateContestNoSnapShotAlert());
                    return;
                }
                // With no selection or too few keys for ReqKey it stops with the key alert before
                // any service call.
                if (_selectedCev == null || !this.UserDataService.CanSpendKey(ReqKey))
                {
                    ShowAlert(AlertFactory.CreateContestKeyNotEnoughAlert());
                    return;
                }
                else
                {
                    // The quest service is told about the entry before the upload starts, whatever
                    // the upload's outcome.
                    GameController.Instance.QuestService.EnterContest(_selectedCev.Contest);
                    // SubmitSnapshot returns whether the upload started; only then does the screen
                    // switch to Loading, and FinishSubmitSnapshot later decides the next state.
                    if(_contestService.SubmitSnapshot(_selectedCev.Contest, SnapshotTex, false, FinishSubmitSnapshot))
                    {
                        ChangeState(ContestViewState.Loading);
                    }
                    
                }
            }));
        }
    }

    private ICommand _readyForSubmitCommand;
    /// <summary>
    /// Only shows the confirmation; the actual submission runs through SubmitCommand, and
    /// SubmitNotCommand hides it again.
    /// </summary>
    public ICommand ReadyForSubmitCommand
    {
        get
        {
            return _readyForSubmitCommand ?? (_readyForSubmitCommand = new MvxCommand(() =>
            {
                ShowSubmitConfirm = true;
            }));
        }
    }

    private ICommand _submitNotCommand;
    public ICommand SubmitNotCommand
    {
        get
        {
            return _submitNotCommand ?? (_submitNotCommand = new MvxCommand(() =>
            {
                ShowSubmitConfirm = false;
            }));
        }
    }

    private ICommand _snapshotBackCommand;
    public ICommand SnapshotBackCommand
    {
        get
        {
            return _snapshotBackCommand ?? (_snapshotBackCommand = new MvxCommand(() =>
            {
                StateService.Instance.GoToNormalState();
            }));
        }
    }

    private ICommand _switchOnPreviewCommand;
    public ICommand SwitchOnPreviewCommand
    {
        get
        {
            return _switchOnPreviewCommand ?? (_switchOnPreviewCommand = new MvxCommand(() =>
            {
                PreviewInResult = true;
            }));
        }
    }

    /// <summary>
    /// Counts taps on the hidden meta toggle; it resets to 0 each time the toggle fires.
    /// </summary>
    int pressedCount = 0;

    private bool _showMetaInResult;
    public bool ShowMetaInResult
    {
        get { return _showMetaInResult; }
        set
        {
            _showMetaInResult = value;
            RaisePropertyChanged(() => ShowMetaInResult);
        }
    }

    private ICommand _showMetaCommand;
    public ICommand ShowMetaCommand
    {
        get
        {
            // Every fifth tap flips ShowMetaInResult: taps 1 to 4 do nothing, tap 5 toggles and
            // the count starts over.
            return _showMetaCommand ?? (_showMetaCommand = new MvxCommand(() =>
            {
                pressedCount++;
				if(pressedCount == 5)
				{
					ShowMetaInResult = !ShowMetaInResult;
					pressedCount = 0;
				}
            }));
        }
    }

    private ICommand _switchOffPreviewCommand;
    public ICommand SwitchOffPreviewCommand
    {
        get
        {
            return _switchOffPreviewCommand ?? (_switchOffPreviewCommand = new MvxCommand(() =>
            {
                PreviewInResult = false;
            }));
        }
    }

    private ICommand _goToDecorateCommand;
    /// <summary>
    /// Opens the decorate state with its fourth and fifth arguments false, unlike the boutique path
    /// of EnterContestCommand, which passes true and the tip flag.
    /// </summary>
    public ICommand GoToDecorateCommand
    {
        get
        {
            return _goToDecorateCommand ?? (_goToDecorateCommand = new MvxCommand(() =>
            {
                StateService.Instance.GoToDecorateState(0, 0, 0, false, false);
            }));
        }
    }

    private ICommand _voteRewardOkCommand;
    /// <summary>
    /// Closes the vote reward popup. If the service reported the contest finished during voting,
    /// OnEnter reloads everything; otherwise it returns to the main menu.
    /// </summary>
    public ICommand VoteRewardOkCommand
    {
        get
        {
            return _voteRewardOkCommand ?? (_voteRewardOkCommand = new MvxCommand(() =>
            {
                ShowVoteReward = false;

                if (_needRefresh)
                {
                    OnEnter();
                }
                else
                {
                    ChangeState(ContestViewState.MainMenu);
                }
                GameController.Instance.SoundService.PlaySoundEffect("CollectMoney",false);
            }));
        }
    }

    private bool _stateChange;
    /// <summary>
    /// ChangeState sets this to true after every transition; because the setter notifies even when
    /// the value is already true, views can react to each transition.
    /// </summary>
    public bool StateChange
    {
        get { return _stateChange; }
        set
        {
            _stateChange = value;
            RaisePropertyChanged(() => StateChange);
        }
    }

    /// <summary>
    /// A change signal only: the getter always returns false and the setter stores nothing;
    /// CheckProcessCountDown raises it each tick while the selected contest is AlreadySubmit.
    /// </summary>
    public bool UpdateEnterButtonTimerText
    {
        get { return false; }
        set
        {
            RaisePropertyChanged(() => UpdateEnterButtonTimerText);
        }
    }

    private bool _isJoinedContestInTopTen;
    /// <summary>
    /// In the All tab it is reset when the selection changes and set when the player joined the
    /// newly selected contest; the Joined tab leaves it as it was.
    /// </summary>
    public bool IsJoinedContestInTopTen
    {
        get { return _isJoinedContestInTopTen; }
        set
        {
            _isJoinedContestInTopTen = value;
            RaisePropertyChanged(() => IsJoinedContestInTopTen);
        }
    }

    private bool _isShowBuyWinnerItemsButton;
    /// <summary>
    /// Cleared on every result selection and set from GameController's winner-item switch only for
    /// non-boutique contests, except in the All tab when the player joined the contest.
    /// </summary>
    public bool IsShowBuyWinnerItemsButton
    {
        get { return _isShowBuyWinnerItemsButton; }
        set
        {
            _isShowBuyWinnerItemsButton = value;
            RaisePropertyChanged(() => IsShowBuyWinnerItemsButton);
        }
    }

    /// <summary>
    /// Read through State; only ChangeState writes it, so the leave and enter hooks always run in
    /// pairs.
    /// </summary>
    private ContestViewState _state = ContestViewState.None;
    public ContestViewState State
    {
        get { return _state; }
    }

    /// <summary>
    /// The old state's leave hook runs before _state changes and the new state's enter hook after,
    /// so an enter hook sees the new state. Enter hooks may call ChangeState again, as
    /// OnEnterMainMenu does for SnapshotBoutique, and that nested transition finishes before this
    /// call sets StateChange. None has no hooks.
    /// </summary>
    private void ChangeState(ContestViewState state)
    {
        switch (_state)
        {
            case ContestViewState.MainMenu:
                OnLeaveMainMenu();
                break;
            case ContestViewState.Vote:
                OnLeaveVote();
                break;
            case ContestViewState.Result:
                OnLeaveResult();
                break;
            case ContestViewState.Loading:
                OnLeaveLoading();
                break;
            case ContestViewState.SnapshotBoutique:
                OnLeaveSnapshotBoutique();
                break;
        }
        _state = state;
        switch (_state)
        {
            case ContestViewState.MainMenu:
                OnEnterMainMenu();
                break;
            case ContestViewState.Vote:
                OnEnterVote();
                break;
            case ContestViewState.Result:
                OnEnterResult();
                break;
            case ContestViewState.Loading:
                OnEnterLoading();
                break;
            case ContestViewState.SnapshotBoutique:
                OnEnterSnapshotBoutique();
                break;

        }
        StateChange = true;
    }

    private MainMenuTag _mainTag;
    public MainMenuTag MainTag
    {
        get { return _mainTag; }
        set
        {
            _mainTag = value;
            RaisePropertyChanged(() => MainTag);
        }
    }
    private ObservableCollection<ContestElementViewModel> _mainMenuContestList;
    public ObservableCollection<ContestElementViewModel> MainMenuContestList
    {
        get { return _mainMenuContestList; }
        set
        {
            _mainMenuContestList = value;
            RaisePropertyChanged(() => MainMenuContestList);
        }
    }

    private string _moodboardTextureName = string.Empty;

    /// <summary>
    /// Notifies only on a real change, so reselecting a contest with the same moodboard does not
    /// reload the texture.
    /// </summary>
    public string MoodboardTextureName
    {
        get
        {
            return _moodboardTextureName;
        }
        set
        {
            if (_moodboardTextureName != value)
            {
                _moodboardTextureName = value;
                RaisePropertyChanged(() => MoodboardTextureName);
            }
        }
    }

    private bool _showRequirementPreviewPan;
    /// <summary>
    /// Bound to the requirement preview panel; ShowRequirementPreviewPanel toggles it and OnLeave
    /// closes it.
    /// </summary>
    public bool showRequirementPreviewPan
    {
        get
        {
            return _showRequirementPreviewPan;
        }
        set
        {
            _showRequirementPreviewPan = value;
            RaisePropertyChanged(() => showRequirementPreviewPan);
        }
    }

    private bool _showNotEnoughKeysAlert;
    public bool ShowNotEnoughKeysAlert
    {
        get
        {
            return _showNotEnoughKeysAlert;
        }
        set
        {
            _showNotEnoughKeysAlert = value;
            RaisePropertyChanged(() => ShowNotEnoughKeysAlert);
        }
    }
    private bool _showLandScapeEntryView;
    public bool ShowLandScapeEntryView
    {
        get
        {
            return _showLandScapeEntryView;
        }
        set
        {
            _showLandScapeEntryView = value;
            RaisePropertyChanged(() => ShowLandScapeEntryView);
        }
    }
    private bool _showPortraitEntryView;
    public bool ShowPortraitEntryView
    {
        get
        {
            return _showPortraitEntryView;
        }
        set
        {
            _showPortraitEntryView = value;
            RaisePropertyChanged(() => ShowPortraitEntryView);
        }
    }

    private Texture2D _viewEntryTexture;

    public Texture2D ViewEntryTexture
    {
        get
        {
            return _viewEntryTexture;
        }
        set
        {
            if (_viewEntryTexture != value)
            {
                _viewEntryTexture = value;
                RaisePropertyChanged(() => ViewEntryTexture);
            }
        }
    }

    private string _viewEntryContestTitle = string.Empty;

    public string ViewEntryContestTitle
    {
        get
        {
            return _viewEntryContestTitle;
        }
        set
        {
            if (_viewEntryContestTitle != value)
            {
                _viewEntryContestTitle = value;
                RaisePropertyChanged(() => ViewEntryContestTitle);
            }
        }
    }

    private ICommand _showViewEntryCommand;
    /// <summary>
    /// Opens the landscape viewer for boutique entries and the portrait viewer for all other types,
    /// then loads the player's submitted image asynchronously; the texture appears when the loader
    /// calls back.
    /// </summary>
    public ICommand ShowViewEntryCommand
    {
        get
        {
            return _showViewEntryCommand ?? (_showViewEntryCommand = new MvxCommand(() =>
            {
                if (_selectedCev.Contest.ContestType == "sn_boutique")
                {
                    ShowLandScapeEntryView = true;
                }
                else
                {
                    ShowPortraitEntryView = true;
                }
                if (_selectedCev.Contest != null)
                {
                    ViewEntryContestTitle = _selectedCev.Contest.Title;
                    UserContest userContest;
                    // The player's entry is looked up by contest id; without a stored entry the
                    // viewer opens with only the title.
                    GameController.Instance.ContestService.UserContestDictionary.TryGetValue(_selectedCev.Contest.ContestId, out userContest);
                    if (userContest != null)
                        WWWTextureLoader.Instance.Load(userContest.SubmittedPath, texture =>
                        {
                            ViewEntryTexture = texture;
                        });
                }
            }));
        }
    }
    private string _rewardBgTextureName = string.Empty;

    public string RewardBgTextureName
    {
        get
        {
            return _rewardBgTextureName;
        }
        set
        {
            if (_rewardBgTextureName != value)
            {
                _rewardBgTextureName = value;
                RaisePropertyChanged(() => RewardBgTextureName);
            }
        }
    }

    private string _mainMenuRewardGreatTextureName = string.Empty;

    public string MainMenuRewardGreatTextureName
    {
        get
        {
            return _mainMenuRewardGreatTextureName;
        }
        set
        {
            if (_mainMenuRewardGreatTextureName != value)
            {
                _mainMenuRewardGreatTextureName = value;
                RaisePropertyChanged(() => MainMenuRewardGreatTextureName);
            }
        }
    }

    private ICommand _closeLandScapeEntryViewCommand;
    /// <summary>
    /// Closes the landscape viewer and unloads the submitted image under the same path used to load
    /// it, then clears the texture and title.
    /// </summary>
    public ICommand CloseLandScapeEntryViewCommand
    {
        get
        {
            return _closeLandScapeEntryViewCommand ?? (_closeLandScapeEntryViewCommand = new MvxCommand(() =>
            {
                ShowLandScapeEntryView = false;
                if (_selectedCev.Contest != null)
                {
                    UserContest userContest;
                    GameController.Instance.ContestService.UserContestDictionary.TryGetValue(_selectedCev.Contest.ContestId, out userContest);
                    if (userContest != null && WWWTextureLoader.Instance != null)
                        WWWTextureLoader.Instance.Unload(userContest.SubmittedPath);
                }
                ViewEntryTexture = null;
                ViewEntryContestTitle = string.Empty;
            }));
        }
    }

    private ICommand _closePortraitEntryViewCommand;
    /// <summary>
    /// Portrait counterpart of CloseLandScapeEntryViewCommand, with the same unload and reset
    /// steps.
    /// </summary>
    public ICommand ClosePortraitEntryViewCommand
    {
        get
        {
            return _closePortraitEntryViewCommand ?? (_closePortraitEntryViewCommand = new MvxCommand(() =>
            {
                ShowPortraitEntryView = false;
                if (_selectedCev.Contest != null)
                {
                    UserContest userContest;
                    GameController.Instance.ContestService.UserContestDictionary.TryGetValue(_selectedCev.Contest.ContestId, out userContest);
                    if (userContest != null && WWWTextureLoader.Instance != null)
                        WWWTextureLoader.Instance.Unload(userContest.SubmittedPath);
                }
                ViewEntryTexture = null;
                ViewEntryContestTitle = string.Empty;
            }));
        }
    }    

    private string _resultCountStr;
    /// <summary>
    /// Set by UpdateCollectCount to the number of uncollected rewards as text, or to null rather
    /// than "0" when there are none.
    /// </summary>
    public string ResultCountStr
    {
        get { return _resultCountStr; }
        set
        {
            _resultCountStr = value;
            RaisePropertyChanged(() => ResultCountStr);
        }
    }

    private string _canEnterCountStr;
    /// <summary>
    /// Set by OnEnterMainMenu to the count of enterable contests as text, or to null when the count
    /// is 0.
    /// </summary>
    public string CanEnterCountStr
    {
        get { return _canEnterCountStr; }
        set
        {
            _canEnterCountStr = value;
            RaisePropertyChanged(() => CanEnterCountStr);
        }
    }

    public string ContestDetail
    {
        get
        {
            return _selectedCev == null ? string.Empty : _selectedCev.Contest.Detail;
        }
    }

    public bool ShowFinalRoundLabel
    {
        get
        {
            return _selectedCev.InVotingFinalRound;
        }
    }

    public bool ShowEarlyVotingLabel
    {
        get
        {
            return _selectedCev.InVotingEarlylRound;
        }
    }

    /// <summary>
    /// Reading this property rebuilds Collection and _contest for the selected contest as a side
    /// effect; the value returned only says whether a contest was selected (1) or not (0).
    /// </summary>
    public int ContestPreviewRequirement
    {
        get
        {
            if (_selectedCev != null)
            {
                _getContestRequirements(_selectedCev.Contest.ContestId);
                
                return 1;
            }
            return 0;
        }
    }

    public string ContestTitle
    {
        get
        {
            return _selectedCev == null ? string.Empty : _selectedCev.Contest.Title;
        }
    }

    public string ContestVoteDescription
    {
        get
        {
            // Returns the contest's vote description, or an empty string when nothing is selected
            // or the description is null or empty.
            return _selectedCev == null ? string.Empty : !string.IsNullOrEmpty(_selectedCev.Contest.VoteDescription) ? _selectedCev.Contest.VoteDescription : string.Empty;
        }
    }

    /// <summary>
    /// True while a CheckProcessCountDown loop is running, so UpdateMainMenuTag does not start a
    /// second one.
    /// </summary>
    private bool _createdCountDown = false;

    /// <summary>
    /// The row the whole screen works on. SelectedContest sets it in the main menu and
    /// SelectedContestInResult in results, and the leave hooks of Result and OnEnter clear it, so
    /// after a state change it may refer to a row from a list that has since been rebuilt.
    /// </summary>
    private ContestElementViewModel _selectedCev;

    /// <summary>
    /// Returns the row position of contestId in the main menu list, or 0 when it is absent, which
    /// cannot be told apart from a match in the first row.
    /// </summary>
    private int GetIndex(int contestId = 0)
    {
        for (int x = 0; x < _mainMenuContestList.Count; x++)
        {
            if (_mainMenuContestList[x].Contest.ContestId == contestId)
            {
                return x;
            }
        }
        return 0;
    }
    
    /// <summary>
    /// Picks the tab: a pending shortcut opens the Enter tab on that contest, otherwise the Vote
    /// tab opens at the top. It then refreshes the enter badge, attaches to the status bar and may
    /// jump straight into the snapshot state.
    /// </summary>
    private void OnEnterMainMenu()
    {
        if (_shortCutContestId > 0)
        {
            UpdateMainMenuTag(MainMenuTag.Enter);
            // The shortcut contest is searched in the list UpdateMainMenuTag just built; if
            // filtering left it out, nothing is selected specially and the shortcut is still
            // cleared.
            var cev = _mainMenuContestList.Where(x=>x.Contest.ContestId == _shortCutContestId).FirstOrDefault();
            if (cev != null)
            {
                SelectedContest(cev);
                // Requirements are loaded for the shortcut contest here so the preview panel and
                // tip commands use its data.
                _getContestRequirements(_shortCutContestId);
                GotoIndex = GetIndex(_shortCutContestId);
                if (DirectGoToSnapshot)
                {
                    ChangeState(ContestViewState.SnapshotBoutique);
                }
            }
            // Cleared whether or not the contest was found, so leaving and re-entering the main
            // menu does not repeat the shortcut.
            _shortCutContestId = 0;
        }
        else
        {
            UpdateMainMenuTag(MainMenuTag.Vote);
            GotoIndex = 0;
        }

        // Example: 3 enterable contests shows "3"; 0 gives null.
        if (_contestService.GetCanEnterCount() > 0)
        {
            CanEnterCountStr = _contestService.GetCanEnterCount().ToString();
        }
        else
        {
            CanEnterCountStr = null;
        }

        // Removing before adding keeps exactly one subscription even though the main menu can be
        // entered several times per visit.
        GameController.Instance.StatusBarViewModel.OnOpenPopup -= OnOpenPopup;
        GameController.Instance.StatusBarViewModel.OnOpenPopup += OnOpenPopup;
        GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.White);
        // In a direct snapshot entry the screen analytics event is skipped and the snapshot state
        // is entered instead.
        if (DirectGoToSnapshot == false)
        {
            OmgGoogleAnalyticsService.Instance.LogScreen("ContestMainTab");
        }
        else
        {
            ChangeState(ContestViewState.SnapshotBoutique);
        }

        // Cleared at the end so only the first main-menu entry after OnEnter can jump to the
        // snapshot state.
        DirectGoToSnapshot = false;
    }

    /// <summary>
    /// Rebuilds the main menu list for the given tab: sorts the service's contests, filters them,
    /// wraps each in a row view model, reselects the previous contest by id, starts the countdown
    /// loop if needed and shows an alert when the tab is empty.
    /// </summary>
    private void UpdateMainMenuTag(MainMenuTag tag)
    {
        MainTag = tag;
        List<Contest> sorted = null;
        if (MainTag == MainMenuTag.Enter)
        {
            // Enter tab order: daily contests first (false sorts before true), then unlocked
            // before locked, then the earliest end time. For a locked daily A, an unlocked fashion
            // B and an unlocked daily C, the order is C, A, B.
            sorted = _contestService.GetEnterList(0).OrderBy(x=>x.ContestType != "sn_daily").ThenByDescending(x=> this.UserDataService.UserData.UserLevel >= x.UnlockLevel).ThenBy(x=>x.EndTimestamp).ToList();
        }
        else
        {
            // Vote tab order: contests with the lowest average vote count come first.
            sorted = _contestService.GetVoteList().OrderBy(x=>x.AverageVotedCount).ToList();
        }
        var rows = new List<ContestElementViewModel>();

        // The previous selection is remembered by id and matched again in the new rows; its
        // requirements are reloaded here, before the old row is dropped.
        var selectId = 0;
        if (_selectedCev != null)
        {
            selectId = _selectedCev.Contest.ContestId;
            _getContestRequirements(selectId);
            _selectedCev = null;
        }
        var currentTime = _contestService.ServerTime;


        var boutiqueCount = 0;
        var fashionCount = 0;
        var canEnter = false;
        // Cheat contests are appended after sorting, so they always sit at the end of the list in
        // the service's order.
        if (_contestService.CheatContestList.Count > 0)
        {
            sorted.AddRange(_contestService.CheatContestList);
        }
        foreach (var contest in sorted)
        {
            // Contests whose background has not been downloaded are hidden in both tabs.
            if (!GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(contest)) continue;
            // Players below level 8 do not see locked contests in the Enter tab; from level 8
            // locked contests are listed with CanEnter false.
            if (this.UserDataService.UserData.UserLevel < 8 && MainTag == MainMenuTag.Enter && contest.UnlockLevel > this.UserDataService.UserData.UserLevel) continue;
            if (MainTag == MainMenuTag.Vote)
            {
                if (contest.IsBoutiqueContest)
                {
                    // In the Vote tab at most 100 boutique and 100 fashion contests are listed;
                    // later ones of that kind are skipped, other kinds are not limited.
                    if (boutiqueCount >= 100) continue;
                    boutiqueCount++;
                }
                if (contest.IsFashionContest)
                {
                    if (fashionCount >= 100) continue;
                    fashionCount++;
                }
            }
            // Rows built here report selection to SelectedContest and cheat actions to
            // CheatSelectedContestInResult.
            var cev = new ContestElementViewModel(contest, SelectedContest, CheatSelectedContestInResult);
            cev.IsCheating = this.UserDataService.UserData.IsCheating;
            if (MainTag == MainMenuTag.Enter)
            {
                cev.CurrentTab = ContestElementViewModel.ContestTabs.Enter;
                // CanEnter compares the player's level with UnlockLevel; level 5 against an unlock
                // level of 6 gives false.
                cev.CanEnter = this.UserDataService.UserData.UserLevel >= contest.UnlockLevel;
                cev.HasEntered = _contestService.HasJoinContest(contest.ContestId);
                canEnter = true;
            }
            else if (MainTag == MainMenuTag.Vote)
            {
                cev.CurrentTab = ContestElementViewModel.ContestTabs.Vote;
                cev.VoteRewardAmount = _getVotingRewardCoins(contest);
                if (GameController.Instance.IsChallengeLimitVote)
                {
                    // Checked before this row is added, so the first two rows keep the vote
                    // reward; from the third row on, a contest not yet in its final round has its
                    // reward disabled.
                    cev.IsDisableVoteReward = (rows.Count >= 2 && !contest.FinalRoundStarted);
                }
            }
            cev.UpdateInEnter(currentTime);
            rows.Add(cev);
            // If the previously selected contest is still listed, its new row becomes the
            // selection.
            if (contest.ContestId == selectId)
            {
                _selectedCev = cev;
            }

            // Each contest's first appearance in the Enter tab is reported once: the id is added
            // to the service's shown list and the list is saved immediately, so the event is not
            // sent again.
            if (MainTag == ContestViewModel.MainMenuTag.Enter && !_contestService.ContestShowedIdList.Contains(contest.ContestId))
            {
                if(contest.ContestType == "sn_daily")
                {
                    TenjinService.SendEvent("Show_Daily_Challenge", contest.ContestId);
                }else if(contest.ContestType == "sn_boutique")
                {
                    TenjinService.SendEvent("Show_Boutique_Challenge", contest.ContestId);
                }else if(contest.ContestType == "sn_fashion")
                {
                    TenjinService.SendEvent("Show_Fashion_Challenge", contest.ContestId);
                }else if(contest.ContestType == "sn_makeup")
                {
                    TenjinService.SendEvent("Show_Makeup_Challenge", contest.ContestId);
                }

                _contestService.AddContestShowedId(contest.ContestId);
                _contestService.SaveContestShowedIdList();
            }
        }
        if (MainTag == ContestViewModel.MainMenuTag.Vote)
        {
            // With vote limits on, rows that keep the reward come first, and within each group
            // contests not yet in the final round come before final-round ones.
            if (GameController.Instance.IsChallengeLimitVote)
                rows = rows.OrderBy(x => x.IsDisableVoteReward).ThenBy(x => x.Contest.FinalRoundStarted).ToList();
        }
        MainMenuContestList = new ObservableCollection<ContestElementViewModel>(rows);

        // Selection falls back from the remembered contest to the first row, and to no selection
        // when the list is empty.
        if (_selectedCev != null)
        {
            SelectedContest(_selectedCev);
        }
        else if (rows.Count > 0)
        {
            SelectedContest(rows[0]);
        }
        else
        {
            SelectedContest(null);
        }

        // Starts the per-second update loop only when none is running; the loop ends by itself
        // once the state leaves MainMenu.
        if (_createdCountDown == false)
        {
            if (MainTag == ContestViewModel.MainMenuTag.Enter || MainTag == ContestViewModel.MainMenuTag.Vote)
            {
                UIThreadDispatcher.Instance.ExecuteOnMainThread(CheckProcessCountDown());
            }
        }

        KeyRemain = this.UserDataService.UserData.UserKey + "/" + this.UserDataService.UserData.UserMaxKey;

        UpdateCollectCount();
        RaisePropertyChanged(() => TriggerContentChanged); 
        // The Vote tab alerts when the service has no votable contests, or when none of them has
        // its background downloaded; the Enter tab alerts when no row was built.
        if (tag == ContestViewModel.MainMenuTag.Vote)
        {
            var canVoteList = _contestService.GetVoteList();
            if (canVoteList.Count == 0)
            {
                ShowAlert(AlertFactory.CreateContestNoVotingAlert());
            }
            else
            {
                bool isCheckedVoteContest = false;
                foreach (var contest in canVoteList)
                {
                    if (GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(contest))
                    {
                        isCheckedVoteContest = true;
                        break;
                    }
                }
                if (isCheckedVoteContest == false)
                {
                    ShowAlert(AlertFactory.CreateContestDownloadingAlert());
                }
            }
        }
        else if (tag == ContestViewModel.MainMenuTag.Enter && canEnter == false)
        {
            ShowAlert(AlertFactory.CreateNoContestCanEnter());
        }
    }

    /// <summary>
    /// Sets the results badge from the service's uncollected reward count: 2 shows "2", 0 gives
    /// null.
    /// </summary>
    private void UpdateCollectCount()
    {
        var count =  _contestService.GetUncollectedConestCount();
        if (count == 0)
        {
            ResultCountStr = null;
        }
        else
        {
            ResultCountStr = count.ToString();
        }
    }

    /// <summary>
    /// Runs while the screen stays in MainMenu, updating every row's timer for the current tab from
    /// the server time and then yielding ContinueAfterSeconds(1). Leaving the main menu ends the
    /// loop and frees _createdCountDown for the next start.
    /// </summary>
    private IEnumerator CheckProcessCountDown()
    {
        _createdCountDown = true;
        while (_state == ContestViewState.MainMenu)
        {
            if (MainTag == MainMenuTag.Enter)
            {
                var currentTime = _contestService.ServerTime;
                foreach (var cev in MainMenuContestList)
                {
                    cev.UpdateInEnter(currentTime);
                }
                // Only an already-entered contest gets the enter-button timer refresh signal.
                if (_selectedCev != null && ContestState == ContestStateIndex.AlreadySubmit)
                {
                    RaisePropertyChanged(() => UpdateEnterButtonTimerText);
                }
            }
            else if (MainTag == MainMenuTag.Vote)
            {
                var currentTime = _contestService.ServerTime;
                foreach (var cev in MainMenuContestList)
                {
                    cev.UpdateInVote(currentTime);
                }
            }
            yield return new ContinueAfterSeconds(1);
        }
        _createdCountDown = false;
    }

    private void OnLeaveMainMenu()
    {
    }

    private bool _contestSelected = false;
    public bool ContestSelected {
        get{ return _contestSelected;}
        set
        {
            _contestSelected = value;
            RaisePropertyChanged(() => ContestSelected);
        }}

    public string RewardParticipantType
    {
        get
        {
            return _selectedCev == null ? string.Empty : _selectedCev.Contest.RewardParticipantType;
        }
    }

    /// <summary>
    /// The participant reward is scaled through the contest service by the player's level, not read
    /// raw from the contest.
    /// </summary>
    public int RewardParticipantValue
    {
        get
        {
            return _selectedCev == null ? 0 : GameController.Instance.ContestService.GetParticipantRewardBasedOnLevel(_selectedCev.Contest.RewardParticipantValue);
        }
    }

    /// <summary>
    /// In the Joined results tab the good-reward type is shown only when the service allows it for
    /// this contest; in every other case the type comes straight from the contest, and it is empty
    /// with no selection.
    /// </summary>
    public string RewardGoodType
    {
        get
        {
            if (_selectedCev != null)
            {
                if (State == ContestViewState.Result && ResultNowTag == ResultTag.Joined)
                {
                    if (_contestService.CanShowGoodGreatRewardInResult(_selectedCev.Contest, 0))
                    {
                        return _selectedCev.Contest.RewardGoodType;
                    }
                }
                else
                {
                    return _selectedCev.Contest.RewardGoodType;
                }
            }
            return string.Empty;
        }
    }

    public int RewardGoodValue
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.RewardGoodValue;
        }
    }

    /// <summary>
    /// The player's gem reward for the selected finished contest. Ranking thresholds are checked
    /// from the top tier down, so the first one the rank fits wins; a rank outside all three tiers
    /// earns the good reward only if its score reaches GoodResultPercent.
    /// </summary>
    public int UserResultRewardValue
    {
        get
        {
            if (_selectedCev != null)
            {
                var uc = _contestService.GetUserContest(_selectedCev.Contest.ContestId);
                var contest = _selectedCev.Contest;

                if (uc != null)
                {
                    var score = ContestService.GetScore(uc.Ranking, uc.TotalUser, contest.BasePercent);

                    // Example with TopHighValue 1, TopMidValue 3, TopLowValue 10: rank 2 returns
                    // TopMidGems, rank 7 TopLowGems, and rank 15 falls through to the score check.
                    if (uc.Ranking <= contest.TopHighValue)
                    {
                        return contest.TopHighGems;
                    }
                    else if (uc.Ranking <= contest.TopMidValue)
                    {
                        return contest.TopMidGems;
                    }
                    else if (uc.Ranking <= contest.TopLowValue)
                    {
                        return contest.TopLowGems;
                    }
                    else
                    {
                        if (score >= contest.GoodResultPercent)
                        {
                            return contest.RewardGoodValue;
                        }
                    }
                }
            }
            return 0;
        }
    }

    public int TopLowGems
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopLowGems;
        }
    }

    public int TopMidGems
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopMidGems;
        }
    }

    public int TopHighGems
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopHighGems;
        }
    }

    public int TopLow
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopLowValue;
        }
    }

    public int TopMid
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopMidValue;
        }
    }

    public int TopHigh
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.TopHighValue;
        }
    }

    /// <summary>
    /// Returns 0 when nothing is selected; shortfall calculations such as ReqKey - UserKey then
    /// come out zero or negative.
    /// </summary>
    public int ReqKey
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.ReqKey;
        }
    }


    public int BasePercentage
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.BasePercent;
        }
    }

    public int ParticipantPercentage
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.ParticipantResultPercent;
        }
    }

    public int GoodPercentage
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.GoodResultPercent;
        }
    }

    public int GreatPercentage
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.GreatResultPercent;
        }
    }

    /// <summary>
    /// Coins for finishing a voting session on the selected contest, halved for each earlier
    /// session (see _getVotingRewardCoins).
    /// </summary>
    public int VoteRewardCoins
    {
        get
        {
            return _selectedCev == null ? 0 : GetVotingRewardCoins();
        }
    }

    public int VoteRewardKey
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.RewardKey;
        }
    }

    public string RewardItemName
    {
        get
        {
            // With nothing selected the label reads "Error" instead of an empty string.
            return _selectedCev == null ? "Error" : _selectedCev.Contest.RewardItemName;
        }
    }

    /// <summary>
    /// Produced only by ContestState; None stands for no selection or a phase outside the four it
    /// checks.
    /// </summary>
    public enum ContestStateIndex
    {
        None = 0,
        Locked = 1,
        CommingSoon = 2,
        CanFirstTimeEnter = 3,
        IsVoting = 4,
        Finished = 5,
        AlreadySubmit = 6
    }

    /// <summary>
    /// States that ChangeState switches between; None is used while the screen is closed and has no
    /// hooks.
    /// </summary>
    public enum ContestViewState
    {
        None = 0,
        MainMenu = 1,
        Vote = 2,
        Result = 3,
        Loading = 4,
        SnapshotBoutique = 5
    }

    public enum MainMenuTag
    {
        Enter = 0,
        Vote = 1
    }

    public enum ResultTag
    {
        All = 0,
        Joined = 1
    }

    /// <summary>
    /// Only Device is acted on, by SaveToCommand; the other values are not handled.
    /// </summary>
    public enum SaveTo
    {
        Device = 0,
        Facebook = 1,
        Twitter = 2,
        Pinterest = 3,
        Instagram = 4
    }

    /// <summary>
    /// Maps the selected row's phase to a display state. NotStart gives CommingSoon; InProcess
    /// gives Locked when the unlock level is above the player's level, AlreadySubmit when the
    /// player has joined, and CanFirstTimeEnter otherwise; Voting and Finished map directly.
    /// </summary>
    public ContestStateIndex ContestState
    {
        get
        {
            if (_selectedCev != null)
            {
                if (_selectedCev.ContestNowState == ContestElementViewModel.ContestState.NotStart)
                {
                    return ContestStateIndex.CommingSoon;
                }
                else if (_selectedCev.ContestNowState == ContestElementViewModel.ContestState.InProcess)
                {
                    if (_selectedCev.Contest.UnlockLevel > this.UserDataService.UserData.UserLevel)
                        return ContestStateIndex.Locked;
                    else if (_contestService.HasJoinContest(_selectedCev.Contest.ContestId))
                    {
                        return ContestStateIndex.AlreadySubmit;
                    }
                    else
                        return ContestStateIndex.CanFirstTimeEnter;
                }
                else if (_selectedCev.ContestNowState == ContestElementViewModel.ContestState.Voting)
                {
                    return ContestStateIndex.IsVoting;
                }
                else if (_selectedCev.ContestNowState == ContestElementViewModel.ContestState.Finished)
                {
                    return ContestStateIndex.Finished;
                }
            }
            return ContestStateIndex.None;
        }
    }
    /// <summary>
    /// True for both a first entry and an already-submitted contest still in process, so re-entries
    /// are allowed.
    /// </summary>
    public bool CanEnterContest
    {
        get
        {
            return (ContestState == ContestStateIndex.CanFirstTimeEnter || ContestState == ContestStateIndex.AlreadySubmit) ? true : false;
        }
    }

    public int SelectedContestUnlockLevel
    {
	    get{
            return _selectedCev == null ? 0 : _selectedCev.Contest.UnlockLevel;
        }
    }

    /// <summary>
    /// True only while the selected contest is in its voting phase.
    /// </summary>
    public bool CanVote
    {
        get
        {
            return (ContestState == ContestStateIndex.IsVoting && _selectedCev != null) ? true : false;
        }
    }

    /// <summary>
    /// Moves the selection flag from the old row to c and pushes the contest's textures, view
    /// statistics, vote-reward flag and one-time selection event. ContestSelected is raised even
    /// when c is null.
    /// </summary>
    private void SelectedContest(ContestElementViewModel c)
    {
        if (_selectedCev != null)
            _selectedCev.IsSelected = false;
        _selectedCev = c;

        if (_selectedCev != null)
        {
            _selectedCev.IsSelected = true;
            MoodboardTextureName = _selectedCev.Contest.MoodboardPath;
            RewardBgTextureName = _selectedCev.Contest.RewardItemBgPath;
            // The great-reward thumbnail is shown only when the reward item's bundle exists;
            // otherwise the name is set to null. If the item itself is unknown, the previous value
            // is kept.
            if(_selectedCev.Contest.RewardGreatType == "item")
            {
                var item = this.UserDataService.GetItem(_selectedCev.Contest.RewardGreatValue);
                if (item != null)
                {
                    if (_isRewardItemDownloaded(_selectedCev.Contest))
                    {
                        MainMenuRewardGreatTextureName = item.Thumbnail;
                    }
                    else
                    {
                        MainMenuRewardGreatTextureName = null;
                    }
                }
            }
            // The first time a contest is viewed, the viewed-shows statistic goes up and the
            // current game time is stamped for FinishSubmitSnapshot's timing statistics.
            if(!_selectedCev.Contest.IsViewed)
            {
                this.UserDataService.UserStatLogger.TotalShowsViewed++;
                _selectedCev.Contest.FirstViewGameTime = (int)this.UserDataService.UserData.GameTime;
            }

            // The key reward badge follows the row flag set by UpdateMainMenuTag under vote
            // limits.
            ShowVoteKeyReward = !_selectedCev.IsDisableVoteReward;
            // Like the shown event in UpdateMainMenuTag, the selection event goes out once per
            // contest id in the Enter tab and is saved right away.
            if (MainTag == ContestViewModel.MainMenuTag.Enter && !_contestService.ContestSelectedIdList.Contains(_selectedCev.Contest.ContestId))
            {
                if (_selectedCev.Contest.ContestType == "sn_daily")
                {
                    TenjinService.SendEvent("Select_Daily_Challenge", _selectedCev.Contest.ContestId);
                }else if (_selectedCev.Contest.ContestType == "sn_boutique")
                {
                    TenjinService.SendEvent("Select_Boutique_Challenge", _selectedCev.Contest.ContestId);
                }else if (_selectedCev.Contest.ContestType == "sn_fashion")
                {
                    TenjinService.SendEvent("Select_Fashion_Challenge", _selectedCev.Contest.ContestId);
                }else if (_selectedCev.Contest.ContestType == "sn_makeup")
                {
                    TenjinService.SendEvent("Select_Makeup_Challenge", _selectedCev.Contest.ContestId);
                }
                
                _contestService.AddContestSelectedId(_selectedCev.Contest.ContestId);
                _contestService.SaveContestSelectedIdList();
            }
        }
        else
        {
            MoodboardTextureName = string.Empty;
            MainMenuRewardGreatTextureName = string.Empty;
        }
        ContestSelected = true;
    }



    /// <summary>
    /// Image bytes for the two entries being compared; GoToVoting and OnLeaveVote write the fields
    /// directly without notifying, while ImageReadyCallback goes through the properties.
    /// </summary>
    private byte[] _vot1RawData;

    public byte[] Vot1RawData
    {
        get
        {
            return _vot1RawData;
        }
        set
        {
            _vot1RawData = value;
            RaisePropertyChanged(() => Vot1RawData);
        }
    }

    private byte[] _vot2RawData;

    public byte[] Vot2RawData
    {
        get
        {
            return _vot2RawData;
        }
        set
        {
            _vot2RawData = value;
            RaisePropertyChanged(() => Vot2RawData);
        }
    }

    public bool IsFashionContest
    {
        get
        {
            return _selectedCev != null && _selectedCev.IsFashionType;
        }
    }

    public bool IsBoutiqueContest
    {
        get
        {
            return _selectedCev != null && _selectedCev.IsBoutiqueType;
        }
    }

    public bool IsMakeupContest
    {
        get
        {
            return _selectedCev != null && _selectedCev.IsMakeupType;
        }
    }

    public bool IsDailyContest
    {
        get
        {
            return _selectedCev != null && _selectedCev.IsDailyType;
        }
    }

    /// <summary>
    /// Analytics for a voting session are sent only on the pass where IsDemoVote holds, so a
    /// session of several votes logs once, under the branch matching the contest type.
    /// </summary>
    private void OnEnterVote()
    {
        if (IsDemoVote)
        {
            OmgGoogleAnalyticsService.Instance.LogScreen("ContestVoting");
            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Vote_Challenge", this.UserDataService.UserData.UserLevel);
            if (IsFashionContest)
            {
                TenjinService.SendEvent("Vote_Fashion_Challenge", _selectedCev.Contest.ContestId);

                OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Vote_Fashion", _selectedCev.Contest.Title, 1);
                OmgGoogleAnalyticsService.Instance.LogRetentionModel("Voted_Fashion_Challange");
            }
            else if (IsBoutiqueContest)
            {
                TenjinService.SendEvent("Vote_Boutique_Challenge", _selectedCev.Contest.ContestId);

                OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Vote_Boutique", _selectedCev.Contest.Title, 1);
                OmgGoogleAnalyticsService.Instance.LogRetentionModel("Voted_Boutique_Challange");
            }
            else if (IsMakeupContest)
            {
                TenjinService.SendEvent("Vote_Makeup_Challenge", _selectedCev.Contest.ContestId);

                OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Vote_Makeup", _selectedCev.Contest.Title, 1);
                OmgGoogleAnalyticsService.Instance.LogRetentionModel("Voted_Makeup_Challange");
            }
            else if (IsDailyContest)
            {
                TenjinService.SendEvent("Vote_Daily_Challenge", _selectedCev.Contest.ContestId);

                OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Vote_Daily", _selectedCev.Contest.Title, 1);
                OmgGoogleAnalyticsService.Instance.LogRetentionModel("Voted_Daily_Challange");
            }

            
        }
    }

    /// <summary>
    /// True on the vote whose index equals the random _demoVote from BeginVote; with MaxVotedCount
    /// 5 and _demoVote 2 it is the third pair, after two votes.
    /// </summary>
    private bool IsDemoVote
    {
        get { return _votedCount == _demoVote; }
    }

    private int _votedCount;
    public int VotedCount
    {
        get
        {
            return _votedCount;
        }
    }

    /// <summary>
    /// Reset to false at the start of each voting session; it stores the value without any change
    /// notification.
    /// </summary>
    private bool _hasSeenThemeReminder;

    public bool HasSeenThemeReminder
    {
        get
        {
            return _hasSeenThemeReminder;
        }
        set
        {
            _hasSeenThemeReminder = value;
        }
    }

    public int MaxVotedCount
    {
        get
        {
            return _selectedCev == null ? 0 : _selectedCev.Contest.MaxVotingPerPlayer;
        }
    }

    private int _demoVote;

    /// <summary>
    /// Starts a voting session: resets the counter, picks the demo vote index and requests the
    /// first pair.
    /// </summary>
    private void BeginVote()
    {
        _votedCount = 0;
        // UnityEngine.Random.Range with ints excludes the upper bound, so the index lies in 0 to
        // MaxVotedCount - 1; with MaxVotedCount 0 it is 0, making the first pair the demo vote.
        _demoVote = UnityEngine.Random.Range(0, MaxVotedCount);
        HasSeenThemeReminder = false;
        GetVotingList();
    }

    /// <summary>
    /// Record ids of the left and right entries in the current pair, set by GoToVoting and used by
    /// the vote commands and ImageReadyCallback.
    /// </summary>
    private int _vot1Id;
    private int _vot2Id;
    /// <summary>
    /// Set from the service's contest-finished flag after each vote or skip; VoteRewardOkCommand
    /// reloads the whole screen when it is true.
    /// </summary>
    private bool _needRefresh;
    /// <summary>
    /// Passed to every voting and top-ten service call; BeginVoteCommand and the result list
    /// builders clear it, and the cheat paths set it.
    /// </summary>
    private bool _votByCheat;

    /// <summary>
    /// Requests the next pair and waits in Loading; GoToVoting receives a pair, the error handler
    /// chooses the alert, and ImageReadyCallback fills images that arrive later. inNextVote marks
    /// calls made in the middle of a session.
    /// </summary>
    private void GetVotingList(bool inNextVote = false)
    {
        ChangeState(ContestViewState.Loading);
        // The final-round callback passed below is empty, so that notification is ignored.
        _contestService.GetVotingList(_selectedCev.Contest, GoToVoting, (errorCode) =>
        {
            // Each error code picks its own alert: 0 shows the vote-not-ready alert and 2 the
            // vote-completed alert; 6 and any other code show the network alert, and only the last
            // case is also logged to analytics.
            if (errorCode == 0)
            {
                ShowAlert(AlertFactory.CreateContestVoteNotReadyAlert(), () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                }, () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                });
            }
            else if (errorCode == 2)
            {
                ShowAlert(AlertFactory.CreateContestVoteCompletedAlert(), () =>
                {
                    // Inside a running session the completed alert still pays out: the screen
                    // moves to Vote and GetFinalVotingReward runs.
                    if (inNextVote)
                    {
                        ChangeState(ContestViewState.Vote);
                        GetFinalVotingReward();
                    }
                    else
                    {
                        ChangeState(ContestViewState.MainMenu);
                    }
                }, null);
            }
            else if (errorCode == 6)
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(errorCode.ToString()), () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                }, () => 
                {
                    ChangeState(ContestViewState.MainMenu);
                });
            }
            else
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(errorCode.ToString()), () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                }, () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                });
                OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("GetVotingListNetworkProblem", errorCode);
            }
        }, (finalRoundStarted) =>
        {
        }, _votByCheat, IsDemoVote, ImageReadyCallback);
    }

    /// <summary>
    /// Matches late image data to a side by record id; data for a record not in the current pair is
    /// dropped.
    /// </summary>
    private void ImageReadyCallback(int recordId, byte[] imagedata)
    {
        if (recordId == _vot1Id)
        {
            Vot1RawData = imagedata;
        }
        else if (recordId == _vot2Id)
        {
            Vot2RawData = imagedata;
        }
    }

    /// <summary>
    /// Stores the pair and its first image bytes, then enters the Vote state. The ids must be set
    /// before ChangeState so OnEnterVote and later callbacks see the current pair.
    /// </summary>
    private void GoToVoting(int vot1ReordId, byte[] vot1ImageRawData, int vot2ReordId, byte[] vot2ImageRawData)
    {
        _vot1Id = vot1ReordId;
        _vot2Id = vot2ReordId;
        _vot1RawData = vot1ImageRawData;
        _vot2RawData = vot2ImageRawData;
        ChangeState(ContestViewState.Vote);
    }

    /// <summary>
    /// Sends the choice to the service; FinishVote handles success and any error returns to the
    /// main menu after an alert.
    /// </summary>
    private void DoVote(int winnerRecordId, int loserRecordId)
    {
        // Setting 0 before the request moves the view out of the previous vote's result display
        // while waiting.
        VoteIndex = 0;
        _contestService.Vote(_selectedCev.Contest, winnerRecordId, loserRecordId, FinishVote, (errorCode) =>
        {
            ShowAlert(AlertFactory.CreateNetworkProblemAlert(errorCode.ToString()), () =>
            {
                ChangeState(ContestViewState.MainMenu);
            }, () =>
            {
                ChangeState(ContestViewState.MainMenu);
            });
            OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("VotingNetworkProblem",errorCode);
        }, _votByCheat, IsDemoVote);
    }

    /// <summary>
    /// Same flow as DoVote but calls SkipVote, whose success handler FinishSkipVote shows no
    /// scores.
    /// </summary>
    private void SkipVote(int winnerRecordId, int loserRecordId)
    {
        VoteIndex = 0;
        _contestService.SkipVote(_selectedCev.Contest, winnerRecordId, loserRecordId, FinishSkipVote, (errorCode) =>
        {
            ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
            {
                ChangeState(ContestViewState.MainMenu);
            }, () =>
            {
                ChangeState(ContestViewState.MainMenu);
            });
        }, _votByCheat, IsDemoVote);
    }

    /// <summary>
    /// Turns the service reply into the two labels. Each field is read as a string and parsed, so a
    /// missing or non-string value counts as 0. Final-round votes show ranks; earlier rounds show
    /// scores scaled by the contest's base percent.
    /// </summary>
    private void FinishVote(Hashtable winnerData, Hashtable loserData, bool contestIsFinish)
    {
        var winnerRecordId = 0;
        int.TryParse(winnerData["record_id"] as string, out winnerRecordId);

        var winnerRatio = 0;
        int.TryParse(winnerData["ratio"] as string, out winnerRatio);

        var winnerRank = 0;
        int.TryParse(winnerData["rank"] as string, out winnerRank);

        var loserRecordId = 0;
        int.TryParse(loserData["record_id"] as string, out loserRecordId);

        var loserRatio = 0;
        int.TryParse(loserData["ratio"] as string, out loserRatio);

        var loserRank = 0;
        int.TryParse(loserData["rank"] as string, out loserRank);

        // The labels are assigned by comparing the winner's id with the left entry, so each side
        // shows its own entry's numbers whichever one was picked.
        if (_selectedCev.InVotingFinalRound)
        {
            if (winnerRecordId == _vot1Id)
            {
                Vote1ResultString = "Rank # " + winnerRank;
                Vote2ResultString = "Rank # " + loserRank;    
            }
            else
            {
                Vote2ResultString = "Rank # " + winnerRank;
                Vote1ResultString = "Rank # " + loserRank;
            }
        }
        else
        {
            var basePercent = _selectedCev.Contest.BasePercent;
            // score = base + (100 - base) * (100 - ratio) / 100 in integer math; with base 40,
            // ratio 25 gives 40 + 60 * 75 / 100 = 85, and ratio 70 gives 58.
            var vote1Percent = basePercent + (100 - basePercent) * (100 - winnerRatio) / 100;
            var vote2Percent = basePercent + (100 - basePercent) * (100 - loserRatio) / 100;
            if (winnerRecordId == _vot1Id)
            {
                Vote1ResultString = "Score " + vote1Percent + "%";
                Vote2ResultString = "Score " + vote2Percent + "%";
            }
            else
            {
                Vote2ResultString = "Score " + vote1Percent + "%";
                Vote1ResultString = "Score " + vote2Percent + "%";
            }
        }
        // The counter goes up only after a successful reply, and the labels are set before
        // VoteIndex, whose notification tells the view to show them.
        _votedCount++;
        _needRefresh = contestIsFinish;
        VoteIndex = 1;
    }

    /// <summary>
    /// A skip counts toward MaxVotedCount like a vote; its ratios are ignored and VoteIndex 2 tells
    /// the view a skip happened.
    /// </summary>
    private void FinishSkipVote(int winnerId, int winnerRatio, int loserRatio, bool contestIsFinish)
    {
        _votedCount++;
        _needRefresh = contestIsFinish;
        VoteIndex = 2;
    }

    /// <summary>
    /// Called by the view after a vote result; once VotedCount reaches MaxVotedCount the session
    /// pays out, otherwise the next pair is requested.
    /// </summary>
    public void NextVote()
    {
        if (VotedCount >= MaxVotedCount)
        {
            GetFinalVotingReward();
        }
        else
        {
            GetVotingList(true);
        }
    }

    /// <summary>
    /// Pays out a finished voting session: coins computed from earlier sessions, the session
    /// counter stored in Preferences, keys unless the row's vote reward is disabled, statistics,
    /// analytics and the quest update.
    /// </summary>
    private void GetFinalVotingReward()
    {
        // The coin amount is computed before the stored session counter is incremented, so the
        // first session pays the full base amount.
        FinalVotingRewardCoin = GetVotingRewardCoins();
        // The per-contest counter key looks like "contest_42_voted_count"; _getVotingRewardCoins
        // reads the same key, so the format must stay identical in both places.
        var contestHaveVotedKey = string.Format("contest_{0}_voted_count", _selectedCev.Contest.ContestId);
        int lastCount = !Preferences.Instance.HasKey(contestHaveVotedKey) ? 0: Preferences.Instance.GetInt(contestHaveVotedKey);
        lastCount += 1;
        Preferences.Instance.SetInt(contestHaveVotedKey, lastCount);
        Preferences.Instance.Save();
        
        this.UserDataService.UserStatLogger.TotalVotingSessions++;
		
		StatisticsService.TransactionSubSubType subType;
		// Statistics only distinguish boutique contests; every other type, including makeup and
		// daily, is logged as fashion.
		if(_selectedCev.Contest.IsBoutiqueContest)
		{
			subType = StatisticsService.TransactionSubSubType.boutique;
		}
		else
		{
			subType = StatisticsService.TransactionSubSubType.fashion;
		}
		
		// give user the voting reward of key
		if(!_selectedCev.IsDisableVoteReward){
			this.UserDataService.EarnKey(_selectedCev.Contest.RewardKey);
            // Runs right after the key grant, only when the key reward was given.
            GameController.Instance.MainMenuViewModel.TryShowVoteRewardTicketViewModel();
			Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.keys_in,
		                                         StatisticsService.TransactionSubType.vote,
		                                         subType,
		                                         _selectedCev.Contest.RewardKey,
		                                         _selectedCev.Contest.ContestId,
		                                         _selectedCev.Contest.Title);

			OmgGoogleAnalyticsService.Instance.LogEconomyEvent("Key_In_Vote",this.UserDataService.UserData.UserLevel, _selectedCev.Contest.RewardKey);
		}
        // Coins are paid for every finished session, whether or not the key reward was disabled.
        this.UserDataService.EarnCoin(FinalVotingRewardCoin, TransactionPlace.CONTEST_VOTE);

        ShowVoteReward = true;
        Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in,
                                                     StatisticsService.TransactionSubType.vote,
                                                     subType,
                                                     FinalVotingRewardCoin,
                                                     _selectedCev.Contest.ContestId,
                                                     _selectedCev.Contest.Title);
        OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("Vote", this.UserDataService.UserData.UserLevel, FinalVotingRewardCoin);

        GameController.Instance.QuestService.VoteContest(_selectedCev.Contest);
    }

    public int FinalVotingRewardCoin { get; set; }

    private int GetVotingRewardCoins()
    {
        if(_selectedCev == null) return 0;
        return _getVotingRewardCoins(_selectedCev.Contest);
    }

    /// <summary>
    /// Halves the level's base vote cash for each session already stored for this contest, with a
    /// floor of 1. Base 100: 0 earlier sessions pays 100, 2 pays 25, and 7 pays 100 / 128 = 0,
    /// which is raised to 1.
    /// </summary>
    private int _getVotingRewardCoins(Contest contest)
    {
        if (contest == null) return 0;

        var coin = GameController.Instance.UserDataService.CurrentLevelConfig.BaseVoteCash;

        var contestHaveVotedKey = string.Format("contest_{0}_voted_count", contest.ContestId);
        int lastCount = !Preferences.Instance.HasKey(contestHaveVotedKey) ? 0 : Preferences.Instance.GetInt(contestHaveVotedKey);
        var baseX = 2;
        baseX = (int)Math.Pow(baseX, lastCount);
        coin = coin/baseX;
        if (coin <= 0)
        {
            coin = 1;
        }
        return coin;
    }

    private bool _showVoteReward = false;
    public bool ShowVoteReward
    {
        get
        {
            return _showVoteReward;
        }
        set
        {
            _showVoteReward = value;
            RaisePropertyChanged(() => ShowVoteReward);
        }
    }

    /// <summary>
    /// Bound to the key reward badge; SelectedContest sets it to the opposite of the row's
    /// IsDisableVoteReward.
    /// </summary>
    private bool _showVoteKeyReward = true;
    public bool ShowVoteKeyReward
    {
        get
        {
            return _showVoteKeyReward;
        }
        set
        {
            _showVoteKeyReward = value;
            RaisePropertyChanged(() => ShowVoteKeyReward);
        }
    }

    /// <summary>
    /// Plain properties without notification; FinishVote sets them just before changing VoteIndex,
    /// which prompts the view to read them.
    /// </summary>
    public string Vote1ResultString { get; set; }
    public string Vote2ResultString { get; set; }

    private int _voteIndex;

    /// <summary>
    /// 0 while a vote or skip is pending, 1 after a vote with result labels, 2 after a skip.
    /// </summary>
    public int VoteIndex
    {
        get
        {
            return _voteIndex;
        }
        set
        {
            _voteIndex = value;
            RaisePropertyChanged(() => VoteIndex);
        }
    }

    /// <summary>
    /// Drops the pair's image bytes and closes any open reward popup when leaving voting.
    /// </summary>
    private void OnLeaveVote()
    {
        _vot1RawData = null;
        _vot2RawData = null;
        ShowVoteReward = false;
    }

    private ObservableCollection<ContestElementViewModel> _resultContestList;
    public ObservableCollection<ContestElementViewModel> ResultContestList
    {
        get { return _resultContestList; }
        set
        {
            _resultContestList = value;
            RaisePropertyChanged(() => ResultContestList);
        }
    }

    /// <summary>
    /// Full list of result rows; ResultContestList holds pooled copies of its head, and OnInitItem
    /// copies rows from here into the pool as the view scrolls.
    /// </summary>
    public List<ContestElementViewModel> TotalResultContests;
    
    private ResultTag _resultNowTag;
    public ResultTag ResultNowTag {
        get { return _resultNowTag;}
        set
        {
            _resultNowTag = value;
            RaisePropertyChanged(() => ResultNowTag);
        }
    }

    private bool _showResultBoutiqueRewardGreatTexturePlaceholder;

    private bool _showResultFashionRewardGreatTextureNamePlaceholder;


    /// <summary>
    /// Requirement preview rows for the loaded contest; _getContestRequirements replaces the whole
    /// collection each time instead of clearing it.
    /// </summary>
    private ObservableCollection<ContestRequirementPreviewElementViewModel> _collection = new ObservableCollection<ContestRequirementPreviewElementViewModel>();

    public ObservableCollection<ContestRequirementPreviewElementViewModel> Collection
    {
        get
        {
            return _collection;
        }
        set
        {
            _collection = value;
            RaisePropertyChanged(() => Collection);
        }
    }

    /// <summary>
    /// Asks every requirement row to refresh its state, for example after the outfit or room
    /// changed.
    /// </summary>
    public void RefreshStatusMessage()
    {
        foreach (var c in Collection)
        {
            c.Update();
        }
    }

    /// <summary>
    /// Label priority for picking a requirement's image: the first label in this order that has a
    /// condition decides the image, so a requirement with both a Brand and a Color condition shows
    /// the brand.
    /// </summary>
    string[] DressupRequirementGoPriority = new string[]{"SpecificItem","AwardItem","Brand","Collection","Deal","Type","Color","feature"};
    string[] BoutiqueRequirementGoPriority = new string[]{"Furniture","Wallpaper","FloorTile","Brand","Collection","Deal","Type","Color","feature"};
    string[] BoutiqueStockRequirementGoPriority = new string[]{"SpecificItem","Brand","Collection","Deal","Type","Color","feature"};

    /// <summary>
    /// Loads the contest into _contest and rebuilds Collection with one preview row per
    /// requirement, choosing each row's image from the meta category, then the highest-priority
    /// condition, then the boutique restriction or a fallback image.
    /// </summary>
    private void _getContestRequirements(int selectedContestId)
    {
        // _contest is also read by the tip and web view commands and by FinishSubmitSnapshot, so
        // loading requirements changes what those use.
        _contest = this.UserDataService.GetContest(selectedContestId);
        if (_contest != null)
        {
            ImageKeywords = !string.IsNullOrEmpty(_contest.ImageKeywords) ? _contest.ImageKeywords : string.Empty;
        }
        else
        {
            ImageKeywords = string.Empty;
        }
        Collection = new ObservableCollection<ContestRequirementPreviewElementViewModel>();

        var _contestReqListId = GameController.Instance.ContestRequirementService.findRequirementsByContestId(selectedContestId);
        foreach (var item in _contestReqListId)
        {
            var showNoneImage = 0;
            string imagePath = null;
            ColorTag colorTag = null;
            ContestRequirementContent rContent = null;
            var requiredBrandChallenge = false;
            var requirementIndex = 0;

            // MetaCategoryId takes precedence over MetaCategoryIdOr; only category ids 1 to 6
            // produce an image here, and a matching condition below can still replace it.
            if (item.MetaCategoryId > 0 || item.MetaCategoryIdOr > 0)
            {
                if (item.MetaCategoryId > 0)
                {
                    requirementIndex = item.MetaCategoryId;
                }
                else
                {
                    requirementIndex = item.MetaCategoryIdOr;
                }

                switch (requirementIndex)
                {
                    case 1:
                        imagePath = this.UserDataService.GetMetaCategory(1).ImagePath;
                        break;
                    case 2:
                        imagePath = this.UserDataService.GetMetaCategory(2).ImagePath;
                        break;
                    case 3:
                        imagePath = this.UserDataService.GetMetaCategory(3).ImagePath;
                        break;
                    case 4:
                        imagePath = this.UserDataService.GetMetaCategory(4).ImagePath;
                        break;
                    case 5:
                        imagePath = this.UserDataService.GetMetaCategory(5).ImagePath;
                        break;
                    case 6:
                        imagePath = this.UserDataService.GetMetaCategory(6).ImagePath;
                        break;
                }
            }

            // Requirements typed BoutiqueFurniture use the boutique priority list; every other
            // type uses the dress-up list.
            if (item.RequirementType != "BoutiqueFurniture")
            {
                string label = null;
                for (var i = 0; i<DressupRequirementGoPriority.Length; i++)
                {
                    label = DressupRequirementGoPriority[i];
                    // The lambda captures label, which changes each pass, but Where and
                    // FirstOrDefault run right away inside the same pass, so each lookup uses that
                    // pass's label.
                    rContent =
                    item.Conditions.Where(x => x.Label == label)
                        .FirstOrDefault();
                    if (rContent != null)
                    {
                        // The primary value is used when positive; otherwise the alternative
                        // IntValueOr is used.
                        var contentValue = rContent.IntValue > 0 ? rContent.IntValue : rContent.IntValueOr;

                        if (label != null)
                        {
                            switch (label)
                            {
                                //specificitem
                                case "SpecificItem":
                                    var specificItem = this.UserDataService.GetItem(contentValue);
                                    imagePath = specificItem.Thumbnail;
                                    break;
                                //award 
                                case "AwardItem":
                                    showNoneImage = 1;
                                    imagePath = "show";
                                    break;
                                //add brand
                                case "Brand":
                                    var brand = this.UserDataService.GetBrand(contentValue);
                                    if (brand != null)
                                    {
                                        showNoneImage = 0;
                                        imagePath = brand.BrandImagePath;
                                        requiredBrandChallenge = true;
                                    }
                                    break;
                                //add collection
                                case "Collection":
                                    var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(contentValue);
                                    if (mysterySet != null)
                                    {
                                        showNoneImage = 0;
                                        imagePath = mysterySet.FullIconPath;
                                    }
                                    break;

                                //add deal
                                case "Deal":
                                    var deal = this.UserDataService.GetSpecialDeal(contentValue);
                                    if (deal != null)
                                    {
                                        showNoneImage = 0;
                                        imagePath = deal.GetThumbnail();
                                    }
                                    break;
                                //add type
                                case "Type":
                                    var category = this.UserDataService.GetCategory(contentValue);
                                    if (category != null)
                                    {
                                        showNoneImage = 0;
                                        imagePath = category.CategoryImagePath;
                                    }
                                    break;
                                //add color
                                case "Color":
                                    var ct = this.UserDataService.GetColorTag(contentValue);
                                    if (ct != null)
                                    {
                                        // Two specific color ids get their own image keys and the
                                        // rest share a generic tag image; the ColorTag itself is
                                        // passed along for the generic and second cases only.
                                        if (contentValue == 13)
                                        {
                                            imagePath = "multi_color";
                                            showNoneImage = 1;
                                        }
                                        else  if (contentValue == 8)
                                        {
                                            imagePath = "color_white_tag";
                                            showNoneImage = 1;
                                            colorTag = ct;
                                        }
                                        else
                                        {
                                            imagePath = "color_tag";
                                            showNoneImage = 1;
                                            colorTag = ct;
                                        }
                                        
                                    }
                                    break;
                                //add featuretag
                                case "feature":
                                    var feature = this.UserDataService.GetFeatureTag(contentValue);
                                    if (feature != null)
                                    {
                                        imagePath = feature.FeatureTagThumbnail;
                                    }
                                    break;
                                    
                            }
                        }

                        // Leaves the loop after the first label that has a condition, even if that
                        // lookup found nothing and left the image unchanged.
                        break;
                    }
                }
            }
            else
            {
                string label = null;
                for (var i = 0; i<BoutiqueRequirementGoPriority.Length; i++)
                {
                    label = BoutiqueRequirementGoPriority[i];
                    rContent =
                        item.Conditions.Where(x => x.Label == label)
                            .FirstOrDefault();
                    if (rContent != null)
                    {
                        var contentValue = rContent.IntValue > 0 ? rContent.IntValue : rContent.IntValueOr;

                        if (label != null)
                        {
                            switch (label)
                            {
                                //add furniture
                                case "Furniture":
                                    var furniture = UserDataService.GetFurniture(contentValue);
                                    if (furniture != null)
                                    {
                                        imagePath = furniture.GetThumbnail();
                                    }
                                    break;
                                //add wallpaper
                                case "Wallpaper":
                                    var wallpaper = this.UserDataService.GetWallpaper(contentValue);
                                    if (wallpaper != null)
                                    {
                                        imagePath = wallpaper.WallpaperThumbnail;
                                    }
                                    break;
                                //add floortile
                                case "FloorTile":
                                    var floortile = this.UserDataService.GetFloorTile(contentValue);
                                    if (floortile != null)
                                    {
                                        imagePath = floortile.FloorTileThumbnail;
                                    }
                                    break;
                                //add brand
                                case "Brand":
                                    var brand = this.UserDataService.GetManufacturer(contentValue);
                                    if (brand != null)
                                    {
                                        imagePath = brand.ManufacturerImagePath;
                                        showNoneImage = 0;
                                        requiredBrandChallenge = true;
                                    }
                                    break;
                                //add collection
                                case "Collection":
                                    var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(contentValue);
                                    if (mysterySet != null)
                                    {
                                        imagePath = mysterySet.FullIconPath;
                                        showNoneImage = 0;
                                    }
                                    break;

                                //add deal
                                case "Deal":
                                    var deal = this.UserDataService.GetSpecialDeal(contentValue);
                                    if (deal != null)
                                    {
                                        imagePath = deal.GetThumbnail();
                                        showNoneImage = 0;
                                    }
                                    break;
                                //add type
                                case "Type":
                                    var category = this.UserDataService.GetFurnitureType(contentValue);
                                    if (category != null)
                                    {
                                        imagePath = category.FurnitureImagePath;
                                        showNoneImage = 0;
                                    }
                                    break;
                                //add color
                                case "Color":
                                    var ct = this.UserDataService.GetColorTag(contentValue);
                                    if (ct != null)
                                    {
                                        if (contentValue == 13)
                                        {
                                            imagePath = "multi_color";
                                            showNoneImage = 1;
                                        }
                                        else if (contentValue == 8)
                                        {
                                            imagePath = "color_white_tag";
                                            showNoneImage = 1;
                                            colorTag = ct;
                                        }
                                        else
                                        {
                                            imagePath = "color_tag";
                                            showNoneImage = 1;
                                            colorTag = ct;
                                        }

                                    }
                                    break;
                                //add featuretag
                                case "feature":
                                    var feature = this.UserDataService.GetFeatureTag(contentValue);
                                    if (feature != null)
                                    {
                                        imagePath = feature.FeatureTagThumbnail;
                                    }
                                    break;

                            }
                        }

                        break;
                    }
                }
            }

            // Because && binds tighter than ||, the test passes when the required boutique is the
            // current one, or the alternative boutique is, or the requirement names no boutique;
            // otherwise the row shows the required boutique's icon instead.
            if (!(item.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId == item.BoutiqueId
                || item.BoutiqueIdOr > 0 && GameController.Instance.CurrentBoutiqueId == item.BoutiqueIdOr
                || item.BoutiqueId == 0 && item.BoutiqueIdOr == 0))
            {
                if (item.BoutiqueId > 0)
                {
                    imagePath = string.Format("boutique_icon_{0}",item.BoutiqueId);
                    showNoneImage = 1;
                }else if (item.BoutiqueIdOr > 0)
                {
                    imagePath = string.Format("boutique_icon_{0}",item.BoutiqueIdOr);
                    showNoneImage = 1;
                }
            }
            else if (imagePath == null && showNoneImage == 0 && item.MetaCategoryId == 0 && item.MetaCategoryIdOr == 0 && item.Quantity != -1)
            {
                // Fallback for rows that still have no image, no meta category and a Quantity
                // other than -1: stock requirements use the shoes category image, all others a
                // question mark.
                if (item.RequirementType == "BoutiqueStockItem")
                {
                    imagePath = "category_shoes";
                }
                else
                {
                    imagePath = "question_mark";
                }
                showNoneImage = 1;
            }
            // The second argument is always true here; imagePath, showNoneImage, the color tag and
            // the brand flag carry the choices made above.
            Collection.Add(new ContestRequirementPreviewElementViewModel(item, true, imagePath, showNoneImage, colorTag, requiredBrandChallenge));
        }
    }

    /// <summary>
    /// Bound placeholders for the great-reward image in results; SelectedContestInResult sets each
    /// to true when the matching texture name ended up null.
    /// </summary>
    public bool ShowResultBoutiqueRewardGreatTexturePlaceholder
    {
        get
        {
            return _showResultBoutiqueRewardGreatTexturePlaceholder;
        }
        set
        {
            _showResultBoutiqueRewardGreatTexturePlaceholder = value;
            RaisePropertyChanged(() => ShowResultBoutiqueRewardGreatTexturePlaceholder);
        }
    }

    public bool ShowResultFashionRewardGreatTextureNamePlaceholder
    {
        get
        {
            return _showResultFashionRewardGreatTextureNamePlaceholder;
        }
        set
        {
            _showResultFashionRewardGreatTextureNamePlaceholder = value;
            RaisePropertyChanged(() => ShowResultFashionRewardGreatTextureNamePlaceholder);
        }
    }

    private string _resultFashionRewardGreatTextureName = string.Empty;
    private string _resultBouiqueRewardGreatTextureName = string.Empty;

    public string ResultFashionRewardGreatTextureName
    {
        get
        {
            return _resultFashionRewardGreatTextureName;
        }
        set
        {
            if (_resultFashionRewardGreatTextureName != value)
            {
                _resultFashionRewardGreatTextureName = value;
                RaisePropertyChanged(() => ResultFashionRewardGreatTextureName);
            }
        }
    }

    public string ResultBoutiqueRewardGreatTextureName
    {
        get
        {
            return _resultBouiqueRewardGreatTextureName;
        }
        set
        {
            if (_resultBouiqueRewardGreatTextureName != value)
            {
                _resultBouiqueRewardGreatTextureName = value;
                RaisePropertyChanged(() => ResultBoutiqueRewardGreatTextureName);
            }
        }
    }

    /// <summary>
    /// Entering results clears the selection and refreshes the badge, then builds the All tab and
    /// selects its first row.
    /// </summary>
    private void OnEnterResult()
    {
        _selectedCev = null;
        UpdateCollectCount();
        AllResultCommand.Execute(null);
        OmgGoogleAnalyticsService.Instance.LogScreen("ContestResultTab");
    }

    /// <summary>
    /// Moves the selection to cevm across all three places a result row can appear: the given row,
    /// its counterpart in TotalResultContests and its pooled copy in ResultContestList, all matched
    /// by contest id because they are different instances. It then sets reward images and requests
    /// the top ten and the player's own entry.
    /// </summary>
    private void SelectedContestInResult(ContestElementViewModel cevm)
    {
        IsShowBuyWinnerItemsButton = false;
        if (_selectedCev != null)
        {
            _selectedCev.IsSelected = false;
            // In the All tab the joined-in-top-ten flag is cleared for the old selection before
            // the new one decides it again.
            if (ResultNowTag == ResultTag.All)
            {
                IsJoinedContestInTopTen = false;
            }

            if (TotalResultContests != null)
            {
                var prevCev = TotalResultContests.Where(x => x.Contest.ContestId == _selectedCev.Contest.ContestId).FirstOrDefault();
                if (prevCev != null)
                {
                    prevCev.IsSelected = false;
                }
            }

            if (ResultContestList != null)
            {
                var prevCev = ResultContestList.Where(x => x.Contest.ContestId == _selectedCev.Contest.ContestId).FirstOrDefault();

                if (prevCev != null)
                    prevCev.IsSelected = false;
            }
        }
        _selectedCev = cevm;
        if (_selectedCev != null)
        {
            _selectedCev.IsSelected = true;
            //Update Select in result contest list
            if (TotalResultContests != null)
            {
                var cev = TotalResultContests.Where(x => x.Contest.ContestId == _selectedCev.Contest.ContestId).FirstOrDefault();


                if(cev != null)
                {
                    cev.IsSelected = true;
                    // _selectedCev is switched to the TotalResultContests instance so later
                    // lookups work on the row the full list owns.
                    _selectedCev = cev;
                }
            }

            if (ResultContestList != null)
            {
                var cev = ResultContestList.Where(x => x.Contest.ContestId == _selectedCev.Contest.ContestId).FirstOrDefault();
                if (cev != null)
                {
                    cev.IsSelected = true;
                }
            }

            ResultSelectState = ResultSelectContestState.SelectedContest;

            // The great-reward image is considered only for gem or item rewards whose value
            // resolves to a known item.
            if (_selectedCev.Contest.RewardGreatType == "gem" || _selectedCev.Contest.RewardGreatType == "item")
            {
                var item = this.UserDataService.GetItem(_selectedCev.Contest.RewardGreatValue);
                if (item != null)
                {
                    // In the Joined tab the service may hide the great reward; then both texture
                    // names and both placeholders are cleared.
                    if (ResultNowTag == ResultTag.Joined &&
                        _contestService.CanShowGoodGreatRewardInResult(_selectedCev.Contest,
                            1) == false)

                    {
                        ResultFashionRewardGreatTextureName = null;
                        ResultBoutiqueRewardGreatTextureName = null;
                        ShowResultFashionRewardGreatTextureNamePlaceholder = false;
                        ShowResultBoutiqueRewardGreatTexturePlaceholder = false;
                    }
                    else
                    {
                        // Fashion, makeup and daily contests use the fashion texture slot and
                        // boutique contests the boutique slot; each slot is filled only when the
                        // reward item's bundle exists, otherwise its placeholder shows.
                        ResultFashionRewardGreatTextureName =
                            (_selectedCev.IsFashionType
                             || _selectedCev.IsMakeupType
                             || _selectedCev.IsDailyType)
                            && _isRewardItemDownloaded(_selectedCev.Contest)
                                ? item.Thumbnail
                                : null;

                        ResultBoutiqueRewardGreatTextureName =
                            _selectedCev.IsBoutiqueType && _isRewardItemDownloaded(_selectedCev.Contest)
                                ? item.Thumbnail
                                : null;

                        ShowResultFashionRewardGreatTextureNamePlaceholder = ResultFashionRewardGreatTextureName == null;
                        ShowResultBoutiqueRewardGreatTexturePlaceholder = ResultBoutiqueRewardGreatTextureName == null;
                    }
                }
            }

            // The service refreshes this contest and its top ten, and
            // FinishUpdateTopTenAndSelfContest then shows the first top-ten entry or the player's
            // entry depending on the tab.
            _contestService.UpdateContestAndTopTen(_selectedCev.Contest, FinishUpdateTopTenAndSelfContest, _votByCheat);
            // In the All tab a joined contest shows the joined flag; otherwise non-boutique
            // contests show the winner-items button when GameController enables it.
            if(ResultNowTag == ResultTag.All && _contestService.HasJoinContest(_selectedCev.Contest.ContestId))
            {
                IsJoinedContestInTopTen = true;
            }else if(!_selectedCev.Contest.IsBoutiqueContest)
            {
                IsShowBuyWinnerItemsButton = GameController.Instance.EnableContestWinnerItem;
            }
        }
        else
        {
        	ResultSelectState = ResultSelectContestState.None;
        }
    }

    /// <summary>
    /// True only when the great-reward value resolves to a known item whose bundle exists locally;
    /// an unknown item gives false.
    /// </summary>
    private bool _isRewardItemDownloaded(Contest contest)
    {
        var item = this.UserDataService.GetItem(contest.RewardGreatValue);
        return item == null ? false : GameController.Instance.OmgBundleUpdateService.IsItemExist(item);
    }

    /// <summary>
    /// Completion of UpdateContestAndTopTen. On success the tab decides what to show; on failure a
    /// negative code shows the network alert, any other code a generic alert with the number, and
    /// the selection state becomes LoadImageFail.
    /// </summary>
    private void FinishUpdateTopTenAndSelfContest(bool success, int errorCode)
    {
        if (success)
        {
            if (ResultNowTag == ResultTag.All)
            {
                ShowTopTen(0);
            }
            else if (ResultNowTag == ResultTag.Joined)
            {
                ShowJoinedResult();
            }
        }
        else
        {
            if (errorCode < 0)
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(errorCode.ToString()));
            }
            else
            {
                ShowAlert(AlertFactory.Create("update error", "error code:" + errorCode, false, "Okay"));
            }
            ResultSelectState = ResultSelectContestState.LoadImageFail;
            OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("GetTopTenNetworkProblem",errorCode);
        }
    }

    /// <summary>
    /// Comma-separated item ids of the entry shown by ShowTopTen, for example "12,40,7"; empty when
    /// the entry has no meta string.
    /// </summary>
    private string _itemList;

    public string ItemList
    {
        get { return _itemList; }
        set { _itemList = value; }
    }

    private int _poseId;

    public int PoseId
    {
        get { return _poseId; }
        set { _poseId = value; }
    }
    private string _userId;

    public string UserId
    {
        get { return _userId; }
        set { _userId = value; }
    }

    private int _expressionId;

    public int ExpressionId
    {
        get { return _expressionId; }
        set { _expressionId = value; }
    }

    /// <summary>
    /// State of the result entry currently shown: top-ten index, image bytes and display strings.
    /// These fields are written without notification, and views pick them up when ResultSelectState
    /// changes.
    /// </summary>
    private int _showIndex;
    private byte[] _imageRawData;
    private string _scoreStr;
    private string _rankStr;
    private string _userName;
    private string _metaStr;
    private string _recordId;

    public byte[] ResultImageRawData
    {
        get
        {
            return _imageRawData;
        }
    }

    public string ResultScore
    {
        get
        {
            return _scoreStr;
        }
    }

    public string ResultRank
    {
        get
        {
            return _rankStr;
        }
    }

    public string UserName
    {
        get
        {
            return _userName;
        }
    }

    public string MetaStr
    {
        get
        {
            return _metaStr;
        }
        set
        {
            _metaStr = value;
            RaisePropertyChanged(() => MetaStr);
        }
    }

    public string RecordId
    {
        get { return _recordId; }
    }

    /// <summary>
    /// The collect button appears only in the Joined tab for an entry whose reward has not been
    /// collected (Rewarded 0).
    /// </summary>
    public bool ShowCollectBtn
    {
        get
        {
            if (_selectedCev == null || ResultNowTag == ResultTag.All) return false;
            var uc = _contestService.GetUserContest(_selectedCev.Contest.ContestId);
            if (uc == null || uc.Rewarded > 0) return false;
            return true;
        }
    }

    /// <summary>
    /// The left arrow appears only in the All tab and not on the first top-ten entry.
    /// </summary>
    public bool ShowLeftBtn
    {
        get
        {
            if (_selectedCev == null || ResultNowTag == ResultTag.Joined || _showIndex <= 0) return false;
            return true;
        }
    }

    /// <summary>
    /// The right arrow appears only in the All tab when the service's top-ten list has an entry
    /// after the current index.
    /// </summary>
    public bool ShowRightBtn
    {
        get
        {
            if (_selectedCev == null || ResultNowTag == ResultTag.Joined) return false;
            var topList = _contestService.GetTopTenList(_selectedCev.Contest);
            if (topList == null || topList.Count - 1 <= _showIndex) return false;
            return true;
        }
    }

    /// <summary>
    /// Shows top-ten entry index for the selected contest: stores its score, rank and meta, starts
    /// loading its image, resolves the meta string into items, pose and expression, and looks up
    /// the player name. An index outside the list shows the no-entries alert and resets the
    /// selection state.
    /// </summary>
    private void ShowTopTen(int index)
    {
        List<ContestService.TopTenData> topList = null;
        if (_contestService != null && _selectedCev != null)
        {
            topList = _contestService.GetTopTenList(_selectedCev.Contest);
        }
        ContestService.TopTenData data;
        if (topList != null && topList.Count > index)
        {
            _showIndex = index;
            data = topList[index];
            // Example: Score 87 and Rank 2 give "Score 87%" and "Rank 2"; the rank text also feeds
            // the winner-items event name.
            _scoreStr = string.Format("Score {0}%",data.Score);
            _rankStr = string.Format("Rank {0}", data.Rank);
            MetaStr = data.Meta;
            _recordId = data.RecordId.ToString();
            LoadResultImage(data.RecordId, data.ImagePath);
        }
        else
        {
            ShowAlert(AlertFactory.Create("No entries", "There are no entries in this show", false, "Okay"));
            ResultSelectState = ResultSelectContestState.None;
            return;
        }

        // Defaults used when the entry has no meta string: no items and -1 for pose and
        // expression.
        var itemList = new List<Item>();
        var poseId = -1;
        var expressionId = -1;
        string userId=string.Empty;
        ItemList = string.Empty;
        if (!string.IsNullOrEmpty(MetaStr))
        {
            // The service parses the meta string into items, pose, expression and the entry's user
            // id, which is then used for the name lookup below.
            _contestService.ResolveMetaStrintoItemIdBeta(MetaStr, out itemList, out poseId, out expressionId, out userId);
            ItemList = string.Join(",", itemList.Select(x => x.ItemId.ToString()).ToArray());
        }

        PoseId = poseId;
        ExpressionId = expressionId;

        // The name stays "Loading" until the service's cache holds a name for this contest and
        // user id.
        _userName = "Loading";
        if (_contestService.TopTenUserIdByContestId.ContainsKey(_selectedCev.Contest.ContestId) && _contestService.TopTenUserIdByContestId[_selectedCev.Contest.ContestId].ContainsKey(userId))
        {
            _userName = _contestService.TopTenUserIdByContestId[_selectedCev.Contest.ContestId][userId];
        }
    }

    /// <summary>
    /// Sets LoadImageStart right away and queues the service's image enumerator on the main thread;
    /// when it calls back, the bytes are stored and the state becomes LoadImageFinish.
    /// </summary>
    private void LoadResultImage(int recordId, string imagePath)
    {
        ResultSelectState = ResultSelectContestState.LoadImageStart;
        UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(recordId, imagePath, (rid, success, rawData) =>
        {
            _imageRawData = rawData;
            ResultSelectState = ResultSelectContestState.LoadImageFinish;
        }));
    }

    /// <summary>
    /// Progress of the result pane, bound by the view; the load states come from LoadResultImage
    /// and FinishUpdateTopTenAndSelfContest, and the reward states from CollectReward.
    /// </summary>
    public enum ResultSelectContestState
    {
        None,
        SelectedContest,
        LoadImageStart,
        LoadImageFinish,
        LoadImageFail,
        GetReward,
        FinishGetReward
    }

    private ResultSelectContestState _resultSelectState;
    public ResultSelectContestState ResultSelectState
    {
        get { return _resultSelectState; }
        set
        {
            _resultSelectState = value;
            RaisePropertyChanged(() => ResultSelectState);
        }
    }

    private bool _previewInResult;

    public bool PreviewInResult
    {
        get
        {
            return _previewInResult;
        }
        set
        {
            _previewInResult = value;
            RaisePropertyChanged(() => PreviewInResult);
        }
    }

    /// <summary>
    /// Shows the player's own entry: score derived from ranking, total users and base percent, plus
    /// rank, meta and image. Without a stored entry it alerts and resets the selection state.
    /// </summary>
    private void ShowJoinedResult()
    {
        if (_selectedCev == null || _selectedCev.Contest == null) return;

        var uc = _contestService.GetUserContest(_selectedCev.Contest.ContestId);
        if (uc != null)
        {
            _scoreStr = string.Format("Score {0}%",ContestService.GetScore(uc.Ranking, uc.TotalUser, _selectedCev.Contest.BasePercent));
            _rankStr = string.Format("Rank {0}",uc.Ranking);
            MetaStr = uc.Meta;
            LoadResultImage(uc.ServerRecordId, uc.SubmittedPath);
        }
        else
        {
            ShowAlert(AlertFactory.CreateContestResultNotJoinedAlert());
            ResultSelectState = ResultSelectContestState.None;
        }
    }

    /// <summary>
    /// Rebuilds the result rows for the tab from the service's finished lists. In the Joined tab
    /// rows with a reward to collect come first. needDefaultSelect false keeps the current
    /// selection, which CollectReward relies on after paying out.
    /// </summary>
    private void ShowResultContest(ResultTag tag, bool needDefaultSelect = true)
    {
        _votByCheat = false;
        ResultNowTag = tag;
        List<Contest> sorted = null;
        if (ResultNowTag == ResultTag.All)
        {
            sorted = _contestService.AllFinishContestList;
        }
        else if (ResultNowTag == ResultTag.Joined)
        {
            sorted = _contestService.JoinedFinishContest;
        }
        var rows = new List<ContestElementViewModel>();
        foreach (var contest in sorted)
        {
            var cev = new ContestElementViewModel(contest, SelectedContestInResult, CheatSelectedContestInResult);
            cev.IsCheating = this.UserDataService.UserData.IsCheating;
            var uc = _contestService.GetUserContest(contest.ContestId);
            // Rows offer collection only in the Joined tab and only for entries whose reward is
            // still uncollected.
            cev.UpdateInResult(uc != null && uc.Rewarded == 0 && ResultNowTag == ResultTag.Joined);
            rows.Add(cev);
        }
        if (ResultNowTag == ResultTag.Joined)
        {
            // Sorting by CanCollect descending puts collectable rows first; the ordering among
            // them follows the service's list.
            rows = rows.OrderByDescending(x => x.CanCollect).ToList();
        }

        TotalResultContests = rows; 
        var nowCev = SetupWrapResultContestList();
        // With rows present the first one is selected; an empty list clears the selection and
        // resets the result pane.
        if (needDefaultSelect)
        {
            if (TotalResultContests.Count > 0)
            {
                SelectedContestInResult(nowCev);
            }
            else
            {
                SelectedContestInResult(null);
            }
        }
        
        RaisePropertyChanged(() => TriggerResultContentChanged);

    }

    /// <summary>
    /// Like the other overload, but selects and scrolls to selectContest when it is in the list; a
    /// null selectContest selects the first row, and a contest not found leaves the selection
    /// unchanged.
    /// </summary>
    private void ShowResultContest(ResultTag tag, Contest selectContest)
    {
        _votByCheat = false;
        ResultNowTag = tag;
        List<Contest> sorted = null;
        if (ResultNowTag == ResultTag.All)
        {
            sorted = _contestService.AllFinishContestList;
        }
        else if (ResultNowTag == ResultTag.Joined)
        {
            sorted = _contestService.JoinedFinishContest;
        }
        var rows = new List<ContestElementViewModel>();
        ContestElementViewModel nowCev = null;
        foreach (var contest in sorted)
        {
            var cev = new ContestElementViewModel(contest, SelectedContestInResult, CheatSelectedContestInResult);
            cev.IsCheating = this.UserDataService.UserData.IsCheating;
            var uc = _contestService.GetUserContest(contest.ContestId);
            cev.UpdateInResult(uc != null && uc.Rewarded == 0 && ResultNowTag == ResultTag.Joined);
            rows.Add(cev);
            
        }
        if (ResultNowTag == ResultTag.Joined)
        {
            // Orders by CanCollect through the project's own helper, while the other overload
            // sorts descending with LINQ; code that depends on which rows come first must allow
            // for both orderings.
            rows = IEnumerableExtensions.LinqlessOrderBy(rows, x => x.CanCollect).ToList();
        }
        TotalResultContests = rows;
        nowCev = SetupWrapResultContestList(selectContest);
        if (nowCev != null)
        {
            SelectedContestInResult(nowCev);
            // The scroll index is the row's position in the full list, not in the pool.
            TriggerResultContentScrollToIndex = rows.IndexOf(nowCev);
        }
        RaisePropertyChanged(() => TriggerResultContentChanged);

    }

    /// <summary>
    /// Builds fresh row view models for the pool from contestList; take 0 means no limit, otherwise
    /// the loop stops once the index passes take.
    /// </summary>
    ObservableCollection<ContestElementViewModel> SetupTotalResultList(List<ContestElementViewModel> contestList, int take = 0)
    {
        var col = new ObservableCollection<ContestElementViewModel>();
        for (var i = 0; i < contestList.Count; ++i)
        {
            if (take != 0 && i > take) break;
            var contest = contestList[i].Contest;
            var cev = new ContestElementViewModel(contest, SelectedContestInResult, CheatSelectedContestInResult);
            cev.IsCheating = this.UserDataService.UserData.IsCheating;
            var uc = _contestService.GetUserContest(contest.ContestId);
            cev.UpdateInResult(uc != null && uc.Rewarded == 0 && ResultNowTag == ResultTag.Joined);
            col.Add(cev);
        }
        return col;
    }

    /// <summary>
    /// Rebuilds ResultContestList from TotalResultContests, fills it through ReInitAllItems and
    /// returns the row to select: the first row when selectContest is null, else the row with its
    /// id, or null when absent.
    /// </summary>
    ContestElementViewModel SetupWrapResultContestList(Contest selectContest = null)
    {
        // Example: 4 results give a pool size of 4, 30 results give 10, the cap from
        // ContainerMaxSize.
        var poolSize = Math.Min(TotalResultContests.Count, ContainerMaxSize);
        if (ResultContestList != null && poolSize == ResultContestList.Count)
        {
            ResultContestList = SetupTotalResultList(TotalResultContests, 0);
        }
        else
        {
            ResultContestList = SetupTotalResultList(TotalResultContests, poolSize);
        }

        ReInitAllItems();

        if (selectContest == null)
        {
            return TotalResultContests.FirstOrDefault();
        }
        var nowCev = TotalResultContests.Where(x => x.Contest.ContestId == selectContest.ContestId).FirstOrDefault();
        return nowCev;
    }

    /// <summary>
    /// Collects the reward of the selected joined contest if it is still uncollected; the service
    /// call grants it and the callback picks the message, updates statistics, rebuilds the list and
    /// drops the first queued result popup.
    /// </summary>
    private void CollectReward()
    {
        if (ResultNowTag == ResultTag.Joined && _selectedCev != null)
        {
            var uc = _contestService.GetUserContest(_selectedCev.Contest.ContestId);
            if (uc != null && uc.Rewarded == 0)
            {
                // GetReward covers the wait for the service; the callback sets FinishGetReward
                // whether or not it succeeded.
                ResultSelectState = ResultSelectContestState.GetReward;

                _contestService.GetReward(_selectedCev.Contest, (success, errorCode) =>
                {
                    ResultSelectState = ResultSelectContestState.FinishGetReward;
                    if (success)
                    {
                        // Score thresholds are checked from highest to lowest: with Great 80, Good
                        // 60 and Participant 30, a score of 65 gives the good message and counts
                        // toward TotalShowGood.
                        var score = ContestService.GetScore(uc.Ranking, uc.TotalUser, _selectedCev.Contest.BasePercent);
                        string message;
                        if (score >= _selectedCev.Contest.GreatResultPercent)
                        {
                            message = "Congratulations on an excellent result!  You won the award item, cash and gem prizes!";
                            this.UserDataService.UserStatLogger.TotalShowGreat += 1;
                        }
                        else if (score >= _selectedCev.Contest.GoodResultPercent)
                        {
                            message = "Congratulations on a great result! You won the gem and cash prizes!";
                            this.UserDataService.UserStatLogger.TotalShowGood += 1;
                        }
                        else if (score >= _selectedCev.Contest.ParticipantResultPercent)
                        {
                            message = "Well done on a good effort!  You won the cash participation prize!";
                        }
                        else
                        {
                            message = "Nice effort in this challenge. Keep going!";
                        }
                        this.UserDataService.UserStatLogger.TotalShowsCollected++;

                        ShowAlert(AlertFactory.Create("Reward!", message, false, "Okay"), () =>
                        {
                            // After the alert, a great result with a gem-type great reward opens
                            // the unlock popup, and the finished-quest check runs when that popup
                            // closes; all other results do the check right away.
                            if (score >= _selectedCev.Contest.GreatResultPercent)
                            {
                                if (_selectedCev.Contest.RewardGreatType == "gem")
                                {
                                    ShowingUnlockDressupItemPopup = true;
                                    GameController.Instance.ShowUnlockDressupItemPopup( new ContestRewardItem(_selectedCev.Contest.ContestId, _selectedCev.Contest.RewardGreatValue, _selectedCev.Contest.RewardItemName, true), () =>
                                    {
                                        ShowingUnlockDressupItemPopup = false;
                                        if (GameController.Instance.QuestService.HaveFinishedQuest)
                                        {
                                            BackCommand.Execute(null);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                if (GameController.Instance.QuestService.HaveFinishedQuest)
                                {
                                    BackCommand.Execute(null);
                                }
                            }
                            GameController.Instance.SoundService.PlaySoundEffect("CollectMoney", false);
                        }, null);
                        UpdateCollectCount();
                        // needDefaultSelect false keeps the current selection while the rows
                        // refresh to drop the collect flag.
                        ShowResultContest(ResultNowTag, false);
                        // Removes the first queued result popup entry, if any, after a successful
                        // collection.
                        if (GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0)
                        {
                            GameController.Instance.ContestService.ContestResultPopupDataQueue.RemoveAt(0);
                        }
                    }
                    else
                    {
                        ShowAlert(AlertFactory.CreateNetworkProblemAlert(errorCode.ToString()));
                        OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("CollectRewardNetworkProblem",errorCode);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Leaving results closes the preview, resets the pane state and drops the selection, so the
    /// main menu starts from its own defaults.
    /// </summary>
    private void OnLeaveResult()
    {
        PreviewInResult = false;
        ResultSelectState = ResultSelectContestState.None;
        _selectedCev = null;
    }

    /// <summary>
    /// Only one loading kind exists, and OnEnterLoading does nothing for it.
    /// </summary>
    private enum LoadingType
    {
        InitUpdate
    }

    private LoadingType _loadingType;

    private void OnEnterLoading()
    {
        switch (_loadingType)
        {
            case LoadingType.InitUpdate:

                break;
        }
    }

    private void OnLeaveLoading()
    {
    }

    /// <summary>
    /// Contest loaded by _getContestRequirements; the tip commands and FinishSubmitSnapshot read
    /// it, while most other properties use _selectedCev.Contest.
    /// </summary>
    private Contest _contest;

    /// <summary>
    /// Texture from the last successful capture; RemoveSnapshotTexture clears it and unloads it
    /// through ScreenCapturer.
    /// </summary>
    private Texture2D _snapshotTex;
    public Texture2D SnapshotTex
    {
        get { return _snapshotTex; }
        set
        {
            _snapshotTex = value;
            RaisePropertyChanged(() => SnapshotTex);
        }
    }

    private bool _showSubmitConfirm;
    public bool ShowSubmitConfirm
    {
        get { return _showSubmitConfirm; }
        set
        {
            _showSubmitConfirm = value;
            RaisePropertyChanged(() => ShowSubmitConfirm);
        }
    }

    private bool _snapshoted = false;

    /// <summary>
    /// Switches the scene into snapshot mode: the service flag, character display, furniture
    /// selection and snap camera change here and are reversed in OnLeaveSnapshotBoutique.
    /// _snapshoted is reset so SubmitCommand needs a new capture.
    /// </summary>
    private void OnEnterSnapshotBoutique()
    {
        GameController.Instance.ContestService.IsSnapshotBoutique = true;
        _snapshoted = false;
        GameController.Instance.CharacterService.ShowCharacters(false);
        GameController.Instance.FurnitureService.CanSelectFurniture = false;
        OmgGoogleAnalyticsService.Instance.LogScreen("ContestBoutiqueSnapshot");
        GameController.Instance.MainMenuViewModel.AskForAdvice.DefaultText = "Like this boutique?";
        GameController.Instance.MainMenuViewModel.AskForAdvice.DefaultBtnText = string.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);
        // The advice panel's send action points at OnSendAdvice while this screen is in snapshot
        // mode.
        GameController.Instance.MainMenuViewModel.AskForAdvice.OnSendAdvice = OnSendAdvice;
        GameController.Instance.SetSnapCamera(true);
    }

    /// <summary>
    /// Disables the advice panel and completes at once: it calls OnSendAdviceFinish with a success
    /// status and two paths picked from a fixed array, without waiting on any network call.
    /// </summary>
    void OnSendAdvice(string adviceText)
	{
        GameController.Instance.MainMenuViewModel.AskForAdvice.Enabled = false;
		string[] randomImageKey = new string[]{
			"http://images.example/samples/sample-1.jpg",
			"http://images.example/samples/sample-2.jpg",
			"https://images.example/samples/sample-3.jpg",
			"http://images.example/samples/sample-4.jpg",
		};
		
        OnSendAdviceFinish (LoadingStatus.SUCCESS, randomImageKey[NGUITools.RandomRange(0, randomImageKey.Length - 1)],randomImageKey[NGUITools.RandomRange(0, randomImageKey.Length - 1)]);
	}
	
	/// <summary>
	/// On success the share command gets the panel's final text and both paths joined with ";;",
	/// for example text;;orgPath;;thumbPath; on failure it only shows an alert.
	/// </summary>
	void OnSendAdviceFinish(LoadingStatus status, string orgPath , string thumbPath)
	{
		LoadStatus = LoadingStatus.IDLE;
		
		if (status == LoadingStatus.SUCCESS) {
			
			ShowAlert(AlertFactory.CreateCustomAlert("SUBMITTED", ""), null, null);
			
			GameController.Instance.StatusBarViewModel.ShareBoutiqueCommand.Execute(GameController.Instance.MainMenuViewModel.AskForAdvice.FinalText+";;"+orgPath+";;"+thumbPath);
		} else {
			ShowAlert(AlertFactory.CreateCustomAlert("Upload failed", "Pleade try again later..."), null, null);
		}
	}
	
    /// <summary>
    /// Undoes OnEnterSnapshotBoutique and hides the submit confirmation; ChangeState runs it
    /// whenever the screen leaves the snapshot state.
    /// </summary>
    private void OnLeaveSnapshotBoutique()
    {
        GameController.Instance.ContestService.IsSnapshotBoutique = false;
        GameController.Instance.CharacterService.HideCharacters();
        GameController.Instance.FurnitureService.CanSelectFurniture = true;
        ShowSubmitConfirm = false;
        GameController.Instance.SetSnapCamera(false);
    }

    /// <summary>
    /// The property is cleared before the old texture is unloaded, so bindings drop their reference
    /// first; _snapshoted is cleared too.
    /// </summary>
    private void RemoveSnapshotTexture()
    {
        var prevSnap = SnapshotTex;
        SnapshotTex = null;
        _snapshoted = false;
        if (prevSnap != null)
        {
            ScreenCapturer.UnloadTexture(prevSnap);
        }
    }

    private void TakenSnapshot(Texture2D tex)
    {
        SnapshotTex = tex;
    }

    /// <summary>
    /// Completion of SubmitSnapshot. Success saves the snapshot, releases the texture, alerts,
    /// updates counters and logs statistics; failure picks an alert by error code and releases the
    /// texture, so the player must capture again.
    /// </summary>
    private void FinishSubmitSnapshot(bool success, int errorCode)
    {
        if(success)
        {
            this.UserDataService.UserStatLogger.TotalShowsEntered++;
            var ttfsv = _selectedCev.Contest.FirstViewGameTime - (int)this.UserDataService.UserData.GameTime;
            var hoursRemainingAfter = (int)(_selectedCev.Contest.EndTime - UnbiasedTime.Instance.Now(true).ToUniversalTime()).TotalSeconds;
            var lengthOfChallenge = (int)(_selectedCev.Contest.EndTime - _selectedCev.Contest.StartTime).TotalSeconds;
            
            
            // The texture is encoded to JPG before RemoveSnapshotTexture unloads it; swapping
            // these two steps would encode an unloaded texture.
            GameController.Instance.ContestService.SaveToGallery(_selectedCev.Contest, SnapshotTex.EncodeToJPG());
            RemoveSnapshotTexture();
            // The alert's remaining-time value comes from the selected row's contest and the
            // voting hours from _contest, both normally the same contest at this point.
            ShowAlert(AlertFactory.CreateContestSubmitedAlert(GameController.Instance.ContestService.GetContestEnterRemainingTime(_selectedCev.Contest), GameController.Instance.ContestService.GetContestVotingHours(_contest)), () =>
            {
                ChangeState(ContestViewState.MainMenu);
                if (GameController.Instance.QuestService.HaveFinishedQuest)
                {
                    BackCommand.Execute(null);
                }
            }, null);
            if (_selectedCev.IsDailyType)
            {
                TenjinService.SendEvent("Submit_Daily_Challenge", _selectedCev.Contest.ContestId);
            }
            else
            {
                TenjinService.SendEvent("Submit_Boutique_Challenge", _selectedCev.Contest.ContestId);
            }
            // Refreshes the stored enterable-contest count after this entry, and the active
            // contest is cleared in the requirement service.
            this.UserDataService.UserData.UserContestCount = GameController.Instance.ContestService.GetCanEnterCount();
            GameController.Instance.ContestRequirementService.RemoveActiveContest();
			
            StatisticsService.LogEnterShow(ttfsv,hoursRemainingAfter,lengthOfChallenge);
            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Enter_Boutique_Challange", this.UserDataService.UserData.UserLevel);
            OmgGoogleAnalyticsService.Instance.LogRetentionModel("Entered_Boutique_Challange");

            OmgGoogleAnalyticsService.Instance.LogEventLevel("Enter_Boutique_Challange", "Challange_" + _selectedCev.Contest.ContestId + "_" + _selectedCev.Contest.Title);
            OmgGoogleAnalyticsService.Instance.LogEvent("Challenge", "Enter_Boutique", _selectedCev.Contest.Title, 1);
        }
        else
        {
            // -1 shows the key alert and returns to the snapshot state, -2 shows the server alert
            // and goes to the main menu, and any other code shows the network alert and returns to
            // the snapshot state.
            if (errorCode == -1)
            {
                ShowAlert(AlertFactory.CreateContestKeyNotEnoughAlert(), () =>
                {
                    ChangeState(ContestViewState.SnapshotBoutique);
                });
            }else
            if(errorCode == -2)
            {
                ShowAlert(AlertFactory.CreateContestServerExpectionAlert(), () =>
                {
                    ChangeState(ContestViewState.MainMenu);
                });
            }
            else
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                {
                    ChangeState(ContestViewState.SnapshotBoutique);
                }, () =>
                {
                    ChangeState(ContestViewState.SnapshotBoutique);
                });
                OmgGoogleAnalyticsService.Instance.LogChallengeErrorEvent("SubmitionNetworkProblem", errorCode);
            }
            RemoveSnapshotTexture();
        }
    }

    /// <summary>
    /// Handles the cheat actions of a row; nothing happens unless the cheat flag is set. Index 4
    /// resets the cached top ten and 3 resets voting; in the main menu, 0 enters the contest
    /// without a key check and 1 starts a cheat-flagged voting session.
    /// </summary>
    private void CheatSelectedContestInResult(ContestElementViewModel cevm, int cheatIndex)
    {
        if (this.UserDataService.UserData.IsCheating)
        {
            if (cheatIndex == 4)
            {
                _contestService.CheatResultTop10(_selectedCev.Contest);
                ShowAlert(AlertFactory.Create("finish reset top 10 cache", "finish reset top 10 cache", false, "Okay"));
            }
            else if (cheatIndex == 3)
            {
                _contestService.CheatResetVoting(_selectedCev.Contest, (success) =>
                {
                    if (success)
                    {
                        GameController.Instance.ContestService.RemoveUserContest(_selectedCev.Contest.ContestId);
                        ShowAlert(AlertFactory.Create("success reset", "success reset voting list", false, "Okay"));
                    }
                });
            }
            else if (State == ContestViewState.MainMenu)
            {
                if (cheatIndex == 0)
                {
                    GameController.Instance.ContestRequirementService.SetActiveContest(_selectedCev.Contest.ContestId);
                    if (_selectedCev.IsBoutiqueType)
                    {
                        StateService.Instance.GoToDecorateState(0, 0, 0, true, false);
                    }
                    else
                    {
                        StateService.Instance.GoToDressUpContestState(GameController.Instance.CharacterService.GetStaffByCharacterId(1), _selectedCev.Contest.ContestId, true);
                    }
                }
                else if (cheatIndex == 1)
                {
                    _votByCheat = true;
                    BeginVote();
                }
            }
        }
    }

    private ICommand _cheatCommand;

    /// <summary>
    /// Cheat menu: 0, 3 and 4 fill the main menu from the service's cheat lists, 1, 5 and 6 fill
    /// the result list from them with the cheat flag on, and 2 submits the current snapshot as PNG.
    /// </summary>
    public ICommand CheatCommand
    {
        get
        {
            return _cheatCommand ?? (_cheatCommand = new MvxCommand<int>((cheatIndex) =>
            {
                if (cheatIndex == 0 || cheatIndex == 3 || cheatIndex == 4)
                {
                    List<Contest> sorted = null;
                    if (cheatIndex == 0)
                    {
                        if (_contestService.CheatContestIds.Count == 0)
                            sorted = _contestService.GetCheatAllContestList();
                        else
                            sorted = _contestService.GetCheatSpecificContestList();
                    }
                    else if (cheatIndex == 3)
                    {
                        sorted = _contestService.GetCheatFashionContestList();
                    }
                    else if (cheatIndex == 4)
                    {
                        sorted = _contestService.GetCheatBoutiqueContestList();
                    }

                    var rows = new List<ContestElementViewModel>();
                    var selectId = 0;
                    if (_selectedCev != null)
                    {
                        selectId = _selectedCev.Contest.ContestId;
                        _selectedCev = null;
                    }
                    var currentTime = _contestService.ServerTime;

                    foreach (var contest in sorted)
                    {
                        var cev = new ContestElementViewModel(contest, SelectedContest, CheatSelectedContestInResult);
                        cev.IsCheating = this.UserDataService.UserData.IsCheating;
                        cev.UpdateInEnter(currentTime);
                        rows.Add(cev);
                        if (cev.Contest.ContestId == selectId)
                        {
                            _selectedCev = cev;
                        }
                    }

                    // The cheat list is reversed before display, so the service's last contest
                    // appears first.
                    rows.Reverse();
                    MainMenuContestList = new ObservableCollection<ContestElementViewModel>(rows);

                    if (_selectedCev != null)
                    {
                        SelectedContest(_selectedCev);
                    }
                    else if (rows.Count > 0)
                    {
                        SelectedContest(rows[0]);
                    }
                    else
                    {
                        SelectedContest(null);
                    }

                    KeyRemain = this.UserDataService.UserData.UserKey + "/" + this.UserDataService.UserData.UserMaxKey;

                    UpdateCollectCount();
                }
                else if (cheatIndex == 1 || cheatIndex == 5 || cheatIndex == 6)
                {
                    // The cheat flag set here also applies to the top-ten request
                    // SelectedContestInResult makes for the rows built below.
                    _votByCheat = true;
                    List<Contest> sorted = null; 
                    if (cheatIndex == 1)
                    {
                        sorted = _contestService.GetCheatAllContestList();
                    }
                    else if (cheatIndex == 5)
                    {
                        sorted = _contestService.GetCheatFashionContestList();
                    }
                    else if (cheatIndex == 6)
                    {
                        sorted = _contestService.GetCheatBoutiqueContestList();
                    }

                    var rows = new List<ContestElementViewModel>();
                    foreach (var contest in sorted)
                    {
                        var cev = new ContestElementViewModel(contest, SelectedContestInResult, CheatSelectedContestInResult);
                        cev.IsCheating = this.UserDataService.UserData.IsCheating;
                        var uc = _contestService.GetUserContest(contest.ContestId);
                        cev.UpdateInResult(uc != null && uc.Rewarded == 0 && ResultNowTag == ResultTag.Joined);
                        rows.Add(cev);
                    }
                    TotalResultContests = rows;
                    var nowCev = SetupWrapResultContestList();
                    if (TotalResultContests.Count > 0)
                    {
                        SelectedContestInResult(nowCev);
                    }
                    else
                    {
                        SelectedContestInResult(null);
                    }
                }
                else if (cheatIndex == 2)
                {
                    if (!_snapshoted)
                    {
                        ShowAlert(AlertFactory.CreateContestNoSnapShotAlert());
                        return;
                    }

                    // After the cheat upload answers, success or not, the screen returns to the
                    // snapshot state; until then it waits in Loading.
                    _contestService.CheatSubmitSnapshot(_selectedCev.Contest, SnapshotTex.EncodeToPNG(), (success, errorCode) =>
                    {
                        ChangeState(ContestViewState.SnapshotBoutique);
                    });
                    ChangeState(ContestViewState.Loading);
                }

            }));
        }
    }

    /// <summary>
    /// True while the unlock popup from CollectReward is open; CollectReward sets and clears it,
    /// and nothing else in this class reads it.
    /// </summary>
    public bool ShowingUnlockDressupItemPopup;
    
    /// <summary>
    /// Creates a new command on every read. It captures the same rectangle as SnapCommand, but
    /// hands the texture to the advice panel and enables it instead of storing it for submission.
    /// </summary>
    public ICommand SnapshotSnapCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                var restoreCameras = HideAllOtherCameras();
                GameController.Instance.ScreenCapturer.CaptureScreen(BoutiqueSnapshotRect, (tex) =>
                {
                    restoreCameras();
                    GameController.Instance.MainMenuViewModel.AskForAdvice.Texture = tex;
                    GameController.Instance.MainMenuViewModel.AskForAdvice.Enabled = true;
                }, () =>
                {
                    restoreCameras();
                    ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay"));
                });
            });
        }
    }

    public void PreloadresultPopupData()
    {

    }

    /// <summary>
    /// Formats the selected row's remaining seconds: 93784 seconds gives "1d2h3m", and 3725 seconds
    /// gives "1h2m5s"; with no selection it returns "N/A".
    /// </summary>
    public string GetCurrentContestRemainingTime()
    {
        if (_selectedCev == null)
        {
            return "N/A";
        }
        TimeSpan t = TimeSpan.FromSeconds(_selectedCev.RemainTime);
        if (t.Days > 0)
        {
            return string.Format("{0}d{1}h{2}m", t.Days, t.Hours, t.Minutes);
        }
        else
        {
            return string.Format("{0}h{1}m{2}s", t.Hours, t.Minutes, t.Seconds);
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Returns the contest of the current selection, or null when nothing is selected.
    /// </summary>
    public Contest getSelectedContest()
    {
        if (_selectedCev != null)
        {
            return _selectedCev.Contest;
        }
        return null;
    }
}
