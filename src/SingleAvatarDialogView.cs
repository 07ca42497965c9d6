/*
 * Drives a dialog screen by binding the line list, next-message buttons, character name and slide
 * background to the view model. It reacts to three property changes by fading and aligning the
 * text, choosing a toggle state, and showing or hiding the underlay and gradients. Outside the
 * main menu's Popup state, it closes itself on appearing.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using EvdaFen.MvvmCross.ViewModels;
using UnityEngine;

[MvxUnityView("Views/UI/SingleAvatarDialogView")]
public class SingleAvatarDialogView : BaseCollectionViewController<SingleAvatarDialogViewModel> {
  
  public GameObject MainPanel;
  public UIButton BtnNextMessage;
  public UIButton BtnNextMessage2;
  public GameObject background;

  public UITexture SlideBGTexture;
  public UISprite TextureOverlay;
	public UISprite TextureUnderlay;
  public UISprite TextureGradient;
	public UISprite TextureGradient2;
	public ToggleManager ToggleManager;
  
  public UILabel CharacterNameLabel;
  public UILabel DialogContentLabel;
  public UILabel BackgroundDialogContentLabel;
  
  /// <summary>
  /// This is held so that a running fade can be killed when new content arrives before the fade
  /// finishes.
  /// </summary>
  Tween _DialogTextTransition;
  Tween _SlideBGTransition;
  
  protected override void ViewDidLoad() {
    base.ViewDidLoad();
    
    var set = this.CreateBindingSet<SingleAvatarDialogView, SingleAvatarDialogViewModel>();
    
    var source = new MvxCollectionViewSource(CollectionView);
    CollectionView.Source = source;
    set.Bind(source).To(vm => vm.LineList);
    
    set.Bind(BtnNextMessage).To(vm => vm.NextMessageCommand);
    set.Bind(BtnNextMessage2).To(vm => vm.NextMessageCommand);
    set.Bind(CharacterNameLabel).To(vm => vm.CharacterName);
    
    set.Bind(SlideBGTexture).To(vm => vm.SlideBGTexture);
    
    AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SlideBGTexture, (s, e) => OnSlideBGTextureChange()));
    AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedType, (s, e) => OnSelectedTypeChange()));
    AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DialogContent, (s, e) => OnDialogContentChange()));
    
    set.Apply();
    
    // The handlers run once here so that the values present at load are applied, because the
    // subscriptions above react only to later changes.
    OnSlideBGTextureChange();
    OnSelectedTypeChange();
    OnDialogContentChange();
  }
  
  public override void ViewDidAppear(bool animated) {
    base.ViewDidAppear(animated);
    if (GameController.Instance.MainMenuViewModel.CurrentState != SellaZo.Services.MainState.Popup) {
      GameController.Instance.LogError("Close dialog: " + GameController.Instance.MainMenuViewModel.CurrentState.ToString());
      ViewModel.CloseCommand.Execute(null);
      SellaZo.Services.StateService.Instance.GoToNormalState();
    }
  }
  
  
  void OnDialogContentChange() {
    if (ViewModel.FadeIn) {
      DialogContentLabel.alpha = 0f;
      BackgroundDialogContentLabel.alpha = 0f;
      // Killing an active fade stops it from writing alpha over the new 0.6-second fade, which
      // starts from zero.
      if (_DialogTextTransition != null && DOTween.IsTweening(_DialogTextTransition))
        _DialogTextTransition.Kill();
      
      _DialogTextTransition = DOTween.To(() => DialogContentLabel.alpha, x => DialogContentLabel.alpha = x, 1f, 0.6f).Play();
    } else {
      DialogContentLabel.alpha = 1f;
    }
    // Text is set before alignment is measured because printedSize follows the current text. A
    // printed height of 30 against fontSize 24 plus spacingY 6 counts as one line and is centred.
    DialogContentLabel.text = ViewModel.DialogContent;
		
		// adjust alignment for single line message
    if (DialogContentLabel.printedSize.y <= DialogContentLabel.fontSize + DialogContentLabel.spacingY)
      DialogContentLabel.alignment = NGUIText.Alignment.Center;
    else
      DialogContentLabel.alignment = NGUIText.Alignment.Left;
  }
  
  void OnSelectedTypeChange() {
    // This yields one of four toggle states: NORMAL or BACKGROUND depending on whether a slide
    // texture exists, prefixed with LINE_ for CHOICE and LINE slides. For example, a LINE slide
    // with a texture gives LINE_BACKGROUND.
    string state = ViewModel.SlideBGTexture != null ? "BACKGROUND" : "NORMAL";
    if (ViewModel.SelectedType == SellaZo.Models.DB.Slide.SlideType.CHOICE
      || ViewModel.SelectedType == SellaZo.Models.DB.Slide.SlideType.LINE)
      state = "LINE_" + state;
    if (!ToggleManager.IsOn(state))
      ToggleManager.SetOn(state);
  }
  
  void OnSlideBGTextureChange() {
    bool hasNoBackground = ViewModel.SlideBGTexture == null;
    if (hasNoBackground) {
      //Dialog has no background
      TextureUnderlay.gameObject.SetActive(false);
      
    } else {
      // GradientValue becomes the alpha of the gradient's black bottom colour, and the second
      // gradient shows only when that value exceeds 1.
      TextureGradient.gradientBottom = new Color(0f, 0f, 0f, ViewModel.GradientValue);
      TextureGradient2.gameObject.SetActive(ViewModel.GradientValue > 1f);
      TextureUnderlay.gameObject.SetActive(true);
    }
  }
  
  protected override void Dispose(bool disposing) {
    DestroyImmediate(background);
    base.Dispose(disposing);
    
  }
}
