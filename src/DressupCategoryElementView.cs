using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.ComponentModel;
using Assets.Project.Views.UI;

/// <summary>
/// Element view for the vehicle category selection.
/// 
/// ASSUMPTIONS:
///     The sprite associated with this button is named the same way
///     as the button.
/// </summary>
public class DressupCategoryElementView : ElementView {
    #region Members
    public UISprite SelectedWhitewashSprite;
    #endregion

    #region UIElement
    /// <summary>
    /// Initialize the view.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // Runs once a view model is attached, so the sprite name and subscription below use the
        // bound item.
        this.DelayBind(() => {
            // Bind our visual elements
            var set = this.CreateBindingSet<DressupCategoryElementView , ElementViewModel>();
            Button.pressedSprite = Button.normalSprite = this.Sprite.spriteName = ViewModel.SpriteName;

            // Subscribe to changes in the selected part so we can add or remove our "white-washed" sprite
            AddDisposable(this.ViewModel.WeakSubscribe(() => ViewModel.IsSelected , OnSelected));

            Sprite.color = TextLabelDefaultColor;
        });
    }
    #endregion

    #region Event handler
    /// <summary>
    /// Turns off our whitewash state if we are selected or locked.
    /// </summary>
    public void OnSelected(object sender , PropertyChangedEventArgs e) {
        // Selected or locked tiles are shown unfaded. Every other tile gets the overlay.
        if (ViewModel.IsSelected || ViewModel.IsLocked) {
            SelectedWhitewashSprite.enabled = false;
		} else {
			SelectedWhitewashSprite.enabled = true;
		}
    }
    #endregion
}
