using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.ComponentModel;
using Assets.Project.Views.UI;

/// <summary>
/// Element view for the vehicle brand.
/// 
/// ASSUMPTIONS:
///     Our sprite will be named the same way as our view model sprite name.
/// </summary>
public class DressupBrandElementView : ElementView {
    #region Members
    /// <summary>
    /// Faded overlay drawn over the tile. It is visible only while the item is neither selected nor
    /// locked.
    /// </summary>
    public UISprite SelectedWhitewashSprite;
    #endregion

    #region UIElement
    /// <summary>
    /// Initialize the view
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // DelayBind defers this body until a view model is attached, so ViewModel can be read
        // safely inside it.
        this.DelayBind(() => {
            // Bind all of our visual elements
            var set = this.CreateBindingSet<DressupBrandElementView, ElementViewModel>();
            set.Apply();

            // Set our initial sprite states
            Button.normalSprite = this.Sprite.spriteName = Button.pressedSprite = ViewModel.SpriteName;
                        
            // Subscribe to selection changes so we can update our overlay sprite
            AddDisposable(this.ViewModel.WeakSubscribe(() => ViewModel.IsSelected, OnSelected));

            // Tint the image with the label default colour.
            Sprite.color = TextLabelDefaultColor;
        });
    }
    #endregion

    #region Event handler
    /// <summary>
    /// Turns off our whitewash state if we are selected or locked.
    /// </summary>
    public void OnSelected(object sender , PropertyChangedEventArgs e) {
        // Locked items count like selected ones here, so they never get the faded overlay.
        if (ViewModel.IsSelected || ViewModel.IsLocked) {
            SelectedWhitewashSprite.enabled = false;
		} else {
			SelectedWhitewashSprite.enabled = true;
		}
    }
    #endregion
}
