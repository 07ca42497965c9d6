/*
 * Colours one indicator cell light grey while its view model's IsShowing is true and dark grey
 * otherwise. Binding is deferred with DelayBind until a view model is attached. Then a weak
 * subscription re-runs OnSelectedChange on every IsShowing change.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using UIKit;
using UnityEngine;

namespace Assets.Project.Views.UI
{
    /// <summary>
    /// シリーズ指標View
    /// </summary>
    public class DealCollectorIndicatorView : BaseCollectionViewCell<DealCollectorElementViewModel>
    {
        public UISprite Indicator;

        public DealCollectorIndicatorView() { }

        /// <summary>
        /// アウェイク
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<DealCollectorIndicatorView, DealCollectorElementViewModel>();
                // Registered through AddDisposable so the subscription is released with the cell
                // rather than outliving it.
                AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowing,
                        (s, e) => { OnSelectedChange(); }));
                set.Apply();
                // Called once directly so the colour matches the current state before any change
                // event fires.
                OnSelectedChange();
            });
        }

        public void OnSelectedChange()
        {
            if (ViewModel.IsShowing)
            {
                // 181/255 ≈ 0.71 per channel gives a light grey for the showing page; the else
                // branch uses 32/255 ≈ 0.125 for a dark grey.
                Indicator.color = new Color(181f / 255f , 181f / 255f, 181f / 255f);
            }
            else
            {
                Indicator.color = new Color(32f / 255f , 32f / 255f, 32f / 255f);
            }
        }
    }
}
