/*
 * Drives a modal mystery-box panel with three views: a box-picking tab, a collection tab and the
 * contents of one selected collection. ViewDidLoad binds lists, labels and buttons to
 * MysteryPanelViewModel, then subscribes weakly to view-model, user-data and mystery-service
 * properties, so each change runs a handler that updates indicators, labels or slide-in popups.
 * Popups share one pattern: the positioner is placed at PopupStartingPoint, its container is
 * activated, and a DOTween tween moves it to local Y 0. Closing moves it back and then deactivates
 * the container. Opening a box runs a timed sequence that centers and shakes the box, shows the
 * reward popup, then replays the box list animations. Once server time is ready, OnGameTicks
 * updates the refresh timer, the cheat timers and random box shakes until the view disappears.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using EvdaFen.Data;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using UIKit;
using UnityEngine;

/// <summary>
/// Every handler below reads the bound ViewModel and GameController services and uses the inspector
/// fields without null checks, so all of those fields must be assigned on the prefab.
/// </summary>
[MvxUnityView("Views/UI/MysteryPanelView")]
public class MysteryPanelView : BaseCollectionViewController<MysteryPanelViewModel>, IMvxModalUnityView
{
    /// <summary>
    /// Key under which OnGameTicks is registered with the game tick actions, and later removed from
    /// them.
    /// </summary>
    [Header("Box")]
    public static readonly string TIME_KEY = "MysteryPanelBoxTimer";
    #region Properties

    // GLOBAL
    public UIWidget Container;
    // Unity components
    public UILabel MainTitleLabel;
    public AnimationCurve Curve;
    /// <summary>
    /// Activated at the start of the on-tab box-open sequence and deactivated only in the closing
    /// callback of a reward popup, so it stays up for the whole reveal.
    /// </summary>
    public GameObject Blocker;
    public UISprite Background;
    public UIButton BtnClose;

    // ToggleManager
    public ToggleManager ToggleManager;

    /// <summary>
    /// This button has a command binding and also a click listener that opens the ticket info popup
    /// for users who are not cheating.
    /// </summary>
    public UIButton TopTicketBtn;
    /// <summary>
    /// Bound through UserDataService.UserData, so it shows the user's current ticket count.
    /// </summary>
    public UILabel TicketLabel;    

    // Particle Effect
    public GameObject AssetParticleEffect;
    public GameObject CurrencyParticleEffect;
    /// <summary>
    /// Active only for LowGem and HighGem rewards; each reward popup sets it again.
    /// </summary>
    public GameObject CurrencySparkleEffect;
    /// <summary>
    /// Active only while the completed-set popup is showing.
    /// </summary>
    public GameObject SetParticleEffect;

    #region BOX

    /// <summary>
    /// Rewritten on every tick with the MysteryService refresh countdown, or with "Expiring" once
    /// that countdown is negative.
    /// </summary>
    public UILabel TimerLabel;
    public UILabel PickLabel;
    public UIButton RefreshBtn;
    public UILabel RefreshTitleLabel;
    public UILabel RefreshCostLabel;
    /// <summary>
    /// Shown when the user's picks equal MaxMysteryPick, and hidden when the box tab is entered.
    /// </summary>
    public GameObject BoxIndicator;
    public UICollectionView MysteryBoxList;

    // Open Box Animation
    public GameObject OpenBoxEffectContainer;
    /// <summary>
    /// Placed at ViewModel.OpenBoxPosition in world space, then tweened to local zero and scale 2.4
    /// during the open animation.
    /// </summary>
    public GameObject OpenBoxEffectPositioner;
    /// <summary>
    /// Stopped before each open sequence starts and played when the open sound fires.
    /// </summary>
    public ParticleSystem OpenBoxParticle;

    // Info for Last Reward
    public UIButton InfoBtn;
    /// <summary>
    /// Popup for the last-reward info; InfoBtn is only visible while picks remain.
    /// </summary>
    public GameObject InfoContainer;
    public GameObject InfoPositioner;
    public UIButton InfoOkayBtn;

    // Info for Ticket
    public GameObject TicketInfoContainer;
    public GameObject TicketInfoPositioner;
    public UIButton TicketInfoOkayBtn;

    #endregion

    #region Collection

    [Header("Collection")]
    public UICollectionView MysterySetList;
    /// <summary>
    /// Shown while MysteryService.NewMysterySetCount has entries, and hidden when the collection
    /// tab is entered.
    /// </summary>
    public GameObject CollectionIndicator;

    #region Reward Panel

    // Asset Reward Panel
    [Header("Extra Panel")]
    public GameObject AssetRewardContainer;
    [Header("Extra Panel")]
    public GameObject AssetRewardPositioner;
    [Header("Extra Panel")]
    public GameObject AssetRewardSetContainer;
    public UILabel AssetRewardTitleLabel;
    public UILabel AssetRewardNameLabel;
    public UILabel AssetRewardCollectionLabel;
    public UILabel AssetRewardTitleShadowLabel;
    public UILabel AssetCountLabel;
    public UITexture AssetRewardThumbnail;
    /// <summary>
    /// Its GameObject's active state is bound separately, so the image only shows for rewards that
    /// belong to a collection.
    /// </summary>
    public UITexture AssetRewardCollectionThumbnail;
    // Currency Reward Panel
    public GameObject CurrencyRewardContainer;
    /// <summary>
    /// Slides between PopupStartingPoint and local Y 0; the currency particle is reparented under
    /// it while the popup shows.
    /// </summary>
    public GameObject CurrencyRewardPositioner;
    public UILabel CurrencyRewardTitleLabel;
    public UILabel CurrencyRewardTitleShadowLabel;
    public UILabel CurrencyRewardNameLabel;
    public UISprite CurrencyRewardThumbnail;

    // Unlock Content
    public GameObject UnlockContentContainer;
    /// <summary>
    /// Unlock popup for one collection item; its visibility follows SelectedMysterySetContentVM.
    /// </summary>
    public GameObject UnlockContentPositioner;
    public UILabel TicketCostLabel;
    public UILabel GemCostLabel;
    public UIButton CloseUnlockContentBtn;
    public UIButton TicketBtn;
    public UIButton GemBtn;

    // Not Enough Currency
    public GameObject NotEnoughCurrencyContainer;
    /// <summary>
    /// Not-enough-currency popup; its visibility follows ViewModel.RemainingTicket.
    /// </summary>
    public GameObject NotEnoughCurrencyPositioner;
    public UILabel NotEnoughCurrencyGemCostLabel;
    public UIButton CloseNotEnoughCurrencyBtn;
    public UIButton NotEnoughCurrencyBuyBtn;

    // Full Set Reward
    public GameObject SetRewardContainer;
    /// <summary>
    /// Completed-set popup; it slides in, holds and slides out on its own.
    /// </summary>
    public GameObject SetRewardPositioner;
    public GameObject SetGemContainer;
    public UILabel SetRewardGemLabel;
    public UILabel SetRewardName;
    public UITexture SetRewardThumbnail;

    #endregion

    #endregion

    #region Collection Content

    /// <summary>
    /// The grid cell height of this list sets how much ShortenHeight removes from the background.
    /// </summary>
    [Header("Collection Content")]
    public UICollectionView MysterySetContentList;
    public UITable TitleTable;
    public UIButton ContentBackBtn;
    public UILabel TitleLabel;
    public UILabel CountLabel;
    public UILabel GemAmountLabel;
    /// <summary>
    /// Shown when the user already owns the selected set's reward content.
    /// </summary>
    public UISprite CollectionRewardTickSprite;
    public UITexture CollectionImage;
    public UITexture CollectionRewardImage;

    #endregion

    #region Cheat

    /// <summary>
    /// The cheat block is visible only while UserData.IsCheating is true.
    /// </summary>
    [Header("Cheat")]
    public GameObject CheatContainer;
    public UILabel LastRewardType;

    /// <summary>
    /// Countdown labels refreshed each tick only while CheatContainer is active.
    /// </summary>
    public UILabel CleanupTTimer;
    public UILabel DressFrintureTTimer;
    public UILabel VoteTTimer;

    /// <summary>
    /// Each of these buttons resets one next-ticket date to the current time and saves.
    /// </summary>
    public UIButton CleanupTTimerBtn;
    public UIButton DressFrintureTTimerBtn;
    public UIButton VoteTTimerBtn;

    /// <summary>
    /// Its active state is bound to IsCheating, and clicks run UnlockPressedCommand.
    /// </summary>
    public UIButton CheatUnlockBtn;

    #endregion

    /// <summary>
    /// Background height as authored, read once in ViewDidLoad before any tab change modifies it.
    /// </summary>
    private int NormalHeight;
    /// <summary>
    /// Background height reduced by one content grid row, used for short collection contents.
    /// </summary>
    private int ShortenHeight;

    // Variables
    public float PopupStartingPoint = -800f;
    /// <summary>
    /// PopupStartingPoint (-800) is the local Y at which every popup rests while hidden;
    /// TweenDuration is the number of seconds each slide between that point and 0 takes.
    /// </summary>
    public float TweenDuration = 0.5f;

    // Box
    private float _NextShakeTime = 1;

    public AnimationCurve BoxJumpOutCurve;
    public AnimationCurve BoxShakeCurve;

    #endregion

    /// <summary>
    /// Order matters here: heights are measured before any tab change sets Background.height,
    /// bindings are applied before the subscriptions, InitObjects hides the popups before the
    /// handlers first run, and the initial tab is applied last.
    /// </summary>
    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Example: a background 900 high and a cell height of 150 give NormalHeight 900 and
        // ShortenHeight 750.
        NormalHeight = Background.height;
        ShortenHeight = NormalHeight - (int)MysterySetContentList.Grid.cellHeight;

        var set = this.CreateBindingSet<MysteryPanelView, MysteryPanelViewModel>();

        // Each collection view gets its own MvxCollectionViewSource, bound to the matching view
        // model list.
        var setListSource = new MvxCollectionViewSource(MysterySetList);
        MysterySetList.Source = setListSource;
        set.Bind(setListSource).To(vm => vm.MysterySetList);

        var boxListSource = new MvxCollectionViewSource(MysteryBoxList);
        MysteryBoxList.Source = boxListSource;
        set.Bind(boxListSource).To(vm => vm.MysteryBoxList);

        var setContentListSource = new MvxCollectionViewSource(MysterySetContentList);
        MysterySetContentList.Source = setContentListSource;
        set.Bind(setContentListSource).To(vm => vm.MysterySetContentList);

        // The label is bound through UserDataService.UserData, so it follows UserTicket changes on
        // that object.
        set.Bind(TicketLabel).To(vm => vm.UserDataService.UserData.UserTicket);
        set.Bind(BtnClose).To(vm => vm.CloseCommand);
        set.Bind(NotEnoughCurrencyBuyBtn).To(vm => vm.NotEnoughCurrencyBuyCommand);
        set.Bind(TopTicketBtn).To(vm => vm.TopTicketButtonClickedCommand);
        set.Bind(CheatUnlockBtn).To(vm => vm.UnlockPressedCommand);
        set.Bind(RefreshBtn).To(vm => vm.RefreshCommand);
        set.Bind(AssetRewardThumbnail).To(vm => vm.RewardThumbnail);
        set.Bind(AssetRewardCollectionThumbnail).To(vm => vm.AssetRewardCollectionThumbnail);
        // The thumbnail object is active only when AssetRewardCollectionThumbnail is not equal to
        // string.Empty, through the NotEqualTo converter.
        set.Bind(AssetRewardCollectionThumbnail.gameObject).For("active").To(vm => vm.AssetRewardCollectionThumbnail).WithConversion(Converters.NotEqualTo, string.Empty);
        set.Bind(CurrencyRewardThumbnail).To(vm => vm.RewardThumbnail);
        set.Bind(CollectionImage).To(vm => vm.CollectionImage);
        set.Bind(CollectionRewardImage).To(vm => vm.CollectionRewardImage);
        set.Bind(SetRewardThumbnail).To(vm => vm.CollectionRewardImage);
        // The cheat unlock button is shown only for cheating users; the rest of the cheat block is
        // handled by OnIsCheatingChanged.
        set.Bind(CheatUnlockBtn.gameObject).For("active").To(vm => vm.UserDataService.UserData.IsCheating);
        // None of the bindings above takes effect until Apply runs.
        set.Apply();

        // Tab changes pass NONE, which OnMysteryPanelTabChanged replaces with the view model's
        // current tab, so the layout follows whatever tab the view model holds.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.MysteryPanelTab, (s, e) => OnMysteryPanelTabChanged(MysteryPanelTab.NONE)));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsServerTimeReady, (s, e) => OnServerTimeReadyChanged()));
        // MysteryBoxPick is watched twice: this subscription updates the pick label and the
        // refresh button, and a later one reruns the tab indicators.
        AddDisposable(ViewModel.UserDataService.UserData.WeakSubscribe(() => ViewModel.UserDataService.UserData.MysteryBoxPick, (s, e) => OnMysteryBoxPickChanged(false)));
        // A new RewardUserMysteryBox value starts the open-box animation, or the direct reward
        // popup when the box tab is not shown.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.RewardUserMysteryBox, (s, e) => OpenBoxPreAnimation()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedUserMysterySet, (s, e) => OnSelectedUserMysterySetChanged()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedMysterySetContentVM, (s, e) => OnSelectedMysterySetContentChanged()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedRewardMysterySet, (s, e) => OnSelectedRewardMysterySetChanged()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.RemainingTicket, (s, e) => OnRemainingTicketChanged()));
        // NewMysterySetCount on the shared MysteryService drives the collection indicator.
        AddDisposable(GameController.Instance.MysteryService.WeakSubscribe(() => GameController.Instance.MysteryService.NewMysterySetCount, (s, e) => OnNewMysterySetCountChanged()));
        AddDisposable(ViewModel.UserDataService.UserData.WeakSubscribe(() => ViewModel.UserDataService.UserData.MysteryBoxPick, (s, e) => OnNewMysterySetCountChanged()));
        AddDisposable(ViewModel.UserDataService.UserData.WeakSubscribe(() => ViewModel.UserDataService.UserData.IsCheating, (s, e) => OnIsCheatingChanged()));
        
        InitObjects();

        // Each handler runs once here so the first frame matches current data. Passing true makes
        // a pick count of zero show the waiting text rather than the result text.
        OnServerTimeReadyChanged();
        OnMysteryBoxPickChanged(true);
        OnNewMysterySetCountChanged();
        OnIsCheatingChanged();

        // Tab clicks go through the view model command, except that the box tab is refused while
        // server time is not ready. In that case an alert is shown and the toggle is forced back
        // to the collection tab.
        ToggleManager.OnToggleButtonClick += (UIButton btn) =>
        {
            ToggleItem toggleItem = ToggleManager.GetToggleItem(btn);
            // Any toggle whose name is not exactly BOX maps to COLLECTION, so a toggle click can
            // never request COLLECTION_CONTENT.
            MysteryPanelTab tab = toggleItem.Name.Equals(MysteryPanelTab.BOX.ToString()) ? MysteryPanelTab.BOX : MysteryPanelTab.COLLECTION;

            if (tab == MysteryPanelTab.BOX && !ViewModel.IsServerTimeReady)
            {
                ViewModel.ShowAlert(AlertFactory.CreateMysteryBoxTimerAlert(), null, null);
                OnMysteryPanelTabChanged(MysteryPanelTab.COLLECTION);
            }
            else
            {
                // If the command changes MysteryPanelTab, the change comes back through the NONE
                // subscription and updates the layout.
                ViewModel.MysteryPanelTabCommand.Execute(tab);
            }
        };

        // The initial tab is the box tab if server time is ready and the collection tab otherwise,
        // which mirrors the rule in the toggle handler.
        if (ViewModel.IsServerTimeReady)
        {
            OnMysteryPanelTabChanged(MysteryPanelTab.BOX);
        }
        else
        {
            OnMysteryPanelTabChanged(MysteryPanelTab.COLLECTION);
        }
    }

    /// <summary>
    /// Cheat container visibility follows IsCheating; OnGameTicks fills the cheat timers only while
    /// this container is active.
    /// </summary>
    private void OnIsCheatingChanged()
    {
        CheatContainer.SetActive(ViewModel.UserDataService.UserData.IsCheating);
    }

    /// <summary>
    /// Only deactivates the effect; it keeps its last parent until the next reward moves it.
    /// </summary>
    private void RemoveParticleEffect(GameObject particleEffect)
    {
        particleEffect.SetActive(false);
    }

    /// <summary>
    /// Reparents the particle under the popup positioner and centers it there, so it moves with the
    /// slide tween.
    /// </summary>
    private void MoveCurrencyParticleEffectTo(GameObject particleEffect, GameObject go)
    {
        particleEffect.transform.SetParent(go.transform);
        particleEffect.transform.localPosition = Vector3.zero;
        particleEffect.SetActive(true);
    }

    /// <summary>
    /// The collection indicator shows whenever NewMysterySetCount holds any entry. The box
    /// indicator shows when picks equal MaxMysteryPick. OnMysteryPanelTabChanged hides the
    /// indicator of the tab being entered, and the next change here can show it again.
    /// </summary>
    private void OnNewMysterySetCountChanged()
    {
        if (GameController.Instance.MysteryService.NewMysterySetCount.Count > 0) {
            CollectionIndicator.gameObject.SetActive(true);
        } else {
            CollectionIndicator.gameObject.SetActive(false);
        }

        if (ViewModel.UserDataService.UserData.MysteryBoxPick == ViewModel.UserDataService.MaxMysteryPick) {
            BoxIndicator.gameObject.SetActive(true);
        } else {
            BoxIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A RemainingTicket of zero or less slides the popup down to PopupStartingPoint and then
    /// deactivates it. A positive value shows the gem price of that many tickets and slides the
    /// popup in. The close button sets RemainingTicket to 0, which reaches this method through the
    /// subscription and hides the popup.
    /// </summary>
    private void OnRemainingTicketChanged()
    {
        if (ViewModel.RemainingTicket <= 0)
        {
            Sequence endingSeq = DOTween.Sequence();
            endingSeq.Append(NotEnoughCurrencyPositioner.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration));
            endingSeq.AppendCallback(() =>
            {
                NotEnoughCurrencyContainer.SetActive(false);
            });
            endingSeq.Play();
        }
        else
        {
            NotEnoughCurrencyGemCostLabel.text = GameController.Instance.MysteryService.GetGemAmount(CurrencyType.CURRENCY_TICKET, ViewModel.RemainingTicket).ToString();
            // The positioner is reset to the hidden Y before activation, so every showing slides
            // in from the same point.
            NotEnoughCurrencyPositioner.transform.localPosition = new Vector3(NotEnoughCurrencyPositioner.transform.localPosition.x, PopupStartingPoint, NotEnoughCurrencyPositioner.transform.localPosition.z);
            NotEnoughCurrencyContainer.SetActive(true);

            Sequence startingSeq = DOTween.Sequence();
            startingSeq.SetAutoKill(true);
            startingSeq.Append(NotEnoughCurrencyPositioner.transform.DOLocalMoveY(0f, TweenDuration));
            startingSeq.Play();
        }
    }

    /// <summary>
    /// Shows the completed-set popup for SelectedRewardMysterySet, and the popup removes itself. A
    /// null value only returns, so clearing the property has no visual effect.
    /// </summary>
    private void OnSelectedRewardMysterySetChanged()
    {
        if (ViewModel.SelectedRewardMysterySet == null)
        {
            return;
        }

        SetRewardName.text = string.Format("{0} collection complete!\nRewards granted!", ViewModel.SelectedRewardMysterySet.DisplayName);
        SetRewardGemLabel.text = ViewModel.SelectedRewardMysterySet.RewardGem.ToString();
        SetRewardPositioner.transform.localPosition = new Vector3(SetRewardPositioner.transform.localPosition.x, PopupStartingPoint, SetRewardPositioner.transform.localPosition.z);
        SetParticleEffect.SetActive(true);
        SetRewardContainer.SetActive(true);

        // Timeline with the default TweenDuration of 0.5: slide in over 0.5 s, play the reward
        // sound, hold 3.5 s, slide out over 0.5 s, then hide the container and particle. That is
        // about 4.5 s in all.
        Sequence startingSeq = DOTween.Sequence();
        startingSeq.SetAutoKill(true);
        startingSeq.Append(SetRewardPositioner.transform.DOLocalMoveY(0f, TweenDuration));
        startingSeq.AppendCallback(() => GameController.Instance.SoundService.PlaySoundEffect("OpenBoxRewardItem"));
        startingSeq.AppendInterval(3.5f);
        startingSeq.Append(SetRewardPositioner.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration));
        startingSeq.AppendCallback(() =>
        {
            SetRewardContainer.SetActive(false);
            SetParticleEffect.SetActive(false);
        });
        startingSeq.Play();
    }

    /// <summary>
    /// A null value slides the unlock popup out and deactivates it, which is how
    /// CloseUnlockContentBtn closes it. A non-null value shows the item's ticket cost and that cost
    /// converted to gems by MysteryService.GetGemAmount, then slides the popup in.
    /// </summary>
    private void OnSelectedMysterySetContentChanged()
    {
        if (ViewModel.SelectedMysterySetContentVM == null)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(UnlockContentPositioner.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration));
            seq.AppendCallback(() =>
            {
                UnlockContentContainer.SetActive(false);
            });
            seq.Play();
        }
        else
        {
            TicketCostLabel.text = ViewModel.SelectedMysterySetContentVM.MysterySetContent.TicketCost.ToString();
            GemCostLabel.text = GameController.Instance.MysteryService.GetGemAmount(CurrencyType.CURRENCY_TICKET, ViewModel.SelectedMysterySetContentVM.MysterySetContent.TicketCost).ToString();
            UnlockContentPositioner.transform.localPosition = new Vector3(UnlockContentPositioner.transform.localPosition.x, PopupStartingPoint, UnlockContentPositioner.transform.localPosition.z);
            UnlockContentContainer.SetActive(true);

            Sequence startingSeq = DOTween.Sequence();
            startingSeq.SetAutoKill(true);
            startingSeq.Append(UnlockContentPositioner.transform.DOLocalMoveY(0f, TweenDuration));
            startingSeq.Play();
        }
    }

    /// <summary>
    /// A null selection returns to the collection tab. A selection switches to COLLECTION_CONTENT
    /// and fills the title, progress and reward labels from the MysterySet that MysteryService
    /// resolves for the user set.
    /// </summary>
    private void OnSelectedUserMysterySetChanged()
    {
        if (ViewModel.SelectedUserMysterySet == null)
        {
            OnMysteryPanelTabChanged(MysteryPanelTab.COLLECTION);
        }
        else
        {
            OnMysteryPanelTabChanged(MysteryPanelTab.COLLECTION_CONTENT);

            MysterySet selectedMysterySet = GameController.Instance.MysteryService.GetMysterySet(ViewModel.SelectedUserMysterySet);

            TitleLabel.text = selectedMysterySet.DisplayName;

            int unlockedItemNum = GameController.Instance.MysteryService.GetUnlockedItemCount(selectedMysterySet);
            // The total is the size of the FullMysterySetDict entry whose key has the same
            // MysterySetId; the key is matched by id, not by reference.
            int totalItemNum = GameController.Instance.MysteryService.FullMysterySetDict.Where(x => x.Key.MysterySetId == selectedMysterySet.MysterySetId).FirstOrDefault().Value.Count;

            CollectionRewardTickSprite.gameObject.SetActive(ViewModel.UserDataService.HasUserUnlockItem(selectedMysterySet.RewardContentTypeName, selectedMysterySet.RewardContentId));

            // Example: 4 unlocked out of 10 shows "4 of 10", while 10 out of 10 shows Completed
            // inside an NGUI color tag built from a Color32.
            if (unlockedItemNum == totalItemNum)
            {
                CountLabel.text = string.Format("[{0}]Completed[-]", UnityEngine.ColorUtility.ToHtmlStringRGB(new Color32(23, 204, 57, 255)));
            }
            else
            {
                CountLabel.text = string.Format("{0} of {1}", unlockedItemNum, totalItemNum);
            }

            GemAmountLabel.text = selectedMysterySet.RewardGem.ToString();
        }
    }

    /// <summary>
    /// On the box tab this lowers the music, activates Blocker and runs one sequence. It hides the
    /// boxes, then moves the effect copy to the center and enlarges it (0.7 s). Next it plays the
    /// open sound and particle while punch-rotating (3 s), then shows the reward popup while the
    /// panel is nearly transparent (3.5 s). Finally it restores the boxes and queues their pop-in
    /// animations.
    /// </summary>
    private void OpenBoxPreAnimation()
    {
        // Outside the box tab, no open animation runs and the reward popup uses its delayed entry
        // instead.
        if (ViewModel.MysteryPanelTab != MysteryPanelTab.BOX)
        {
            OnRewardUserMysteryBoxChanged(true);
            return;
        }

        GameController.Instance.SoundService.SetBGMVolume(0.4f);

        Blocker.gameObject.SetActive(true);
        OpenBoxEffectPositioner.transform.position = ViewModel.OpenBoxPosition;
        OpenBoxEffectPositioner.transform.localScale = Vector3.one;
        OpenBoxEffectContainer.gameObject.SetActive(true);

        float moveBoxTime = 0.7f;

        OpenBoxParticle.Stop();

        Sequence startingSeq = DOTween.Sequence();
        startingSeq.SetAutoKill(true);

        // disappear other boxes 
        startingSeq.AppendCallback(() =>
        {
            // Shaking is turned off for every box. The picked box is hidden instantly because
            // OpenBoxEffectPositioner is shown at its position instead, and the other boxes fade
            // out.
            foreach (MysteryBoxElementViewModel box in ViewModel.MysteryBoxList)
            {
                box.ShakeBox = false;

                if (box.UserMysteryBox.UserMysteryBoxId == ViewModel.RewardUserMysteryBox.UserMysteryBoxId)
                {
                    box.BoxFade = MysteryBoxElementViewModel.Transition.InstantOut;
                }
                else
                {
                    box.BoxFade = MysteryBoxElementViewModel.Transition.FadeOut;
                }
            }
        });

        // move box to center
        startingSeq.AppendCallback(() =>
        {
            // Position and scale are set again inside the callback, so the tweens start from the
            // box position at the moment this step runs.
            OpenBoxEffectPositioner.transform.localScale = Vector3.one;
            OpenBoxEffectPositioner.transform.position = ViewModel.OpenBoxPosition;

            OpenBoxEffectPositioner.transform.DOLocalMove(Vector3.zero, moveBoxTime);
            OpenBoxEffectPositioner.transform.DOScale(new Vector3(2.4f, 2.4f, 2.4f), moveBoxTime);
        });
        // AppendCallback takes no time, so this interval lets the two 0.7 s tweens started above
        // finish before the next step.
        startingSeq.AppendInterval(moveBoxTime);

        // Show open box effect
        startingSeq.AppendCallback(() =>
        {
            GameController.Instance.SoundService.PlaySoundEffect("OpenBox");
            OpenBoxParticle.Play();
        });
        // Punch of 20 degrees on Z, with a duration of 3 s, vibrato 5 and elasticity 1; the
        // sequence waits for it to end.
        startingSeq.Append(OpenBoxEffectPositioner.transform.DOPunchRotation(new Vector3(0f, 0f, 20f), 3, 5, 1));
        startingSeq.AppendCallback(() =>
        {
            // Passing false makes the reward popup jump straight to local Y 0, and its own 3.5 s
            // hold matches the interval appended below. Container alpha near zero hides the panel
            // content during that time.
            OnRewardUserMysteryBoxChanged(false);            
            OpenBoxEffectContainer.gameObject.SetActive(false);
            Container.alpha = 0.001f;
        });
        startingSeq.AppendInterval(3.5f);

        // display boxes again
        startingSeq.AppendCallback(() =>
        {
            // The picked box and opened boxes return with InstantIn. Other unopened boxes get
            // InstantInBox, the state from which PopInFromBox is applied in the jump step.
            Container.alpha = 1f;

            foreach (MysteryBoxElementViewModel box in ViewModel.MysteryBoxList)
            {
                box.ShakeBox = false;

                if (box.UserMysteryBox.UserMysteryBoxId != ViewModel.RewardUserMysteryBox.UserMysteryBoxId && box.UserMysteryBox.State != UserMysteryBox.BoxState.OPEN)
                {
                    box.BoxFade = MysteryBoxElementViewModel.Transition.InstantInBox;
                }
                else
                {
                    box.BoxFade = MysteryBoxElementViewModel.Transition.InstantIn;
                }
            }
        });

        // show jump animation
        startingSeq.AppendCallback(() =>
        {
            // Restores music volume to 1, ending the 0.4 level set at the start of the sequence.
            GameController.Instance.SoundService.SetBGMVolume(1f);

            Sequence jumpSeq = DOTween.Sequence();
            jumpSeq.SetAutoKill(true);

            float appearBoxTime = 0.5f;
            float timeCounter = appearBoxTime;

            GameController.Instance.Log("Picks: " + ViewModel.UserDataService.UserData.MysteryBoxPick);

            // With no picks left, every box is revealed: the picked box pops at 0.5 s and each
            // remaining unopened box follows 0.4 s after the previous one. With picks remaining,
            // only the picked box pops, at 0.5 s.
            if (ViewModel.UserDataService.UserData.MysteryBoxPick <= 0)
            {
                int selectBoxCounter = 1;

                foreach (MysteryBoxElementViewModel box in ViewModel.MysteryBoxList)
                {
                    // Each inserted callback captures these locals for its own box.
                    MysteryBoxElementViewModel temp = box;
                    Boolean IsPickedBox = temp.UserMysteryBox.UserMysteryBoxId == ViewModel.RewardUserMysteryBox.UserMysteryBoxId;

                    // Example with boxes A (picked), B (closed), C (open) and D (closed): A pops
                    // at 0.5 s and B at 0.9 s. C gets a 1.3 s callback that changes nothing
                    // because it is open, and D pops at 1.3 s, since the counter only advances
                    // after a closed, unpicked box.
                    timeCounter = appearBoxTime + (selectBoxCounter * 0.4f);

                    if (IsPickedBox)
                    {
                        timeCounter = appearBoxTime;
                    }

                    jumpSeq.InsertCallback(timeCounter, () =>
                    {
                        if (IsPickedBox)
                        {
                            temp.BoxFade = MysteryBoxElementViewModel.Transition.Pop;
                        }
                        else if (temp.UserMysteryBox.State != UserMysteryBox.BoxState.OPEN)
                        {
                            temp.BoxFade = MysteryBoxElementViewModel.Transition.PopInFromBox;
                        }
                    });

                    if (!IsPickedBox && temp.UserMysteryBox.State != UserMysteryBox.BoxState.OPEN)
                    {
                        selectBoxCounter++;
                    }
                }
            }
            else
            {
                foreach (MysteryBoxElementViewModel box in ViewModel.MysteryBoxList)
                {
                    MysteryBoxElementViewModel temp = box;

                    if (temp.UserMysteryBox.UserMysteryBoxId == ViewModel.RewardUserMysteryBox.UserMysteryBoxId)
                    {
                        jumpSeq.InsertCallback(timeCounter, () =>
                        {
                            temp.BoxFade = MysteryBoxElementViewModel.Transition.Pop;

                        });
                    }
                }
            }

            jumpSeq.Play();
        });

        startingSeq.Play();
    }

    /// <summary>
    /// Asset rewards use the asset popup and particle, and currency-like rewards use the currency
    /// popup. A reward type listed in neither group leaves rewardPos null, so no popup, sound or
    /// closing callback runs. With buyDirectly true, entry waits 3.5 s with the open sound and then
    /// slides in; with false, the popup is placed at Y 0 at once, as OpenBoxPreAnimation uses it.
    /// </summary>
    private void OnRewardUserMysteryBoxChanged(Boolean buyDirectly = true)
    {
        GameObject rewardUIContainer = null;
        GameObject rewardPos = null;
        GameObject particleEffect = null;
        Boolean isGemType = false;

        // RewardBoxChangeCommand runs before any reward label below is read from the view model.
        ViewModel.RewardBoxChangeCommand.Execute(null);

        LastRewardType.text = "Last reward: " + ViewModel.RewardUserMysteryBox.RewardType.ToString();

        switch (ViewModel.RewardUserMysteryBox.RewardType)
        {
            case MysteryBoxTypeEnum.Item:
            case MysteryBoxTypeEnum.Furniture:
            case MysteryBoxTypeEnum.Wallpaper:
            case MysteryBoxTypeEnum.FloorTile:
            case MysteryBoxTypeEnum.Pose:
            {
                particleEffect = AssetParticleEffect;
                rewardUIContainer = AssetRewardContainer;
                rewardPos = AssetRewardPositioner;

                // The title depends on whether AssetRewardCollectionThumbnail is null or empty;
                // the shadow label is cleared in both cases.
                if (string.IsNullOrEmpty(ViewModel.AssetRewardCollectionThumbnail))
                {
                    AssetRewardTitleLabel.text = string.Format("You found an item!");
                    AssetRewardTitleShadowLabel.text = string.Format(string.Empty);
                } else
                {
                    AssetRewardTitleLabel.text = string.Format("Collection item found!!");
                    AssetRewardTitleShadowLabel.text = string.Format(string.Empty);
                }

                AssetRewardNameLabel.text = string.Format(ViewModel.RewardUserMysteryBox.DisplayName(ViewModel.UserDataService));

                // With a RewardAssetSet, the set block shows the set name and progress, for
                // example "3 of 8 found". Without one, the block is hidden and its labels are
                // cleared.
                if (ViewModel.RewardAssetSet != null)
                {
                    AssetRewardSetContainer.SetActive(true);

                    int unlockedItemNum = GameController.Instance.MysteryService.GetUnlockedItemCount(ViewModel.RewardAssetSet);
                    int totalItemNum = GameController.Instance.MysteryService.FullMysterySetDict.Where(x => x.Key.MysterySetId == ViewModel.RewardAssetSet.MysterySetId).FirstOrDefault().Value.Count;

                    AssetRewardCollectionLabel.text = string.Format("{0}", ViewModel.RewardAssetSet.DisplayName);
                    AssetCountLabel.text = string.Format("{0} of {1} found", unlockedItemNum, totalItemNum);
                } else
                {
                    AssetRewardSetContainer.SetActive(false);

                    AssetRewardCollectionLabel.text = string.Empty;
                    AssetCountLabel.text = string.Empty;
                }

                break;
            }

            case MysteryBoxTypeEnum.LowCash:
            case MysteryBoxTypeEnum.MediumCash:
            case MysteryBoxTypeEnum.HighCash:
            case MysteryBoxTypeEnum.LowGem:
            case MysteryBoxTypeEnum.HighGem:
            case MysteryBoxTypeEnum.Ticket:
            case MysteryBoxTypeEnum.XP:
            {
                particleEffect = CurrencyParticleEffect;
                rewardUIContainer = CurrencyRewardContainer;
                rewardPos = CurrencyRewardPositioner;

                string rewardName = ViewModel.RewardUserMysteryBox.DisplayName(ViewModel.UserDataService);

                // The names "gem" and "ticket" end the title with an ellipsis. Any other name is
                // appended followed by "!", with no separator added by the format.
                CurrencyRewardTitleLabel.text = string.Format("You found{0}", (rewardName == "gem")?"...":(rewardName == "ticket")?"...": rewardName + "!");
                CurrencyRewardTitleShadowLabel.text = string.Format(string.Empty);
                // Shows the amount, followed by the name pluralized by PluralService for that
                // amount.
                CurrencyRewardNameLabel.text = string.Format("{0} {1}", ViewModel.RewardUserMysteryBox.Amount, PluralService.Plural(rewardName, ViewModel.RewardUserMysteryBox.Amount));

                break;
            }
        }

        if (rewardPos != null)
        {
            // The sparkle is set on every popup, so it turns off again for rewards that are not
            // gems.
            isGemType = (ViewModel.RewardUserMysteryBox.RewardType == MysteryBoxTypeEnum.LowGem || ViewModel.RewardUserMysteryBox.RewardType == MysteryBoxTypeEnum.HighGem);
            CurrencySparkleEffect.SetActive(isGemType);

            // Set Particle Pos and Parent
            MoveCurrencyParticleEffectTo(particleEffect, rewardPos);

            // The popup starts at the hidden Y before its container is activated.
            rewardPos.transform.localPosition = new Vector3(rewardPos.transform.localPosition.x, PopupStartingPoint, rewardPos.transform.localPosition.z);
            rewardUIContainer.SetActive(true);

            Sequence startingSeq = DOTween.Sequence();
            startingSeq.SetAutoKill(true);

            if (buyDirectly)
            {
                startingSeq.AppendCallback(() => GameController.Instance.SoundService.PlaySoundEffect("OpenBox"));
                startingSeq.AppendInterval(3.5f);
                startingSeq.Append(rewardPos.transform.DOLocalMoveY(0f, TweenDuration));
            }
            else
            {
                startingSeq.Append(rewardPos.transform.DOLocalMoveY(0f, 0f));
            }

            // The reward-type sound plays once the popup has arrived; the popup then holds 3.5 s
            // and slides back to PopupStartingPoint.
            startingSeq.AppendCallback(() => 
            {
                PlaySound(ViewModel.RewardUserMysteryBox.RewardType);   
            });
            startingSeq.AppendInterval(3.5f);
            startingSeq.Append(rewardPos.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration));

            // Closing step: hides the popup and particle, releases Blocker and runs
            // SetContentChangeCommand. FinishRewardItemUICommand runs only when the panel is not
            // on the box tab.
            startingSeq.AppendCallback(() =>
            {
                rewardUIContainer.SetActive(false);
                RemoveParticleEffect(particleEffect);

                if (ViewModel.MysteryPanelTab != MysteryPanelTab.BOX)
                {
                    ViewModel.FinishRewardItemUICommand.Execute(null);
                }

                Blocker.gameObject.SetActive(false);

                ViewModel.SetContentChangeCommand.Execute(null);
            });                        

            startingSeq.Play();
        }
    }

    /// <summary>
    /// Item and Pose share one sound, the three cash types another, and the two gem types a third.
    /// Furniture, wallpaper, floor tiles, tickets and XP share a fourth. The switch reads
    /// ViewModel.RewardUserMysteryBox.RewardType, and types not listed play nothing.
    /// </summary>
    private void PlaySound(MysteryBoxTypeEnum type)
    {
        switch (ViewModel.RewardUserMysteryBox.RewardType)
        {
            //Asset box
            case MysteryBoxTypeEnum.Item:
            case MysteryBoxTypeEnum.Pose:
                GameController.Instance.SoundService.PlaySoundEffect("OpenBoxItem");
                break;

            case MysteryBoxTypeEnum.LowCash:
            case MysteryBoxTypeEnum.MediumCash:
            case MysteryBoxTypeEnum.HighCash:
                GameController.Instance.SoundService.PlaySoundEffect("CollectMoney");
                break;

            case MysteryBoxTypeEnum.LowGem:
            case MysteryBoxTypeEnum.HighGem:
                GameController.Instance.SoundService.PlaySoundEffect("OpenBoxGem");
                break;

            //XP ticket box
            case MysteryBoxTypeEnum.Furniture:
            case MysteryBoxTypeEnum.Wallpaper:
            case MysteryBoxTypeEnum.FloorTile:
            case MysteryBoxTypeEnum.Ticket:
            case MysteryBoxTypeEnum.XP:
                GameController.Instance.SoundService.PlaySoundEffect("OpenBoxTicketXPFurniture");
                break;
        }
    }

    /// <summary>
    /// Hides every popup at start, shows the refresh gem cost and wires the NGUI click listeners.
    /// Listeners are added with +=, so this method must run only once per view load.
    /// </summary>
    private void InitObjects()
    {
        Blocker.SetActive(false);
        RefreshCostLabel.text = GameController.Instance.MysteryService.MysteryBoxRefreshGemCost.ToString();

        InfoContainer.SetActive(false);
        TicketInfoContainer.SetActive(false);
        AssetRewardContainer.SetActive(false);
        CurrencyRewardContainer.SetActive(false);
        UnlockContentContainer.SetActive(false);
        NotEnoughCurrencyContainer.SetActive(false);
        SetRewardContainer.SetActive(false);
        OpenBoxEffectContainer.SetActive(false);

        // Each cheat button sets the matching next-ticket date to the current unbiased UTC time
        // and saves, so the countdowns in OnGameTicks reach zero.
        UIEventListener.Get(CleanupTTimerBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.UserDataService.UserData.NextCleanupTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime();
            ViewModel.UserDataService.UserData.Save();
        };

        UIEventListener.Get(DressFrintureTTimerBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.UserDataService.UserData.NextSpendGemTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime();
            ViewModel.UserDataService.UserData.Save();
        };

        UIEventListener.Get(VoteTTimerBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.UserDataService.UserData.NextVoteTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime();
            ViewModel.UserDataService.UserData.Save();
        };

        // These listeners drive the info popups directly rather than through view model commands.
        UIEventListener.Get(TopTicketBtn.gameObject).onClick += OnTicketInfoBtnClicked;
        UIEventListener.Get(TicketInfoOkayBtn.gameObject).onClick += OnTicketInfoOkayBtnClicked;

        UIEventListener.Get(InfoBtn.gameObject).onClick += OnInfoBtnClicked;
        UIEventListener.Get(InfoOkayBtn.gameObject).onClick += OnInfoCloseBtnClicked;

        UIEventListener.Get(ContentBackBtn.gameObject).onClick += (GameObject go) =>
        {
            OnMysteryPanelTabChanged(MysteryPanelTab.COLLECTION);
        };

        // Both unlock buttons buy the selected collection item, differing only in the currency
        // passed.
        UIEventListener.Get(TicketBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.BuySelectedMysterySetContent(CurrencyType.CURRENCY_TICKET);
        };

        UIEventListener.Get(GemBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.BuySelectedMysterySetContent(CurrencyType.CURRENCY_GEM);
        };            

        // Clearing the selection runs OnSelectedMysterySetContentChanged through the subscription,
        // and that handler slides the popup out.
        UIEventListener.Get(CloseUnlockContentBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.SelectedMysterySetContentVM = null;
        };

        // Setting RemainingTicket to 0 makes OnRemainingTicketChanged hide the popup.
        UIEventListener.Get(CloseNotEnoughCurrencyBtn.gameObject).onClick += (GameObject go) =>
        {
            ViewModel.RemainingTicket = 0;
        };
    }

    /// <summary>
    /// Closing slides the positioner back to PopupStartingPoint and deactivates the container only
    /// when the tween completes.
    /// </summary>
    private void OnTicketInfoOkayBtnClicked(GameObject go)
    {
        TicketInfoPositioner.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration).OnComplete(() => {
            TicketInfoContainer.SetActive(false);
        });
    }

    /// <summary>
    /// Cheating users get no ticket info popup from this button.
    /// </summary>
    private void OnTicketInfoBtnClicked(GameObject go)
    {
        if (!ViewModel.UserDataService.UserData.IsCheating)
        {
            TicketInfoContainer.SetActive(true);
            TicketInfoPositioner.transform.localPosition = new Vector3(TicketInfoContainer.transform.localPosition.x, PopupStartingPoint, TicketInfoContainer.transform.localPosition.z);
            TicketInfoPositioner.transform.DOLocalMoveY(0f, TweenDuration);
        }
    }

    private void OnInfoCloseBtnClicked(GameObject go)
    {
        InfoPositioner.transform.DOLocalMoveY(PopupStartingPoint, TweenDuration).OnComplete(() => {
            InfoContainer.SetActive(false);
        });
    }

    /// <summary>
    /// Opening activates the container, places the positioner at the hidden Y and slides it to 0
    /// with a single tween.
    /// </summary>
    private void OnInfoBtnClicked(GameObject go)
    {
        InfoContainer.SetActive(true);
        InfoPositioner.transform.localPosition = new Vector3(InfoContainer.transform.localPosition.x, PopupStartingPoint, InfoContainer.transform.localPosition.z);
        InfoPositioner.transform.DOLocalMoveY(0f, TweenDuration);
    }

    /// <summary>
    /// Registers OnGameTicks under TIME_KEY once server time is ready. Becoming not ready does not
    /// unregister it; only ViewDidDisappear does.
    /// </summary>
    private void OnServerTimeReadyChanged()
    {
        if (ViewModel.IsServerTimeReady)
        {
            GameController.Instance.AddGameTickAction(TIME_KEY, OnGameTicks);
        }
    }

    private void OnMysteryBoxPickChanged(Boolean isInit)
    {
        GameController.Instance.Log("OnMysteryBoxPickChanged");
        if (ViewModel.UserDataService.UserData.MysteryBoxPick > 0)
        {
            // Examples: 1 gives "Pick a Box!" and 3 gives "Pick 3 Boxes!".
            PickLabel.text = string.Format("Pick {0} Box{1}!", ViewModel.UserDataService.UserData.MysteryBoxPick != 1 ? ViewModel.UserDataService.UserData.MysteryBoxPick.ToString(): "a", ViewModel.UserDataService.UserData.MysteryBoxPick > 1 ? "es" : string.Empty);
            InfoBtn.gameObject.SetActive(true);
            RefreshBtn.gameObject.SetActive(false);
        }
        else
        {
            // isInit is true only for the call in ViewDidLoad, so a zero count at open reads as
            // waiting, and a count that later drops to zero reads as a result.
            if (isInit)
            {
                PickLabel.text = string.Format("Next mystery box soon!");
                RefreshTitleLabel.text = "Now";
            }
            else
            {
                PickLabel.text = string.Format("Result");
                RefreshTitleLabel.text = "Again";
            }

            InfoBtn.gameObject.SetActive(false);
            // The refresh button appears only while UserGem is below ViewModel.MaxGemAmount.
            if(ViewModel.UserDataService.UserData.UserGem < ViewModel.MaxGemAmount)
            {
                RefreshBtn.gameObject.SetActive(true);
            }
            else
            {
                RefreshBtn.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Applies a tab's layout: lights its toggle, sets the back button, main title and background
    /// height, and hides the indicator of the tab being entered. It does not change
    /// ViewModel.MysteryPanelTab.
    /// </summary>
    private void OnMysteryPanelTabChanged(MysteryPanelTab tab)
    {
        GameController.Instance.LogWarning("Change Tab: " + tab);
        MysteryPanelTab targetTab = tab;

        // NONE means the view model's current tab is used.
        if (targetTab == MysteryPanelTab.NONE)
        {
            targetTab = ViewModel.MysteryPanelTab;
        }

        ToggleManager.SetOn(targetTab.ToString()); 

        switch (targetTab)
        {
            case MysteryPanelTab.BOX:
                ContentBackBtn.gameObject.SetActive(false);
                Background.height = NormalHeight;
                BoxIndicator.SetActive(false);
                MainTitleLabel.gameObject.SetActive(true);
                break;

            case MysteryPanelTab.COLLECTION:
                ContentBackBtn.gameObject.SetActive(false);
                Background.height = NormalHeight;
                CollectionIndicator.SetActive(false);
                MainTitleLabel.gameObject.SetActive(true);
                break;

            // The contents view keeps the collection toggle lit. It uses the full background
            // height for more than 6 items and the height shortened by one grid row otherwise.
            case MysteryPanelTab.COLLECTION_CONTENT:
                ContentBackBtn.gameObject.SetActive(true);
                ToggleManager.ForceLightUp(MysteryPanelTab.COLLECTION.ToString());

                if (ViewModel.MysterySetContentList.Count > 6)
                {
                    Background.height = NormalHeight;
                }
                else
                {
                    Background.height = ShortenHeight;
                }

                MainTitleLabel.gameObject.SetActive(false);
                break;
        }
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        // When the panel opens with a nonzero Para.SelectedSetId, the matching user set is
        // selected through OnSetSelected.
        if (ViewModel.Para.SelectedSetId != 0)
        {
            UserMysterySet selectedSet = ViewModel.MysterySetList.Where(x => x.UserMysterySet.MysterySetId == ViewModel.Para.SelectedSetId).Select(x => x.UserMysterySet).FirstOrDefault();
            ViewModel.OnSetSelected(selectedSet);
        }    
    }

    public override void ViewDidDisappear(bool animated)
    {
        base.ViewDidDisappear(animated);

        // Stops the tick updates once the panel is gone.
        GameController.Instance.RemoveGameTickAction(TIME_KEY);
    }

    /// <summary>
    /// Each tick updates the refresh countdown, updates the cheat countdowns while their container
    /// is active, and sometimes shakes one random box. Exceptions are caught and logged as
    /// warnings.
    /// </summary>
    public void OnGameTicks(float gameTime)
    {
        try
        {
            // Unity's overloaded equality treats a destroyed object as null, so a tick arriving
            // after destruction returns early.
            if (this == null || this.gameObject == null)
            {
                return;
            }

            TimeSpan duration = GameController.Instance.MysteryService.RefreshRemainTime;

            if (duration.TotalSeconds >= 0)
            {
                TimerLabel.text = ViewModel.GetTimeString(duration);
            }
            else
            {
                TimerLabel.text = "Expiring";
            }

            if (CheatContainer.activeSelf)
            {
                // Each cheat countdown is the stored UTC date minus the current unbiased UTC time.
                CleanupTTimer.text = "Cleanup: " + ViewModel.GetTimeString(ViewModel.UserDataService.UserData.NextCleanupTicketDate.Subtract(UnbiasedTime.Instance.Now(true).ToUniversalTime()));
                DressFrintureTTimer.text = "Design: " + ViewModel.GetTimeString(ViewModel.UserDataService.UserData.NextSpendGemTicketDate.Subtract(UnbiasedTime.Instance.Now(true).ToUniversalTime()));
                VoteTTimer.text = "Vote: " + ViewModel.GetTimeString(ViewModel.UserDataService.UserData.NextVoteTicketDate.Subtract(UnbiasedTime.Instance.Now(true).ToUniversalTime()));
            }

            // Random.Next(0, Count) picks an index from 0 to Count - 1; the Count check keeps it
            // from drawing on an empty list.
            if (CanShakeBox(gameTime) && ViewModel.MysteryBoxList.Count > 0)
            {
                ViewModel.MysteryBoxList[ViewModel.UserDataService.Random.Next(0, ViewModel.MysteryBoxList.Count)].ShakeBox = true;
            }
        }
        catch (Exception ex)
        {
            GameController.Instance.LogWarning(ex.ToString());
        }
    }

    /// <summary>
    /// Returns true at most once per scheduled time and then reschedules: Random.Next(0, 401) / 100
    /// gives a delay from 0 to 4.00 s in steps of 0.01. Example: gameTime 10 with a roll of 250
    /// sets the next shake to 12.5. The field starts at 1, so no shake happens before gameTime 1.
    /// </summary>
    private Boolean CanShakeBox(float gameTime)
    {
        if (_NextShakeTime <= gameTime)
        {
            _NextShakeTime = gameTime + (ViewModel.UserDataService.Random.Next(0, 400+1)/100f);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Wraps the text in an NGUI color tag, and [-] ends the color.
    /// </summary>
    private string ConvertBlue(string text)
    {
        return string.Format("[057ed8]{0}[-]", text);
    }
}
