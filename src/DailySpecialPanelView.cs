/*
 * Drives a daily-special shop panel: ViewDidLoad binds buttons, the item list, the thumbnail, the
 * name and the background to the view model, and subscribes to tab and reward-target changes. A
 * tab change resizes the item grid and swaps between the item list and an empty-list message. A
 * reward-target change plays a timed slide-in popup behind an input blocker, then tells the view
 * model it finished. Each game tick refreshes the countdown label until ViewDidDisappear
 * unregisters the tick callback under the same key.
 */
using System;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using DG.Tweening;
using UnityEngine;

[Cirrious.MvvmCross.Unity.Views.MvxUnityView("Views/UI/DailySpecialPanelView")]
public class DailySpecialPanelView
    : BaseCollectionViewController<DailySpecialPanelViewModel>
{
    /// <summary>
    /// The key under which OnGameTicks is registered with GameController in ViewDidLoad and removed
    /// in ViewDidDisappear, so both calls must use this same value.
    /// </summary>
    public static readonly String TIME_KEY = "DailySpecialPanelTimer";
    [SerializeField]
    public UIButton CloseButton;
    [SerializeField]
    public UIButton TryButton;
    [SerializeField]
    public UILabel TitleLabel;
    [SerializeField]
    public UILabel TimerLabel;
    [SerializeField]
    public ToggleManager ToggleManager;
    [SerializeField]
    public UITexture BGTexture;
    [SerializeField]
    public GameObject ToggleButtons;
    [SerializeField]
    public GameObject BottomContainer;
    [SerializeField]
    public UILabel Message;
    [SerializeField]
    public UIScrollView ItemScrollView;
    [SerializeField]
    public GameObject ResetLabelContainer;
    [SerializeField]
    public UIGrid ItemGrid;
    [SerializeField]
    public UIDragScrollView DragView;

    [SerializeField]
    [Header("Extra Panel")]
    public GameObject AssetRewardContainer;
    [SerializeField]
    [Header("Extra Panel")]
    public GameObject AssetRewardPositioner;
    [SerializeField]
    public UILabel AssetRewardCollectionLabel;
    [SerializeField]
    public UILabel AssetRewardNameLabel;
    [SerializeField]
    public UITexture AssetRewardThumbnail;

    [SerializeField]
    public GameObject Blocker;

    /// <summary>
    /// The local Y the reward popup is placed at before it shows and slides back to before it
    /// hides.
    /// </summary>
    public float PopupStartingPoint = -800f;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<DailySpecialPanelView, DailySpecialPanelViewModel>();

        set.Bind(CloseButton)
            .To(vm => vm.CloseCommand);

        // The source wraps CollectionView and is bound to ItemList below, so the item cells follow
        // the view model's list.
        MvxCollectionViewSource source = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = source;

        // Each weak subscription is passed to AddDisposable so it is released with the view.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DailySpecialTab, (s, e) =>
            {
                OnMDailySpecialPanelTabChanged(ViewModel.DailySpecialTab);
            })
        );

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TargetDressupObject, (s, e) =>
            {
                OnTargetDressupObjectChanged();
            })
        );

        set.Bind(source).To(vm => vm.ItemList);

        set.Bind(TryButton).To(vm => vm.TryCommand);

        set.Bind(AssetRewardThumbnail).To(vm => vm.TargetDressupObjectThumbnail);
        set.Bind(AssetRewardNameLabel).To(vm => vm.TargetDressupObjectName);

        set.Bind(BGTexture).To(vm => vm.BackgroundTextureName);

        // The bindings declared on set above take effect only once Apply runs.
        set.Apply();

        this.ToggleManager.OnToggleButtonClick += (UIButton btn) =>
        {
            // Only a toggle whose item Name equals the text of DAILY_SPECIAL selects that tab; any
            // other toggle selects ON_SALE.
            DailySpecialPanelTab tab = this.ToggleManager.GetToggleItem(btn).Name.Equals(DailySpecialPanelTab.DAILY_SPECIAL.ToString()) ? DailySpecialPanelTab.DAILY_SPECIAL : DailySpecialPanelTab.ON_SALE;
            ViewModel.PanelTabCommand.Execute(tab);
        };

        // This runs after the subscriptions, so if the command changes DailySpecialTab, the
        // handler above lays out the panel for the first tab.
        if (ViewModel.EnableDailySpecialTab)
        {
            ViewModel.PanelTabCommand.Execute(DailySpecialPanelTab.DAILY_SPECIAL);
        }
        else
        {
            ViewModel.PanelTabCommand.Execute(DailySpecialPanelTab.ON_SALE);
        }

        GameController.Instance.AddGameTickAction(TIME_KEY, this.OnGameTicks);

        // The popup and blocker start hidden; only OnTargetDressupObjectChanged shows them.
        this.AssetRewardContainer.SetActive(false);
        this.Blocker.gameObject.SetActive(false);
    }

    private void OnTargetDressupObjectChanged()
    {
        // The collection label depends on the current tab: any tab other than DAILY_SPECIAL gets
        // the longer text.
        this.AssetRewardCollectionLabel.text =  ViewModel.DailySpecialTab != DailySpecialPanelTab.DAILY_SPECIAL ? "Can be ordered and worn" : "Can be worn";


        // The blocker stays active for the whole animation and is hidden in the last callback.
        this.Blocker.gameObject.SetActive(true);

        this.AssetRewardPositioner.transform.localPosition = new Vector3(this.AssetRewardPositioner.transform.localPosition.x, this.PopupStartingPoint, this.AssetRewardPositioner.transform.localPosition.z);


        this.AssetRewardContainer.SetActive(true);
        Sequence s = DOTween.Sequence();
        s.SetAutoKill(true);
        // With a zero duration the popup snaps from PopupStartingPoint to y=0. The sound then
        // plays, the popup holds for 3.5 s and slides back over 0.5 s, about 4 s in total.
        s.Append(this.AssetRewardPositioner.transform.DOLocalMoveY(0f, 0f));
        s.AppendCallback(() =>
        {
            GameController.Instance.SoundService.PlaySoundEffect("OpenBoxItem", false);
        });
        s.AppendInterval(3.5f);
        s.Append(this.AssetRewardPositioner.transform.DOLocalMoveY(this.PopupStartingPoint, 0.5f));
        // Runs after the slide-back ends: it hides the popup and blocker, then
        // RewardEffectFinishCommand lets the view model react.
        s.AppendCallback(() =>
        {

            this.AssetRewardContainer.SetActive(false);


            this.Blocker.gameObject.SetActive(false);
            ViewModel.RewardEffectFinishCommand.Execute(null);
        });
        s.Play();
    }

    public override void ViewDidDisappear(Boolean animated)
    {
        base.ViewDidDisappear(animated);

        // Removing the tick action stops OnGameTicks from touching this view after it disappears.
        GameController.Instance.RemoveGameTickAction(TIME_KEY);
        BGTexture.mainTexture = null;
    }

    private void OnMDailySpecialPanelTabChanged(DailySpecialPanelTab tab)
    {
        GameController.Instance.LogWarning("Change Tab: " + tab);
       
        DailySpecialPanelTab tab2 = tab;
        // NONE falls back to the view model's current tab.
        if (tab2 == DailySpecialPanelTab.NONE)
        {
            tab2 = ViewModel.DailySpecialTab;
        }

        this.ToggleManager.SetOn(tab2.ToString());

        Message.text = String.Empty;

        // With 3 items the cells are 190 wide and the drag view is hidden; with 6 items they are
        // 178 wide and dragging is enabled so the list can scroll.
        ItemGrid.cellWidth = ViewModel.ItemList.Count <= 4 ? 190 : 178;
        ItemGrid.Reposition();

        DragView.gameObject.SetActive(ViewModel.ItemList.Count > 4);

        switch (tab2)
        {
            case DailySpecialPanelTab.DAILY_SPECIAL:

                // An empty list shows a message and hides the background and bottom bar; any items
                // restore them.
                if (ViewModel.ItemList.Count == 0)
                {
                    Message.text = "More special items coming soon!";
                    BGTexture.gameObject.SetActive(false);
                    BottomContainer.SetActive(false);
                }
                else
                {
                    BGTexture.gameObject.SetActive(true);
                    BottomContainer.SetActive(true);
                }

                break;
            case DailySpecialPanelTab.ON_SALE:

                if (ViewModel.ItemList.Count == 0)
                {
                    Message.text = "More items for sale coming soon";
                    BGTexture.gameObject.SetActive(false);
                    BottomContainer.SetActive(false);
                }
                else
                {
                    BGTexture.gameObject.SetActive(true);
                    BottomContainer.SetActive(true);
                }

                break;
        }

        // The scroll view is reset after the grid is repositioned, so a new tab starts at the
        // list's beginning.
        this.ItemScrollView.ResetPosition();
    }

    public void OnGameTicks(float gameTime)
    {
        try
        {
            if (this == null || this.gameObject == null)
            {
                return;
            }

            // The remaining time is read fresh on every tick from the user data service.
            TimeSpan timeLeft = ViewModel.UserDataService.DailySpecialTimeRemaining;


            // With 90 s left, the container is shown and the label gets GetTimeString's text; with
            // a negative value, the container is hidden and the label is set to "Expiring".
            ResetLabelContainer.SetActive(timeLeft.TotalSeconds >= 0);

            if (timeLeft.TotalSeconds >= 0)
            {
                TimerLabel.text = ViewModel.GetTimeString(timeLeft);
            }
            else
            {
                TimerLabel.text = "Expiring";
            }
        }
        catch (Exception ex)
        {
            // The exception is logged as a warning so it doesn't escape the tick callback.
            GameController.Instance.LogWarning(ex + "");
        }
    }
}
