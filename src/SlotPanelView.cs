/*
 * Shows a side bar listing slots, with an options panel for the chosen slot. Awake defers all
 * binding until a view model exists, then binds the list, the options buttons and the hide button,
 * and subscribes four view-model properties to handlers. UpdateSlotBarPosition slides the bar,
 * UpdateClipPanel changes the visible list height, ScrollToSlot moves to a requested slot, and
 * _resetScroll relays the grid. Each handler reads the view model's current state, not the event
 * arguments.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using UnityEngine;

[MvxUnityView("Views/UI/SlotPanelView")]
public class SlotPanelView : BaseCollectionViewController<SlotPanelViewModel>
{
    public SlotOptions SlotOptions;
    public UIButton HideSlotBarButton;
    public UISprite ImageArrow;
    public Transform SlotBar;
    public UIPanel ClipPanel;

    private Vector3 _showPosition;
    private Vector3 _hidePosition;

    public UIScrollView ScrollView;
    public UIGrid Grid;

    protected override void Awake()
    {
        base.Awake();
        // The callback runs only once a data context is set, so ViewModel can be used inside it.
        // The weak subscriptions are added as disposables, which ties them to this view's
        // lifetime.
        this.DelayBind(() =>
        {
            var bindingSet = this.CreateBindingSet<SlotPanelView, SlotPanelViewModel>();

            _bindSlotList(bindingSet);

            _bindSlotOptions(bindingSet);

            bindingSet.Bind(HideSlotBarButton).To(vm => vm.ShowHideSlotBarCommand);

            bindingSet.Bind(HideSlotBarButton.gameObject).For(v => v.active).To(vm => vm.CanHide);
            bindingSet.Bind(ImageArrow.gameObject).For(v => v.active).To(vm => vm.CanHide);

            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShow, UpdateSlotBarPosition));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShortenList, UpdateClipPanel));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ScrollToSlotNumber, ScrollToSlot));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerContentChanged, _resetScroll));
            bindingSet.Apply();
        });
    }
    void _bindSlotList(MvxFluentBindingDescriptionSet<SlotPanelView, SlotPanelViewModel> bindingSet)
    {
        // OnSlotSelected is passed to the source as its callback for when a slot is picked.
        var source = new SlotListViewSource(CollectionView, OnSlotSelected);
        CollectionView.Source = source;

        bindingSet.Bind(source).For(x => x.ItemsSource).To(vm => vm.SlotList);
        bindingSet.Bind(source).For(x => x.SelectedItem).To(vm => vm.SelectedSlot);
    }

    void _bindSlotOptions(MvxFluentBindingDescriptionSet<SlotPanelView, SlotPanelViewModel> bindingSet)
    {
        bindingSet.Bind(SlotOptions.RushCostLabel).To(vm => vm.RushGemCost);
        bindingSet.Bind(SlotOptions.RushButton).To(vm => vm.RushCommand);
        bindingSet.Bind(SlotOptions.SpeedButton).To(vm => vm.SpeedUpCommand);
        bindingSet.Bind(SlotOptions.RemoveButton).To(vm => vm.RemoveCommand);
        bindingSet.Bind(SlotOptions.CloseButton).To(vm => vm.SlotOptionsCloseCommand);
        bindingSet.Bind(SlotOptions).For(x => x.IsShow).To(vm => vm.IsShowSlotOptions);
    }

    /// <summary>
    /// Moves the shared options widget onto the chosen slot. The speed button appears only when all
    /// four level, feature, video and daily-limit checks pass. The grid is repositioned in both
    /// branches so the buttons close the gap or make room.
    /// </summary>
    void OnSlotSelected(AnimatedSlot slotObject)
    {
        slotObject.Attach(this.SlotOptions.MoveableOptions);
        if (ViewModel.UserDataService.UserData.UserLevel >= GameController.Instance.SpeedUpButtonUnlockLevel &&
            GameController.Instance.EnableSpeedUpButton &&
            ViewModel.UserDataService.RewardedVideoAvailble && ViewModel.UserDataService.GlobalVideoLimitToday > 0)
        {
            this.SlotOptions.SpeedButton.gameObject.SetActive(true);
            this.SlotOptions.ButtonGrid.repositionNow = true;
        }
        else
        {
            this.SlotOptions.SpeedButton.gameObject.SetActive(false);
            this.SlotOptions.ButtonGrid.repositionNow = true;
        }
    }

    public void UpdateSlotBarPosition(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        // The shown position is captured from the bar's first on-screen location, with zero
        // meaning not yet captured. The hidden position is the same point 160 units to the left.
        if (_showPosition == Vector3.zero)
        {
            _showPosition = SlotBar.transform.localPosition;
            _hidePosition = _showPosition;
            _hidePosition.x -= 160;
        }
      
        if (ViewModel.IsShow)
        {
            // Only x is tweened, over 0.5 seconds. Y and z are kept from the current position, and
            // the arrow is mirrored by flipping its x scale.
            DOTween.To(() => SlotBar.transform.localPosition, x => SlotBar.transform.localPosition = x, new Vector3(_showPosition.x, SlotBar.transform.localPosition.y, SlotBar.transform.localPosition.z), 0.5f);
            ImageArrow.transform.localScale = new Vector3(1,1,1);
        }
        else
        {
            DOTween.To(() => SlotBar.transform.localPosition, x => SlotBar.transform.localPosition = x, new Vector3(_hidePosition.x, SlotBar.transform.localPosition.y, SlotBar.transform.localPosition.z), 0.5f);
            ImageArrow.transform.localScale = new Vector3(-1,1,1);
        }
    }

    public void ScrollToSlot(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        var clipTop = ClipPanel.transform.localPosition;
        
        // For example, a clip y of 680 gives floor(270 / 135) = 2 as the top visible slot.
        int visibleTopSlot = Mathf.FloorToInt((clipTop.y - 410f) / 135f);
        int slotDifference = ViewModel.ScrollToSlotNumber - visibleTopSlot;
        // Scrolling happens only when the target is more than three slots below the top. With a
        // top of 2, slot 6 scrolls and slot 5 does not.
        if (slotDifference > 3)
        {
            // The scrollable range is the content height minus the clip height. The drag amount is
            // the target's offset over that range, clamped to 0–1, so 6 × 135 over 1620 gives 0.5.
            float scrollable = ScrollView.bounds.size.y - ScrollView.panel.finalClipRegion.w;
            if (scrollable > 0f)
                ScrollView.SetDragAmount(0, Mathf.Clamp01(ViewModel.ScrollToSlotNumber * 135f / scrollable), false);
        }
    }

    public void UpdateClipPanel(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        // A shortened list raises the clip panel's bottom edge by 230, and the slot text is
        // refreshed with the opposite flag.
        if (ViewModel.ShortenList)
            ClipPanel.bottomAnchor.absolute = 230;
        else
            ClipPanel.bottomAnchor.absolute = 0;
        
        ViewModel.RefreshSlotText(!ViewModel.ShortenList);
    }

    void _resetScroll(object sender = null, System.ComponentModel.PropertyChangedEventArgs args = null)
    {
        // The view is reset again after the grid relays its children, so the final reset uses the
        // new layout bounds.
        ScrollView.ResetPosition();
        Grid.Reposition();
        ScrollView.ResetPosition();
    }
}
