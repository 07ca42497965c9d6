/*
 * Shows one selectable dialog line in a collection. Once bound, it follows the view model's
 * Disabled flag, sets a fixed plain look, and after the view model's Delay fades the container in
 * over 0.3 seconds. The click handler is attached only when that fade ends, so clicks cannot reach
 * ClickCommand before the line is fully shown. A click shows the selected sprite and then runs the
 * command.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using DG.Tweening;

public class DialogLineElementView : BaseCollectionViewCell<DialogLineElementViewModel>
{

    public UIButton SelectBtn;
    public UILabel SlideLabel;
    public UISprite SelectedSprite;
    public UISprite NormalSprite;
    public TweenColor SelectedSpriteTween;
    public UIWidget ContainerWidget;
    public GameObject ShadowContainer;

    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(() => {
            var set = this.CreateBindingSet<DialogLineElementView, DialogLineElementViewModel>();

            this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Disabled, (s, e) =>
            {
                this.OnDisabledChanged();
            }));
            set.Apply();
            
            // Init runs inside the bind callback because it reads TargetSlide from the view model.
            this.Init();

            // GameController.Delay takes the wait from ViewModel.Delay, which lets cells stagger
            // their fade-ins.
            GameController.Instance.Delay(this.ViewModel.Delay, () =>
            {
                DOTween.To(() => ContainerWidget.alpha, x => ContainerWidget.alpha = x, 1f, 0.3f).SetEase(Ease.Linear).Play().OnComplete(()=>
                {
                    
                    // The handler is added in OnComplete, so the button does nothing while the
                    // fade is running.
                    UIEventListener.Get(this.SelectBtn.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
                });
            });
        });
    }
    void OnDisabledChanged()
    {
        // A disabled line turns off its button; this runs only when Disabled changes.
        this.SelectBtn.isEnabled = !ViewModel.Disabled;
    }

    void Init()
    {
        // Content is converted to bold markup and then cut down to the SHORT line format before it
        // is shown.
        var htmlText = UserDataService.ConvertToBoldText(this.ViewModel.TargetSlide.Content, string.Empty);
        string tmp = SingleAvatarDialogViewModel.GetLineText(htmlText, SingleAvatarDialogViewModel.LineFormatEnum.SHORT);
        this.SlideLabel.text = tmp;
       // 25/255 is about 0.098 on each channel, which gives near-black text.
       this.SlideLabel.color = new Color(25f / 255f, 25f / 255f, 25f / 255f, 1f);

       // The chained assignment gives all three sprite fields the same "whitebox" sprite.
       this.SelectBtn.normalSprite = this.SelectBtn.pressedSprite = this.SelectedSprite.spriteName = "whitebox";
       this.SelectBtn.defaultColor = this.SelectBtn.defaultColor = this.SelectBtn.hover = this.SelectBtn.disabledColor = Color.white;
       this.SelectedSpriteTween.enabled = false;
       this.ShadowContainer.SetActive(false);
    }

    void OnClick(GameObject go)
    {
        this.SelectedSprite.gameObject.SetActive(true);
        this.ViewModel.ClickCommand.Execute(null);
    }
}
