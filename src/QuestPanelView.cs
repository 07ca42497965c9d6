/*
 * Drives a quest panel with three pages (quest list, task detail, completed quests), each shown
 * when the matching view-model check returns true. ViewDidLoad wires list sources, buttons and
 * visibility bindings, weakly subscribes to view-model changes, applies the bindings, then runs
 * StateChanged and UpdateContent once so the first frame already matches the view model. On the
 * task page, StateChanged fills the labels, hides zero rewards and registers a game-tick timer
 * that OnGameTicks uses to show the time left; ViewWillDisappear removes that timer.
 * GameController.Instance.IsQuestPanelViewShowing is set true on load and false in Dispose.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using EvdaFen.MvvmCross.ViewModels;
using UIKit;
using UnityEngine;

[MvxUnityView("Views/UI/NewQuestPanelView")]
public class QuestPanelView : BaseViewController<QuestPanelViewModel>
{
    public UIPanel QuestPanel;
    public UIPanel TaskPanel;
    public UIPanel QuestCompletedPanel;
    public UIButton BtnClose;
    public UIButton BtnTaskBack;
    public UIButton BtnQuestCompletedBack;
    public UIButton BtnShowCompleted;
    public UIToggle CityToggle;
    public UIButton BtnReplay;

    public UILabel LabelQuestTitle;
    public UILabel LabelQuestDetail;
    public UILabel LabelQuestRewardGems;
    public UILabel LabelQuestRewardCoins;
    public UILabel LabelQuestRewardTickets;
    public UILabel LabelQuestRewardExp;
    public UIGrid Grid;

    public UILabel LabelQuestCompletedTitle;

    public GameObject ImageUnlockContainer;
    public UITexture TextureUnlock;

    public GameObject ImageUnlockContainer2;
    public UISprite ImageUnlock;

    public UISprite IconBg;
    public UILabel LabelQuestTag;

    public UITexture TextureCharacter;
    public UISprite ImageCharacter;

    public UICollectionView QuestList;
    public UICollectionView TaskList;
    public UICollectionView QuestCompletedList;

    public UIWrapGridContent QuestCompletedWrapContent;

    public UIGrid QuestGrid;
    public UIScrollView QuestScrollView;

    public GameObject TimerContainer;
    public GameObject TimeImageContainer;
    public GameObject BrandContainer;

    public UILabel TimeCounterText;

    public UISprite BrandSprite;
    public UITexture BrandTexture;

    public UISprite UnknownSprite;
    public UILabel UnlockSpecialDealLabel;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        // Shared flag on the game controller, reset to false only in Dispose.
        GameController.Instance.IsQuestPanelViewShowing = true;
        var set = this.CreateBindingSet<QuestPanelView, QuestPanelViewModel>();

        // Each collection view gets its own source, assigned as its Source before binding so the
        // bound view-model list has somewhere to go.
        var listViewSource = new MvxCollectionViewSource(QuestList);
        QuestList.Source = listViewSource;
        set.Bind(listViewSource)
            .To(vm => vm.QuestList);

        var taskListViewSource = new MvxCollectionViewSource(TaskList);
        TaskList.Source = taskListViewSource;
        set.Bind(taskListViewSource)
            .To(vm => vm.TaskList);

        var questCompletedListViewSource = new MvxCollectionViewSource(QuestCompletedList);
        QuestCompletedList.Source = questCompletedListViewSource;
        set.Bind(questCompletedListViewSource)
            .To(vm => vm.QuestCompletedList);

        set.Bind(BtnClose).To(vm => vm.CloseCommand);
        set.Bind(BtnReplay.gameObject).For("active").To(vm => vm.HaveStory);
        set.Bind(BtnReplay).To(vm => vm.ReplayCommand);
        set.Bind(BtnTaskBack).To(vm => vm.BackCommand);
        set.Bind(BtnQuestCompletedBack).To(vm => vm.BackCommand);
        set.Bind(BtnShowCompleted).To(vm => vm.ShowCompletedCommand);
        // Changing the toggle updates ThisCityOnlyOn, and the subscription below then reloads the
        // quest list through UpdateQuestList.
        set.Bind(CityToggle).To(vm => vm.ThisCityOnlyOn);

        set.Bind(TextureUnlock.gameObject).For("active").To(vm => vm.ShowRewardItem);
        // Converters.Not inverts ShowRewardItem, so this sprite is active exactly when the reward
        // texture and brand container are not.
        set.Bind(UnknownSprite.gameObject).For("active").To(vm => vm.ShowRewardItem).WithConversion(Converters.Not);
        set.Bind(BrandContainer.gameObject).For("active").To(vm => vm.ShowRewardItem);
        set.Bind(TextureUnlock).To(vm => vm.UnlockTextureName);

        set.Bind(ImageUnlockContainer).For("active").To(vm => vm.UnlockTextureName).WithConversion(Converters.NotNull);

        set.Bind(BrandTexture.gameObject).For("active").To(vm => vm.CollectionSpriteName).WithConversion(Converters.NotNull);
        set.Bind(BrandTexture).To(vm => vm.CollectionSpriteName);

        set.Bind(ImageUnlock.gameObject).For("active").To(vm => vm.ShowRewardItem);
        set.Bind(ImageUnlockContainer2).For("active").To(vm => vm.UnlockImageName).WithConversion(Converters.NotNull);
        set.Bind(ImageUnlock).To(vm => vm.UnlockImageName);

        set.Bind(IconBg.gameObject).For("active").To(vm => vm.IconBgEnabled);

        set.Bind(TextureCharacter).To(vm => vm.CharacterTextureName);
        set.Bind(ImageCharacter.gameObject).For("active").To(vm => vm.CharacterTextureName).WithConversion(Converters.IsNull);

        set.Bind(UnlockSpecialDealLabel).To(vm => vm.UnlockSpecialDealName);

        // Set update
        this.ViewModel.WeakSubscribe(() => this.ViewModel.StateChanged,
                           this.StateChanged);
        this.ViewModel.WeakSubscribe(() => this.ViewModel.UpdateContent,
                           this.UpdateContent);
        this.ViewModel.WeakSubscribe(() => this.ViewModel.ThisCityOnlyOn,
                           this.UpdateQuestList);

        // Bindings are applied before the manual calls below so the handlers read values the
        // bindings have already pushed.
        set.Apply();
        TextureUnlock.onChange += onChange;
        // Both handlers ignore their arguments, so null sender and args are enough to force the
        // initial layout.
        StateChanged(null, null);
        UpdateContent(null, null);

        // Subscribed after the initial calls, so the wrap content's maxIndex is only set when
        // QuestCompletedLength changes later, not once at load.
        this.ViewModel.WeakSubscribe(() => this.ViewModel.QuestCompletedLength,
            (s, e) => { SetQuestCompletedListLength(); });

        // The wrap content calls this as rows are recycled during scrolling.
        QuestCompletedWrapContent.onInitializeItem = onInitializeItem;
    }

	/// <summary>
	/// Runs when TextureUnlock changes and picks one of two layouts. A name containing "Occasions"
	/// gets a 50x50 dark-tinted icon at (-1.1, 7); any other non-null name gets a 91x91 untinted
	/// image at (-1.3, 10.87). A null name leaves the widget as it was. MakePixelPerfect runs
	/// before the explicit width and height so the fixed sizes win, and MarkAsChanged makes the
	/// widget redraw.
	/// </summary>
	private void onChange()
    {
        if (this.ViewModel.UnlockTextureName != null && this.ViewModel.UnlockTextureName.Contains("Occasions"))
        {
            this.TextureUnlock.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            this.TextureUnlock.MakePixelPerfect();
            this.TextureUnlock.color = new Color(0.26f, 0.22f, 0.21f);
            this.TextureUnlock.gameObject.transform.localPosition = new Vector3(-1.1f, 7f, 0f);
            this.TextureUnlock.width = 50;
            this.TextureUnlock.height = 50;
            this.TextureUnlock.MarkAsChanged();
        }
        else if(this.ViewModel.UnlockTextureName != null)
        {
            this.TextureUnlock.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            this.TextureUnlock.MakePixelPerfect();
            this.TextureUnlock.color = Color.white;
            this.TextureUnlock.gameObject.transform.localPosition = new Vector3(-1.3f, 10.87f, 0f);
            this.TextureUnlock.width = 91;
            this.TextureUnlock.height = 91;
            this.TextureUnlock.MarkAsChanged();
        }
    }
    public void StateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        QuestPanel.gameObject.SetActive(ViewModel.IsQuestPage());
        TaskPanel.gameObject.SetActive(ViewModel.IsTaskPage());
        QuestCompletedPanel.gameObject.SetActive(ViewModel.IsQuestCompletedPage());

        // Only the task page fills labels and runs the timer; the other pages only toggle panel
        // visibility.
        if (ViewModel.IsTaskPage())
        {
            // Only time-limited, duration and event quests get the ticking timer, registered under
            // the key ViewWillDisappear removes. OnGameTicks is also called at once so the
            // countdown text is filled before the first tick.
            if (ViewModel._SelectedQuest != null &&
                (ViewModel._SelectedQuest.QuestInfo.IsTimeLimitQuest
                || ViewModel._SelectedQuest.QuestInfo.IsDurationQuest
                || ViewModel._SelectedQuest.QuestInfo.IsQuestEvent))
            {
                GameController.Instance.AddGameTickAction("TaskPanelViewTimer", OnGameTicks);
                OnGameTicks(EvdaFen.GameTime.Time);
            }

            // Same condition as above, so the timer area is hidden for quests without a countdown
            // or with no selected quest.
            TimerContainer.SetActive(
                ViewModel._SelectedQuest != null &&
                (
                ViewModel._SelectedQuest.QuestInfo.IsTimeLimitQuest
                || ViewModel._SelectedQuest.QuestInfo.IsDurationQuest
                || ViewModel._SelectedQuest.QuestInfo.IsQuestEvent));

            LabelQuestTitle.text = ViewModel.QuestTitle;
            LabelQuestDetail.text = ViewModel.QuestDetail;
            LabelQuestRewardCoins.text = ViewModel.RewardCoins;
            LabelQuestRewardGems.text = ViewModel.RewardGems;
            LabelQuestRewardTickets.text = ViewModel.RewardTickets;
            LabelQuestRewardExp.text = ViewModel.RewardExp;
            LabelQuestTag.text = ViewModel.QuestTag;

            // Reward amounts arrive as strings and are parsed here; a non-numeric value throws.
            // Each reward's parent object is hidden when the amount is zero or negative, e.g. "0"
            // coins hides the coin row while "15" shows it.
            if (int.Parse(ViewModel.RewardCoins) <= 0)
            {
                LabelQuestRewardCoins.transform.parent.gameObject.SetActive(false);
            }else
            {
                LabelQuestRewardCoins.transform.parent.gameObject.SetActive(true);
            }

            if (int.Parse(ViewModel.RewardExp) <= 0)
            {
                LabelQuestRewardExp.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                LabelQuestRewardExp.transform.parent.gameObject.SetActive(true);
            }

            if (int.Parse(ViewModel.RewardGems) <= 0)
            {
                LabelQuestRewardGems.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                LabelQuestRewardGems.transform.parent.gameObject.SetActive(true);
            }

            if (int.Parse(ViewModel.RewardTickets) <= 0)
            {
                LabelQuestRewardTickets.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                LabelQuestRewardTickets.transform.parent.gameObject.SetActive(true);
            }

            // Reposition the grid so the remaining active reward rows close the gaps left by
            // hidden ones.
            Grid.repositionNow = true;
        }
    }

    /// <summary>
    /// wrapIndex is the recycled child slot and realIndex the data position; both go to the view
    /// model, which fills the row. Skipped when there is no view model.
    /// </summary>
    private void onInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (ViewModel != null)
        {
            ViewModel.OnInitQuestCompletedItem(wrapIndex, realIndex);
        }
    }

    /// <summary>
    /// Re-sort the recycled children before changing maxIndex so the rows line up with the new list
    /// length.
    /// </summary>
    private void SetQuestCompletedListLength()
    {
        QuestCompletedWrapContent.SortBasedOnScrollMovement();
        QuestCompletedWrapContent.maxIndex = ViewModel.QuestCompletedLength;
    }

    /// <summary>
    /// Time left is EndTime minus the current game time in UTC: the session start plus the tick's
    /// gameTime plus the time paused in this session.
    /// </summary>
    public void OnGameTicks(float gameTime)
    {
        var dif = ViewModel._SelectedQuest.UserQuest.EndTime
            .Subtract(GameController.Instance.StartGameTimeInUTC
                .AddSeconds(gameTime).AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession));

        if (dif.TotalSeconds > 0)
        {
            if (!this.TimeImageContainer.activeSelf)
            {
                this.TimeImageContainer.SetActive(true);
            }
            // Zero parts are left out, and seconds are shown only when there are no whole days.
            // For example, 1 day 3 h 20 m 5 s gives "1d3h20m", 2 h 0 m 30 s gives "2h30s", and
            // exactly 5 minutes gives "5m".
            TimeCounterText.text =
                (dif.Days > 0 ? string.Format("{0}d", dif.Days) : string.Empty) +
                (dif.Hours > 0 ? string.Format("{0}h", dif.Hours) : string.Empty) +
                (dif.Minutes > 0 ? string.Format("{0}m", dif.Minutes) : string.Empty) +
                (dif.Days <= 0 && dif.Seconds > 0 ? string.Format("{0}s", dif.Seconds) : string.Empty);
        }
        else
        {
            // At zero or less, the countdown image is hidden and a fixed message replaces the
            // time; the activeSelf checks avoid calling SetActive again every tick.
            if (this.TimeImageContainer.activeSelf)
            {
                this.TimeImageContainer.SetActive(false);
            }
            TimeCounterText.text = "Expiring soon!";
        }
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Uses the same key as StateChanged, so the tick action stops once the panel is leaving
        // the screen.
        GameController.Instance.RemoveGameTickAction("TaskPanelViewTimer");
        base.ViewWillDisappear(animated);
    }

    protected override void Dispose(bool disposing)
    {
        GameController.Instance.IsQuestPanelViewShowing = false;
        base.Dispose(disposing);
    }

    public void UpdateContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only occasion textures recolour the icon background; other names leave the previous
        // colour in place.
        if (this.ViewModel.UnlockTextureName != null && this.ViewModel.UnlockTextureName.Contains("Occasions"))
        {
            this.IconBg.color = GameController.Instance.GetOccasionBgColor(this.ViewModel.UnlockTextureName);
        }
    }
    /// <summary>
    /// Runs on every ThisCityOnlyOn change, including the one the city toggle's binding makes. It
    /// asks the view model to rebuild the list, then resets the scroll view so the new list starts
    /// from its beginning.
    /// </summary>
    public void UpdateQuestList(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        this.ViewModel.ToggleCityQuestCommand.Execute();
        this.QuestScrollView.ResetPosition();
    }
}
