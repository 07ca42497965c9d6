/*
 * Connects a contest view model to NGUI widgets and switches the visible panels as the model's
 * state changes. ViewDidLoad first builds one MvvmCross binding set for commands, labels, textures
 * and collection sources. It then registers weak property subscriptions whose handlers
 * (StateChanged, ContestSelected, ResultSelectStateChanged, VotingState and others) read the view
 * model and toggle panels, fill labels and load images. LoadTexture turns raw image bytes from the
 * view model into Texture2D objects, and RemoveTexture destroys them before the next load, so each
 * UITexture holds at most one generated texture. During voting, VotingState and UpdateVotingBar
 * form a loop: each vote result animates the progress bar and then asks the view model for the
 * next pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EvdaFen.Imaging;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.CrossCore.Converters;
using System.ComponentModel;
using DG.Tweening;
using SellaZo.Services;
using System.Linq;
using System.Diagnostics;
using UIKit;
using Debug = UnityEngine.Debug;

[Cirrious.MvvmCross.Unity.Views.MvxUnityView("Views/UI/ContestView")]
public class ContestView : BaseNetworkViewController<ContestViewModel>
{
    /// <summary>
    /// These constants are both the reward type strings the view model reports and the sprite names
    /// that are shown; ChangeCurrentSprite compares a type against them and uses the matching one
    /// as the sprite name.
    /// </summary>
    private const string CoinSprite = "coin";
    private const string GemSprite = "gem";

    /// <summary>
    /// Unity serializes these public fields and they are assigned in the inspector; the handlers
    /// below dereference them without null checks.
    /// </summary>
    [Header("MainMenu")]
    #region MainMenu

    public UIPanel MainMenuPanel;
    public UIWidget EnterRewardContainer;
    public UIWidget VotingRewardContainer;

    public UIButton BtnGlobal;
    public UIButton BtnBack;
    public UIButton BtnInfo;
    public UIButton BtnEnterWebSearch;
    public UIButton BtnVoteRewardWebSearch;
    public UIButton BtnVotingWebSearch;

    public UIButton BtnEnter;
    public UISprite ImageEnterCover;
    public UIButton BtnVote;
    public UISprite ImageVoteCover;
    public UIButton BtnResult;
    public UISprite ImageResultCover;

    public UILabel LabelKeyRemain;

    //Info grid
    public UITexture TextureMoodboard;
    public UILabel LabelDetail;
    public UISprite SpriteAwardIcon;
    public UITexture TextureRewardItemBg;
    public UILabel LabelRewardItemName;

    public UIGrid infoGrid;

    //Entry card helper
    public UILabel LabelScoreEntry;
    public UILabel LabelScoreGood;
    public UILabel LabelScoreGreat;
    public UILabel LabelTopLow;
    public UILabel LabelTopMid;
    public UILabel LabelTopHigh;
    public UILabel LabelTopLowGems;
    public UILabel LabelTopMidGems;
    public UILabel LabelTopHighGems;
    public UISprite ImageRewardEntryCurrent;
    public UILabel LabelRewardEntry;
    public UISprite ImageRewardGoodCurrent;
    public UILabel LabelRewardGood;

    public UILabel LabelViewResultLater;
    public UITexture TextureRewardGreat;
    public GameObject ButtonsAfterSubmittedContainer;
    public UIButton BtnReEntry;
    public UILabel LabelReEnterContestKeyReq;
    public UIButton BtnGo;
    public UIButton BtnVotingNow;

    public UIWidget RewardEnterContainer;
    public UIWidget RewardVotingContainer;

    public UILabel LabelVotingEntryReward;
    public UISprite ImageVotingEntryCurrent;

    public UILabel LabelKeyReward;

    /// <summary>
    /// Filled through an MvxCollectionViewSource created in ViewDidLoad and bound to
    /// MainMenuContestList on the view model.
    /// </summary>
    public UICollectionView MainMenuContestList;

    public UISprite ImageResultCount;
    public UILabel LabelResultCount;

    public UISprite ImageLevelLock;
    public UILabel LabelUnlockLevel;

    public UIScrollView ScrollView;
    public UIGrid LeftPanelGrid;
    public UIGrid Grid;

    /// <summary>
    /// Together with LabelCanEnterCount, this badge shows only while CanEnterCountStr is non-null.
    /// </summary>
    public UISprite ImageCanEnterCount;
    public UILabel LabelCanEnterCount;

    public UILabel LabelEnterContestKeyReq;
    public UISprite KeySprite;


    public UIWidget KeyContainer;
    public UIButton BtnKey;
    public UIButton BtnResetKey;
    public UIPanel InnerView;
    public UIButton ShareBouttiqueBtn;

    /// <summary>
    /// Shown and hidden through an "active" binding to showRequirementPreviewPan, and forced
    /// inactive twice in ViewDidLoad until bindings apply.
    /// </summary>
    public GameObject RequirementPreviewPanel;
    /// <summary>
    /// onInitializeItem is hooked to this wrap content in ViewDidLoad, and SetContentListLength
    /// sets its maxIndex from the view model's ContentLength.
    /// </summary>
    public UIWrapGridContent WrapContent;
    #endregion

    [Header("ViewEntry")]

    public UIButton BtnViewEntry;
    public GameObject LandScapeEntryView;
    public UILabel LandScapeEntryViewContestName;
    public UITexture LandScapeEntryViewTexture;
    public UIButton LandScapeEntryViewCloseBtn;
    public UISprite LandScapeImageContestType;
    public GameObject PortraitEntryView;
    public UILabel PortraitEntryViewContestName;
    public UITexture PortraitEntryViewTexture;
    public UIButton PortraitEntryViewCloseBtn;
    public UISprite PortraitImageContestType;

    [Header("NotEnoughKeysAlert")]
    #region NotEnoughKeysAlert
    public GameObject NotEnoughKeysAlert;
    public UIButton BtnCloseNotEnoughKeysAlert;
    public UIButton BtnVoteInNotEnoughKeysAlert;
    public UIButton BtnBuyKeys;
    public UILabel LabelNotEnoughKeys;
    public UILabel LabelGemNeededForKeys;
    #endregion

    [Header("Voting")]
    #region Voting
    public UILabel LabelVotingContestDetail;
    public UILabel LabelContestRewardHeader;
    public UIPanel VotingPanel;
    public UITexture TextureVot1;
    public UITexture TextureVot2;
    public UITexture TextureBoutiqueVot1;
    public UITexture TextureBoutiqueVot2;
    /// <summary>
    /// Loading indicators for the two vote images; the raw-data handlers show each one while its
    /// byte array is null.
    /// </summary>
    public GameObject Vot1Loading;
    public GameObject Vot2Loading;
    public UIButton BtnVote1;
    public UIButton BtnVote2;
    public UIButton BtnSkipVote;
    /// <summary>
    /// Width is kept proportional to ImageVoteProcessBarBg.width by UpdateVotingBar, scaled by
    /// VotedCount over MaxVotedCount.
    /// </summary>
    public UISprite ImageVoteProcessBar;
    public UISprite ImageVoteProcessBarBg;
    public UILabel LabelVote1Result;
    public UILabel LabelVote2Result;
    public UISprite ImageVote1ScoreBg;
    public UISprite ImageVote2ScoreBg;
    public UILabel LabelVotingTitle;
    // Vote Reward
    public UIWidget VoteRewardContainer;
    public GameObject RewardHeader;
    public GameObject RewardBg;
    public UILabel LabelVoteRewardCoin;
    public UILabel LabelVoteRewardKey;
    public UIButton BtnVoteRewardOk;
    public UISprite ImageVotingBg;
    /// <summary>
    /// Fallback image that LoadTexture assigns when decoding fails; RemoveTexture never destroys it
    /// because it is a shared asset and not a texture this view created.
    /// </summary>
    public Texture MissingImagePlaceHolder;
    public UISprite ImageFinalRound;
    public UILabel LabelEarlyVoting;
    #endregion Voting

    [Header("Result")]
    #region Result
    public UIPanel ResultPanel;
    public UIButton BtnAll;
    public UISprite ImageAllCover;
    public UIButton BtnJoined;
    public UISprite ImageJoinedCover;
    public UIButton BtnResultBack;
    public UILabel LabelCollect;
    public UISprite ImageCollect;
    // Fashion contest
    public UIWidget FashionResultContainer;
    public UIWidget BoutiqueResultContainer;
    public UIButton BtnFashionSaveToDevice;
    public UIButton BtnFashionSaveToFacebook;
    public UIButton BtnFashionSaveToTwitter;
    public UIButton BtnFashionSaveToPinterest;
    public UIButton BtnFashionSaveToInstagram;
    public UILabel LabelFashionScore;
    public UITexture TextureFashion;
    public UILabel LabelFashionRewardEntry;
    public UISprite ImageFashionRewardEntryCurrent;
    public UILabel LabelFashionRewardGood;
    public UISprite ImageFashionRewardGoodCurrent;
    public UITexture TextureFashionRewardGreat;    
    public UIButton BtnFashionCollect;
    public UIButton BtnFashionWinner;
    public UILabel LabelFashionTop;
    public UIButton BtnBoutiqueSaveToDevice;
    public UIButton BtnBoutiqueSaveToFacebook;
    public UIButton BtnBoutiqueSaveToTwitter;
    public UIButton BtnBoutiqueSaveToPinterest;
    public UIButton BtnBoutiqueSaveToInstagram;
    public UILabel LabelBoutiqueScore;
    public UITexture TextureBoutique;
    public UILabel LabelBoutiqueRewardEntry;
    public UISprite ImageBoutiqueRewardEntryCurrent;
    public UILabel LabelBoutiqueRewardGood;
    public UISprite ImageBoutiqueRewardGoodCurrent;
    public UITexture TextureBoutiqueRewardGreat;
    public UIButton BtnBoutiqueCollect;
    public UIButton BtnBoutiqueWinner;
    public UILabel LabelBoutiqueTop;
    public UICollectionView ResultContestList;
    public UIButton BtnTopTenSaveToDevice;
    public UIButton BtnTopTenSaveToFacebook;
    public UIButton BtnTopTenSaveToTwitter;
    public UIButton BtnTopTenSaveToPinterest;
    public UIButton BtnTopTenSaveToInstagram;

    public UIWidget TextureContainer;
    public UIWidget TopTenContainer;
    public UIButton BtnTopTenLeft;
    public UIButton BtnTopTenRight;
    /// <summary>
    /// Moved, resized and re-anchored by ResizeContestTopTen so that it fills the fashion or
    /// boutique area, depending on the contest type.
    /// </summary>
    public UITexture TextureTopTen;
    public UIWidget TopTenFashionTextureArea;
    public UIWidget TopTenBoutiqueTextureArea;
    public UILabel LabelTopTenRanking;


    public UIButton BtnBoutiquePreview;
    public UIButton BtnFashionPreview;
    public UIButton BtnTopTenPreview;
    public UIButton BtnTopTenYourEntry;

    public UIPanel PreviewPanel;
    public UITexture TextureResultPreview;
    public UIButton BtnSwitchOffPreview;
    public UISprite ImagePreviewBg;

    /// <summary>
    /// Reset by _resetScrollInResult and moved by _resultContentScrollTo; it scrolls the
    /// ResultContestList rows.
    /// </summary>
    public UIScrollView ResultTabScrollView;
    public UIGrid ResultTabGrid;

    public UIButton BtnTopTenShowMeta;
    public UILabel LabelMeta;
    public UIButton BtnJoinedShowMeta;
    #endregion

    public UIButton BtnBuyWinnerItems;
    public UITable BtnBuyWinnerItemGrid;
    public UILabel UserName;
    public UITable BottomLeftTable;

    [Header("Loading")]
    #region Loading
    public UIPanel ContestLoadingPanel;
    public UILabel LabelLoading;
    public UISprite ImageLoading;
    public UIButton BtnCancelLoading;
    #endregion

    [Header("Requirement preview panel")]
    #region Requirement preview panel
    public UIGrid PreviewPanelGrid;
    public UIButton PreviewPanelCloseButton;
    public UISprite PreviewPanelImageWindow;
    public UICollectionView previewRequirement;
    public UISprite PreviewRequirementImageWindow;
    public UILabel voteDescriptionLabel;
    #endregion

    [Header("Snapshot boutique")]
    #region Snapshot boutique
    public UIPanel SnapshotBoutiquePanel;
    public UIButton BtnSnapshotBack;
    public UIButton BtnSnap;
    public UIButton BtnSubmit;
    public UISprite ImageBg;
    public UILabel LabelReqKey;
    public UITexture TexturePreview;
    public UILabel LabelSnapshotTitle;
    public UIPanel SnapshotPanel;
    public UIPanel SnapshotResultPanel;
    public UIButton BtnSnapshotCancel;
    public UIWidget FrameContainer;
    public UIPanel SubmitYesNoPanel;
    public UIButton BtnSubmitYes;
    public UIButton BtnSubmitNo;
    public UILabel LabelSubmitMessage;
    public UIButton BtnGoToDecorate;
    /// <summary>
    /// Placeholders that replace the reward textures when the view model gives no texture name;
    /// ViewDidLoad drives the main menu one through an IsNull converter and the result ones through
    /// their own flags.
    /// </summary>
    public UISprite ImageHiddenMainMenuRewardGreatTexture;
    public UISprite ImageHiddenBoutiqueRewardGreatTexture;
    public UISprite ImageHiddenFashionRewardGreatTexture;
    #endregion

    [Header("Cheat")]
    #region Cheat
    public UIButton BtnCheatShowAllContestInMain;
    public UIButton BtnCheatAllContestInResult;
    public UIButton BtnCheatSnapshot;
    public UIButton BtnCheatShowFashionContestInMain;
    public UIButton BtnCheatShowBoutiqueContestInMain;
    public UIButton BtnCheatShowFashionContestInResult;
    public UIButton BtnCheatShowBoutiqueContestInResult;
    #endregion Cheat

    /// <summary>
    /// Sized and placed in ViewDidAppear from BoutiqueSnapshotRect after conversion from screen
    /// pixels to UIRoot units.
    /// </summary>
    public UIWidget SnapshotArea;

    [Header("Vote Theme Reminder")]
    #region
    public UIWidget VoteThemeReminderContainer;
    public UISprite ImageVoteThemeReminderWindowBg;
    public UITexture TextureVoteThemeMoodboard;
    public UILabel LabelVoteTheme;
    public UILabel LabelVoteReminderTitle;
    public UISprite ImageFinalRoundReminder;
    #endregion

    [Header("Global Groups")]
    #region Global Group Panel
    public UIPanel GlobalGroupsPanel;
    public UIButton BtnGlobalPanelClose;
    public UICollectionView GlobalGroupCollectionView;

    #endregion

    /// <summary>
    /// On every state change StateChanged sets topAnchor.absolute to -50 on each of these
    /// containers, so edits in the inspector to that offset are overwritten.
    /// </summary>
    public UIWidget[] UIContainers;


    /// <summary>
    /// This view always reports false; the value is consumed by the base view controller.
    /// </summary>
    public override bool CanRegisterClubPanel
    {
        get
        {
            return false;
        }
    }

    public void OnGUI()
    {
    }

    // Use this for initialization
    protected override void ViewDidLoad() {
        // base.ViewDidLoad runs before the null check. With no ViewModel the view returns here
        // with no bindings and no subscriptions, so none of the handlers below can fire.
        base.ViewDidLoad();

        if (ViewModel == null)
        {
            return;
        }

        // All declarative bindings are gathered in this one set, and none of them take effect
        // until set.Apply() further down.
        var set = this.CreateBindingSet<ContestView, ContestViewModel>();

        // Each UICollectionView gets its own MvxCollectionViewSource, assigned as Source before it
        // is bound, so list items are created from the bound view-model collection.
        MvxCollectionViewSource mainMenuContestSource = new MvxCollectionViewSource(MainMenuContestList);
        MainMenuContestList.Source = mainMenuContestSource;
        set.Bind(mainMenuContestSource).To(vm => vm.MainMenuContestList);

        MvxCollectionViewSource resultContestSource = new MvxCollectionViewSource(ResultContestList);
        ResultContestList.Source = resultContestSource;
        set.Bind(resultContestSource).To(vm => vm.ResultContestList);

        set.Bind(BtnEnter).To(vm => vm.EnterCommand);
        set.Bind(BtnVote).To(vm => vm.VoteCommand);
        set.Bind(BtnResult).To(vm => vm.ResultCommand);
        set.Bind(ShareBouttiqueBtn).To(vm => vm.SnapshotSnapCommand);
        set.Bind(BtnBack).To(vm => vm.BackCommand);
        set.Bind(BtnCancelLoading).To(vm => vm.CancelLoadingCommand);
        set.Bind(BtnGlobal).To(vm => vm.ShowGlobalGroupsCommand);
        set.Bind(BtnGlobalPanelClose).To(vm => vm.CloseGlobalGroupsCommand);
        // An "active" binding calls SetActive with the bound bool, so the global groups panel
        // appears exactly while ShowGlobalPanel is true.
        set.Bind(GlobalGroupsPanel.gameObject).For("active").To(vm => vm.ShowGlobalPanel);

        MvxCollectionViewSource globalGroupSource = new MvxCollectionViewSource(GlobalGroupCollectionView);
        GlobalGroupCollectionView.Source = globalGroupSource;
        set.Bind(globalGroupSource).To(vm => vm.GlobalGroupList);

        set.Bind(BtnViewEntry).To(vm => vm.ShowViewEntryCommand);
        set.Bind(LandScapeEntryViewContestName).To(vm => vm.ViewEntryContestTitle);
        set.Bind(PortraitEntryViewContestName).To(vm => vm.ViewEntryContestTitle);
        set.Bind(LandScapeEntryView).For("active").To(vm => vm.ShowLandScapeEntryView);
        set.Bind(PortraitEntryView).For("active").To(vm => vm.ShowPortraitEntryView);

        set.Bind(LandScapeEntryViewCloseBtn).To(vm => vm.CloseLandScapeEntryViewCommand);
        set.Bind(PortraitEntryViewCloseBtn).To(vm => vm.ClosePortraitEntryViewCommand);

        // The entry texture goes to a handler instead of a binding because
        // OnViewEntryTextureChanged picks either the landscape or the portrait texture.
        // WeakSubscribe avoids a strong reference from the view model to this view, and
        // AddDisposable keeps the subscription tied to the view's lifetime.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ViewEntryTexture, OnViewEntryTextureChanged));

        // The close button here and BtnInfo below both invoke the same ShowRequirementPreviewPanel
        // command, while the panel's visibility follows the showRequirementPreviewPan property.
        set.Bind(PreviewPanelCloseButton).To(vm => vm.ShowRequirementPreviewPanel);
        set.Bind(RequirementPreviewPanel.gameObject).For("active").To(vm => vm.showRequirementPreviewPan);
        // The panel is forced inactive right away because the queued binding does nothing until
        // set.Apply() runs.
        RequirementPreviewPanel.gameObject.SetActive(false);
        // The requirement list gets its own collection source bound to the view model's
        // Collection; ContestSelected later sizes the window from this list's child count.
        MvxCollectionViewSource collectionView_requirement = new MvxCollectionViewSource(previewRequirement);
        previewRequirement.Source = collectionView_requirement;

        set.Bind(collectionView_requirement).To(vm => vm.Collection);
        set.Bind(NotEnoughKeysAlert).For("active").To(vm => vm.ShowNotEnoughKeysAlert);
        set.Bind(BtnCloseNotEnoughKeysAlert).To(vm => vm.CloseNotEnoughKeysCommand);
        set.Bind(BtnVoteInNotEnoughKeysAlert).To(vm => vm.VoteInNotEnoughKeysCommand);
        set.Bind(BtnBuyKeys).To(vm => vm.BuyKeysAndCloseNotEnoughKeysCommand);
        set.Bind(LabelGemNeededForKeys).To(vm => vm.GemNeedForKeysMessage);
        set.Bind(LabelNotEnoughKeys).To(vm => vm.NotEnoughKeysMessage);

        set.Bind(BtnInfo).To(vm => vm.ShowRequirementPreviewPanel);
        set.Bind(BtnEnterWebSearch).To(vm => vm.EnterShowWebSearch);
        set.Bind(BtnVoteRewardWebSearch).To(vm => vm.VoteRewardShowWebSearch);
        set.Bind(BtnVotingWebSearch).To(vm => vm.VoteShowWebSearch);
        // The same MoodboardTextureName feeds TextureVoteThemeMoodboard near the end of the set,
        // so both moodboards always show the same image.
        set.Bind(TextureMoodboard).To(vm => vm.MoodboardTextureName);
        set.Bind(TextureRewardGreat).To(vm => vm.MainMenuRewardGreatTextureName);
        // The IsNull and NotNull converters on one property make exactly one of the pair active: a
        // null texture name shows the placeholder sprite, and any other value shows the reward
        // texture.
        set.Bind(ImageHiddenMainMenuRewardGreatTexture.gameObject).For("active").To(vm => vm.MainMenuRewardGreatTextureName).WithConversion(Converters.IsNull, null);
        set.Bind(TextureRewardGreat.gameObject).For("active").To(vm => vm.MainMenuRewardGreatTextureName).WithConversion(Converters.NotNull, null);
        // Hidden until Apply evaluates the converter, so the placeholder does not flash before the
        // bindings run.
        ImageHiddenMainMenuRewardGreatTexture.gameObject.SetActive(false);

        // BtnGo and BtnReEntry run the same EnterContestCommand; ContestSelected decides which is
        // visible from the contest state (first-time entry versus already submitted).
        set.Bind(BtnGo).To(vm => vm.EnterContestCommand);
        set.Bind(BtnReEntry).To(vm => vm.EnterContestCommand);
        set.Bind(BtnVotingNow).To(vm => vm.BeginVoteCommand);
        set.Bind(LabelKeyRemain).To(vm => vm.KeyRemain);
        set.Bind(BtnKey).To(vm => vm.BtnKeyCommand);
        set.Bind(BtnResetKey).To(vm => vm.ResetKeyCommand);


        // ResultCountStr drives both visibility and text for the two result badges; a null string
        // hides both sprites.
        set.Bind(ImageResultCount.gameObject).For("active").To(vm => vm.ResultCountStr).WithConversion(Converters.NotNull, null);
        set.Bind(LabelResultCount).To(vm => vm.ResultCountStr);
        set.Bind(ImageCollect.gameObject).For("active").To(vm => vm.ResultCountStr).WithConversion(Converters.NotNull, null);
        set.Bind(LabelCollect).To(vm => vm.ResultCountStr);

        set.Bind(ImageCanEnterCount.gameObject).For("active").To(vm => vm.CanEnterCountStr).WithConversion(Converters.NotNull, null);
        set.Bind(LabelCanEnterCount).To(vm => vm.CanEnterCountStr);

        set.Bind(BtnVote1).To(vm => vm.Vot1Command);
        set.Bind(BtnVote2).To(vm => vm.Vot2Command);
        set.Bind(BtnSkipVote).To(vm => vm.SkipVoteCommand);
        // SaveToCommand receives the target as an integer: 0 for the device button and 1 to 4 for
        // the other share buttons. The same numbering is repeated for the fashion, boutique and
        // top-ten panels, so one command serves all fifteen buttons.
        set.Bind(BtnFashionSaveToDevice).To(vm => vm.SaveToCommand).CommandParameter(0);
        set.Bind(BtnFashionSaveToFacebook).To(vm => vm.SaveToCommand).CommandParameter(1);
        set.Bind(BtnFashionSaveToTwitter).To(vm => vm.SaveToCommand).CommandParameter(2);
        set.Bind(BtnFashionSaveToPinterest).To(vm => vm.SaveToCommand).CommandParameter(3);
        set.Bind(BtnFashionSaveToInstagram).To(vm => vm.SaveToCommand).CommandParameter(4);
        set.Bind(BtnBoutiqueSaveToDevice).To(vm => vm.SaveToCommand).CommandParameter(0);
        set.Bind(BtnBoutiqueSaveToFacebook).To(vm => vm.SaveToCommand).CommandParameter(1);
        set.Bind(BtnBoutiqueSaveToTwitter).To(vm => vm.SaveToCommand).CommandParameter(2);
        set.Bind(BtnBoutiqueSaveToPinterest).To(vm => vm.SaveToCommand).CommandParameter(3);
        set.Bind(BtnBoutiqueSaveToInstagram).To(vm => vm.SaveToCommand).CommandParameter(4);
        set.Bind(BtnTopTenSaveToDevice).To(vm => vm.SaveToCommand).CommandParameter(0);
        set.Bind(BtnTopTenSaveToFacebook).To(vm => vm.SaveToCommand).CommandParameter(1);
        set.Bind(BtnTopTenSaveToTwitter).To(vm => vm.SaveToCommand).CommandParameter(2);
        set.Bind(BtnTopTenSaveToPinterest).To(vm => vm.SaveToCommand).CommandParameter(3);
        set.Bind(BtnTopTenSaveToInstagram).To(vm => vm.SaveToCommand).CommandParameter(4);
        set.Bind(BtnTopTenLeft).To(vm => vm.TopLeftCommand);
        set.Bind(BtnTopTenRight).To(vm => vm.TopRightCommand);
        // The fashion and boutique collect and winner buttons share commands; only one result
        // container is active at a time, chosen in ResultSelectStateChanged.
        set.Bind(BtnFashionCollect).To(vm => vm.CollectCommand);
        set.Bind(BtnBoutiqueCollect).To(vm => vm.CollectCommand);
        set.Bind(BtnFashionWinner).To(vm => vm.WinnerCommand);
        set.Bind(BtnBoutiqueWinner).To(vm => vm.WinnerCommand);
        set.Bind(BtnSnapshotBack).To(vm => vm.SnapshotBackCommand);
        set.Bind(BtnSnap).To(vm => vm.SnapCommand);
        set.Bind(BtnSubmit).To(vm => vm.SubmitCommand);
        set.Bind(BtnSnapshotCancel).To(vm => vm.SnapCancelCommand);

        set.Bind(BtnAll).To(vm => vm.AllResultCommand);
        set.Bind(BtnJoined).To(vm => vm.JoinedResultCommand);
        set.Bind(BtnResultBack).To(vm => vm.BackFromResultCommand);

        set.Bind(TextureFashionRewardGreat).To(vm => vm.ResultFashionRewardGreatTextureName);
        set.Bind(TextureBoutiqueRewardGreat).To(vm => vm.ResultBoutiqueRewardGreatTextureName);
        set.Bind(TextureFashionRewardGreat.gameObject).For("active").To(vm => vm.ResultFashionRewardGreatTextureName).WithConversion(Converters.NotNull, null);
        set.Bind(TextureBoutiqueRewardGreat.gameObject).For("active").To(vm => vm.ResultBoutiqueRewardGreatTextureName).WithConversion(Converters.NotNull, null);
        set.Bind(ImageHiddenFashionRewardGreatTexture.gameObject).For("active").To(vm => vm.ShowResultFashionRewardGreatTextureNamePlaceholder);
        set.Bind(ImageHiddenBoutiqueRewardGreatTexture.gameObject).For("active").To(vm => vm.ShowResultBoutiqueRewardGreatTexturePlaceholder);
        set.Bind(BtnBoutiquePreview).To(vm => vm.SwitchOnPreviewCommand);
        set.Bind(BtnFashionPreview).To(vm => vm.SwitchOnPreviewCommand);
        set.Bind(BtnTopTenPreview).To(vm => vm.SwitchOnPreviewCommand);
        set.Bind(BtnTopTenShowMeta).To(vm => vm.ShowMetaCommand);
        set.Bind(BtnSwitchOffPreview).To(vm => vm.SwitchOffPreviewCommand);
        set.Bind(BtnGoToDecorate).To(vm => vm.GoToDecorateCommand);
        set.Bind(BtnVoteRewardOk).To(vm => vm.VoteRewardOkCommand);
        set.Bind(BtnTopTenYourEntry).To(vm => vm.YourEntryCommand);
        // The "your entry" shortcut in the top-ten view is visible only while
        // IsJoinedContestInTopTen is true.
        set.Bind(BtnTopTenYourEntry.gameObject).For("active").To(vm => vm.IsJoinedContestInTopTen);

        set.Bind(BtnBuyWinnerItems).To(vm => vm.ShowWinnerItemsPanelCommand);

        // This uses a subscription and not an "active" binding because the handler must also make
        // the surrounding table reposition after the button appears or disappears.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowBuyWinnerItemsButton, IsShowBuyWinnerItemsButtonChanged));

        // CheatCommand is told which button was pressed by a parameter from 0 to 6; StateChanged
        // shows these buttons only when the user data's IsCheating flag is set.
        set.Bind(BtnCheatShowAllContestInMain).To(vm => vm.CheatCommand).CommandParameter(0);
        set.Bind(BtnCheatAllContestInResult).To(vm => vm.CheatCommand).CommandParameter(1);
        set.Bind(BtnCheatSnapshot).To(vm => vm.CheatCommand).CommandParameter(2);
        set.Bind(BtnCheatShowFashionContestInMain).To(vm => vm.CheatCommand).CommandParameter(3);
        set.Bind(BtnCheatShowBoutiqueContestInMain).To(vm => vm.CheatCommand).CommandParameter(4);
        set.Bind(BtnCheatShowFashionContestInResult).To(vm => vm.CheatCommand).CommandParameter(5);
        set.Bind(BtnCheatShowBoutiqueContestInResult).To(vm => vm.CheatCommand).CommandParameter(6);

        // TriggerContentChanged and TriggerResultContentChanged are used only as signals: any
        // change resets the matching scroll view, whatever the value.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerContentChanged, _resetScroll));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerResultContentChanged, _resetScrollInResult));
        set.Bind(TextureVoteThemeMoodboard).To(vm => vm.MoodboardTextureName);
        // Apply activates every binding queued above and pushes the current view-model values into
        // the widgets.
        set.Apply();

        // Each handler below runs when the view model raises PropertyChanged for the named
        // property, and reads the current values from ViewModel instead of from the event
        // arguments.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.RewardBgTextureName, RewardBgTextureNameChanged));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.MainTag, this.MainMenuTagChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.StateChange, this.StateChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ContestSelected, this.ContestSelected));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SnapshotTex, this.TakenSnapshot));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.VoteIndex, this.VotingState));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ResultNowTag, this.ResultTagChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ResultSelectState, this.ResultSelectStateChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowSubmitConfirm, this.ShowSubmitConrfirmPanel));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ViewEntryContestTitle, this.UpdateContestImageType));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.PreviewInResult, this.PreviewInResult));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowMetaInResult, this.ShowMetaInResult));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.MetaStr, this.ChangeMeta));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowVoteReward, this.ShowVoteReward));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateEnterButtonTimerText, this.UpdateEnterButtonTimerText));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerResultContentScrollToIndex, this.ResultContentScrollTo));
        // GotoIndexChanged takes no parameters, so a lambda adapts it to the event handler
        // signature; the same pattern is used for ContentLength and showRequirementPreviewPan.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.GotoIndex, (s, e) => GotoIndexChanged()));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.showRequirementPreviewPan, (s, e) => UpdateGridPosition()));

        // Every major panel starts hidden; StateChanged later activates only the one that matches
        // ViewModel.State.
        this.MainMenuPanel.gameObject.SetActive(false);

        this.VotingPanel.gameObject.SetActive(false);
        this.ResultPanel.gameObject.SetActive(false);
        this.PreviewPanel.gameObject.SetActive(false);
        this.ImageResultCover.gameObject.SetActive(false);
        this.VoteRewardContainer.gameObject.SetActive(false);
        
        this.RequirementPreviewPanel.gameObject.SetActive(false);
        // The vote progress bar starts at the full width of its background; UpdateVotingBar sets
        // the real proportion when voting begins.
        this.ImageVoteProcessBar.width = this.ImageVoteProcessBarBg.width;
        // Only the save-to-device buttons (parameter 0) are left visible in the three result
        // panels; the other four share targets start hidden.
        this.BtnFashionSaveToFacebook.gameObject.SetActive(false);
        this.BtnFashionSaveToTwitter.gameObject.SetActive(false);
        this.BtnFashionSaveToPinterest.gameObject.SetActive(false);
        this.BtnFashionSaveToInstagram.gameObject.SetActive(false);
        this.BtnBoutiqueSaveToFacebook.gameObject.SetActive(false);
        this.BtnBoutiqueSaveToTwitter.gameObject.SetActive(false);
        this.BtnBoutiqueSaveToPinterest.gameObject.SetActive(false);
        this.BtnBoutiqueSaveToInstagram.gameObject.SetActive(false);
        this.BtnTopTenSaveToFacebook.gameObject.SetActive(false);
        this.BtnTopTenSaveToTwitter.gameObject.SetActive(false);
        this.BtnTopTenSaveToPinterest.gameObject.SetActive(false);
        this.BtnTopTenSaveToInstagram.gameObject.SetActive(false);

        //BoutiqueShareBtn
        this.ShareBouttiqueBtn.gameObject.SetActive(ViewModel.VersionController.ShareBoutiqueEnabled);

        // Any change in ContentLength resizes the wrap content through SetContentListLength.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ContentLength, (s, e) => SetContentListLength()));

        // NGUI's wrap content calls this delegate whenever it reuses a child for a new data index;
        // onInitializeItem forwards both indexes to the view model.
        WrapContent.onInitializeItem = onInitializeItem;

        // The screen ratio picks the info grid's column offset: at 1.7 or above the cell width
        // becomes -240, from 1.5 up to 1.7 the inspector value is kept, and below 1.5 it becomes
        // -350. For example, a ratio of 1.6 leaves the grid unchanged.
        float ratio = GameController.Instance.getScreenRatio();
        if (ratio >= 1.7f) {
            infoGrid.cellWidth = -240;
        }
        else if (ratio >= 1.5f)
        {
        }
        else {
            infoGrid.cellWidth = -350;
        }

        // Both vote loading indicators start hidden; they appear only when a vote image's raw data
        // is reported as null.
        Vot1Loading.SetActive(false);
        Vot2Loading.SetActive(false);
        // Called once by hand so the button matches the view model's initial value, since the
        // subscription above reacts only to later changes.
        IsShowBuyWinnerItemsButtonChanged(null, null);
    }

    /// <summary>
    /// Activates the buy-winner-items button from the view model and sets repositionNow, so the
    /// table re-lays its children on its next update and closes or opens the gap.
    /// </summary>
    private void IsShowBuyWinnerItemsButtonChanged(object sender, PropertyChangedEventArgs e)
    {
        BtnBuyWinnerItems.gameObject.SetActive(ViewModel.IsShowBuyWinnerItemsButton);
        BtnBuyWinnerItemGrid.repositionNow = true;
    }

    /// <summary>
    /// Loads the reward background by name from a Resources folder. A null or empty name leaves the
    /// previous texture in place, while a name with no matching asset makes Resources.Load return
    /// null, which clears the texture.
    /// </summary>
    void RewardBgTextureNameChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!String.IsNullOrEmpty(ViewModel.RewardBgTextureName))
        {
            TextureRewardItemBg.mainTexture = (Texture2D)Resources.Load(ViewModel.RewardBgTextureName, typeof(Texture2D));
        }
    }

    /// <summary>
    /// wrapIndex is the reused child's slot and realIndex the data position it now shows; the call
    /// is skipped while the view has no ViewModel.
    /// </summary>
    void onInitializeItem (GameObject go, int wrapIndex, int realIndex) {
        if(ViewModel != null)
            ViewModel.OnInitItem(wrapIndex, realIndex);
    }

    /// <summary>
    /// The reward background reference is cleared before UnloadUnusedAssets, so that texture counts
    /// as unused and can be released when the view is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        TextureRewardItemBg.mainTexture = null;
        Resources.UnloadUnusedAssets();
        base.OnDestroy();
    }

    /// <summary>
    /// Sorts the children by their current scroll position before changing maxIndex, so that
    /// existing items keep their order when the list length changes.
    /// </summary>
    void SetContentListLength ()
    {
        WrapContent.SortBasedOnScrollMovement();
        WrapContent.maxIndex = ViewModel.ContentLength;
    }

    /// <summary>
    /// The grid is repositioned only when the requirement panel opens, since laying out a hidden
    /// grid would have no visible effect.
    /// </summary>
    void UpdateGridPosition() {
        if (ViewModel.showRequirementPreviewPan)
        {
            PreviewPanelGrid.Reposition();
        }
    }

    /// <summary>
    /// Springs the left panel's scroll view to y = cellHeight × GotoIndex − 25 − centeringPoint
    /// over strength 3. With cellHeight 100: index 0 gives 0 − 25 − 0 = −25, and index 3 gives 300
    /// − 25 − 50 = 225. The extra 50 applies only when the index is not the first.
    /// </summary>
    private void GotoIndexChanged() {
        int centeringPoint;
        if(ViewModel.GotoIndex == 0)
            centeringPoint = 0;
        else
            centeringPoint = 50;
        SpringPanel.Begin(ScrollView.gameObject, new Vector3(ScrollView.transform.localPosition.x, (LeftPanelGrid.cellHeight * ViewModel.GotoIndex) - 25f - centeringPoint,
        ScrollView.transform.localPosition.z), 3f);
    }

    /// <summary>
    /// Converts the view model's snapshot rectangle from screen pixels into UIRoot units and places
    /// SnapshotArea there. Example: activeHeight 1536 and Screen.height 768 give a ratio of 2; a
    /// rect with xMin 10, yMin 20, width 100 and height 50 becomes w 200, h 100, x 20 and y = 768 −
    /// 40 − 100 = 628; the local y is 768 − (100 + 628) = 40.
    /// </summary>
    public override void ViewDidAppear(bool animated)
    {
        Rect rect = ViewModel.BoutiqueSnapshotRect;
        UIRoot r = NGUITools.FindInParents<UIRoot>(gameObject);
        float zoomInRatio = (float)r.activeHeight / (float) Screen.height;
        float w = rect.width;
        float h = rect.height;
        w *= zoomInRatio;
        h *= zoomInRatio;

        float x = rect.xMin * zoomInRatio;
        float y = ((float)Screen.height - rect.yMin * zoomInRatio - h);

        SnapshotArea.SetRect(x, y, w, h);
        SnapshotArea.transform.localPosition = new Vector3(0, Screen.height - (h + y));

        base.ViewDidAppear(animated);
    }

    /// <summary>
    /// The vote reward overlay replaces the voting background, so the two are always toggled in
    /// opposite directions. Labels are filled only when the overlay is shown, and the key amount
    /// only appears when ShowVoteKeyReward is set.
    /// </summary>
    public void ShowVoteReward(object sender, PropertyChangedEventArgs e)
    {
        VoteRewardContainer.gameObject.SetActive(ViewModel.ShowVoteReward);
        ImageVotingBg.gameObject.SetActive(!ViewModel.ShowVoteReward);

        if (ViewModel.ShowVoteReward)
        {
            LabelVoteRewardCoin.text = ViewModel.FinalVotingRewardCoin.ToString();
            LabelVoteRewardKey.text = ViewModel.VoteRewardKey.ToString();
            LabelVoteRewardKey.gameObject.SetActive(ViewModel.ShowVoteKeyReward);
        }
    }    

    /// <summary>
    /// The preview reuses the texture already shown in the result panel: the top-ten image for the
    /// All tab, otherwise the fashion or boutique image for the contest type. Because it is shared,
    /// closing the preview only clears the reference and never destroys the texture.
    /// </summary>
    public void PreviewInResult(object sender, PropertyChangedEventArgs e)
    {
        PreviewPanel.gameObject.SetActive(ViewModel.PreviewInResult);
        if (ViewModel.PreviewInResult)
        {
            if (ViewModel.ResultNowTag == ContestViewModel.ResultTag.All)
            {
                TextureResultPreview.mainTexture = TextureTopTen.mainTexture;
            }
            else if (ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
            {
                TextureResultPreview.mainTexture = TextureFashion.mainTexture;
            }
            else if (ViewModel.IsBoutiqueContest)
            {
                TextureResultPreview.mainTexture = TextureBoutique.mainTexture;
            }

            // Fashion-style previews fit by height: height = min(FashionSnapshotSize.y, background
            // height), and width keeps the aspect ratio. Example: a 600×800 snapshot with a
            // 700-high background gives 525×700.
            if(ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
            {
                float height = ContestService.FashionSnapshotSize.y;
                if (height > ImagePreviewBg.height)
                {
                    height = ImagePreviewBg.height;
                }
                float width = height * ContestService.FashionSnapshotSize.x / ContestService.FashionSnapshotSize.y;

                TextureResultPreview.height = (int)height;
                TextureResultPreview.width = (int)width;
            }
            else if(ViewModel.IsBoutiqueContest)
            {
                // Boutique previews fit by width to 90% of the background. Example: a 1000×500
                // snapshot with an 800-wide background gives width 720 and height 720 × 500 / 1000
                // = 360.
                float width = ContestService.BoutiqueSnapshotSize.x;
                if(width > ImagePreviewBg.width * 0.9f)
                {
                    width = ImagePreviewBg.width * 0.9f;
                }
                float height = width * ContestService.BoutiqueSnapshotSize.y / ContestService.BoutiqueSnapshotSize.x;

                TextureResultPreview.height = (int)height;
                TextureResultPreview.width = (int)width;
            }
        }
        else
        {
            TextureResultPreview.mainTexture = null;
        }
    }
            

    /// <summary>
    /// Picks the contest-type icon for both entry views. The checks run in order, so the first true
    /// flag wins; if no flag is set, both sprites keep their previous names.
    /// </summary>
    public void UpdateContestImageType(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.IsFashionContest)
        {
            LandScapeImageContestType.spriteName = "category_dresses";
            PortraitImageContestType.spriteName = "category_dresses";
        }
        else if (ViewModel.IsBoutiqueContest)
        {
            LandScapeImageContestType.spriteName = "icon_boutique_contest";
            PortraitImageContestType.spriteName = "icon_boutique_contest";
        }
        else if (ViewModel.IsMakeupContest)
        {
            LandScapeImageContestType.spriteName = "icon_makeup_contest";
            PortraitImageContestType.spriteName = "icon_makeup_contest";
        }
        else if (ViewModel.IsDailyContest)
        {
            LandScapeImageContestType.spriteName = "show";
            PortraitImageContestType.spriteName = "show";
        }
    }

    /// <summary>
    /// The label text is set at the moment it is shown, and ChangeMeta keeps it current afterwards;
    /// when hidden, the old text stays but is not visible.
    /// </summary>
    public void ShowMetaInResult(object sender, PropertyChangedEventArgs e)
    {
        if(ViewModel.ShowMetaInResult)
        {
            LabelMeta.text = ViewModel.MetaStr;
            LabelMeta.gameObject.SetActive(true);
        }
        else
        {
            LabelMeta.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Updates the meta text only while it is visible; ShowMetaInResult copies the latest MetaStr
    /// when it is shown again.
    /// </summary>
    public void ChangeMeta(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.ShowMetaInResult)
        {
            LabelMeta.text = ViewModel.MetaStr;
        }        
    }

    /// <summary>
    /// The confirm panel follows ShowSubmitConfirm, and its message is always the same fixed
    /// sentence.
    /// </summary>
    public void ShowSubmitConrfirmPanel(object sender, PropertyChangedEventArgs e)
    {
        SubmitYesNoPanel.gameObject.SetActive(ViewModel.ShowSubmitConfirm);
        if (ViewModel.ShowSubmitConfirm)
        {
            LabelSubmitMessage.text = "Ready to submit your final entry";
        }
    }

    /// <summary>
    /// The loading indicator stays visible while Vot1RawData is null, and any exception from
    /// toggling it is swallowed. LoadTexture is still called with null data; the MemoryStream
    /// constructor throws on null, so the image falls back to MissingImagePlaceHolder underneath
    /// the indicator.
    /// </summary>
    public void Vot1RawDataChanged(object sender, PropertyChangedEventArgs e)
    {
        try {
            if (ViewModel.Vot1RawData != null) {
                Vot1Loading.SetActive (false);
            } else {
                Vot1Loading.SetActive (true);
            }
        } catch (Exception) {
        }

        // Fashion, makeup and daily contests use the portrait vote textures, and boutique contests
        // use the separate boutique ones.
        if (ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
        {
            LoadTexture(TextureVot1, ViewModel.Vot1RawData);
        }
        else if (ViewModel.IsBoutiqueContest)
        {
            LoadTexture(TextureBoutiqueVot1, ViewModel.Vot1RawData);
        }
    }
    /// <summary>
    /// Same flow as Vot1RawDataChanged, but for the second vote image and its loading indicator.
    /// </summary>
    public void Vot2RawDataChanged(object sender, PropertyChangedEventArgs e)
    {
        try {
            if (ViewModel.Vot2RawData != null) {
                Vot2Loading.SetActive (false);
            } else {
                Vot2Loading.SetActive (true);
            }
        } catch (Exception) {
        }

        if (ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
        {
            LoadTexture(TextureVot2, ViewModel.Vot2RawData);
        }
        else if (ViewModel.IsBoutiqueContest)
        {
            LoadTexture(TextureBoutiqueVot2, ViewModel.Vot2RawData);
        }
    }

    /// <summary>
    /// Runs on every StateChange and rebuilds the whole visible layout from ViewModel.State, so it
    /// must stay idempotent: every panel is set explicitly on or off instead of relying on what was
    /// shown before.
    /// </summary>
    public void StateChanged(object sender, PropertyChangedEventArgs e)
    {
        System.Diagnostics.Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        // All seven cheat buttons follow the user data's IsCheating flag, re-read on each state
        // change.
        BtnCheatShowAllContestInMain.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatAllContestInResult.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatSnapshot.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatShowFashionContestInMain.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatShowBoutiqueContestInResult.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatShowFashionContestInResult.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        BtnCheatShowBoutiqueContestInMain.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
        // The main menu, vote and result panels each show only in their own state, so at most one
        // of them is active.
        MainMenuPanel.gameObject.SetActive(ViewModel.State == ContestViewModel.ContestViewState.MainMenu);

        VotingPanel.gameObject.SetActive(ViewModel.State == ContestViewModel.ContestViewState.Vote);
        ResultPanel.gameObject.SetActive(ViewModel.State == ContestViewModel.ContestViewState.Result);

        if(ViewModel.State == ContestViewModel.ContestViewState.MainMenu)
        {
            // Returning to the main menu asks the left grid to re-lay its children on its next
            // update.
            LeftPanelGrid.repositionNow = true;            
        }


        // While the boutique snapshot is taken, the global status bar is switched off; any other
        // state switches it back on.
        SnapshotBoutiquePanel.gameObject.SetActive(ViewModel.State == ContestViewModel.ContestViewState.SnapshotBoutique);
        if(ViewModel.State == ContestViewModel.ContestViewState.SnapshotBoutique)
        {
            GameController.Instance.StatusBarViewModel.SwitchStatusBar(false);
        }
        else
        {
            GameController.Instance.StatusBarViewModel.SwitchStatusBar(true);
        }
        SnapshotPanel.gameObject.SetActive(ViewModel.State == ContestViewModel.ContestViewState.SnapshotBoutique);
        // Snapshot result and submit confirm panels are always reset to hidden on a state change;
        // TakenSnapshot and ShowSubmitConrfirmPanel show them again later.
        SnapshotResultPanel.gameObject.SetActive(false);
        SubmitYesNoPanel.gameObject.SetActive(false);
        // The shared background is hidden in the snapshot, loading and vote states, where those
        // screens supply their own backdrop.
        ImageBg.gameObject.SetActive(
            ViewModel.State != ContestViewModel.ContestViewState.SnapshotBoutique 
            && ViewModel.State != ContestViewModel.ContestViewState.Loading 
            && ViewModel.State != ContestViewModel.ContestViewState.Vote);

        // In the Result state the loading indicator is left alone because ResultSelectStateChanged
        // controls it there; in every other state it shows exactly while the state is Loading.
        if (ViewModel.State != ContestViewModel.ContestViewState.Result ) {
            ShowLoading (ViewModel.State == ContestViewModel.ContestViewState.Loading);
        }

        if (ViewModel.State == ContestViewModel.ContestViewState.Vote) {
            // Re-enables the vote colliders that VotingState turned off while a vote was being
            // sent.
            BtnVote1.GetComponent<Collider>().enabled = true;
            BtnVote2.GetComponent<Collider>().enabled = true;
            BtnSkipVote.GetComponent<Collider>().enabled = true;

            // A null or empty vote description becomes an empty string before it is wrapped in
            // bold white markup by ConvertToBoldText.
            string title = !String.IsNullOrEmpty(this.ViewModel.ContestVoteDescription) ? this.ViewModel.ContestVoteDescription : string.Empty;
            title = UserDataService.ConvertToBoldText(title, "FFFFFF");
            LabelVotingTitle.text = (title);
            LabelEarlyVoting.gameObject.SetActive(ViewModel.ShowEarlyVotingLabel);
            if (ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
            {
                LoadTexture(TextureVot1, ViewModel.Vot1RawData);
                LoadTexture(TextureVot2, ViewModel.Vot2RawData);
            }
            else if (ViewModel.IsBoutiqueContest)
            {
                LoadTexture(TextureBoutiqueVot1, ViewModel.Vot1RawData);
                LoadTexture(TextureBoutiqueVot2, ViewModel.Vot2RawData);
            }

            // Sets the bar width without animation when voting opens; the animated path is used
            // only after each vote.
            UpdateVotingBar ();

            // The theme reminder runs once: the flag is set before the command executes, so
            // re-entering the Vote state does not show it again.
            if (!ViewModel.HasSeenThemeReminder) {
                ViewModel.HasSeenThemeReminder = true;
                LabelVoteReminderTitle.text = ViewModel.ContestTitle.ToUpper();
                LabelVoteTheme.text = string.Format(ViewModel.ContestDetail); 
                ViewModel.ShowContestTipCommand.Execute (null);
            }
            ImageFinalRound.gameObject.SetActive(ViewModel.ShowFinalRoundLabel);
            ImageFinalRoundReminder.gameObject.SetActive(ViewModel.ShowFinalRoundLabel);
        } else {
            // Leaving the vote screen hides the score overlays and destroys all four generated
            // vote textures, so images from this round do not stay in memory or reappear in the
            // next round.
            this.LabelVote1Result.gameObject.SetActive(false);
            this.LabelVote2Result.gameObject.SetActive(false);
            this.ImageVote1ScoreBg.gameObject.SetActive(false);
            this.ImageVote2ScoreBg.gameObject.SetActive(false);
            RemoveTexture (TextureVot1);
            RemoveTexture (TextureVot2);
            RemoveTexture(TextureBoutiqueVot1);
            RemoveTexture(TextureBoutiqueVot2);
        }

        // The anchor and colour adjustments below run on every state change, not only on entry to
        // a given state, so they override inspector values each time.
        foreach (var container in UIContainers) {
            container.topAnchor.absolute = -50;
        }
            BtnResultBack.defaultColor = BtnResultBack.pressed = BtnResultBack.hover = BtnBack.defaultColor = BtnBack.pressed = BtnBack.hover = Color.black;
            LabelKeyRemain.color = Color.black;

            // The back button sprites are re-anchored to InnerView with a 29-unit band: bottom
            // −39, top −10. UpdateAnchors applies the new offsets immediately, without waiting for
            // the next update.
            UISprite backSprite = BtnBack.gameObject.GetComponent<UISprite>();
            backSprite.SetAnchor(InnerView.transform);
            backSprite.bottomAnchor.absolute = -39;
            backSprite.topAnchor.absolute = -10;
            backSprite.UpdateAnchors();
            UISprite resultBackSprite = BtnResultBack.gameObject.GetComponent<UISprite>();
            resultBackSprite.SetAnchor(InnerView.transform);
            resultBackSprite.bottomAnchor.absolute = -39;
            resultBackSprite.topAnchor.absolute = -10;
            resultBackSprite.UpdateAnchors();

            // The key counter is placed at depth 25 and anchored to InnerView between −155 and −35
            // horizontally and −44 and −9 vertically.
            UIWidget keyWidget = KeyContainer.gameObject.GetComponent<UIWidget>();
            keyWidget.depth = 25;
            keyWidget.SetAnchor(InnerView.transform);
            keyWidget.leftAnchor.absolute = -155;
            keyWidget.rightAnchor.absolute = -35;
            keyWidget.bottomAnchor.absolute = -44;
            keyWidget.topAnchor.absolute = -9;
            keyWidget.UpdateAnchors();

            stopwatch.Stop();
    }

    /// <summary>
    /// Must be started with StartCoroutine; it waits 3.6 seconds of scaled time and then hides the
    /// theme reminder.
    /// </summary>
    IEnumerator AutoCloseVoteReminder ( ) {
        yield return new WaitForSeconds (3.6f);
        VoteThemeReminderContainer.gameObject.SetActive (false);
    }

    /// <summary>
    /// Sizes the vote progress bar from VotedCount / MaxVotedCount; the bar is hidden until at
    /// least one vote has been counted.
    /// </summary>
    private void UpdateVotingBar(bool anim = false, Action animFinishCallback = null) {
        ImageVoteProcessBar.gameObject.SetActive(ViewModel.VotedCount > 0);
        if (anim)
        {
            // Multiplication comes before integer division to keep precision: background 400, 3 of
            // 10 votes gives 1200 / 10 = 120, whereas 400 × (3 / 10) would give 0.
            int destValue = this.ImageVoteProcessBarBg.width * ViewModel.VotedCount / ViewModel.MaxVotedCount;
            TweenParams tweenParams = new TweenParams();
            tweenParams.SetEase(Ease.InCirc);

            Sequence seq = DOTween.Sequence();
            // The tween grows the bar over 0.5 s with an InCirc ease, then the sequence waits 1.5
            // s, so the callback fires about 2 seconds after the vote result appears.
            seq.Append(DOTween.To(() => this.ImageVoteProcessBar.width, x => this.ImageVoteProcessBar.width = x, destValue, 0.5f).SetAs(tweenParams));
            seq.AppendInterval(1.5f);
            if (animFinishCallback != null) {
                seq.AppendCallback(() => {
                    animFinishCallback();
                });
            }
            seq.Play();
        }
        else
        {
            // The immediate path returns width 0 when MaxVotedCount is 0, so the division is never
            // reached.
            if (ViewModel.MaxVotedCount == 0)
                this.ImageVoteProcessBar.width = 0;
            else
                this.ImageVoteProcessBar.width = this.ImageVoteProcessBarBg.width * ViewModel.VotedCount / ViewModel.MaxVotedCount;
        }
    }

    /// <summary>
    /// Destroys the texture the widget held before, then builds a new non-mipmapped Texture2D from
    /// the decoder's width, height and format. Any exception while decoding or building, including
    /// null rawData, leaves MissingImagePlaceHolder on the widget instead.
    /// </summary>
    private void LoadTexture(UITexture uiTexture, byte[] rawData)
    {
        RemoveTexture(uiTexture);
        try
        {
            using (var ms = new MemoryStream(rawData))
            {
                var torrentDecoder = TextureDecoder.Create(ms);
                torrentDecoder.Decode(ms, null);
                var texture2D = new Texture2D(torrentDecoder.Width, torrentDecoder.Height, torrentDecoder.TextureFormat, false);
                texture2D.LoadImageRaw(torrentDecoder, 0, true);
                uiTexture.mainTexture = texture2D;
            }
        }
        catch
        {
            uiTexture.mainTexture = MissingImagePlaceHolder;
        }
    }

    /// <summary>
    /// Destroys only a texture this view generated. Unity's bool check skips null or
    /// already-destroyed objects, and the placeholder and any texture named "whiteSquare" are left
    /// in place because they are shared assets; only a destroyed texture has the reference cleared.
    /// </summary>
    private void RemoveTexture(UITexture uiTexture)
    {
        var texture = uiTexture.mainTexture;
        if(texture && texture != MissingImagePlaceHolder && texture.name != "whiteSquare")
        {
            DestroyImmediate(texture);
            uiTexture.mainTexture = null;
        }
    }

    /// <summary>
    /// Applies only in the main menu state: the Enter tag shows the entry rewards and the Vote tag
    /// shows the voting rewards, each with its tab cover. Any other tag leaves the widgets as they
    /// are.
    /// </summary>
    public void MainMenuTagChanged (object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.State == ContestViewModel.ContestViewState.MainMenu)
        {
            if (ViewModel.MainTag == ContestViewModel.MainMenuTag.Enter)
            {
                EnterRewardContainer.gameObject.SetActive(true);
                VotingRewardContainer.gameObject.SetActive(false);
                ImageEnterCover.gameObject.SetActive(true);
                ImageVoteCover.gameObject.SetActive(false);
            }
            else if (ViewModel.MainTag == ContestViewModel.MainMenuTag.Vote)
            {
                EnterRewardContainer.gameObject.SetActive(false);
                VotingRewardContainer.gameObject.SetActive(true);
                ImageEnterCover.gameObject.SetActive(false);
                ImageVoteCover.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The active tab's collider is disabled so it cannot be pressed again, and its cover sprite
    /// marks it; the other tab stays clickable. Nothing changes outside the Result state.
    /// </summary>
    public void ResultTagChanged (object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.State == ContestViewModel.ContestViewState.Result)
        {
            if(ViewModel.ResultNowTag == ContestViewModel.ResultTag.All)
            {
                BtnAll.GetComponent<Collider>().enabled = false;
                ImageAllCover.gameObject.SetActive(true);
                BtnJoined.GetComponent<Collider>().enabled = true;
                ImageJoinedCover.gameObject.SetActive(false);
            }
            else if (ViewModel.ResultNowTag == ContestViewModel.ResultTag.Joined)
            {
                BtnAll.GetComponent<Collider>().enabled = true;
                ImageAllCover.gameObject.SetActive(false);
                BtnJoined.GetComponent<Collider>().enabled = false;
                ImageJoinedCover.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A selected contest of type "sn_boutique" shows its entry in the landscape view and any other
    /// type uses the portrait one; getSelectedContest must return a contest here.
    /// </summary>
    public void OnViewEntryTextureChanged(object sender, PropertyChangedEventArgs e)
    {
        //if current select panel is LandScape
        if(ViewModel.getSelectedContest().ContestType == "sn_boutique"){
            LandScapeEntryViewTexture.mainTexture = ViewModel.ViewEntryTexture;
        }else{
            PortraitEntryViewTexture.mainTexture = ViewModel.ViewEntryTexture;
        }
    }

    /// <summary>
    /// Fills the main menu info and reward widgets for the newly selected contest; in any other
    /// state the selection is ignored, so the labels may be stale until the main menu is active
    /// again.
    /// </summary>
    public void ContestSelected(object sender, PropertyChangedEventArgs e)
    {
        if(ViewModel.State == ContestViewModel.ContestViewState.MainMenu)
        {
            voteDescriptionLabel.text = UserDataService.ConvertToBoldText(ViewModel.ContestVoteDescription, "FFFFFF");
            LabelDetail.text = ViewModel.ContestDetail;
            LabelVotingContestDetail.text = ViewModel.ContestDetail;
            // The voting reward header reads "Special Voting Rewards" only when the contest also
            // rewards keys.
            if(ViewModel.ShowVoteKeyReward)
            {
                LabelContestRewardHeader.text = "Special Voting Rewards";
            }
            else
            {
                LabelContestRewardHeader.text = "Voting Rewards";
            }
            ChangeCurrentSprite(ImageRewardEntryCurrent, ViewModel.RewardParticipantType);
            ChangeCurrentSprite(ImageRewardGoodCurrent, ViewModel.RewardGoodType);
            LabelRewardEntry.text = ViewModel.RewardParticipantValue.ToString();
            LabelRewardGood.text = ViewModel.RewardGoodValue.ToString();
            LabelVotingEntryReward.text = ViewModel.VoteRewardCoins.ToString();
            LabelKeyReward.text = ViewModel.VoteRewardKey.ToString();
            LabelKeyReward.gameObject.SetActive(ViewModel.ShowVoteKeyReward);
            // Daily contests get their own award logo and a different item-name colour; all other
            // types share the default logo and yellow text.
            if (ViewModel.IsDailyContest)
            {
                SpriteAwardIcon.spriteName = "award_daily_logo";
            }
            else
            {
                SpriteAwardIcon.spriteName = "award_logo";
            }
            LabelRewardItemName.text = ViewModel.RewardItemName;
            if (ViewModel.IsDailyContest)
            {
                LabelRewardItemName.color = new Color(0.337f, 0.282f, 0.616f);

            }
            else
            {
                LabelRewardItemName.color = new Color(1f, 1f, 0f);
            }
            // Percentages are shown with a percent sign, for example a GoodPercentage of 25
            // becomes "25%".
            LabelScoreEntry.text = String.Format("{0}%", ViewModel.ParticipantPercentage);
            LabelScoreGood.text = String.Format("{0}%", ViewModel.GoodPercentage);
            LabelScoreGreat.text = String.Format("{0}%", ViewModel.GreatPercentage);
            LabelTopLow.text = ViewModel.TopLow.ToString();
            LabelTopMid.text = ViewModel.TopMid.ToString();
            LabelTopHigh.text = ViewModel.TopHigh.ToString();
            LabelTopLowGems.text = ViewModel.TopLowGems.ToString();
            LabelTopMidGems.text = ViewModel.TopMidGems.ToString();
            LabelTopHighGems.text = ViewModel.TopHighGems.ToString();
            LabelReqKey.text = ViewModel.ReqKey.ToString();

            LabelSnapshotTitle.text = ViewModel.ContestTitle;

            LabelEnterContestKeyReq.text = ViewModel.ReqKey.ToString();
            LabelReEnterContestKeyReq.text = ViewModel.ReqKey.ToString();
            // On the Enter tab each widget reflects one contest state: the Go button only for a
            // first-time entry, the lock and level text only for Locked, the re-entry group only
            // for AlreadySubmit, and the result-later label for CommingSoon or Finished.
            if (ViewModel.MainTag == ContestViewModel.MainMenuTag.Enter) {
                BtnGo.gameObject.SetActive (ViewModel.ContestState == ContestViewModel.ContestStateIndex.CanFirstTimeEnter);
                ImageLevelLock.gameObject.SetActive (ViewModel.ContestState == ContestViewModel.ContestStateIndex.Locked);
                if (ViewModel.ContestState == ContestViewModel.ContestStateIndex.Locked) {
                    LabelUnlockLevel.text = String.Format ("Lv {0} required to enter", ViewModel.SelectedContestUnlockLevel);
                }
                ButtonsAfterSubmittedContainer.SetActive(ViewModel.ContestState == ContestViewModel.ContestStateIndex.AlreadySubmit);

                LabelViewResultLater.gameObject.SetActive(ViewModel.ContestState == ContestViewModel.ContestStateIndex.CommingSoon || ViewModel.ContestState == ContestViewModel.ContestStateIndex.Finished);
                if (ViewModel.ContestState == ContestViewModel.ContestStateIndex.CommingSoon)
                {
                    LabelViewResultLater.text = "Coming Soon";
                }
                else if (ViewModel.ContestState == ContestViewModel.ContestStateIndex.Finished)
                {
                    LabelViewResultLater.text = "View Result Later";
                }
            } else if (ViewModel.MainTag == ContestViewModel.MainMenuTag.Vote) {
                BtnVotingNow.gameObject.SetActive(ViewModel.CanVote);
                RewardHeader.SetActive (ViewModel.CanVote);
				RewardBg.SetActive (ViewModel.CanVote);

            }

            // The cancel-loading button is visible exactly when the user cannot vote; ShowLoading
            // applies the same rule.
            BtnCancelLoading.gameObject.SetActive(!ViewModel.CanVote);

            int previewRequirementCount = ViewModel.ContestPreviewRequirement ;
            float initialHeight = 43f;
            // The window grows by 106 units per requirement row and its y moves by 53, half a row,
            // from a base of 43. With 3 rows, y = 43 + 159 = 202 and height = 318.
            PreviewRequirementImageWindow.transform.localPosition = new Vector3(PreviewRequirementImageWindow.transform.localPosition.x, initialHeight + previewRequirement.ChildList.Count * 53f);
            PreviewRequirementImageWindow.height = previewRequirement.ChildList.Count * 106;
            PreviewPanelGrid.Reposition();

        }
    }

    /// <summary>
    /// Rewrites the result-later label with the remaining time text from the view model each time
    /// UpdateEnterButtonTimerText changes.
    /// </summary>
    public void UpdateEnterButtonTimerText(object sender, PropertyChangedEventArgs e)
    {
        LabelViewResultLater.text = string.Format("Entered. Voting starts in {0}.", ViewModel.GetCurrentContestRemainingTime());
    }

    /// <summary>
    /// Moves and sizes TextureTopTen to the fashion or boutique area and anchors it there with zero
    /// offsets, so that it keeps tracking that area's size. If the contest is neither type, only
    /// the offsets on the existing anchors are zeroed.
    /// </summary>
    public void ResizeContestTopTen()
    {
        bool isFashionContest = ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest;
        if (isFashionContest)
        {
            TextureTopTen.transform.position = TopTenFashionTextureArea.transform.position;
            TextureTopTen.height = TopTenFashionTextureArea.height;
            TextureTopTen.width = TopTenFashionTextureArea.width;
            TextureTopTen.SetAnchor(TopTenFashionTextureArea.transform);
        }
        else if (ViewModel.IsBoutiqueContest)
        {
            TextureTopTen.transform.position = TopTenBoutiqueTextureArea.transform.position;
            TextureTopTen.height = TopTenBoutiqueTextureArea.height;
            TextureTopTen.width = TopTenBoutiqueTextureArea.width;
            TextureTopTen.SetAnchor(TopTenBoutiqueTextureArea.transform);
        }
        TextureTopTen.bottomAnchor.absolute = 0;
        TextureTopTen.topAnchor.absolute = 0;
        TextureTopTen.leftAnchor.absolute = 0;
        TextureTopTen.rightAnchor.absolute = 0;
    }

    /// <summary>
    /// Must be started as a coroutine; it waits until the end of the frame so the target area has
    /// its final layout, then reapplies TextureTopTen's anchors.
    /// </summary>
    public IEnumerator _updateAnchor()
    {
        yield return new WaitForEndOfFrame();
        TextureTopTen.UpdateAnchors();
    }

    /// <summary>
    /// Follows the result-loading states while the Result state is active. Selecting a contest or
    /// starting an image load shows loading and hides every result container. A reward request
    /// shows loading, and its completion hides loading and refreshes the collect buttons. Any other
    /// state destroys the previous result textures before showing the new ones.
    /// </summary>
    public void ResultSelectStateChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.State == ContestViewModel.ContestViewState.Result)
        {
            if (ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.SelectedContest ||
                ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.LoadImageStart)
            {
                ShowLoading(true);

                FashionResultContainer.gameObject.SetActive(false);
                BoutiqueResultContainer.gameObject.SetActive(false);
                TopTenContainer.gameObject.SetActive(false);

                PreviewPanel.gameObject.SetActive(false);
            }
            else if (ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.GetReward)
            {
                ShowLoading(true);
            }
            else if (ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.FinishGetReward)
            {
                ShowLoading(false);
                BtnFashionCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);
                BtnBoutiqueCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);
            }
            else
            {
                ShowLoading(false);
                RemoveTexture(TextureFashion);
                RemoveTexture(TextureBoutique);
                RemoveTexture(TextureTopTen);
                FashionResultContainer.gameObject.SetActive(false);
                BoutiqueResultContainer.gameObject.SetActive(false);
                TopTenContainer.gameObject.SetActive(false);
                // When the image has loaded, the All tab shows the top-ten view and the Joined tab
                // shows the fashion or boutique result container for the contest type.
                if (ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.LoadImageFinish)
                {
                    if (ViewModel.ResultNowTag == ContestViewModel.ResultTag.All)
                    {
                        TopTenContainer.gameObject.SetActive(true);
                        LoadTexture(TextureTopTen, ViewModel.ResultImageRawData);
                        BtnTopTenLeft.gameObject.SetActive(ViewModel.ShowLeftBtn);
                        BtnTopTenRight.gameObject.SetActive(ViewModel.ShowRightBtn);
                        LabelTopTenRanking.text = ViewModel.ResultRank;
                        // The winner name table appears only when the global flag is enabled and
                        // the meta string contains "user_id".
                        BottomLeftTable.gameObject.SetActive(GameController.Instance.EnableContestWinnerName && ViewModel.MetaStr.Contains("user_id"));
                        UserName.text = ViewModel.UserName;

                        // Resizing runs after LoadTexture, so the new texture is already assigned
                        // when it is fitted to the type-specific area.
                        ResizeContestTopTen();
                    }
                    else if (ViewModel.ResultNowTag == ContestViewModel.ResultTag.Joined)
                    {
                        if (ViewModel.IsFashionContest || ViewModel.IsMakeupContest || ViewModel.IsDailyContest)
                        {
                            FashionResultContainer.gameObject.SetActive(true);
                            LabelFashionScore.text = ViewModel.ResultScore;
                            LoadTexture(TextureFashion, ViewModel.ResultImageRawData);
                            ChangeCurrentSprite(ImageFashionRewardEntryCurrent, ViewModel.RewardParticipantType);
                            ChangeCurrentSprite(ImageFashionRewardGoodCurrent, ViewModel.RewardGoodType);
                            LabelFashionRewardEntry.text = ViewModel.RewardParticipantValue.ToString();
                            LabelFashionRewardGood.text = ViewModel.UserResultRewardValue.ToString();
                            BtnFashionCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);
                            LabelFashionTop.text = ViewModel.ResultRank;
                        }
                        else if (ViewModel.IsBoutiqueContest)
                        {
                            BoutiqueResultContainer.gameObject.SetActive(true);
                            LabelBoutiqueScore.text = ViewModel.ResultScore;
                            LoadTexture(TextureBoutique, ViewModel.ResultImageRawData);
                            ChangeCurrentSprite(ImageBoutiqueRewardEntryCurrent, ViewModel.RewardParticipantType);
                            ChangeCurrentSprite(ImageBoutiqueRewardGoodCurrent, ViewModel.RewardGoodType);
                            LabelBoutiqueRewardEntry.text = ViewModel.RewardParticipantValue.ToString();
                            LabelBoutiqueRewardGood.text = ViewModel.UserResultRewardValue.ToString();
                            BtnBoutiqueCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);
                            LabelBoutiqueTop.text = ViewModel.ResultRank;
                        }
                    }
                }
                else if (ViewModel.ResultSelectState == ContestViewModel.ResultSelectContestState.None)
                {
                    BtnFashionCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);
                    BtnBoutiqueCollect.gameObject.SetActive(ViewModel.ShowCollectBtn);

                }
            }
        }
    }

    /// <summary>
    /// Maps a reward type to its icon: "coin" and "gem" select the matching sprite, and any other
    /// value, including null, clears the sprite name and hides the icon.
    /// </summary>
    void ChangeCurrentSprite(UISprite sprite, string type)
    {
        if(type == CoinSprite)
        {
            sprite.spriteName = CoinSprite;
        }
        else if (type == GemSprite)
        {
            sprite.spriteName = GemSprite;
        }
        else
        {
            sprite.spriteName = String.Empty;
        }
        sprite.gameObject.SetActive(sprite.spriteName != String.Empty);
    }

    /// <summary>
    /// A non-null snapshot shows the result panel with its preview; a null snapshot returns to the
    /// capture panel, so exactly one of the two is active.
    /// </summary>
    public void TakenSnapshot(object sender, PropertyChangedEventArgs e)
    {
        TexturePreview.mainTexture = ViewModel.SnapshotTex;


        SnapshotResultPanel.gameObject.SetActive(ViewModel.SnapshotTex != null);
        SnapshotPanel.gameObject.SetActive(ViewModel.SnapshotTex == null);
    }

    /// <summary>
    /// VoteIndex is a small step code. 0 means a vote is being sent: loading shows and all three
    /// vote colliders are disabled to block repeat taps. 1 shows both scores and animates the bar,
    /// calling NextVote once the animation ends. 2 moves on at once; other values are ignored.
    /// </summary>
    public void VotingState(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.VoteIndex == 0)
        {
            ShowLoading(true);
            BtnVote1.GetComponent<Collider>().enabled = false;
            BtnVote2.GetComponent<Collider>().enabled = false;
            BtnSkipVote.GetComponent<Collider>().enabled = false;
        }
        else if (ViewModel.VoteIndex == 1)
        {
            ShowLoading(false);
            LabelVote1Result.gameObject.SetActive(true);
            LabelVote2Result.gameObject.SetActive(true);
            ImageVote1ScoreBg.gameObject.SetActive(true);
            ImageVote2ScoreBg.gameObject.SetActive(true);
            LabelVote1Result.text = ViewModel.Vote1ResultString;
            LabelVote2Result.text = ViewModel.Vote2ResultString;
            UpdateVotingBar(true, () => { ViewModel.NextVote(); });
        }
        else if (ViewModel.VoteIndex == 2)
        {
            ShowLoading(false);
            ViewModel.NextVote();
        }
    }

    /// <summary>
    /// Depth 100 puts the loading panel above the other panels. While shown, the spinner rotates
    /// −180 degrees every 0.5 s with incremental, endless loops; hiding it kills the tweens on that
    /// transform with completion.
    /// </summary>
    void ShowLoading(bool show)
    {
        ContestLoadingPanel.depth = 100;
        ContestLoadingPanel.gameObject.SetActive(show);
        if (show)
        {
            ImageLoading.transform.DORotate(new Vector3(0, 0, -180), 0.5f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).Play();
        }
        else
        {
            ImageLoading.transform.DOKill(true);
        }

        this.BtnCancelLoading.gameObject.SetActive(!ViewModel.CanVote);
    }

    /// <summary>
    /// ResetPosition runs before and after Reposition: the second call measures the content bounds
    /// from the grid's new layout, which the first call could not see.
    /// </summary>
    void _resetScroll(object sender = null, PropertyChangedEventArgs args = null)
    {
        this.ScrollView.ResetPosition();
        this.Grid.Reposition();
        this.ScrollView.ResetPosition();
    }

    /// <summary>
    /// Same reset, reposition and reset sequence as _resetScroll, but for the result tab list.
    /// </summary>
    void _resetScrollInResult(object sender = null, PropertyChangedEventArgs args = null)
    {
        this.ResultTabScrollView.ResetPosition();
        this.ResultTabGrid.Reposition();
        this.ResultTabScrollView.ResetPosition();
    }

    /// <summary>
    /// Scrolling is deferred to a coroutine so the result list has laid out its children before
    /// positions are read.
    /// </summary>
    void ResultContentScrollTo(object sender = null, PropertyChangedEventArgs args = null) {
        StartCoroutine(_resultContentScrollTo());
    }

    /// <summary>
    /// Each result row is taken as 98 units high. An index within the child list scrolls down by
    /// index × 98 only when that offset is larger than the panel's visible height. Example: view
    /// height 500 and index 6 give 588, so the list moves by 588; index 4 gives 392 and no move.
    /// </summary>
    IEnumerator _resultContentScrollTo() {
        yield return new WaitForEndOfFrame();
        int index = ViewModel.TriggerResultContentScrollToIndex;
        float yDelta = (float)index / (float)ResultContestList.ChildList.Count;
        if (index >= 0 && index < ResultContestList.ChildList.Count) {
            if (ResultTabScrollView.panel.GetViewSize().y < index * 98f) {
                this.ResultTabScrollView.MoveRelative(new Vector3(0, index * 98f, 0));
            }
        }
    }
}
