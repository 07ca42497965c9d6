/*
 * Shows the rewards for one finished quest and grants them. Init takes the next finished quest
 * from the quest service. If that quest is not yet rewarded, Init rewards it, unlocks its
 * achievement, and fills the title, reward amounts, character thumbnail and unlock image names.
 * ShowClosingDialog is called next. It either plays the quest's closing slideshow before revealing
 * the reward panel, or reveals the panel directly, and it may queue a cross-promo farewell popup.
 * CollectCommand then shows the unlock popup that matches the quest's unlock type before closing.
 * Init must run first, because every later step reads the quest it stored.
 */
using System;
using System.Linq;
using System.Windows.Input;
using EvdaFen.Services;
using EvdaFen.Services.Polljoy;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Object = UnityEngine.Object;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

//Displays what reward we received aafter finishing a quest. Ex: Back to School quest.
public class QuestRewardViewModel : BaseViewModel
{
    /// <summary>
    /// The reward panel stays hidden until ShowClosingDialog sets this to true, either directly or
    /// from the closing dialog's callback.
    /// </summary>
    private bool _showRewardPanel = false;
    private string _questTitle = string.Empty;
    /// <summary>
    /// Init sets these reward strings without raising change notifications, so a binding only sees
    /// them if it reads after Init. They stay empty when there is no quest or the quest was already
    /// rewarded.
    /// </summary>
    private string _rewardGems = string.Empty;
    private string _rewardCoins = string.Empty;
    private string _rewardTickets = string.Empty;
	private string _rewardXp = string.Empty;
    private string _unlockTextureName = string.Empty;
    private bool _iconBgEnabled;
	private string _unlockImageName = string.Empty;
    /// <summary>
    /// Init only sets this to true when the quest has an unlock reward.
    /// </summary>
    private bool _updateContent = false;
    private bool _hasDialogToShow = false;
    private bool _showHiddenImage = false;

    /// <summary>
    /// Holds the quest Init took from the quest service, or null. When it is null,
    /// ShowClosingDialog closes at once and CollectCommand just closes.
    /// </summary>
    private OmgQuest _finishedQuest;
    private QuestService _questService;
	
    private string _characterTextureName;
    private OmgCrossPromoService _crossPromoService;

    /// <summary>
    /// The constructor only stores the service; everything else waits for Init.
    /// </summary>
    public QuestRewardViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    //Quest Title
    public string QuestTitle
    {
        get { return _questTitle; }
    }

    public string RewardGems
    {
        get { return _rewardGems; }
    }

    public string RewardCoins
    {
        get { return _rewardCoins; }
    }

    public string RewardTickets
    {
        get { return _rewardTickets; }
    }

	public string RewardXp
	{
		get { return _rewardXp; }
	}

    //Show/Hide Reward Panel
    public bool ShowRewardPanel
    {
        get { return _showRewardPanel; }
        set
        {
            _showRewardPanel = value;
            RaisePropertyChanged(() => ShowRewardPanel);
        }
    }

    //Unlock thumbnail image name
	public string UnlockTextureName
	{
		get { return _unlockTextureName; }
		set
		{
			_unlockTextureName = value;
			RaisePropertyChanged(() => UnlockTextureName);
		}
	}

    public bool IconBgEnabled
    {
        get
        {
            return _iconBgEnabled;
        }
        set
        {
            _iconBgEnabled = value;
            RaisePropertyChanged(() => IconBgEnabled);
        }
    }

	//Unlock thumbnail image name
	public string UnlockImageName
	{
		get { return _unlockImageName; }
		set
		{
			_unlockImageName = value;
			RaisePropertyChanged(() => UnlockImageName);
		}
	}

    //If true, we UpdatePopupContent even if we're already looking at the popup
    public bool UpdateContent
    {
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }
	
    public bool HasDialogToShow
    {
        get { return _hasDialogToShow; }
        set
        {
            _hasDialogToShow = value;
            RaisePropertyChanged(() => HasDialogToShow);
        }
    }

    public bool ShowHiddenImage
    {
        get { return _showHiddenImage; }
        set
        {
            _showHiddenImage = value;
            RaisePropertyChanged(() => ShowHiddenImage);
        }	
    }
	
    public OmgQuest FinishedQuest
    {
        get { return _finishedQuest; }
    }

    /// <summary>
    /// Returns null for a null quest or when no character matches OwnerCharacterId. Otherwise it
    /// returns that character's thumbnail name.
    /// </summary>
    private string GetQuestCharacterTextureName(OmgQuest q)
    {
        if (q == null)
        {
            return null;
        }

        Character questCharacter = UserDataService.GetCharacter(q.OwnerCharacterId);
        return questCharacter != null ? questCharacter.CharacterThumbnail : null;
    }

    public string CharacterTextureName
    {
        get { return _characterTextureName; }
        set
        {
            _characterTextureName = value;
            RaisePropertyChanged(() => CharacterTextureName);
        }
    }

    public void Init()
    {
        ShowRewardPanel = false;

        _questService = GameController.Instance.QuestService;
        // Every other member reads this quest, so Init has to run before ShowClosingDialog or
        // CollectCommand.
        _finishedQuest = _questService.DequeueFinishedQuest();

		if(_finishedQuest == null)
		{
			Debug.Log("nu quest:::::::");
		}
		else
		{
			Debug.Log(_finishedQuest.QuestId);
		}
		
        if (_finishedQuest != null)
        {
            // A quest that is already rewarded leaves every display field at its default, which
            // keeps the reward from being granted twice.
            if (!_finishedQuest.IsRewarded())
            {
                // This decides whether ShowClosingDialog plays the closing slideshow before it
                // reveals the reward panel.
                HasDialogToShow = UserDataService.CanPlayDialog(_finishedQuest.CloseDialogId);

                //Reward player
                _questService.RewardQuest(_finishedQuest);
                GameController.Instance.OmgGooglePlayGameServices.UnlockQuestCompleteAchievement(_finishedQuest.QuestId);

                //Quest title
                _questTitle = _finishedQuest.Title;
                // The numeric rewards become plain strings, so a reward of 250 coins becomes
                // "250".
                _rewardCoins = _finishedQuest.RewardCoins.ToString();
                _rewardGems = _finishedQuest.RewardGems.ToString();
                _rewardTickets = _finishedQuest.RewardTickets.ToString();
				_rewardXp = _finishedQuest.RewardXp.ToString();

                CharacterTextureName = GetQuestCharacterTextureName(_finishedQuest);
                // The background defaults to off and is only switched on below.
                IconBgEnabled = false;
				
                if (_finishedQuest.HaveUnlockReward())
                {
                    //Unlock
                    UnlockTextureName = _questService.UnlockQuestReward(_finishedQuest);
                    // The background turns on only for a texture name that contains "Occasions",
                    // which is why a null name is checked first.
                    if (UnlockTextureName != null && UnlockTextureName.Contains("Occasions"))
                    {
                        IconBgEnabled = true;
                    }

                    UnlockImageName = _questService.UnlockQuestRewardForSprite(_finishedQuest);
                    
                    UpdateContent = true;

                    // When both lookups return null, the hidden image is shown in place of any
                    // unlock thumbnail.
                    if ((UnlockTextureName == null) && (UnlockImageName == null))
                    {
                        ShowHiddenImage = true;
                    }
                }
                else
                {
                    // Quests with no unlock reward clear both names, so the view shows no unlock
                    // image.
                    UnlockTextureName = null;
                    UnlockImageName = null;
                }
            }
        }

        // This screen is logged on every Init, including when there is no quest.
        OmgGoogleAnalyticsService.Instance.LogScreen("QuestComplete");
    }

    /// <summary>
    /// The service is resolved lazily and cached once found. If it is not registered, this returns
    /// null and tries to resolve again on the next read.
    /// </summary>
    public OmgCrossPromoService CrossPromoService
    {
        get
        {
            if (_crossPromoService == null)
            {
                if (Mvx.CanResolve<OmgCrossPromoService>())
                {
                    _crossPromoService = Mvx.Resolve<OmgCrossPromoService>();
                }                
            }
            return _crossPromoService;
        }
    }

    /// <summary>
    /// Reveals the reward panel for the stored quest, or closes when there is none. The
    /// special-deal service is told about the completion afterwards, whichever path was taken.
    /// </summary>
    public void ShowClosingDialog()
    {
		if (_finishedQuest != null)
		{
	        // If dialog then init dialog in background
	        if (HasDialogToShow)
	        {
		        SingleAvatarDialogViewModel.Parameters @dialogParameter = new SingleAvatarDialogViewModel.Parameters();
		        dialogParameter.SlideShowId = _finishedQuest.CloseDialogId;

	            // The reward panel and the completion sound wait for the dialog's close callback,
	            // so they appear only after the slideshow ends.
	            ShowViewModel<SingleAvatarDialogViewModel>(
		            @dialogParameter
		            , null, delegate(object t)
		            {
			            // t - popup dialog parameter
			            ShowRewardPanel = true;	

			            GameController.Instance.SoundService.PlaySoundEffect("QuestComplete");
		            }
	            );
	        }
	        else
	        {
                ShowRewardPanel = true;	
                GameController.Instance.SoundService.PlaySoundEffect("QuestComplete");
	        }
			
			// This reads FinishTargetQuestId only when an OmgCrossPromoService is registered.
			if (CrossPromoService != null && CrossPromoService.FinishTargetQuestId == _finishedQuest.QuestId)
	        {
	            // The farewell popup is queued only when the finished quest is the cross-promo
	            // service's target quest.
	            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.CrossPromoFarewell);
	        }
		}
		else
		{
			// With no quest there is nothing to show, so the view closes immediately.
			CloseCommand.Execute(null);
		}

        if (_finishedQuest != null)
        {
            GameController.Instance.SpecialDealService.OnQuestComplete(_finishedQuest.QuestId);
        }
    }

    ICommand _collectCommand;
    /// <summary>
    /// Checks the unlock kinds in a fixed order: product, furniture, floor tile, wallpaper,
    /// you-customization, pose, occasion. Only the first kind that matches is tried. On a
    /// successful lookup it shows a popup whose callback closes this view, then returns.
    /// </summary>
    public ICommand CollectCommand
    {
        get
        {
            return _collectCommand = _collectCommand ?? new MvxCommand(
                delegate
                {
                    // Unlike the other branches, the product branch shows its popup without
                    // checking the lookup result.
                    if (_finishedQuest != null && _finishedQuest.HaveUnlockProduct())
                    {
                        GameController.Instance.ShowUnlockDressupItemPopup(
                            UserDataService.GetProduct(_finishedQuest.UnlockId),
                            delegate { CloseCommand.Execute(null); });
                        return;
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockFurniture())
                    {
                        // The furniture is looked up here for the check and again when the display
                        // object is built.
                        var f = UserDataService.GetFurniture(_finishedQuest.UnlockId);
                        if (f != null)
                        {
                            GameController.Instance.ShowUnlockDecorPopup(
                                new OmgDisplayFurniture(UserDataService.GetFurniture(_finishedQuest.UnlockId), GameController.Instance.FurnitureService.GetFurnitureOnMapCount),
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockFloorTile())
                    {
                        OmgFloorTile f = GameController.Instance.FloorTileService.GetOmgFloorTile(_finishedQuest.UnlockId);
                        if (f != null)
                        {
                            GameController.Instance.ShowUnlockDecorPopup(
                                f,
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockWallpaper())
                    {
                        OmgWallpaper f = GameController.Instance.WallpaperService.GetOmgWallpaper(_finishedQuest.UnlockId);
                        if (f != null)
                        {
                            GameController.Instance.ShowUnlockDecorPopup(
                                f,
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockYouCustomization())
                    {
                        var yCust = UserDataService.GetYouCustomization(_finishedQuest.UnlockId);
                        if (yCust != null)
                        {
                            GameController.Instance.ShowUnlockDressupItemPopup(
                                yCust,
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockPose())
                    {
                        var yCust = UserDataService.GetPose(_finishedQuest.UnlockId);
                        if (yCust != null)
                        {
                            GameController.Instance.ShowUnlockDressupItemPopup(
                                yCust,
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                    }
                    else if (_finishedQuest != null && _finishedQuest.HaveUnlockOccasion())
                    {
                        var yCust = UserDataService.GetOccasion(_finishedQuest.UnlockId);
                        if (yCust != null)
                        {
                            GameController.Instance.ShowUnlockOccasionPopup(
                                yCust,
                                delegate { CloseCommand.Execute(null); });
                            return;
                        }
                        
                    }

                    // This is reached when there is no quest, when no unlock kind matches, or when
                    // the matching lookup returned null.
                    CloseCommand.Execute(null);
                });
        }
    }
    protected override bool DoClose()
    {
        // Only the quest with id 4075 triggers a poll request before closing.
        if (_finishedQuest != null && _finishedQuest.QuestId == 4075)
        {
            var polljoy = Mvx.Resolve<IPolljoyService>();

            // The poll request passes the app version, 1000, the session, time since install and
            // whether the user has paid. The resolved service is also passed as its own delegate.
            polljoy.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, 1000,
                                 Polljoy.Session, PolljoyCore.getTimeSinceInstall(),
                                 EvdaFen.CustomerService.CustomerService.Instance.HasUserPay() ? PJUserType.PJPayUser : PJUserType.PJNonPayUser,
                                 string.Empty, (PolljoyDelegate)polljoy);
        }

        return base.DoClose();
    }

    //Clean up
    protected override void Dispose(bool disposing)
    {
        // The requester's callback runs with null, so the caller learns when this view model is
        // disposed.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack.Invoke(null);
        }

        base.Dispose(disposing);
    }
}
