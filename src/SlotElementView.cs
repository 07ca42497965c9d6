/*
 * Displays one slot cell: once a view model is attached, it binds thumbnail, cost, timer, tap
 * command, currency icon, text and slot state onto an AnimatedSlot. It plays a speed-up countdown
 * whenever FakeRemainingTime changes.
 */
using System;
using System.ComponentModel;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using SellaZo.Models.DB;

public class SlotElementView : BaseCollectionViewCell<SlotElementViewModel> {
  public AnimatedSlot AnimatedSlot;
  public UISprite CoinSprite;
  public UISprite GemSprite;
  
  public UILabel TapToOrderLabel;
  public UILabel SpeedupLabel;
  
 
  protected override void Awake() {
    base.Awake();
    
    // DelayBind defers this block until the cell's data context is set, so ViewModel is available
    // here.
    this.DelayBind(() => {
        AnimatedSlot.UserDataService = ViewModel.UserDataService;
        var set = this.CreateBindingSet<SlotElementView, SlotElementViewModel>();
        set.Bind(AnimatedSlot.ItemTexture).To(vm => vm.ProductThumbnail);
        set.Bind(AnimatedSlot.UnlockCostLabel).To(vm => vm.UnlockCost);
        set.Bind(AnimatedSlot.TimeLabel).To(vm => vm.RemainingTime).WithConversion(Converters.TimerText, 2);
        set.Bind(AnimatedSlot.Button).To(vm => vm.TapCommand);
        // The coin and gem icons are driven by the same flag, and the Not converter makes exactly
        // one of them active.
        set.Bind(CoinSprite.gameObject).For("active").To(vm => vm.IsGemItem).WithConversion(Converters.Not);
        set.Bind(GemSprite.gameObject).For("active").To(vm => vm.IsGemItem);
        set.Bind(TapToOrderLabel).To(vm => vm.Text);
        set.Bind(AnimatedSlot).For(s => s.SlotState).To(vm => vm.UserSlot.SlotState);
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.FakeRemainingTime, PlayAnimation));
        set.Apply();  
        SpeedupLabel.gameObject.SetActive(false);
    });
  }
  
  void ToTimer(float sec) {
    // Rounds up, then splits into hours, minutes and seconds. For example, 3725.2 becomes 3726 and
    // shows 1h2m, 125 shows 2m5s, and 45 shows 45s.
    int secI = (int)Math.Ceiling(sec);
    int min = secI / 60;
    secI %= 60;
    int hour = min / 60;
    min %= 60;
    if (hour > 0)
      SpeedupLabel.text = string.Format("{0}h{1}m", hour, min);
    else if (min > 0)
      SpeedupLabel.text = string.Format("{0}m{1}s", min, secI);
    else
      SpeedupLabel.text = string.Format("{0}s", secI);
  }
  
  public void PlayAnimation(object sender = null, PropertyChangedEventArgs e = null) {
    const float animTime = 4f;
    
    // The animation is skipped when fewer than four seconds remain. Otherwise the label counts
    // down from FakeRemainingTime to RemainingTime minus four over four seconds, then hides.
    if (ViewModel.RemainingTime - animTime < 0)
      return;
    
    SpeedupLabel.gameObject.SetActive(true);
    DOTween.To(ToTimer, ViewModel.FakeRemainingTime, ViewModel.RemainingTime - animTime, animTime).OnComplete(() => {
      SpeedupLabel.gameObject.SetActive(false);
    });
  }
}
