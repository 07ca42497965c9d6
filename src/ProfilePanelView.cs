/*
 * Drives a profile panel that shows one user's profile, with extra controls when ViewModel.IsMe is
 * true, plus a portfolio tab split into four categories. ViewDidLoad binds lists, buttons and the
 * download progress view to ProfilePanelViewModel, subscribes to view-model property changes, and
 * then calls several of the same handlers once so the panel starts out matching the current state.
 * Most changes flow from the view model into handlers that set labels, toggles and containers, and
 * user clicks flow back as commands or direct property writes. Name and description editing share
 * one input field, and _CurrentEditType decides which command receives the submitted text. The
 * main and portfolio tabs are switched through ToggleManager callbacks, and lastClicked keeps a
 * category from being reloaded while it is already shown.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;
using Cirrious.MvvmCross.Views;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.Collections.Generic;
using Cirrious.CrossCore.WeakSubscription;
using SellaZo.Models;
using DG.Tweening;
using SellaZo.Models.DB;
using EvdaFen.Threading;
using Cirrious.MvvmCross.Plugins.Messenger;
using SellaZo.Services;

[MvxUnityView("Views/UI/ProfilePanelView")]
public class ProfilePanelView : BaseNetworkViewController<ProfilePanelViewModel>
{
    public GameObject SelfContainer;
    public UICollectionView ProfileStatusList;
    public UICollectionView PorfolioList;
    public UIButton CloseButton;
    public UIButton ConnectFacebookButton;
    public UIButton UserNameEditButton;
    public UIButton UserDescriptionEditButton;
    public UIButton ContactPanelButton;
    public UIButton CloseContactPanelButton;
    public UIButton ContactEditButton;
    public UIButton ProfileOptionButton;
    public UIButton DisconnectFacebookButton;

    public GameObject ProfileOptionEnabler;

    public GameObject FBContainer;
    public GameObject FBConnectedToggle;
    public GameObject FBDisconnectedToggle;

    public UILabel UserNameLabel;
    public UILabel UserDescriptionLabel;
    public UILabel YOULabel;
    public UILabel UserLevelLabel;
    public UILabel ContactInfoLabel;
    public UILabel ContactDescriptionLabel;
    public UILabel IDLabel;
    public UILabel StatusLabel;
    public UIInput Input;
    public UIInput ContactInput;

    public UITexture ProfilePic;
    public UIPanel ContactInfoPanel; 

    /// <summary>
    /// Whichever of FBConnectedToggle or FBDisconnectedToggle is currently shown. It stays null
    /// until the first OnConnectedFacebookChanged call, and that null is how the handler recognises
    /// the first run.
    /// </summary>
    private GameObject _CurrentFacebookToggle;

    /// <summary>
    /// Holds the submit handler added by StartEdit, so OnEditFinished can remove that same instance
    /// from Input.onSubmit.
    /// </summary>
    private EventDelegate OnEditFinishedDelegate;

    public DownloadProgressView DownloadProgress;
    public GameObject DownloadProgressPosition;
    public UITable ProfileStatusTable;

    public GameObject DownloadNewVersionMsg;

    public enum EditType
    {
        NAME,
        DESCRIPTION,
    }
    /// <summary>
    /// Set by the name and description edit buttons just before StartEdit. OnEditFinished reads it
    /// to choose the command that receives Input.value.
    /// </summary>
    private EditType _CurrentEditType;
    /// <summary>
    /// Name of the portfolio category last loaded by OnPorfolioToggleClicked. An empty string means
    /// none is loaded, so the next category click always runs.
    /// </summary>
    private string lastClicked = string.Empty;
    #region porfolio
    [Header("Porfolio")]
    public ToggleManager MainToggles;
    public ToggleManager PorfolioContainerToggles;
    public ToggleManager PorfolioTypeToggles;

    public PageContainer PageContainer;
    public SelectedPorfolioContainer PorfolioLandscape;
    public SelectedPorfolioContainer PorfolioPortrait;

    public UIGrid HasPorfolioGrid;
    #endregion porfolio

    #region VIP
    [Header("VIP")]
    public GameObject VIPContainer;
    public UILabel VIPLevel;
    #endregion VIP

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<ProfilePanelView, ProfilePanelViewModel>();

        var source = new MvxCollectionViewSource(ProfileStatusList);
        ProfileStatusList.Source = source;
        set.Bind(source).To(vm => vm.ProfileStatusList);



        var source2 = new MvxCollectionViewSource(PorfolioList);
        PorfolioList.Source = source2;
        set.Bind(source2).To(vm => vm.PortfolioElementList);

        set.Bind(CloseButton).To(vm => vm.CloseCommand);

        set.Bind(ConnectFacebookButton).To(vm => vm.ConnectFacebookCommand);
        set.Bind(DisconnectFacebookButton).To(vm => vm.DisconnectFacebookCommand);


        // Replaces any DownloadProgress assigned in the inspector with a fresh instance loaded
        // from Resources. It is then parented under DownloadProgressPosition with zero local
        // offset and unit scale, so it sits exactly at that anchor.
        this.DownloadProgress = ((GameObject)Instantiate(Resources.Load("Views/UI/DownloadProgressView"))).GetComponent<DownloadProgressView>();
        set.Bind(DownloadProgress).For(s => s.DataContext).To(vm => vm.ProgressViewModel);
        this.DownloadProgress.transform.SetParent(this.DownloadProgressPosition.transform);
        this.DownloadProgress.TargetGO = DownloadProgressPosition;
        this.DownloadProgress.transform.localPosition = Vector3.zero;
        this.DownloadProgress.transform.localScale = Vector3.one;

        // VIPContainer is active only when VIPTitle differs from string.Empty. For example, a
        // title of "Gold" shows the container and VIPLevel displays "Gold".
        set.Bind(VIPContainer).For("active").To(vm => vm.VIPTitle).WithConversion(Converters.NotEqualTo, string.Empty);
        set.Bind(VIPLevel).To(vm => vm.VIPTitle);

        UIEventListener.Get(ProfileOptionButton.gameObject).onClick += this.OnProfileOptionButtonClicked;

        UIEventListener.Get(UserNameEditButton.gameObject).onClick += this.OnUserNameEditButtonClicked;
        UIEventListener.Get(UserDescriptionEditButton.gameObject).onClick += this.OnUserDescriptionEditButtonClicked;
        UIEventListener.Get(ContactEditButton.gameObject).onClick += this.OnContactEditButtonChanged;
        UIEventListener.Get(ContactPanelButton.gameObject).onClick += this.OnContactPanelButtonChanged;
        UIEventListener.Get(CloseContactPanelButton.gameObject).onClick += this.OnCloseContactPanelButtonChanged;
        // Apply activates every binding collected in the set above. The weak subscriptions that
        // follow rely on ViewModel, which is already available here.
        set.Apply();


        // Weak subscriptions are registered as disposables so they are released with the view. The
        // account service event below is a strong subscription removed in Dispose.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ConnectedFacebook, (s, e) => { OnConnectedFacebookChanged(); }));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UserProfile, (s, e) => { OnUserProfileChanged(); }));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsProfileStatusCreated, (s,e)=> { OnIsProfileStatusCreatedChanged(); }));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Enabled, (s, e) => { OnEnabledChanged(); }));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowDownloadNewVersionMsg, (s, e) => { OnShowDownloadNewVersionMsgChanged(); }));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedPortfolio, (s, e) => { OnSelectedPortfolioChanged(); }));

        ViewModel.FacebookService.OnProfilePicChanged += OnProfilePicChanged;

        // The subscriptions fire only on later changes, so these direct calls bring the Facebook
        // toggle, the new-version message and the selected portfolio in line with the current
        // values right away.
        OnConnectedFacebookChanged();

        MainToggles.OnToggleButtonClick = this.OnMainToggleClicked;
        PorfolioTypeToggles.OnToggleButtonClick = this.OnPorfolioToggleClicked;
        PorfolioContainerToggles.OnToggleEnabled = this.OnPorfolioContainerEnabled;
        OnShowDownloadNewVersionMsgChanged();
        // The main tabs stay hidden until OnLoadStatusChanged reports SUCCESS.
        MainToggles.gameObject.SetActive(false);
        OnSelectedPortfolioChanged();
    }

    private void OnSelectedPortfolioChanged()
    {
        // A null selection closes both orientation containers, which is how the selected-portfolio
        // popup is dismissed.
        if (ViewModel.SelectedPortfolio == null)
        {
            this.PorfolioLandscape.Close();
            this.PorfolioPortrait.Close();
            return;
        }

        SelectedPorfolioContainer SelectedPorfolio;
        if (ViewModel.SelectedPortfolio.IsLandscape)
        {
            SelectedPorfolio = this.PorfolioLandscape;
        }
        else
        {
            SelectedPorfolio = this.PorfolioPortrait;
        }
        int rank = 0;
        string rankString = "Awaiting result";
        string scoreString = string.Empty;
        // Rank is a string. Only a value that parses to a positive integer shows rank and score.
        // For example, Rank "3" with Score 87 gives "Rank 3" and "Score 87%". Rank "0", an empty
        // string or non-numeric text keeps "Awaiting result" with an empty score line.
        if (int.TryParse(ViewModel.SelectedPortfolio.Rank , out rank) &&  rank > 0)
        {
            rankString = string.Format("Rank {0}", ViewModel.SelectedPortfolio.Rank);
            scoreString = string.Format("Score {0}%" , ViewModel.SelectedPortfolio.Score);
        }
        SelectedPorfolio.Init(ViewModel.SelectedPortfolio.Title, rankString, scoreString, ViewModel.SelectedPortfolio.URL,ViewModel.SelectedPortfolio.Contest);
        // The handler is assigned, not added, so a reused container keeps a single one.
        SelectedPorfolio.OnDownloadClicked = (selectedPortfolio) => { ViewModel.ShowAlert(AlertFactory.CreatePortfolioSavedAlert(), null, null); };

    }

    private void OnShowDownloadNewVersionMsgChanged()
    {
        DownloadNewVersionMsg.SetActive(ViewModel.ShowDownloadNewVersionMsg);
    }

    private void OnEnabledChanged()
    {
        // The handler runs on every Enabled notification, and the depth shift below applies only
        // while Enabled is true.
        SelfContainer.SetActive(ViewModel.Enabled);
        if (ViewModel.Enabled)
        {
            int changed = 0;
            // NGUI's AdjustDepth raises the depths of every panel and widget under the view by
            // 1000, which lifts it above other UI. The return value is a bit mask: bit 0x01 means
            // panel depths changed and bit 0x02 means widget depths changed. Only the matching
            // normalisation then runs, compacting depths back to consecutive values while keeping
            // their new order.
            changed |= NGUITools.AdjustDepth(this.View.gameObject, 1000);
            if ((changed & 0x01) != 0)
            {
                NGUITools.NormalizePanelDepths();
            }
            if ((changed & 0x02) != 0)
            {
                NGUITools.NormalizeWidgetDepths();
            }
        }
    }

    private void OnMainToggleClicked(UIButton button)
    {
        var item = this.MainToggles.GetToggleItem(button);
        switch(item.Name)
        {
            case "Profile":
                {
                    // Re-running Init with the stored Parameter reloads the profile side. The
                    // dialog camera is left off while ProgressViewModel reports a download in
                    // progress.
                    ViewModel.Init(ViewModel.Parameter);
                    if (!ViewModel.ProgressViewModel.IsDownloading)
                    {
                        GameController.Instance.TurnOnDialogCamera();
                    }                   
                }
                break;
            case "Portfolio":
                {
                    // When the view model flags it, the portfolio tab unhooks ViewModel.SecondInit
                    // from DynamoDBService.OnProfileChanged, so profile changes no longer re-run
                    // it while this tab is open.
                    if (ViewModel.NeedRemoveProfileChanged)
                    {
                        DynamoDBService.OnProfileChanged -= ViewModel.SecondInit;
                    }
                    ViewModel.ProgressViewModel.HideDownlaodCommand.Execute(null);
                    GameController.Instance.TurnOffDialogCamera();
                    // lastClicked is cleared first because OnPorfolioToggleClicked ignores a click
                    // on the category it last loaded. Without the reset, reopening the tab with
                    // "Dress" already recorded would skip reloading it.
                    this.lastClicked = string.Empty;
                    this.PorfolioTypeToggles.OnClick("Dress");
                }
                break;
            default:
                break;
        }
    }

    private void OnPorfolioToggleClicked(UIButton button)
    {
        // Each case runs the category's view-model command and then passes PorfolioList to
        // PageContainer.Init, so Init reads the list after the command has run. An empty list
        // turns on that category's empty-state container ("NoFashion", "NoBoutique", "NoMakeup" or
        // "NoDaily"), and any other list turns on "HasPorfolio".
        var item = this.PorfolioTypeToggles.GetToggleItem(button);
        // Clicking the already active category does nothing, so the view model command and page
        // reset are not repeated. Opening the portfolio tab clears the last category first.
        if (this.lastClicked == item.Name)
        {
            return;
        }
        switch (item.Name)
        {
            case "Dress":
                {
                    this.ViewModel.PortfolioDressupCommand.Execute(null);
                    this.PageContainer.Init(this.ViewModel.PorfolioList, this.ViewModel.UpdatePortfolioElement);
                    this.PorfolioContainerToggles.SetOn(ViewModel.PorfolioList.Count == 0 ? "NoFashion" : "HasPorfolio");
                    break;
                }
            case "Shop":
                {
                    this.ViewModel.PortfolioBoutiqueCommand.Execute(null);
                    this.PageContainer.Init(this.ViewModel.PorfolioList, this.ViewModel.UpdatePortfolioElement);
                    this.PorfolioContainerToggles.SetOn(ViewModel.PorfolioList.Count == 0 ? "NoBoutique" : "HasPorfolio");
                    break;
                }
            case "Makeup":
                {
                    this.ViewModel.PortfolioMakeupCommand.Execute(null);
                    this.PageContainer.Init(this.ViewModel.PorfolioList, this.ViewModel.UpdatePortfolioElement);
                    this.PorfolioContainerToggles.SetOn(ViewModel.PorfolioList.Count == 0 ? "NoMakeup" : "HasPorfolio");
                    break;
                }
            case "Daily":
                {
                    this.ViewModel.PortfolioDailyCommand.Execute(null);
                    this.PageContainer.Init(this.ViewModel.PorfolioList, this.ViewModel.UpdatePortfolioElement);
                    this.PorfolioContainerToggles.SetOn(ViewModel.PorfolioList.Count == 0 ? "NoDaily" : "HasPorfolio");
                    break;
                }
            default:
                break;
        }
        // Recorded even for an unmatched name, so a repeated click on that name also returns
        // early.
        this.lastClicked = item.Name;

    }

    /// <summary>
    /// Called when PorfolioContainerToggles enables a container. "HasPorfolio" only needs its grid
    /// laid out again for the new elements. The four empty states fill in their label text.
    /// </summary>
    private void OnPorfolioContainerEnabled(ToggleItem toggleItem)
    {
        switch (toggleItem.Name)
        {
            case "HasPorfolio":
                this.HasPorfolioGrid.Reposition();
                break;
            case "NoFashion":
                // For the viewer's own profile, the message depends on whether UserData.UserLevel
                // has reached ContestUnlockLevel. Other users' profiles always get the generic
                // text. The same rule repeats in the three empty-state cases below.
                if (ViewModel.IsMe)
                {
                    toggleItem.Label.text = GameController.Instance.UserDataService.UserData.UserLevel >= GameController.Instance.UserDataService.ContestUnlockLevel ?
                        "No Challenge results yet. Come join in!" :
                        "Challenges will be available from level 9.";
                }
                else
                {
                    toggleItem.Label.text = "No challenge entries yet.";
                }
                break;
            case "NoBoutique":
                if (ViewModel.IsMe)
                {
                    toggleItem.Label.text = GameController.Instance.UserDataService.UserData.UserLevel >= GameController.Instance.UserDataService.ContestUnlockLevel ?
                        "No Challenge results yet. Come join in!" :
                        "Challenges will be available from level 9.";
                }
                else
                {
                    toggleItem.Label.text = "No challenge entries yet.";
                }
                break;
            case "NoMakeup":
                if (ViewModel.IsMe)
                {
                    toggleItem.Label.text = GameController.Instance.UserDataService.UserData.UserLevel >= GameController.Instance.UserDataService.ContestUnlockLevel ?
                        "No Challenge results yet. Come join in!" :
                        "Challenges will be available from level 9.";
                }
                else
                {
                    toggleItem.Label.text = "No challenge entries yet.";
                }
                break;
            case "NoDaily":
                if (ViewModel.IsMe)
                {
                    toggleItem.Label.text = GameController.Instance.UserDataService.UserData.UserLevel >= GameController.Instance.UserDataService.ContestUnlockLevel ?
                        "No Challenge results yet. Come join in!" :
                        "Challenges will be available from level 9.";
                }
                else
                {
                    toggleItem.Label.text = "No challenge entries yet.";
                }
                break;
            default:
                break;
        }
    }

   
    private void OnIsProfileStatusCreatedChanged()
    {
        // repositionNow makes the UITable lay out its children again on its next update, once the
        // status entries exist.
        this.ProfileStatusTable.repositionNow = true;
    }

    private void OnCloseContactPanelButtonChanged(GameObject go)
    {
        ContactInfoPanel.gameObject.SetActive(false);
        // Opening and closing the contact panel also mirror its state into
        // ViewModel.IsContactInfoEnabled, so the view model knows whether the panel is showing.
        this.ViewModel.IsContactInfoEnabled = false;
    }

    private void OnContactPanelButtonChanged(GameObject go)
    {
        ContactInfoPanel.gameObject.SetActive(true);
        this.ViewModel.IsContactInfoEnabled = true;
    }

    private void OnContactEditButtonChanged(GameObject go)
    {
        ContactInput.selectAllTextOnFocus = true;
        ContactInput.isSelected = true;
        // A new list replaces the previous onSubmit handlers, so repeated edit clicks leave just
        // the one handler added below.
        ContactInput.onSubmit = new List<EventDelegate>();
        ContactInput.characterLimit = DynamoDBService.MAX_CONTACT_INFO_LIMIT;
        ContactInput.onValidate = FilterService.RemoveEmoji;
        // Prefilled from DynamoDBService.MyUserProfile rather than ViewModel.UserProfile, so the
        // field starts from the signed-in user's stored contact text.
        ContactInput.value = DynamoDBService.MyUserProfile.contact_info;
        ContactInput.defaultText = "Enter your contact (optional)";
        ContactInput.onSubmit.Add(new EventDelegate(delegate ()
        {
            this.ContactInput.isSelected = false;
            this.ViewModel.EditContactInfoFinishCommand.Execute(ContactInput.value);
            // The label is refreshed from ViewModel.UserProfile after the command runs, so it
            // shows the value as the view model now holds it.
            this.ContactInfoLabel.text = this.ViewModel.UserProfile.contact_info;
        }));
    }

    void OnUserProfileChanged()
    {
        // A null profile leaves every label as it was. Otherwise the picture is cleared first, so
        // a previous picture is not left showing while a new one is fetched.
        if (ViewModel.UserProfile == null)
        {
            return;
        }
        this.ProfilePic.mainTexture = null;
        ContactInfoLabel.text = this.ViewModel.UserProfile.contact_info;
        IDLabel.text = this.ViewModel.UserProfile.user_id;
        this.StatusLabel.text = string.Empty;

        if (this.ViewModel.IsMe)
        {
            // If the Facebook user is known but no picture is cached yet, GetProfilePic is
            // requested, and the picture arrives later through the OnProfilePicChanged event.
            // Otherwise the cached picture, possibly null, is applied at once.
            if (this.ViewModel.FacebookService.Me != null && this.ViewModel.FacebookService.ProfilePic == null)
            {
                this.ViewModel.FacebookService.GetProfilePic();
            }
            else
            {
                this.OnProfilePicChanged(this.ViewModel.FacebookService.ProfilePic);
            }
            ContactPanelButton.gameObject.SetActive(true);
            ContactEditButton.gameObject.SetActive(true);
            ContactDescriptionLabel.gameObject.SetActive(true);
        }
        else
        {
            ContactDescriptionLabel.gameObject.SetActive(false);
            ContactEditButton.gameObject.SetActive(false);
            this.StatusLabel.text = ViewModel.UserProfile.OnlineStatus;
            // For another user, the contact panel button appears only when both profiles share the
            // same club_id. The contact edit button stays hidden for any profile but one's own.
            if (DynamoDBService.MyUserProfile.club_id == ViewModel.UserProfile.club_id)
            {
                ContactPanelButton.gameObject.SetActive(true);
            }
            else
            {
                ContactPanelButton.gameObject.SetActive(false);
            }
            
        }

        UserNameLabel.text = this.ViewModel.UserProfile.user_display_name;
        UserDescriptionLabel.text = this.ViewModel.UserProfile.status_message;
        UserLevelLabel.text = this.ViewModel.UserProfile.user_level;
        YOULabel.gameObject.SetActive(this.ViewModel.IsMe);
        UserNameEditButton.gameObject.SetActive(this.ViewModel.IsMe);
        UserDescriptionEditButton.gameObject.SetActive(this.ViewModel.IsMe);
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Replays the current LoadStatus, so a profile that finished loading before the view
        // appeared still fills its labels and shows the main tabs.
        this.OnLoadStatusChanged(this.ViewModel.LoadStatus);
        this.ContactInfoPanel.gameObject.SetActive(false);

    }
    protected override void OnLoadStatusChanged(LoadingStatus status)
    {
        base.OnLoadStatusChanged(status);
        // Only SUCCESS fills the profile and reveals MainToggles. Other statuses are left to the
        // base class.
        if (status == LoadingStatus.SUCCESS)
        {
            this.OnUserProfileChanged();
            this.MainToggles.gameObject.SetActive(true);
        }
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // The depth update is queued through UIThreadDispatcher instead of being called directly
        // in ViewDidAppear.
        UIThreadDispatcher.Instance.EnqueueOnMainThread(
            () => { this.DownloadProgress.UpdatePanelDepth(); });
    }

    void OnProfilePicChanged(Texture2D tex)
    {
        // The event comes from the shared FacebookService, so a picture is applied and reported
        // through UpdateProfilePicCommand only while this panel shows the viewer's own profile.
        if (ViewModel.IsMe)
        {
            this.ProfilePic.mainTexture = tex;
            this.ViewModel.UpdateProfilePicCommand.Execute(null);
        }
        
    }

    void OnUserNameEditButtonClicked(GameObject go)
    {
        _CurrentEditType = EditType.NAME;
        // The shared Input starts from the text currently shown in the label, with the name length
        // limit and the emoji filter applied.
        this.Input.value = this.UserNameLabel.text;
        this.Input.characterLimit = DynamoDBService.MAX_NAME_LIMIT;
        this.Input.defaultText = "Enter a user name";
        this.Input.onValidate = FilterService.RemoveEmoji;
        StartEdit();
    }

    void OnUserDescriptionEditButtonClicked(GameObject go)
    {
        _CurrentEditType = EditType.DESCRIPTION;
        this.Input.value = this.UserDescriptionLabel.text;
        this.Input.characterLimit = DynamoDBService.MAX_STATUS_MSG_LIMIT;
        this.Input.defaultText = "Enter a status message";
        this.Input.onValidate = FilterService.RemoveEmoji;
        StartEdit();
    }

    void StartEdit()
    {
        // Clearing onSubmit before adding the new delegate leaves exactly one submit handler, even
        // if an earlier edit was never submitted.
        OnEditFinishedDelegate = new EventDelegate(() => {OnEditFinished();});
        Input.selectAllTextOnFocus = true;
        Input.onSubmit.Clear();
        Input.onSubmit.Add(OnEditFinishedDelegate);
        Input.isSelected = true;
    }

    void OnEditFinished()
    {
        // The handler removes itself, so a later submit does nothing until an edit button calls
        // StartEdit again.
        Input.onSubmit.Remove(OnEditFinishedDelegate);
        switch(_CurrentEditType)
        {
            case EditType.NAME:
                ViewModel.EditNameFinishCommand.Execute(Input.value);
                break;
            case EditType.DESCRIPTION:
                ViewModel.EditDescriptionFinishCommand.Execute(Input.value);
                break;
        }
    }

    void OnConnectedFacebookChanged()
    {
        // On the first call both toggles are hidden. After that, only the one shown before needs
        // hiding, so exactly one of the two ends up active.
        if (_CurrentFacebookToggle == null)
        {
            FBConnectedToggle.SetActive(false);
            FBDisconnectedToggle.SetActive(false);
        }
        else
        {
            _CurrentFacebookToggle.SetActive(false);
        }

        if (ViewModel.ConnectedFacebook)
        {
            _CurrentFacebookToggle = FBConnectedToggle;
        }
        else
        {
            _CurrentFacebookToggle = FBDisconnectedToggle;
        }
        _CurrentFacebookToggle.SetActive(true);
    }

    void OnProfileOptionButtonClicked(GameObject go)
    {
        // Tweens are tagged with ProfileOptionEnabler as their id, so a click during an animation
        // kills the running tween without completing it. Its OnComplete therefore does not run.
        if (DOTween.IsTweening(ProfileOptionEnabler))
        {
            DOTween.Kill(ProfileOptionEnabler);
        }


        float scaleTo = 0f;
        // activeSelf decides the direction. An inactive popup is activated at scale 0 and grows to
        // 1 over 0.3 seconds. An active one shrinks to 0 and is deactivated in OnComplete. A click
        // during a shrink finds it still active and starts another shrink from its current scale.
        if (!ProfileOptionEnabler.activeSelf)
        {
            ProfileOptionEnabler.SetActive(true);
            ProfileOptionEnabler.transform.localScale = Vector3.zero;
            scaleTo = 1f;

        }

        ProfileOptionEnabler.transform.DOScale(scaleTo, 0.3f).OnComplete(() =>
        {
            if (scaleTo == 0f)
                ProfileOptionEnabler.SetActive(false);

        }).SetId<Tweener>(ProfileOptionEnabler);
    }

    protected override void Dispose(bool disposing)
    {
        // Removes the account service handler added in ViewDidLoad.
        if (ViewModel != null)
        {
            ViewModel.FacebookService.OnProfilePicChanged -= OnProfilePicChanged;
        }
        base.Dispose(disposing);
    }
}
