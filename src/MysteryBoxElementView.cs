/*
 * Drives one mystery-box cell in a collection view. Once a view model is bound, it binds the
 * reward texture and currency sprite, subscribes to the view model's box, fade and shake
 * properties and to the box's State, then redraws at once. OnUserMysteryBoxChanged is the central
 * redraw: it picks which widgets are visible from the box state (CLOSE, OPEN, SHOW) and the reward
 * type. OnBoxFadeChanged and OnShakeBoxChanged run DOTween animations on FadeObject and BoxSprite.
 * A click stores the box sprite's world position on the view model before executing its open
 * command.
 */
using System.Linq.Expressions;
using Cirrious.MvvmCross.Binding.BindingContext;
using DG.Tweening;
using SellaZo.Models.DB;
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;

public class MysteryBoxElementView : BaseCollectionViewCell<MysteryBoxElementViewModel> {
    public UIWidget FadeObject;
    public UISprite BoxSprite;
    public UISprite CurrencySprite;
    public UITexture rewardTexture;
    public UIButton OpenButton;
    public UILabel CurrencyAmountLabel;
    public UISprite TickLabel;
    public GameObject EffectGroup;

    protected override void Awake() {
        base.Awake();

        // The deferred block runs once the cell has a view model; _vm captures that instance so
        // the subscriptions below are tied to it.
        this.DelayBind(() => {  var _vm = ViewModel; 
            var set = this.CreateBindingSet<MysteryBoxElementView, MysteryBoxElementViewModel>();
            set.Bind(rewardTexture).To(vm => vm.Thumbnail);
            // The texture's GameObject is active only while Thumbnail is not equal to
            // string.Empty, using the converter's parameter as the value to compare against.
            set.Bind(rewardTexture.gameObject).For("active").To(vm => vm.Thumbnail).WithConversion(Converters.NotEqualTo, string.Empty);
            set.Bind( CurrencySprite ).To( (vm)=>vm.AtlasThumbnail );
            set.Apply();

            // Each subscription goes to AddDisposable, so it is disposed with the cell's other
            // disposables.
            AddDisposable(_vm.WeakSubscribe(()=>_vm.UserMysteryBox , (s,e)=>OnUserMysteryBoxChanged() ));
            AddDisposable(_vm.WeakSubscribe(()=>_vm.BoxFade , (s,e)=>OnBoxFadeChanged() ));
            AddDisposable(_vm.WeakSubscribe(()=>_vm.ShakeBox , (s,e)=>OnShakeBoxChanged() ));
            // This subscribes to State on the box object present at bind time, so a state change
            // redraws the cell even when the box itself is not replaced.
            AddDisposable(_vm.UserMysteryBox.WeakSubscribe(()=>_vm.UserMysteryBox.State, (s,e)=>OnUserMysteryBoxChanged()));
            // The initial redraw makes the cell match the current state before any change
            // notification arrives.
            OnUserMysteryBoxChanged();

            UIEventListener.Get(OpenButton.gameObject).onClick += (go) => 
            {   
                // This stores the world position, while OnUserMysteryBoxChanged stores
                // localPosition. It is set before Execute so the command can read it.
                ViewModel.Position = BoxSprite.transform.position;
                ViewModel.OnOpenCommand.Execute(null);
            };
        });
    }

    private void OnShakeBoxChanged()
    {
        // Turning the shake off rewinds any tween with BoxSprite as its id back to the start and
        // kills it without completing, so the rotation returns to its resting value.
        if(ViewModel.ShakeBox == false)
        {
            DOTween.Rewind(BoxSprite, true);
            DOTween.Kill(BoxSprite, false);
            return;
        }
        // Only a closed box shakes. One punch rotates 20 degrees on z over 2 seconds, with vibrato
        // 5 and elasticity 1. The tween then rewinds and dies so the next shake starts from rest.
        // SetId(BoxSprite) is what lets the Rewind and Kill calls find it.
        if(ViewModel.UserMysteryBox.State == UserMysteryBox.BoxState.CLOSE && ViewModel.ShakeBox == true)
        {
            BoxSprite.transform.DOPunchRotation(new Vector3(0.0f, 0.0f, 20.0f), 2.0f, 5, 1f).OnComplete(()=>
            {
                DOTween.Rewind(BoxSprite, true);
                DOTween.Kill(BoxSprite, false);
            }).SetId(BoxSprite);
        }
    }

    private void OnBoxFadeChanged()
    {
        // to is the target alpha and and is the duration in seconds, so the default fades take 1.5
        // s.
        float to = 1.0f;
        float and = 1.5f;
        
        switch(ViewModel.BoxFade)
        {
            case MysteryBoxElementViewModel.Transition.FadeIn:
                to = 1.0f;
                DOTween.To(()=>this.FadeObject.alpha , x => this.FadeObject.alpha = x, to, and).SetEase(Ease.Linear).Play();
                break;
            case MysteryBoxElementViewModel.Transition.FadeOut:
                to = 0.0f;
                DOTween.To(()=>this.FadeObject.alpha , x => this.FadeObject.alpha = x, to, and).SetEase(Ease.Linear).Play();
                break;
            // The instant cases still run a tween, only with duration 0. For example, InstantOut
            // sets alpha to 0 with no visible fade.
            case MysteryBoxElementViewModel.Transition.InstantIn:
                to = 1.0f;
                and = 0.0f;
                DOTween.To(()=>this.FadeObject.alpha , x => this.FadeObject.alpha = x, to, and).SetEase(Ease.Linear).Play();
                break;
            // This case is like InstantIn but first resets the widgets to the closed-box look.
            case MysteryBoxElementViewModel.Transition.InstantInBox:
                to = 1.0f;
                and = 0.0f;
                ShowBox();
                DOTween.To(()=>this.FadeObject.alpha , x => this.FadeObject.alpha = x, to, and).SetEase(Ease.Linear).Play();
                break;
            case MysteryBoxElementViewModel.Transition.InstantOut:
                to = 0.0f;
                and = 0.0f;
                DOTween.To(()=>this.FadeObject.alpha , x => this.FadeObject.alpha = x, to, and).SetEase(Ease.Linear).Play();
                break;
            // Pop changes only scale, not alpha. It grows FadeObject to 2 over 0.5 s with a
            // bounce, then back to 1 over 0.3 s, for 0.8 s in total.
            case MysteryBoxElementViewModel.Transition.Pop:
                Sequence mySequence = DOTween.Sequence();
                mySequence.SetAutoKill(true);
                mySequence.Append(FadeObject.transform.DOScale(2.0f, 0.5f).SetEase(Ease.OutBounce));
                mySequence.Append(FadeObject.transform.DOScale(1.0f, 0.3f).SetEase(Ease.Linear));
                mySequence.Play();
                break;
            // The box is shown first. After a 0.1 s wait it grows to 1.4 over 0.3 s and shrinks to
            // 1 over 0.3 s. At about 0.7 s the cell redraws from the box state, so an OPEN box
            // then hides the sprite and reveals the reward.
            case MysteryBoxElementViewModel.Transition.PopInFromBox:
                ShowBox();
                Sequence tweenPatternSequence = DOTween.Sequence();
                tweenPatternSequence.SetAutoKill(true);
                tweenPatternSequence.AppendInterval(0.1f);
                tweenPatternSequence.Append(BoxSprite.transform.DOScale(1.4f, 0.3f).SetEase(Ease.InExpo));
				tweenPatternSequence.Append(BoxSprite.transform.DOScale(1.0f, 0.3f).SetEase(Ease.Linear));
                tweenPatternSequence.AppendCallback(()=> { OnUserMysteryBoxChanged(); });
				tweenPatternSequence.Play();
                break;
        }
    }

    /// <summary>
    /// This is the closed-box look: only the box sprite stays active, and the reward texture,
    /// currency sprite, tick, effects and amount label are all hidden.
    /// </summary>
    void ShowBox()
    {   
        BoxSprite.gameObject.SetActive(true);
        rewardTexture.gameObject.SetActive(false);

        CurrencySprite.gameObject.SetActive(false);
        TickLabel.gameObject.SetActive(false);
        EffectGroup.gameObject.SetActive(false);

        CurrencyAmountLabel.gameObject.SetActive(false);
    }

    private void OnUserMysteryBoxChanged()
    {   
        // The view model handles the change first, then the widgets are reset and drawn for the
        // current state.
        ViewModel.Position = BoxSprite.transform.localPosition;
        ViewModel.OnUserMysteryBoxChanged();

        // Colours and the tick are reset on every redraw so the SHOW greying does not carry over
        // into OPEN or CLOSE.
        CurrencySprite.color = Color.white;
        rewardTexture.color = Color.white;
        TickLabel.gameObject.SetActive(false);

        if(ViewModel.UserMysteryBox.State == UserMysteryBox.BoxState.CLOSE)
        {
            ShowBox();
        }
        else if(ViewModel.UserMysteryBox.State == UserMysteryBox.BoxState.OPEN)
        {
            // An amount of 0 hides the label. An amount of 50 shows "50" in opaque black.
            CurrencyAmountLabel.gameObject.SetActive(ViewModel.UserMysteryBox.Amount > 0);
            CurrencyAmountLabel.color = new Color(0,0,0,1);
            BoxSprite.gameObject.SetActive(false);
            EffectGroup.gameObject.SetActive(true);
            
            CurrencyAmountLabel.text = ViewModel.UserMysteryBox.Amount.ToString();

            // Currency-like rewards show the currency sprite and item-like rewards hide it. A
            // reward type that matches no case leaves the sprite as it was.
            switch (ViewModel.UserMysteryBox.RewardType) 
            {
                case MysteryBoxTypeEnum.LowCash:
                case MysteryBoxTypeEnum.MediumCash:
                case MysteryBoxTypeEnum.HighCash:
                case MysteryBoxTypeEnum.LowGem:
                case MysteryBoxTypeEnum.HighGem:
                case MysteryBoxTypeEnum.Ticket:
                case MysteryBoxTypeEnum.XP:
                    CurrencySprite.gameObject.SetActive(true);
                    break;
                case MysteryBoxTypeEnum.Item:
                case MysteryBoxTypeEnum.Furniture:
                case MysteryBoxTypeEnum.Wallpaper:
                case MysteryBoxTypeEnum.FloorTile:
                    CurrencySprite.gameObject.SetActive(false);
                    break;
            }
        }
        else if(ViewModel.UserMysteryBox.State == UserMysteryBox.BoxState.SHOW)
        {
            // SHOW draws the reward dimmed: the amount label is grey at 77/255 per channel, the
            // currency sprite and texture are at half alpha, and there are no effects.
            CurrencyAmountLabel.gameObject.SetActive(ViewModel.UserMysteryBox.Amount > 0);
            CurrencyAmountLabel.color = new Color((77f/255f),(77f/255f),(77f/255f), 1);
            BoxSprite.gameObject.SetActive(false);
            TickLabel.gameObject.SetActive(false);
            
            CurrencyAmountLabel.text = ViewModel.UserMysteryBox.Amount.ToString();

            CurrencySprite.color = Grey();
            rewardTexture.color = Grey();
            
            EffectGroup.gameObject.SetActive(false);
            switch (ViewModel.UserMysteryBox.RewardType) 
            {
                case MysteryBoxTypeEnum.LowCash:
                case MysteryBoxTypeEnum.MediumCash:
                case MysteryBoxTypeEnum.HighCash:
                case MysteryBoxTypeEnum.LowGem:
                case MysteryBoxTypeEnum.HighGem:
                case MysteryBoxTypeEnum.Ticket:
                case MysteryBoxTypeEnum.XP:
                    CurrencySprite.gameObject.SetActive(true);
                    break;
                case MysteryBoxTypeEnum.Item:
                case MysteryBoxTypeEnum.Furniture:
                case MysteryBoxTypeEnum.Wallpaper:
                case MysteryBoxTypeEnum.FloorTile:
                    CurrencySprite.gameObject.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Full white RGB with alpha 0.5 fades a widget to half opacity without tinting it.
    /// </summary>
    private Color Grey() => new Color(1f, 1f, 1f, 0.5f);
}
