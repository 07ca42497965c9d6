/*
 * Shows a short unlock popup for a view model's item. It binds the item's thumbnail, sprite, name
 * and description to the widgets once, and keeps the thumbnail, sprite and icon background
 * visibility bound for later changes. After binding it recolours the icon background through
 * UpdateContent, both immediately and whenever the view model raises UpdateContent. It also
 * restyles "Occasions" thumbnails when the texture changes. It then starts a two-second timer that
 * runs CloseCommand, and plays the unlock sound.
 */
using System;
using System.Collections;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using UnityEngine;
   
[MvxUnityView("Views/UI/UnlockPopupView")]
public class UnlockPopupView : BaseCollectionViewController<UnlockPopupViewModel>, IMvxModalUnityView
{
    
    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var bindings = this.CreateBindingSet<UnlockPopupView, UnlockPopupViewModel>();
        
        bindings.Bind(TextureUnlock).For(v => v.Texture2d).To(vm => vm.Thumbnail).OneTime();

        // Unlike the one-time texture binding above, this visibility binding stays live, so later
        // Thumbnail changes can show or hide the texture.
        bindings.Bind(TextureUnlock.gameObject).For("active").To(vm => vm.Thumbnail);
        
        bindings.Bind(LabelUnlockItemName).For(v => v.text).To(vm => vm.ItemName).OneTime();

        bindings.Bind(LabelUnlockItemDescription).For(v => v.text).To(vm => vm.UnlockDescription).OneTime();

        // IsNull shows this placeholder only when the view model has no thumbnail; it is evaluated
        // once.
        bindings.Bind(ImageHidden.gameObject).For("active").To(vm => vm.Thumbnail).WithConversion(Converters.IsNull).OneTime();
        
        bindings.Bind(ImageUnlock).For(v => v.spriteName).To(vm => vm.SpriteName).OneTime();

        bindings.Bind(ImageUnlock.gameObject).For("active").To(vm => vm.SpriteName);

        bindings.Bind(IconBg.gameObject).For("active").To(vm => vm.IconBgEnabled);

        bindings.Apply();
        
        // The weak subscription does not keep the view alive, and AddDisposable ends it together
        // with the view.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateContent, UpdateContent));
        TextureUnlock.onChange += onChange;
        
        // The subscription only reacts to later changes, so the current thumbnail is applied here
        // by hand; null arguments are fine because UpdateContent ignores them.
        UpdateContent(null,null);
        StartCoroutine(AutoClosePopup());
        
        GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething", false);
    }

    /// <summary>
    /// Only thumbnails whose path contains "Occasions" are restyled. MakePixelPerfect runs first,
    /// so the fixed 78 by 78 size set after it wins, and MarkAsChanged makes the widget redraw.
    /// </summary>
    private void onChange()
    {
        if (ViewModel.Thumbnail!=null&&
            ViewModel.Thumbnail.Contains("Occasions"))
        {
            TextureUnlock.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            TextureUnlock.MakePixelPerfect();
            TextureUnlock.color = new Color(0.26f, 0.22f, 0.21f);
            TextureUnlock.gameObject.transform.localPosition = new Vector3(-3, -150.1f, 0.0f);
            TextureUnlock.width = 78;
            TextureUnlock.height = 78;
            TextureUnlock.MarkAsChanged();
        }
    }

    public IEnumerator AutoClosePopup()
    {
        yield return new WaitForSeconds(2.0f);
        ViewModel.CloseCommand.Execute();
    }
    
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Other thumbnails leave IconBg's current colour untouched.
    /// </summary>
    public void UpdateContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (ViewModel.Thumbnail!=null&&
            ViewModel.Thumbnail.Contains("Occasions"))

        {
            IconBg.color = GameController.Instance.GetOccasionBgColor(ViewModel.Thumbnail);
        }
    }

    
    public UILabel LabelUnlockItemName;
    public UILabel LabelUnlockItemDescription;
    public UITexture TextureUnlock;
    public UISprite ImageHidden;
    public UISprite ImageUnlock;
    public UISprite IconBg;
}
