/*
 * Keeps the popover state (None, Waiting, Assist, Advice) for one character in a character list,
 * and that state decides whether an action button shows and what a tap does. UpdateButton reads
 * the character's flags and sets the state; the constructor calls it once, and outside code can
 * call it again. In the Assist state a tap queues a staff task through CharacterService. The
 * task's start, failure and success callbacks update the shared Character flags. On success,
 * HelpShopper records the assist and GetReward grants coins or XP, or shows a gem or ticket
 * dialog, and then publishes the reward through ShowRewardRequest.
 */
using System;
using System.ComponentModel;
using EvdaFen.Threading;
using SellaZo.Services;
using UnityEngine;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;


public class CharacterViewModel : BaseViewModel
{
    #region Private Fields

    private CharacterService _characterService;
    /// <summary>
    /// Set to true after the assist bubble has been set up in normal mode. While true, UpdateButton
    /// skips the whole bubble setup, and it also allows hasNone to latch.
    /// </summary>
    private bool ShowHelpBubbleBefore = false;
    /// <summary>
    /// Makes the Waiting branch of UpdateButton assign the state only the first time it is reached.
    /// </summary>
    private bool hasWait = false;
    /// <summary>
    /// Once true, the fallback branch of UpdateButton stops forcing the None state.
    /// </summary>
    private bool hasNone = false;
    private PopoverState _state;

    private ICommand _ActionCommand;

    private string _assistIconName;

    private bool _updateContent = false;
    private UserDataService.Reward _ShowRewardRequest;

    private bool _ShowText = false;
    /// <summary>
    /// Keeps the bubble-shown analytics event to at most one per instance of this view model.
    /// </summary>
    private bool hasSentTenjin = false;
    /// <summary>
    /// Game time of the last thumbnail change in icon-check mode; 0 means no thumbnail has been
    /// shown yet.
    /// </summary>
    private float LastUpdateTime;
    /// <summary>
    /// Next occasion id to show in icon-check mode, starting at 1 and going up by one on each
    /// change.
    /// </summary>
    private int index = 1;
    #endregion

    #region Constructors

    /// <summary>
    /// Both parent and character are dereferenced at once, so neither may be null.
    /// </summary>
    public CharacterViewModel(CharacterListViewModel parent, OmgCharacter character)
    {
        Parent = parent;
        UserDataService = parent.UserDataService;
        Character = character;
        CharacterName = character.Name;
        StyleScore = character.StyleScore;
        StyleName = character.StyleName;
        // For example, a StyleName of "x" gives the sprite path "02merchandize/x".
        StyleSpriteName = string.Format("02merchandize/{0}", StyleName);

        _characterService = GameController.Instance.CharacterService;

        // Clears Character.Assisted and runs UpdateButton so the first state matches the
        // character. The flags are reset after this call, so any ShowHelpBubbleBefore it set is
        // cleared, and the bubble setup can run again on the next UpdateButton call.
        NextHelpTimeChanged();
        ShowHelpBubbleBefore = false;
        hasWait = false;
        hasNone = false;
        ShowText = false;
    }

    #endregion

    #region Self Properties

    public new CharacterListViewModel Parent
    {
        // The explicit cast throws if the base Parent was set to some other type.
        get { return (CharacterListViewModel)base.Parent; }
        protected set { base.Parent = value; }
    }

    public OmgCharacter Character { get; private set; }
    public string CharacterName { get; private set; }

    public int StyleScore { get; private set; }

    public string StyleName { get; private set; }

    public string StyleSpriteName { get; private set; }

    public PopoverState State
    {
        get { return _state; }
        set
        {
            // Notifies only on a real change. ShowActionButton is raised too because it is
            // computed from State.
            if (_state != value)
            {
                _state = value;
                RaisePropertyChanged(() => State);
                RaisePropertyChanged(() => ShowActionButton);
            }
        }
    }

    public bool ShowActionButton
    {
        get { return State != PopoverState.None; }
    }

    public bool CanPerformAction
    {
        get { return State == PopoverState.Waiting || State == PopoverState.Assist || State == PopoverState.Advice; }
    }

    public ICommand ActionCommand
    {
        get
        {
            // Created on first access and reused after that.
            return _ActionCommand ?? (_ActionCommand = new MvxCommand(DoAction));
        }
    }

    public string AssistIconName
    {
        get { return _assistIconName; }
        set
        {
            _assistIconName = value;
            RaisePropertyChanged(() => AssistIconName);
        }
    }

    public bool UpdateContent
    {
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }

    public UserDataService.Reward ShowRewardRequest
    {
        get { return _ShowRewardRequest; }
        set
        {
            _ShowRewardRequest = value;
            RaisePropertyChanged(() => ShowRewardRequest);
        }
    }

    public bool ShowText
    {
        get { return _ShowText; }
        set
        {
            _ShowText = value;
            RaisePropertyChanged(() => ShowText);
        }
    }

    #endregion

    #region Actions

    /// <summary>
    /// Does nothing in the Waiting or None states, or while the parent blocks normal actions.
    /// Assist starts a staff request, and Advice marks the advice as taken and hides the button.
    /// </summary>
    private void DoAction()
    {
        if (State == PopoverState.Waiting || Parent.CanDoNormalAction == false) return;

        if (State == PopoverState.Assist)
        {
            Character.WaitForAssist = true;
            RequestHelpShopper();
        }
        else if (State == PopoverState.Advice)
        {
            Character.Adviced = true;
            State = PopoverState.None;
        }
    }
    private void RequestHelpShopper()
    {
        // Entering Waiting first makes further taps return early in DoAction, and keeps
        // UpdateButton from switching back to Assist while the request is pending.
        State = PopoverState.Waiting;

        if (Character.CharacterTypeInCharacter == "unique customer")
        {
            //send tenjin event
            TenjinService.SendEvent("assist_shopper_player_tap_unique_shopper_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" + UserDataService.UserData.UserLevel);
        }
        else if (Character.CharacterTypeInCharacter == "customer")
        {
            //send tenjin event
            TenjinService.SendEvent("assist_shopper_player_tap_normal_shopper_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" + UserDataService.UserData.UserLevel);
        }

        // The callbacks run later, whenever CharacterService executes the task. Failure marks the
        // character as assisted so the bubble does not come back. It records the failure on the
        // task flag or the plain assist flag, depending on AssistTask, and queues the alert on the
        // main thread.
        var request = StaffTask.Create(HandleActionType.Assist, 0, Character.CharacterCount)
            .AddStartAction(() =>
            {
                Character.WaitForAssist = false;
                Character.Sync = true;
                ShowText = true;
            })
            .AddFailureAction(() =>
            {
                Character.Assisted = true;
                Character.WaitForAssist = false;
                if (Character.AssistTask)
                {
                    GameController.Instance.CharacterService.LastAssistTaskSuccessful = false;
                }
                else
                {
                    GameController.Instance.CharacterService.LastAssistSuccessful = false;
                }
                State = PopoverState.None;
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    ShowAlert(AlertFactory.CreateStaffCannotReachCharacterAlert());
                });
            })
            .AddSuccessAction(() =>
            {
                HelpShopper();
                GetReward();
            });

        GameController.Instance.CharacterService.RequestStaffTask(request);

    }

    /// <summary>
    /// Only plain assists, not assist tasks, increase SuccessfulAssistCount.
    /// </summary>
    private void HelpShopper()
    {
        if (Character.AssistTask)
        {
            GameController.Instance.CharacterService.LastAssistTaskSuccessful = true;
        }
        else
        {
            GameController.Instance.CharacterService.LastAssistSuccessful = true;
            GameController.Instance.UserDataService.UserData.SuccessfulAssistCount += 1;

        }

        Character.Assisted = true;
        State = PopoverState.None;
        // This is an equality test, so the cap event fires on the assist that brings the count
        // exactly to MaxAssistCap and not on later ones.
        if (UserDataService.UserData.SuccessfulAssistCount == UserDataService.CurrentLevelConfig.MaxAssistCap)
        {
            TenjinService.SendEvent("assist_shopper_reache_max_assist_cap_lv" + UserDataService.UserData.UserLevel);
        }
    }

    /// <summary>
    /// HelpShopper returns the reward and reports its kind through rewardType. For gem (1) and
    /// ticket (3) no coins or XP are granted here. Any other type grants coins if TotalCoinGain is
    /// positive, otherwise XP if TotalXpGain is positive, and never both.
    /// </summary>
    private void GetReward()
    {
        try
        {
            var rewardType = 0;
            var reward = _characterService.HelpShopper(Character, out rewardType);

            switch (rewardType)
            {
                case 1: // Gem
                    break;
                case 3: // Ticket
                    break;
                default:
                    if (reward.TotalCoinGain > 0)
                    {
                        UserDataService.EarnCoin(reward.TotalCoinGain, TransactionPlace.ASSIST);
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in,
                            StatisticsService.TransactionSubType.assist_shopper,
                            StatisticsService.TransactionSubSubType.customer, reward.TotalCoinGain, 0, string.Empty, 0,
                            string.Empty);
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("AssistShopper", UserDataService.UserData.UserLevel, (int) reward.TotalCoinGain);

                        if (GameController.Instance.CharacterService.AssistStaff != null && Character != null)
                        {
                            TenjinService.SendEvent("assist_shopper_reward_" + "cash" + "_staff" + GameController.Instance.CharacterService.AssistStaff.CharacterId + "_shopper" + Character.CharacterId + "_occasion" + Character.AssistMode.OccasionId + "_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" + UserDataService.UserData.UserLevel, reward.TotalCoinGain);
                        }
                        else
                        {

                            Debug.LogWarning("AssistStaff or Shopper are null");
                        }
                    }

                    else if (reward.TotalXpGain > 0)
                    {
                        UserDataService.EarnXp(reward.TotalXpGain, StatisticsService.TransactionSubType.assist_shopper,
                            StatisticsService.TransactionSubSubType.customer);

                        if (GameController.Instance.CharacterService.AssistStaff != null && Character != null)
                        {
                            TenjinService.SendEvent("assist_shopper_reward_" + "xp" + "_staff" + GameController.Instance.CharacterService.AssistStaff.CharacterId + "_shopper" + Character.CharacterId + "_occasion" + Character.AssistMode.OccasionId + "_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" + UserDataService.UserData.UserLevel, reward.TotalXpGain);
                        }
                        else
                        {

                            Debug.LogWarning("AssistStaff or Shopper are null");
                        }
                    }

                    break;
            }

            // The sound plays whenever either gain is positive, whatever the reward type. The gem
            // or ticket dialog appears only when both gains are zero.
            if (reward.TotalCoinGain > 0 || reward.TotalXpGain > 0)
            {
                GameController.Instance.SoundService.PlaySoundEffect("CollectMoney");
            }
            else if (rewardType == 1 /* Gem */)
            {
                GameController.Instance.MainMenuViewModel.TryShowAssistRewardGemViewModel(Character);
            }
            else if (rewardType == 3 /* Ticket */)
            {
                GameController.Instance.MainMenuViewModel.TryShowAssistRewardTicketViewModel(Character);
            }

            
            // Quest -assist
            GameController.Instance.QuestService.AssistShopper(Character);

            // If an exception is thrown earlier, the catch block runs instead, so neither the
            // quest update nor ShowRewardRequest happens.
            ShowRewardRequest = reward;
        }

        catch (Exception e)
        {
            // Logs a breadcrumb with the character id, or a note that the character is null, then
            // logs the exception without rethrowing it.
            if (Character == null)
            {
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Character is null");
            }
            else
            {
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Character : " + Character.CharacterId);
            }
            Debug.LogException(e);
        }

    }


    #endregion

    #region Event Handlers

    /// <summary>
    /// The signature fits a PropertyChanged handler, and its defaulted parameters let the
    /// constructor call it directly. Clearing Assisted lets a new assist request show.
    /// </summary>
    void NextHelpTimeChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        Character.Assisted = false;

        UpdateButton();
    }

    /// <summary>
    /// Does nothing until game time is positive. The branches are checked in order: Assist, then
    /// Advice, then pending Waiting, then None, so an available assist takes priority over advice.
    /// </summary>
    public void UpdateButton()
    {
        if (UserDataService.GameTime <= 0)
            return;

        if (Character != null && Character.IsCustomer())
        {
            if (Character.HasShopperAssist() && !Character.Assisted && State != PopoverState.Waiting)
            {
                if (!ShowHelpBubbleBefore)
                {
                    // A non-zero CheatOccasionId replaces the character's own occasion with that
                    // one.
                    if (GameController.Instance.CheatOccasionId == 0)
                    {
                        if (!GameController.Instance.CharacterService.CheckIconEnabled)
                        {
                            AssistIconName =
                                GameController.Instance.UserDataService.GetOccasionThumbnail(
                                    Character.AssistMode.OccasionId);
                            GameController.Instance.SoundService.PlaySoundEffect("AssistRequest");
                        }
                        else
                        {
                            // Icon-check mode cycles through thumbnails. The first call shows
                            // index 1 and records the time. Later calls move to the next index
                            // only after at least 3.0 units of game time. For example, with
                            // LastUpdateTime at 10, a GameTime of 12.5 changes nothing and 13
                            // shows the next thumbnail.
                            if (LastUpdateTime == 0)
                            {
                                Debug.Log("OccasionId = " + index);
                                AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(index++);
                                LastUpdateTime = UserDataService.GameTime;
                            }
                            else if(UserDataService.GameTime - LastUpdateTime >= 3.0f)
                            {
                                Debug.Log("OccasionId = " + index);
                                AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(index++);
                                LastUpdateTime = UserDataService.GameTime;
                            }
                        }


                    }
                    else
                        AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(GameController.Instance.CheatOccasionId);

                    UpdateContent = true;

                    if (hasSentTenjin == false)
                    {
                        if (Character.CharacterTypeInCharacter == "unique customer")
                        {
                            //send tenjin event
                            TenjinService.SendEvent("assist_shopper_unique_shopper_show_bubble_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" +
                                                    UserDataService.UserData.UserLevel);
                        }
                        else if (Character.CharacterTypeInCharacter == "customer")
                        {
                            //send tenjin event
                            TenjinService.SendEvent("assist_shopper_normal_shopper_show_bubble_" + GameController.Instance.CurrentBoutique.BoutiqueNameShort + "_lv" +
                                                    UserDataService.UserData.UserLevel);
                        }

                        hasSentTenjin = true;
                    }
                    State = PopoverState.Assist;

                    // The bubble is marked as shown only in normal mode. In cheat or icon-check
                    // mode this block runs again on every call, and that is what drives the
                    // thumbnail cycling.
                    if (GameController.Instance.CheatOccasionId == 0 &&
                        !GameController.Instance.CharacterService.CheckIconEnabled)
                    {
                        ShowHelpBubbleBefore = true;
                    }
                    var infoView = GameController.Instance.CurrentCharacterInfoView;

                    // If the open info view belongs to this same character (matched by
                    // CharacterCount), its binding and follow target are cleared before its game
                    // object is destroyed.
                    if (infoView != null && infoView.CharacterView.Character.CharacterCount == Character.CharacterCount)
                    {
                        infoView.DataContext = null;
                        infoView.Follow.Target = null;
                        UnityEngine.Object.Destroy(infoView.gameObject);
                        infoView = null;
                    }
                }
            }
            else if (Character.HasShopperAdvice() && !Character.Adviced && State != PopoverState.Waiting)
            {
                State = PopoverState.Advice;
            }
            else if (State == PopoverState.Waiting && Character.NeedAssist)
            {
                if (!hasWait)
                {
                    State = PopoverState.Waiting;
                    hasWait = true;
                }
            }

            else
            {
                // Before any bubble has been shown, None is assigned on every call; the setter
                // skips it when nothing changes. After a bubble, None is set once and then this
                // branch stops touching the state.
                if (!hasNone)
                {
                    State = PopoverState.None;
                    if (ShowHelpBubbleBefore)
                    {
                        hasNone = true;
                    }
                }
            }
        }
    }

    #endregion

    #region Overrides

    protected override bool DoClose()
    {
        return base.DoClose();
    }

    #endregion

    #region Enums

    /// <summary>
    /// None hides the action button; the other three values show it.
    /// </summary>
    public enum PopoverState
    {
        None,
        Waiting,
        Assist,
        Advice
    }

    #endregion
}
